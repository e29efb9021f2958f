/*
 * Holds the PathNode children that form one traffic route. RefreshPath rereads them, and
 * ClearNodeStates clears every node's occupied flag.
 */
using UnityEngine;

public class TrafficNodePath : MonoBehaviour
{
    [System.NonSerialized]
    public PathNode[] path;
    
	void Awake()
    {
        path = GetComponentsInChildren<PathNode>();
        
    }

    public void RefreshPath()
    {
        path = GetComponentsInChildren<PathNode>();
    }


    public void ClearNodeStates()
    {
        for (int i = 0; i < path.Length; i++)
        {
            path[i].occupied = false;
        }
    }
}

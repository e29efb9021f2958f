/*
 * Marks a path point, caches its transform and draws a gizmo sphere of radius 2: red when spawning
 * is disabled, otherwise yellow if occupied and green if free.
 */
using UnityEngine;

public class PathNode : MonoBehaviour
{
    public bool disableSpawn;
    [System.NonSerialized]
    public bool occupied;
    [HideInInspector]
    public Transform xForm;
    public float targetVelocity = 5;
    public float motorTorque = 10;

    void Awake()
    {
        xForm = transform;
    }

    void OnDrawGizmos()
    {
		if (disableSpawn)
		{
			Gizmos.color = Color.red;
		}
		else
		{
			Gizmos.color = occupied ? Color.yellow : Color.green;
		}

        Gizmos.DrawSphere(transform.position, 2);
    }
}

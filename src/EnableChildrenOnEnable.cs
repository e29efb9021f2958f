/*
 * Awake records the direct children; on each enable any inactive ones are switched on, and then
 * every object in disableList is switched off.
 */
using UnityEngine;

public class EnableChildrenOnEnable : MonoBehaviour 
{
    public GameObject[] children;
    public GameObject[] disableList;

	private void Awake()
	{
		children = new GameObject[transform.childCount];
		int i = 0;
		foreach ( Transform child in transform ) 
		{
			if( child != transform )
			{
				children[ i ] = child.gameObject;
				++i;
			}
		}
	}

	void OnEnable()
	{
		// Disabling runs after enabling, so a child also listed in disableList ends up inactive.
		for( int i = 0 ; i < children.Length ; ++i )
			if( children[ i ].activeInHierarchy == false )
				children[ i ].SetActive( true );

        if (disableList.Length != 0)
        {
            for (int i = 0; i < disableList.Length; i++)
            {
                disableList[i].SetActive(false);
            }
        }
	}
}

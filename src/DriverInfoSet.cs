/*
 * Ordered driver list loaded lazily from Resources as a cached singleton. OnEnable gives each
 * entry its array index, and OnDestroy clears the cache so the next access loads it again.
 */
using UnityEngine;

[CreateAssetMenu( fileName = "DriverInfoSet" )]
public class DriverInfoSet : ScriptableObject
{
	private static DriverInfoSet _instance;
	public static DriverInfoSet instance
	{
		get
		{
			if( _instance == null )
			{
				// If loading fails the result is null, and the next access tries again.
				_instance = Resources.Load<DriverInfoSet>( Global.ResourceRoot + "/DriverSet" );
			}
			return _instance;
		}
	}

	[Tooltip( "The order of this array is important, and defines the corresponding driver index. (This is used by the saved game.)" )]
	public DriverInfo[] data;

	void OnEnable()
	{
		if( data == null ) 
			return;
		// Reordering the array changes the index each driver is known by.
		for( int i = 0 ; i < data.Length ; ++i )
			data[ i ].index = i;
	}

	void OnDestroy()
	{
		if( _instance == this )
			_instance = null;
	}
}

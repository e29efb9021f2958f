/*
 * Per-driver asset holding names, prefab and scream and hurt clips; Driver passes the clips to
 * AudioManager.
 */
using UnityEngine;
using System;

[CreateAssetMenu( fileName = "NewDriverInfo" )]
public class DriverInfo : ScriptableObject
{
	/// <summary>
	/// Not saved with the asset; DriverInfoSet assigns it from the array position.
	/// </summary>
	[NonSerialized]
	public int index;

	public string driverFirstName;
	public string driverLastName;

	public GameObject prefab;

	public AudioClip[] shortScreams;
	public AudioClip[] screams;                             // Driver screams
	public AudioClip[] hurtSounds;                          // Driver hurt sounds
}

/*
 * Reports any collider entering this trigger to mySpawner, which must be assigned beforehand.
 */
using UnityEngine;

public class TrafficEndTrigger : MonoBehaviour
{
	[System.NonSerialized]
	public TrafficSpawner mySpawner;

	void OnTriggerEnter(Collider other)
	{
		mySpawner.EndTriggerReached(other.gameObject);
	}
}

/*
 * Sets every object in objectsToEnable to setEnabled when a collider tagged triggeredByTag enters.
 * If disableOnStart is set, it hides them each time this component is enabled.
 */
using UnityEngine;

public class TriggerEnable : MonoBehaviour
{
	public bool disableOnStart;

	public GameObject[] objectsToEnable;

	public string triggeredByTag = "Player";

	public bool setEnabled = true;

	void OnEnable()
	{
		if (disableOnStart)
		{
			foreach (GameObject go in objectsToEnable)
				go.SetActive (false);
		}
	}

	void OnTriggerEnter(Collider other)
	{
		if (other.tag != triggeredByTag)
			return;

		foreach (GameObject go in objectsToEnable)
			go.SetActive (setEnabled);
	}
}

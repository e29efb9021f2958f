/*
 * Each time the object is enabled, a timer starts; after delay seconds it returns the object to
 * pool when one is set, or else deactivates it.
 */
using UnityEngine;
using System.Collections;

public class TimedDisableOnEnable : MonoBehaviour
{
	
	[System.NonSerialized]
	public ObjectPool pool;

	public float delay = 2f;

	void OnEnable()
	{
		// Deactivating the object stops this coroutine, so an earlier release cancels the pending
		// one.
		StartCoroutine(DelayedDisable());
	}

	IEnumerator DelayedDisable()
	{
		yield return new WaitForSeconds(delay);

		if (pool != null)
		{
			pool.ReleaseObject(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
		}
	}
}

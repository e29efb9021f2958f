/*
 * Tracks which objects are inside this trigger, counting colliders per object (the attached
 * Rigidbody's GameObject when there is one), so a body with several colliders enters and exits
 * once. Enter and exit events fire per object, while occupied and vacant events fire when the
 * number of objects moves away from or back to zero. Each event can be delayed and is paired with
 * SendMessage calls on that object.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TriggerZone : MonoBehaviour
{
	public LayerMask detectionLayer;

	public UnityEvent onEnter;
	public UnityEvent onExit;
	public UnityEvent onOccupied;
	public UnityEvent onVacant;
	public UnityEvent onReset;
	public float delay;

	public string[] onEnterMessages;
	public string[] onExitMessages;
	public string[] onOccupiedMessages;
	public string[] onVacantMessages;

	/// <summary>
	/// Per object, how many of its colliders are currently inside; an entry is removed when it
	/// drops to zero, so Count is the number of objects present.
	/// </summary>
	Dictionary<GameObject, int> detectedEntities = new Dictionary<GameObject, int>();

	void OnDisable()
	{
		detectedEntities.Clear();
	}

	public bool isOccupied { get { return detectedEntities.Count > 0; } }

	/// <summary>
	/// The delay is in seconds; zero or less invokes the callback at once, otherwise a coroutine
	/// waits first.
	/// </summary>
	void Fire(System.Action callback)
	{
		if (delay <= 0f)
		{
			callback();
		}
		else
		{
			StartCoroutine(DoFire(callback));
		}
	}

	System.Collections.IEnumerator DoFire(System.Action callback)
	{
		yield return new WaitForSeconds(delay);
		callback();
	}

	void OnTriggerEnter(Collider other)
	{
		GameObject go;

		if (other.attachedRigidbody != null)
		{
			go = other.attachedRigidbody.gameObject;
		}
		else
		{
			go = other.gameObject;
		}

		// The layer is tested on the collider's own GameObject, not on go; e.g. layer 8 passes
		// only if bit 1<<8 is set in the mask.
		if ((detectionLayer.value & (1 << other.gameObject.layer)) == 0)
		{
			return;
		}

		// This is checked before the entry is added, so occupied fires only for the first object;
		// with no delay it is also invoked before onEnter.
		if (detectedEntities.Count == 0)
		{
			Fire(() =>
			{
				onOccupied.Invoke();
				BroadcastMessage(go, onOccupiedMessages);
			});
		}

		if (!detectedEntities.ContainsKey(go))
		{
			detectedEntities[go] = 1;
			Fire(() =>
			{
				onEnter.Invoke();
				BroadcastMessage(go, onEnterMessages);
			});
		}
		else
		{
			detectedEntities[go] = detectedEntities[go] + 1;
		}
	}

	void BroadcastMessage(GameObject target, string[] messages)
	{
		if (messages == null || messages.Length == 0) return;

		foreach (var msg in messages)
		{
			target.SendMessage(msg, SendMessageOptions.DontRequireReceiver);
		}
	}

	void OnTriggerExit(Collider other)
	{
		if ((detectionLayer.value & (1 << other.gameObject.layer)) == 0)
		{
			return;
		}

		GameObject go;

		if (other.attachedRigidbody != null)
		{
			go = other.attachedRigidbody.gameObject;
		}
		else
		{
			go = other.gameObject;
		}

		if (!detectedEntities.ContainsKey(go))
		{
			return;
		}

		detectedEntities[go] = detectedEntities[go] - 1;

		if (detectedEntities[go] == 0)
		{
			detectedEntities.Remove(go);
			Fire(() =>
			{
				onExit.Invoke();
				BroadcastMessage(go, onExitMessages);
			});
		}

		// Count reaches zero only when go's entry was just removed, so vacant follows that
		// object's exit.
		if (detectedEntities.Count == 0)
		{
			Fire(() =>
			{
				onVacant.Invoke();
				BroadcastMessage(go, onVacantMessages);
			});

		}
	}

	public void Reset()
	{
		if (onReset != null)
		{
			onReset.Invoke();
		}
	}
}

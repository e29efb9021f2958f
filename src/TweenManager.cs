/*
 * Drives each playing tween from one persistent manager object. Each tween registers a node in a
 * doubly linked list per update type, whose head is stored in startNodes. Update, LateUpdate and
 * FixedUpdate each walk their own list and advance tweens by scaled or unscaled delta time. Play
 * inserts at the head and returns the node, which is later handed to Stop to unlink it; the
 * manager is created on first Play if none exists.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tween Manager Class
/// </summary>
public class TweenManager : MonoBehaviour
{
	private static TweenManager _instance;
	/// First running node per update type
	private Dictionary<int, TweenNode> startNodes = new Dictionary<int, TweenNode>();

    public class TweenNode
    {
        public BaseTween tween;
        public BaseTween.UpdateType updateType;
        public TweenNode next;
        public TweenNode prev;
    }


	// Create object singleton
	private static void CreateInstance()
	{
		var instances = Resources.FindObjectsOfTypeAll<TweenManager>();
		if (instances.Length > 0)
		{
			foreach (var instance in instances)
			{
				if (_instance == null)
				{
					_instance = instance;
				}
				else
				{
					Destroy(instance.gameObject);
				}
			}
		}

		if (_instance == null)
		{
			_instance = new GameObject().AddComponent<TweenManager>();
			_instance.name = "TweenManager";
		}
		DontDestroyOnLoad(_instance.gameObject);
	}

	// Initialize
    void Awake()
    {
		// A second manager destroys its whole GameObject, keeping only the registered singleton.
		if (_instance != null && _instance != this)
		{
			Destroy(gameObject);

			return;
		}
    }

	// Update is the standard Unity update.
	void Update()
	{
		DoUpdate(BaseTween.UpdateType.Update, Time.deltaTime, Time.unscaledDeltaTime);
	}

	void FixedUpdate()
	{
		DoUpdate(BaseTween.UpdateType.FixedUpdate, Time.fixedDeltaTime, Time.fixedUnscaledDeltaTime);
	}

	void LateUpdate()
	{
		DoUpdate(BaseTween.UpdateType.LateUpdate, Time.deltaTime, Time.unscaledDeltaTime);
	}

	private void DoUpdate(BaseTween.UpdateType updateType, float deltaTime, float unscaledDeltaTime)
	{
		TweenNode node = null;
		if(!startNodes.TryGetValue((int)updateType, out node))
		{
			return;
		}

		if (node == null)
		{
			return;
		}

		var it = node;
		while(it != null)
		{
			// The successor is read before UpdateTween because a tween reaching its end may call
			// Stop and unlink its own node during the call.
			var next = it;
			it = next.next;
			next.tween.UpdateTween(next.tween.ignoreTimeScale ? unscaledDeltaTime : deltaTime);
		}
	}

	void OnDestroy()
	{
		if (_instance != this) {
			return;
		}
		_instance = null;
	}

	// Register the tween for updates
	public static TweenNode Play(BaseTween tween)
	{
		// ReferenceEquals skips Unity's overloaded null check, so a new manager is created only
		// after OnDestroy has cleared _instance.
		if (object.ReferenceEquals(_instance, null))
		{
			CreateInstance ();
		}

		TweenNode node = new TweenNode();
		TweenNode v;
		// A missing key leaves v null, so the first node for an update type starts a one-element
		// list; e.g. playing A then B gives head B with B.next = A and A.prev = B.
		_instance.startNodes.TryGetValue((int) tween.updateType, out v);
		node.next = v;
		node.updateType = tween.updateType;
		node.tween = tween;
		if (v != null)
		{
			v.prev = node;
		}
		_instance.startNodes[(int) node.updateType] = node;

		return node;
	}

	// Finish the tween
	public static void Stop(TweenNode node)
	{
		if (object.ReferenceEquals(_instance, null))
		{
			return;
		}
		// Removing the head moves startNodes on to the successor, which is null when the list
		// becomes empty; the neighbours are then linked to each other.
		if (node == _instance.startNodes[(int) node.updateType])
		{
			_instance.startNodes[(int) node.updateType] = node.next;
		}
		if (node.prev != null)
		{
			node.prev.next = node.next;
		}
		if (node.next != null)
		{
			node.next.prev = node.prev;
		}
	}
}

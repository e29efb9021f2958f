/*
 * Scrolls a horizontal row of preview items. Each Update reads a fractional position, smooth-damps
 * the camera rig's x toward position × itemSpacing, spawns the items around the rounded index, and
 * scales every child by its distance from the camera. Until Initialize runs, Update does nothing.
 */
using UnityEngine;

public class ItemPreviewRack : MonoBehaviour
{
	public Transform cameraRig;
	public float itemEdgeOffset;
	public float positionalElasticity;
	public AnimationCurve adjacentItemScaleCurve;

	float itemSpacing;
	System.Func<float> onPositionRequest;
	System.Func<int, Transform> onItemRequest;
	BitMask fillMask;
	int lastIndex = -1;
	float velocity;
	bool initialized;
	Camera cam;

	public void Initialize(System.Func<float> onPositionRequest, System.Func<int, Transform> onItemRequest)
	{
		// Releases items from an earlier initialization before the new callbacks are stored.
		ClearItems();

		this.onPositionRequest = onPositionRequest;
		this.onItemRequest = onItemRequest;

		cam = cameraRig.GetComponentInChildren<Camera>(true);
		initialized = true;
		GetItemSpacing();
	}

	void ClearItems()
	{
		if (!initialized)
		{
			return;
		}
		// Walks from the last child to the first, so indices stay valid if Release detaches
		// children.
		for (int i = transform.childCount; i > 0; --i)
		{
			Transform t = transform.GetChild(i - 1);
			ItemPreviewObject entry = t.GetComponent<ItemPreviewObject>();
			if (entry != null)
			{
				entry.Release();
			}
		}
		fillMask = new BitMask();
		lastIndex = -1;
	}

	void GetItemSpacing()
	{
		var a = cam.ViewportToWorldPoint(new Vector3(0, 0.5f, -cameraRig.position.z)).x;
		var b = cam.ViewportToWorldPoint(new Vector3(1, 0.5f, -cameraRig.position.z)).x;

		// Spacing is half the visible width plus the offset; for example, 10 units visible with an
		// offset of 2 gives 6.
		itemSpacing = (b - a + itemEdgeOffset) / 2;

		Update();
	}

	public void SetItemFocus(int index)
	{
		// Jumps straight to the item and zeroes velocity, so the smoothing does not carry old
		// momentum.
		posX = transform.position.x + itemSpacing * index;
		velocity = 0;
		Update();
	}

	float posX
	{
		get { return cameraRig.position.x;}
		set
		{
			Vector3 tempPos = cameraRig.position;
			tempPos.x = value;
			cameraRig.position = tempPos;
		}
	}

	void Update()
	{
		if (!initialized)
		{
			return;
		}

		var rPos = onPositionRequest();
		posX = Mathf.SmoothDamp(posX, rPos * itemSpacing, ref velocity, positionalElasticity);

		var index = Mathf.RoundToInt(rPos);
		if (lastIndex != index)
		{
			CheckItemSpawns(index);
			lastIndex = index;
		}

		UpdateItems();
	}

	void UpdateItems()
	{
		for (int i = 0; i < transform.childCount; ++i)
		{
			var child = transform.GetChild(i);
			// The curve is sampled at the distance measured in items, so a child one spacing away
			// is evaluated at 1.
			child.localScale = Vector3.one * adjacentItemScaleCurve.Evaluate(Mathf.Abs(posX - child.position.x) / itemSpacing);
		}
	}

	void CheckItemSpawns(int index)
	{
		// Requests index-1 through index+1, clamped at 0: index 0 gives slots 0 and 1, and index 3
		// gives 2, 3 and 4. fillMask skips slots already filled, and a null result leaves the slot
		// open so it is requested again on the next index change.
		int minusIndex = Mathf.Max(index - 1, 0);
		for (int j = index + 1, i = minusIndex; i < j + 1; ++i)
		{
			if (!fillMask.Has(i))
			{
				Transform entry = onItemRequest(i);
				if (entry != null)
				{
					entry.parent = transform;
					entry.localPosition = new Vector3(itemSpacing * i, 0);
					fillMask.Set(i, true);
				}
			}
		}
	}

	public bool IsInitialized()
	{
		return initialized;
	}
}

using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps one item of a scrolling tab list in view. Items are registered in display order; SetIndex
/// scrolls the ScrollRect so that item is shown, at once or easing there.
/// </summary>
public class ScrollItemFocus : MonoBehaviour
{
	public ScrollRect scrollRect;
	/// How fast an animated focus eases in; higher is quicker.
	public float speed = 10f;

	private struct Item
	{
		public Transform transform;
		public bool removeOnReset;
	}

	private readonly List<Item> items = new List<Item>();
	private float target;
	private bool moving;

	void Awake()
	{
		if (scrollRect == null)
		{
			scrollRect = GetComponent<ScrollRect>();
		}
	}

	/// <summary>
	/// Items added with removeOnReset are forgotten by ResetItems; the others stay registered, so a
	/// list built once can be refocused after every rebuild.
	/// </summary>
	public void AddItem(Transform item, bool removeOnReset = false)
	{
		items.Add(new Item { transform = item, removeOnReset = removeOnReset });
	}

	/// <summary>
	/// Clears the focus and scrolls back to the first item.
	/// </summary>
	public void ResetItems()
	{
		items.RemoveAll(item => item.removeOnReset || item.transform == null);
		moving = false;
		SetPosition(0f);
	}

	/// <summary>
	/// An index outside the list, such as -1 from a failed search, is ignored.
	/// </summary>
	public void SetIndex(int index, bool animate)
	{
		if (index < 0 || index >= items.Count)
		{
			return;
		}
		// Tabs are evenly spaced, so item i of n sits at i / (n - 1) of the scroll range.
		target = items.Count > 1 ? (float)index / (items.Count - 1) : 0f;
		moving = animate;
		if (!animate)
		{
			SetPosition(target);
		}
	}

	void Update()
	{
		if (!moving || scrollRect == null)
		{
			return;
		}
		float current = scrollRect.horizontal ? scrollRect.horizontalNormalizedPosition : 1f - scrollRect.verticalNormalizedPosition;
		float next = Mathf.Lerp(current, target, 1f - Mathf.Exp(-speed * Time.unscaledDeltaTime));
		if (Mathf.Abs(next - target) < 0.001f)
		{
			next = target;
			moving = false;
		}
		SetPosition(next);
	}

	/// <summary>
	/// 0 is the first item: the left end of a horizontal list or the top of a vertical one.
	/// </summary>
	private void SetPosition(float t)
	{
		if (scrollRect == null)
		{
			return;
		}
		if (scrollRect.horizontal)
		{
			scrollRect.horizontalNormalizedPosition = t;
		}
		else
		{
			scrollRect.verticalNormalizedPosition = 1f - t;
		}
	}
}

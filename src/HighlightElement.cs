/*
 * Lifts UI elements out of their layout to sit above a dimmer. AddElement records each target's
 * parent and sibling index, reparents the target under the enabled instance and turns the dimmer
 * on for the first one. RemoveElement and ClearElements put targets back and hide the dimmer once
 * none remain. The static methods need an enabled instance, which OnEnable registers and OnDisable
 * clears.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HighlightElement : MonoBehaviour
{
	private static HighlightElement instance;

	private Transform xForm;

	private GameObject dimmer;

	private Dictionary<Transform, HighlightElement.Element> elements = new Dictionary<Transform, HighlightElement.Element>(1);

	private void Awake()
	{
		this.xForm = base.transform;
		this.dimmer = base.transform.Find("Dimmer").gameObject;
	}

	private void OnEnable()
	{
		HighlightElement.instance = this;
	}

	private void OnDisable()
	{
		if (HighlightElement.instance == this)
		{
			HighlightElement.instance = null;
		}
	}

	public static void AddElement(Transform target)
	{
		HighlightElement.Element element;
		element.item = target;
		element.parent = target.parent;
		// Captured before SetParent, because reparenting changes the sibling index. Adding the
		// same target twice makes Dictionary.Add throw.
		element.siblingIdx = target.GetSiblingIndex();
		HighlightElement.instance.elements.Add(target, element);
		// Layout groups on the old parent and every ancestor are disabled so the remaining
		// siblings are not rearranged while the target is away. Passing true to SetParent keeps
		// the target where it was on screen.
		HighlightElement.ToggleLayoutComponents(element.parent, false);
		target.SetParent(HighlightElement.instance.xForm, true);
		if (HighlightElement.instance.elements.Count == 1)
		{
			HighlightElement.instance.dimmer.SetActive(true);
		}
	}

	public static void ToggleLayoutComponents(Transform target, bool value)
	{
		HorizontalLayoutGroup component = target.GetComponent<HorizontalLayoutGroup>();
		if (component != null)
		{
			component.enabled = value;
		}
		VerticalLayoutGroup component2 = target.GetComponent<VerticalLayoutGroup>();
		if (component2 != null)
		{
			component2.enabled = value;
		}
		if (target.parent != null)
		{
			HighlightElement.ToggleLayoutComponents(target.parent, value);
		}
	}

	public static void RemoveElement(Transform target)
	{
		HighlightElement.Element element;
		if (HighlightElement.instance.elements.TryGetValue(target, out element))
		{
			target.SetParent(element.parent, true);
			target.SetSiblingIndex(element.siblingIdx);
			HighlightElement.ToggleLayoutComponents(element.parent, true);
			HighlightElement.instance.elements.Remove(target);
		}
		// Checked even when the target was not found, so removing an unknown target still hides
		// the dimmer if nothing is highlighted.
		if (HighlightElement.instance.elements.Count == 0)
		{
			HighlightElement.instance.dimmer.SetActive(false);
		}
	}

	public static void ClearElements()
	{
		using (Dictionary<Transform, HighlightElement.Element>.Enumerator enumerator = HighlightElement.instance.elements.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<Transform, HighlightElement.Element> keyValuePair = enumerator.Current;
				keyValuePair.Value.item.SetParent(keyValuePair.Value.parent, true);
				keyValuePair.Value.item.SetSiblingIndex(keyValuePair.Value.siblingIdx);
				HighlightElement.ToggleLayoutComponents(keyValuePair.Value.parent, true);
			}
		}
		HighlightElement.instance.elements.Clear();
		HighlightElement.instance.dimmer.SetActive(false);
	}

	public struct Element
	{
		public Transform item;

		public Transform parent;

		public int siblingIdx;
	}
}

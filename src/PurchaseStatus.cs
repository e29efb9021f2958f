/*
 * Wraps a status panel: the constructor caches its root and first Text child, inactive ones
 * included, and Show activates the panel before setting the message.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchaseStatus
{
	private Text label;
	private GameObject obj;

	public PurchaseStatus(Transform root)
	{
		label = root.GetComponentInChildren<Text>(true);
		obj = root.gameObject;
	}

	public void Show(string message)
	{
		SetActive(true);
		label.text = message;
	}

	public void SetActive(bool on)
	{
		obj.SetActive(on);
	}
}

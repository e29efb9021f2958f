/*
 * Wraps the PopupDialog on a given root: Show writes the message into Dialog/Message, then opens
 * the dialog with the optional result callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class InfoPopup
{
	PopupDialog popup;
	Text messageTxt;
	
	public InfoPopup(Transform root)
	{
		popup = root.GetComponent<PopupDialog>();
		messageTxt = root.Find("Dialog/Message").GetComponent<Text>();
	}
	
	public void Show(string message, Action<int> onResult = null)
	{
		messageTxt.text = message;
		
		popup.Show(onResult);
	}
}

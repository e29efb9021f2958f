using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A modal dialog object. Show activates it; a button (wired in the dialog prefab or by a subclass)
/// closes it through DismissWithResult, which hides it and hands the result to the callback given
/// to Show and then to onClosed. Button results are the dialog's own (often 0 dismiss, 1 confirm);
/// -1 means closed without a choice: Dismiss(), the BACK button, or a timeout.
/// </summary>
public class PopupDialog : MonoBehaviour
{
	/// <summary>
	/// Dialogs currently shown. Screens skip their own BACK handling while any is up, because the
	/// dialog answers BACK itself.
	/// </summary>
	private static readonly HashSet<PopupDialog> shown = new HashSet<PopupDialog>();

	public static bool anInstanceIsActive
	{
		get
		{
			// Dialogs destroyed with their scene while shown drop out here.
			shown.RemoveWhere(dialog => dialog == null);
			return shown.Count > 0;
		}
	}

	/// <summary>
	/// Raised after every close, after the callback given to Show.
	/// </summary>
	public event Action<int> onClosed;

	private Action<int> onResult;

	protected virtual void Awake()
	{
	}

	protected virtual void Update()
	{
		if (shown.Contains(this) && Gamepad.GetButtonDown(Gamepad.Button.BACK))
		{
			DismissWithResult(-1);
		}
	}

	void OnDisable()
	{
		shown.Remove(this);
	}

	void OnDestroy()
	{
		shown.Remove(this);
	}

	public void Show()
	{
		Show(null);
	}

	/// <summary>
	/// Showing a dialog that is already up replaces its pending callback.
	/// </summary>
	public void Show(Action<int> result)
	{
		onResult = result;
		gameObject.SetActive(true);
		shown.Add(this);
	}

	public void Dismiss()
	{
		DismissWithResult(-1);
	}

	/// <summary>
	/// Does nothing when the dialog is not up, so a second press in the same frame reports once.
	/// The dialog is hidden before the callbacks run, so a callback may show it again at once.
	/// </summary>
	public void DismissWithResult(int result)
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		shown.Remove(this);
		gameObject.SetActive(false);

		Action<int> callback = onResult;
		onResult = null;
		if (callback != null)
		{
			callback(result);
		}
		if (onClosed != null)
		{
			onClosed(result);
		}
	}
}

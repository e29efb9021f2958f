/*
 * Shows an image, stored as raw bytes in a Resources TextAsset, on a UI Image. Start hides the
 * Image and builds a resource path from the derived class's format and the object's name. It then
 * runs the load on Global.instance, so the coroutine keeps running even if this component is
 * destroyed. The static LoadImage does the same for any Image and path. Both coroutines read
 * through one static byte cache keyed by path and shared by every instance, and only on success
 * pass the bytes to a callback that decodes them into a sprite and shows the Image again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BaseAsyncResourceImageLoader : MonoBehaviour
{
	

	private Image image;

	/// <summary>
	/// Holds raw file bytes per resource path for the rest of the process; the shown code never
	/// removes an entry.
	/// </summary>
	static Dictionary<string, byte[]> data = new Dictionary<string, byte[]> ();

	public string OverrideImageName = string.Empty;

	protected virtual string GetResourceFormat ()
	{
		// Implement in derived classes
		// Needs a {0} format in it (for the name of the resource)
		return null;
	}

	protected void Start ()
	{
		image = GetComponent<Image> ();
		image.enabled = false;
		// Example: a format of "Icons/{0}" on an object named Sword gives "Icons/Sword"; a
		// non-empty OverrideImageName replaces the object name.
		string resource = string.Format (GetResourceFormat (), !string.IsNullOrEmpty(OverrideImageName) ? OverrideImageName : gameObject.name);
		Global.instance.StartCoroutine (LoadTextureAsync (resource, OnLoaded));
	}

	void OnLoaded (byte[] bytes)
	{
		// Check for destory
		if (this == null) {
			return;
		}

		// The 2x2 size is only a starting size; LoadImage resizes the texture to the decoded
		// image.
		Texture2D tex = new Texture2D (2, 2);
		tex.wrapMode = TextureWrapMode.Clamp;
		tex.LoadImage (bytes);
	
		Rect rec = new Rect (0, 0, tex.width, tex.height);
		// A zero pivot puts the sprite's origin at its bottom-left corner.
		Vector2 pivot = Vector2.zero;

		Sprite sprite = Sprite.Create (tex, rec, pivot);
		image.sprite = sprite;
		image.enabled = true;
	}

	static IEnumerator LoadTextureAsync (string str, System.Action<byte[]> onLoaded)
	{
		byte[] value;

		if (data.TryGetValue (str, out value)) {
			onLoaded (value);
		} else {
			ResourceRequest asyncTask = Resources.LoadAsync<TextAsset> (str);
			yield return asyncTask;
			// If the resource is missing, the callback never runs and the Image stays disabled.
			if (asyncTask.asset != null) {
				value = ((TextAsset)asyncTask.asset).bytes;
				// Two loads of the same path can both miss the cache before either finishes, so
				// the second must not call Add again, which would throw on the duplicate key.
				if (!data.ContainsKey (str)) {
					data.Add (str, value);
				}
				onLoaded (value);
			}
		}
	}

	public static void LoadImage (Image image, string filepath)
	{
		image.enabled = false;
		Global.instance.StartCoroutine (LoadTextureAsync (image, filepath, OnLoaded));
	}

	static void OnLoaded (Image image, byte[] bytes)
	{
		// Check for destory
		if (image == null) {
			return;
		}

		Texture2D tex = new Texture2D (2, 2);
		tex.LoadImage (bytes);
	
		Rect rec = new Rect (0, 0, tex.width, tex.height);
		Vector2 pivot = Vector2.zero;

		Sprite sprite = Sprite.Create (tex, rec, pivot);
		image.sprite = sprite;
		image.enabled = true;
	}

	static IEnumerator LoadTextureAsync (Image image, string str, System.Action<Image, byte[]> onLoaded)
	{
		byte[] value;

		if (data.TryGetValue (str, out value)) {
			onLoaded (image, value);
		} else {
			ResourceRequest asyncTask = Resources.LoadAsync<TextAsset> (str);
			yield return asyncTask;
			if (asyncTask.asset != null) {
				value = ((TextAsset)asyncTask.asset).bytes;
				if (!data.ContainsKey (str)) {
					data.Add (str, value);
				}
				onLoaded (image, value);
			}
		}
	}
}

/*
 * Loads raw image bytes from a Resources TextAsset and shows them as the main texture of this
 * object's MeshRenderer. Start hides the renderer and builds the path from the derived class's
 * format and either OverrideImageName or the object name. The coroutine runs on Global.instance
 * and reads through a static byte cache keyed by path. On load, a material is copied from a
 * template shared per shader name, so derived classes must supply both a path format and a shader
 * name.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BaseAsyncResourceTextureLoader : MonoBehaviour
{

	private MeshRenderer meshRenderer;

	public string OverrideImageName = string.Empty;

	static Dictionary<string, byte[]> data = new Dictionary<string, byte[]> ();
	/// <summary>
	/// One template per shader name, created on first use and kept for all instances.
	/// </summary>
	static Dictionary<string, Material> templates = new Dictionary<string, Material> ();


	protected virtual string GetResourceFormat ()
	{
		// Implement in derived classes
		// Needs a {0} format in it (for the name of the resource)
		return null;
	}

	protected virtual string GetShaderName ()
	{
		// Implement in derived classes
		return null;
	}

	protected void Start ()
	{
		meshRenderer = GetComponent<MeshRenderer> ();
		meshRenderer.enabled = false;
		string resource = string.Format (GetResourceFormat (), !string.IsNullOrEmpty(OverrideImageName) ? OverrideImageName : gameObject.name);
		Global.instance.StartCoroutine (LoadTextureAsync (resource, OnLoaded));
	}

	void OnLoaded (byte[] bytes)
	{
		// Check for destory
		if (this == null) {
			return;
		}

		Texture2D tex = new Texture2D (2, 2);
		tex.LoadImage (bytes);

		Material template;
		string shader = GetShaderName ();
		if (!templates.TryGetValue (shader, out template)) {
			Shader sh = Shader.Find (shader);
			template = new Material (sh);
			templates.Add (shader, template);
		} 
		// Copying the template gives each object its own material, so setting the texture does not
		// reach other renderers that use the same shader.
		Material material = new Material (template);
		material.SetTexture ("_MainTex", tex);
		meshRenderer.material = material;

		meshRenderer.enabled = true;
	}

	static IEnumerator LoadTextureAsync (string str, System.Action<byte[]> onLoaded)
	{
		byte[] value;

		if (data.TryGetValue (str, out value)) {
			onLoaded (value);
		} else {
			ResourceRequest asyncTask = Resources.LoadAsync<TextAsset> (str);
			yield return asyncTask;
			// If the resource is missing, the callback never runs and the renderer stays disabled.
			if (asyncTask.asset != null) {
				value = ((TextAsset)asyncTask.asset).bytes;
				if (!data.ContainsKey (str)) {
					data.Add (str, value);
				}
				onLoaded (value);
			}
		}
	}
}

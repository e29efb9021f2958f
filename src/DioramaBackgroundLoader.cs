/*
 * Gives the base texture loader a diorama background path pattern and an unlit shader; Refresh
 * reruns Start to load again.
 */
using UnityEngine;

public class DioramaBackgroundLoader : BaseAsyncResourceTextureLoader
{
	protected override string GetResourceFormat()
	{
		return Global.ResourceRoot + "/Dioramas/Backgrounds/{0}.jpg";
	}

	protected override string GetShaderName()
	{
		return "Unlit/Texture";
	}

	public void Refresh()
	{
		this.Start();
	}
}

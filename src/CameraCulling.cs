/*
 * Hides or shows one layer on every listed camera by clearing or setting that layer's bit in each
 * camera's culling mask.
 */
using UnityEngine;

public class CameraCulling : MonoBehaviour 
{
	public Camera[] cameras;
	public void SetCulling(int layer, bool cull)
	{
		for (int i = 0;i<cameras.Length;i++)
		{
			if (cull)
				cameras[i].cullingMask &= ~(1<<layer);
			else
				cameras[i].cullingMask |= (1<<layer);
		}
	}
	public void SetCulling(string layer, bool cull)
	{
		SetCulling(LayerMask.NameToLayer(layer), cull);
	}
}

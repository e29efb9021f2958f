using System;
using UnityEngine;

/// <summary>
/// The 3D model of the world map: one plate per map location, filmed by the rig's camera into the
/// texture the map screen shows as its background.
/// </summary>
public class WorldMapRig : MonoBehaviour
{
	/// <summary>
	/// The ground plate of one map location. It pops in by scaling from nothing to its modelled size
	/// and is tinted to show the location locked or unlocked.
	/// </summary>
	[Serializable]
	public class MapPlate
	{
		public Renderer renderer;

		private Vector3 restScale;
		private bool hasRestScale;

		/// <summary>
		/// 1 is the plate's size as modelled, 0 hides it.
		/// </summary>
		public void SetScale(float s)
		{
			if (renderer == null)
			{
				return;
			}
			Transform t = renderer.transform;
			// The modelled size is read before the first change, which is usually a scale to 0.
			if (!hasRestScale)
			{
				restScale = t.localScale;
				hasRestScale = true;
			}
			t.localScale = restScale * s;
		}

		public void SetColor(Color c)
		{
			// The renderer's own copy of the material, so other plates keep their colours.
			if (renderer != null && renderer.sharedMaterial != null)
			{
				renderer.material.color = c;
			}
		}
	}

	public static WorldMapRig instance { get; private set; }

	public Camera rigCamera;
	/// Indexed by map location (ThemeMapDatabase content index).
	public MapPlate[] plates = new MapPlate[0];
	/// What the rig's camera clears to behind the plates.
	public Color backgroundColor = Color.black;

	private RenderTexture target;

	void Awake()
	{
		instance = this;
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
		if (target != null)
		{
			target.Release();
		}
	}

	/// <summary>
	/// Null for an index without a plate.
	/// </summary>
	public MapPlate GetPlateObj(int idx)
	{
		return idx >= 0 && idx < plates.Length ? plates[idx] : null;
	}

	/// <summary>
	/// The texture the rig's camera renders into, made again only when the size changes, so the map
	/// can ask for it every frame.
	/// </summary>
	public RenderTexture GetRenderTexture(int w, int h)
	{
		if (target == null || target.width != w || target.height != h)
		{
			if (target != null)
			{
				target.Release();
			}
			target = new RenderTexture(w, h, 16);
			target.name = "WorldMapRig";
		}
		if (rigCamera != null)
		{
			rigCamera.targetTexture = target;
		}
		return target;
	}

	public void SetBackgroundColor(Color c)
	{
		backgroundColor = c;
	}
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Makes and keeps the 3D previews of vehicles and costumes that the racks, the shop, the map and
/// the pack screens show, one per item (and override material), and renders item icons with its
/// own camera on the "ItemPreviewSystem" layer. It lives across scenes and makes itself on first
/// use.
/// </summary>
public class ItemPreviewSystem : MonoBehaviour
{
	/// <summary>
	/// A costume's value is its driver number (0 = Phil, male doll; 1 = Anita, female doll), so a
	/// costume's driver can be cast straight to its type; vehicles come after them.
	/// </summary>
	public enum ItemType
	{
		MaleCostume = 0,
		FemaleCostume = 1,
		Vehicle = 2,
	}

	/// <summary>
	/// How a preview is shot: field of view, number of lights, the wanted texture size, and the
	/// camera position and aim relative to the item.
	/// </summary>
	public class ItemCamera
	{
		public float frustum = 35f;
		public int lightsNum = 3;
		public int heightMod;
		public int widthMod;
		public Vector3 offset;
		public Vector3 targetOffset;
	}

	/// Icon size when CreateItemSprite is given none.
	private const int DEFAULT_SPRITE_SIZE = 256;

	private static ItemPreviewSystem _instance;

	public static ItemPreviewSystem instance
	{
		get
		{
			if (_instance == null)
			{
				var obj = new GameObject("ItemPreviewSystem");
				DontDestroyOnLoad(obj);
				_instance = obj.AddComponent<ItemPreviewSystem>();
			}
			return _instance;
		}
	}

	private readonly Dictionary<string, ItemPreviewObject> previews = new Dictionary<string, ItemPreviewObject>();
	private readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
	private readonly List<Light> lights = new List<Light>();
	private Camera renderCamera;
	private int layer;

	void Awake()
	{
		if (_instance == null)
		{
			_instance = this;
		}
		layer = LayerMask.NameToLayer("ItemPreviewSystem");
	}

	void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
		}
	}

	/// <summary>
	/// The same object comes back for the same item and material until it is destroyed (for example
	/// with the scene of a rack that holds it). It is returned active, where it was left.
	/// </summary>
	public ItemPreviewObject GetPreviewObject(ItemType type, int index, Material material = null)
	{
		string key = type + ":" + index + ":" + (material != null ? material.GetInstanceID() : 0);
		ItemPreviewObject preview;
		if (!previews.TryGetValue(key, out preview) || preview == null)
		{
			preview = Create(type, index, material);
			previews[key] = preview;
		}
		preview.gameObject.SetActive(true);
		return preview;
	}

	/// <summary>
	/// Renders the item once to a square icon and keeps it; later calls for the same item and size
	/// return the kept sprite.
	/// </summary>
	public Sprite CreateItemSprite(ItemType type, int index, int size = 0)
	{
		if (size <= 0)
		{
			size = DEFAULT_SPRITE_SIZE;
		}
		Sprite sprite = TryGetSprite(type, index, size);
		if (sprite != null)
		{
			return sprite;
		}

		ItemPreviewObject preview = GetPreviewObject(type, index);
		RenderTexture target = RenderTexture.GetTemporary(size, size, 16);
		RenderToRenderTexture(preview.gameObject, IconCamera(type), target);
		// A preview no one has borrowed goes back out of sight after its portrait.
		if (preview.transform.parent == transform)
		{
			preview.Release();
		}

		// The icon keeps the rendered image; the engine stand-in draws nothing, so its pixels stay
		// blank there.
		var texture = new Texture2D(size, size);
		texture.name = type + " " + index;
		target.Release();

		sprite = Sprite.Create(texture, new Rect(0f, 0f, size, size), new Vector2(0.5f, 0.5f));
		sprite.name = texture.name;
		sprites[type + ":" + index + ":" + size] = sprite;
		return sprite;
	}

	/// <summary>
	/// The icon made earlier by CreateItemSprite, or null when there is none yet.
	/// </summary>
	public Sprite TryGetSprite(ItemType type, int index, int size)
	{
		Sprite sprite;
		return sprites.TryGetValue(type + ":" + index + ":" + size, out sprite) && sprite != null ? sprite : null;
	}

	/// <summary>
	/// Points the preview camera at the item as cam says and renders into target: the camera sits
	/// at the item's position plus offset and looks at its position plus targetOffset, lit by
	/// cam.lightsNum lights set around it.
	/// </summary>
	public void RenderToRenderTexture(GameObject item, ItemCamera cam, RenderTexture target)
	{
		Camera camera = RenderCamera();
		Vector3 position = item.transform.position;
		camera.transform.position = position + cam.offset;
		camera.transform.LookAt(position + cam.targetOffset);
		camera.fieldOfView = cam.frustum;
		// Only the item's layer is drawn, so the rest of the scene stays out of the picture.
		camera.cullingMask = 1 << item.layer;

		while (lights.Count < cam.lightsNum)
		{
			var lightObj = new GameObject("Light" + lights.Count);
			lightObj.transform.SetParent(transform, false);
			var light = lightObj.AddComponent<Light>();
			light.type = LightType.Directional;
			lights.Add(light);
		}
		for (int i = 0; i < lights.Count; i++)
		{
			lights[i].enabled = i < cam.lightsNum;
			lights[i].cullingMask = 1 << item.layer;
			// Spread evenly around the item, tilted down 40 degrees: with 3 lights, every 120 degrees.
			lights[i].transform.rotation = Quaternion.Euler(40f, camera.transform.eulerAngles.y + 360f * i / Mathf.Max(1, cam.lightsNum), 0f);
		}

		// The camera stays disabled and draws only into the texture it is given.
		camera.targetTexture = target;
	}

	/// <summary>
	/// Called by ItemPreviewObject.Release.
	/// </summary>
	public void Return(ItemPreviewObject preview)
	{
		preview.gameObject.SetActive(false);
		preview.transform.SetParent(transform, false);
		preview.transform.localPosition = Vector3.zero;
		preview.transform.localRotation = Quaternion.identity;
		preview.transform.localScale = Vector3.one;
	}

	private ItemPreviewObject Create(ItemType type, int index, Material material)
	{
		var root = new GameObject(type + " " + index);
		root.SetActive(false);
		root.transform.SetParent(transform, false);

		GameObject model = null;
		ItemPreviewObject preview;
		if (type == ItemType.Vehicle)
		{
			preview = root.AddComponent<VehiclePreviewObject>();
			VehicleInfo info = VehicleInfoSet.instance.GetData(index);
			GameObject prefab = info != null ? info.LoadPrefab() : null;
			if (prefab != null)
			{
				model = Instantiate(prefab, root.transform);
			}
		}
		else
		{
			preview = root.AddComponent<CostumePreviewObject>();
			CostumeItemInfo info = CostumeInfoSet.instance.GetData(index);
			GameObject doll = info != null ? Resources.Load<GameObject>(info.GetDollPath()) : null;
			// The doll wears the costume's meshes; without the costume asset it stays undressed.
			if (doll != null)
			{
				model = Instantiate(doll, root.transform);
				if (info.LoadPrefab() != null)
				{
					model = info.ApplyCostume(model);
				}
			}
		}
		root.AddComponent<Pivot>();

		// Made under the inactive root, so the model's scripts wake only when the preview is first
		// handed out.
		if (model != null && material != null)
		{
			foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true))
			{
				r.sharedMaterial = material;
			}
		}
		SetLayer(root.transform, layer);
		return preview;
	}

	/// <summary>
	/// Shot settings for icons, as the map's item popup frames them.
	/// </summary>
	private static ItemCamera IconCamera(ItemType type)
	{
		var cam = new ItemCamera();
		if (type == ItemType.Vehicle)
		{
			cam.offset = new Vector3(0f, 2.5f, -8f);
			cam.targetOffset = new Vector3(0f, 1f, 0f);
		}
		else
		{
			cam.offset = new Vector3(0f, 2.25f, -6f);
			cam.targetOffset = new Vector3(0f, 1.25f, 0f);
		}
		return cam;
	}

	private Camera RenderCamera()
	{
		if (renderCamera == null)
		{
			var cameraObj = new GameObject("ItemCamera");
			cameraObj.transform.SetParent(transform, false);
			renderCamera = cameraObj.AddComponent<Camera>();
			renderCamera.enabled = false;
		}
		return renderCamera;
	}

	private static void SetLayer(Transform t, int layer)
	{
		t.gameObject.layer = layer;
		for (int i = 0; i < t.childCount; i++)
		{
			SetLayer(t.GetChild(i), layer);
		}
	}
}

/*
 * Runs the world map screen, which shows themed locations unlocked in order by the player's total
 * travelled distance. Opening the map builds the initial pin, line and milestone state and fades
 * it in. Depending on the save data, it may first animate the newly travelled distance, showing
 * each milestone and location unlock popup as it is passed, and it may chain gift popups before or
 * after that. Selecting a pin zooms the scroll view onto it and opens a location menu, where
 * vehicles and costumes can be equipped, previewed in a rotating render-texture popup, or bought
 * through the store. A `State` value, the focus fields and the static `onLockedState` event are
 * shared by all of these flows to block input while an animation or popup owns the screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using Draranor;

using UI = UnityEngine.UI;
using UnityEngine.EventSystems;
using Stores;

public class WorldMap : MonoBehaviour
{
	public static bool firstLoad = true;
	public const int PRIZE_COST = 200;

	/// <summary>
	/// Static flag that is true only while this component is enabled; `OnEnable` and `OnDisable`
	/// set and clear it.
	/// </summary>
	public static bool	     open		= false;
	/// <summary>
	/// Static, so it survives between map openings. It holds the location to select and scroll to
	/// when the map fades in. `OpenMap` resets it to -1 or to the requested location, and
	/// `CreateInitialState` fills in the current theme's location, falling back to 0.
	/// </summary>
	private static int       lastLocationIdx   = -1;
	/// <summary>
	/// Index of the pin currently drawn as selected, or -1 before any selection.
	/// `SetSelectedMapLocationIndex` uses it to deselect the previous pin.
	/// </summary>
	private int   currentLocationIndex = -1;

	/// <summary>
	/// Seconds taken to animate one road segment in `ShowSessionProgress` at normal speed; skipping
	/// divides the time by ten.
	/// </summary>
	public float distanceAnimationDuration = 0.5f;

	// State
	enum State
	{
		Free,
		TransitionLocked,
	}
	private  State state;

	public static Action<bool> onLockedState;
	/// <summary>
	/// Every state change is broadcast through `onLockedState`, with true meaning a transition
	/// lock, so outside UI can block itself in step with the map.
	/// </summary>
	private void SetState(State state)
	{
		this.state = state;
		if (onLockedState != null)
		{
			onLockedState(state == State.TransitionLocked);
		}
	}

	public void RefreshLocationMenu()
	{
		if (locationMenu.gameObject.activeSelf)
		{
			locationMenu.Refresh();
		}
	}

	/// <summary>
	/// Returns the location menu's theme index while the menu is shown, and -1 when it is hidden.
	/// </summary>
	public int GetLocationPostcardThemeIdx()
	{
		return locationMenu.gameObject.activeSelf ? locationMenu.themeIdx : -1;
	}

	// Internal & external references
	private ThemeMapDatabase.MapLocation[] locations;
	/// <summary>
	/// Once set by `ShowDistanceFromPurchase`, this stops `ShowSessionProgress` from switching the
	/// current theme to the farthest unlocked location.
	/// </summary>
	private bool madeIAPProgress;

	private UI.RawImage       backgroundImage;

	private UIMapLocation[]   mapLocations;
	private UI.ScrollRect     scrollview;
	private Transform         lineEndCap;

	private GameObject        statsTicker;
	private UI.Mask           statsTickerMask;

	#region Animation Curves
	public AnimationCurve platePopInCurve;

	public AnimationCurve focusSnapCurve;
	public AnimationCurve focusRestoreCurve;
	public AnimationCurve slowInSlowOutCurve;
	#endregion

	private GameObject progressDisplayObj;
	private UI.Image   progressDisplayFill;
	private UI.Text    progressDisplayText;
	private UI.Button  progressSkipBtn;

	/// <summary>
	/// Set by the Skip button or the back button; while true, the progress coroutine runs each
	/// segment ten times faster.
	/// </summary>
	private bool bSkippedProgress;

	private GameObject scrollBarParentObj;

	private PostcardPopup unlockPostcard;
	/// <summary>
	/// Postcard dialog shown when a new location is reached. It fills an icon, name, tagline and
	/// photo from the location.
	/// </summary>
	class PostcardPopup : FilledGraphicItem
	{
		public PostcardPopup(Transform root) : base(root)
		{
			AddGraphic(root.Get<UI.Image>("Panel/Photo/Icon"));
			AddGraphic(root.Get<UI.Text> ("Panel/Name/Value"));
			AddGraphic(root.Get<UI.Text> ("Panel/Name/Note"));
			AddGraphic(root.Get<UI.Image>("Panel/Photo/Frame/Image"));

			root.Get<UI.Button>("Panel/Close").Set(Hide);
		}

		/// <summary>
		/// Logs the unlock, then starts loading the location's assets. The popup is filled and
		/// activated only inside the load callback, so it stays inactive until loading completes.
		/// </summary>
		public void Show(ThemeMapDatabase.MapLocation location)
		{
			Analytics.UnlockTheme(location.theme.themeUIname);
			location.LoadAssetsAsync(delegate()
				{
					FillGraphics(location.iconSprite, location.name, location.tagline, location.photoSprite);
					SetActive(true);
				});
		}

		public void Hide()
		{
			SetActive(false);
		}
	}

	[NonSerialized]
	public CanvasLineRenderer lineRenderer;
	public Color travelledPathColor;
	public Color upcomingPathColor;
	public Color lockedPathColor;

	[NonSerialized]
	public Transform locationPins;

	public Transform focusTarget;

	private UIMapLocationMenu locationMenu;
	private MilestonePopup    milestonePopup;

	private MilestoneMarker[][] locationMilestones;

	/// <summary>
	/// Dialog shown when a distance milestone is reached. It presents coins, a costume, a vehicle
	/// or a power-up, and offers Equip only for rewards that have an equip action.
	/// </summary>
	private class MilestonePopup : FilledGraphicItem
	{
		private GameObject equipBtnObj;
		private Action onEquipAction;

		private UI.Image image;
		private Sprite coinSprite;

		private UI.Image armorImage;
		private UI.Image shieldImage;
		private UI.Image lmgImage;
		private UI.Image missileImage;

		private string analyticsTag = string.Empty;
		public MilestonePopup(Transform root) : base(root)
		{
			image = root.Get<UI.Image>("Panel/Frame/Image");
			coinSprite = image.sprite;

			AddGraphic(image);
			AddGraphic(root.Get<UI.Text>("Panel/Name"));

			equipBtnObj = root.Find("Panel/Options/Equip").gameObject;
			equipBtnObj.Get<UI.Button>().Set(OnEquipPressed);
			root.Get<UI.Button>("Panel/Options/Done").Set(OnDonePressed);

			armorImage  = root.Get<UI.Image>("Panel/Frame/Armor");
			shieldImage = root.Get<UI.Image>("Panel/Frame/Shield");
			lmgImage    = root.Get<UI.Image>("Panel/Frame/LMG");
			missileImage= root.Get<UI.Image>("Panel/Frame/Missile");
		}

		/// <summary>
		/// Chooses icon, tint, label, equip action and analytics tag from the milestone type.
		/// Power-up rewards borrow the sprite and colour of the matching hidden frame image, while
		/// coins, costumes and vehicles use a white tint. Coins and power-up grants are reported to
		/// analytics here, when the popup is filled, rather than when it is dismissed.
		/// </summary>
		public void Fill(MapMilestone data)
		{
			// Starts the panel at zero scale each time, so it begins collapsed on every showing.
			transform.Find("Panel").localScale = Vector3.zero;

			Sprite icon = null;
			string label = null;
			onEquipAction = null;

			switch(data.type)
			{
			case MapMilestone.Type.Coins:
				icon  = coinSprite;
				label = Translation.Format("mapscreen.milestone.coins", data.value);

				image.color = Color.white;

				analyticsTag = "coins." + data.value;
				Analytics.MilestoneCoins(data.value);
			break;

			case MapMilestone.Type.Costume:
				var costume = CostumeInfoSet.instance.GetData(data.value);
				var renderType = costume.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume;

				icon  = ItemPreviewSystem.instance.CreateItemSprite(renderType, costume.index);
				label = costume.label;

				image.color = Color.white;
				onEquipAction = delegate () {
					GameData.SetDriver(costume.driver);
					GameData.SetCostume(costume.driver, costume.index);
				};
				analyticsTag = "costume." + costume.GetCostumeID();
			break;

			case MapMilestone.Type.Vehicle:
				var vehicle = VehicleInfoSet.instance.GetData(data.value);

				icon  = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, vehicle.index);
				label = vehicle.label;

				image.color = Color.white;
				onEquipAction = delegate () {
					GameData.SetVehicle(vehicle.index);
				};
				analyticsTag = "vehicle." + vehicle.id;
			break;

			case MapMilestone.Type.Armor:
				icon  = armorImage.sprite;
				image.color = armorImage.color;
				label = Translation.Format("mapscreen.milestone.armor", data.value);
				onEquipAction = delegate () {
					GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Armor);
				};

				analyticsTag = "armors." + data.value;
				Analytics.GainResource("Powerup", Convert.ToInt32(data.value), "Milestone", "MilestoneArmor");
				break;

			case MapMilestone.Type.Shields:
				icon  = shieldImage.sprite;
				image.color = shieldImage.color;
				label = Translation.Format("mapscreen.milestone.shield", data.value);
				onEquipAction = delegate () {
					GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Shield);
				};
				analyticsTag = "shields." + data.value;
				Analytics.GainResource("Powerup", Convert.ToInt32(data.value), "Milestone", "MilestoneShield");
				break;

			case MapMilestone.Type.LMG:
				icon  = lmgImage.sprite;
				image.color = lmgImage.color;
				label = Translation.Format("mapscreen.milestone.lmg", data.value);
				onEquipAction = delegate () {
					GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.LMG);
				};
				analyticsTag = "lmgs." + data.value;
				Analytics.GainResource("Powerup", Convert.ToInt32(data.value), "Milestone", "MilestoneLMG");
				break;

			case MapMilestone.Type.Rockets:
				icon  = missileImage.sprite;
				image.color = missileImage.color;
				label = Translation.Format("mapscreen.milestone.missiles", data.value);
				onEquipAction = delegate () {
					GameManager.instance.playerVehicle.abilityManager.SetIAPItemDuration(Vehicle.Ability.Missiles);
				};
				analyticsTag = "rockets." + data.value;
				Analytics.GainResource("Powerup", Convert.ToInt32(data.value), "Milestone", "MilestoneRocket");
				break;
			}

			FillGraphics(icon, label);
			// The Equip button is visible only when the case above assigned an action; for coins
			// it stays hidden, so `OnEquipPressed` never sees a null action.
			equipBtnObj.SetActive(onEquipAction != null);

			SetActive(true);
		}

		/// <summary>
		/// Runs the equip action first, then hides the button, logs completion with the equipped
		/// flag set to true, and closes the popup.
		/// </summary>
		private void OnEquipPressed()
		{
			onEquipAction();
			equipBtnObj.SetActive(false);

			Analytics.CompletedMapMilestone(analyticsTag, true);

			SetActive(false);
		}

		public void OnDonePressed()
		{
			SetActive(false);
			Analytics.CompletedMapMilestone(analyticsTag, false);
		}
	}

	/// <summary>
	/// Handle for one milestone marker instance on the road. Its fields are references, so copies
	/// of this struct taken from `locationMilestones` still move, lock and show the same scene
	/// object.
	/// </summary>
	private struct MilestoneMarker
	{
		public MapMilestone data;
		public GameObject gameObject;

		private Transform   root;
		private GameObject  lockedObj;

		public MilestoneMarker(Transform root, MapMilestone data)
		{
			this.root = root;
			this.gameObject = root.gameObject;
			this.lockedObj = root.Find("Locked").gameObject;

			gameObject.SetActive(true);

			this.data = data;
		}

		public void SetPosition(Vector3 position)
		{
			root.position = position;
		}

		public void SetLocked(bool locked)
		{
			lockedObj.SetActive(locked);
		}

		public void SetActive(bool on)
		{
			gameObject.SetActive(on);
		}
	}

	private Transform           milestoneMarkerRoot;
	/// <summary>
	/// Children of the `Milestones` root, indexed by the integer value of `MapMilestone.Type`.
	/// Their order must therefore match the enum order.
	/// </summary>
	private Transform[]         milestoneMarkerTemplates;

	private ItemPopup itemPopup;
	/// <summary>
	/// Modal preview of a vehicle or costume. The item is rendered each frame into a temporary
	/// render texture, the player can spin it by dragging, and the dialog offers buy and equip
	/// options. `onClosed` is run whenever the dialog closes, and `buyFunc` receives the product id
	/// when Buy is pressed.
	/// </summary>
	private class ItemPopup
	{
		private UI.RawImage image;
		private RenderTexture target;

		private Func<ItemPreviewObject> GetItem;
		private ItemPreviewSystem.ItemCamera cam;

		private float rotation;

		private PopupDialog popup;
		private UI.Button buyBtn;
		private UI.Button equipBtn;
		private UI.Button closeBtn;
		private UI.Text buyTxt;

		private UI.Text label;

		private Action onClosed;

		private string productid;
		private Action<string> buyFunc;

		private Vector2 dragBegin;
		private bool dragging;
		private float dragVel;
		private float dragVelVel;

		private Transform specialAbilityNoteRoot;

		private VehicleInfo  vehicleSelected;
		private CostumeItemInfo costumeSelected;

		/// <summary>
		/// Adds begin, drag and end drag handlers to the image's existing `EventTrigger`, wires the
		/// buttons (tapping the screen dimmer acts like Close), and sizes the render texture once
		/// from the image's on-screen size.
		/// </summary>
		public ItemPopup(Transform root, Action onClosed, Action<string> buyFunc)
		{
			image = root.Get<UI.RawImage>("Dialog/ImageField/Image");
			var trigger = image.GetComponent<EventTrigger>();
			var entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.BeginDrag;
			entry.callback.AddListener(delegate(BaseEventData data)
				{
					OnDragBeginDelegate((PointerEventData) data);
				});
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.Drag;
			entry.callback.AddListener(delegate(BaseEventData data)
				{
					OnDragDelegate((PointerEventData) data);
				});
			trigger.triggers.Add(entry);

			entry = new EventTrigger.Entry();
			entry.eventID = EventTriggerType.EndDrag;
			entry.callback.AddListener(delegate(BaseEventData data)
				{
					OnDragEndDelegate((PointerEventData) data);
				});
			trigger.triggers.Add(entry);

			buyBtn = root.Get<UI.Button>("Dialog/Options/Buy");
			buyBtn.onClick.AddListener(OnBuyPressed);

			buyTxt = buyBtn.Get<UI.Text>("Text");

			equipBtn = root.Get<UI.Button>("Dialog/Options/Equip");
			equipBtn.onClick.AddListener(OnEquipPressed);

			closeBtn = root.Get<UI.Button>("Dialog/Close");
			closeBtn.onClick.AddListener(OnClosePressed);

			root.Get<UI.Button>("ScreenDimmer").onClick.AddListener(OnClosePressed);
			label = root.Get<UI.Text>("Dialog/Panel/Text");

			popup = root.Get<PopupDialog>();

			this.onClosed  = onClosed;
			this.buyFunc = buyFunc;

			cam = new ItemPreviewSystem.ItemCamera();
			cam.frustum = 35f;
			cam.lightsNum = 3;

			// World-space width and height come from the bottom-left corner (index 0) and the
			// top-right corner (index 2) of the image rect.
			Vector2 size = Vector2.zero;
			Vector3[] vectors = new Vector3[4];
			image.rectTransform.GetWorldCorners(vectors);
			size.x = vectors[2].x - vectors[0].x;
			size.y = vectors[2].y - vectors[0].y;

			// Accounting for UI scaling.
			var canvasScale = new Vector2(
				image.canvas.transform.localScale.x,
				image.canvas.transform.localScale.y);

			var realSizeOfTexture = new Vector2(
				size.x * canvasScale.x,
				size.y * canvasScale.y);

			// Caps the texture width by device memory in MB: up to 512 gives 512, up to 1024 gives
			// 1024, up to 2048 gives 2048, and anything larger gives 4096.
			var maxTextureSize = 1024;
			var systemMemory = SystemInfo.systemMemorySize;
			if (systemMemory <= 512) {
				maxTextureSize = 512;
			} else if (systemMemory <= 1024) {
				maxTextureSize = 1024;
			} else if (systemMemory <= 2048) {
				maxTextureSize = 2048;
			} else {
				maxTextureSize = 4096;
			}

			float width = (float)(realSizeOfTexture.x);
			float height = (float)(realSizeOfTexture.y);

			// Only width is checked. Height is scaled by the same ratio, which keeps the aspect:
			// for example, 3000×1500 with a 2048 cap becomes 2048×1024.
			if (width > maxTextureSize) {
				float ratio = maxTextureSize / width;
				height *= ratio;
				width = maxTextureSize;
			}

			cam.heightMod = (int)height;
			cam.widthMod  = (int)width;

			// Uses a 16-bit depth buffer. `Hide` releases this texture.
			target = RenderTexture.GetTemporary(cam.widthMod, cam.heightMod, 16);

			specialAbilityNoteRoot = root.Find("Dialog/SpecialAbility");
		}

		public void OnDragBeginDelegate(PointerEventData data)
		{
			dragBegin = data.position;
			dragging = true;
		}
		/// <summary>
		/// Each drag event turns the horizontal pointer movement since the previous event into
		/// rotation. Moving right lowers the angle, and the last step is kept as the fling velocity
		/// for `Update`.
		/// </summary>
		public void OnDragDelegate(PointerEventData data)
		{
			dragVel = dragBegin.x - data.position.x;
			rotation += dragVel;
			dragBegin = data.position;

			dragVelVel = 0;
		}
		public void OnDragEndDelegate(PointerEventData data)
		{
			dragging = false;
		}

		/// <summary>
		/// The preview object is fetched lazily through `GetItem`, so `Update` always asks the
		/// preview system for the current object. The camera is placed behind and above the
		/// vehicle.
		/// </summary>
		public void Show(VehicleInfo vehicle, string price)
		{
			GetItem = ()=>ItemPreviewSystem.instance.GetPreviewObject(ItemPreviewSystem.ItemType.Vehicle, vehicle.index);

			cam.offset = new Vector3(0f, 2.5f, -8f);
			cam.targetOffset = new Vector3(0f, 1f, 0f);

			label.text = vehicle.label;

			bool unlocked = GameData.GetVehicleAvailable(vehicle.index);
			bool equipped = GameData.GetVehicle() == vehicle.index;
			Show(vehicle.id, price, unlocked, equipped);

			this.vehicleSelected = vehicle;
			this.costumeSelected = null;
			specialAbilityNoteRoot.EnableOnlyChild(vehicle.specialAbility.ToString());
		}

		public void Show(CostumeItemInfo costume, string price)
		{
			GetItem = ()=>ItemPreviewSystem.instance.GetPreviewObject(
				costume.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume,
				costume.index);

			// Adjust the camera's default position by how preposterously wide it is.
			var screenSize = new Vector2(Screen.width, Screen.height);
			// Wide screens lower the camera for costumes. The aspect is clamped to 1.333–2.333
			// before the offset is computed: 4:3 gives adj 1.25, 16:9 (1.778) gives 1.25 −
			// 0.25×0.445 ≈ 1.139, and anything 2.333 or wider gives 1.0.
			var aspectRatio = screenSize.x / screenSize.y;
			var wideRatioAdjust = Mathf.Max(0f, Mathf.Min(2.333f, aspectRatio) - 1.333f);

			var adj = 1.25f + (-0.25f * wideRatioAdjust);
			cam.offset = new Vector3(0f, 1f + adj, -6f);
			cam.targetOffset = new Vector3(0f, adj, 0f);

			label.text = costume.label;

			bool unlocked = GameData.GetCostumeAvailable(costume.index);
			bool equipped = GameData.GetCostume(GameData.GetDriver()) == costume.index;
			Show(costume.GetId(), price, unlocked, equipped);

			this.vehicleSelected = null;
			this.costumeSelected = costume;
			specialAbilityNoteRoot.EnableOnlyChild(costume.specialAbility.ToString());
		}

		/// <summary>
		/// Shared setup for both item kinds. It resets the spin to face 180° and shows Buy only
		/// when the item is locked and a store price is known, or Equip only when it is owned but
		/// not equipped.
		/// </summary>
		private void Show(string id, string price, bool unlocked, bool equipped)
		{
			dragVel = dragVelVel = 0f;
			rotation = 180f;
			productid = id;

			buyBtn.gameObject.SetActive(!unlocked && price != null);
			buyTxt.text = price == null ? string.Empty : price;
			equipBtn.gameObject.SetActive(unlocked && !equipped);

			closeBtn.gameObject.SetActive(true);

			popup.Show();
			// The handler is added on each show and removed in `OnClose`, so only one subscription
			// is live per showing.
			popup.onClosed += OnClose;
		}
		/// <summary>
		/// Called from `WorldMap.Update` only while the popup is active. Nothing is rendered while
		/// the preview system has no object for the item.
		/// </summary>
		public void Update()
		{
			var item = GetItem();

			if (item != null)
			{
				if(!dragging)
				{
					// After release, the last drag step keeps turning the item and decays towards
					// 0 through `SmoothDamp` over about half a second. Below 0.1 it snaps to 0.
					if(dragVel != 0f)
					{
						var speed = dragVel / Time.deltaTime;
						rotation += speed * Time.deltaTime;
						dragVel = Mathf.SmoothDamp(dragVel, 0f, ref dragVelVel, 0.5f);
						if(Mathf.Abs(dragVel) < 0.1f)
						{
							dragVel = 0f;
						}
					}
					// The item also turns on its own at 30° per second whenever it is not being
					// dragged.
					rotation += Time.deltaTime * 30f;
				}
				// Wraps the angle back into 0–360 after each update, so it never grows without
				// bound.
				if(rotation > 360f)
				{
					rotation -= 360f;
				}
				if(rotation < 0f)
				{
					rotation += 360f;
				}

				// The preview object's own rotation is saved and restored around the render, so
				// the spin affects only this popup's image.
				Quaternion rot = item.gameObject.transform.rotation;
				item.gameObject.transform.rotation = Quaternion.AngleAxis(rotation, Vector3.up);
				ItemPreviewSystem.instance.RenderToRenderTexture(item.gameObject, cam, target);
				item.gameObject.transform.rotation = rot;

				image.texture = target;
			}
		}

		public bool active { get { return popup.isActiveAndEnabled; } }
		public void HideOptions()
		{
			buyBtn.gameObject.SetActive(false);
			equipBtn.gameObject.SetActive(false);
		}

		/// <summary>
		/// Dismissing the dialog triggers `OnClose` through the popup's `onClosed` event. The
		/// render texture is released after that.
		/// </summary>
		public void Hide()
		{
			popup.Dismiss();
			target.Release();

			Analytics.OpenMapScreen("locationmenu");
		}

		/// <summary>
		/// Runs the owner's close callback, which for the map releases the locked state, and then
		/// unsubscribes itself.
		/// </summary>
		private void OnClose(int idx)
		{
			if (onClosed != null) onClosed();
			popup.onClosed -= OnClose;
		}

		/// <summary>
		/// Hides the popup first, then equips whichever of the vehicle or costume was shown last,
		/// refreshing the location menu so its equipped markers update.
		/// </summary>
		private void OnEquipPressed()
		{
			Hide();

			if (vehicleSelected)
			{
				GameData.SetVehicle(vehicleSelected.index);
				WorldMap.instance.locationMenu.Refresh(true);

				Analytics.MapOptionButton("vehicleselect");
			}
			if (costumeSelected)
			{
				GameData.SetCostume(costumeSelected.driver, costumeSelected.index);
				GameData.SetDriver(costumeSelected.driver);
				WorldMap.instance.locationMenu.Refresh(true);

				Analytics.MapOptionButton("costumeselect");
			}
		}

		private void OnBuyPressed()
		{
			if (buyFunc != null) buyFunc(productid);
		}

		private void OnClosePressed()
		{
			Hide();
		}
	}

	private GiftPopup giftPopup;
	/// <summary>
	/// Reward dialog for the daily gift, a secret prize or a seasonal present. It picks a random
	/// reward from a pool built by `_Init`, grants it when the player taps Done or Equip, and
	/// reports the result type to a callback.
	/// </summary>
	class GiftPopup : FilledGraphicItem
	{

		public enum GiftType
		{
			NONE,
			COINS,
			MILES,
			VEHICLE,
			COSTUME,
		}

		public enum Mode
		{
			NONE,
			DAILY_GIFT,
			SECRET_PRIZE,
			SEASONAL_GIFT,
		}

		private GameObject equipBtnObj;
		private Action onEquipAction;

		private UI.Image image;
		private Sprite coinSprite;
		private Sprite milesSprite;

		private UI.Image armorImage;
		private UI.Image shieldImage;
		private UI.Image lmgImage;
		private UI.Image missileImage;

		/* Prize pool variables, so we don't have to reallocate this list over and over again with
		 * every gift. */
		static List<int> prizePool = new List<int>();
		private string analyticsTag = string.Empty;

		private int idx = -1;
		private bool allVehiclesCollected = false;
		private bool allCostumesCollected = false;
		private Action<GiftType> onComplete;
		private GiftType type;
		private Action applyGift;

		public GiftPopup(Transform root) : base(root)
		{
			image = root.Get<UI.Image>("Panel/Frame/Coins");
			coinSprite = image.sprite;
			milesSprite = root.Get<UI.Image>("Panel/Frame/Miles").sprite;

			AddGraphic(image);
			AddGraphic(root.Get<UI.Text>("Panel/Name"));
			AddGraphic(root.Get<UI.Text>("Panel/Header"));

			equipBtnObj = root.Find("Panel/Options/Equip").gameObject;
			equipBtnObj.Get<UI.Button>().Set(OnEquipPressed);
			root.Get<UI.Button>("Panel/Options/Done").Set(OnDonePressed);

			armorImage  = root.Get<UI.Image>("Panel/Frame/Armor");
			shieldImage = root.Get<UI.Image>("Panel/Frame/Shield");
			lmgImage    = root.Get<UI.Image>("Panel/Frame/LMG");
			missileImage= root.Get<UI.Image>("Panel/Frame/Missile");
		}

		/// <summary>
		/// Fills the shared `prizePool` with coin amounts, then mile amounts, then the indices of
		/// every vehicle and costume accepted by the validators, counting each group. It then picks
		/// one entry at random and sets `type` from the group it falls in. `idx` becomes the amount
		/// for coins and miles, or the catalogue index for vehicles and costumes. If the pool is
		/// empty, `PRIZE_COST` coins are added so the result is never NONE.
		/// </summary>
		private static void _Init(
			ref GiftType type, ref int idx,
			Func<VehicleInfo, int, bool> isVehicleValid, Func<CostumeItemInfo, int, bool> isCostumeValid,
			int[] coinRewards = null, int[] milesRewards = null)
		{
			// The list is static and shared by all gift popups, so each call clears it first.
			prizePool.Clear();

			int numCoinRewards = 0;
			if (coinRewards != null)
			{
				for (int i = 0; i < coinRewards.Length; i++)
				{
					prizePool.Add(coinRewards[i]);
				}
				numCoinRewards = coinRewards.Length;
			}

			int numMilesRewards = 0;
			if (milesRewards != null)
			{
				for (int i = 0; i < milesRewards.Length; i++)
				{
					prizePool.Add(milesRewards[i]);
				}
				numMilesRewards = milesRewards.Length;
			}

			var vehicles = VehicleInfoSet.instance.data;
			int numVehicles = 0;
			if (isVehicleValid != null)
			{
				for (int i = 0; i < vehicles.Length; i++)
				{
					if (isVehicleValid(vehicles[i], i))
					{
						prizePool.Add(i);
						numVehicles++;
					}
				}
			}

			var costumes = CostumeInfoSet.instance.data;
			int numCostumes = 0;
			if (isCostumeValid != null)
			{
				for (int i = 0; i < costumes.Length; i++)
				{
					if (isCostumeValid(costumes[i], i))
					{
						prizePool.Add(i);
						numCostumes++;
					}
				}
			}

			// Because you have to get something.
			// Give me that Scrooge McDuck treatment.
			if (prizePool.Count == 0)
			{
				numCoinRewards = 1;
				prizePool.Add((int)WorldMap.PRIZE_COST);
			}

			// Example: coins [100], no miles, vehicles 4 and 7, costume 9 gives pool [100,4,7,9].
			// A roll of 2 fails the coin test, becomes 1, fails the empty miles test, and lands in
			// the vehicle group. Type is then VEHICLE and idx is pool[1+1+0] = 7.
			idx = UnityEngine.Random.Range(0, prizePool.Count);

			if (idx < numCoinRewards)
			{
				type = GiftType.COINS;
				idx = prizePool[idx];
			}
			else
			{
				idx = idx - numCoinRewards;
				if (idx < numMilesRewards)
				{
					type = GiftType.MILES;
					idx = prizePool[idx + numCoinRewards];
				}
				else
				{
					idx = idx - numMilesRewards;
					if (idx < numVehicles)
					{
						type = GiftType.VEHICLE;
						idx = prizePool[idx + numCoinRewards + numMilesRewards];
					}
					else
					{
						idx = idx - numVehicles;
						if (idx < numCostumes)
						{
							type = GiftType.COSTUME;
							idx = prizePool[idx + numCoinRewards + numMilesRewards + numVehicles];
						}
						else
						{
							type = GiftType.NONE;
						}
					}
				}
			}
		}

		/// <summary>
		/// Raises the lock event, resolves a reward for the mode, and either finishes at once with
		/// NONE or fills and shows the dialog. Before the switch, type is reset to NONE and idx to
		/// -1, so a mode that skips `_Init` ends with no gift.
		/// </summary>
		public void Show(Mode mode, Action<GiftType> onComplete)
		{
			// The lock is raised through the event only; the map's own `state` field is left
			// unchanged.
			if (onLockedState != null) onLockedState(true);

			this.onComplete = onComplete;
			transform.Find("Panel").localScale = Vector3.zero;

			Sprite icon = null;
			string label = null;
			onEquipAction = null;

			type = GiftType.NONE;
			idx = -1;

			var headerText = string.Empty;

			switch(mode)
			{
				case Mode.DAILY_GIFT:
					headerText = Translation.Get("mapscreen.gift.daily");

					// The very first daily present is always `PRIZE_COST` coins and sets the
					// `FirstPresent` flag so later presents are random.
					int nextCoins = 1;

					if (!GameData.GetFlag(GameData.GameFlag.FirstPresent))
					{
						GameData.SetFlag(GameData.GameFlag.FirstPresent);
						nextCoins = (int)PRIZE_COST;
					}
					else
					{
						// Random split: below 0.6 gives 100 coins (60%), below 0.9 gives 150
						// (30%), and the rest gives `PRIZE_COST` (10%).
						var random = UnityEngine.Random.value;
						if (random < 0.6f)
						{
							nextCoins = 100;
						}
						else if (random < 0.9f)
						{
							nextCoins = 150;
						}
						else
						{
							nextCoins = PRIZE_COST;
						}
					}
					var coinRewards = new int[] { nextCoins };
					var milesRewards = new int[] { };
					GiftPopup._Init(ref type, ref idx, null, null, coinRewards, milesRewards);

					// The present is marked collected and saved as soon as it is rolled, before
					// the player sees it.
					GameData.SetPresentCollected();
					GameData.Save(false);

					break;
				case Mode.SECRET_PRIZE:
					headerText = Translation.Get("mapscreen.gift.secret");
					var currentTheme = ThemeMapDatabase.instance.GetMapIndex(ThemeInfo.current);
					var numSecretsInThisTheme = ThemeMapDatabase.instance.content[currentTheme].secretIDs.Length;

					// Themes with no secrets skip `_Init`, so type stays NONE and no popup
					// appears. Otherwise the pool holds the theme's secret vehicles and costumes
					// the player does not own yet, or `PRIZE_COST` coins if all are owned.
					if (numSecretsInThisTheme > 0)
					{
						var validVehicles = ThemeMapDatabase.instance.GetSecretVehiclesInTheme(currentTheme);
						Func<VehicleInfo, int, bool> isVehicleValid = delegate (VehicleInfo info, int i) {
							// Already unlocked.
							if (GameData.GetVehicleAvailable(i)) return false;
							for (int j = 0; j < validVehicles.Length; j++)
							{
								if (validVehicles[j].index == i) { return true; }
							}
							return false;
						};

						var validCostumes = ThemeMapDatabase.instance.GetSecretCostumesInTheme(currentTheme);
						Func<CostumeItemInfo, int, bool> isCostumeValid = delegate (CostumeItemInfo info, int i) {
							// Already unlocked.
							if (GameData.GetCostumeAvailable(i)) return false;
							for (int j = 0; j < validCostumes.Length; j++)
							{
								if (validCostumes[j].index == i) { return true; }
							}
							return false;
						};

						GiftPopup._Init(ref type, ref idx, isVehicleValid, isCostumeValid);
					}
					break;

				case Mode.SEASONAL_GIFT:
					headerText = Translation.Get("mapscreen.gift.free");
					int presentsCollectedStreak;
					// With the seasonal event active, the reward depends on the present streak: 0
					// gives 100 coins, 1 gives `PRIZE_COST` coins, 2 gives `PRIZE_COST` coins or
					// an eligible costume, 3 gives an eligible costume or vehicle, and 4 gives one
					// of the two listed vehicles. Any streak whose pool comes out empty falls back
					// to `PRIZE_COST` coins in `_Init`.
					if (SeasonsBase.Get("ChristmasGifts").active)
					{
						presentsCollectedStreak = GameData.GetPresentsForSeasonCollectedStreak();
						// From a streak of 5 on, the `break` leaves the switch before the present
						// is marked collected, and type stays NONE.
						if (presentsCollectedStreak >= 5) {
							break;
						}

						Func<VehicleInfo, int, bool> isVehicleValid = null;
						Func<CostumeItemInfo, int, bool> isCostumeValid = null;
						int[] streakRewards = null;

						// Items from a set beyond the last unlocked theme are excluded, so rewards
						// never come from later parts of the map.
						var furthestSet = ThemeMapDatabase.instance.GetIndexOfLastUnlockedTheme();
						switch(presentsCollectedStreak)
						{
							case 0:
								streakRewards = new int[] { 100 };
							break;

							case 1:
								streakRewards = new int[] { (int)WorldMap.PRIZE_COST };
							break;

							case 2:
								streakRewards = new int[] { (int)WorldMap.PRIZE_COST };
								isCostumeValid = delegate (CostumeItemInfo info, int i) {
									if (info.set > furthestSet ||
									i == 0 || i == 1 || // fail, whoever the second driver is
									GameData.GetCostumePurchased(i) || // fail, purchased costume
									GameData.GetCostume(GameData.GetDriver()) == i || // fail, equipped driver
									CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None) // cant collect bosses without necessary abilities)
									{
										return false;
									}
									return true;
								};
							break;

							case 3:
								isCostumeValid = delegate (CostumeItemInfo info, int i) {
									if (info.set > furthestSet ||
									i == 0 || i == 1 || // fail, whoever the second driver is
									GameData.GetCostumePurchased(i) || // fail, purchased costume
									GameData.GetCostume(GameData.GetDriver()) == i || // fail, equipped driver
									CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None) // cant collect bosses without necessary abilities)
									{
										return false;
									}
									return true;
								};

								isVehicleValid = delegate (VehicleInfo info, int i) {
									return
									info.set <= furthestSet && // fail, too new for this save
									!GameData.GetVehicleAvailable(i) && // fail, purchased vehicle
									i != GameData.GetVehicle() && // fail, equipped vehicle
									i != 0 &&  // fail, the Default Seraph
									!info.special; // fail, cant collect special vehicles because of ability gating

								};
							break;

							case 4:
								isVehicleValid = delegate (VehicleInfo info, int i) {
									return
									info.set <= furthestSet && // fail, too new for this save
									(DraranorString.Compare(info.id, "car.hornet3") ||	/* vehicles with sensible starting costumes */
									DraranorString.Compare(info.id, "bike.apeh6")) &&
									!GameData.GetVehicleAvailable(i) && // fail, purchased vehicle
									i != GameData.GetVehicle() && // fail, equipped vehicle
									i != 0;  // fail, the Default Seraph
								};
							break;
						}
						GiftPopup._Init(ref type, ref idx, isVehicleValid, isCostumeValid, streakRewards, null);
					}
					else
					{
						// Without the seasonal event, the pool has no coins: it holds any premium
						// vehicle not owned or equipped, plus any costume that is not index 0 or
						// 1, is not bought or equipped, and has no special ability.
						Func<VehicleInfo, int, bool> isVehicleValid = delegate (VehicleInfo info, int i) {
							if (GameData.GetVehicleAvailable(i) || // Already unlocked.
							i == GameData.GetVehicle() || // Already equipped.
							!info.premium ||              // First option is premium only
							i == 0)
							{
								return false;
							}
							return true;
						};

						Func<CostumeItemInfo, int, bool> isCostumeValid = delegate (CostumeItemInfo info, int i) {
							if (i == 0 || i == 1 ||	        // The second driver is the player in every vehicle at this point
							GameData.GetCostumePurchased(i) || // Already unlocked.
							GameData.GetCostume(GameData.GetDriver()) == i ||// Already equipped.
							CostumeInfoSet.instance.GetCostume(i).specialAbility != CrashEffect.Effect.None) // bosses are for map rewards only
							{
								return false;
							}
							return true;
						};
						GiftPopup._Init(ref type, ref idx, isVehicleValid, isCostumeValid, null);
					}

					// Reached on every seasonal path except the streak-of-5 `break`, so the
					// present is recorded and saved as soon as it is rolled.
					GameData.SetPresentForSeasonCollected();
					GameData.Save(false);
					break;
			}

			// With nothing to give, the lock is released and the completion callback runs at once,
			// so chained actions still continue.
			if (type == GiftType.NONE)
			{
				if (onLockedState != null) onLockedState(false);
				if (onComplete != null)
				{
					onComplete(type);
				}
				return;
			}

			switch(type)
			{
			case GiftType.COINS:
				icon = this.coinSprite;
				label = Translation.Format("mapscreen.gift.coins", idx);
				image.color = Color.white;

				analyticsTag = "coins." + idx;
				// The grant is stored as a closure and runs from either button. Each grant saves
				// immediately, so the reward is kept even if the popup is closed some other way.
				applyGift = delegate {
					GameData.AddPresentCoins(idx);
					CoinBlinger.instance.SpawnBling(Vector3.zero, idx);
					GameData.Save(false);  // Save right away even if player doesn't tap Done.
					Analytics.GainResource("Coins", idx, "DailyReward", "OtherCoin");
				};
			break;

			case GiftType.MILES:
				icon = this.milesSprite;
				label = Translation.Format("mapscreen.gift.miles", idx);
				image.color = Color.white;

				analyticsTag = "miles." + idx;
				applyGift = delegate {
					GameData.AddDistanceFromReward(idx);
					GameData.Save(false);  // Save right away even if player doesn't tap Done.
					Analytics.GainResource("Distance", idx, "DailyReward", "OtherDistance");
				};
			break;

			case GiftType.VEHICLE:
				var vehicle = VehicleInfoSet.instance.GetData(idx);
				icon = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, vehicle.index);
				label = vehicle.label;
				image.color= Color.white;
				onEquipAction = delegate () {
					GameData.SetVehicle(vehicle.index);
				};
				applyGift = delegate ()
				{
					GameData.SetVehicleUnlocked(vehicle.index);
					GameData.Save(false);  // Save right away even if player doesn't tap Done.
				};
				analyticsTag = "vehicle." + vehicle.id;
			break;

			case GiftType.COSTUME:
				var costume = CostumeInfoSet.instance.GetData(idx);
				var renderType = costume.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume;

				icon = ItemPreviewSystem.instance.CreateItemSprite(renderType, costume.index);
				label = costume.label;
				image.color = Color.white;
				onEquipAction = delegate () {
					GameData.SetDriver(costume.driver);
					GameData.SetCostume(costume.driver, costume.index);
				};
				applyGift = delegate ()
				{
					GameData.SetCostumeUnlocked(costume.index);
					GameData.Save(false);  // Save right away even if player doesn't tap Done.
				};
				analyticsTag = "costume." + costume.GetCostumeID();
			break;
			}

			FillGraphics(icon, label, headerText);
			equipBtnObj.SetActive(onEquipAction != null);

			SetActive(true);
		}

		/// <summary>
		/// The gift is granted before it is equipped, so an item is unlocked before it is made
		/// current. Lock release and completion come last, letting the callback start the next
		/// chained step.
		/// </summary>
		private void OnEquipPressed()
		{
			equipBtnObj.SetActive(false);
			SetActive(false);

			Analytics.CompletedMapMilestone(analyticsTag, true);

			if (applyGift != null)
			{
				applyGift();
			}
			if (onEquipAction != null)
			{
				onEquipAction();
			}
			if (onLockedState != null)
			{
				onLockedState(false);
			}
			if (onComplete != null)
			{
				onComplete(type);
			}
		}

		/// <summary>
		/// Grants the gift without equipping it, then releases the lock and reports the gift type.
		/// Milestone analytics are logged with the equipped flag set to false.
		/// </summary>
		public void OnDonePressed()
		{
			SetActive(false);

			Analytics.CompletedMapMilestone(analyticsTag, false);

			if (applyGift != null)
			{
				applyGift();
			}

			if (onLockedState != null)
			{
				onLockedState(false);
			}
			if (onComplete != null)
			{
				onComplete(type);
			}
		}
	}

	/// <summary>
	/// Deferred request to render an item sprite at shop-tile size and hand it to a callback. It is
	/// queued so the renders can be spread over frames.
	/// </summary>
	private struct ImageFillRequest
	{
		private Action<Sprite> onComplete;
		private ItemPreviewSystem.ItemType type;
		private int index;
		private Material material;

		public ImageFillRequest(Action<Sprite> onComplete, ItemPreviewSystem.ItemType type, int index, Material overrideMaterial = null)
		{
			this.onComplete = onComplete;
			this.type = type;
			this.index = index;
			this.material = overrideMaterial;
		}

		public void Invoke()
		{
			onComplete(ItemPreviewSystem.instance.CreateItemSprite(type, index, UIMapLocationMenu.SHOP_TILE_RENDER_SIZE));
		}
	}

	/// <summary>
	/// Last in, first out: `Update` renders the most recently queued request first, at most one per
	/// frame.
	/// </summary>
	private Stack<ImageFillRequest> imageFillRequests = new Stack<ImageFillRequest>();

	// Lifecycle
	public static WorldMap instance { get { return GameManager.instance.worldMap; } }
	#region MonoBehaviour Implementation
	void Awake()
	{
		Setup();
	}
	/// <summary>
	/// Each enable subscribes to store transaction updates, which `OnDisable` unsubscribes, and
	/// asks the store for fresh prices.
	/// </summary>
	void OnEnable()
	{
		open = true;

		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
		InitializePricing();

		RefreshExtrasButton();
	}

	/// <summary>
	/// Static latch that makes the map ignore the back button. It is set in any frame where the
	/// item popup or location menu is active, and after the map handles a back press, and is
	/// cleared only when the back button is released.
	/// </summary>
	private static bool BtnHack;
	private float lastTextureSizeChange;
	/// <summary>
	/// Sprite renders and background resizing happen only when nothing is moving: no focus
	/// transition, no pending refocus, and no location menu transition.
	/// </summary>
	void Update()
	{
		if (!transitioning &&
		    newFocusTarget == Vector3.zero &&
		    newFocusNode == Vector3.zero &&
		    !locationMenu.IsTransitioning())
		{
			if (imageFillRequests.Count > 0)
			{
				imageFillRequests.Pop().Invoke();
			}
			UpdateBackgroundImage();
		}

		if (itemPopup.active)
		{
			itemPopup.Update();
			BtnHack = true;
		}
		if (locationMenu.gameObject.activeSelf)
		{
			BtnHack = true;
		}

		// Back closes the topmost map dialog in order: postcard, then milestone, then gift. With
		// none open it speeds up the distance animation.
		if(Gamepad.GetButtonDown(Gamepad.Button.BACK) && !PopupDialog.anInstanceIsActive && !itemPopup.active && !BtnHack)
		{
			Debug.Log("kovo--WorldMap--Escape--BACK=="+Gamepad.GetButtonDown(Gamepad.Button.BACK));

			if (unlockPostcard.active)
			{
				unlockPostcard.Hide();
			}
			else if (milestonePopup.active)
			{
				milestonePopup.OnDonePressed();
			}
			else if (giftPopup.active)
			{
				giftPopup.OnDonePressed();
			}
			else
			{
				SkipProgress();
			}
			BtnHack = true;
		}


		if(Gamepad.GetButtonUp(Gamepad.Button.BACK))
		{
			BtnHack = false;
		}
	}
	/// <summary>
	/// Keeps the background plate fed with a render texture that matches its on-screen pixel size.
	/// The size is measured on the first call (marked by -1) and then at most every 0.2 seconds; in
	/// between, the last size is reused.
	/// </summary>
	private void UpdateBackgroundImage()
	{
		if ((this.lastWidth == -1 && this.lastHeight == -1)
		    || (Time.time - lastTextureSizeChange) > 0.2f)
		{
			Vector2 size = Vector2.zero;
			Vector3[] vectors = new Vector3[4];
			backgroundImage.rectTransform.GetWorldCorners(vectors);
			size.x = vectors[2].x - vectors[0].x;
			size.y = vectors[2].y - vectors[0].y;

			Vector2 canvasScale = new Vector2(
				backgroundImage.canvas.transform.localScale.x,
				backgroundImage.canvas.transform.localScale.y);

			Vector2 realSizeOfTexture = new Vector2(
				size.x * canvasScale.x,
				size.y * canvasScale.y);

			int maxTextureSize = 1024;
			int systemMemory = SystemInfo.systemMemorySize;
			if (systemMemory <= 512) {
				maxTextureSize = 512;
			} else if (systemMemory <= 1024) {
				maxTextureSize = 1024;
			} else if (systemMemory <= 2048) {
				maxTextureSize = 2048;
			} else {
				maxTextureSize = 4096;
			}

			// Each dimension is clamped to the memory-based cap on its own, so unlike the item
			// popup the aspect is not preserved when capping.
			int height = Mathf.Min(maxTextureSize, (int)realSizeOfTexture.y);
			int width = Mathf.Min(maxTextureSize, (int)realSizeOfTexture.x);

			this.lastWidth = width;
			this.lastHeight = height;
			lastTextureSizeChange = Time.time;
		}
		// The texture is requested from the rig on every call, including frames where the size was
		// not measured again.
		backgroundImage.texture = WorldMapRig.instance.GetRenderTexture(this.lastWidth, this.lastHeight);
	}
	/// <summary>
	/// If a focus zoom is in progress, the scroll view's position and scale are restored before the
	/// location menu is hidden.
	/// </summary>
	void OnDisable()
	{
		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
		open = false;

		if (focusingOnMap)
		{
			ResetAfterFocus();
		}

		locationMenu.Hide();
	}
	#endregion MonoBehaviour Implementation

	#region Pops
	/// <summary>
	/// Tap on a shop tile. Shop type 0 means vehicle and any other value means costume. An owned
	/// item is equipped at once and the menu refreshed; an item that is not owned opens the preview
	/// popup instead.
	/// </summary>
	public void OnSelectItem(int shopType, int index)
	{
		if (shopType == 0)
		{
			VehicleInfo info = VehicleInfoSet.instance.data[index];
			if (GameData.GetVehicleAvailable(info.index))
			{
				GameData.SetVehicle(info.index);
				locationMenu.Refresh();
				Analytics.MapOptionButton("vehicleselect-quick");
			}
			else
			{
				OnViewItem(shopType, index);
			}
		}
		else
		{
			CostumeItemInfo info = CostumeInfoSet.instance.data[index];
			if (GameData.GetCostumeAvailable(info.index))
			{
				GameData.SetDriver(info.driver);
				GameData.SetCostume(info.driver, info.index);
				locationMenu.Refresh();
				Analytics.MapOptionButton("costumeselect-quick");
			}
			else
			{
				OnViewItem(shopType, index);
			}
		}
	}

	/// <summary>
	/// Opens the preview with the cached store price, which is null when no price has been
	/// received. The locked-state event is raised afterwards; the popup's close callback lowers it
	/// again.
	/// </summary>
	public void OnViewItem(int shopType, int index)
	{
		if (shopType == 0)
		{
			VehicleInfo info = VehicleInfoSet.instance.data[index];
			itemPopup.Show(info, GetPrice(info.id));
			Analytics.MapOptionButton("vehiclepreview");
		}
		else
		{
			CostumeItemInfo info = CostumeInfoSet.instance.data[index];
			itemPopup.Show(info, GetPrice(info.GetId()));
			Analytics.MapOptionButton("costumepreview");
		}

		if(onLockedState != null){
			onLockedState(true);
		}
	}
	#endregion Pops

	#region Locations
	/// <summary>
	/// Applies the location's theme, then fades out. After the fade it hides the menu, deactivates
	/// the map and starts the game.
	/// </summary>
	private void Play(ThemeMapDatabase.MapLocation location)
	{
		SetLocation(location);
		Fader.instance.FadeOut(0.25f, true, delegate() {
			locationMenu.Hide();
			gameObject.SetActive(false);
			GameManager.TriggerGameStart();
		});

		Analytics.MapOptionButton("play");
	}

	/// <summary>
	/// Does nothing unless the player has at least `PRIZE_COST` coins. Otherwise it sets the theme
	/// and switches the HUD to the prize screen.
	/// </summary>
	private void Prize(ThemeMapDatabase.MapLocation location)
	{
		if(GameData.GetTotalCoinCount() < PRIZE_COST)
		{
			return;
		}

		SetLocation(location);

		HUDManager.instance.GoToScreen(HUDManager.Screen.Prize);

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		Analytics.MapOptionButton("prize");
	}

	/// <summary>
	/// Analytics get a placeholder name for a null location, and the code then falls back to the
	/// first map location. The theme index is found by reference equality in the theme set, and
	/// that index becomes both the current theme and the saved preference.
	/// </summary>
	private static void SetLocation(ThemeMapDatabase.MapLocation location)
	{
		Analytics.MapOptionButton("changedlocation-" + (location != null ? location.theme.themeUIname : "parts.unknown"));

		if (location == null) location = ThemeMapDatabase.instance.content[0];
		BrakesThemeInfo theme = location.theme;
		var index = Array.FindIndex(ThemeInfoSet.instance.data, delegate(ThemeInfo data) {
			return data == theme;
		});
		ThemeInfo.SetTheme(index);
		ThemeInfo.SetThemePreference(ThemeInfo.currentIndex);
	}
	#endregion Locations

	#region MapState
	/// <summary>
	/// Pin and extras taps are ignored while the map is fading in, zoomed onto a location, or
	/// locked for a transition.
	/// </summary>
	bool inputBlocked { get { return fadingIn || focusingOnMap || state == State.TransitionLocked; } }

	private bool setup;
	public int themeOnOpen = -1;
	/// <summary>
	/// One-time wiring, guarded by `setup`; both `Awake` and `OpenMap` call it. It caches scene
	/// references by child path, registers the menu callbacks, creates the popups, and instantiates
	/// milestone markers for every road segment between consecutive locations.
	/// </summary>
	private void Setup()
	{
		if(setup) return;

		themeOnOpen = ThemeInfo.currentIndex;

		locations = ThemeMapDatabase.instance.GetAllValidLocations();

		scrollview = transform.Get<UI.ScrollRect>("Area");

		scrollBarParentObj = transform.Find("Scrollbar").gameObject;

		backgroundImage = transform.Get<UI.RawImage>("Area/Viewport/Content/GuidePlate");

		locationPins    = scrollview.content.Find("LocationPins");

		locationMenu    = transform.Get<UIMapLocationMenu>("LocationMenu");
		// The menu calls back into this class to play, claim a prize, select or view an item, and
		// queue or clear sprite renders.
		locationMenu.Initialize(
			Play,
			Prize,
			OnSelectItem,
			OnViewItem,
			CreateImageFillRequest,
			ClearImageFillRequests);

		unlockPostcard = new PostcardPopup(transform.Find("UnlockPopup"));
		unlockPostcard.transform.Get<UI.Button>("Panel/Close").Set(unlockPostcard.Hide);

		itemPopup = new ItemPopup(transform.Find("ItemPopup"),
			delegate () { if (onLockedState != null) onLockedState(false); },
			delegate (string item) { StartTransaction(item); }
		);

		mapLocations   = scrollview.content.GetComponentsInChildren<UIMapLocation>();
		// The first pin's tap hint appears only before any distance has been travelled, that is,
		// while the total is below 1.
		DraranorExtensions.First(mapLocations).transform.Find("TapHint").gameObject.SetActive(GameData.GetTravelledDistanceTotal() < 1f);

		// One marker array per road segment. Entries are filled only for pins that have a
		// following pin.
		locationMilestones = new MilestoneMarker[ThemeMapDatabase.instance.GetFinalLevelIndex()][];
		milestoneMarkerRoot = scrollview.content.Find("Milestones");
		milestoneMarkerTemplates = milestoneMarkerRoot.GetChildren();

		milestonePopup = new MilestonePopup(transform.Find("MilestonePopup"));

		for(int i = 0 ; i < mapLocations.Length ; i++ )
		{
			var mapLocation = mapLocations[i];
			// Copies the loop variable so each pin's tap delegate keeps its own index.
			int index = i;
			mapLocation.Initialize(delegate()
			{
				if (inputBlocked) return;

				OpenMapLocation(index);
			});

			if ( i < mapLocations.Length-1 )
			{
				var milestones = MapMilestoneInfoSet.instance.GetMilestonesInRange(locations[i].unlockDistance, locations[i+1].unlockDistance);
				locationMilestones[i] = new MilestoneMarker[milestones.Length];
				for(int m = 0 ; m < milestones.Length; m++)
				{
					var milestone = milestones[m];
					// The marker template is chosen by casting the milestone type to an int and
					// using it as the child index.
					locationMilestones[i][m] = new MilestoneMarker(Instantiate(milestoneMarkerTemplates[(int)milestone.type], milestoneMarkerRoot), milestone);
				}
			}
		}

		giftPopup = new GiftPopup(transform.Find("GiftPopup"));

		lineEndCap = scrollview.content.Find("LineEndCap");
		lineRenderer = scrollview.content.Find("LineRenderer").GetComponent<CanvasLineRenderer>();


		extrasBtn = scrollview.content.Get<UI.Button>("Extras");
		extrasBtn.onClick.AddListener(delegate()
		{
			if (inputBlocked) return;
			OpenMapLocation(-1);
		});

		statsTicker = scrollview.content.Find("TickerContainer").gameObject;
		statsTickerMask = statsTicker.Get<UI.Mask>();

		var bg = transform.Get<UI.Image>("BG");
		focusTarget = bg.transform;
		WorldMapRig.instance.SetBackgroundColor(bg.color);

		progressDisplayObj = transform.Find("Progress").gameObject;

		progressDisplayFill = transform.Get<UI.Image>("Progress/Fill");
		progressDisplayText = transform.Get<UI.Text>("Progress/Text");

		progressSkipBtn = transform.Get<UI.Button>("Progress/Skip");
		progressSkipBtn.onClick.AddListener(delegate()
		{
			SkipProgress();
		});

		SetCurrentScaleMarker(MARKER_SCALE);

		setup = true;
	}

	/// <summary>
	/// Builds a sprite from image bytes stored as a text asset. The bytes are decoded into a new
	/// texture, and the sprite covers the whole texture with a bottom-left pivot.
	/// </summary>
	private Sprite GetLogoSprite()
	{
		TextAsset imgRsrc = Resources.Load<TextAsset>(Global.ResourceRoot + "/Map/Images/Faily_Logo_color.png");
		byte[] imgBytes = imgRsrc.bytes;
		Texture2D logoTex = new Texture2D(2, 2);
		logoTex.LoadRawTextureData(imgBytes);
		logoTex.LoadImage(imgBytes);
		Rect rect = new Rect(0, 0, logoTex.width, logoTex.height);
		Vector2 pivot = Vector2.zero;
		return Sprite.Create(logoTex, rect, pivot);
	}

	/// <summary>
	/// Index of the pin whose road segment contains the player's distance, or the last pin once the
	/// whole road is covered. Pins after it are locked, and -1 means it has not been computed yet.
	/// </summary>
	int farthestUnlockedLocationIndex = -1;
	/// <summary>
	/// If the map is already active this only runs the callback. Otherwise it activates the map,
	/// sets lock, label and progress for every pin from the applied distance, places the milestone
	/// markers, and then starts the fade-in coroutine.
	/// </summary>
	void CreateInitialState(Action onComplete = null)
	{
		if( gameObject.gameObject.activeSelf )
		{
			if(onComplete != null)
			{
				onComplete();
			}
			return;
		}

		ToggleScrollEnable(false, true);
		gameObject.SetActive(true);

		Setup();

		var distance = GameData.GetAppliedDistanceTotal();
		var currentTheme = ThemeInfo.current as BrakesThemeInfo;

		farthestUnlockedLocationIndex = -1;

		lineRenderer.ClearLine();

		for (int i = 0; i < mapLocations.Length; i++)
		{
			var mapLocation = mapLocations[i];
			var i2 = i;

			// The check uses the value from before this pass, so pins are unlocked up to and
			// including the one where the distance first falls inside a segment, and every pin
			// after it is locked.
			mapLocation.SetLocked(farthestUnlockedLocationIndex != -1, false);

			if (farthestUnlockedLocationIndex == -1)
			{
				// Label
				var vehicles = VehicleInfoSet.instance.GetThemeLocationVehicles(i2);
				// Unlocked pins show how many of their location's vehicles and costumes are owned,
				// out of the total, for example "3/5".
				var costumes = CostumeInfoSet.instance.GetThemeLocationCostumes(i2);

				var unlockedCount = Array.FindAll(vehicles, delegate (VehicleInfo vehicle) {
						return GameData.GetVehicleAvailable(vehicle.index);
					}).Length + Array.FindAll(costumes, delegate (CostumeItemInfo costume) {
						return GameData.GetCostumeAvailable(costume.index);
					}).Length;

				mapLocation.SetLabel(unlockedCount + "/" + (vehicles.Length + costumes.Length));

				if (i < mapLocations.Length - 1)
				{
					var nextDistance = locations[i + 1].unlockDistance;

					// Example: unlock distances [0, 1000, 3000] with distance 1500. Pin 0 has 1500
					// ≥ 1000, so its road is full (1). Pin 1 has 1500 < 3000, so its progress is
					// (1500−1000)/2000 = 0.25, the end cap goes there, and pin 2 is labelled with
					// 1500 to go.
					if(distance < nextDistance)
						{
						mapLocation.SetProgression(GetRoadProgression(i, distance));
						SetCurrentPositonMarker(
							mapLocation.progressionLine.endPosition,
							mapLocation.progressionLine.endDirection);

						farthestUnlockedLocationIndex = i;

						mapLocations[i + 1].SetLabel(Translation.Format("mapscreen.mtogo",
						                                                        Mathf.FloorToInt(nextDistance - distance)));
					}
					else
					{
						mapLocation.SetProgression(1f);
					}
				}
				else
				{
					// Reaching the last pin means the whole road is covered. It becomes the
					// farthest unlocked pin, and the end cap is hidden.
					farthestUnlockedLocationIndex = i;

					lineEndCap.gameObject.SetActive(false);
				}

				// Only the first pin whose theme name matches the current theme is used, and only
				// when no location was requested.
				if (lastLocationIdx == -1 && locations[i].theme.name == currentTheme.name)
				{
					lastLocationIdx = i;
				}
			}
			else
			{
				if (i < mapLocations.Length - 1)
				{
					mapLocation.SetProgression(0f);
				}
			}

			// Markers not yet reached are placed along the segment's line at the fraction of the
			// way their unlock distance lies between the two pins.
			if (i < mapLocations.Length - 1)
			{
				for(int j = 0; j < locationMilestones[i].Length; j++)
				{
					var marker = locationMilestones[i][j];
					if (distance < marker.data.unlockDistance)
					{
						var markerProgress = GetRoadProgression(i, marker.data.unlockDistance);
						var position = mapLocations[i].progressionLine.GetLinePositionAt(markerProgress);
						marker.SetPosition(position);
					}
				}
			}

			RefreshMilestones(distance, i);
		}

		if(lastLocationIdx == -1)
		{
			lastLocationIdx = 0;
		}

		StartCoroutine(WaitToFadeLogo(onComplete));
	}

	/// <summary>
	/// A segment's marker is shown only if the distance has reached the segment's start pin but has
	/// not passed the marker's own unlock distance. Markers already collected, and markers on
	/// segments not yet reached, are hidden.
	/// </summary>
	private void RefreshMilestones(float distance, int index)
	{
		if (index < mapLocations.Length - 1)
		{
			for(int j = 0; j < locationMilestones[index].Length; j++)
			{
				var marker = locationMilestones[index][j];
				if (distance > marker.data.unlockDistance)
				{
					marker.SetActive(false);
				}
				else if ( distance < locations[index].unlockDistance)
				{
					marker.SetActive(false);
				}
				else
				{
					marker.SetActive(true);
				}
			}
		}
	}

	bool fadingIn = true;
	/// <summary>
	/// Intro sequence. Under the lock it waits a frame, selects and scrolls to `lastLocationIdx`,
	/// hides the line, markers, end cap, pins and scrollbar, and fades in from black. It then
	/// scales the pins in, fades the line up, restores the other overlays, and finally unlocks and
	/// runs `onComplete`.
	/// </summary>
	IEnumerator WaitToFadeLogo(Action onComplete)
	{
		fadingIn = true;

		if(onLockedState != null) onLockedState(true);

		var startTime = Time.time;
		// The one-frame wait lets the freshly activated layout settle before the scroll position
		// is computed.
		yield return null;

		SetSelectedMapLocationIndex(lastLocationIdx);
		ScrollToMapLocation(lastLocationIdx);

		lineRenderer.gameObject.SetActive(false);
		milestoneMarkerRoot.gameObject.SetActive(false);
		lineEndCap.gameObject.SetActive(false);
		locationPins.gameObject.SetActive(false);
		scrollBarParentObj.SetActive(false);

		yield return Fader.instance.FadeIn(0.25f, true, null);

		locationPins.gameObject.SetActive(true);

		for(int i = 0; i < mapLocations.Length; i++)
		{
			mapLocations[i].ScaleIn(this.currentLocationIndex);
		}

		// Waits until every pin reports `finishedScaling`. The 10-second limit counts from the
		// start of the coroutine, so it also includes the fade.
		bool wait = true;
		while(wait)
		{
			wait = false;
			for(int i = 0; i < mapLocations.Length; i++)
			{
				if(!mapLocations[i].finishedScaling)
				{
					wait = true;
					break;
				}
			}
			if(!wait) break;
			if (Time.time - startTime > 10f) break; /* Basically just a fail safe in case something goes wrong to avoid a softlock. */
			yield return null;
		}

		lineRenderer.SetAlpha(0f);
		lineRenderer.gameObject.SetActive(true);
		// The line alpha rises by 3 per second, so the line appears over about a third of a
		// second.
		var alpha = 0f;
		while(alpha < 1f)
		{
			lineRenderer.SetAlpha(alpha);
			alpha += Time.deltaTime * 3f;
			yield return null;
		}

		lineRenderer.SetAlpha(1f);
		milestoneMarkerRoot.gameObject.SetActive(true);
		// The end cap is shown only while the farthest unlocked pin is before the last theme.
		lineEndCap.gameObject.SetActive(farthestUnlockedLocationIndex < ThemeMapDatabase.instance.GetLastTheme());

		ToggleScrollEnable(true, true);
		scrollBarParentObj.SetActive(true);

		if(onLockedState != null) onLockedState(false);

		if(onComplete != null)
		{
			onComplete();
		}

		fadingIn = false;
	}

	/// <summary>
	/// Returns the fraction of the road from pin `nodeIndex` to the next pin that `distance` has
	/// covered, clamped to 0–1. Example: pins at 1000 and 3000 with distance 2500 give 1500/2000 =
	/// 0.75, and distance 500 gives 0. The caller must ensure `nodeIndex + 1` exists.
	/// </summary>
	private float GetRoadProgression(int nodeIndex, float distance)
	{
		var unlockDistance  = this.locations[nodeIndex].unlockDistance;
		var unlockDistance2 = this.locations[nodeIndex + 1].unlockDistance;
		var progression = (distance - unlockDistance) / (unlockDistance2 - unlockDistance);
		return Mathf.Clamp01(progression);
	}

	/// <summary>
	/// -1 marks the background size as not yet measured, so `UpdateBackgroundImage` measures on its
	/// first call.
	/// </summary>
	int lastWidth = -1;
	int lastHeight = -1;
	/// <summary>
	/// Locks the map, builds the initial state if the map is not open, and then plays the session
	/// progress animation. Scrolling and pin interaction stay disabled until that animation
	/// finishes.
	/// </summary>
	public void ShowDistanceUpdate(Action onComplete)
	{
		SetState(State.TransitionLocked);
		Action cont = delegate() {
			StartCoroutine(ShowSessionProgress(onComplete));
		};
		CreateInitialState(cont);
		ToggleScrollEnable(false, true);
		for(int i = 0; i < mapLocations.Length; i++)
		{
			mapLocations[i].EnableInteraction(false);
		}
	}

	private void SkipProgress()
	{
		bSkippedProgress = true;
	}

	/// <summary>
	/// Animates the road from the applied distance to the travelled distance, one segment at a
	/// time. Each milestone passed on the way shows its popup and waits for it, and each newly
	/// reached location shows the postcard plus its first vehicle and costume. When everything is
	/// shown, the travelled distance is committed as applied and input is restored.
	/// </summary>
	IEnumerator ShowSessionProgress(Action onComplete)
	{
		SetState(State.TransitionLocked);

		progressDisplayObj.SetActive(true);
		progressDisplayFill.fillAmount = 0f;
		progressDisplayText.text = string.Empty;

		bSkippedProgress = false;

		var firstLoop = true;
		float currentDistance = GameData.GetAppliedDistanceTotal();
		float finalDistance   = GameData.GetTravelledDistanceTotal();

		// The start pin is the one just before the first location beyond the distance. A final
		// distance beyond every location falls back to the final level index.
		int mapLocationIndex = Array.FindIndex(locations, (ThemeMapDatabase.MapLocation data) => data.unlockDistance > currentDistance) - 1;
		int finalMapLocationIndex = Array.FindIndex(locations, (ThemeMapDatabase.MapLocation data) => data.unlockDistance > finalDistance) - 1;
		if (finalMapLocationIndex < 0)
		{ //Get last level index
			finalMapLocationIndex = ThemeMapDatabase.instance.GetFinalLevelIndex();
		}

		// Only the next milestone after the current distance is tracked; a new one is fetched each
		// time one is passed.
		var next = MapMilestoneInfoSet.instance.GetNextMilestone(currentDistance);
		while (mapLocationIndex <= finalMapLocationIndex)
		{
			bool hasNext = mapLocationIndex + 1 < locations.Length;
			var mapLocation  = mapLocations[mapLocationIndex];
			var mapLocation2 = hasNext ? mapLocations[mapLocationIndex + 1] : null;
			var nextLocationIdx = mapLocationIndex + 1;

			if(mapLocationIndex + 1 < locations.Length)
			{
				var unlockDistance2   = locations[mapLocationIndex + 1].unlockDistance;
				var currentDistance2  = currentDistance;
				var finalDistance2    = Mathf.Min(finalDistance, unlockDistance2);

				var currentProgression = GetRoadProgression(mapLocationIndex, currentDistance2);
				var finalProgression   = GetRoadProgression(mapLocationIndex, finalDistance2);

				var progression = 0f;
				// Each segment animates a 0–1 timer that is mapped onto the segment's start and
				// end fractions. The line is then cleared and redrawn: full for earlier pins,
				// partial for the current one, and empty for later ones.
				while (progression < 1f)
				{
					// Example: with a duration of 0.5 s the timer gains 2 per second, so a segment
					// takes 0.5 s; after a skip it gains 20 per second and takes 0.05 s.
					var multi = this.bSkippedProgress ? 10f : 1f;
					progression = Mathf.Clamp01(progression + Time.deltaTime * (multi / distanceAnimationDuration));

					var distance = Mathf.Lerp(currentProgression, finalProgression, progression);

					lineRenderer.ClearLine();
					for (int i = 0; i < mapLocations.Length-1; i++)
					{
						var mapLocation3 = mapLocations[i];
						if(i == mapLocationIndex)
						{
							mapLocation.SetProgression(distance);
						}
						else if(i < mapLocationIndex)
						{
							mapLocation3.SetProgression(1f);
						}
						else
						{
							mapLocation3.SetProgression(0f);
						}
					}

					var position  = mapLocation.progressionLine.endPosition;
					var direction = mapLocation.progressionLine.endDirection;
					// On the first frame the marker is placed and the camera zooms onto it, and
					// the animation waits until that focus transition ends.
					if(firstLoop)
					{
						firstLoop = false;

						SetCurrentPositonMarker(position, direction);
						FocusOnLocation(position, focusTarget.position, 2.5f);
						while(transitioning)
						{
							yield return null;
						}
					}
					else
					{
						// On later frames the whole scroll view is shifted by the marker's
						// movement, so the marker stays at the same place on screen while the road
						// moves under it.
						var offset = lineEndCap.position - position;
						SetCurrentPositonMarker(position, direction);
						scrollview.transform.position += offset;
					}

					currentDistance = Mathf.Lerp(currentDistance2, finalDistance2, progression);
					// Reaching a milestone pauses the road animation until its popup is dismissed.
					// The marker visibility for the current segment is refreshed afterwards.
					if(next != null)
					{
						if (currentDistance >= next.unlockDistance)
						{
							yield return StartCoroutine(ShowMilestoneUnlock(next));
							next = MapMilestoneInfoSet.instance.GetNextMilestone(currentDistance);
							RefreshMilestones(currentDistance, mapLocationIndex);
						}
					}

					var remainingLocationDistance = Mathf.FloorToInt(unlockDistance2 - currentDistance);

					mapLocation2.SetLabel(Translation.Format("mapscreen.mtogo", remainingLocationDistance));

					progressDisplayFill.fillAmount = progression;
					progressDisplayText.text = Translation.Format("mapscreen.mtogo", remainingLocationDistance);
					yield return null;
				}
			}

			// Only segments whose end pin has been reached trigger the unlock sequence. Each popup
			// waits for the previous one to be dismissed: first the postcard, then the location's
			// first vehicle, then its first costume.
			if(mapLocationIndex < finalMapLocationIndex)
			{
				yield return StartCoroutine(ShowLocationUnlock(locations[mapLocationIndex + 1]));

				var unlockedVehicleId = DraranorExtensions.First(VehicleInfoSet.instance.GetThemeLocationVehicles(mapLocationIndex + 1)).id;
				yield return StartCoroutine(ShowMilestoneUnlock(new MapMilestone(unlockedVehicleId, MapMilestone.Type.Vehicle, -1)));

				var unlockedCostumeId = DraranorExtensions.First(CostumeInfoSet.instance.GetThemeLocationCostumes(mapLocationIndex + 1)).GetId();
				yield return StartCoroutine(ShowMilestoneUnlock(new MapMilestone(unlockedCostumeId, MapMilestone.Type.Costume, -1)));

				if(mapLocationIndex + 1 < locationMilestones.Length)
				{
					for(int i = 0; i < locationMilestones[mapLocationIndex+1].Length; i++)
					{
						locationMilestones[mapLocationIndex+1][i].SetLocked(false);
					}
				}

				if (hasNext)
				{
					if (mapLocation2 != null)
					{
						mapLocation2.SetLocked(false, true);
						SetSelectedMapLocationIndex(nextLocationIdx);
						mapLocation2.SetLabel(null);
					}

					// For normal progress, the current theme and its preference are set to the
					// farthest location reached in this session.
					if (!madeIAPProgress)
					{
						var theme = locations[finalMapLocationIndex].theme;
						var index = Array.FindIndex(ThemeInfoSet.instance.data, delegate(ThemeInfo data) {
							return data == theme;
						});
						ThemeInfo.SetTheme(index);
						ThemeInfo.SetThemePreference(index);
					}
				}
			}

			mapLocationIndex++;
			RefreshMilestones(currentDistance, mapLocationIndex);
		}

		// After a short pause, `ReleaseFocus` lets the focus coroutine return the scroll view to
		// its original position and scale.
		yield return new WaitForSeconds(0.25f);
		ReleaseFocus();
		yield return null;

		progressDisplayObj.SetActive(false);

		// Commits the travelled distance as applied, so the next opening starts from here instead
		// of animating again.
		ThemeMapDatabase.ApplyDistanceUpdate();

		for(int i = 0; i < mapLocations.Length; i++)
		{
			mapLocations[i].EnableInteraction(true);
		}

		SetState(State.Free);
		ToggleScrollEnable(true, true);

		if(onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Plays a sound, shows the postcard, and yields every frame until the postcard is no longer
	/// active.
	/// </summary>
	IEnumerator ShowLocationUnlock(ThemeMapDatabase.MapLocation location)
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
		unlockPostcard.Show(location);
		while (unlockPostcard.active) { yield return null; }
	}

	/// <summary>
	/// Fills and shows the milestone popup, then waits while it stays active; the player closes it
	/// with Equip, Done or back.
	/// </summary>
	IEnumerator ShowMilestoneUnlock(MapMilestone data)
	{
		milestonePopup.Fill(data);
		while (milestonePopup.active) { yield return null; }
	}

	private void ShowGiftPopup(GiftPopup.Mode mode, Action<GiftPopup.GiftType> onComplete)
	{
		giftPopup.Show(mode, onComplete);
	}
	#endregion MapState

	#region Open/Close

	/// <summary>
	/// Entry point for showing the map, optionally opening a location's menu afterwards. While
	/// `retain` is positive it only consumes one retain and leaves the current state in place.
	/// Otherwise it queues the eligible gifts and then either animates new distance or just builds
	/// and fades in the map.
	/// </summary>
	public void OpenMap(int openLocation = -1)
	{
		Analytics.OpenMapScreen("main");

		if (!setup)
		{
			Setup();
		}

		SetState(State.Free);

		// Cleared so that `CreateInitialState` selects the current theme's location, unless a
		// location was requested.
		lastLocationIdx = -1;

		System.Action cont = null;
		if (openLocation != -1)
		{
			lastLocationIdx = openLocation;
			cont = delegate() {
				OpenMapLocation(openLocation);
			};
		}

		if (retain < 1)
		{
			//Show Gift
			if (GameManager.totalRuns > 0)
			{
				if (GameData.TimeToNextPresent() <= TimeSpan.Zero)
				{
					// Each chained gift wraps the continuation built so far, so they run in
					// reverse order of this code: seasonal first, then secret, then daily, and the
					// requested location menu last.
					cont = ChainGiftPopup(GiftPopup.Mode.DAILY_GIFT, cont);
				}

				if (SpecialPrize.GetCollectedPrize())
				{
					cont = ChainGiftPopup(GiftPopup.Mode.SECRET_PRIZE, cont);
				}

				if (SeasonsBase.usingPresents && GameData.EligibleForPresentForSeason())
				{
					cont = ChainGiftPopup(GiftPopup.Mode.SEASONAL_GIFT, cont);
				}
			}

			// The distance animation runs only when new distance exists and the applied distance
			// has not yet reached the end of the map.
			if(GameData.GetTravelledDistanceTotal() > GameData.GetAppliedDistanceTotal() && GameData.GetAppliedDistanceTotal() < ThemeMapDatabase.instance.GetFurthestDistance())
			{
				ShowDistanceUpdate(cont);
			}
			else
			{
				CreateInitialState(cont);
			}
		}

		// Each call consumes one retain and never lets the count drop below zero.
		retain--;
		if(retain < 0)
		{
			retain = 0;
		}
	}

	/// <summary>
	/// Returns an action that shows a gift popup and then continues. A miles gift first replays the
	/// distance animation to show the added distance, which then hands over to `lastAction`; any
	/// other result calls `lastAction` directly.
	/// </summary>
	Action ChainGiftPopup(GiftPopup.Mode mode, Action lastAction)
	{
		Action giftAction = delegate()
		{
			ShowGiftPopup(mode, delegate(GiftPopup.GiftType type)
			{
				if(type == GiftPopup.GiftType.MILES)
				{
					ShowDistanceUpdate(lastAction);
				}
				else if(lastAction != null)
				{
					lastAction();
				}
			});
		};
		return giftAction;
	}

	/// <summary>
	/// True only when no location menu, popup dialog, focus transition or transition lock is
	/// active.
	/// </summary>
	public bool isAtRootUI {
		get {
			bool valid = !(locationMenu.gameObject.activeSelf ||
				PopupDialog.anInstanceIsActive ||
				transitioning ||
				state == State.TransitionLocked);
			return valid;
		}
	}

	/// <summary>
	/// Count of pending `Retain` calls. While it is positive, `CloseMap` leaves the map active and
	/// `OpenMap` skips rebuilding.
	/// </summary>
	int retain = 0;
	public void Retain()
	{
		retain++;
	}
	public void CloseMap()
	{
		if(retain == 0)
		{
			gameObject.SetActive(false);
		}
	}

	public bool active
	{
		get { return gameObject.activeSelf; }
	}
	#endregion Open/Close

	#region Extras
	UI.Button extrasBtn;
	/// <summary>
	/// The extras button is shown only when some vehicles or costumes belong to no location, which
	/// is requested with location -1.
	/// </summary>
	void RefreshExtrasButton()
	{
		var vehicles = VehicleInfoSet.instance.GetThemeLocationVehicles(-1);
		var costumes = CostumeInfoSet.instance.GetThemeLocationCostumes(-1);

		extrasBtn.gameObject.SetActive(vehicles.Length + costumes.Length > 0);
	}
	#endregion Extras

	#region Scroll
	/// <summary>
	/// Focus state shared by the focus coroutine and `Update`. `focusingOnMap` covers the whole
	/// zoom session, `transitioning` is true only while moving, and `lockForFocus` holds the zoom
	/// until `ReleaseFocus` is called.
	/// </summary>
	bool focusingOnMap = false;
	bool lockForFocus = false;
	bool transitioning = false;
	Vector3 originalScrollViewPosition = Vector3.zero;
	/// <summary>
	/// A pending refocus request. Vector3.zero means none, so a target exactly at the origin would
	/// read as no request.
	/// </summary>
	Vector3 newFocusTarget = Vector3.zero;
	Vector3 newFocusNode = Vector3.zero;
	float newFocusZoom = 0f;
	/// <summary>
	/// Negative indices, such as -1 for extras, are ignored.
	/// </summary>
	void ScrollToMapLocation(int index)
	{
		if (index >= 0)
		{
			ScrollToPosition(mapLocations[index].transform.position);
		}
	}

	/// <summary>
	/// Sets the vertical scroll so that a world point is centred in the viewport. Example: content
	/// height 2000 from y=0, viewport 500, point at y=1100: 0.55 − 0.5 = 0.05, divided by 500/2000
	/// gives 0.2, and adding 0.5 gives 0.7. Results outside 0–1 are clamped.
	/// </summary>
	void ScrollToPosition(Vector3 position)
	{
		RectTransform content = scrollview.content;

		Vector3[] wordContentCorners = new Vector3[4];
		content.GetWorldCorners(wordContentCorners);
		Vector3[] wordViewportCorners = new Vector3[4];
		scrollview.viewport.GetWorldCorners(wordViewportCorners);

		float heightContent;
		heightContent = (wordContentCorners[1] - wordContentCorners[0]).y;
		float heightViewport;
		heightViewport = (wordViewportCorners[1] - wordViewportCorners[0]).y;

		float contentLow = wordContentCorners[0].y;

		float positionY = position.y;

		positionY -= contentLow;

		float me = positionY / heightContent;

		me -= 0.5f;

		float hr = heightViewport / heightContent;

		me *= ( 1.0f/hr );

		me += 0.5f;

		scrollview.verticalNormalizedPosition = Mathf.Clamp(me, 0f, 1f);
	}

	float markerScale = 1f;
	bool markerFacingRight = true;

	/// <summary>
	/// Lets the focus coroutine stop holding: it either moves to a pending target or restores the
	/// original view.
	/// </summary>
	public void ReleaseFocus()
	{
		lockForFocus = false;
	}

	const float MARKER_SCALE = 3f;
	/// <summary>
	/// Starts a new focus coroutine, or, if one is already running, stores the new node and target
	/// and releases the hold so that running coroutine retargets without a second coroutine.
	/// </summary>
	void FocusOnLocation(Vector3 nodePos, Vector3 pinTarget, float zoom)
	{
		if(focusingOnMap)
		{
			newFocusNode = nodePos;
			newFocusTarget = pinTarget;
			newFocusZoom = zoom;
			ReleaseFocus();
		}
		else
		{
			StartCoroutine(_FocusOnLocation(nodePos, pinTarget, zoom));
		}
	}

	/// <summary>
	/// Converts travel distance into animation rate, clamped to 0.25–1: 700 units gives 0.5,
	/// anything under 350 runs at full rate 1, and 2000 gives the minimum of 0.25.
	/// </summary>
	private static float GetSpeed(float dist)
	{
		return Mathf.Clamp(350f/dist, 0.25f, 1.0f);
	}

	/// <summary>
	/// Hides the scrollbar and ticker and disables scrolling, then moves and scales the scroll view
	/// so the node lands on the target. It holds there until released, then either snaps to a new
	/// pending target or eases back to the original position at scale 1, and finally resets
	/// everything.
	/// </summary>
	IEnumerator _FocusOnLocation(Vector3 nodePos, Vector3 pinTarget, float zoom)
	{
		scrollBarParentObj.SetActive(false);
		ToggleStatsTicker(false);
		ToggleScrollEnable(false);
		focusingOnMap = true;
		// The original position is recorded one frame after the focus starts.
		yield return null;
		originalScrollViewPosition = scrollview.transform.position;
		newFocusNode = nodePos;
		newFocusTarget = pinTarget;
		newFocusZoom = zoom;
		float currentZoom = 1f;
		while(focusingOnMap)
		{
			transitioning = true;
			lockForFocus = true;

			// The target zoom is set to 2 on every pass, whatever zoom was passed in.
			newFocusZoom = 2f;

			Vector3 from = newFocusTarget;
			from -= newFocusNode;

			// UI Scaling first
			float curveTime;
			Vector3 currentScrollPosition = scrollview.transform.position;
			Vector3 moveTarget = currentScrollPosition;
			// Scaling about the scroll view's pivot would move the node, so the offset from node
			// to pivot is scaled by the zoom change and added to the translation.
			Vector3 zoomOffset = (currentScrollPosition - newFocusNode) * (newFocusZoom - currentZoom);
			Vector3 endScrollPosition = currentScrollPosition + from + zoomOffset;
			float endScale = newFocusZoom;

			float speed = GetSpeed(from.magnitude);

			// The pending request is cleared once read, so a value seen later means a new request
			// came in during this pass.
			newFocusTarget = Vector3.zero;
			newFocusNode = Vector3.zero;
			newFocusZoom = 0f;

			float timer = 0f;
			float startScale = currentZoom;
			while(timer < 1f)
			{
				curveTime = focusSnapCurve.Evaluate(timer);

				moveTarget = Vector3.LerpUnclamped(currentScrollPosition, endScrollPosition, curveTime);
				scrollview.transform.position = moveTarget;

				currentZoom = Mathf.LerpUnclamped(startScale, endScale, curveTime);
				scrollview.transform.localScale = new Vector3(currentZoom, currentZoom, currentZoom);

				// The end-cap marker shrinks from scale 3 to 2 as the zoom grows, so its size on
				// screen stays closer to constant.
				SetCurrentScaleMarker(MARKER_SCALE-Mathf.Lerp(0f, 1f, curveTime));
				timer += Time.deltaTime * speed;
				yield return null;
			}

			transitioning = false;

			// The view holds here until `ReleaseFocus` runs, either directly or through a new
			// `FocusOnLocation` call.
			while(lockForFocus)
			{
				yield return null;
			}

			transitioning = true;

			// With no new target, the view eases back to its original position at scale 1.
			if(newFocusTarget == Vector3.zero || newFocusNode == Vector3.zero)
			{
				currentScrollPosition = scrollview.transform.position;
				timer = 0f;

				startScale = currentZoom;

				speed = GetSpeed((currentScrollPosition - originalScrollViewPosition).magnitude);

				while(timer < 1f)
				{
					curveTime = focusRestoreCurve.Evaluate(timer);

					moveTarget = Vector3.LerpUnclamped(currentScrollPosition, originalScrollViewPosition, curveTime);
					scrollview.transform.position = moveTarget;

					currentZoom = Mathf.Lerp(startScale, 1f, curveTime);
					scrollview.transform.localScale = new Vector3(currentZoom, currentZoom, currentZoom);

					SetCurrentScaleMarker(MARKER_SCALE-Mathf.Lerp(1f, 0f, curveTime));
					// The restore rate is multiplied by the zoom being left, so a deeper zoom
					// returns faster.
					timer += Time.deltaTime * startScale * speed;
					// A new target arriving during the restore stops it at once, and the outer
					// loop zooms from the current state to the new node.
					if(newFocusTarget != Vector3.zero && newFocusNode != Vector3.zero) break;
					yield return null;
				}
			}

			if(newFocusTarget == Vector3.zero || newFocusNode == Vector3.zero)
			{
				break;
			}
		}

		SetCurrentScaleMarker(MARKER_SCALE);
		ResetAfterFocus();
	}

	/// <summary>
	/// Puts the scroll view back to its recorded position and scale 1, clears all focus flags, and
	/// re-enables the scrollbar, ticker and scrolling.
	/// </summary>
	void ResetAfterFocus()
	{
		scrollview.transform.position = originalScrollViewPosition;
		scrollview.transform.localScale = Vector3.one;
		focusingOnMap = false;
		lockForFocus = false;
		transitioning = false;
		scrollBarParentObj.SetActive(true);
		ToggleStatsTicker(true);
		ToggleScrollEnable(true, false);
	}

	/// <summary>
	/// Only the scroll view's enabled state changes.
	/// </summary>
	void ToggleScrollEnable(bool on, bool clamped = false)
	{
		scrollview.enabled = on;
	}

	/// <summary>
	/// The mask is disabled before the ticker is hidden and enabled only after it is shown again.
	/// </summary>
	void ToggleStatsTicker(bool on)
	{
		if (!on)
		{
			statsTickerMask.enabled = on;
		}
		statsTicker.SetActive(on);
		if(on)
		{
			statsTickerMask.enabled = on;
		}
	}

	/// <summary>
	/// Queues a shop tile render for `Update` to run during idle frames. Secret items carry the
	/// secret material in the request.
	/// </summary>
	void CreateImageFillRequest(
		int index,
		ItemPreviewSystem.ItemType type,
		bool secretShader,
		Action<Sprite> onComplete)
	{
		imageFillRequests.Push(new ImageFillRequest(onComplete, type, index, secretShader ? this.secretItemMaterial : null));
	}

	void ClearImageFillRequests()
	{
		imageFillRequests.Clear();
	}
	#endregion Scroll

	#region Location Selection
	/// <summary>
	/// Deselects the previous pin, if any, and selects the new one. The index must be a valid pin
	/// index.
	/// </summary>
	void SetSelectedMapLocationIndex(int index)
	{
		if(currentLocationIndex != -1)
		{
			mapLocations[currentLocationIndex].SetSelected(false);
		}

		currentLocationIndex = index;
		mapLocations[currentLocationIndex].SetSelected(true);
	}

	/// <summary>
	/// Opens the menu for a pin, or for the extras when the index is -1, and zooms the scroll view
	/// so the pin sits at the menu's pin window.
	/// </summary>
	void OpenMapLocation(int index)
	{
		// During a transition lock, only the pin just past the farthest unlocked one can be
		// opened.
		if(state == State.TransitionLocked && index != farthestUnlockedLocationIndex+1)
		{
			return;
		}

		if(index != -1 && index <= farthestUnlockedLocationIndex)
		{
			SetSelectedMapLocationIndex(index);
		}

		imageFillRequests.Clear();

		int locationNum = -1;
		bool lockedForPurchase = false;
		ThemeMapDatabase.MapLocation mapLocation = null;
		if (index >= 0)
		{
			locationNum = index;
			mapLocation = locations[index];
			// A pin the player has not travelled to yet opens its menu in a locked-for-purchase
			// state.
			lockedForPurchase = GameData.GetTravelledDistanceTotal() < locations[index].unlockDistance;
		}

		var vehicles = VehicleInfoSet.instance.GetThemeLocationVehicles(locationNum);
		var costumes = CostumeInfoSet.instance.GetThemeLocationCostumes(locationNum);

		// For extras, the focus point is the extras button, since no pin exists.
		var targetPosition = index != -1? mapLocations[index].pinPosition : extrasBtn.transform.position;

		FocusOnLocation(
			targetPosition,
			locationMenu.pinCenterWindowPosition,
			2f);

		locationMenu.Show(mapLocation, vehicles, costumes, lockedForPurchase, state == State.Free, locationNum);

		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
	}
	#endregion Location Selection

	#region Currency/Speed
	public Material secretItemMaterial;
	/// <summary>
	/// Wraps the distance animation for callers outside the map. It fades out, hides the sender,
	/// and plays the progress; when the progress ends it fades out, closes the map, shows the
	/// sender again and fades back in.
	/// </summary>
	public void ShowDistanceFromPurchase(float purchaseDistance, GameObject sender)
	{
		Fader.instance.FadeOut(0.25f, true, delegate() {
			if (sender != null) { sender.SetActive(false); }
			Action cont = delegate() {
				Fader.instance.FadeOut(0.25f, true, delegate() {
					WorldMap.instance.CloseMap();
					if (sender != null) { sender.SetActive(true); }
					Fader.instance.FadeIn(0.25f, true);
				});
			};
			ShowDistanceFromPurchase(purchaseDistance, cont);
		});
	}

	/// <summary>
	/// Same flow as `ShowDistanceUpdate`, but it also sets `madeIAPProgress` so the progress
	/// animation keeps the current theme.
	/// </summary>
	public void ShowDistanceFromPurchase(float purchaseDistance, Action onComplete = null)
	{
		SetState(State.TransitionLocked);

		var distance = GameData.GetTravelledDistanceTotal() - purchaseDistance;

		Action cont = delegate() {
			StartCoroutine(ShowSessionProgress(onComplete));
		};
		// Advance distance forwards
		CreateInitialState(cont);
		ToggleScrollEnable(false, true);
		madeIAPProgress = true;

		for(int i = 0; i < mapLocations.Length; i++)
		{
			mapLocations[i].EnableInteraction(false);
		}
	}

	/// <summary>
	/// Moves the end cap to the line end, mirrors it to face the road's direction, and reapplies
	/// the current scale.
	/// </summary>
	public void SetCurrentPositonMarker(Vector3 position, Vector3 direction)
	{
		lineEndCap.position = position;
		markerFacingRight = direction.x > 0f;
		SetCurrentScaleMarker(markerScale);
	}

	/// <summary>
	/// A negative x scale mirrors the marker horizontally when the road heads left.
	/// </summary>
	public void SetCurrentScaleMarker(float scale)
	{
		markerScale = scale;
		lineEndCap.localScale = new Vector3(markerScale * ( markerFacingRight ? 1f : -1f), markerScale, markerScale);
	}
	#endregion Currency/Speed

	#region IAP
	/// <summary>
	/// Rebuilds the price cache from the store for every vehicle id followed by every costume id.
	/// Prices arrive asynchronously and are keyed by product id.
	/// </summary>
	void InitializePricing()
	{
		if (prices == null)
		{
			prices = new Dictionary<string, string>();
		}

		prices.Clear();

		var vehicles = VehicleInfoSet.instance.data;
		var costumes = CostumeInfoSet.instance.data;

		var ids = new string[vehicles.Length + costumes.Length];

		for (int i = 0; i < vehicles.Length; i++)
		{
			ids[i] = vehicles[i].id;
		}
		for(int i = 0; i < costumes.Length; i++)
		{
			ids[vehicles.Length + i] = costumes[i].GetId();
		}

		StoreManager.GetStoreProducts(ids, delegate (Dictionary<string, StoreProduct> products) {
			// Unity's overloaded equality makes `this == null` true once the component is
			// destroyed, so a late store reply is dropped.
			if (this == null)
			{
				return;
			}

			foreach (KeyValuePair<string, StoreProduct> di in products)
			{
				prices[di.Key] = di.Value.price;
			}

			if (onPricesUpdated != null)
			{
				onPricesUpdated();
			}
		});
	}

	Dictionary<string, string> prices;
	Action onPricesUpdated;

	/// <summary>
	/// Returns the cached price string, or null when none has arrived; a null price hides the Buy
	/// button.
	/// </summary>
	string GetPrice(string id)
	{
		string price;
		if (prices != null && prices.TryGetValue(id, out price))
		{
			return price;
		}
		return null;
	}

	string product;
	/// <summary>
	/// Remembers the product being bought, so `OnTransactionUpdate` can ignore updates for other
	/// products.
	/// </summary>
	void StartTransaction(string product)
	{
		this.product = product;
		StoreManager.RequestProductPayment(product);
	}

	/// <summary>
	/// Handles store updates only for the product this map requested. Any state other than None
	/// ends tracking for it.
	/// </summary>
	void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
	{
		if (productIdentifier != this.product)
		{
			return;
		}
		if (state == StoreManager.SKPaymentTransactionState.None)
		{
			return;
		}

		// On purchase, whichever costume or vehicle has this product id is equipped. The menu is
		// refreshed, the popup options are hidden, and the popup closes after one second.
		if (state == StoreManager.SKPaymentTransactionState.Purchased)
		{
			CostumeItemInfo costume = CostumeInfoSet.instance.GetCostume(productIdentifier);
			if (costume != null)
			{
				GameData.SetCostume(costume.driver, costume.index);
			}

			VehicleInfo vehicle = VehicleInfoSet.instance.GetData(productIdentifier);
			if (vehicle != null)
			{
				GameData.SetVehicle(vehicle.index);
			}

			locationMenu.Refresh(true);

			itemPopup.HideOptions();

			Global.After(
				new WaitForSeconds(1f),
				delegate () {
					itemPopup.Hide();
				});
		}

		this.product = null;
	}
	#endregion IAP
}

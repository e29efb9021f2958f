/*
 * Shows the player's unlocked vehicles as a swipeable row of 3D previews with a bookmark tab per
 * set, and lets the player equip one or play with it. Setup loads the vehicle data, wires the
 * buttons and builds the bookmarks. OnEnable picks the starting vehicle and focuses the preview
 * rack, which gets preview objects through GetItemObject and its position through
 * GetSetProgression. Drag input moves vehicleIndex through TryIndexCycle, and each change goes
 * through UpdateState to refresh the name plate, action button and bookmarks. garageVehicles and
 * vehicleDisplays are parallel arrays indexed by list position, while VehicleInfo.index is the
 * vehicle id used by GameData.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class VehicleGarage : MonoBehaviour
{
	/// <summary>
	/// Values double as positions in actionObjs (Equip 0, Play 1). None (-1) matches no position,
	/// so SetActionState hides both buttons.
	/// </summary>
	public enum Action
	{
		None = -1,
		Equip,
		Play
	}

	public SnapListController dragInput;

	public ItemPreviewRack previewRack;

	public GameObject cameraRig;

	private int vehicleIndex;

	public VehicleInfo[] garageVehicles;

	private VehicleInfoSet dataSet;

	private Text itemName;

	private Text extraItemInfo;

	private Image itemSetIcon;

	private VehiclePreviewObject[] vehicleDisplays;

	private const int ACTION_COUNT = 2;

	private GameObject[] actionObjs;

	private GameObject actionSetObj;

	private GameObject itemPlateObj;

	private GameObject inspectObj;

	private GameObject stopInspectObj;

	public Transform bookmarkRootObj;

	public Button bookmarkTabObj;

	public ScrollItemFocus scrollFocus;

	private List<BookmarkTab> bookmarkTabs = new List<BookmarkTab>();

	private int lastVehicleSet = -1;

	private bool isTransacting;

	private bool inTransition;

	private bool setupComplete;

	/// <summary>
	/// Vehicle id (VehicleInfo.index) to open on, not a list position. OnEnable consumes it and
	/// resets it to -1.
	/// </summary>
	public static int showThisVehicle = -1;

	/// <summary>
	/// Preview for the current position. It stays null until GetItemObject has supplied that slot.
	/// </summary>
	private VehiclePreviewObject vehicleDisplay
	{
		get
		{
			return this.vehicleDisplays[this.vehicleIndex];
		}
	}

	public void Setup()
	{
		if (this.setupComplete)
		{
			return;
		}
		this.dataSet = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleSet");
		this.actionSetObj = base.transform.Find("Actions").gameObject;
		this.itemPlateObj = base.transform.Find("Item").gameObject;
		this.itemName = base.transform.Get<Text>("Item/Text");
		this.itemSetIcon = base.transform.Get<Image>("Item/Icon");
		GameObject obj = base.transform.Find("Actions/Equip").gameObject;
		GameObject obj2 = base.transform.Find("Actions/Play").gameObject;
		this.actionObjs = new GameObject[]
		{
			obj,
			obj2
		};
		this.inspectObj = base.transform.Find("Inspection/Inspect").gameObject;
		this.stopInspectObj = base.transform.Find("Inspection/Back").gameObject;
		this.inspectObj.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(this.InspectItem));
		this.stopInspectObj.GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(this.StopInspection));
		this.actionObjs[1].GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnPlayClicked));
		this.actionObjs[0].GetComponent<Button>().onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnEquipClicked));
		this.Initialize();
		// On first setup the garage opens on the equipped vehicle, unless another id was already
		// requested.
		if (VehicleGarage.showThisVehicle < 0)
		{
			VehicleGarage.showThisVehicle = GameData.GetVehicle();
		}
		this.setupComplete = true;
	}

	private void OnEnable()
	{
		if (!this.setupComplete)
		{
			this.Setup();
		}
		if (VehicleGarage.showThisVehicle > -1)
		{
			// Turns the requested id into a list position. If that vehicle is not in the unlocked
			// list, the previous position is kept. Later openings without a request start at
			// position 0.
			int indexOfSeekIndex = this.GetIndexOfSeekIndex(this.garageVehicles, VehicleGarage.showThisVehicle);
			if (indexOfSeekIndex > -1)
			{
				this.vehicleIndex = indexOfSeekIndex;
			}
			VehicleGarage.showThisVehicle = -1;
		}
		else
		{
			this.vehicleIndex = 0;
		}
		// Position of the bookmark for the selected vehicle's set, or -1 from FindIndex if none
		// matches. This is the value passed to the scroll focus.
		int num = this.bookmarkTabs.FindIndex((BookmarkTab x) => x.index == this.garageVehicles[this.vehicleIndex].set);
		this.scrollFocus.SetIndex(num, false);
		this.previewRack.gameObject.SetActive(true);
		this.previewRack.SetItemFocus(this.vehicleIndex);
		this.cameraRig.SetActive(true);
		this.UpdateState();
	}

	private void OnDisable()
	{
		// Skipped while the garage is being left, so this path does not turn off the camera rig
		// and preview rack then.
		if (!GarageManager.exiting)
		{
			this.DisablePreviewRacks();
		}
	}

	public void DisablePreviewRacks()
	{
		this.cameraRig.SetActive(false);
		this.previewRack.gameObject.SetActive(false);
	}

	private int GetIndexOfSeekIndex(VehicleInfo[] vehicles, int desiredVehicleIndex)
	{
		for (int i = 0; i < vehicles.Length; i++)
		{
			if (vehicles[i].index == desiredVehicleIndex)
			{
				return i;
			}
		}
		return -1;
	}

	private bool ShouldDisplayVehicle(VehicleInfo vehicle)
	{
		return GameData.GetVehicleAvailable(vehicle.index) || vehicle.active;
	}

	private bool VehicleUnlocked(VehicleInfo vehicle)
	{
		return GameData.GetVehicleUnlocked(vehicle.index);
	}

	private void Initialize()
	{
		// Only unlocked vehicles are listed, in data order. Positions elsewhere refer to this
		// filtered array, so SelectedVehicle needs at least one unlocked vehicle.
		this.garageVehicles = Array.FindAll<VehicleInfo>(this.dataSet.data, (VehicleInfo vehicle) => this.VehicleUnlocked(vehicle));
		this.vehicleDisplays = new VehiclePreviewObject[this.garageVehicles.Length];
		this.previewRack.Initialize(new Func<float>(this.GetSetProgression), new Func<int, Transform>(this.GetItemObject));
		this.dragInput.onDirectionIncrement = new Func<int, bool>(this.TryIndexCycle);
		this.dragInput.onFocusClick = new System.Action(this.InspectItem);
		int num = -1;
		this.scrollFocus.ResetItems();
		// Adds a bookmark each time a set number exceeds the highest seen so far, pointing at that
		// set's first position. Sets [0, 0, 1, 1, 3] give bookmarks for set 0 at 0, set 1 at 2 and
		// set 3 at 4. A set that appears after a higher one gets no bookmark.
		for (int i = 0; i < this.garageVehicles.Length; i++)
		{
			if (this.garageVehicles[i].set > num)
			{
				num = this.garageVehicles[i].set;
				this.AddExtraSetBookMark(this.garageVehicles[i].set, i);
			}
		}
	}

	private VehicleInfo[] SortSetByTier(VehicleInfo[] set)
	{
		List<VehicleInfo> list = new List<VehicleInfo>();
		for (int i = 0; i < 3; i++)
		{
			VehicleInfo[] array = Array.FindAll<VehicleInfo>(set, (VehicleInfo data) => this.TierIndexOf(data) == i);
			Array.Sort<VehicleInfo>(array, (VehicleInfo a, VehicleInfo b) => a.index.CompareTo(b.index));
			list.AddRange(array);
		}
		return list.ToArray();
	}

	private int TierIndexOf(VehicleInfo data)
	{
		return (!data.special) ? ((!data.premium) ? 0 : 1) : 2;
	}

	private float GetSetProgression()
	{
		// The whole part is the selected position and the fraction is the drag in progress, so
		// position 2 with progression 0.4 gives 2.4.
		return (float)this.vehicleIndex + this.dragInput.progression;
	}

	private Transform GetItemObject(int index)
	{
		// Past the end the rack gets null. Each preview fetched is cached in vehicleDisplays, and
		// its rigidbodies are made kinematic so physics leaves the displayed vehicle still.
		if (index >= this.garageVehicles.Length)
		{
			return null;
		}
		VehiclePreviewObject vehiclePreviewObject = ItemPreviewSystem.instance.GetPreviewObject(ItemPreviewSystem.ItemType.Vehicle, this.garageVehicles[index].index, null) as VehiclePreviewObject;
		vehiclePreviewObject.SetInteractible(false);
		this.vehicleDisplays[index] = vehiclePreviewObject;
		Rigidbody[] componentsInChildren = vehiclePreviewObject.GetComponentsInChildren<Rigidbody>();
		foreach (Rigidbody rigidbody in componentsInChildren)
		{
			rigidbody.isKinematic = true;
		}
		return vehiclePreviewObject.transform;
	}

	public bool TryIndexCycle(int direction)
	{
		int num = this.vehicleIndex;
		// Clamped to the list ends, and false tells the drag input nothing moved. With 5 vehicles
		// at position 4, direction +1 clamps back to 4.
		this.vehicleIndex = Mathf.Clamp(this.vehicleIndex + direction, 0, this.garageVehicles.Length - 1);
		if (num == this.vehicleIndex)
		{
			return false;
		}
		this.UpdateState();
		return true;
	}

	private void InspectItem()
	{
		GarageManager.instance.screenControls.gameObject.SetActive(false);
		this.InspectItem(true);
		// Only the inspected vehicle's preview stays visible. StopInspection reactivates every
		// cached preview.
		for (int i = 0; i < this.vehicleDisplays.Length; i++)
		{
			if (this.vehicleDisplays[i] != null)
			{
				this.vehicleDisplays[i].gameObject.SetActive(i == this.vehicleIndex);
			}
		}
		this.inspectObj.SetActive(false);
		this.stopInspectObj.SetActive(true);
	}

	private void StopInspection()
	{
		GarageManager.instance.screenControls.gameObject.SetActive(true);
		this.InspectItem(false);
		for (int i = 0; i < this.vehicleDisplays.Length; i++)
		{
			if (this.vehicleDisplays[i] != null)
			{
				this.vehicleDisplays[i].gameObject.SetActive(true);
			}
		}
		this.inspectObj.SetActive(true);
		this.stopInspectObj.SetActive(false);
	}

	private void UpdateInfoPlate()
	{
		VehicleInfo selectedVehicle = this.SelectedVehicle;
		this.itemName.text = selectedVehicle.label;
		this.itemSetIcon.sprite = GarageManager.instance.extraSetIcon;
	}

	private void UpdateActionState()
	{
		VehicleInfo selectedVehicle = this.SelectedVehicle;
		if (GameData.GetVehicle() == selectedVehicle.index)
		{
			this.SetActionState(VehicleGarage.Action.Play);
		}
		else
		{
			this.SetActionState(VehicleGarage.Action.Equip);
		}
	}

	private void UpdateBookMarks()
	{
		VehicleInfo selectedVehicle = this.SelectedVehicle;
		for (int i = 0; i < this.bookmarkTabs.Count; i++)
		{
			// The tab of the matching set plays its Active state at once and the others play
			// Inactive. lastVehicleSet then lets UpdateState skip this until the set changes.
			if (this.bookmarkTabs[i].index == this.SelectedVehicle.set)
			{
				this.bookmarkTabs[i].animator.SetBool("Active", true);
				this.bookmarkTabs[i].animator.Play("Active");
			}
			else
			{
				this.bookmarkTabs[i].animator.SetBool("Active", false);
				this.bookmarkTabs[i].animator.Play("Inactive");
			}
		}
		this.lastVehicleSet = selectedVehicle.set;
	}

	private void UpdateState()
	{
		this.UpdateInfoPlate();
		this.UpdateActionState();
		// lastVehicleSet starts at -1, so the first update always refreshes the bookmarks.
		if (this.SelectedVehicle.set != this.lastVehicleSet)
		{
			this.UpdateBookMarks();
		}
	}

	public void SetActionState(VehicleGarage.Action action)
	{
		for (int i = 0; i < 2; i++)
		{
			this.actionObjs[i].SetActive(i == (int)action);
		}
	}

	/// <summary>
	/// Shared by both inspection paths. While inspecting, it makes the current preview interactive,
	/// pauses dragging, and hides the name plate, actions, bookmarks and common garage UI.
	/// </summary>
	protected void InspectItem(bool on)
	{
		this.vehicleDisplay.SetInteractible(on);
		this.dragInput.pause = on;
		this.ShowVehicleUI(!on);
		GarageManager.instance.ShowCommonUI(!on);
	}

	private void ShowVehicleUI(bool show)
	{
		this.itemPlateObj.SetActive(show);
		this.actionSetObj.SetActive(show);
		this.bookmarkRootObj.gameObject.SetActive(show);
	}

	private VehicleInfo SelectedVehicle
	{
		get
		{
			return this.garageVehicles[this.vehicleIndex];
		}
	}

	private void EnableInteraction(bool enable)
	{
		this.dragInput.enabled = enable;
		this.inspectObj.SetActive(enable);
		GarageManager.instance.EnableInteraction(enable);
	}

	private void GoToBookmark(int theme, int index)
	{
		// index is the set's first position, captured by AddExtraSetBookMark. theme is turned into
		// the bookmark's position for the scroll focus.
		this.vehicleIndex = index;
		int num = this.bookmarkTabs.FindIndex((BookmarkTab x) => x.index == theme);
		this.scrollFocus.SetIndex(num, false);
		this.UpdateState();
	}

	private void AddExtraSetBookMark(int theme, int index)
	{
		// Clones the template tab under the same parent and colours it from GarageManager. The
		// click handler captures this set's id and first position.
		GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(this.bookmarkTabObj.gameObject, Vector3.zero, this.bookmarkTabObj.transform.rotation, this.bookmarkTabObj.transform.parent);
		gameObject.transform.Find("BG").GetComponent<Image>().color = GarageManager.instance.extraSetColor;
		gameObject.transform.Find("BG/Icon").GetComponent<Image>().sprite = GarageManager.instance.extraSetIcon;
		gameObject.transform.Find("BG/Text").GetComponent<Text>().text = Translation.Get(string.Empty);
		gameObject.GetComponent<Button>().onClick.AddListener(delegate
		{
			this.GoToBookmark(theme, index);
		});
		gameObject.gameObject.SetActive(true);
		this.bookmarkTabs.Add(new BookmarkTab(theme, false, gameObject.GetComponent<Animator>()));
		this.scrollFocus.AddItem(gameObject.transform, true);
	}

	private void OnPlayClicked()
	{
		// Play equips first, then leaves for the game even if the vehicle was not available to
		// equip.
		this.OnEquipClicked();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select, false, false, null);
		this.OnExit();
	}

	private void OnEquipClicked()
	{
		VehicleInfo selectedVehicle = this.SelectedVehicle;
		int index = selectedVehicle.index;
		// Unavailable vehicles are ignored without feedback.
		if (!GameData.GetVehicleAvailable(index))
		{
			return;
		}
		this.EquipVehicle(selectedVehicle);
	}

	private void EquipVehicle(VehicleInfo vehicle)
	{
		// Calls GameData.CancelTrial before the choice is saved. UpdateState then swaps the Equip
		// button for Play.
		GameData.CancelTrial();
		GameData.SetVehicle(vehicle.index);
		GameData.Save(false);
		Analytics.VehicleSelected(vehicle.index);
		this.UpdateState();
	}

	private void OnExit()
	{
		this.DisablePreviewRacks();
		// Set before the scene load so this component's OnDisable does not disable the racks
		// again. The game screen and intro start only once the fade-out finishes.
		GarageManager.exiting = true;
		GameManager.ConfigureNextScene(true);
		StartScreen.quickStart = true;
		SceneManager.LoadScene(1);
		this.inTransition = true;
		Fader.instance.FadeOut(0.25f, true, delegate
		{
			HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
			GameManager.instance.StartGameIntro();
		});
	}
}

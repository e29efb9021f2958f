/*
 * Presents the unlocked costumes as a scrollable 3D preview rack and lets the player equip one, or
 * equip it and start a game. Setup finds the child UI, wires the buttons and calls Initialize,
 * which filters, sorts and bookmarks the costume list. OnEnable chooses which costume to focus,
 * syncs the bookmark scroll and the preview rack, and refreshes the UI. The shared costumeIndex is
 * moved by drag input through TryIndexCycle and by bookmark tabs through GoToBookmark. After each
 * move, UpdateState refreshes the name plate, the action buttons and the highlighted tab.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class CostumeGarage : MonoBehaviour
{
	/// <summary>
	/// Holds a costume's index field, not an array position, with -1 meaning no request. OnEnable
	/// consumes it and resets it to -1.
	/// </summary>
	public static int showThisCostume = -1;

	/// <summary>
	/// Equip and Play double as positions in actionObjs; None matches neither position, so
	/// SetActionState hides both buttons.
	/// </summary>
	public enum Action {
		None = -1 ,
		Equip = 0,
		Play = 1
	}

	public SnapListController dragInput;
	public ItemPreviewRack previewRack;
    public GameObject cameraRig;

	int costumeIndex = 0;
	/// <summary>
	/// Reads the cached preview for the focused slot, which stays null until GetItemObject has
	/// filled that slot.
	/// </summary>
	CostumePreviewObject costumeDisplay {
		get {
			return costumeDisplays[costumeIndex];
		}
	}

	/// <summary>
	/// Ordered by set ascending, then by index within a set; costumeIndex and bookmark positions
	/// refer to this order.
	/// </summary>
	public CostumeItemInfo[] garageCostumes;
	CostumeInfoSet dataSet;
	Text itemName;
	Text extraItemInfo;
	Image itemSetIcon;
	CostumePreviewObject[] costumeDisplays;
	const int ACTION_COUNT = 2;
	GameObject[] actionObjs;
	GameObject actionSetObj;
	GameObject itemPlateObj;
	GameObject inspectObj;
	GameObject stopInspectObj;

	public Transform bookmarkRootObj;
	public Button bookmarkTabObj;
	public ScrollItemFocus scrollFocus;

	bool isTransacting;
	bool inTransition;
	bool setupComplete;

	List<BookmarkTab> bookmarkTabs = new List<BookmarkTab>();

	public void Setup()
	{
		if (setupComplete) return;
		dataSet = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeSet");
		actionSetObj = transform.Find("Actions").gameObject;
		itemPlateObj = transform.Find("Item").gameObject;
		itemName = transform.Get<Text>("Item/Text");
		itemSetIcon = transform.Get<Image>("Item/Icon");

		GameObject equipObj = transform.Find("Actions/Equip").gameObject;
		GameObject playObj = transform.Find("Actions/Play").gameObject;
		actionObjs = new GameObject[] { equipObj, playObj };
		inspectObj = transform.Find("Inspection/Inspect").gameObject;
		stopInspectObj = transform.Find("Inspection/Back").gameObject;
		inspectObj.GetComponent<Button>().onClick.AddListener(InspectItem);
		stopInspectObj.GetComponent<Button>().onClick.AddListener(StopInspection);
		actionObjs[1].GetComponent<Button>().onClick.AddListener(OnPlayClicked);
		actionObjs[0].GetComponent<Button>().onClick.AddListener(OnEquipClicked);

		Initialize();

		// With nothing requested, the first enable focuses the costume the current driver has
		// equipped.
		if (showThisCostume < 0) {
			showThisCostume = GameData.GetCostume(GameData.GetDriver());
		}
		setupComplete = true;
	}

	void OnEnable()
	{
		if (!setupComplete) Setup();
		
		int desiredCostumeIndex;
		if (showThisCostume > -1) {
			// Converts the costume index to its array position; if it isn't among the unlocked
			// costumes, costumeIndex keeps its previous value.
			desiredCostumeIndex = GetIndexOfSeekIndex(garageCostumes, showThisCostume);
			if (desiredCostumeIndex > -1) costumeIndex = desiredCostumeIndex;
			showThisCostume = -1;
		} else {
			// The lookup below requires at least one unlocked costume.
			costumeIndex = 0;
		}
		int bookmarkTabsIndex = bookmarkTabs.FindIndex(x => x.index == garageCostumes[costumeIndex].set);
		scrollFocus.SetIndex(bookmarkTabsIndex, false);

		previewRack.gameObject.SetActive(true);
		previewRack.SetItemFocus(costumeIndex);
		cameraRig.SetActive(true);
		UpdateState();
	}

	void OnDisable()
	{
		// OnExit has already hidden the rig and rack and set this flag, so nothing more is needed
		// during a scene exit.
		if (GarageManager.exiting) return;
		DisablePreviewRacks();
	}

	public void DisablePreviewRacks() {
		cameraRig.SetActive(false);
		previewRack.gameObject.SetActive(false);
	}

	int GetIndexOfSeekIndex(CostumeItemInfo[] costumes, int desiredCostumeIndex)
	{
		for (int x = 0; x < costumes.Length; x++)
		{
			if (costumes [x].index == desiredCostumeIndex) {
				return x;
			}
		}
		return -1;
	}

	bool CostumeUnlocked(CostumeItemInfo costume) {
		if (GameData.GetCostumeUnlocked(costume.index)) return true;
		
		return false;
	}

	void Initialize()
	{
		// The unlocked subset is sorted before costumeDisplays is sized, so display slots line up
		// with sorted positions.
		garageCostumes = Array.FindAll (dataSet.data, costume => CostumeUnlocked(costume));
		garageCostumes = SortSet(garageCostumes);

		costumeDisplays = new CostumePreviewObject[garageCostumes.Length];

		previewRack.Initialize(GetSetProgression, GetItemObject);
		// The return value reports whether the focus actually moved; it is false at either end of
		// the list.
		dragInput.onDirectionIncrement = (direction) => { return TryIndexCycle(direction); };
		dragInput.onFocusClick = InspectItem;

		// Bookmark Init
		int prevThemeIndex = -1;
		scrollFocus.ResetItems();
		for (int i = 0; i < garageCostumes.Length; ++ i)
		{
			// Because the list is sorted by set, this adds one tab per distinct set, pointing at
			// that set's first costume. For example, sets [0,0,2,2,3] give tabs targeting
			// positions 0, 2 and 4.
			if (garageCostumes[i].set > prevThemeIndex)
			{
				prevThemeIndex = garageCostumes[i].set;
				AddExtraSetBookMark(garageCostumes[i].set, i);
			}
		}
	}

	CostumeItemInfo[] SortSet (CostumeItemInfo[] set)
	{
		List<CostumeItemInfo> sortedList = new List<CostumeItemInfo>();
		// Runs sets.Length + 1 groups, numbered 0 through sets.Length; costumes whose set falls
		// outside that range are dropped. For example, 3 sets give groups 0, 1, 2 and 3.
		for(int i = 0; i < dataSet.sets.Length +1; i++)
		{
			CostumeItemInfo[] groupCostumes = Array.FindAll (set, data => data.set == i);
			Array.Sort(groupCostumes, delegate(CostumeItemInfo a, CostumeItemInfo b) { return a.index.CompareTo(b.index); });

			sortedList.AddRange(groupCostumes);
		}
		return sortedList.ToArray();
	}

	float GetSetProgression()
	{
		// Combines the whole focus position with the drag's fractional progression; for example,
		// index 4 plus 0.3 gives 4.3.
		return costumeIndex + dragInput.progression;
	}

	Transform GetItemObject(int index)
	{
		// Caches each fetched preview so inspection can show or hide it. Its rigidbodies are made
		// kinematic so physics doesn't move the displayed model.
		if (index >= garageCostumes.Length) return null;
		CostumePreviewObject previewObj = ItemPreviewSystem.instance.GetPreviewObject((ItemPreviewSystem.ItemType)garageCostumes [index].driver, garageCostumes [index].index) as CostumePreviewObject;
		previewObj.SetInteractible(false);
		costumeDisplays[index] = previewObj;

		var rigidbodies = previewObj.GetComponentsInChildren<Rigidbody>();
		foreach (var i in rigidbodies) i.isKinematic = true;

		return previewObj.transform;
	}

	public bool TryIndexCycle(int direction)
  	{
		int nextRotationIndex = costumeIndex;
		// Clamping keeps the index within the list; a move that is clamped back to the same value
		// skips UpdateState.
		costumeIndex = Mathf.Clamp(costumeIndex + direction, 0, garageCostumes.Length- 1);
		if (nextRotationIndex == costumeIndex) return false;
		UpdateState();

		return true;
    }

	/// <summary>
	/// Enters inspection mode and leaves only the focused preview visible; StopInspection reverses
	/// each step.
	/// </summary>
	void InspectItem()
	{
		GarageManager.instance.screenControls.gameObject.SetActive(false);
		InspectItem(true);
      	
		for (int i = 0; i < costumeDisplays.Length; i++)
		{
			if (costumeDisplays[i] != null)
				costumeDisplays[i].gameObject.SetActive(i == costumeIndex);
		}

		inspectObj.SetActive(false);
		stopInspectObj.SetActive(true);
	}

	void StopInspection()
	{
		GarageManager.instance.screenControls.gameObject.SetActive(true);
		InspectItem(false);
        	
		for (int i = 0; i < costumeDisplays.Length; i++)
		{
			if (costumeDisplays[i] != null)
				costumeDisplays[i].gameObject.SetActive(true);
		}
		inspectObj.SetActive(true);
		stopInspectObj.SetActive(false);
	}

	void UpdateInfoPlate()
	{
		CostumeItemInfo info = SelectedCostume;
		itemName.text = info.label;
	}

	void UpdateActionState()
	{
		CostumeItemInfo info = SelectedCostume;
		// Offers Play when the selected costume is already equipped for the current driver,
		// otherwise Equip.
		if (GameData.GetCostume (GameData.GetDriver()) == info.index) {
			SetActionState (Action.Play);
		} else {
			SetActionState (Action.Equip);
		}
	}

	/// <summary>
	/// Tracks the set whose tab is highlighted, so tab animations replay only when the selection
	/// crosses into another set.
	/// </summary>
	int lastCostumeSet = -1;
	void UpdateBookMarks()
	{
		CostumeItemInfo info = SelectedCostume;
		for (int i = 0; i < bookmarkTabs.Count; i ++) {
			if(bookmarkTabs[i].index == SelectedCostume.set)  {
				bookmarkTabs[i].animator.SetBool("Active",true);
				bookmarkTabs[i].animator.Play ("Active");

			} else {
				bookmarkTabs[i].animator.SetBool("Active",false);
				bookmarkTabs[i].animator.Play ("Inactive");
			}
		}
		lastCostumeSet = info.set;
	}

	void UpdateState()
	{
		UpdateInfoPlate();
		UpdateActionState();
		if (SelectedCostume.set != lastCostumeSet)
			UpdateBookMarks();
	}

	public void SetActionState(Action action)
	{
		for (int i = 0; i < ACTION_COUNT; i ++)
			actionObjs [i].SetActive (i == (int)action);
	}


	protected void InspectItem(bool on)
	{
		costumeDisplay.SetInteractible(on);
		// Drag input is paused while inspecting so the focus can't change under the inspected
		// model.
		dragInput.pause = on;
		ShowCostumeUI(!on);
		GarageManager.instance.ShowCommonUI(!on);
	}

	void ShowCostumeUI(bool show)
	{
		itemPlateObj.SetActive(show);
		actionSetObj.SetActive(show);
		bookmarkRootObj.gameObject.SetActive(show);
	}

	CostumeItemInfo SelectedCostume {
		get {
			return garageCostumes[costumeIndex];
		}
	}

	void EnableInteraction(bool enable) {
		dragInput.enabled = enable;
		inspectObj.SetActive(enable);
		GarageManager.instance.EnableInteraction(enable);
	}

	// Bookmarks
	private void GoToBookmark(int theme, int index)
	{
		// Jumps straight to the stored array position captured when the tab was created, bypassing
		// TryIndexCycle.
		costumeIndex = index;
		int themeIndex = bookmarkTabs.FindIndex(x => x.index == theme);
		scrollFocus.SetIndex(themeIndex, false);
		UpdateState();
	}

	void AddExtraSetBookMark(int theme, int index)
	{
		GameObject newTab = Instantiate(bookmarkTabObj.gameObject, Vector3.zero, bookmarkTabObj.transform.rotation, bookmarkTabObj.transform.parent);
		newTab.transform.Find ("BG").GetComponent<Image> ().color = GarageManager.instance.extraSetColor;
		newTab.transform.Find ("BG/Icon").GetComponent<Image> ().sprite = GarageManager.instance.extraSetIcon;
		newTab.transform.Find ("BG/Text").GetComponent<Text> ().text = Translation.Get (string.Empty);
		// Each lambda captures its own theme and index, so every tab targets the first costume of
		// its set.
		newTab.GetComponent<Button> ().onClick.AddListener (() => GoToBookmark (theme, index));
		newTab.gameObject.SetActive (true);
		bookmarkTabs.Add (new BookmarkTab (theme, false, newTab.GetComponent<Animator>()));
		scrollFocus.AddItem(newTab.transform,true);
	}

	void OnPlayClicked() 
	{
		// Equipping silently does nothing when the costume isn't available, but the sound and the
		// exit still follow.
		OnEquipClicked();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		OnExit();
	}
	void OnEquipClicked()
	{
		CostumeItemInfo info = SelectedCostume;
		int desiredCostume = info.index;

		if (!GameData.GetCostumeAvailable (desiredCostume))
			return;
		EquipCostume (info);
	}

	void EquipCostume(CostumeItemInfo costume)
	{
		if (!GameData.GetCostumeAvailable (costume.index))
			return;
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		// Switches the active driver to the costume's driver, saves, and then refreshes the UI so
		// the button flips from Equip to Play.
		GameData.SetCostume (costume.driver, costume.index);
		GameData.SetDriver (costume.driver);
		GameData.Save(false);
		UpdateState();
	}

	void OnExit()
	{
		cameraRig.SetActive(false);
		previewRack.gameObject.SetActive(false);
		// Set before the scene load so OnDisable skips its own teardown; the game screen and intro
		// start only after the fade-out completes.
		GarageManager.exiting = true;
		GameManager.ConfigureNextScene(true);
		StartScreen.quickStart = true;
		SceneManager.LoadScene(1);
		inTransition = true;
		Fader.instance.FadeOut(0.25f, true, () => {
			HUDManager.instance.GoToScreen(HUDManager.Screen.Game);
			GameManager.instance.StartGameIntro();
		});
	}

}

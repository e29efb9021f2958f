/*
 * Drives a world-map location popup with a pin or postcard header, a scrollable grid of vehicle or
 * costume tiles, and play, prize and reward-ad buttons. Initialize must run once to look up child
 * objects and store the caller's callbacks. Show then loads a location's data and starts
 * WaitToFadeInShop, which warms and blanks the tiles, waits until OpenAnimationFinished clears the
 * opening flag, and then fills the vehicle tab. GetItem creates tiles lazily from a hidden
 * template and reuses them across tabs and locations, indexed by slot so their click handlers map
 * back into the current vehicles or costumes array. Icons come from the preview cache or, failing
 * that, through the caller's asynchronous fill request.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class UIMapLocationMenu : MonoBehaviour
{
	private Animator animator;
	private List<StoreTile> storeTiles;
	private Transform storeContentRoot;
	private Transform storeItemTemplate;
	private GridLayoutGroup itemsLayout;
	/// <summary>
	/// Caller-supplied loader for icons missing from the preview cache; it receives the item index,
	/// item type, secret flag and a callback that gets the sprite.
	/// </summary>
	private Action<int, ItemPreviewSystem.ItemType, bool, Action<Sprite>> onStoreIconFillRequest;
	private Action onClearImageFillRequests;
	private Action<int, int> onSelectItem, onViewItem;
	/// <summary>
	/// One "Selected" marker per tab child, indexed like the tab buttons, so EnableOnly(shopState)
	/// highlights the current tab.
	/// </summary>
	private GameObject[] shopTabsSelected;
	private VehicleInfo[] vehicles;
	private CostumeItemInfo[] costumes;
	private Button playBtn;
	private Button prizeBtn;
	private GameObject completeObj;
	private bool locationLocked;
	/// <summary>
	/// Current tab: 0 shows vehicles and any other value shows costumes; it stays -1 until the
	/// first ShowStore call.
	/// </summary>
	private int shopState = -1;
	private CanvasGroup cg;
	protected ScrollRect itemScrollview;
	private ThemeMapDatabase.MapLocation location;

    public int themeIdx { get; private set; }

    /// <summary>
    /// Texture size requested for tile icons, chosen from device RAM in megabytes on first read and
    /// cached in the backing field, where -1 means not yet computed. For example, 768 MB gives 128
    /// and 2048 MB gives 256.
    /// </summary>
    public static int SHOP_TILE_RENDER_SIZE
    {
        get
        {
            if(_SHOP_TILE_RENDER_SIZE < 0)
            {
                int memory = SystemInfo.systemMemorySize;
                if(memory <= 512)
                {
                    _SHOP_TILE_RENDER_SIZE = 64;
                }
                else if(memory <= 1024)
                {
                    _SHOP_TILE_RENDER_SIZE = 128;
                }
                else
                {
                    _SHOP_TILE_RENDER_SIZE = 256;
                }
            }

            return _SHOP_TILE_RENDER_SIZE;
        }
    }
    private static int _SHOP_TILE_RENDER_SIZE = -1;

    /// <summary>
    /// Looks up child objects by path and stores the callbacks; it must run before Show, because
    /// Show and the refresh methods dereference the fields set here.
    /// </summary>
    public void Initialize(Action<ThemeMapDatabase.MapLocation> onPlay, Action<ThemeMapDatabase.MapLocation> onPrize, Action<int, int> onSelectItem, Action<int, int> onViewItem, Action<int, ItemPreviewSystem.ItemType, bool, Action<Sprite>> onStoreIconRequest, Action onClearImageFillRequests)
    {
        animator = GetComponent<Animator>();
        cg = transform.Get<CanvasGroup>();
        transform.Get<Button>("Dimmer").onClick.AddListener(HideWithSfx);

        var pinAreaTransform = transform.Find("PinArea");
        pinAreaObj = pinAreaTransform.gameObject;
        locationNameTxt = pinAreaTransform.Get<Text>("Name");
        pinCenterWindowPosition = pinAreaTransform.Find("Target").position;
        postcardPanel = new PostcardPanel(transform.Find("Postcard"));

        var itemsTransform = transform.Find("Items");
		playPanelObj = itemsTransform.gameObject;
        itemScrollview = playPanelObj.Get<ScrollRect>("Scrollview");
		storeContentRoot = itemScrollview.content;
		itemsLayout = storeContentRoot.Get<GridLayoutGroup>();
        itemsGroup = itemsLayout.Get<CanvasGroup>();

        // The first content child serves as the tile prototype and is hidden; GetItem appends
        // clones after it, so grid slot i is content child i+1.
        storeItemTemplate = storeContentRoot.GetChild(0);
		storeItemTemplate.gameObject.SetActive(false);

        var optionsTransform = itemsTransform.Find("Options");
		optionsObj = optionsTransform.gameObject;

        powerupSelectPopup = transform.Get<PowerupSelectPopup>("PowerupSelectPopup");

        powerupDisplay = new ActivePowerupDisplay(optionsTransform.Find("PlayEquip/Powerups"), 
            () =>
            {
                powerupSelectPopup.Show();
            }
        );
        // Closing the powerup popup re-reads the owned powerups so the display matches any
        // purchase made in it.
        powerupSelectPopup.onClose += powerupDisplay.Refresh;

        playBtn = optionsTransform.Get<Button>("PlayEquip/Play");
        playBtn.Set(
            () =>
            {
                onPlay(this.location);
            }
        );

        onShowPrize = onPrize;
        prizeBtn = optionsTransform.Get<Button>("Prize");
        // Below 200 coins the prize button signals the map's locked state and offers ways to get
        // coins; otherwise it passes the current location to the caller's prize callback.
        prizeBtn.Set(
            () =>
            {
                if(GameData.GetTotalCoinCount() < 200)
                {
                    if(WorldMap.onLockedState != null)
                    {
                        WorldMap.onLockedState(true);
                    }
                    ShowInsufficientCoinsPopup();
                }
                else
                {
                    onShowPrize(this.location);
                }
            }
        );

        insufficientCoinsPopup = transform.Get<PopupDialog>("InsufficientCoinsDialog");

        earnCoinsBtnObj = optionsTransform.Find("AdOp").gameObject;
        earnCoinsBtnObj.Get<Button>().Set(ShowRewardAd);
        earnCoinsBtnTxt = earnCoinsBtnObj.Get<Text>("Price/Text");
        earnCoinsBtnTxt.text = AdMediation.GetRewardAmount("DefaultRewardedVideo", 40).ToString();

		completeObj = optionsTransform.Find("Complete").gameObject;

        var tabsTransform = itemsTransform.Find("Tabs");
		shopTabsSelected = new GameObject[tabsTransform.childCount];
		for(int i = 0; i < tabsTransform.childCount; i++)
		{
			// Copy of the loop variable, so each tab's lambda captures its own index and not the
			// final value of i.
			int index = i;

			var tabButton = tabsTransform.GetChild(i).Get<Button>();
			tabButton.Set(() => ShowStore(index));
			shopTabsSelected[i] = tabButton.transform.Find("Selected").gameObject;
		}


        location = null;
        storeTiles = new List<StoreTile>();
		onStoreIconFillRequest = onStoreIconRequest;
        this.onClearImageFillRequests = onClearImageFillRequests;
        this.onSelectItem = onSelectItem;
        this.onViewItem = onViewItem;
	}

    public void Show(ThemeMapDatabase.MapLocation location, VehicleInfo[] vehicles, CostumeItemInfo[] costumes, bool locked, bool transitionsAllowed, int idx)
    {
        // Holds WaitToFadeInShop in its wait loop until the open animation calls
        // OpenAnimationFinished.
        this.opening = true;
        this.vehicles = vehicles;
        this.costumes = costumes;
        
        this.location = location;
        this.locationLocked = locked;

        // A locked location hides the play options and the pin, blocks tile interaction and shows
        // the postcard instead. An unlocked one shows the pin name, with a translated fallback
        // when location is null.
        optionsObj.SetActive(!locked);
        itemsGroup.interactable = !locked;
        pinAreaObj.SetActive(!locked);

        if(locked)
        {
            postcardPanel.Show(location);
        }
        else
        {
            postcardPanel.SetActive(false);
            locationNameTxt.text = location == null ? Translation.Get("map.partsunknown") : location.name;
        }
        playBtn.gameObject.SetActive(transitionsAllowed && !locationLocked);
        earnCoinsBtnTxt.text = AdMediation.GetRewardAmount("DefaultRewardedVideo", 40).ToString();
        prizeBtn.gameObject.SetActive(false);

        // A null location falls back to theme 0.
        themeIdx = location == null ? 0 : ThemeMapDatabase.instance.GetMapIndex(location.theme);

        powerupDisplay.Refresh();

        // Unity cannot start a coroutine on an inactive GameObject, and this object is only
        // activated on the next line, so the coroutine runs on the Global instance.
        Global.instance.StartCoroutine(WaitToFadeInShop());
        gameObject.SetActive(true);

        Analytics.OpenMapScreen("locationmenu");
    }

    /// <summary>
    /// Re-evaluates the 200-coin threshold after an ad reward. If the threshold is reached, the
    /// prize button animates and gets the bright color; if not, the earn-coins button animates
    /// instead.
    /// </summary>
    void OnPrizeOptionsUpdated()
    {
        bool isio = GameData.GetTotalCoinCount() >= 200;

        if (isio)
        {
            prizeBtn.GetComponent<BaseTween>().Play();
            earnCoinsBtnObj.GetComponent<BaseTween>().Stop();
        }
        else
        {
            prizeBtn.GetComponent<BaseTween>().Stop();
            earnCoinsBtnObj.GetComponent<BaseTween>().Play();
        }

        Text txt = prizeBtn.Get<Text>("Price/Text");
        txt.text = 200.ToString();
        prizeBtn.GetComponent<Image>().color = isio ? DraranorMessages.GetColorFromHex("FF7900") : DraranorMessages.GetColorFromHex("805E40");
    }

    /// <summary>
    /// Visits max(data.Length, storeTiles.Count) slots. GetItem makes sure a tile exists for each
    /// data entry, onIteration receives only the entry itself, and surplus tiles are hidden.
    /// </summary>
    void OnFillGraphicTiles(object[] data, Action<object> onIteration)
    {
        for(int i = 0; i < Mathf.Max(data.Length, storeTiles.Count); i++)
        {
            var tile = GetItem(i);
            if(i < data.Length)
            {
                onIteration(data[i]);
            }
            else
            {
                tile.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A request for tab 2 returns without changing anything. With refresh false only the state and
    /// tab markers change, which WaitToFadeInShop relies on before running its own RefreshAsync.
    /// </summary>
    void ShowStore(int itemType, bool refresh = true)
    {
        if(itemType == 2)
        {
            return;
        }

        shopState = itemType;
        shopTabsSelected.EnableOnly(itemType);

        if(refresh == true)
        {
            Refresh(true);
            AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        }
    }

    public void Update()
    {
        // The aspect ratio picks the grid columns: 16:9 (about 1.78) gets 3 and 2:1 (2.0) gets 4.
        // The layout is rebuilt only when the count actually changes.
        int columns = (float)Screen.width / (float)Screen.height < 1.8f ? 3 : 4;
        if(itemsLayout != null && columns != itemsLayout.constraintCount)
        {
            itemsLayout.constraintCount = columns;
            LayoutRebuilder.MarkLayoutForRebuild(itemsLayout.GetComponent<RectTransform>());
        }
		// Back is handled only while no popup dialog is active; an open powerup popup is closed
		// first, and otherwise the menu plays its close animation.
		if(Gamepad.GetButtonDown(Gamepad.Button.BACK) == true && PopupDialog.anInstanceIsActive == false)
		{
            Debug.Log("jdoe--UIMapLocationMenu--Escape--BACK==" + Gamepad.GetButtonDown(Gamepad.Button.BACK));

            if (powerupSelectPopup.gameObject.activeSelf)
            {
                powerupSelectPopup.Exit();
            }
            else
            {
                HideWithSfx();
            }
		}
    }

    IEnumerator RefreshAsync(bool respawnTiles = true)
    {
        // A full respawn drops pending icon requests before new ones are issued for the same
        // reused tiles.
        if(respawnTiles == true)
        {
            onClearImageFillRequests();
        }

        bool isShopTabCostume = shopState != 0;

        // The cell height is recomputed from the width each time, so repeated calls don't
        // compound. A width of 200 gives a height of 250 for costumes and 150 for vehicles.
        float originalCellSizeX = itemsLayout.cellSize.x;
        itemsLayout.cellSize = new Vector2(originalCellSizeX, isShopTabCostume ? originalCellSizeX * 1.25f : originalCellSizeX * 0.75f);

        int productCount = isShopTabCostume ? costumes.Length : vehicles.Length;
        // The selection is compared against each item's index field, not its array position.
        int selectedProduct = isShopTabCostume ? GameData.GetCostume(GameData.GetDriver()) : GameData.GetVehicle();
        for(int i = 0; i < Mathf.Max(productCount, storeTiles.Count); i++)
        {
            var shopTile = GetItem(i);
            if(i < productCount)
            {
                int index = isShopTabCostume ? costumes[i].index : vehicles[i].index;
                // On a locked location every tile counts as unavailable, whatever the player owns.
                bool available = locationLocked == false && (isShopTabCostume ? GameData.GetCostumeAvailable(index) : GameData.GetVehicleAvailable(index));
                bool special = isShopTabCostume ? costumes[i].specialAbility != CrashEffect.Effect.None : vehicles[i].special;
                string specialAbilityString = isShopTabCostume ? costumes[i].specialAbility.ToString(): vehicles[i].specialAbility.ToString();
                bool secret = isShopTabCostume == false && vehicles[i].available_secret == true;
                // Only the first slot shows the free badge.
                bool free = i == 0;
                // Fill hides the icon and shows the loading indicator before setting badges; Set
                // only updates badges and keeps the current icon, for in-place refreshes.
                if(respawnTiles == true)
                {
                    shopTile.Fill(
                        selected: index == selectedProduct,
                        unlocked: available,
                        special: special,
                        secret: secret,
                        free: free,
                        specialAbilityString: specialAbilityString,
                        locationLocked:locationLocked
                    );
                }
                else
                {
                    shopTile.Set(
                        selected: index == selectedProduct,
                        unlocked: available,
                        special: special,
                        secret: secret,
                        free: free,
                        specialAbilityString: specialAbilityString,
                        locationLocked: locationLocked
                    );
                }

                if(respawnTiles == true)
                {
                    // Costume tiles use the costume's driver value as the item type, while vehicle
                    // tiles use type 2.
                    var type = (ItemPreviewSystem.ItemType)(isShopTabCostume ? costumes[i].driver : 2);
                    var icon = ItemPreviewSystem.instance.TryGetSprite(type, index, SHOP_TILE_RENDER_SIZE);
                    bool hack = isShopTabCostume == false && index == 169; // hack to show this item's white default icon as gray
                    if(icon != null)
                    {
                        shopTile.SetIconSprite(icon, available, locationLocked, hack);
                    }
                    else
                    {
                        // Note that some of these could be satisfied by their resources
                        // if they link to the same sprite. They still have unique request slots
                        // in hopes that certain ones will load faster than others for the player.
                        onStoreIconFillRequest(index, type, secret, sprite =>
                        {
                            shopTile.SetIconSprite(sprite, available, locationLocked, hack);
                        });
                    }
                }
                // When run as a coroutine this fills one product per frame; Refresh drains the
                // whole sequence at once.
                yield return null;
            }
            else
            {
                shopTile.SetActive(false);
            }
        }
        yield return null;

        // Tiles are switched on only after all are filled; new clones of the inactive template
        // stay hidden until this point.
        for(int i = 0; i < productCount; i++)
        {
            GetItem(i).SetActive(true);
        }
    }

    public void Refresh(bool respawnTiles = true)
    {
        // RefreshAsync yields only null, never a nested enumerator, so stepping MoveNext to the
        // end runs every part of it.
        var e = RefreshAsync(respawnTiles); while(e.MoveNext()); // Run all iterations inline, killing the delay entirely
    }

    /// <summary>
    /// Creates hidden tiles up to the larger of the two product counts, one per frame, so later
    /// fills don't instantiate during the open animation. tilesWarmed is set only after the loop
    /// finishes, so an interrupted warm-up runs again.
    /// </summary>
    IEnumerator WarmTiles()
    {
        if(tilesWarmed == true)
        {
            yield break;
        }

        // For the structure transition that occurs in the first menu open animation
        int count = Mathf.Max(vehicles.Length, costumes.Length);
        for(int i = 0; i < count; i++)
        {
            var shopTile = GetItem(i);
            shopTile.SetActive(false);
            yield return null;
        }
        
        tilesWarmed = true;
    }

    void BlankTiles()
    {
        // The flag is fixed to false, so the grid always takes the vehicle cell shape and vehicle
        // count here.
        bool isShopTabCostume = false;
        
        int productCount = isShopTabCostume ? costumes.Length : vehicles.Length;

        float originalCellSizeX = itemsLayout.cellSize.x;
        itemsLayout.cellSize = new Vector2(originalCellSizeX, isShopTabCostume ? originalCellSizeX * 1.25f : originalCellSizeX * 0.75f);

        // Vehicle slots get placeholder tiles with a loading indicator and no badges, and extra
        // tiles are hidden, so the grid has its final shape while the menu opens.
        for(int i = 0; i < Mathf.Max(productCount, storeTiles.Count); i++)
        {
            var shopTile = GetItem(i);
            if(i < productCount)
            {
                shopTile.SetBlank();
                shopTile.SetActive(true);
            }
            else
            {
                shopTile.SetActive(false);
            }
        }
    }

	/// <summary>
	/// Opens the pack screen for the current themeIdx, remembers that theme for PackScreen, and
	/// hides the world map.
	/// </summary>
	private void ShowPack()
	{
        PackScreen.lastTheme = this.themeIdx;
        AllPacksScreen.instance.GoToPack(ThemeMapDatabase.instance.content[this.themeIdx].themePackID);
        GameManager.instance.worldMap.gameObject.SetActive(false);
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
	}

    /// <summary>
    /// The order matters: wait one frame, warm the tiles, blank them, pin the scroll to the top and
    /// lock it, wait for the open animation, select the vehicle tab without an extra refresh, fill
    /// it over frames, and then unlock scrolling.
    /// </summary>
    IEnumerator WaitToFadeInShop()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
        yield return null;
        yield return WarmTiles();
        BlankTiles();

        // In a ScrollRect a vertical value of 1 is the top.
        itemScrollview.verticalScrollbar.value = 1.0f;
        itemScrollview.verticalNormalizedPosition = 1.0f;
        itemScrollview.enabled = false;
        while(opening == true)
        {
            yield return null;
        }
        ShowStore(0, false);
        yield return RefreshAsync();

        itemScrollview.enabled = true;
        yield return new WaitForSeconds(0.5f);
        // Half a second after the fill, the prize button is highlighted if the first prize is
        // unclaimed and 200 coins are available; otherwise the play button is highlighted until
        // the second run is complete.
        if(GameData.GetFlag(GameData.GameFlag.FirstPrize) == false && GameData.GetTotalCoinCount() >= 200)
        {
            HighlightElement.AddElement(prizeBtn.transform);
        }
        else if(GameData.GetFlag(GameData.GameFlag.SecondRunComplete) == false)
        {
            HighlightElement.AddElement(playBtn.transform);
        }
    }

    /// <summary>
    /// A new tile is created only when index equals the current count, so callers must request
    /// slots in ascending order without gaps; a larger index would go past the list. Each new
    /// tile's buttons capture its slot index.
    /// </summary>
    StoreTile GetItem(int index)
    {
        if(index == storeTiles.Count)
        {
			var itemTransform = GameObject.Instantiate(storeItemTemplate, storeContentRoot);
            itemTransform.Get<Button>().Set(() => SelectItem(index));
			itemTransform.Get<Button>("View").Set(() => ViewItem(index));
			storeTiles.Add(new StoreTile(itemTransform));
        }
        return storeTiles[index];
    }

    /// <summary>
    /// The slot index is mapped into the current tab's array, so slot 3 on the costume tab selects
    /// costumes[3].index. Clicks on a locked location are ignored.
    /// </summary>
    void SelectItem(int slotIndex)
    {
        if(locationLocked)
        {
            return;
        }
        int itemIndex = (this.shopState != 0 ? costumes[slotIndex].index : vehicles[slotIndex].index);
        onSelectItem(this.shopState, itemIndex);
    }

    void ViewItem(int slotIndex)
    {
        if(locationLocked)
        {
            return;
        }
        int itemIndex = (this.shopState != 0 ? costumes[slotIndex].index : vehicles[slotIndex].index);
        onViewItem(this.shopState, itemIndex);
    }

    /// <summary>
    /// Clears the opening flag that WaitToFadeInShop polls; until this runs, the grid stays blank
    /// and scrolling stays disabled.
    /// </summary>
    public void OpenAnimationFinished()
    {
        opening = false;
    }

	/// <summary>
	/// Reports the main map screen to analytics, deactivates the menu, clears highlights, and
	/// invokes onHide if it is set.
	/// </summary>
	public void Hide()
	{
        Analytics.OpenMapScreen("main");
        onClearImageFillRequests(); //we can free memory of prefab images created using store
        gameObject.SetActive(false);
        HighlightElement.ClearElements();
        if(onHide != null)
        {
            onHide();
        }
    }

	/// <summary>
	/// Only fires the Close trigger and releases map focus; deactivation is left to whatever the
	/// close animation leads to.
	/// </summary>
	public void HideWithSfx()
	{
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_WooshIn);
        animator.SetTrigger("Close");
        WorldMap.instance.ReleaseFocus();
    }

	public System.Action onHide;
    private bool tilesWarmed;
    private bool opening;

    /// <summary>
    /// Returns true while the object is active and the base layer's current state has a
    /// normalizedTime below 1. It returns false when there is no animator or the object is
    /// inactive.
    /// </summary>
    public bool IsTransitioning()
    {
        if(animator != null)
        {
            if(gameObject.activeSelf)
            {
                var state = animator.GetCurrentAnimatorStateInfo(0);
                return 1f > state.normalizedTime;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return false;
        }
    }

    GameObject pinAreaObj, playPanelObj;

    /// <summary>
    /// Copies of this struct share the same GameObject and component references, so the copy
    /// captured in an icon callback still updates the tile on screen.
    /// </summary>
    struct StoreTile
    {
        private GameObject obj;
        private Image icon;
        private TweenScale iconScaler;
        private GameObject lockedObj;
        private GameObject selectedObj;
        private GameObject loadingObj;
        private GameObject freeObj;
        private GameObject specialObj;
        private GameObject specialAbilityObj;
        private GameObject secretObj;
        private GameObject viewObj;
        private GameObject[] specialAbilityIcons;
        private Material iconMat;

        public StoreTile(Transform root)
        {
            obj = root.gameObject;
            icon = root.Get<Image>("Icon");
            // Each tile gets its own material instance, so setting _Saturation affects only this
            // tile's icon.
            iconMat = new Material(icon.material);
            icon.material = iconMat;
            iconScaler = root.Get<TweenScale>("Icon");
            lockedObj = root.Find("Locked").gameObject;
            selectedObj = root.Find("Selected").gameObject;
            loadingObj = root.Find("Loading").gameObject;
            freeObj = root.Find("Free").gameObject;
            specialObj = root.Find("Special").gameObject;
            secretObj = root.Find("Secret").gameObject;
            specialAbilityObj = root.Find("SpecialAbility").gameObject;
            specialAbilityIcons = specialAbilityObj.GetChildren(true);
            viewObj = root.Find("View").gameObject;
        }

        public void Fill(bool selected, bool unlocked, bool special, bool secret, bool free, string specialAbilityString, bool locationLocked)
        {
            icon.enabled = false;
            iconScaler.Stop();
            loadingObj.SetActive(true);
            Set(selected, unlocked, special, secret, free, specialAbilityString, locationLocked);
        }

        /// <summary>
        /// The view button is hidden on locked locations. A selected tile restarts its icon scale
        /// tween from the reset state, and other tiles stop it.
        /// </summary>
        public void Set(bool selected, bool unlocked, bool special, bool secret, bool free, string specialAbilityString, bool locationLocked)
        {
            viewObj.SetActive(!locationLocked);
            lockedObj.SetActive(!unlocked);
            specialObj.SetActive(special);
            specialAbilityObj.SetActive(special);
            if(special)
            {
                specialAbilityIcons.EnableOnly(specialAbilityString);
            }
            secretObj.SetActive(secret);
            freeObj.SetActive(free);
            selectedObj.SetActive(selected);
            if(selected)
            {
                iconScaler.Reset(true);
                iconScaler.Play();
            }
            else
            {
                iconScaler.Stop();
            }
        }

        /// <summary>
        /// Puts the tile in a loading state with every badge and the view button hidden.
        /// </summary>
        public void SetBlank()
        {
            icon.enabled = false;
            iconScaler.Stop();
            loadingObj.SetActive(true);
            viewObj.SetActive(false);
            lockedObj.SetActive(false);
            specialObj.SetActive(false);
            specialAbilityObj.SetActive(false);
            secretObj.SetActive(false);
            freeObj.SetActive(false);
            selectedObj.SetActive(false);
            iconScaler.Stop();
        }

        /// <summary>
        /// On a locked location the icon is drawn black; otherwise the hack flag tints it gray.
        /// Unavailable items are desaturated to 0.3 unless hack is set, and the loading indicator
        /// is removed.
        /// </summary>
        public void SetIconSprite(Sprite sprite, bool available, bool locationLocked, bool hack)
        {
            icon.sprite = sprite;
            icon.color = locationLocked ? Color.black : (hack ? Color.gray : Color.white);
            iconMat.SetFloat("_Saturation", !available && !hack ? 0.3f : 1f);
            icon.enabled = true;
            loadingObj.SetActive(false);
        }

        public void SetActive(bool on)
        {
            obj.SetActive(on);
        }

        public RectTransform rectTransform
        {
            get
            {
                return obj.GetComponent<RectTransform>();
            }
        }
    }

    #region UPDATED_LOCATION_PANEL

    /// <summary>
    /// The graphics are registered in the same order as the values Show passes to FillGraphics:
    /// icon, name, tagline and photo.
    /// </summary>
    class PostcardPanel : FilledGraphicItem
    {
        public PostcardPanel(Transform root) : base(root)
        {
            AddGraphic(root.Get<Image>("Stamp/Icon"));
            AddGraphic(root.Get<Text>("Name/Value"));
            AddGraphic(root.Get<Text>("Name/Note"));
            AddGraphic(root.Get<Image>("PhotoLayout/Photo/Frame/Image"));
        }

        /// <summary>
        /// The panel is filled and shown only after the location's assets have loaded.
        /// </summary>
        public void Show(ThemeMapDatabase.MapLocation location)
        {
            location.LoadAssetsAsync(() =>
            {
                var items = new object[]
                {
                    location.iconSprite,
                    location.name,
                    location.tagline,
                    location.photoSprite
                };
                FillGraphics(items);
                SetActive(true);
            });
        }
    }

    Text locationNameTxt;
    public Vector3 pinCenterWindowPosition;

	/// <summary>
	/// powerupObjs runs parallel to PowerupSelectPopup.powerupList, and each entry is the child
	/// named after its powerup.
	/// </summary>
	public struct ActivePowerupDisplay
	{
		private Vehicle.Ability[] powerups;
		private GameObject[] powerupObjs;
		private GameObject emptyObj;
		private GameObject addObj;
		private Action onShopRequest;
		
		public ActivePowerupDisplay(Transform root, Action onShopRequest)
		{
			this.powerups = PowerupSelectPopup.powerupList;
			this.powerupObjs = System.Array.ConvertAll(powerups, powerup =>
			{
				return root.Find(powerup.ToString()).gameObject; 
			});
			this.emptyObj = root.Find("Empty").gameObject;
			this.addObj = root.Find("Add").gameObject;
			this.onShopRequest = onShopRequest;
			
			root.Get<Button>().Set(OnClick);
			
			Refresh();
		}
		
		/// <summary>
		/// "Add" stays visible while any powerup is unowned, and "Empty" shows only when none are
		/// owned. With 3 powerups, owning 1 shows Add only, and owning all 3 hides both.
		/// </summary>
		public void Refresh()
		{
			var abilityManager = GameManager.instance.playerVehicle.abilityManager;
			int count = 0;
			for(int i = 0; i < powerups.Length; i++)
			{
				var powerupObj = powerupObjs[i];
				bool isOwned = abilityManager.IsIAPReady(powerups[i]);
				powerupObj.SetActive(isOwned);
				if(isOwned == true)
				{
					count++;
				}
			}
			addObj.SetActive(count < powerups.Length);
			emptyObj.SetActive(count == 0);
		}
		
		/// <summary>
		/// Clicks do nothing once every powerup is owned, because Add is then hidden.
		/// </summary>
		private void OnClick()
		{
			if(addObj.activeSelf == false)
			{
				return;
			}
			
			onShopRequest();
		}
	}

    ActivePowerupDisplay powerupDisplay;
    PowerupSelectPopup powerupSelectPopup;
	PostcardPanel postcardPanel;
	GameObject optionsObj;
    CanvasGroup itemsGroup;

	#endregion

	GameObject earnCoinsBtnObj;
	Text earnCoinsBtnTxt;
    Action<ThemeMapDatabase.MapLocation> onShowPrize;
    PopupDialog insufficientCoinsPopup;

    /// <summary>
    /// Mutes the game before the rewarded video; OnAdClosed unmutes it, and OnCoinAdResult grants
    /// the coins.
    /// </summary>
    void ShowRewardAd()
    {
        EnableInteraction(true); // warm up the eventsystem
        GameManager.MuteGame();
        AdMediation.ShowRewardedVideo(OnCoinAdResult, OnAdClosed, "DefaultRewardedVideo", "Credits", 40);
        Analytics.GameOverBanner("CoinReward", true);
    }

    void OnCoinAdResult(string rewardName, int rewardAmount)
    {
        // Only a "Credits" reward with a positive amount counts. The credited amount is capped at
        // 200 while the bling shows the raw amount, so a reward of 250 credits 200.
        if(rewardName == "Credits" && rewardAmount > 0)
        {
            GameData.AddCoinsByAd(Mathf.Min(200, rewardAmount));
            GameData.Save();
            GameManager.DelayInterstitialAd();

            CoinBlinger.instance.SpawnBling(CoinBlinger.instance.canvasRect.transform.InverseTransformPoint(earnCoinsBtnObj.transform.position), rewardAmount);

            EnableInteraction(true);

            OnPrizeOptionsUpdated();

        }
    }

    void OnAdClosed()
    {
        GameManager.UnmuteGame();
    }

    void OnPrizeRequested(ThemeMapDatabase.MapLocation location)
    {
        // Applies the same 200-coin check as the prize button, but without signalling the map's
        // locked state.
        if(GameData.GetTotalCoinCount() < 200)
        {
            ShowInsufficientCoinsPopup();
        }
        else
        {
            onShowPrize(location);
        }
    }

    void ShowInsufficientCoinsPopup()
    {
        // Every result first releases the map's locked state. Result 1 fades to the IAP shop
        // opened on a preset coin pack, result 2 plays the reward ad, and any other result only
        // closes the dialog.
        insufficientCoinsPopup.Show(result =>
        {
            if(WorldMap.onLockedState != null)
            {
                WorldMap.onLockedState(false);
            }

            switch(result)
            {
                case 1:
                    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                    Fader.instance.FadeOut(.25f, false, () =>
                    {
                        IAPShopScreen.openToProduct = "fb.coinpack.1";
                        HUDManager.instance.GoToScreen(HUDManager.Screen.IAPShop);
                        Fader.instance.FadeIn(.25f, false);
                    });
                    break;

                case 2:
                    // Get free coins
                    ShowRewardAd();
                    break;
            }
        });
    }

    /// <summary>
    /// Only the CanvasGroup's interactable flag changes; visibility and raycast blocking are left
    /// as they are.
    /// </summary>
    void EnableInteraction(bool on)
    {
        cg.interactable = on;
    }
}

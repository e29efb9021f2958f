/*
 * Shows the contents of one purchasable pack, lets the player buy it through StoreManager and
 * reports how the purchase is going. Show turns the pack's product IDs into PackItem entries and
 * sorts them. It fills a pool of PackScreenItem tabs sized to the largest pack and asks the store
 * for the pack and item prices. That reply and each later transaction event end in UpdateState,
 * which decides what the buy button, savings line and status text show. The grid switches between
 * a scrolling row and a scrolling column when the integer width/height ratio changes, and gamepad
 * navigation is rebuilt a frame later. isTransacting is set by OnBuy and cleared by transaction
 * events, and while it is set input and the back button are locked.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
public class PackScreen : MonoBehaviour {
    /// <summary>
    /// World map theme to reopen when the screen is closed; -1 means none, and OnDisable puts it
    /// back to -1 so it only applies to one showing.
    /// </summary>
    public static int lastTheme = -1;

    /// <summary>
    /// One entry of a pack, filled from the vehicle catalog, the costume catalog or the pack list,
    /// depending on type.
    /// </summary>
    public class PackItem {
        public enum Type { Vehicle, Costume, Pack, Invalid }
        public Type type;
        public string ID;
        public string label;
        public string specialAbility;
        public int itemIndex;
        public int bonusCoins;
        public Sprite itemImage;
        /// <summary>
        /// Store price in micros as given by priceAmountMicros; it stays -1 until the store reply
        /// arrives, and UpdateState treats any value of 0 or below as unknown.
        /// </summary>
        public long price = -1;
        public bool unlocked {
            get {
                // The delegate runs on every read, so the value follows GameData as it changes,
                // for example right after a purchase.
                return this.IsUnlocked.Invoke();
            }
        }
        private System.Func<bool> IsUnlocked;
        public PackItem(Type type, string ID) {
            this.type = type;
            this.ID = ID;

            // Populate attributes
            switch (type) {
                case Type.Vehicle:
                    VehicleInfo vInfo = VehicleInfoSet.instance.GetData(ID);
                    itemIndex = vInfo.index;
                    label = vInfo.label;
                    specialAbility = vInfo.specialAbility.ToString();
                    bonusCoins = vInfo.bonusCoins;
                    // Preview sprite of the vehicle built through ItemPreviewSystem from the
                    // catalog index.
                    itemImage = ItemPreviewSystem.instance.CreateItemSprite(ItemPreviewSystem.ItemType.Vehicle, itemIndex, 256);
                    IsUnlocked = delegate () { return GameData.GetVehicleAvailable(itemIndex); };
                    break;
                case Type.Costume:
                    CostumeItemInfo cInfo = CostumeInfoSet.instance.GetCostume(ID);
                    itemIndex = cInfo.index;
                    label = cInfo.label;
                    specialAbility = cInfo.specialAbility.ToString();
                    bonusCoins = cInfo.bonusCoins;
                    // A driver value of 0 picks the male costume preview; any other value picks
                    // the female one.
                    ItemPreviewSystem.ItemType itemType = cInfo.driver == 0 ? ItemPreviewSystem.ItemType.MaleCostume : ItemPreviewSystem.ItemType.FemaleCostume;
                    itemImage = ItemPreviewSystem.instance.CreateItemSprite(itemType, itemIndex, 256);
                    IsUnlocked = delegate () { return GameData.GetCostumeAvailable(itemIndex); };
                    break;
                // A pack inside a pack only gets a label, with no index or image, and its delegate
                // always returns false, so UpdateState always counts it as still to buy.
                case Type.Pack:
                    PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(ID);
                    label = pack.title;
                    IsUnlocked = delegate () { return false; };
                    break;
                default:
                    break;
            }
        }
    }
    /// <summary>
    /// Sibling screen, used only to size the tab pool from its largestPack.
    /// </summary>
    AllPacksScreen allPacksScreen;
    List<PackScreenItem> packContentTabs;
    Button backBtn;
    Button buyBtn;
    Text packName;
    Text priceText;
    Text savingsText;
    ScrollRect itemsView;
    GridLayoutGroup packGrid;
    /// <summary>
    /// Size of the template tab before any layout change, used as the fixed side of grid cells.
    /// </summary>
    Vector2 cellSize;
    Image bg;
    Image scrollViewBG;
    Image stubBorder;
    Image stubBG;
    bool setup = false;

    PurchasePacks.Pack currentPack;
    GameObject transactionStatus;
    Text transactionStatusText;
    bool isTransacting = false;
    PackItem[] packContents;

    float lastAspect;
    CanvasGroup cg;

    /// <summary>
    /// Pack price in micros from the store, -1 until known; while it is below 0,
    /// ToggleTransactionStatusText keeps the buy button and savings line hidden.
    /// </summary>
    private long packPrice = -1;
    void Awake() {
        Setup();
    }
    public void Setup() {
        // Guard so that calling Setup before activation and again from Awake does the lookups and
        // listener adds only once.
        if (setup) return;
        // Back button
        backBtn = transform.Find("Back").GetComponent<Button>();
        backBtn.onClick.AddListener(CloseScreen);

        // Buy button
        buyBtn = transform.Find("Buy").GetComponent<Button>();
        buyBtn.onClick.AddListener(OnBuy);
        priceText = buyBtn.transform.Find("BG/Text").GetComponent<Text>();

        // Savings value
        savingsText = transform.Find("Savings").GetComponent<Text>();

        // Pack name
        packName = transform.Find("Header/Text").GetComponent<Text>();

        // Items scrollview
        itemsView = GetComponentInChildren<ScrollRect>();
        packGrid = itemsView.content.GetComponent<GridLayoutGroup>();

        // Transaction status
        Transform statusTf = transform.Find("TransactionStatus");
        transactionStatus = statusTf.gameObject;
        transactionStatusText = statusTf.GetChild(0).GetComponent<Text>();
        transactionStatus.SetActive(false);

        // The true argument also searches inactive children, so the sibling is found even while it
        // is hidden.
        allPacksScreen = transform.parent.GetComponentInChildren<AllPacksScreen>(true);

        bg = transform.Find("BG").GetComponent<Image>();

        setup = true;
        // Leaves the screen hidden at zero scale; it only appears when another call activates it
        // and sets its scale.
        transform.localScale = Vector3.zero;
        gameObject.SetActive(false);
    }
    void OnEnable() {
        // Added here and removed in OnDisable, so only an active screen gets transaction events.
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
        Gamepad.SetFirstButtonForNavigation(backBtn);

        // Reset scroll state
        itemsView.verticalNormalizedPosition = itemsView.horizontalNormalizedPosition = 0;

        // Check orientation for scrollview
        UpdateContentOrientation(true);
        isTransacting = false;
    }
    // For handling orientation changes on PC
    void UpdateContentOrientation(bool force = false) {
        // Integer division, so 1920x1080 gives 1 and 1080x1920 gives 0. Only a change in this
        // whole-number ratio triggers a new layout; the branch below still checks width against
        // height.
        int aspect = Screen.width / Screen.height;
        if (aspect != lastAspect || force) {
            if (Screen.width > Screen.height) {
                // Landscape lays the tabs out in fixed rows and scrolls sideways; portrait uses
                // fixed columns and scrolls up and down.
                packGrid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
                itemsView.horizontal = true;
                itemsView.vertical = false;
                StartCoroutine(RefreshContentView(true));
            }
            else {
                packGrid.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
                itemsView.horizontal = false;
                itemsView.vertical = true;
                StartCoroutine(RefreshContentView(false));
            }
            lastAspect = aspect;
        }
    }
    IEnumerator RefreshContentView(bool isLandscape) {
        // Waits one frame so the viewport rect read below reflects the new scroll settings.
        yield return null;
        itemsView.content.anchoredPosition = Vector2.zero;
        if (isLandscape) {
            // In landscape a cell fills the viewport height less 16 and keeps the template width;
            // in portrait it fills the width less 16 and keeps the template height.
            packGrid.cellSize = new Vector2(cellSize.x, itemsView.viewport.rect.height - 16);
            itemsView.horizontalNormalizedPosition = 0;
        }
        else {
            packGrid.cellSize = new Vector2(itemsView.viewport.rect.width - 16, cellSize.y);
            // A vertical position of 1 is the top of the list, while a horizontal position of 0 is
            // its left start.
            itemsView.verticalNormalizedPosition = 1;
        }

        // Order for navigation: back button, then only the tabs in use, then buy.
        List<Button> navOrder = new List<Button>(packContentTabs.Count + 2);
        navOrder.Add(backBtn);
        for (int i = 0; i < Mathf.Min(packContentTabs.Count, packContents.Length); ++i) {
            navOrder.Add(packContentTabs[i].button);
        }
        navOrder.Add(buyBtn);

        // Navigation is a struct, so copies are edited in this array and written back to the
        // buttons at the end.
        Navigation[] navigations = new Navigation[navOrder.Count];
        for (int i = 0; i < navOrder.Count; ++i) {
            navigations[i] = navOrder[i].navigation;
            navigations[i].mode = Navigation.Mode.Explicit;
        }

        // With three items the order is [back, t1, t2, t3, buy]. In landscape, back goes down to
        // t1, and t1, t2 and t3 link left and right. Each tab goes down to buy and up to back, and
        // buy goes up to t1. In portrait every button links down to the next one and up to the
        // previous one.
        for (int i = 0; i < navOrder.Count - 1; ++i) {
            if (isLandscape) {
                if (i < navOrder.Count - 2) {
                    if (i == 0) {
                        navigations[0].selectOnDown = navOrder[1];
                        navigations[1].selectOnUp = navOrder[0];
                    }
                    else {
                        navigations[i].selectOnRight = navOrder[i + 1];
                        navigations[i + 1].selectOnLeft = navOrder[i];
                        navigations[i].selectOnDown = navOrder[navOrder.Count - 1];
                        navigations[i + 1].selectOnUp = navOrder[0];
                    }
                }
                else {
                    navigations[i].selectOnDown = navOrder[navOrder.Count - 1];
                    navigations[i + 1].selectOnUp = navOrder[1];
                }
            }
            else {
                navigations[i].selectOnDown = navOrder[i + 1];
                navigations[i + 1].selectOnUp = navOrder[i];
            }
        }

        for (int i = 0; i < navOrder.Count; ++i) {
            navOrder[i].navigation = navigations[i];
        }
    }
    void OnDisable() {
        // Null checks let this run even when Setup has not found these objects. The buy button
        // stays hidden until the next price reply sets packPrice again.
        if (buyBtn) buyBtn.gameObject.SetActive(false);
        if (savingsText) savingsText.text = string.Empty;
        packPrice = -1;

        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
        isTransacting = false;
        lastTheme = -1;
    }
    void OnDestroy() {
    }
    void Update() {
        UpdateContentOrientation();

        // The back button is ignored while a payment is pending, so the screen cannot close in the
        // middle of a transaction.
        if (!isTransacting && Gamepad.GetButtonDown(Gamepad.Button.BACK)) {
            Debug.Log("lordetec--PackScreen--Escape--BACK==" + Gamepad.Button.BACK);
            CloseScreen();
        }
    }
    /// <summary>
    /// Auto-scrolls the list for gamepad users when the selected tab gets near the edge of the
    /// screen.
    /// </summary>
    void FixedUpdate() {
        if (Gamepad.UsingGamepad()) {
            PackScreenItem item = Gamepad.GetCurrentlySelected().GetComponent<PackScreenItem>();
            if (null != item) {
                if (Screen.width > Screen.height) {
                    // The step is in content pixels: with a fixedDeltaTime of 0.02 it is 40 in
                    // landscape and 20 in portrait.
                    float scrollSpeed = Time.fixedDeltaTime * 2000.0f;
                    float thresholdPct = 0.45f;
                    // The x position is compared with screen pixels. If the tab is left of 45% of
                    // the width and the view is not at its start, the view moves back one step.
                    // With content 2000 wide at position 0.5, snapPos is 960, the target is 0.48,
                    // and a lerp of 0.75 gives 0.485.
                    if (item.transform.position.x < Screen.width * thresholdPct && itemsView.horizontalNormalizedPosition > 0) {
                        float snapPos = itemsView.horizontalNormalizedPosition * itemsView.content.rect.width - scrollSpeed;
                        itemsView.horizontalNormalizedPosition = Mathf.Lerp(itemsView.horizontalNormalizedPosition, snapPos / itemsView.content.rect.width, 0.75f);
                    }
                    else if (item.transform.position.x > Screen.width * (1- thresholdPct) && itemsView.horizontalNormalizedPosition < 1) {
                        float snapPos = itemsView.horizontalNormalizedPosition * itemsView.content.rect.width + scrollSpeed;
                        itemsView.horizontalNormalizedPosition = Mathf.Lerp(itemsView.horizontalNormalizedPosition, snapPos / itemsView.content.rect.width, 0.75f);
                    }
                }
                else {
                    float scrollSpeed = Time.fixedDeltaTime * 1000.0f;
                    float thresholdPct = 0.45f;
                    // Same rule on the y axis, where a tab low on the screen lowers the vertical
                    // position and a tab high on the screen raises it.
                    if (item.transform.position.y < Screen.height * thresholdPct && itemsView.verticalNormalizedPosition > 0) {
                        float snapPos = itemsView.verticalNormalizedPosition * itemsView.content.rect.height - scrollSpeed;
                        itemsView.verticalNormalizedPosition = Mathf.Lerp(itemsView.verticalNormalizedPosition, snapPos / itemsView.content.rect.height, 0.75f);
                    }
                    else if (item.transform.position.y > Screen.height * (1 - thresholdPct) && itemsView.verticalNormalizedPosition < 1) {
                        float snapPos = itemsView.verticalNormalizedPosition * itemsView.content.rect.height + scrollSpeed;
                        itemsView.verticalNormalizedPosition = Mathf.Lerp(itemsView.verticalNormalizedPosition, snapPos / itemsView.content.rect.height, 0.75f);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Looks up the pack by its product ID and shows it.
    /// </summary>
    public void Show(string path) {
        PurchasePacks.Pack pack = PurchasePacks.GetPackFromPackProductID(path);
        Show(pack);
        Debug.Log("lordetec--PackScreen--Show:" + pack.title);
    }
    public void Show(PurchasePacks.Pack pack) {
        currentPack = pack;
        packName.text = currentPack.title;

        // The tab pool is built once, sized to the largest pack, and reused for every pack shown
        // later.
        if (packContentTabs == null) { CreatePackContentTabs(allPacksScreen.largestPack); }

        packContents = CreatePackContentList(currentPack.productIDs);
        // Sorts by type in enum order: vehicles, then costumes, then packs. Vehicles are ordered
        // by special and costumes by premium, then other items by case-insensitive ID. Since y is
        // compared with x, each of these orders is descending.
        Array.Sort(packContents, (x, y) => {
            if (x.type != y.type) { return x.type.CompareTo(y.type); }
            else {
                PackItem.Type t = x.type;
                if (t == PackItem.Type.Vehicle) {
                    VehicleInfo xs = VehicleInfoSet.instance.GetData(x.ID);
                    return VehicleInfoSet.instance.GetData(y.ID).special.CompareTo(xs.special);
                }
                if (t == PackItem.Type.Costume)
                {
                    CostumeItemInfo xs = CostumeInfoSet.instance.GetCostume(x.ID);
                    return CostumeInfoSet.instance.GetCostume(y.ID).premium.CompareTo(xs.premium);
                }
                return (new System.Collections.CaseInsensitiveComparer()).Compare(y.ID, x.ID);
            }
        });

        for (int i = 0; i < packContentTabs.Count; ++i) {
            // Tabs past the number of items are hidden. The rest get their item and a click
            // handler, which is null for a pack item.
            packContentTabs[i].gameObject.SetActive(i < packContents.Length);
            if (packContentTabs[i].gameObject.activeSelf) {
                int index = i;
                packContentTabs[i].Show(packContents[index], GetPackContentItemClickHandler(packContents[index]));
            }
        }

        for (int i = 0; i < packContentTabs.Count; ++i) {
            if (i > currentPack.productIDs.Length) {
                packContentTabs[i].gameObject.SetActive(false);
            }
        }

        itemsView.verticalNormalizedPosition = itemsView.horizontalNormalizedPosition = 0;
        UpdateContentOrientation();

        // A single store request covers the pack's own product ID followed by the ID of each item.
        List<string> productIDs = new List<string>(packContents.Length + 1) { pack.productID };
        productIDs.AddRange(Array.ConvertAll(packContents, p => p.ID));

        StoreManager.GetStoreProducts(productIDs.ToArray(), (Dictionary<string, StoreProduct> products) => {
            // A destroyed Unity object compares equal to null, so a reply that arrives after the
            // screen is gone is dropped.
            if (this == null) { return; }
            for (int i = 0; i < packContents.Length; ++i) {
                string id = packContents[i].ID;
                if (products.ContainsKey(id)) { packContents[i].price = products[id].priceAmountMicros; }
            }
            if (products.ContainsKey(pack.productID))
            {
                packPrice = products[pack.productID].priceAmountMicros;
                // The buy label shows the store's formatted price string, while packPrice keeps
                // the number in micros for the savings math.
                buyBtn.GetComponentInChildren<Text>().text = products[pack.productID].price;
            }
            UpdateState();
        });

        // Runs at once so the screen reflects unlock state before prices arrive; the store reply
        // runs it again.
        UpdateState();
    }
    void CreatePackContentTabs(int maxItems) {
        // The first PackScreenItem, found even if inactive, is both the template and the first
        // tab. With maxItems of 1 or less no copies are made.
        PackScreenItem frwItem = GetComponentInChildren<PackScreenItem>(true);
        cellSize = frwItem.GetComponent<RectTransform>().sizeDelta;
        packContentTabs = new List<PackScreenItem>() { frwItem };
        RectTransform rt = frwItem.transform as RectTransform;
        for (int i = 1; i < maxItems; ++i) {
            GameObject instance = Instantiate(frwItem.gameObject) as GameObject;
            packContentTabs.Add(instance.GetComponent<PackScreenItem>());
            RectTransform rti = instance.transform as RectTransform;
            // The false argument keeps local layout values, so the copy sits beside the template.
            // Moving it last makes the grid place it after the tabs already there.
            rti.SetParent(rt.parent, false);
            rti.anchoredPosition = rt.anchoredPosition;
            rti.SetAsLastSibling();
        }
    }
    public PackItem[] CreatePackContentList(string[] IDs) {
        List<string> IDsList = new List<string>(IDs);
        List<PackItem> contentList = new List<PackItem>();

        // The row index is cast to PackItem.Type below, so the rows must stay in the order
        // Vehicle, Costume, Pack.
        string[][] allItemIDs = new string[][] {
            Array.ConvertAll(VehicleInfoSet.instance.data, (VehicleInfo info) => info.id),
            Array.ConvertAll(CostumeInfoSet.instance.data, (CostumeItemInfo info) => info .GetId()),
            PurchasePacks.GetPackIDs()
        };

        for (int i = 0; i < allItemIDs.Length; ++i) {
            for (int j = 0; j < allItemIDs[i].Length; ++j) {
                for (int k = 0; k < IDsList.Count; ++k) {
                    if (IDsList[k] == allItemIDs[i][j]) {
                        PackItem.Type type = (PackItem.Type)i;
                        contentList.Add(new PackItem(type, IDsList[k]));
                        // A match is removed so a requested ID yields one item. A repeated ID
                        // still yields one item unless the catalog lists it twice, and IDs in no
                        // catalog are dropped. The result follows catalog order, not the order of
                        // IDs.
                        IDsList.RemoveAt(k);
                        break;
                    }
                }
            }
        }

        return contentList.ToArray();
    }
    System.Action GetPackContentItemClickHandler(PackItem item) {
        switch (item.type) {
            case PackItem.Type.Vehicle:
                return () => {
                    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                    VehicleScreen.showThisVehicle = item.itemIndex;
                    Transform vehicleScreenTf = transform.parent.Find("VehicleScreen");
                    if (vehicleScreenTf == null) { return; }
                    // If the vehicle screen is already open, it is switched off and on so its
                    // enable code runs again and reads showThisVehicle. Otherwise the
                    // customization state change opens it.
                    if (vehicleScreenTf.gameObject.activeSelf) { vehicleScreenTf.gameObject.SetActive(false); vehicleScreenTf.gameObject.SetActive(true); }
                    else { CustomizationManager.instance.SetState(CustomizationManager.State.Vehicles); }
                    // The pack screen only hides when the target screen exists; the early return
                    // above leaves it open.
                    gameObject.SetActive(false);
                };
            case PackItem.Type.Costume:
                return () => {
                    AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
                    // Same flow as the vehicle handler, using the costume screen and
                    // showThisCostume.
                    CostumeScreen.showThisCostume = item.itemIndex;
                    Transform costumeScreenTf = transform.parent.Find("CostumeScreen");
                    if (costumeScreenTf == null) { return; }
                    if (costumeScreenTf.gameObject.activeSelf) { costumeScreenTf.gameObject.SetActive(false); costumeScreenTf.gameObject.SetActive(true); }
                    else { CustomizationManager.instance.SetState(CustomizationManager.State.Costumes); }
                    gameObject.SetActive(false);
                };
            case PackItem.Type.Pack:
                return null;
            default:
                return null;
        }
    }
    void CloseScreen() {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back);

        // Reopens the world map theme only when one was recorded.
        if (lastTheme > -1)
        {
            WorldMap.instance.OpenMap(lastTheme);
        }
        gameObject.SetActive(false);
    }
    void OnBuy() {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        // Input is locked only when the store accepts the request; otherwise the screen stays
        // usable.
        if (StoreManager.RequestProductPayment(currentPack.productID)) {
            Debug.Log("lordetec--PackScreen--OnBuy");
            isTransacting = true;
            EnableInteraction(false);
        }
    }
    public void UpdateState() {
        // Re-enables input unless a payment is still pending.
        EnableInteraction(!isTransacting);
        transactionStatus.SetActive(false);
        // Despite its name, owned becomes true when any item is still locked. With no items, or
        // with every item unlocked, it stays false, and the screen shows the already-owned text
        // and hides buy.
        bool owned = false;
        float separateValue = 0;
        // Check we have everything else in the pack to display the bundle price, if all those prices are 0 we didn't get any kind of info from the store
        bool nonPriceInvalid = packPrice <= 0;
        for (int i = 0; i < packContents.Length; ++i) {
            owned |= !packContents[i].unlocked;
            Debug.Log("lordetec--PackScreen--礼包是否解锁：" + packContents[i].unlocked);
            nonPriceInvalid |= packContents[i].price <= 0;
            separateValue += packContents[i].price;
        }
        if (!nonPriceInvalid) {
            // For example, items of 2,990,000 and 1,990,000 micros add up to 4,980,000. With a
            // pack price of 3,490,000 the saving is 29.9%, which Convert.ToInt16 rounds to 30.
            savingsText.text = Translation.Format("pack.savings", Convert.ToInt16(((separateValue - packPrice) / separateValue) * 100f));
        } else {
            savingsText.text = string.Empty;
        }

        transactionStatusText.text = owned ? string.Empty : Translation.Get("pack.alreadyowned");
        ToggleTransactionStatusText(!owned);

        // A deferred transaction on a pack that still has locked items shows the deferred text and
        // hides buy.
        if (owned && StoreManager.IsTransactionDeferred(currentPack.productID)) {
            transactionStatusText.text = Translation.Get("iap.transactiondeferred");
            ToggleTransactionStatusText(true);
            buyBtn.gameObject.SetActive(false);
        }
    }
    void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state) {
        // Events for other products are ignored.
        if (productIdentifier != currentPack.productID) {
            return;
        }
        switch (state) {
            case StoreManager.SKPaymentTransactionState.Purchasing:
                // Showing the status hides buy and savings while the purchase is in progress.
                ToggleTransactionStatusText(true);
                transactionStatusText.text = Translation.Get("iap.purchasing");
                break;
            default:
                isTransacting = false;
                // Resets the lock and rebuilds the state first, then sets the outcome message over
                // it. For Deferred only the text changes; whether it shows depends on what
                // UpdateState chose.
                UpdateState();
                switch (state) {
                    case StoreManager.SKPaymentTransactionState.Deferred:
                        transactionStatusText.text = Translation.Get("iap.transactiondeferred");
                        break;
                    case StoreManager.SKPaymentTransactionState.Purchased:
                        ToggleTransactionStatusText(true);
                        transactionStatusText.text = Translation.Get("iap.purchasesuccessful");
                        // Refreshes the screens behind this one so they show the new unlocks and
                        // coins.
                        UpdateParentScene();
                        break;
                    case StoreManager.SKPaymentTransactionState.Failed:
                        ToggleTransactionStatusText(true);
                        transactionStatusText.text = Translation.Get("iap.transactionfailed");
                        break;
                    case StoreManager.SKPaymentTransactionState.Canceled:
                        ToggleTransactionStatusText(true);
                        // A canceled payment gets the same message as a failed one.
                        transactionStatusText.text = Translation.Get("iap.transactionfailed");
                        break;
                }
                break;
        }
    }
    void EnableInteraction(bool interactable) {
        // Gets the CanvasGroup on first use; turning off its interactable blocks every selectable
        // under this screen.
        if (cg == null) { cg = GetComponent<CanvasGroup>(); }
        cg.interactable = interactable;
    }
    void ToggleTransactionStatusText(bool active) {
        // Buy and savings show only when the status is hidden and a pack price has arrived; a
        // price of 0 still counts as arrived here.
        bool IfShow = packPrice >= 0;
        buyBtn.gameObject.SetActive((!active) & IfShow);
        savingsText.gameObject.SetActive((!active) & IfShow);
        transactionStatus.SetActive(active);
    }
    void UpdateParentScene() {
        // Each sibling screen is refreshed only if it exists and is active.
        Transform vehicleScreenTf = transform.parent.Find("VehicleScreen");
        if (vehicleScreenTf && vehicleScreenTf.gameObject.activeSelf) {
            vehicleScreenTf.GetComponent<VehicleScreen>().RefreshData();
        }
        Transform costumeScreenTf = transform.parent.Find("CostumeScreen");
        if (costumeScreenTf && costumeScreenTf.gameObject.activeSelf) {
            costumeScreenTf.GetComponent<CostumeScreen>().RefreshData();
        }

        // Update the coins on the screen
        Transform commonScreenTf = transform.parent.Find("CommonScreen");
        if (commonScreenTf && commonScreenTf.gameObject.activeSelf) {
            commonScreenTf.GetComponent<CommonScreen>().UpdateCoinDisplay();
        }
    }
}

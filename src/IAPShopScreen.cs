/*
 * Builds an in-app purchase shop screen. On Awake it clones a group template for each
 * IAPGroupDataset entry, and a tall or wide product template for each shop item, placing each item
 * under its group or at the top of the list. Each time it is enabled it hides the list behind a
 * loading view and asks StoreManager for prices; the callback fills the list through UpdateState,
 * and if no answer comes within 15 seconds the screen goes back. A purchase runs StartTransaction,
 * then StoreManager, then OnTransactionUpdate, which shows a timed status message and refreshes
 * the list. The arrays data, prices and productDisplays share one index per shop item.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class IAPShopScreen : MonoBehaviour {

    private ProductDisplay[] productDisplays;
    public IAPGroupData[] IAPGroupDataset;
    private IAPGroupDisplay[] IAPGroupDisplays;

    CanvasGroup cg;

    [System.Serializable]
    public class IAPGroupData
    {
        public string ID;
        public Color mainColor = Color.white;
        public Color secondaryColor = Color.white;

        public string label
        {
            get
            {
                // The title is looked up on every read with a key built from the ID, so an ID of
                // "x" reads the key "fb.x.title".
                return Translation.Get("fb." + ID + ".title");
            }
        }
    }

    private class IAPGroupDisplay
    {
        private GameObject obj = null;
        private Text label = null;

        public Transform itemRoot = null;

        private ColorGraphicGroup mainColor;
        private ColorGraphicGroup secondaryColor;

        private bool open = false;

        /// <summary>
        /// Expects a Text at Banner/Text, at least two ColorGraphicGroup components on the root
        /// itself (the first is used as main, the second as secondary), and an Items child that
        /// products are parented under.
        /// </summary>
        public IAPGroupDisplay(Transform root)
        {
            obj = root.gameObject;

            label = root.Get<Text>("Banner/Text");

            ColorGraphicGroup[] colors = root.GetComponents<ColorGraphicGroup>();

            mainColor = colors[0];
            secondaryColor = colors[1];

            itemRoot = root.Find("Items");
        }

        public void Fill(IAPGroupData data)
        {
            label.Set(data.label);

            mainColor.Set(data.mainColor, false);
            secondaryColor.Set(data.secondaryColor, false);

            SetActive(true);
        }

        public void SetActive(bool on)
        {
            obj.SetActive(on);
        }
    }

    private ShopItemDataSet.ShopItemData[] data;

    /// <summary>
    /// A null or empty entry means the store returned no price for that item, and UpdateState then
    /// hides its display.
    /// </summary>
    private string[] prices;

    /// <summary>
    /// Holds the product of the pending purchase; OnTransactionUpdate ignores events for any other
    /// ID and clears this on every state except Purchasing.
    /// </summary>
    private string transactionProduct = null;

    private GameObject transactionStatusObj;
    private Text transactionStatusText;

    private GameObject shopListObj;
    private GameObject loadingObj;

    private ScrollRect scrollview;

    /// <summary>
    /// True from OnEnable until the price callback runs; while it is set, Update compares Time.time
    /// with pricingWaitWakeupTime to give up on the store.
    /// </summary>
    private bool waitingForPricing = false;

    private float pricingWaitWakeupTime = 0;

    private const float PRICING_WAIT_DURATION = 15;

    /// <summary>
    /// Static, so it can be set before the screen opens; UpdateState then starts ItemFocusWait,
    /// which focuses that product and clears this field.
    /// </summary>
    public static string openToProduct = null;

    void Awake()
    {
        transform.Get<Button>("Back").Set(Back);

        data = ShopItemDataSet.instance.data;

        prices = new string[data.Length];

        scrollview = transform.Get<ScrollRect>("Scrollview");

        RectTransform content = scrollview.content;

        IAPGroupDisplays = new IAPGroupDisplay[IAPGroupDataset.Length];

        Transform tmp_group = content.Find("Group");

        // The first group reuses the template itself and later groups are clones under the same
        // parent, so no spare template remains visible.
        for (int i = 0; i < IAPGroupDisplays.Length; i++)
        {
            var root = i == 0 ? tmp_group : Transform.Instantiate(tmp_group, tmp_group.parent);

            IAPGroupDisplays[i] = new IAPGroupDisplay(root);
            IAPGroupDisplays[i].Fill(IAPGroupDataset[i]);
        }

        productDisplays = new ProductDisplay[data.Length];

        Transform tmp_wide = content.Find("WideItem");
        Transform tmp_tall = content.Find("TallItem");

        for (int i = 0; i < data.Length; i++)
        {
            string productId = data[i].ID;

            // The group is the second dot-separated part of the ID, e.g. "fb.coins.1" gives
            // "coins"; an ID without a dot throws here.
            string groupID = productId.Split('.')[1];

            int index = System.Array.FindIndex(IAPGroupDataset, data => data.ID == groupID);

            bool hasGroup = index != -1;

            // Items whose group exists use the tall template under that group's Items; all others
            // use the wide template directly under content.
            Transform tmp = Instantiate(hasGroup ? tmp_tall : tmp_wide, hasGroup ? IAPGroupDisplays[index].itemRoot : content);
            // Each ungrouped item is moved to the front as it is created, so ungrouped items sit
            // above the groups in reverse data order.
            if (!hasGroup) tmp.SetAsFirstSibling();

            // productId is declared inside the loop, so each button's lambda captures its own ID.
            productDisplays[i] = new ProductDisplay(tmp, () => StartTransaction(productId));
        }
        
        shopListObj = content.gameObject;
        loadingObj = transform.Find("Scrollview/Viewport/Loading").gameObject;

        transactionStatusObj = transform.Find("TransactionStatus").gameObject;
        transactionStatusText = transactionStatusObj.transform.Find("Text").GetComponent<Text>();
    }

    protected void OnEnable()
    {
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;

        loadingObj.SetActive(true);
        shopListObj.SetActive(false);

        // A fresh array on each enable keeps prices from an earlier opening from surviving; items
        // missing from the store reply stay null and hidden.
        prices = new string[data.Length];

        waitingForPricing = true;

        StoreManager.GetStoreProducts(System.Array.ConvertAll(data, shopItem => shopItem.ID), products => {

            // A destroyed Unity object compares equal to null, so a reply that arrives after the
            // screen is destroyed does nothing.
            if (this == null) return;

            for (int i = 0; i < data.Length; ++i)
            {
                if (products.ContainsKey(data[i].ID)) prices[i] = products[data[i].ID].price;
            }

            loadingObj.SetActive(false);
            shopListObj.SetActive(true);

            UpdateState();

            // Clearing the flag stops the timeout in Update from sending the player back.
            waitingForPricing = false;
        });

        // For example, enabled at Time.time 100 with no reply, Update calls Back at 115.
        pricingWaitWakeupTime = Time.time + PRICING_WAIT_DURATION;
    }
    
    void Update()
    {
            if (waitingForPricing && Time.time >= pricingWaitWakeupTime)
            {
                Back();
                return;
            }

            if (Gamepad.GetButtonDown(Gamepad.Button.BACK)) Back();

            // Check for any new deep links
            DeepLinks.DoDeepPendingDeeplinks();
    }

    new void OnDisable()
    {
        // Removing the handler keeps the static event from reaching this screen while it is
        // disabled.
        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;

        ToggleTransactionStatusText(false);

        // Stops any pending status dismissal and item focus coroutines.
        StopAllCoroutines();

        waitingForPricing = false;
    }

    void StartTransaction(string product)
    {
        // Recorded so that later store updates for this product are recognised by
        // OnTransactionUpdate.
        this.transactionProduct = product;

        EnableInteraction(true);

        StoreManager.RequestProductPayment (product);
    }

    private void ToggleTransactionStatusText(bool active)
    {
        transactionStatusObj.SetActive(active);
    }

    void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        // Ignore transaction updates for products we don't care about
        if (productIdentifier != transactionProduct)
            return;
			Debug.Log("tester--IAPShopScreen--OnTransactionUpdate购买状态=="+state);
        // Purchasing leaves transactionProduct set, so the final state for the same product is
        // still handled.
        if (state == StoreManager.SKPaymentTransactionState.Purchasing)
        {
            ToggleTransactionStatusText(true);
            transactionStatusText.text = Translation.Get("iap.purchasing");//正在购买中...
        }
        else
        {
            // Any non-Purchasing state ends the transaction, so further events for this product
            // are ignored.
            transactionProduct = null;

            EnableInteraction(true);

            UpdateState();

            // Each outcome shows a message that TimedStatusDismiss hides one second later.
            if (state == StoreManager.SKPaymentTransactionState.Deferred)
            {
                ToggleTransactionStatusText(true);
                transactionStatusText.text = Translation.Get("iap.transactiondeferred"); //延迟交易。
                StartCoroutine(TimedStatusDismiss());
            }
            else if (state == StoreManager.SKPaymentTransactionState.Purchased)
            {
                ToggleTransactionStatusText(true);
                transactionStatusText.text = Translation.Get("iap.purchasesuccessful"); // 购买成功
                StartCoroutine(TimedStatusDismiss());

                CheckForMilesPurchase(productIdentifier);
                // Refreshes the shared coin display so a coin purchase shows at once.
                CommonScreen.instance.UpdateCoinDisplay();
                UpdateState(); //must be run after Milestone checking
            }
            else if (state == StoreManager.SKPaymentTransactionState.Failed)
            {
                ToggleTransactionStatusText(true);
                transactionStatusText.text = Translation.Get("iap.transactionfailed"); // 交易失败。
                StartCoroutine(TimedStatusDismiss());
            }
            else if (state == StoreManager.SKPaymentTransactionState.Canceled)
            {
                ToggleTransactionStatusText(true);
                transactionStatusText.text = Translation.Get("iap.transactionfailed"); // 交易失败。
                StartCoroutine(TimedStatusDismiss());
            }
        }
    }

    IEnumerator TimedStatusDismiss()
    {
        yield return new WaitForSeconds(1);

        transactionStatusObj.SetActive(false);
    }

    void CheckForMilesPurchase(string id)
    {
        // Only reacts while the shop is the current screen, so purchases completing while another
        // screen is shown do not open the distance display.
        if(HUDManager.instance.GetCurrentScreen() != HUDManager.Screen.IAPShop) return;

        var item = ShopItemDataSet.instance.GetItem (id);

        if (item == null)
            return;

        if (item.type == ShopItemDataSet.ShopItemData.ConsumableType.MILES) {
            WorldMap.instance.ShowDistanceFromPurchase ((float)item.value, gameObject);
        } else if (item.type == ShopItemDataSet.ShopItemData.ConsumableType.PACK) {
            float totalDistance = 0;

            // Sums the MILES entries of a pack: a pack with 100 and 250 mile entries plus a coin
            // entry gives 350; a pack with no miles shows nothing.
            for (int i = 0; i < item.packItems.Length; i++) {
                if (item.packItems [i].type == ShopItemDataSet.ShopItemData.ConsumableType.MILES) {
                    totalDistance += item.packItems [i].value;
                }
            }

            if (totalDistance > 0)
                WorldMap.instance.ShowDistanceFromPurchase (totalDistance, gameObject);
        }
    }

    void UpdateState()
    {
        if(prices == null)
            return;

        for (int i = 0; i < data.Length; ++i)
        {
            var thisItem = data [i];

            // A non-consumable is hidden once GameData reports it owned; other non-consumables
            // stay listed.
            if (!data[i].consumable)
            {
                if (DraranorString.Compare(data[i].ID, "rider.removeads") && GameData.HasPaidToRemoveAds())
                    thisItem = null;

                if (DraranorString.Compare(data[i].ID, "fb.doubler.1") && GameData.HasCoinDoubler())
                    thisItem = null;
                if (DraranorString.Compare(data[i].ID, "fb.doublerdistance.1") && GameData.HasDistanceDoubler())
                    thisItem = null;

            }
            else if (data[i].type == ShopItemDataSet.ShopItemData.ConsumableType.MILES)
            {
                thisItem = null; //This displays miles through the XPDisplay.
            }

            // A display is hidden when the item is owned, is a MILES consumable, or has no store
            // price.
            if (thisItem == null || string.IsNullOrEmpty (prices [i]))
            {
                productDisplays [i].SetActive (false);
            }
            else
            {
                string groupID = thisItem.ID.Split('.')[1];

                bool hasGroup = System.Array.Exists(IAPGroupDataset, data => data.ID == groupID);

                // Grouped items take their label from the group key "fb.<group>.value", others
                // from their own ID as the key, both formatted with the item's value.
                productDisplays[i].Fill(thisItem.ID, hasGroup ? Translation.Format("fb." + groupID + ".value", thisItem.value) : Translation.Format(thisItem.ID, thisItem.value), thisItem.icon, thisItem.iconPrefab, prices[i], thisItem.mainColor, thisItem.secondaryColor);
            }
        }
		
        if (openToProduct != null) {
            StartCoroutine (ItemFocusWait ());
        }
    }

    public static int GetUsersFlyerMilesTier() {
        return -1;
    }

    IEnumerator ItemFocusWait()
    {
        ProductDisplay display = null;

            // Waits one frame, then finds the display whose ID matches openToProduct, pulses its
            // scale and centres the scroll view on it.
            yield return null;

        display = System.Array.Find(productDisplays, 
             item => openToProduct == (item.ID));

        display.transform.Get<TweenScale>().Play(); //获得物体TweenScale组件并播放
            
        scrollview.CenterOn(display.transform.position);

        IAPShopScreen.openToProduct = null;

    }
    //返回
    void Back()
    {
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Button_Back, false, false, null);

        HUDManager.Screen lastScreen = HUDManager.instance.GetLastScreen();

        // Returning to Start shows the vehicle and switches at once; any other screen is reached
        // after a 0.1 second fade out.
        if(lastScreen == HUDManager.Screen.Start)
        {
            GameManager.instance.ShowVehicle();

            HUDManager.instance.GoToScreen(lastScreen);
        }
        else
            Fader.instance.FadeOut(0.1f, false, ()=> 
            {
                  HUDManager.instance.GoToScreen(lastScreen);
            });
              
    }

    void EnableInteraction(bool on)
    {
        // The CanvasGroup is fetched on first use and cached.
        if (cg == null)
            cg = GetComponent<CanvasGroup>();
        
        cg.interactable = on;
    }

    /// <summary>
    /// Wraps one product instance; its button runs the callback given at construction, and Fill
    /// sets text, icon, price and colours.
    /// </summary>
    private class ProductDisplay : FilledGraphicItem
    {
        public string ID;

        ColorGraphicGroup mainColor;
        ColorGraphicGroup secondaryColor;

        Image iconImg;
        
        public ProductDisplay (Transform root, UnityAction onBuyContext) : base(root)
        {
            iconImg = root.Get<Image>("Icon");

            AddGraphic(root.Get<Text>("Text"));
            AddGraphic(iconImg);
            AddGraphic(root.Get<Text>("Price"));

            var colors = root.GetComponents<ColorGraphicGroup>();

            mainColor = colors[0];
            secondaryColor = colors[1];

            root.Get<Button>().Set(onBuyContext);
        }

        public void Fill(string ID, string label, Sprite icon, RectTransform iconObj, string price, Color color1, Color color2)
        {
            this.ID = ID;

            FillGraphics(label, icon, price);

            // With no sprite the image is hidden and the iconObj prefab is instantiated under it
            // instead, one new instance per such call.
            if(icon == null)
            {
                iconImg.enabled = false;
                UnityEngine.Object.Instantiate(iconObj, iconImg.transform);
            }

            mainColor.Set(color1, false);
            secondaryColor.Set(color2, false);

            SetActive(true);
        }
    }
}

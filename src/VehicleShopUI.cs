/*
 * Runs a Unity vehicle shop screen. It builds an ordered list of vehicles for the selected theme
 * and shows them on a scrolling 3D preview rack. As the focused vehicle changes, it swaps the info
 * plate, action button, info notes and powerup diorama. Setup runs once to find child UI by path
 * and to request store prices. OnEnable then rebuilds the list, picks the focused vehicle from the
 * static showThisVehicle request and refreshes every panel through UpdateState. Drag input steps
 * the focus through TryIndexCycle, and inspection mode zooms the camera in Update. Purchases go
 * through StoreManager events or a delayed coin spend, and both paths end by saving GameData and
 * refreshing the screen.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class VehicleShopUI : MonoBehaviour
{
    public SnapListController dragInput;
    public GameObject itemPreviewRackObj;
    public GameObject cameraRig;

    /// <summary>
    /// Position within availableVehicles and vehicleDisplays, not the VehicleInfo.index that
    /// GameData, prices and the preview system are keyed by.
    /// </summary>
    private int vehicleIndex;

    /// <summary>
    /// Public, but Initialize replaces it with the OrganiseSet result each time it runs, so any
    /// value assigned in the inspector is overwritten.
    /// </summary>
    public VehicleInfo[] availableVehicles;
    private VehicleInfoSet dataSet;

    private Text itemName;
    private Text cashBuyLabel;
    private Text coinBuyLabel;
    private Text extraItemInfo;
    private Image itemSetIcon;

    private ItemPreviewRack previewRack;
    /// <summary>
    /// Parallel to availableVehicles and filled lazily by GetItemObject as the rack asks for each
    /// position, so entries can stay null; ToggleInspection checks for that.
    /// </summary>
    private VehiclePreviewObject[] vehicleDisplays;

    /// <summary>
    /// Must equal the length of actionObjs and the number of non-negative Action values, because
    /// SetActionState shows the object whose position equals the enum value.
    /// </summary>
    private const int ACTION_COUNT = 4;
    private GameObject[] actionObjs;
    private GameObject actionSetObj, itemPlateObj, inspectObj, stopInspectObj, additionalInfoObj;

    /// <summary>
    /// Filled asynchronously by RequestPrices and read with VehicleInfo.index as the key; an entry
    /// stays null until the store answers for that product, and UpdateActionState then shows
    /// Unavailable.
    /// </summary>
    private string[] prices;
    private bool isTransacting = false;
    private bool inTransition = false;
    private bool setupComplete = false;

    /// <summary>
    /// Request to focus a vehicle the next time the screen opens, compared against
    /// VehicleInfo.index; -1 means no request, and FindVehicle resets it after reading it.
    /// </summary>
    public static int showThisVehicle = -1;

    public ScrollItemFocus scrollFocus;
    public PurchaseStatus purchaseStatus;
    public InfoPopup infoPopup;
    public InfoPopup confirmPopup;
    private int vehicleLayer, itemPreviewSystemLayer;
    private Camera vehicleInspectionCamera;
    /// <summary>
    /// Update steps the inspection camera's field of view between these two values by
    /// cameraFOVSpeed each frame, so the zoom speed depends on frame rate.
    /// </summary>
    private const float RACK_FOV = 45, INSPECTION_FOV = 30;
	public float cameraFOVSpeed = 1;
    private bool inspecting = false;

    // Notes
    public Sprite bonusCoins, viewPack, specialTabIcon;
    public Sprite[] specialAbilities;

    private Transform noteRoot;
    private Transform noteTemplate;
    private List<TabSelectionScreen.InfoNote> infoNotes = new List<TabSelectionScreen.InfoNote>();

    // Powerup Dioramas
    public Vector3 powerupDisplayPos;
    public GameObject[] powerupDioramas;

    /// <summary>
    /// Values 0 to 3 double as positions in actionObjs; None matches no position, so
    /// SetActionState(None) hides all four buttons.
    /// </summary>
    public enum Action
    {
        None = -1,
        Equip = 0,
        Buy = 1,
        Unavailable = 2,
        Secret = 3
    }

    /// <summary>
    /// Theme that the current availableVehicles list was built for; -1 before the first Initialize.
    /// </summary>
    private int lastTheme = -1;

    private VehiclePreviewObject vehicleDisplay
    {
        get
        {
            return vehicleDisplays[vehicleIndex];
        }
    }

    /// <summary>
    /// Guarded so repeated calls from OnEnable or elsewhere do nothing after the first. previewRack
    /// must be assigned before Initialize, which hands it the item callbacks.
    /// </summary>
    public void Setup()
    {
        if (setupComplete)
        {
            return;
        }

        dataSet = Resources.Load<VehicleInfoSet>(Global.ResourceRoot + "/VehicleSet");

        actionSetObj = transform.Find("Actions").gameObject;
        itemPlateObj = transform.Find("Item").gameObject;
        itemName = transform.Get<Text>("Item/Text");
        itemSetIcon = transform.Get<Image>("Item/Icon");
        infoPopup = new InfoPopup(base.transform.parent.Find("InfoPopup"));
        confirmPopup = new InfoPopup(base.transform.parent.Find("ConfirmPopup"));
        purchaseStatus = new PurchaseStatus(base.transform.Find("TransactionStatus"));
        previewRack = itemPreviewRackObj.GetComponent<ItemPreviewRack>();

        GameObject equipObj = transform.Find("Actions/Equip").gameObject;
        GameObject cashBuyObj = transform.Find("Actions/CashBuy").gameObject;
        GameObject unavailableObj = transform.Find("Actions/Unavailable").gameObject;
        GameObject secretObj = transform.Find("Actions/Secret").gameObject;
        // Order must match the Action enum: Equip, Buy, Unavailable, Secret.
        actionObjs = new GameObject[] { equipObj, cashBuyObj, unavailableObj, secretObj };

        // First Text under the CashBuy button; UpdateActionState writes the store price into it.
        cashBuyLabel = actionObjs[1].GetComponentInChildren<Text>();
        additionalInfoObj = transform.Find("Actions/AdditionalInfo").gameObject;
        extraItemInfo = additionalInfoObj.transform.Find("Text").GetComponent<Text>();
        
        inspectObj = transform.Find("Inspection/Inspect").gameObject;
        stopInspectObj = transform.Find("Inspection/Back").gameObject;
        inspectObj.GetComponent<Button>().onClick.AddListener(() =>
        {
            ToggleInspection(true);
        });
        stopInspectObj.GetComponent<Button>().onClick.AddListener(() =>
        {
            ToggleInspection(false);
        });

        // Only the first three buttons get handlers here; the Secret button has no listener.
        actionObjs[0].GetComponent<Button>().onClick.AddListener(OnPlayClicked);
        actionObjs[1].GetComponent<Button>().onClick.AddListener(OnCashBuyClicked);
        actionObjs[2].GetComponent<Button>().onClick.AddListener(OnUnavaliableClicked);

        vehicleInspectionCamera = cameraRig.GetComponentInChildren<Camera>();

        noteRoot = transform.Find("InspectionPanel/Info");
        noteTemplate = noteRoot.Find("InfoTab");

        // Setup is the only caller, so prices are requested once for the whole lifetime of this
        // component.
        RequestPrices();
        Initialize();

        vehicleLayer = LayerMask.NameToLayer("Vehicle");
        itemPreviewSystemLayer = LayerMask.NameToLayer("ItemPreviewSystem");

        setupComplete = true;
    }

    /// <summary>
    /// Subscribes before anything else so purchase results that arrive while the screen is open
    /// reach OnTransactionUpdate; OnDisable removes the handler. FindVehicle has to run after
    /// Initialize because it searches the freshly built availableVehicles.
    /// </summary>
    private void OnEnable()
    {
        StoreManager.TransactionUpdateEvent += OnTransactionUpdate;
        if (!setupComplete)
        {
            Setup();
        }

        if (ShopManager.selectedTheme != lastTheme)
        {
            Initialize();
        }

        Initialize();
        FindVehicle();
        previewRack.gameObject.SetActive(true);
        previewRack.SetItemFocus(vehicleIndex);
        cameraRig.SetActive(true);

        UpdateState();
    }

    /// <summary>
    /// When ShopManager.exiting is set, only the unsubscribe happens, and the camera rig, rack and
    /// dioramas are left as they are.
    /// </summary>
    private void OnDisable()
    {
        StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
        if (ShopManager.exiting)
        {
            return;
        }

        DisablePreviewRacks();
    }

    /// <summary>
    /// Hides the 3D side of the shop: camera rig, rack and every powerup diorama, including those
    /// that SetSpecialDiorama left active.
    /// </summary>
    public void DisablePreviewRacks()
    {
        cameraRig.SetActive(false);
        previewRack.gameObject.SetActive(false);
        for (int i = 0; i < powerupDioramas.Length; i ++)
        {
            powerupDioramas[i].SetActive(false);
        }
    }

    /// <summary>
    /// Turns a showThisVehicle request into a list position. For example, if showThisVehicle is 7
    /// and the entry at position 2 has index 7, vehicleIndex becomes 2. If the vehicle is not in
    /// this theme's list, vehicleIndex keeps its old value, but the request is still cleared. With
    /// no request, focus goes to position 0, which holds the theme's free vehicle when there is
    /// one.
    /// </summary>
    private void FindVehicle()
    {
        if (showThisVehicle > -1)
        {
            int index = Array.FindIndex(availableVehicles, (VehicleInfo vehicle) => { return vehicle.index == showThisVehicle; });
            if (index > -1)
            {
                vehicleIndex = index;
            }
            showThisVehicle = -1;
        }
        else
        {
            vehicleIndex = 0;
        }
    }

    /// <summary>
    /// Records the theme it builds for, then reallocates vehicleDisplays, so previews built for the
    /// old list are no longer tracked here. The rack receives GetSetProgression for its continuous
    /// position and GetItemObject to build each preview on demand.
    /// </summary>
    private void Initialize()
    {
        int set = ShopManager.selectedTheme;
        lastTheme = ShopManager.selectedTheme;

        availableVehicles = OrganiseSet(set);
        vehicleDisplays = new VehiclePreviewObject[availableVehicles.Length];
        previewRack.Initialize(GetSetProgression, GetItemObject);
        dragInput.onDirectionIncrement = TryIndexCycle;
        dragInput.onFocusClick = () =>
        {
            ToggleInspection(true);
        };
    }

    /// <summary>
    /// Orders one theme's vehicles as: free vehicle, then normal, then secret, then special. For
    /// example, a theme with free F, normals N1 and N2, secret S and special P gives [F, N1, N2, S,
    /// P]. The normal and special filters skip secret vehicles, so a secret vehicle is listed only
    /// in the secret group.
    /// </summary>
    private VehicleInfo[] OrganiseSet(int setID)
    {
        List<VehicleInfo> vehicles = new List<VehicleInfo>();
        VehicleInfo[] initialSet = Array.FindAll(VehicleInfoSet.instance.data, (VehicleInfo vehicle) => { return vehicle.set == setID; });
        // GetIndex gives a position in VehicleInfoSet data; -1 means the theme's free vehicle ID
        // matched nothing, and then no free vehicle is put first.
        int freeVehicleIndex = VehicleInfoSet.instance.GetIndex(ThemeMapDatabase.instance.content[setID].freeVehicleID);
        VehicleInfo freeVehicle = null;
        if (freeVehicleIndex > -1)
        {
            freeVehicle = VehicleInfoSet.instance.data[freeVehicleIndex];
        }
        VehicleInfo[] specialVehicles = Array.FindAll(initialSet, (VehicleInfo data) => { return data.special && !data.available_secret && data != freeVehicle; });
        VehicleInfo[] normalVehicles = Array.FindAll(initialSet, (VehicleInfo data) => { return !data.special && !data.available_secret && data != freeVehicle; });
        // Filters the full data set by theme again and keeps only secret vehicles; val is just the
        // constant true.
        VehicleInfo[] secretVehicles = Array.FindAll(VehicleInfoSet.instance.data, (VehicleInfo vehicle) => { bool val = true; return vehicle.set == setID && vehicle.available_secret == val; });

        if (freeVehicleIndex > -1)
        {
            vehicles.Add(freeVehicle);
        }
        vehicles.AddRange(normalVehicles);
        vehicles.AddRange(secretVehicles);
        vehicles.AddRange(specialVehicles);

        return vehicles.ToArray();
    }

    /// <summary>
    /// Adds the drag's partial progress to the current stop so the rack can place items between
    /// stops. For example, vehicleIndex 2 with progression 0.4 gives 2.4.
    /// </summary>
    private float GetSetProgression()
    {
        return (float)vehicleIndex + dragInput.progression;
    }

    /// <summary>
    /// Compares before stepping, so the field of view can pass its target by up to one step. For
    /// example, with speed 4 starting from 45, it goes 41, 37, 33, 29 and stops at 29.
    /// </summary>
    void Update()
    {
        if (inspecting)
        {
			if (vehicleInspectionCamera.fieldOfView > INSPECTION_FOV)
				vehicleInspectionCamera.fieldOfView -= cameraFOVSpeed;
        }
        else
        {
			if (vehicleInspectionCamera.fieldOfView < RACK_FOV)
				vehicleInspectionCamera.fieldOfView += cameraFOVSpeed;
        }
    }

    private Transform GetItemObject(int index)
    {
        // A null return past the end of the list tells the rack there is no item at that position.
        if (index >= availableVehicles.Length)
        {
            return null;
        }
        VehiclePreviewObject previewObject = ItemPreviewSystem.instance.GetPreviewObject(ItemPreviewSystem.ItemType.Vehicle, availableVehicles[index].index) as VehiclePreviewObject;
        // Previews start non-interactive; ToggleInspection turns interaction on only for the
        // focused one.
        previewObject.SetInteractible(false);
        vehicleDisplays[index] = previewObject;
        Pivot pivot = previewObject.GetComponent<Pivot>();
        // Resets pitch and yaw to the pivot's rest angle and keeps the current roll.
        previewObject.transform.eulerAngles = new Vector3(pivot.restAngle.x, pivot.restAngle.y, previewObject.transform.eulerAngles.z);
        Vehicle vehicle = previewObject.GetComponentInChildren<Vehicle>();
        vehicle.engineSoundSource.Stop();

        // Set bundled Costume.
        CostumeItemInfo costume = availableVehicles[index].bundledCostume;
        if (costume != null)
        {
            vehicle.SetDriverIndex(costume.driver);
            vehicle.myDriver.previewCostumeIndex = costume.index;
            vehicle.GetComponentInChildren<DriverHeadLook>().enabled = false;
        }

        // A secret vehicle the player does not own is drawn with the shop's secret material. If it
        // comes with a bundled costume, the driver also gets that material as a silhouette.
        if (availableVehicles[index].available_secret && !GameData.GetVehicleAvailable(availableVehicles[index].index))
        {
            vehicle.ChangeMaterial(ShopManager.instance.secretMaterial);
            if (availableVehicles[index].bundledCostume)
			{
                vehicle.myDriver.silhouette = ShopManager.instance.secretMaterial;
			}
        }

        vehicle.ChangeMeshLayer(vehicleLayer);

        Rigidbody mainRBody = vehicle.rBody.GetComponentInChildren<Rigidbody>();
        // Leaves only Y position free and freezes every rotation, so the downward force just
        // settles the vehicle onto the rack without it sliding or tipping.
        mainRBody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionZ;
        mainRBody.constraints |= RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ | RigidbodyConstraints.FreezeRotationY;
        mainRBody.AddForce(Vector3.down * 10f);
        return previewObject.transform;
    }

    /// <summary>
    /// Clamps instead of wrapping. With 5 vehicles, index 4 and direction +1, the index stays 4 and
    /// the method returns false without refreshing. With index 1 and direction -1, the index
    /// becomes 0, UpdateState runs and the method returns true.
    /// </summary>
    public bool TryIndexCycle(int direction)
    {
        int before = vehicleIndex;
        vehicleIndex = Mathf.Clamp(vehicleIndex + direction, 0, availableVehicles.Length - 1);
        if (before == vehicleIndex)
        {
            return false;
        }
        UpdateState();
        return true;
    }

    private void UpdateInfoPlate()
    {
        VehicleInfo vehicle = SelectedVehicle;

        bool hasAdditionalInfo = false;
        itemName.text = vehicle.label;
        itemSetIcon.sprite = ThemeMapDatabase.instance.content[vehicle.set].theme.themeIcon;
        // The extra line appears only for vehicles with a bundled costume; otherwise its object is
        // hidden and any earlier text stays behind it.
        if (vehicle.bundledCostume != null)
        {
            hasAdditionalInfo = true;
            extraItemInfo.text = "Comes with " + vehicle.bundledCostume.label + " Costume";
        }
        
        
        additionalInfoObj.SetActive(hasAdditionalInfo);
    }

    /// <summary>
    /// Runs only for special vehicles and uses the ability's integer value as the index into
    /// powerupDioramas. An already active diorama is left where it is.
    /// </summary>
    private void SetSpecialDiorama()
    {
        if (!SelectedVehicle.special)
        {
            return;
        }

        int index = (int)SelectedVehicle.specialAbility;
        if (powerupDioramas[index].gameObject.activeInHierarchy)
        {
            return;
        }
        Transform vehicle = vehicleDisplay.transform;
        Transform dioramaRoot = vehicle.Find("SpecialDisplay");
        powerupDioramas[index].gameObject.SetActive(true);
        // Parents the diorama to the vehicle only so that powerupDisplayPos is applied in the
        // vehicle's local space. It is then moved under the rack, keeping that world position, so
        // it no longer follows the vehicle.
        powerupDioramas[index].transform.SetParent(vehicle);
        powerupDioramas[index].transform.localPosition = powerupDisplayPos;
        powerupDioramas[index].transform.SetParent(previewRack.transform);
    }

    /// <summary>
    /// Checks in priority order. A locked secret vehicle shows Secret even when a price is known.
    /// An owned vehicle shows Equip. A priced vehicle shows Buy with the price on the label.
    /// Anything else, including prices that have not arrived yet, shows Unavailable.
    /// </summary>
    private void UpdateActionState()
    {
        VehicleInfo vehicle = SelectedVehicle;

        if(!GameData.GetVehicleAvailable(vehicle.index) && vehicle.available_secret)
        {
            SetActionState(Action.Secret);
        }
        else if (GameData.GetVehicleAvailable(vehicle.index))
        {
            SetActionState(Action.Equip);
        }
        else if (!String.IsNullOrEmpty(prices[vehicle.index]))
        {
            cashBuyLabel.Set(prices[vehicle.index]);
            SetActionState(Action.Buy);
        }
        else
        {
            SetActionState(Action.Unavailable);
        }
    }

    /// <summary>
    /// Single refresh point, called after focus changes, on enable, after equipping and after
    /// transactions, so all four panels stay in step with the focused vehicle.
    /// </summary>
    private void UpdateState()
    {
        UpdateInfoPlate();
        UpdateActionState();
        UpdateInfoNotes();
        SetSpecialDiorama();
    }

    public void SetActionState(Action action)
    {
        for (int i = 0; i < ACTION_COUNT; ++i)
        {
            actionObjs[i].SetActive(i == (int)action);
        }
    }

    /// <summary>
    /// Entering inspection hides screen controls and shared UI, pauses drag input so the focus
    /// cannot change, makes the focused preview interactive and hides the other built previews;
    /// Update then zooms in. Leaving reverses each step and shows all built previews again.
    /// </summary>
    void ToggleInspection(bool on)
    {
        ShopManager.instance.screenControls.gameObject.SetActive(!on);
        vehicleDisplay.SetInteractible(on);
        dragInput.pause = on;
        inspecting = on;
        if (on)
        {
            CommonScreen.instance.HideUI();
            for (int i = 0; i < vehicleDisplays.Length; i ++)
            {
                if (vehicleDisplays[i] != null)
                {
                    vehicleDisplays[i].gameObject.SetActive(i == vehicleIndex);
                }
            }
        }
        else
        {
            CommonScreen.instance.ShowUI();
            for (int i = 0; i < vehicleDisplays.Length; i ++)
            {
                if (vehicleDisplays[i] != null)
                {
                    vehicleDisplays[i].gameObject.SetActive(true);
                }
            }
        }
        ShopManager.instance.ShowCommonUI(!on);
        inspectObj.SetActive(!on);
        stopInspectObj.SetActive(on);
    }

    VehicleInfo SelectedVehicle
    {
        get { return availableVehicles[vehicleIndex]; }
    }

    /// <summary>
    /// Also toggles the Inspect button, so inspection cannot start while a purchase is locking the
    /// screen.
    /// </summary>
    void EnableInteraction(bool enable)
    {
        dragInput.enabled = enable;
        inspectObj.SetActive(enable);
        ShopManager.instance.EnableInteraction(enable);
    }

    /// <summary>
    /// Asks for every vehicle in the data set, not only the current theme, so switching themes
    /// needs no new request. Products missing from the store reply keep a null price. Prices that
    /// arrive after UpdateState has run appear only at the next refresh.
    /// </summary>
    void RequestPrices()
    {
        VehicleInfo[] vehicles = VehicleInfoSet.instance.data;
        int count = vehicles.Length;
        prices = new string[count];
        string[] identifiers = new string[count];
        for (int i = 0; i < count; i ++)
        {
            identifiers[i] = vehicles[i].id;
        }
        StoreManager.GetStoreProducts(identifiers, products => {
            // Unity's overloaded equality is true once this component has been destroyed, so a
            // late store reply does not touch a dead screen.
            if(this == null)
            {
                return; /* scene change happened */ 
            }

            for(int i = 0; i < count; ++i)
            {
                string id = vehicles[i].id;
                if (products.ContainsKey(id))
                {
                    prices[i] = products[id].price;
                }
            }
        });
    }

    // Transaction
    public void StartTransaction(string product)
    {
        // The store result comes back through OnTransactionUpdate; OnCashBuyClicked disables
        // interaction right after this call returns.
        isTransacting = true;
        EnableInteraction(true);
        StoreManager.RequestProductPayment(product);
    }

    /// <summary>
    /// Handles only updates whose product ID matches the currently focused vehicle. Purchasing just
    /// shows a status and keeps the screen locked. Every other state ends the transaction,
    /// refreshes the screen and shows a two-second message. Purchased also makes the vehicle
    /// current and saves. Failed and Canceled share the same message.
    /// </summary>
    private void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
    {
        if (productIdentifier != SelectedVehicle.id)
            return;

        if (state == StoreManager.SKPaymentTransactionState.Purchasing) {
            purchaseStatus.Show(Translation.Get("iap.purchasing"));
            return;
        }

        isTransacting = false;
        // isTransacting was cleared just above, so this re-enables interaction unless OnExit has
        // already started leaving the shop.
        EnableInteraction(!inTransition && !isTransacting);
        UpdateState();
        if (state == StoreManager.SKPaymentTransactionState.Deferred)
        {
            TimedTransactionStatus(Translation.Get("iap.transactiondeferred"), 2);
        }
        else if (state == StoreManager.SKPaymentTransactionState.Purchased)
        {
            TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2);
            GameData.SetVehicle(SelectedVehicle.index);
            GameData.Save(false);
            UpdateState();
        }
        else if (state == StoreManager.SKPaymentTransactionState.Failed)
        {
            TimedTransactionStatus(Translation.Get("iap.transactionfailed"), 2);
        }
        else if (state == StoreManager.SKPaymentTransactionState.Canceled)
        {
            TimedTransactionStatus(Translation.Get("iap.transactionfailed"), 2);
        }
    }

    /// <summary>
    /// Each call starts its own dismiss coroutine, so when messages overlap, the first timer to
    /// finish hides whichever message is showing.
    /// </summary>
    private void TimedTransactionStatus(string message, float duration)
    {
        purchaseStatus.Show(message);
        StartCoroutine(TimedTransactionStatusDismiss(duration));
    }

    private IEnumerator TimedTransactionStatusDismiss(float duration)
    {
        yield return new WaitForSeconds(duration);
        if (purchaseStatus != null)
            purchaseStatus.SetActive(false);
    }

    // Events
    // ---------------------------------------------------
    private void OnPlayClicked()
    {
        // OnExit runs as soon as OnEquipClicked returns, including when the equip is still waiting
        // on the trial confirmation popup.
        OnEquipClicked();

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

        OnExit();
    }

    private void OnEquipClicked()
    {
        VehicleInfo vehicle = SelectedVehicle;
        int index = vehicle.index;

        // Does nothing for vehicles the player does not own.
        if(!GameData.GetVehicleAvailable(index))
        {
            return;
        }

        // If a trial is running for a different vehicle, the player must confirm ending it; a
        // result of 1 means confirmed. The vehicle is captured before the popup, so the answer
        // applies to the vehicle focused at click time.
        if(GameData.IsTrial() && index != GameData.GetTrialVehicle())
        {
            confirmPopup.Show(Translation.Get("vehicles.confirmcanceltrial"), result =>
            {
                if (result == 1) {
                    EquipVehicle(vehicle);
                }
            });
        }
        else
        {
            EquipVehicle(vehicle);
        }
    }

    private void EquipVehicle(VehicleInfo vehicle)
    {
        int currentVehicle = GameData.GetVehicle();
        // Writes nothing when the vehicle is already current; otherwise it ends any trial, sets
        // and saves the vehicle and logs the choice. The screen is refreshed in both cases.
        if (vehicle.index != currentVehicle)
        {
            GameData.CancelTrial();
            GameData.SetVehicle(vehicle.index);
            GameData.Save(false);
            Analytics.VehicleSelected(vehicle.index);
        }

        UpdateState();
    }

    private void OnCashBuyClicked()
    {
        VehicleInfo vehicle = SelectedVehicle;
        if (GameData.GetVehicleAvailable(vehicle.index))
        {
            return;
        }
        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        // VehicleInfo.id is the store product identifier, the same key OnTransactionUpdate
        // compares against.
        StartTransaction(vehicle.id);
        EnableInteraction(false);
    }

    private void OnCoinBuyClicked()
    {
        VehicleInfo vehicle = SelectedVehicle;
        if (GameData.GetVehicleAvailable(vehicle.index))
        {
            return;
        }

        AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
        // Checks the coin total before asking for confirmation. CoinsForProductTransaction checks
        // it again after its delay, because the balance can change in between.
        if (vehicle.GetCoinsCost() > GameData.GetTotalCoinCount()) {
            infoPopup.Show(Translation.Get("coinsforcars.notenough"), null);
        } else {
            confirmPopup.Show(
                Translation.Format("common.buythisforcoins", new object[] { vehicle.label, vehicle.GetCoinsCost() } ), 
                result => {
                    if (result == 1) {
                        CoinsForProductTransaction(vehicle.index);
                    }
            });
        }
    }

    private void OnUnavaliableClicked()
    {
        if (prices == null)
        {
            return;
        }
    }

    private void OnExit()
    {
        DisablePreviewRacks();
        // Marks the exit so that transaction callbacks arriving later leave interaction disabled.
        inTransition = true;
        ShopManager.instance.ExitShop();
    }

    /// <summary>
    /// The parameter hides the field of the same name and holds a VehicleInfo.index, used to look
    /// the vehicle up in dataSet.data. After three seconds it rechecks the balance. For example,
    /// with a cost of 500 and a total of 400, only the not-enough message shows and nothing is
    /// spent. Otherwise it spends the coins, unlocks the vehicle, adds its bonus coins, makes it
    /// current, saves and logs the purchase.
    /// </summary>
    void CoinsForProductTransaction(int vehicleIndex)
    {
        isTransacting = true;
        EnableInteraction(false);
        purchaseStatus.Show(Translation.Get("iap.purchasing"));

        Global.After(new WaitForSeconds(3), () =>
        {
            isTransacting = false;
            EnableInteraction(!inTransition);
            VehicleInfo vehicle = dataSet.data[vehicleIndex];

            if (vehicle.GetCoinsCost() > GameData.GetTotalCoinCount()) {
                TimedTransactionStatus(Translation.Get("coinsforcars.notenough"), 2);
            } else {
                TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2);

                GameData.SpendCoinsOnProduct(vehicle.GetCoinsCost());

                GameData.SetVehicleUnlocked(vehicleIndex);
                GameData.AddCoinsByCoinsForCars(vehicle.bonusCoins);

                GameData.SetVehicle(vehicle.index);

                GameData.Save(false);
                Analytics.CoinsForProductEvent("Purchased", vehicle.id);
            }
            UpdateState();

        });
    }

    /// <summary>
    /// Fills note slots in a fixed order: bundled costume, bonus coins (only while the vehicle is
    /// not owned), then special ability. filled is both the count so far and the next slot index.
    /// For example, a locked special vehicle with bonus coins and no costume fills two slots, and a
    /// third slot left from an earlier vehicle is hidden.
    /// </summary>
    private void UpdateInfoNotes()
    {
        VehicleInfo item = SelectedVehicle;
		
        // Number of notes filled in
        int filled = 0;

        // Note about bundled Costume
        CostumeItemInfo bundledCostume = item.bundledCostume;
        if (bundledCostume != null)
        {
			string costumeText = Translation.Format("common.comeswith.costume", new object[] { bundledCostume.label });
			FillTab(ref filled, null, costumeText, () => {
                ToggleInspection(false);
                // Uses the costume shop's static request field, the same pattern as
                // showThisVehicle, then switches the shop to the costume screen.
                CostumeShopUI.showThisCostume = bundledCostume.index;
                ShopManager.instance.SetState(ShopManager.State.Costumes);
            });
        }

        if (!GameData.GetVehicleAvailable(item.index) && item.bonusCoins > 0)
        {
            FillTab(ref filled, bonusCoins, Translation.Format("costumes.coins", new object[] { item.bonusCoins }), null);
        }

        // Special //////////////////////////////////////////////////////////
        int specialIndex = (int)item.specialAbility;
        // A value of -1 means the vehicle has no ability. The same integer indexes
        // specialAbilities here and powerupDioramas in SetSpecialDiorama.
        if (specialIndex > -1)
        {
            string title = string.Empty, desc = string.Empty;
            switch (item.specialAbility)
            {
                case Vehicle.Ability.Money:
                    title = "vehicles.2xcredits";
                    desc = "vehicles.2xcreditsallcars";
                    break;
                case Vehicle.Ability.Missiles:
                    title = "vehicles.startsmissiles";
                    desc = "vehicles.longermissiles";
                    break;
                case Vehicle.Ability.Shield:
                    title = "vehicles.startsshield";
                    desc = "vehicles.longershield";
                    break;
                case Vehicle.Ability.Armor:
                    title = "vehicles.startsarmor";
                    desc = "vehicles.longerarmor";
                    break;
                case Vehicle.Ability.LMG:
                    title = "vehicles.startlmg";
                    desc = "vehicles.longerlmg";
                    break;
            }
            FillTab(ref filled, specialAbilities[specialIndex], Translation.Get(title), () => {
                infoPopup.Show(Translation.Get(title) + ". " + Translation.Get(desc), null);
            });
        }
        // ///////////////////////////////////////////////////////////////////

        // Hide unused note prefabs
        UpdateInfoNotes(filled);
    }

    #region Notes
    /// <summary>
    /// Grows the slot list on demand. The first slot reuses the template object itself, and later
    /// slots are clones under noteRoot. Callers count up from 0 one step at a time, so index never
    /// goes past infoNotes.Count. The ref parameter advances the caller's counter.
    /// </summary>
    protected void FillTab(ref int index, Sprite sprite, string text, System.Action onTap, Sprite onTapIcon = null)
    {
        if (index == infoNotes.Count)
        {
            Transform tabItemObj;
            if (index == 0)
            {
                tabItemObj = noteTemplate;
            }
            else
            {
                tabItemObj = Instantiate(noteTemplate, noteRoot);
            }
            infoNotes.Add(new TabSelectionScreen.InfoNote(tabItemObj));
        }

        infoNotes[index].Fill(sprite, text, onTap, onTapIcon);
        index++;
    }

    private void UpdateInfoNotes(int noteCount)
    {
        // Hides the whole notes panel when nothing was filled, then hides slots beyond the count
        // used this time.
        noteRoot.gameObject.SetActive(noteCount > 0);
        for (int i = noteCount; i < infoNotes.Count; i++)
        {
            infoNotes[i].SetActive(false);
        }
    }
    #endregion

    private void ShowInfoPopUp(string message)
    {
        infoPopup.Show(Translation.Get(message), null);
    }

    #region Deeplink
    /// <summary>
    /// The path is read as a number first, otherwise as a vehicle ID through GetIndex. A negative
    /// result or a number past the end of the data is dropped and the shop does not open. A valid
    /// value is stored as showThisVehicle for FindVehicle to use when the shop's vehicle screen
    /// opens.
    /// </summary>
    public static void RegisterDeeplinkHandlers()
    {
        string DEEPLINK_VEHICLENUMBER = "vehicle";
        DeepLinks.RegisterDeeplinkHandler(DEEPLINK_VEHICLENUMBER, (path, args) =>
        {
            // if path is an int, it is by index number (deeplink legacy)
            string index = path;
            int vhIndex;
            if (!int.TryParse(index, out vhIndex))
            {
                // if path is not an int, it is by id
                vhIndex = VehicleInfoSet.instance.GetIndex(index);
            }

            if (vhIndex >= 0 && vhIndex < VehicleInfoSet.instance.data.Length)
            {
                showThisVehicle = vhIndex;
                GameManager.instance.LoadShop(ShopManager.State.Vehicles);
            }
        });
    }
    #endregion

}

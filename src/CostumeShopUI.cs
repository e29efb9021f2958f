/*
 * Runs a costume shop screen. It builds a scrollable rack of costume previews for the selected
 * theme and tracks which costume has focus. Whenever focus changes, it refreshes the name plate,
 * the single visible action button, the info notes and a special-ability diorama. Setup runs once
 * to find UI children, wire buttons and request store prices, and OnEnable then rebuilds the list
 * if the theme changed, picks the starting costume and refreshes. Store transaction events and
 * coin purchases save the focused costume as the equipped one. Inspection mode zooms the camera
 * frame by frame and hides every preview except the focused one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using Stores;
using Draranor;


public class CostumeShopUI : MonoBehaviour
{
	/// <summary>
	/// Equip through Secret are positions in actionObjs, so their order must match the array built
	/// in Setup. None (-1) matches no slot, so SetActionState hides every button.
	/// </summary>
	public enum Action {
		None = -1,
		Equip,
		Buy,
		Unavailable,
		Secret,
	};

	/// <summary>
	/// This holds a costume data index, not a rack position. FindCostume consumes it and resets it
	/// to -1, so each request applies to one OnEnable only.
	/// </summary>
	public static int showThisCostume = -1;

	public SnapListController dragInput;
	public GameObject itemPreviewRackObj;
	public ItemPreviewRack previewRack;
	public GameObject cameraRig;
	public float cameraFOVSpeed = 1.0f;
	
	/// <summary>
	/// This is a position in availableCostumes and costumeDisplays, not the costume's own data
	/// index.
	/// </summary>
	private int costumeIndex = 0;

	public CostumeItemInfo[] availableCostumes;

	private CostumeInfoSet dataSet;

	//Display Data
	private Text itemName;
	private Text cashBuyLabel;
	private Text coinBuyLabel;
	private Text extraItemInfo;
	private Image itemSetIcon;
	private CostumePreviewObject[] costumeDisplays;

	/// <summary>
	/// It must equal the length of actionObjs and the number of non-None Action values.
	/// </summary>
	private const int ACTION_COUNT = 4;
	
	private GameObject[] actionObjs;
	private GameObject actionSetObj;
	private GameObject itemPlateObj;
	private GameObject inspectObj;
	private GameObject stopInspectObj;
	private GameObject additionalInfoObj;

	public ScrollItemFocus scrollFocus;
	
	/// <summary>
	/// Entries stay null until the store callback in RequestPrices supplies a price, so
	/// UpdateActionState shows Unavailable for those costumes until then.
	/// </summary>
	private string[] prices;
	private bool isTransacting = false;
	private bool inTransition = false;

	public PurchaseStatus purchaseStatus;
	
	private bool setupComplete = false;

	private Camera costumeInspectionCamera;
	private const float RACK_FOV = 45.0f;
	private const float INSPECTION_FOV = 35.0f;

	private bool inspecting = false;

	public Vector3 powerupDisplayPos;
	public Vector3 hamsterballDisplayPos;
	public GameObject[] powerupDioramas;

	public Sprite bonusCoins;
	public Sprite viewPack;
	public Sprite specialTabIcon;
	public Sprite[] specialAbilities;

	/// <summary>
	/// The array is indexed by CrashEffect value minus one, so effect 1 reads the first entry.
	/// specialAbilities and powerupDioramas use the same offset.
	/// </summary>
	static string[] crashEffectNoteStrings = new string[] {
		"costumes.hamster",
		"costumes.gravity",
		"costumes.rocket",
		"costumes.bomb",
	};

	private InfoPopup infoPopup;
	/// <summary>
	/// This is a pool of note tabs that FillTab grows and that later refreshes reuse.
	/// </summary>
	List<TabSelectionScreen.InfoNote> infoNotes = new List<TabSelectionScreen.InfoNote>();
	Transform noteRoot;
	Transform noteTemplate;

	/// <summary>
	/// A slot stays null until the rack has requested that index through GetItemObject.
	/// </summary>
	private CostumePreviewObject costumeDisplay{
		get{ return costumeDisplays[costumeIndex]; }
	}

	/// <summary>
	/// Repeat calls do nothing. RequestPrices runs before the first UpdateState so that the prices
	/// array already exists, even though the store has not answered yet.
	/// </summary>
	public void Setup(){
		if (setupComplete)
			return;

		dataSet = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeSet");
		purchaseStatus = new PurchaseStatus(transform.Find("TransactionStatus"));

		actionSetObj = transform.Find("Actions").gameObject;
		itemPlateObj = transform.Find("Item").gameObject;
		
		//Item plate
		itemName = transform.Get<Text>("Item/Text");
		itemSetIcon = transform.Get<Image>("Item/Icon");

		//Actions
		GameObject equipAction = transform.Find("Actions/Equip").gameObject;
		GameObject cashBuyAction = transform.Find("Actions/CashBuy").gameObject;
		GameObject unavailableAction = transform.Find("Actions/Unavailable").gameObject;
		GameObject secretAction = transform.Find("Actions/Secret").gameObject;

		// The order follows the Action enum, so casting an Action to int selects its button.
		// Secret gets no click listener.
		actionObjs = new GameObject[] { equipAction, cashBuyAction, unavailableAction, secretAction };
		cashBuyLabel = actionObjs[(int)Action.Buy].GetComponentInChildren<Text>();

		inspectObj = transform.Find("Inspection/Inspect").gameObject;
		stopInspectObj = transform.Find("Inspection/Back").gameObject;
		
		inspectObj.GetComponent<Button>().onClick.AddListener(() => ToggleInspection(true));
		stopInspectObj.GetComponent<Button>().onClick.AddListener(() => ToggleInspection(false));
		
		actionObjs[(int)Action.Equip].GetComponent<Button>().onClick.AddListener(OnPlayClicked);
		actionObjs[(int)Action.Buy].GetComponent<Button>().onClick.AddListener(OnCashBuyClicked);
		actionObjs[(int)Action.Unavailable].GetComponent<Button>().onClick.AddListener(OnUnavaliableClicked);

		additionalInfoObj = transform.Find("Actions/AdditionalInfo").gameObject;
		extraItemInfo = additionalInfoObj.transform.Find("Text").GetComponent<Text>();


		costumeInspectionCamera = cameraRig.GetComponentInChildren<Camera>();

		noteRoot = transform.Find("InspectionPanel/Info");
		noteTemplate = noteRoot.Find("InfoTab");

		infoPopup = new InfoPopup (transform.parent.Find("InfoPopup"));

		RequestPrices();
		Initialize();
		
		setupComplete = true;
	}

	/// <summary>
	/// Handlers are added here and removed in OnDisable, so they never stack across repeated
	/// enables.
	/// </summary>
	private void OnEnable(){
		StoreManager.TransactionUpdateEvent += OnTransactionUpdate;

		if (!setupComplete) {
			Setup();
		}
		
		// Setup already stored lastTheme through Initialize, so a first enable does not rebuild
		// the list twice.
		if( ShopManager.selectedTheme != lastTheme ) {
			Initialize();
		}

		FindCostume();

		previewRack.gameObject.SetActive(true);
		previewRack.SetItemFocus(costumeIndex);
		cameraRig.SetActive(true);

		UpdateState();
	}

	private void OnDisable(){
		StoreManager.TransactionUpdateEvent -= OnTransactionUpdate;
		// When the whole shop is exiting, the racks stay as they are. OnExit has already hidden
		// them.
		if (ShopManager.exiting) {return;}

		DisablePreviewRacks();
	}

	/// <summary>
	/// Field of view moves by cameraFOVSpeed each frame, not scaled by time. With speed 1, going
	/// from 45 to 35 takes 10 frames. A speed that does not divide 10 evenly overshoots the target
	/// by up to one step.
	/// </summary>
	private void Update(){
		if (inspecting) {
			if (costumeInspectionCamera.fieldOfView > INSPECTION_FOV)
				costumeInspectionCamera.fieldOfView -= cameraFOVSpeed;
		} else {
			if (costumeInspectionCamera.fieldOfView < RACK_FOV)
				costumeInspectionCamera.fieldOfView += cameraFOVSpeed;
		}
	}

	public void DisablePreviewRacks() {
		cameraRig.SetActive(false);
		previewRack.gameObject.SetActive(false);
		for (int i = 0; i < powerupDioramas.Length; i++) {
			powerupDioramas[i].SetActive(false);
		}
	}

	/// <summary>
	/// Example: showThisCostume is 7 and the entry with index 7 sits at position 2, so costumeIndex
	/// becomes 2. If no entry matches, the previous costumeIndex is kept. With no request, focus
	/// returns to the first costume.
	/// </summary>
	private void FindCostume(){
		if (showThisCostume > -1) {
			int index = Array.FindIndex(availableCostumes, (costume) => costume.index == showThisCostume);
			if (index > -1) { costumeIndex = index; }
			showThisCostume = -1;
		}
		else{
			costumeIndex = 0;
		}
	}
	
	int lastTheme = -1;
	/// <summary>
	/// Previews are not built here. The display array is only sized, and the rack fills it lazily
	/// through GetItemObject.
	/// </summary>
	private void Initialize(){
		availableCostumes = CostumeInfoSet.instance.GetThemeLocationCostumes( ShopManager.selectedTheme );
		lastTheme = ShopManager.selectedTheme;
		
		costumeDisplays = new CostumePreviewObject[availableCostumes.Length];

		previewRack.Initialize(GetSetProgression, GetItemObject);
		dragInput.onDirectionIncrement = TryIndexCycle;
		dragInput.onFocusClick = () => ToggleInspection(true);
	}

	private bool CheckIfBundledVehicleIsSecret(CostumeItemInfo data){
		if (data.bundledVehicle == null){ return false;}

		if (data.bundledVehicle.available_secret) {
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Gives the rack a fractional position. For example, costumeIndex 2 with a drag progression of
	/// 0.4 yields 2.4.
	/// </summary>
	private float GetSetProgression(){
		return costumeIndex + dragInput.progression;
	}

	/// <summary>
	/// Returns null past the last costume. The secret material is applied only to male-driver
	/// previews whose bundled vehicle is secret and whose costume is not yet available. Female
	/// previews always get null.
	/// </summary>
	private Transform GetItemObject(int index){
		if (index >= availableCostumes.Length) {
			return null;
		}

		Material pMaterial = null;

		if (availableCostumes[index].bundledVehicle != null && availableCostumes[index].bundledVehicle.available_secret && !GameData.GetCostumeAvailable(availableCostumes[index].index))
		{
			pMaterial = ShopManager.instance.secretMaterial;
		}

		CostumePreviewObject go;
		if (availableCostumes[index].driver == 0) {
			go = ItemPreviewSystem.instance.GetPreviewObject(ItemPreviewSystem.ItemType.MaleCostume, availableCostumes[index].index, pMaterial) as CostumePreviewObject;
		}
		else{
			go = ItemPreviewSystem.instance.GetPreviewObject(ItemPreviewSystem.ItemType.FemaleCostume, availableCostumes[index].index, null) as CostumePreviewObject;
		}

		// Previews start non-interactive. ToggleInspection enables only the focused one.
		go.SetInteractible(false);
		costumeDisplays[index] = go;

		var pivot = go.GetComponent<Pivot>();
		// Resets pitch and yaw to the pivot's rest angle while keeping the current roll.
		go.transform.eulerAngles = new Vector3(pivot.restAngle.x, pivot.restAngle.y, go.transform.eulerAngles.z);
		var anim = go.GetComponentInChildren<Animator>();
		anim.runtimeAnimatorController = Resources.Load<RuntimeAnimatorController>(availableCostumes[index].GetAnimationPath());
		
		return go.transform;
	 }
	
	/// <summary>
	/// The result is clamped to the list. At index 0, direction -1 stays at 0 and returns false
	/// without refreshing. A real move refreshes all display state.
	/// </summary>
	public bool TryIndexCycle(int direction){
		int lastIndex = costumeIndex;
		costumeIndex = Mathf.Clamp( costumeIndex + direction, 0, availableCostumes.Length - 1 );

		if( lastIndex == costumeIndex ) return false;

		UpdateState();

		return true;
	}
	
	private void UpdateState(){
		UpdateInfoPlate();
		UpdateActionState();
		UpdateInfoNotes();
		SetSpecialDiorama();
	}
	
	private void UpdateInfoPlate(){
		var costume = SelectedCostume;

		itemName.text = costume.label;
		itemSetIcon.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Priority is owned, then secret bundle, then known price, then unavailable. For example, a
	/// costume that is both owned and priced shows Equip.
	/// </summary>
	private void UpdateActionState(){
		CostumeItemInfo data = SelectedCostume;

		if (GameData.GetCostumeAvailable(data.index)) {
			SetActionState(Action.Equip);
		}
		else if(data.bundledVehicle != null && data.bundledVehicle.available_secret)
		{
			SetActionState(Action.Secret);
		}
		else if( !string.IsNullOrEmpty(prices[data.index]) ) {
			cashBuyLabel.Set(prices[data.index]);
			SetActionState(Action.Buy);
		} else {
			SetActionState(Action.Unavailable);
		}
	}

	public void SetActionState(Action action){
		for (int i = 0; i < ACTION_COUNT; i++) {
			actionObjs[i].SetActive(i == (int)action);
		}
	}

	/// <summary>
	/// Entering inspection pauses drag input, hides the shared UI and every preview but the focused
	/// one, and starts the Update zoom. Leaving reverses each of these steps.
	/// </summary>
	private void ToggleInspection(bool on){
		ShopManager.instance.screenControls.gameObject.SetActive(!on);

		costumeDisplay.SetInteractible(on);
		dragInput.pause = on;

		inspecting = on;
		if (on)
		{
			CommonScreen.instance.HideUI();

			for (int i = 0; i < costumeDisplays.Length; i++) {
				if (costumeDisplays[i] != null) costumeDisplays[i].gameObject.SetActive(i == costumeIndex);
			}
		}
		else
		{
			CommonScreen.instance.ShowUI();

			for (int i = 0; i < costumeDisplays.Length; i++) {
				if (costumeDisplays[i] != null) costumeDisplays[i].gameObject.SetActive(true);
			}
		}

		ShopManager.instance.ShowCommonUI(!on);

		inspectObj.SetActive(!on);
		stopInspectObj.SetActive(on);
	}

	/// <summary>
	/// Passing true re-enables dragging, the inspect button and the shop manager's controls.
	/// </summary>
	private void EnableInteraction(bool enable){
		dragInput.enabled = enable;
		inspectObj.SetActive(enable);
		ShopManager.instance.EnableInteraction(enable);
	}

	private CostumeItemInfo SelectedCostume{
		get{ return availableCostumes[costumeIndex]; }
	}

	/// <summary>
	/// A costume with a bundled vehicle is priced under the vehicle's product id. The id list and
	/// the lookup in the callback use the same rule.
	/// </summary>
	protected void RequestPrices() {
		var costumes = CostumeInfoSet.instance;
		prices = new string[costumes.data.Length];

		var ids = System.Array.ConvertAll(costumes.data, (CostumeItemInfo costume) => {
			return costume.bundledVehicle != null ? costume.bundledVehicle.id : costume.GetId();
		});

		StoreManager.GetStoreProducts(ids, (Dictionary<string, StoreProduct> products) => {
			// Unity's overloaded equality makes a destroyed component compare equal to null, so a
			// late store reply after the screen is gone is ignored.
			if (this == null) { return; }

			for (int i = 0; i < costumes.data.Length; i++) {
				var costume = costumes.data[i];
				var id = costume.bundledVehicle != null ? costume.bundledVehicle.id : costume.GetId();

				StoreProduct product;
				if (products.TryGetValue(id, out product)) {
					prices[i] = product.price;
				}
			}
		});
	}
	
	/// <summary>
	/// Any completed purchase refreshes the display. Status messages and equipping happen only when
	/// the product id matches the focused costume's id, chosen by the same vehicle-first rule as
	/// RequestPrices.
	/// </summary>
	private void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state) {
		var vehicleName = SelectedCostume.bundledVehicle != null ? SelectedCostume.bundledVehicle.id : SelectedCostume.GetId();

		if (state == StoreManager.SKPaymentTransactionState.Purchased) {
			UpdateState();
		}
		
		if (productIdentifier != vehicleName) { return; }
		if(state == StoreManager.SKPaymentTransactionState.Purchasing) {
			purchaseStatus.Show(Translation.Get("iap.purchasing"));			
		} else {
			isTransacting = false;
			// inTransition stays true after OnExit, so interaction remains disabled once the shop
			// is leaving.
			EnableInteraction( !inTransition && !isTransacting );
			UpdateState();
			
			if (state == StoreManager.SKPaymentTransactionState.Deferred) {
				TimedTransactionStatus(Translation.Get("iap.transactiondeferred"), 2);
			}
			else if (state == StoreManager.SKPaymentTransactionState.Purchased) {
				GameData.SetCostume(SelectedCostume.driver, SelectedCostume.index);
				GameData.SetDriver(SelectedCostume.driver);
				GameData.Save();
				UpdateState();
				
				TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2);
			}
			else if (state == StoreManager.SKPaymentTransactionState.Failed){
				TimedTransactionStatus(Translation.Get("iap.transactionfailed"), 2);
			}
			else if (state == StoreManager.SKPaymentTransactionState.Canceled) {
				TimedTransactionStatus(Translation.Get("iap.transactionfailed"), 2);
			}
		}
	}

	/// <summary>
	/// The parameter shadows the field and is read as an index into dataSet.data. After a fixed
	/// three-second delay, a cost equal to the coin total still succeeds; only a cost greater than
	/// the total fails.
	/// </summary>
	private void CoinsForProductTransaction(int costumeIndex){
		isTransacting = true;
		EnableInteraction(false);
		purchaseStatus.Show(Translation.Get("iap.purchasing"));

		Global.After(new WaitForSeconds(3), () => {
			isTransacting = false;
			EnableInteraction( !inTransition );
			
			CostumeItemInfo item = dataSet.data[costumeIndex];
			if (item.GetCoinsCost() > GameData.GetTotalCoinCount()) {
				TimedTransactionStatus(Translation.Get("coinsforcars.notenough"), 2);
			} else {
				TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2);
				GameData.SpendCoinsOnProduct(item.GetCoinsCost());
				// A bundled costume unlocks its vehicle instead of the costume itself.
				if (item.bundledVehicle != null) {
					GameData.SetVehicleUnlocked(item.bundledVehicle.index);
				}
				else {
					GameData.SetCostumeUnlocked(costumeIndex);
				}
				
				GameData.SetCostume(SelectedCostume.driver, SelectedCostume.index);
				GameData.SetDriver(SelectedCostume.driver);
				GameData.Save();

				Analytics.CoinsForProductEvent("Purchased", item.GetId());
			}

			UpdateState();
		});
	}

	/// <summary>
	/// isTransacting is cleared when OnTransactionUpdate receives a non-Purchasing state for the
	/// matching product.
	/// </summary>
	public void StartTransaction(string product) {
		isTransacting = true;
		EnableInteraction(true);
		StoreManager.RequestProductPayment(product);
	}

	/// <summary>
	/// The message is shown now and hidden after duration seconds by the coroutine below.
	/// </summary>
	private void TimedTransactionStatus(string message, float duration){
		purchaseStatus.Show(message);
		StartCoroutine(TimedTransactionStatusDismiss(duration));
	}

	IEnumerator TimedTransactionStatusDismiss(float duration){
		yield return new WaitForSeconds(duration);

		// This checks that the status object still exists before the delayed hide.
		if (purchaseStatus != null) {
			purchaseStatus.SetActive(false);
		}

		yield break;
	}

	//Actions
	private void OnPlayClicked(){
		OnEquipClicked();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		OnExit();
	}

	private void OnEquipClicked(){
		CostumeItemInfo data = SelectedCostume;
		if (!GameData.GetCostumeAvailable(data.index)) {
			return;
		}
		
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		GameData.SetCostume(data.driver, data.index);
		GameData.SetDriver(data.driver);
		GameData.Save();

		UpdateState();
	}

	private void OnCashBuyClicked(){
		CostumeItemInfo data = SelectedCostume;
		int index = data.index;
		if (GameData.GetCostumeAvailable(index)) {
			return;
		}
		
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		var costumeName = SelectedCostume.bundledVehicle != null ? SelectedCostume.bundledVehicle.id : data.GetId();
		StartTransaction( costumeName );
	}

	private void OnCoinBuyClicked(){
		CostumeItemInfo data = SelectedCostume;
		int index = data.index;
		// The check returns early for owned costumes and for costumes that cannot be bought with
		// coins.
		if (GameData.GetCostumeAvailable(index) || !data.GetCanPurchaseWithCoins()) {
			return;
		}
		
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);

		bool hasEnough = data.GetCoinsCost() < GameData.GetTotalCoinCount();
		
		CoinsForProductTransaction(index);
	}

	private void OnUnavaliableClicked() {
		if (prices == null) {
			return;
		}
	}

	/// <summary>
	/// Setting inTransition blocks EnableInteraction from turning controls back on during the exit.
	/// </summary>
	private void OnExit(){
		DisablePreviewRacks();
		
		inTransition = true;
		ShopManager.instance.ExitShop();
	}


	/// <summary>
	/// Notes fill in a fixed order: bundled vehicle, bonus coins, special ability. That makes at
	/// most three, and noteCount counts those used.
	/// </summary>
	private void UpdateInfoNotes() {
		var costume = SelectedCostume;

		int noteCount = 0;

		var vehicleInfo = costume.bundledVehicle;
		if (vehicleInfo != null) {
			string label = Translation.Format("common.comeswith.car", vehicleInfo.label);
			// Tapping the vehicle note leaves inspection and switches to the vehicle shop focused
			// on that vehicle.
			FillTab(ref noteCount, null, label, () => {
				ToggleInspection(false);

				VehicleShopUI.showThisVehicle = vehicleInfo.index;
				ShopManager.instance.SetState(ShopManager.State.Vehicles);
			}, viewPack);
		}

		if (costume.bonusCoins > 0) {
			FillTab(ref noteCount, bonusCoins, Translation.Format ("costumes.coins", costume.bonusCoins), null, null);
		}

		int effect = (int)costume.specialAbility;
		if (effect > 0) {
			var effectName = costume.specialAbility.ToString();
			var noteTxt = Translation.Get( crashEffectNoteStrings[effect-1] );
			FillTab(ref noteCount, specialAbilities[effect-1], noteTxt, ()=>{
				infoPopup.Show( noteTxt + ". " + Translation.Get("costumes.effectdoubler") );
			}, null );
		}

		UpdateInfoNotes( noteCount );
	}

	/// <summary>
	/// The first slot reuses the template itself, and later slots are clones under noteRoot. The
	/// pool grows only when index reaches its count, so earlier tabs are refilled in place.
	/// </summary>
	protected void FillTab(ref int index, Sprite sprite, string text, System.Action onTap, Sprite onTapIcon) {
		if (index == infoNotes.Count) {
			var t = (index == 0) ? noteTemplate : GameObject.Instantiate( noteTemplate, noteRoot );
			infoNotes.Add( new TabSelectionScreen.InfoNote( t ) );
		}

		infoNotes[index].Fill( sprite, text, onTap, onTapIcon );
		index++;
	}

	/// <summary>
	/// Tabs beyond noteCount are hidden, not destroyed, so FillTab can reuse them.
	/// </summary>
	private void UpdateInfoNotes(int noteCount) {
		noteRoot.gameObject.SetActive( noteCount > 0 );

		for (int i = noteCount; i < infoNotes.Count; i++) {
			infoNotes[i].SetActive(false);
		}
	}

	/// <summary>
	/// The diorama is briefly parented to the focused preview so the local offset is relative to
	/// that costume. It is then re-parented to the rack, which keeps its world position. An already
	/// active diorama is left where it is.
	/// </summary>
	private void SetSpecialDiorama(){
		if (SelectedCostume.specialAbility == CrashEffect.Effect.None) {return ;}

		int effect = (int)SelectedCostume.specialAbility - 1;
		if (powerupDioramas[effect].gameObject.activeInHierarchy) { return; }

		powerupDioramas[effect].gameObject.SetActive(true);

		powerupDioramas[effect].transform.SetParent( costumeDisplay.transform );

		if (SelectedCostume.specialAbility == CrashEffect.Effect.HamsterBall)
			powerupDioramas[effect].transform.localPosition = hamsterballDisplayPos;
		else
			powerupDioramas[effect].transform.localPosition = powerupDisplayPos;

		powerupDioramas[effect].transform.SetParent( previewRack.transform );
	}

	private void ShowInfoPopUp(string message){
		infoPopup.Show( Translation.Get(message) );
	}

	/// <summary>
	/// The link path is read as a numeric index or, failing that, as an id resolved through
	/// GetIndex. Results outside the costume data are ignored and the shop is not loaded.
	/// </summary>
	public static void RegisterDeeplinkHandlers() {
		var route = "costume";
		DeepLinks.RegisterDeeplinkHandler( route, (string path, Dictionary<string, object> args) => {
			var id = path;
			int index = 0;
			if (!int.TryParse(id, out index)) {
				index = CostumeInfoSet.instance.GetIndex( id );
			}

			if (index >= 0 && index < CostumeInfoSet.instance.data.Length) {
				showThisCostume = index;
				GameManager.instance.LoadShop( ShopManager.State.Costumes );
			}
		});
	}
}

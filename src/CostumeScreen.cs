/*
 * Runs a costume picker on top of the tab-selection base. It loads the costume catalogue and
 * splits it into three tabs: owned costumes, store costumes without a crash effect, and store
 * costumes with one. It shows one costume at a time on a driver model. GenerateData builds the
 * per-tab arrays and the base class's name, icon and colour arrays, creates the tab buttons once,
 * then selects a tab and item through ChangeSet, which ends in UpdateState. UpdateState refreshes
 * labels, buttons, info notes, the doll and props, and records the tab and item so a later rebuild
 * can restore them. Purchases run either through coins after a three-second wait or through store
 * transactions reported back in OnTransactionUpdate.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

public class CostumeScreen : TabSelectionScreen {
	public Sprite[] objectTrails;
	public Sprite wardrobeIcon;
	public Sprite defaultWardrobeIcon;
	/// <summary>
	/// Index of the costume now on the doll, so UpdateCostumeDoll can skip repeat work; -1 means
	/// nothing has been shown yet.
	/// </summary>
	private int lastCostume = -1;
	public CostumeInfoSet costumeSet;
	/// <summary>
	/// One array per tab, in bookmark order. It stays null until GenerateData runs, which is how
	/// OnEnable tells whether a selection can be restored.
	/// </summary>
	private CostumeItemInfo[][] costumeSets;

	public Animator[] driverModels;
	private Costume[] costumeDolls;
	private Pivot plinth;
	private float plinthDefaultY;
	public CostumePropManager costumeProps;
	public Button baseTab;
	List<Animator> setTabAnimators = new List<Animator>();
	/// <summary>
	/// Tab and item stored at the end of every UpdateState so GenerateData can reopen the same
	/// position after a rebuild; both stay -1 until something is shown.
	/// </summary>
	int lastSet = -1;
	int lastItem=-1;

	/// <summary>
	/// Catalogue index to open on the next enable, set by the costume deep link; -1 means open at
	/// the current driver's equipped costume. FindSetAndIndex reads it and resets it.
	/// </summary>
	public static int showThisCostume = -1;

	/// <summary>
	/// Holds one tab's data before GenerateData copies it into the parallel arrays the base class
	/// reads.
	/// </summary>
	private struct CostumeSet {
		public string name;
		public Sprite icon;
		public CostumeItemInfo[] costumes;
		public Color color;
		public int setID;
	}

	List<CostumeSet> costumeBookmarks = new List<CostumeSet>();



	/// <summary>
	/// The catalogue is loaded before base.Awake so it is already in place for anything the base
	/// setup calls. Exactly two driver model slots are read, and each must carry a Costume
	/// component used as the display doll. The plinth's starting yaw is kept for OnDisable.
	/// </summary>
	protected override void Awake(){
		costumeSet = Resources.Load<CostumeInfoSet>(Global.ResourceRoot + "/CostumeSet");
		base.Awake();
		costumeDolls = new Costume[]{
			driverModels[0].GetComponent<Costume>(),
			driverModels[1].GetComponent<Costume>()
		};
		plinth = driverModels[0].GetComponentInParent<Pivot>();
		plinthDefaultY = plinth.transform.eulerAngles.y;
	}

	protected override void OnEnable(){
		plinth.interactable = true;
		base.OnEnable();

		// Skipped before the first GenerateData. After that, every re-enable reselects either the
		// requested costume or the equipped one.
		if(costumeSets != null){
			FindSetAndIndex();
			ChangeSet(setIndex, itemIndex);
			UpdateState();
		}
	}

	/// <summary>
	/// Picks the tab that holds the target costume: tab 0 if it is owned; otherwise tab 2 when it
	/// has a crash effect, else tab 1. For example, an unowned costume with a non-zero
	/// specialAbility lands in tab 2, and itemIndex becomes its position in that array. FindIndex
	/// gives -1 when the costume is not in the chosen tab.
	/// </summary>
	private void FindSetAndIndex(){
		int seekIndex = (showThisCostume == -1) ? GameData.GetCostume(GameData.GetDriver()) : showThisCostume;

		CostumeItemInfo targetCar = costumeSet.GetData(seekIndex);

		setIndex = GameData.GetCostumeAvailable(seekIndex)? 0: ((int)targetCar.specialAbility != 0? 2 : 1);//0已拥有，1是免费，2是高级
		showThisCostume = -1; // reset
		itemIndex = System.Array.FindIndex(costumeSets[setIndex], x => x.index == seekIndex);//已选中的皮肤索引
	}

	protected override void OnDisable(){
		base.OnDisable();

		// While the whole customization flow is exiting, the plinth is left as it is rather than
		// locked and turned back.
		if (CustomizationManager.exiting) {
			return;
		}

		plinth.interactable = false;
		// Turns the plinth back to the yaw saved in Awake, so the next visit starts from the
		// default view.
		plinth.RotateTo(new Vector2(0, plinthDefaultY), 1);
	}

	/// <summary>
	/// Rebuilds every tab from the catalogue. Owned costumes make tab 0, and store costumes are
	/// split on whether specialAbility is None, so a costume can sit in both the owned tab and a
	/// store tab. Tab buttons are created only on the first call. The last shown tab and slot are
	/// restored when recorded; otherwise tab 0 opens at the equipped costume.
	/// </summary>
	public void GenerateData(){
		scrollFocus.ResetItems();
		// Cleared so each call ends with exactly three bookmarks, matching the tab indices 0 to 2
		// used by FindSetAndIndex.
		costumeBookmarks.Clear();
		var ownedCars = System.Array.FindAll(costumeSet.data, costume => GameData.GetCostumeAvailable(costume.index));
		var premiumCars = System.Array.FindAll(costumeSet.data, costume => costume.available_store);
		var defaultCars = System.Array.FindAll(premiumCars, costume => costume.specialAbility == CrashEffect.Effect.None);
		var specialCars = System.Array.FindAll(premiumCars, costume => costume.specialAbility != CrashEffect.Effect.None);
		costumeBookmarks.Add(new CostumeSet{name = Translation.Get("costumes.owned"), icon = wardrobeIcon, costumes = SortSet(ownedCars), color = ownedTab});//获取的
		costumeBookmarks.Add(new CostumeSet{name = Translation.Get("common.rarity.tier.1"), icon = defaultWardrobeIcon, costumes = SortSet(defaultCars), color = defaultTab});//免费的
		costumeBookmarks.Add(new CostumeSet{name = Translation.Get("common.rarity.tier.3"), icon = specialTabIcon, costumes = SortSet(specialCars), color = specialTab});//高级的

		var setCount = costumeBookmarks.Count;
		costumeSets = new CostumeItemInfo[setCount][];
		setNames = new string[setCount];
		setIcons = new Sprite[setCount];
		setColors = new Color[setCount];
		for(int i = 0; i < setCount; i ++){
			setNames[i] = costumeBookmarks[i].name;
			setIcons[i] = costumeBookmarks[i].icon;
			costumeSets[i] = costumeBookmarks[i].costumes;
			setColors[i] = costumeBookmarks[i].color;
		}

		if(!tabsSetup){
			SetupTabs();
		}

		// Restores the same tab and slot numbers, not the same costume, so a refresh keeps the
		// player on the position they were viewing.
		if(lastSet > -1 && lastItem > -1){
			setIndex = lastSet;
			itemIndex = lastItem;
			ChangeSet(setIndex, itemIndex);
		}else{
			setIndex = 0;
			itemIndex = System.Array.FindIndex(costumeSets[setIndex], x => x.index == GameData.GetCostume(GameData.GetDriver()));
			ChangeSet(setIndex, itemIndex);
		}
		UpdateState();
	}

	/// <summary>
	/// Orders a tab by tier (0 plain, 1 premium, 2 crash effect) and, within each tier, by
	/// ascending catalogue index. For example, indices 7 (premium), 3 (plain) and 5 (plain) come
	/// out as 3, 5, 7. TierIndexOf only returns 0 to 2, so every item lands in exactly one tier.
	/// </summary>
	private CostumeItemInfo[] SortSet(CostumeItemInfo[] set){
		List<CostumeItemInfo> funcarArray = new List<CostumeItemInfo>();
		for(int t = 0; t < 3; t ++){
			var tierSet = System.Array.FindAll(set, data => TierIndexOf(data) == t);
			System.Array.Sort(tierSet, (CostumeItemInfo a, CostumeItemInfo b) => a.index.CompareTo(b.index));
			funcarArray.AddRange(tierSet);
		}
		return funcarArray.ToArray();
	}

	/// <summary>
	/// A crash effect outranks the premium flag, so a premium costume with an effect counts as tier
	/// 2.
	/// </summary>
	private int TierIndexOf(CostumeItemInfo data){
		if(data.specialAbility > CrashEffect.Effect.None){
			return 2;
		}else if(data.premium){
			return 1;
		}
		return 0;
	}
	
	protected override void CreateSets(){
		GenerateData();
	}
	
	protected override int LengthOfSet(int setIndex){
		return costumeSets[setIndex].Length;
	}
	
	protected override int SetCount(){
		return costumeSets.Length;
	}

	/// <summary>
	/// Requests store prices for every catalogue entry, using the bundled vehicle's product id when
	/// a costume comes with a vehicle. prices[i] belongs to CostumeInfoSet.instance.data[i], and
	/// UpdateActionState looks it up by the costume's index. Entries the store does not return stay
	/// null and show as Unavailable.
	/// </summary>
	protected override void RequestPrices(){
		CostumeInfoSet costumes = CostumeInfoSet.instance;
		prices = new string[costumes.data.Length];
		StoreManager.GetStoreProducts(Array.ConvertAll(costumes.data, costume => costume.bundledVehicle == null? costume.GetId(): costume.bundledVehicle.id), products => {
			// Unity's overloaded equality makes this true once the component is destroyed, so a
			// late store reply leaves a torn-down screen alone.
			if(this == null){
				return;
			}
			var allCostumes = costumes.data;
			for(int i = 0; i < allCostumes.Length; i ++){
				var costume = allCostumes[i];
				var id = costume.bundledVehicle == null? costume.GetId(): costume.bundledVehicle.id;
				StoreProduct product;
				if(products.TryGetValue(id, out product)){
					prices[i] = product.price;
				}
			}
			// Refreshes the buttons only when an item is selected, since UpdateState reads the
			// current costume.
			if(itemIndex > -1){
				UpdateState();
			}
		});
	}
	
	public override void RefreshData(){
		CostumeItemInfo current = currentCostume;
		CreateSets();
		loadItemsComplete = false;
	}

	/// <summary>
	/// Requires itemIndex to lie inside the current tab; -1, which FindIndex gives for a costume
	/// that is not found, makes this access throw.
	/// </summary>
	private CostumeItemInfo currentCostume {
		get {
			return costumeSets[setIndex][itemIndex];
		}
	}
	
	/// <summary>
	/// Refresh called after every selection or purchase change. The index label is one-based, so
	/// the third of twelve items reads 3/12.
	/// </summary>
	protected override void UpdateState(){
		CustomizationManager.instance.UpdateCoins();
		CostumeItemInfo data = currentCostume;

		int index = data.index;
		string productIdentifier = data.GetId();
		itemLabel.text = data.label;
		setLabel.text = setNames[setIndex];
		setIcon.sprite = setIcons[setIndex];
		indexLabel.text = (itemIndex + 1).ToString() + "/" + costumeSets[setIndex].Length;
		// Exactly one tier badge is active, the one at TierIndexOf; any badge past index 2 stays
		// hidden.
		for(int i = 0; i < itemTiers.Length; i ++){
			itemTiers[i].SetActive(i == TierIndexOf(data));
		}

		UpdateActionState();
		
		UpdateInfoNotes(data);
		UpdateCostumeDoll(data);
		costumeProps.UpdateState(data.specialAbility, data.objectTrail);
		
		purchaseStatus.SetActive(false);
		// Only unowned costumes whose store transaction is deferred show the waiting note.
		if(!GameData.GetCostumeAvailable(index) && StoreManager.IsTransactionDeferred(productIdentifier)){
			purchaseStatus.Show(Translation.Get("iap.transactiondeferred"));
		}
		lastSet = setIndex;
		lastItem = itemIndex;

		scrollFocus.SetIndex(setIndex, false);//设置按钮的状态 
	}


	/// <summary>
	/// Chooses the buttons. An owned costume equipped on the current driver gives Play, and owned
	/// but not equipped gives Equip. For unowned costumes, null prices gives Loading, an empty
	/// price gives Unavailable, and otherwise Cash shows, plus Coin when coin purchase is allowed.
	/// </summary>
	private void UpdateActionState(){
		HideActions();

		CostumeItemInfo data = currentCostume;
		if(GameData.GetCostumeAvailable(data.index)){
			if(GameData.GetCostume(GameData.GetDriver()) == data.index){
				ShowAction(Action.Play);
			}else{
				ShowAction(Action.Equip);
			}
		}else if(prices == null){
			ShowAction(Action.Loading);
		}else{
			string price = prices[data.index];
			if(string.IsNullOrEmpty(price)){
				ShowAction(Action.Unavailable);
			}else{
				cashBuyLabel.text = price;
				ShowAction(Action.CashBuy);
				if(data.GetCanPurchaseWithCoins()){
					int price_coins = data.GetCoinsCost();
					int totalCoins = GameData.GetTotalCoinCount();
					// The coin price turns red when it exceeds the balance; for example, 500
					// against 300 coins is red.
					coinBuyLabel.color = price_coins <= totalCoins? Color.white: Color.red;
					coinBuyLabel.text = price_coins.ToString();
					ShowAction(Action.CoinBuy);
				}
			}
		}
	}
	
	/// <summary>
	/// Adds up to five notes in a fixed order: bundled vehicle, bonus coins, crash effect, object
	/// trail and pack. numTabs is passed by reference through each FillTab call, and the final
	/// count goes to the base class.
	/// </summary>
	private void UpdateInfoNotes(CostumeItemInfo data){
		int numTabs = 0;
		
		VehicleInfo bundledVehicle = data.bundledVehicle;
		if(bundledVehicle != null){
			string description = Translation.Format("common.comeswith.car", bundledVehicle.label);
			// Tapping this note opens the vehicle screen with the bundled vehicle preselected
			// through showThisVehicle.
			FillTab(ref numTabs, null, description, () => {
				VehicleScreen.showThisVehicle = bundledVehicle.index; 
				CustomizationManager.instance.SetState(CustomizationManager.State.Vehicles);
			}, viewPack);
		}

		if(data.bonusCoins > 0){
			FillTab(ref numTabs, bonusCoins, Translation.Format("costumes.coins", data.bonusCoins), null);
		}
		// A non-zero effect uses slot ability - 1 in both specialAbilities and
		// crashEffectNoteStrings; for example, an effect valued 3 uses slot 2.
		int ability = (int)data.specialAbility;
		if(ability > 0){
			string abilityName = data.specialAbility.ToString();
			var noteTxt = Translation.Get(crashEffectNoteStrings[ability - 1]);
			FillTab(ref numTabs, specialAbilities[ability - 1], noteTxt, () => infoPopup.Show(noteTxt + ". " + Translation.Get("costumes.effectdoubler") ));
		}
		// An objectTrail of -1 means no trail; any other value indexes objectTrails directly.
		int trail = (int) data.objectTrail;
		if(trail > -1){
			var noteTxt = Translation.Format("costumes.trailnote", data.objectTrail.ToString());

			Debug.Log("dbg--CostumeScreen--noteTxt:"+noteTxt);
			FillTab(ref numTabs, objectTrails[trail], noteTxt, () => infoPopup.Show(noteTxt + ". " + Translation.Get("costumes.activatesoncrash")));
		}

		// Kept in currentPackID for GoToPack, which the pack note opens on tap.
		currentPackID = packManager.GetPackID(data.GetId());
		if(!string.IsNullOrEmpty(currentPackID)){
			FillTab(ref numTabs, null, Translation.Format("pack.partof", packManager.GetPackName(currentPackID)), GoToPack, viewPack);
		}
		
		base.UpdateInfoNotes(numTabs);
	}

	/// <summary>
	/// Note keys ordered by effect value minus one, in step with the specialAbilities sprites.
	/// </summary>
	private static string[] crashEffectNoteStrings = new string[]{
		"costumes.hamster",
		"costumes.gravity",
		"costumes.rocket",
		"costumes.bomb"
	};
	
	/// <summary>
	/// Shows only the model for the costume's driver, dresses that driver's doll, swaps the
	/// animator controller when its name differs from animName, and fires OnNewCostume. Asking
	/// again for the same costume returns at once, so reselecting does not replay the animation.
	/// </summary>
	private void UpdateCostumeDoll(CostumeItemInfo data){//展示用的
		int costumeIndex = data.index;
		if(costumeIndex == lastCostume){
			return;
		}

		int driverIndex = data.driver;
		//获取当前的车手的模型
		for(int i = 0; i < driverModels.Length; i ++){
			driverModels[i].gameObject.SetActive(driverIndex == i);
		}

		// costumeDolls has two entries, so data.driver must be 0 or 1.
		costumeDolls[driverIndex].SetCostume(costumeIndex);
		
		if(driverModels[driverIndex].runtimeAnimatorController.name != data.animName){
			driverModels[driverIndex].runtimeAnimatorController = Resources.Load(data.GetAnimationPath()) as RuntimeAnimatorController;
		}
		driverModels[driverIndex].SetTrigger("OnNewCostume");
		lastCostume = costumeIndex;
	}
	
	/// <summary>
	/// Equips, then leaves the customization flow; the exit still happens if equipping bails out on
	/// an unowned costume.
	/// </summary>
	protected override void OnPlayClicked(){
		OnEquipClicked();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		OnExit();
	}
	
	/// <summary>
	/// Saves the costume for its driver and makes that driver current, so equipping the other
	/// driver's costume also switches drivers.
	/// </summary>
	protected override void OnEquipClicked(){
		CostumeItemInfo data = currentCostume;
		if(!GameData.GetCostumeAvailable(data.index)){
			return;
		}
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		GameData.SetCostume(data.driver, data.index);
		GameData.SetDriver(data.driver);
		GameData.Save();
		UpdateState();
	}
	
	protected override void OnCashBuyClicked(){
		CostumeItemInfo data = currentCostume;
		if(GameData.GetCostumeAvailable(data.index)){
			return;
		}
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		// Costumes bundled with a vehicle are bought under the vehicle's product id, the same id
		// RequestPrices used.
		string id = currentCostume.bundledVehicle == null? data.GetId(): currentCostume.bundledVehicle.id;
		StartTransaction(id);
	}

	protected override void OnCoinBuyClicked(){

		CostumeItemInfo data = currentCostume;
		int index = data.index;

		// Only unowned, coin-purchasable costumes go on; the balance itself is checked after the
		// wait in CoinsForProductTransaction.
		if(GameData.GetCostumeAvailable(index) || !data.GetCanPurchaseWithCoins()){
			return;
		}
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		int price = data.GetCoinsCost();
		int totalCoins = GameData.GetTotalCoinCount();
		CoinsForProductTransaction(index);
	}

	protected override void OnUnavaliableClicked(){
	}	

	protected override void OnExit(){
		inTransition = true;
		EnableInteraction(false);
		CustomizationManager.instance.Exit(true);
	}

	/// <summary>
	/// Runs a coin purchase after a three-second wait with the screen locked. On success it spends
	/// the coins and unlocks the bundled vehicle, or the costume when there is none. It then equips
	/// the costume selected at that moment and saves. Interaction comes back only if no screen
	/// transition started during the wait.
	/// </summary>
	private void CoinsForProductTransaction(int costumeIndex){
		isTransacting = true;
		EnableInteraction(false);
		purchaseStatus.Show(Translation.Get("iap.purchasing"));

		Global.After(new WaitForSeconds(3), () => {
			isTransacting = false;
			EnableInteraction(!inTransition && !isTransacting);
			// Read by catalogue index, so the balance check uses the coin count at the end of the
			// wait.
			CostumeItemInfo data = costumeSet.data[costumeIndex];
			if(data.GetCoinsCost() > GameData.GetTotalCoinCount()){
				TimedTransactionStatus(Translation.Get("coinsforcars.notenough"), 2);
			}else{
				TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2);
				GameData.SpendCoinsOnProduct(data.GetCoinsCost());
				if(data.bundledVehicle != null){
					GameData.SetVehicleUnlocked(data.bundledVehicle.index);
				}else{
					GameData.SetCostumeUnlocked(costumeIndex);
				}
				GameData.SetCostume(currentCostume.driver, currentCostume.index);
				GameData.SetDriver(currentCostume.driver);
				GameData.Save();

				Analytics.CoinsForProductEvent("Purchased", data.GetId());

			}
			UpdateState();
		});
	}

	/// <summary>
	/// Any completed purchase, for this item or not, rebuilds this screen and the vehicle screen's
	/// data. Status text and equipping follow only for the shown item's product id.
	/// </summary>
	protected override void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state){
		// called if transaction update occurs whilst this screen is active

		string id = currentCostume.bundledVehicle == null? currentCostume.GetId(): currentCostume.bundledVehicle.id;

		if(state == StoreManager.SKPaymentTransactionState.Purchased){
			RefreshData();
			
			CustomizationManager.instance.vehicleScreen.GenerateData();
		}


		if(productIdentifier != id){
			return;
		}
		if(state == StoreManager.SKPaymentTransactionState.Purchasing){
			purchaseStatus.Show(Translation.Get("iap.purchasing"));
		}else{
			// Any state other than Purchasing ends the transaction lock before the result is
			// shown.
			isTransacting = false;
			EnableInteraction(!inTransition && !isTransacting);
			UpdateState();
			
			if(state == StoreManager.SKPaymentTransactionState.Purchased){

				GameData.SetCostume(currentCostume.driver, currentCostume.index);
				GameData.SetDriver(currentCostume.driver);
				GameData.Save();
				UpdateState();
				TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2);
				IAPHintObj.SetActive(false);
			}else if(state == StoreManager.SKPaymentTransactionState.Failed){
				TimedTransactionStatus(Translation.Get("iap.transactionfailed"), 2);
			}
		}
	}

	/// <summary>
	/// The costume link path is either a numeric catalogue index or a name resolved through
	/// GetIndex, and out-of-range results are ignored. A valid index goes into showThisCostume,
	/// which FindSetAndIndex reads on a later OnEnable after the scene loads.
	/// </summary>
	public static void RegisterDeeplinkHandlers(){
		DeepLinks.RegisterDeeplinkHandler("costume", (string path, Dictionary<string, object> args) => {
			int index;
			if(!int.TryParse(path, out index)){
				index = CostumeInfoSet.instance.GetIndex(path);
			}
			if(index >= 0 && index < CostumeInfoSet.instance.data.Length){//设置跳转到那种车辆
				showThisCostume = index;
				GameManager.instance.LoadCostumeSelectionScene();
			}
		});
	}

	/// <summary>
	/// Steps through the current tab with wraparound. For example, stepping back from 0 in a
	/// five-item tab gives 4, and stepping forward from 4 gives 0.
	/// </summary>
	public void MoveIndex(bool increase){//点击 左右 按钮用的
		if(increase){
			itemIndex ++;
		}else{
			itemIndex --;
		}
		if(itemIndex >= costumeSets[setIndex].Length){
			itemIndex = 0;
		}else if(itemIndex < 0){
			itemIndex = costumeSets[setIndex].Length - 1;
		}

		UpdateState();
	}

	bool tabsSetup = false;

	/// <summary>
	/// Sets the Active bool and plays the matching state on every tab, so only the given tab looks
	/// selected.
	/// </summary>
	public void animateSetTab(int index) {
		for(int i = 0; i < setTabAnimators.Count; i ++){
			if(index == i){
				setTabAnimators[i].SetBool("Active", true);
				setTabAnimators[i].Play("Active");
			}
			else {
				setTabAnimators[i].SetBool("Active", false);
				setTabAnimators[i].Play("Inactive");
			}
		}
	}

	/// <summary>
	/// Tab buttons pass item 0, so switching tabs starts at the first item. The indices are stored
	/// before UpdateState, which reads them.
	/// </summary>
	public void ChangeSet(int newSetIndex, int newItemIndex = 0) {

		for(int i = 0; i < setTabAnimators.Count; i ++){
			if(i == newSetIndex){
				setTabAnimators[i].SetBool("Active", true);
				setTabAnimators[i].Play("Active");
			}
			else {
				setTabAnimators[i].SetBool("Active", false);
				setTabAnimators[i].Play("Inactive");
			}
		}

		setIndex = newSetIndex;
		itemIndex = newItemIndex;
		UpdateState();
		
	}

	/// <summary>
	/// Clones the template tab once per set, styles its BG, BG/Icon and BG/Text children, and adds
	/// each clone's animator and transform in tab order, the order ChangeSet and animateSetTab
	/// index by.
	/// </summary>
	private void SetupTabs(){
		for(int i = 0; i < setNames.Length; i ++){
			// Copied per iteration so each click listener keeps its own tab number instead of the
			// loop's final value.
			var buttonIndexCall = i;
			var setTab = GameObject.Instantiate(baseTab.gameObject, Vector3.zero, baseTab.transform.rotation, baseTab.transform.parent);
			setTab.transform.Find("BG").GetComponent<Image>().color = setColors[i];
			setTab.transform.Find("BG/Icon").GetComponent<Image>().sprite = setIcons[i];
			setTab.transform.Find("BG/Text").GetComponent<Text>().text = setNames[i];
			setTab.GetComponent<Button>().onClick.AddListener(() => ChangeSet(buttonIndexCall, 0));
			setTab.gameObject.SetActive(true);
			setTabAnimators.Add(setTab.GetComponent<Animator>());
			scrollFocus.AddItem(setTab.transform);
		}
		tabsSetup = true;
	}
}

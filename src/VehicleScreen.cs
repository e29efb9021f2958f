/*
 * Runs the vehicle selection screen, built on the tab selection base class. GenerateData sorts the
 * loaded vehicle data into four tabs: owned vehicles, then standard, premium and special store
 * vehicles. Changing the tab or item calls UpdateState, which refreshes the label, tier marker,
 * scene model, action buttons and info notes, and records the selection in lastSet and lastItem
 * for the next rebuild. Purchases follow two paths: store transactions report back through
 * OnTransactionUpdate, and coin purchases finish in a delayed callback. A rewarded-video ad can
 * start a trial, which then leaves the screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;





public class VehicleScreen : TabSelectionScreen
{
	public Sprite garageIcon;
	public Sprite standardIcon;
	public Sprite premiumIcon;

	/// <summary>
	/// Vehicle data loaded in Awake. Every tab list and every coin cost lookup by index is drawn
	/// from it.
	/// </summary>
	VehicleInfoSet dataSet;
	/// <summary>
	/// One array per tab, in the same order as setNames, setIcons and setColors. Rebuilt by
	/// GenerateData.
	/// </summary>
	VehicleInfo[][] vehicleSets;
	public CarSelection sceneVehicle;

	Pivot plinth;
	/// <summary>
	/// Starting yaw of the plinth, which OnDisable rotates back to.
	/// </summary>
	float plinthDefaultY;

	int lastTrialVehicle = -1;
	/// <summary>
	/// Last selection shown by UpdateState. While both values are above -1, GenerateData restores
	/// this selection instead of searching for the equipped vehicle.
	/// </summary>
	int lastSet = -1;
	int lastItem = -1;
	List<VehicleSet> vehicleBookmarks = new List<VehicleSet>();


	protected override void Awake()
	{
		// Loaded before base.Awake so the data exists for anything the base class runs during its
		// own Awake.
		dataSet = Resources.Load<VehicleInfoSet>(Global.ResourceRoot+"/VehicleSet");

		base.Awake();

		// The Trial action starts hidden, scaled to zero and inactive. Its click is wired here to
		// OnTrialVehicleClicked.
		actionObjs[(int)Action.Trial].transform.localScale = Vector3.zero;
		actionObjs[(int)Action.Trial].gameObject.SetActive(false);
		actionObjs[(int)Action.Trial].GetComponent<Button>().onClick.AddListener(OnTrialVehicleClicked);

		plinth = sceneVehicle.GetComponentInParent<Pivot>();
		plinthDefaultY = plinth.transform.eulerAngles.y;
	}

	protected override void OnEnable()
	{
		plinth.interactable = true;
		sceneVehicle.SetFXActive(true);

		base.OnEnable();
		Debug.Log("lordetec--VehicleScreen--OnEnable");

		// Only runs once GenerateData has built the tab lists. FindSetAndIndex uses a pending
		// showThisVehicle request, and the request is then cleared so later openings fall back to
		// the equipped vehicle.
		if (vehicleSets != null)
		{
			FindSetAndIndex();
		
			showThisVehicle = -1;
			ChangeSet(setIndex, itemIndex);

			UpdateState();
		}


	}

	protected override void OnDisable()
	{
		// A finished trial is cleared only when the trial vehicle is still the one shown. The game
		// then falls back to vehicle 0.
		if (GameData.IsTrialComplete() && currentVehicle.index == lastTrialVehicle) {
			GameData.ClearTrialVehicle();
			GameData.SetVehicle(0);
			lastTrialVehicle = -1;
		}
		



		base.OnDisable();

		// While the customization manager is exiting, the plinth and effects are left as they are.
		if (CustomizationManager.exiting)
			return;

		sceneVehicle.SetFXActive(false);
		plinth.interactable = false;
		plinth.RotateTo(new Vector2(0,plinthDefaultY), 1f);
	}

	    

	    

	bool ShouldDisplayVehicle(VehicleInfo vehicle)
	{
		return GameData.GetVehicleAvailable(vehicle.index) || vehicle.active;
	}

	public void GenerateData()
	{
		scrollFocus.ResetItems();
		vehicleBookmarks.Clear();

		// Tab 0 holds every owned vehicle of any tier. Tabs 1 to 3 hold only vehicles flagged
		// available_store. A vehicle flagged both premium and special passes both the premium and
		// the special filter.
		VehicleInfo[] allPurchasables = Array.FindAll(dataSet.data, vehicle => GameData.GetVehicleAvailable(vehicle.index));
		
		vehicleBookmarks.Add(new VehicleSet {name = Translation.Get("vehicles.mycars"), icon = garageIcon, vehicles = SortSet(allPurchasables), color = ownedTab});
		
		VehicleInfo[] storeVehicles = Array.FindAll(dataSet.data, vehicle => vehicle.available_store);
		vehicleBookmarks.Add(new VehicleSet {name="标准",   icon = standardIcon, vehicles = SortSet(Array.FindAll(storeVehicles, vehicle => !vehicle.premium && !vehicle.special)), color = defaultTab});
		vehicleBookmarks.Add(new VehicleSet {name="高级",   icon = premiumIcon, vehicles = SortSet(Array.FindAll(storeVehicles, vehicle => vehicle.premium)), color = premiumTab});
		vehicleBookmarks.Add(new VehicleSet {name="特制",   icon = specialTabIcon, vehicles = SortSet(Array.FindAll(storeVehicles, vehicle => vehicle.special)), color = specialTab});


		var length = vehicleBookmarks.Count;
		vehicleSets = new VehicleInfo[length][];
		setNames = new string[length];
		setIcons = new Sprite[length];
		setColors = new Color[length];
		for (var i = 0; i < length; i++)
		{
			setNames[i] = vehicleBookmarks[i].name;
			setIcons[i] = vehicleBookmarks[i].icon;
			vehicleSets[i] = vehicleBookmarks[i].vehicles;
			setColors[i] = vehicleBookmarks[i].color;
		}

		// Tab buttons are created only once. Later rebuilds just replace the arrays the tabs read.
		if (!tabsSetup)
			SetupTabs();

		// Restores the previous selection after a rebuild, for example after a purchase. Otherwise
		// the equipped or requested vehicle is located.
		if (lastSet > -1 && lastItem > -1)
		{
			setIndex = lastSet;
			itemIndex = lastItem;
			ChangeSet(setIndex, itemIndex);
		}
		else
		{
			FindSetAndIndex();
			
			ChangeSet(setIndex, itemIndex);
	    }
	}

	/// <summary>
	/// Maps a vehicle to its store tab: 3 for special, 2 for premium, 1 for everything else. Tab 0,
	/// the owned list, is never returned, so the search starts in the vehicle's tier tab.
	/// </summary>
	int GetBikesSet(VehicleInfo info)
	{
		if (info.special)
			return 3;
		return info.premium ? 2 : 1;
	}

	void FindSetAndIndex()
	{
		var seekIndex = (showThisVehicle == -1 ? GameData.GetVehicle() : showThisVehicle);
		VehicleInfo seekData = dataSet.GetData(seekIndex);
		setIndex = GetBikesSet(seekData);
		// Position of the sought vehicle inside that tab's sorted list.
		itemIndex = Array.FindIndex(vehicleSets[setIndex], x => x.index == seekIndex);
		
		scrollFocus.SetIndex(setIndex, false);
	}

	private struct VehicleSet
	{
		public string name;
		public Sprite icon;
		public VehicleInfo[] vehicles;
		public Color color;
		public int setID;
	}

	/// <summary>
	/// Orders vehicles by tier (standard, premium, special) and by ascending index within each
	/// tier. For example, standard 7, premium 5, standard 2 and special 1 come out as 2, 7, 5, 1.
	/// </summary>
	VehicleInfo[] SortSet(VehicleInfo[] set)
	{
        var infos = new List<VehicleInfo>();
        for (int i = 0; i<3; ++i)
        {
            VehicleInfo[] relevant = Array.FindAll(set, data => TierIndexOf(data) == i);

            Array.Sort(relevant, (a, b) => a.index.CompareTo(b.index));
            infos.AddRange(relevant);
        }
        return infos.ToArray();
	}

    int TierIndexOf(VehicleInfo data)
    {
        // Special takes priority over premium, so a vehicle with both flags counts as tier 2.
        return data.special? 2 : (data.premium? 1 : 0);
    }

	protected override void CreateSets()
	{
		GenerateData();
	}



	protected override int LengthOfSet(int setIndex)
	{
		return vehicleSets[setIndex].Length;
	}

	protected override int SetCount()
	{
		return vehicleSets.Length;
	}

	/// <summary>
	/// Requests store prices for every vehicle. prices[i] is filled in data-array order, so a later
	/// lookup by item.index assumes each index equals its array position. Products the store
	/// doesn't return leave null entries, which UpdateActionState shows as Unavailable.
	/// </summary>
	protected override void RequestPrices()
	{
		VehicleInfo[] vehicles = VehicleInfoSet.instance.data;

		

        // Request product names from the server
        int count = vehicles.Length;
        prices = new string[count];
        
        // Build the product id array
        string[] productIDs = new string[count];
        for (int i = 0; i < count; i++)
        {
            productIDs[i] = vehicles[i].id;
        }

        StoreManager.GetStoreProducts(productIDs, products =>
        {
			// The callback may arrive after the screen was destroyed. A destroyed Unity object
			// compares equal to null, so the callback stops here.
			if (this == null)
				return;

			// Analyze data
			for (int i = 0; i < count; i++)
			{
				string id = vehicles[i].id;
				if (products.ContainsKey(id))
					prices[i] = products[id].price;
			}


			// Refreshes the buttons only when an item is selected, replacing the Loading action
			// with prices.
			if (itemIndex > -1)
				UpdateState();

		});
	}

	public override void RefreshData()
	{
		VehicleInfo selectedBike = currentVehicle;

		CreateSets();
		
		// Resets the base class's load flag after the tab lists are rebuilt.
		loadItemsComplete = false;
	}
	    
	VehicleInfo currentVehicle
	{
		get {return vehicleSets[setIndex][itemIndex]; }
	}

	/// <summary>
	/// Central refresh, called after every selection change or purchase result. It also saves
	/// setIndex and itemIndex as lastSet and lastItem for GenerateData to restore.
	/// </summary>
	protected override void UpdateState()
	{
		CustomizationManager.instance.UpdateCoins();
		
		VehicleInfo item = currentVehicle;
		int vehicleIndex = item.index;
		
		// Update label
		UpdateLabel();
		
		// Set tier
		for (var i = 0; i < itemTiers.Length; i++) {
			// Exactly one tier marker is active, the one at TierIndexOf (0 to 2).
			itemTiers[i].SetActive(i == TierIndexOf(item));
		}
		
		
		// Handle models
		sceneVehicle.SetCar(vehicleIndex);
		
		UpdateActionState();
		
		// Update claim notes
		UpdateInfoNotes(item);
		
		// Purchase status
		purchaseStatus.SetActive(false);
		// The deferred note is shown only for unowned vehicles with a deferred store transaction.
		if (!GameData.GetVehicleAvailable(vehicleIndex) && StoreManager.IsTransactionDeferred(item.id))
		{
			purchaseStatus.Show(Translation.Get("iap.transactiondeferred"));
		}
		
		lastSet = setIndex;
		lastItem = itemIndex;
	}

	void UpdateLabel()
	{
		VehicleInfo item = currentVehicle;
		itemLabel.text = item.label;

		// The tab name and icon come from the vehicle's own tier, not the open tab, so in the
		// owned tab a premium car still shows the premium name. The counter, for example "3/12",
		// uses the open tab's length.
		int setIndex = GetBikesSet(item);
		setLabel.text = setNames[setIndex];
		setIcon.sprite = setIcons[setIndex];

		indexLabel.text = (itemIndex+1)+"/"+vehicleSets[this.setIndex].Length;
	}

	/// <summary>
	/// The branches are checked in order. An owned vehicle gets Play if equipped and Equip
	/// otherwise. Then the trial vehicle gets Play, missing prices give Loading, and a secret-only
	/// vehicle or one with an empty price gives Unavailable. Every other vehicle gets Cash Buy,
	/// plus Coin Buy and Trial when their checks pass.
	/// </summary>
	void UpdateActionState()
	{
		HideActions();
		
		VehicleInfo item = currentVehicle;
		
		int themeOverride = GameManager.GetThemeOverrideForVehicle(item.index);
		if (GameData.GetVehicleAvailable(item.index))
		{
			if (GameData.GetVehicle() == item.index)
			{
				ShowAction(Action.Play);
			}
			else
			{
				ShowAction(Action.Equip);
			}
		}
		else if (GameData.IsTrial() && lastTrialVehicle == item.index)
		{
			ShowAction(Action.Play);
		}
		else if (prices == null)
		{
			ShowAction(Action.Loading); // Wait for prices to be returned
		}
		else
		{
			string price = prices[item.index];
			
			if (item.available_secret && !item.available_store)
			{
				ShowAction(Action.Unavailable); // Running a restricted game event
			}
			else if (string.IsNullOrEmpty(price))
			{
				ShowAction(Action.Unavailable); // For whatever reason, no prices found
			}
			else
			{
				cashBuyLabel.text = price;
				ShowAction(Action.CashBuy);
				
				// Check if can coin buy and is enough
				if (item.GetCanPurchaseWithCoins())
				{
					int cost = item.GetCoinsCost();
					// The coin cost turns red when the total coin count is below it. For example,
					// a cost of 500 with 300 coins is shown in red.
					coinBuyLabel.color = cost <= GameData.GetTotalCoinCount() ? Color.white : Color.red;
					coinBuyLabel.text = cost.ToString();
					ShowAction(Action.CoinBuy);
				}
				
				// Check trial availability
				if (AdMediation.IsRewardedVideoAvailable())
				{
					// Trial is offered unless this vehicle is the last trial vehicle and still has
					// runs remaining.
					if (item.index != lastTrialVehicle || GameData.GetTrialRunsRemaining() < 1)
					{
						ShowAction(Action.Trial);
					}
				}


			}
		}
	}

	/// <summary>
	/// Adds info notes in a fixed order: season unlock, bundled costume, trial runs, bonus coins,
	/// ability, theme and pack. FillTab advances tabIndex, and the final count goes to the base
	/// overload.
	/// </summary>
	void UpdateInfoNotes(VehicleInfo data)
	{
		int tabIndex = 0;
		
		if (data.available_secret)
		{
			FillTab(ref tabIndex, null, Translation.Get("vehicles.unlockedbyseason"));
		}

		CostumeItemInfo costume = data.bundledCostume;
		if (costume != null)
		{
			string subText = Translation.Format("common.comeswith.costume", costume.label);
			FillTab(ref tabIndex, null, subText, () =>
			{
							    // Passes the costume to the costume screen through its static
							    // field before switching state, so that screen opens on it.
							    CostumeScreen.showThisCostume = costume.index;
							    CustomizationManager.instance.SetState(CustomizationManager.State.Costumes);
			}, viewPack);
		}
			
		if (data.index == lastTrialVehicle)
		{
			int runsLeft = GameData.GetTrialRunsRemaining();
			string caption = runsLeft <= 0 ? Translation.Get("vehicles.trialover") : Translation.Format("common.trialrunsleft", runsLeft);
			FillTab(ref tabIndex, null, caption);
		}
		
		// Bonus coins are advertised only for vehicles not yet owned, since buying with coins
		// grants them.
		if (!GameData.GetVehicleAvailable(data.index) && data.bonusCoins > 0) 
		{
			FillTab(ref tabIndex, bonusCoins, Translation.Format("costumes.coins", data.bonusCoins));
		}
		
		int specIndex = (int)data.specialAbility;
		// A negative ability value means none, and no ability tab is added.
		if (specIndex > -1)
		{
			string title = string.Empty;
			string desc = string.Empty;
			// The ability value is shifted up by one before matching. The chosen title and
			// description keys feed both the tab caption and the popup text, and the unshifted
			// value picks the icon.
			switch ((Vehicle.Ability)(specIndex+1))
			{
				case Vehicle.Ability.Missiles:
					title = "vehicles.2xcredits";
					desc = "vehicles.2xcreditsallcars";
					break;
				case Vehicle.Ability.Shield:
					title = "vehicles.startsmissiles";
					desc = "vehicles.longermissiles";
					break;
				case Vehicle.Ability.Armor:
					title = "vehicles.startsshield";
					desc = "vehicles.longershield";
					break;
				case Vehicle.Ability.LMG:
					title = "vehicles.startsarmor";
					desc = "vehicles.longerarmor";
					break;
				case Vehicle.Ability.Hourglass:
					title = "vehicles.startlmg";
					desc = "vehicles.longerlmg";
					break;
			}
		    FillTab(ref tabIndex, specialAbilities[specIndex], Translation.Get(title), () =>
											  {
																  infoPopup.Show(Translation.Get(title)+". "+Translation.Get(desc));
											  });
		    
		  
		}
		
		int themeOverride = GameManager.GetThemeOverrideForVehicle(data.index);
		// A value of -1 means the vehicle unlocks no theme.
		if (themeOverride > -1)
		{
			var brakesThemeInfo = ThemeInfoSet.instance.data[themeOverride] as BrakesThemeInfo;
			string themeName = Translation.Get(brakesThemeInfo.themeUIname);
			FillTab(ref tabIndex, brakesThemeInfo.themeIcon, Translation.Format("common.themeunlock.short", themeName), () =>
			{
							    // Hands the theme to the theme screen through its static field, as
							    // is done for costumes above.
							    ThemeScreen.showThisTheme = themeOverride;
							    CustomizationManager.instance.SetState(CustomizationManager.State.Themes);
			});
		}
		
		currentPackID = packManager.GetPackID(data.id);
		if (!string.IsNullOrEmpty(currentPackID))
		{
		    FillTab(ref tabIndex, null,  Translation.Format("pack.partof", packManager.GetPackName(currentPackID)), GoToPack, viewPack);

		}
		
		UpdateInfoNotes(tabIndex);
	}
	
	protected override void OnPlayClicked()
	{
		// Play equips the selected vehicle and then leaves the screen.
		OnEquipClicked();
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		OnExit();
	}
	
	protected override void OnEquipClicked()
	{
		VehicleInfo vehicle = currentVehicle;
		int vehicleIndex = vehicle.index;
		if (!GameData.GetVehicleAvailable(vehicleIndex))
			return;
		
		// Equipping another vehicle cancels a running trial, so the player confirms first. A
		// result of 1 means confirmed.
		if (GameData.IsTrial() && vehicleIndex != GameData.GetTrialVehicle())
		{
			confirmPopup.Show(Translation.Get("vehicles.confirmcanceltrial"),
			                             (int result) =>
			                             {
											if (result == 1)
											{
												EquipVehicle(vehicle);
											}
			                             });
		}
		else
		{
			EquipVehicle(vehicle);
		} 
	}


	void EquipVehicle(VehicleInfo vehicle)
	{
		int active = GameData.GetVehicle();
		int current = vehicle.index;
		
		// Re-equipping the active vehicle skips the save and analytics but still refreshes the UI.
		if (current != active)
		{
			GameData.CancelTrial();
			GameData.SetVehicle(current);
			GameData.Save(false);
			
			Analytics.VehicleSelected(current);
		}
		
		UpdateState();
	}
	
	protected override void OnCashBuyClicked()
	{
		VehicleInfo vehicle = currentVehicle;
		if (GameData.GetVehicleAvailable(vehicle.index))
			return;
		
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		StartTransaction(vehicle.id);
	}
	
	protected override void OnCoinBuyClicked()
	{
		VehicleInfo vehicle = currentVehicle;
		if (GameData.GetVehicleAvailable(vehicle.index))
			return;
		
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		
		if (vehicle.GetCoinsCost() > GameData.GetTotalCoinCount())
		{
			infoPopup.Show(Translation.Get("coinsforcars.notenough"));
		}
		else
		{
			string message = Translation.Format("common.buythisforcoins", vehicle.label, vehicle.GetCoinsCost());
			confirmPopup.Show(message,
			                  (int result) =>
			                  {
									if (result == 1)
										CoinsForProductTransaction(vehicle.index);
			                  });
		}
	}
	
	protected override void OnUnavaliableClicked()
	{
		var price = prices;
	}
	
	
	protected override void OnExit()
	{
		// Clears a finished trial before leaving. Setting inTransition keeps the delayed purchase
		// callbacks from re-enabling interaction afterwards.
		if (GameData.IsTrialComplete())
		{
			GameData.ClearTrialVehicle();
			GameData.Save(false);
		}

		inTransition = true;
		EnableInteraction(false);



		CustomizationManager.instance.Exit(true);
	}
	
	
	/// <summary>
	/// Coin purchase with a three-second purchasing status. The coin check runs again when the
	/// delay ends. If it passes, the callback spends the coins, unlocks the vehicle, adds its bonus
	/// coins, equips it, saves and reports the purchase.
	/// </summary>
	void CoinsForProductTransaction(int vehicleIndex)
	{
	    isTransacting = true;
	    EnableInteraction(false);
	    purchaseStatus.Show(Translation.Get("iap.purchasing"));
	    
	    Global.After(new WaitForSeconds(3), () =>
	    {
	        isTransacting = false;
	        // Interaction comes back only if the screen hasn't started exiting meanwhile.
	        EnableInteraction(!inTransition);
	        
	        // Looked up by data position, so vehicleIndex must equal the vehicle's position in the
	        // data array.
	        VehicleInfo vehicle = dataSet.data[vehicleIndex];
	        if (vehicle.GetCoinsCost() > GameData.GetTotalCoinCount())
	        {
	            TimedTransactionStatus(Translation.Get("coinsforcars.notenough"), 2f);
	        }
	        else
	        {
	            TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2f);
	            
	            GameData.SpendCoinsOnProduct(vehicle.GetCoinsCost());
	            GameData.SetVehicleUnlocked(vehicleIndex);
	            GameData.AddCoinsByCoinsForCars(vehicle.bonusCoins);
	            GameData.SetVehicle(vehicle.index);
	            GameData.Save(false);
	            
	            Analytics.CoinsForProductEvent("Purchased", vehicle.id);
	        }
	        
	        this.UpdateState();
	    });
	}
	
	protected override void OnTransactionUpdate(string productIdentifier, StoreManager.SKPaymentTransactionState state)
	{
		// Any completed purchase rebuilds the tab lists, so the owned tab gains the vehicle, and
		// regenerates the costume screen data. This happens even if the purchased product is not
		// the shown vehicle.
		if (state == StoreManager.SKPaymentTransactionState.Purchased)
		{
			RefreshData();

		    CustomizationManager.instance.costumeScreen.GenerateData();
		}

		// All status handling after this point applies only to the vehicle currently shown.
		if (productIdentifier != currentVehicle.id)
			return;
		
		if (state == StoreManager.SKPaymentTransactionState.Purchasing) 
		{
			purchaseStatus.Show(Translation.Get("iap.purchasing"));
			return;
		}
		
		// Resolved state
		isTransacting = false;
		EnableInteraction(!inTransition && !isTransacting);
		
		UpdateState();
		
		// UpdateState above already showed the deferred note, so nothing more is done.
		if (state == StoreManager.SKPaymentTransactionState.Deferred)
			return;
		
		if (state == StoreManager.SKPaymentTransactionState.Purchased)
		{
			TimedTransactionStatus(Translation.Get("iap.purchasesuccessful"), 2f);
			// A completed cash purchase also equips the bought vehicle.
			GameData.SetVehicle(currentVehicle.index);
			GameData.Save(false);
			UpdateState();
			IAPHintObj.SetActive(false);
		}
		else if (state == StoreManager.SKPaymentTransactionState.Failed)
		{
			TimedTransactionStatus(Translation.Get("iap.transactionfailed"), 2f);
		}
	}
	
	
	
	
	void OnTrialVehicleClicked()
	{
		AudioManager.instance.PlaySoundEffect(AudioManager.SoundType.UI_Select);
		if (GameData.IsTrial())
		{
			
			
			confirmPopup.Show(Translation.Get("vehicles.confirmcanceltrial"),
			                             (int result) =>
											{
												if (result == 1)
												{
													WatchVehicleTrialAd();
												}
											});
		}
		else
		{
			WatchVehicleTrialAd();
		}
		
		

	}
	
	/// <summary>
	/// Mutes the game while the ad plays. OnTrialAdClosed unmutes it, and OnTrialAdReward applies
	/// the trial.
	/// </summary>
	void WatchVehicleTrialAd()
	{
		if (AdMediation.IsRewardedVideoAvailable())
		{
			GameManager.MuteGame();
			EnableInteraction(true);
			AdMediation.ShowRewardedVideo(OnTrialAdReward, OnTrialAdClosed, "IAP_Store", "Trial", 1);
		}
	}
	
	void OnTrialAdClosed()
	{
		GameManager.UnmuteGame();
	}
	
	void OnTrialAdReward(string str, int duration)
	{

		// A duration of zero or less is treated as no reward. The trial is not started and the
		// screen refreshes.
		if (duration <= 0)
		{
			EnableInteraction(true);
			UpdateState();
			return;
		}

		GameManager.DelayInterstitialAd();

		// The trial is given to whichever vehicle is selected when the reward arrives, and the
		// screen then exits.
		int vehicle = currentVehicle.index;
		GameData.ActivateTrial(vehicle);
		GameData.Save(false);
		
		Analytics.FreeTrial(vehicle, true, true);
		
		OnExit();
	}
	
	
	
	public static void RegisterDeeplinkHandlers()
	{
		// Accepts a numeric index or a vehicle identifier resolved through GetIndex. Out-of-range
		// values are ignored. For example, "4" selects vehicle 4 when at least five exist.
		DeepLinks.RegisterDeeplinkHandler("vehicle", (string path, Dictionary<string, object> args) =>
		{
			int val = 0;
			if (!int.TryParse(path, out val))
				val = VehicleInfoSet.instance.GetIndex(path);
			
			if (val >= 0 && val < VehicleInfoSet.instance.data.Length)
			{
				// Sets the static request that FindSetAndIndex uses when the screen next opens.
				VehicleScreen.showThisVehicle = val;
				GameManager.instance.LoadVehicleSelectionScene();
			}
		});
	}

	
	/// <summary>
	/// Wraps around the open tab. With four items, moving forward from 3 gives 0, and moving back
	/// from 0 gives 3.
	/// </summary>
	public void MoveIndex(bool increase)
	{
		if (increase)
			itemIndex++;
		else
			itemIndex--;
		
		if (itemIndex >= vehicleSets[setIndex].Length)
			itemIndex = 0;
		else if (itemIndex < 0)
			itemIndex = vehicleSets[setIndex].Length-1;
		
		UpdateState();
	}

	public void ChangeSet(int newSetIndex, int newItemIndex = 0)
	{
		// Each tab animator is switched to Active for the chosen tab and Inactive for the rest.
		for (int i = 0;i<setTabAnimators.Count;i++)
		{
			if (newSetIndex == i)
			{
				setTabAnimators[i].SetBool("Active",true);
				setTabAnimators[i].Play("Active");
			}
			else
			{
				setTabAnimators[i].SetBool("Active",false);
				setTabAnimators[i].Play("Inactive");
			}
		}


		setIndex = newSetIndex;
		itemIndex = newItemIndex;


		

		UpdateState();

		scrollFocus.SetIndex(setIndex, false);
	}

	/// <summary>
	/// Vehicle to focus on the next open, or -1 for the equipped one. Set by deep links, and
	/// cleared in OnEnable after use.
	/// </summary>
	public static int showThisVehicle = -1;

	public Button baseTab;
	bool tabsSetup;
	List<Animator> setTabAnimators = new List<Animator>();

	public Color premiumTab;

	void SetupTabs()
	{
		for(int i=0;i<setNames.Length;i++)
		{
			// Copied per iteration so each tab's click handler captures its own index instead of
			// the final loop value.
			int buttonIndexCall = i;

			GameObject tabObj = Instantiate(baseTab.gameObject, Vector3.zero, baseTab.transform.rotation, baseTab.transform.parent);
			
			tabObj.transform.Find("BG").GetComponent<Image>().color = setColors[i];
			tabObj.transform.Find("BG/Icon").GetComponent<Image>().sprite = setIcons[i];
			tabObj.transform.Find("BG/Text").GetComponent<Text>().text = setNames[i];
			tabObj.GetComponent<Button>().onClick.AddListener
			(
				() => 
				{
					ChangeSet(buttonIndexCall, 0);
				}
			);
			tabObj.gameObject.SetActive(true);
			setTabAnimators.Add(tabObj.GetComponent<Animator>());
			
			scrollFocus.AddItem(tabObj.transform);
		}

		// Tab 0, the owned list, is marked active initially. This needs at least one set.
		setTabAnimators[0].SetBool("Active", true);
		setTabAnimators[0].Play("Active");
		tabsSetup = true;
	}


    private string Chineization(string str = null)
    {

        return str;
    }
}

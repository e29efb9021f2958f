/*
 * Checks the game's shop, dialog, map, settings and menu behaviour by building each screen's
 * object tree by hand with GameObjects and the Child helper, then driving it through button
 * clicks, frame loops and direct GameData calls. Tests that touch saved progress load GameData,
 * change it, save and load again, so their assertions cover what survives a reload as well as what
 * is held in memory. Frame-driven tests step the engine through EngineLoop and end by asserting
 * that no engine errors were logged. The helpers Car, Packs and Common build shared scene pieces
 * that several screens look up when they become active.
 */
using System;
using System.Collections.Generic;
using Draranor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The shop, dialog and map screens' jobs. The vehicle and costume screens show the item's model,
	/// which comes from asset bundles that do not exist here (CarSelection.SetCar, Costume.SetCostume),
	/// and the world map is a whole scene, so those jobs drive the GameData, StoreManager and
	/// MapMilestoneInfoSet calls the screens make; the dialogs are built as their prefabs hold them.
	/// </summary>
	public class ScreenTests : EngineTest
	{
		/// <summary>
		/// Fires the onClick listeners of the Button at path under root by calling its click
		/// handler with no event data; a wrong path makes Find return null, so the call throws a
		/// NullReferenceException instead of failing an assertion.
		/// </summary>
		static void Click(Transform root, string path)
		{
			root.Find(path).GetComponent<Button>().OnPointerClick(null);
		}

		// The scene's player car, as GameManager holds it: only its ability manager is used here.
		static Vehicle Car()
		{
			// The car is inactive while its components are added, so Awake is deferred until
			// SetActive(true), and by then both Vehicle and VehicleAbilityManager exist.
			GameObject car = new GameObject("Car");
			car.SetActive(false);
			car.AddComponent<Vehicle>();
			car.AddComponent<VehicleAbilityManager>();
			car.SetActive(true);
			GameObject manager = new GameObject("GameManager");
			// The manager stays inactive, so GameManager's own Awake never runs; its static
			// instance and player vehicle are assigned directly instead.
			manager.SetActive(false);
			GameManager.instance = manager.AddComponent<GameManager>();
			GameManager.instance.playerVehicle = car.GetComponent<Vehicle>();
			// Returns the same Vehicle that GameManager.instance now holds, which the screens
			// reach through that static.
			return GameManager.instance.playerVehicle;
		}

		[Fact]
		public void BuysAVehicleWithCoinsAndEquipsIt()
		{
			GameData.Load();
			// Per the tier theory below, bk.digger costs 2000 and is the coin-purchasable vehicle;
			// the next assert requires it to be locked after loading.
			VehicleInfo vehicle = VehicleInfoSet.instance.GetData("bk.digger");
			Assert.False(GameData.GetVehicleAvailable(vehicle.index));
			// Grants exactly the price, so the balance check the screen makes would pass with
			// nothing to spare.
			GameData.AddPresentCoins(vehicle.GetCoinsCost());
			int coins = GameData.GetTotalCoinCount();

			// VehicleScreen.CoinsForProductTransaction once its balance check passes.
			GameData.SpendCoinsOnProduct(vehicle.GetCoinsCost());
			GameData.SetVehicleUnlocked(vehicle.index);
			GameData.AddCoinsByCoinsForCars(vehicle.bonusCoins);
			GameData.SetVehicle(vehicle.index);
			// The reload below proves that the unlock, the equip and the coin changes were all
			// written, not only held in memory.
			GameData.Save(false);

			GameData.Load();
			Assert.Equal(vehicle.index, GameData.GetVehicle());
			// Worked through: if the balance was 2000 after the grant, it ends at 2000 - 2000 +
			// bonusCoins, so only the vehicle's bonus remains.
			Assert.Equal(coins - vehicle.GetCoinsCost() + vehicle.bonusCoins, GameData.GetTotalCoinCount());
		}

		[Fact]
		public void EquipsACostume()
		{
			GameData.Load();
			CostumeItemInfo costume = CostumeInfoSet.instance.GetData("bk.phil.chef");
			// Unlocked first: EquippingALockedItemFallsBackToTheDefault shows that SetCostume
			// leaves the default in place for a locked costume.
			GameData.SetCostumeUnlocked(costume.index);

			// CostumeScreen.OnEquipClicked.
			Assert.True(GameData.GetCostumeAvailable(costume.index));
			// Costumes are stored per driver; GetCostume() with no argument is checked below, so
			// the driver must also be switched to the costume's driver.
			GameData.SetCostume(costume.driver, costume.index);
			GameData.SetDriver(costume.driver);
			GameData.Save();

			GameData.Load();
			Assert.Equal(costume.driver, GameData.GetDriver());
			Assert.Equal(costume.index, GameData.GetCostume());
		}

		[Fact]
		public void ADialogButtonRunsItsActionAndItsResultReachesTheCaller()
		{
			GameObject root = new GameObject("DynamicDialog");
			// The tree follows the prefab's paths: header text, content text and three option
			// slots, each with its own Text.
			Child(root.transform, "Dialog/Header/Text").AddComponent<Text>();
			Child(root.transform, "Dialog/Content/Text").AddComponent<Text>();
			PopupDialog popupDialog = root.AddComponent<PopupDialog>();
			for (int i = 0; i < 3; i++)
			{
				Child(root.transform, "Dialog/Options/Option" + i + "/Text").AddComponent<Text>();
				// The prefab wires each option button to close the dialog with its slot's result.
				int result = i;
				Child(root.transform, "Dialog/Options/Option" + i).AddComponent<Button>().onClick.AddListener(() => popupDialog.DismissWithResult(result));
			}
			DynamicDialog dialog = new DynamicDialog(root.transform);
			// The root is made inactive after building so that the active state asserted after
			// Show comes from Show itself.
			root.SetActive(false);

			List<string> ran = new List<string>();
			// Starts at -2, which differs from every button index and from the -1 a timed dialog
			// reports, so an unset answer cannot pass.
			int answer = -2;
			DraranorMessages.Popup popup = new DraranorMessages.Popup
			{
				head = "News",
				body = "A new road is open.",
				buttons = new DraranorMessages.Popup.ButtonInfo[]
				{
					new DraranorMessages.Popup.ButtonInfo("Later", () => ran.Add("Later")),
					new DraranorMessages.Popup.ButtonInfo("Go", () => ran.Add("Go")),
				},
				onAbort = () => ran.Add("abort"),
				onClose = () => ran.Add("close"),
			};
			// Two buttons fill slots 0 and 1; the result callback receives the index of the slot
			// that closed the dialog.
			dialog.Show(popup, result => answer = result);

			Assert.True(dialog.active);
			Assert.Equal("News", root.transform.Find("Dialog/Header/Text").GetComponent<Text>().text);
			Assert.Equal("Go", root.transform.Find("Dialog/Options/Option1/Text").GetComponent<Text>().text);
			// The third slot is hidden because the popup has only two buttons.
			Assert.False(root.transform.Find("Dialog/Options/Option2").gameObject.activeSelf);
			root.transform.Find("Dialog/Options/Option1").GetComponent<Button>().OnPointerClick(null);

			// Clicking Go runs its action and then onClose; onAbort is not called for a button
			// choice.
			Assert.Equal(new[] { "Go", "close" }, ran);
			Assert.Equal(1, answer);
			Assert.False(dialog.active);
			// Dismissing also clears the static flag other code reads to tell whether any popup is
			// open.
			Assert.False(PopupDialog.anInstanceIsActive);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void AMapMilestoneIsReachedAtItsDistance()
		{
			GameData.Load();
			// Clears the current session, so the totals below start from the banked distance
			// alone.
			GameData.ResetSessionStats();
			float applied = GameData.GetAppliedDistanceTotal();
			// WorldMap.ShowSessionProgress looks up the next milestone from the applied distance, and
			// WorldMap.Setup places each road's markers between its two locations.
			MapMilestone milestone = MapMilestoneInfoSet.instance.GetNextMilestone(applied);
			ThemeMapDatabase.MapLocation[] locations = ThemeMapDatabase.instance.GetAllValidLocations();
			// The milestone must lie between the first two valid map locations, where the map
			// places that road's markers.
			Assert.Contains(milestone, MapMilestoneInfoSet.instance.GetMilestonesInRange(locations[0].unlockDistance, locations[1].unlockDistance));

			// One run stops a metre short, the next ends on it; the game over screen banks each run.
			foreach (float run in new float[] { milestone.unlockDistance - applied - 1f, 1f })
			{
				// Checked before each run: the milestone must still be next both at the starting
				// total and at one metre short.
				Assert.Same(milestone, MapMilestoneInfoSet.instance.GetNextMilestone(GameData.GetTravelledDistanceTotal()));
				GameData.travelledDistance = run;
				// Banking and then resetting keeps each run's distance from being counted twice in
				// the next total.
				GameData.ApplySessionStats();
				GameData.ResetSessionStats();
			}

			float travelled = GameData.GetTravelledDistanceTotal();
			Assert.True(travelled >= milestone.unlockDistance);
			// Ending exactly on the unlock distance counts as reached, so the next milestone
			// differs.
			Assert.NotSame(milestone, MapMilestoneInfoSet.instance.GetNextMilestone(travelled));
		}

		[Fact]
		public void ATimedDialogAnswersMinusOneWhenItsTimeRunsOutWhilePaused()
		{
			// The revive dialog has only Confirm and Dismiss options, each a Button with a Text
			// label.
			GameObject root = new GameObject("ReviveDialog");
			foreach (string option in new[] { "Confirm", "Dismiss" })
			{
				Child(root.transform, "Dialog/Options/" + option + "/Text").AddComponent<Text>();
				Child(root.transform, "Dialog/Options/" + option).AddComponent<Button>();
			}
			root.AddComponent<TimedPopupDialog>();
			TimedDynamicDialog dialog = new TimedDynamicDialog(root.transform);
			root.SetActive(false);

			List<int> answers = new List<int>();
			// A zero time scale simulates the paused game; the dialog's timeout must then run on
			// unscaled time, as the assertions check.
			Time.timeScale = 0f;
			// The dialog is shown with a two-second timeout and Yes/No labels; answers.Add
			// collects every result it reports.
			dialog.Show(null, "Revive?", null, false, answers.Add, 2f, "Yes", "No");
			// Runs up to 1000 frames until just before the timeout; no answer may have been given
			// yet.
			EngineLoop.RunUntil(() => Time.unscaledTime >= 1.9f, 1000);
			Assert.Empty(answers);
			EngineLoop.RunUntil(() => answers.Count > 0, 100);
			// Extra frames after the first answer check that the timeout reports only once.
			EngineLoop.RunFrames(5);

			Assert.Equal(new[] { -1 }, answers);
			// The timeout answer came between 2 and 2.2 seconds of unscaled time, close after the
			// two-second limit.
			Assert.InRange(Time.unscaledTime, 2f, 2.2f);
			Assert.False(dialog.active);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void TheCoinBalanceIsEarningsLessSpendingAndSurvivesAReload()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			// Each collected coin adds one, so the expected change is 2 + 20 + 200 + 30 + 5 + 40 +
			// 1000 - 500 - 200 - 20 = +577.
			int expected = GameData.GetTotalCoinCount() + 2 + 20 + 200 + 30 + 5 + 40 + 1000 - 500 - 200 - 20;
			GameData.AddCollectedCoin();
			GameData.AddCollectedCoin();
			GameData.AddCoinsByAd(20);
			GameData.AddPresentCoins(200);
			GameData.AddMissionCoins(30);
			GameData.AddCoinsByCoinsForCars(5);
			GameData.AddMilestoneCoins(40);
			GameData.AddCoinsByPurchase(1000);
			GameData.SpendCoinsOnProduct(500);
			GameData.SpendCoinsOnPrize(200);
			GameData.SpendCoinsOnRevive(20);
			Assert.Equal(expected, GameData.GetTotalCoinCount());

			// Banking the run's coins at game over must not count them twice.
			GameData.ApplySessionStats();
			// The two collected coins are already in the total before banking; applying the
			// session must leave the balance unchanged.
			Assert.Equal(expected, GameData.GetTotalCoinCount());
			GameData.Save();
			GameData.Load();
			// The same balance after saving and reloading shows that every earning and spending
			// path is persisted.
			Assert.Equal(expected, GameData.GetTotalCoinCount());
		}

		// Only coin-purchasable vehicles show the coin button; the price comes from the tier.
		[Theory]
		[InlineData("bk.cart", 500, false)]
		[InlineData("bk.scooter", 1000, false)]
		[InlineData("bk.digger", 2000, true)]
		public void AVehiclesCoinPriceFollowsItsTier(string id, int cost, bool forCoins)
		{
			// The prices step 500, 1000, 2000 across the three tiers, and only the 2000 tier has
			// the coin button.
			VehicleInfo vehicle = VehicleInfoSet.instance.GetData(id);
			Assert.Equal(cost, vehicle.GetCoinsCost());
			Assert.Equal(forCoins, vehicle.GetCanPurchaseWithCoins());
		}

		[Fact]
		public void EquippingALockedItemFallsBackToTheDefault()
		{
			// Both items must be locked in the loaded data; the setters then keep the defaults
			// instead of storing the locked indices.
			GameData.Load();
			VehicleInfo vehicle = VehicleInfoSet.instance.GetData("bk.scooter");
			CostumeItemInfo costume = CostumeInfoSet.instance.GetData("bk.phil.chef");
			GameData.SetVehicle(vehicle.index);
			GameData.SetCostume(costume.driver, costume.index);

			Assert.Equal(GameData.DEFAULT_VEHICLE, GameData.GetVehicle());
			Assert.Equal(GameData.DEFAULT_COSTUME_PHIL, GameData.GetCostume(costume.driver));
		}

		[Fact]
		public void AnUnpaidPurchaseLeavesTheItemLocked()
		{
			GameData.Load();
			BrakesGlobal.Create();
			// The scene's ad object; the Android bridge calls it back by this name.
			new GameObject().AddComponent<AdMediation>();
			// One engine frame lets the newly created objects start before the store is asked.
			EngineLoop.Frame();
			VehicleInfo vehicle = VehicleInfoSet.instance.GetData("bk.scooter");
			int coins = GameData.GetTotalCoinCount();

			List<string> updates = new List<string>();
			StoreManager.TransactionUpdateHandler onUpdate = (id, state) => updates.Add(id + " " + state);
			// The handler is removed in finally, so the static event does not keep this list if
			// the request throws.
			StoreManager.TransactionUpdateEvent += onUpdate;
			try
			{
				// VehicleScreen.OnCashBuyClicked: the store is asked after the rewarded video, which
				// the bridge reports finished; the store then answers unpaid.
				StoreManager.RequestProductPayment(vehicle.id);
				// SendMessage calls the named method on the object's components, delivering the
				// finished-video callback by name as the bridge would.
				GameObject.Find("AdvertisementManager").SendMessage("WatchVideoFinishCallBackPersonOrCar");
			}
			finally
			{
				StoreManager.TransactionUpdateEvent -= onUpdate;
			}

			// Exactly one update arrives, marking the product Failed; neither an unlock nor a coin
			// change follows.
			Assert.Equal(new[] { vehicle.id + " Failed" }, updates);
			Assert.False(GameData.GetVehicleAvailable(vehicle.index));
			Assert.Equal(coins, GameData.GetTotalCoinCount());
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void AFadeOutEndsBlackAndSilentAndAFadeCutShortStillCallsBack()
		{
			// The fade's audio handling needs an AudioManager in the scene; the first fade is
			// asserted to end with listener volume 0.
			new GameObject("Audio").AddComponent<AudioManager>();
			GameObject go = new GameObject("Fader");
			Image image = go.AddComponent<Image>();
			Fader fader = go.AddComponent<Fader>();
			List<string> done = new List<string>();

			fader.FadeOut(0.1f, true, () => done.Add("out"));
			// RunUntil reports whether its condition was met within 100 frames, so a fade that
			// never finishes fails here.
			Assert.True(EngineLoop.RunUntil(() => done.Count > 0, 100));
			Assert.Equal(1f, image.color.a);
			Assert.Equal(0f, AudioListener.volume);

			// A screen switch that starts the next fade before this one ends still gets its callback.
			fader.FadeIn(1f, true, () => done.Add("in"));
			EngineLoop.RunFrames(5);
			fader.FadeOut(0.1f, false, () => done.Add("out2"));
			// The cut-short fade's callback has already run by the time FadeOut returns, before
			// the new fade's own callback.
			Assert.Equal(new[] { "out", "in" }, done);
			EngineLoop.RunUntil(() => done.Count > 2, 100);
			// Extra frames check that no callback fires a second time.
			EngineLoop.RunFrames(3);
			Assert.Equal(new[] { "out", "in", "out2" }, done);
			Assert.Empty(EngineLoop.Errors);
		}

		// LandingScreen locks the menu down to the tutorial's Play button until the player has travelled.
		[Theory]
		[InlineData(0f, false)]
		[InlineData(150f, true)]
		public void TheLandingScreenOffersOnlyPlayToANewPlayer(float travelled, bool unlocked)
		{
			GameData.Load();
			GameData.ResetSessionStats();
			// Banked through the session, so the totals are 0 and 150 metres for the two cases.
			GameData.travelledDistance = travelled;
			GameData.ApplySessionStats();
			GameObject root = new GameObject("Landing");
			// The screen is built inactive, so LandingScreen's setup runs on activation with every
			// child already in place.
			root.SetActive(false);
			Child(root.transform, "NotificationArea").AddComponent<NotificationArea>();
			Button empty = Child(root.transform, "ButtonRow/Start/Empty").AddComponent<Button>();
			Child(root.transform, "ButtonRow/Start/Empty/Icon").AddComponent<Image>();
			Child(root.transform, "ButtonRow/Start/Empty/Glow").AddComponent<TweenColor>();
			Button add = Child(root.transform, "ButtonRow/Start/Add").AddComponent<Button>();
			GameObject custom = Child(root.transform, "ButtonRow/Customization");
			GameObject hand = Child(root.transform, "ButtonRow/Start/Play/TutorialHand");
			// The hand starts hidden, so showing it for a new player must be the screen's doing.
			hand.SetActive(false);
			root.AddComponent<LandingScreen>();

			root.SetActive(true);

			Assert.Equal(unlocked, empty.interactable);
			Assert.Equal(unlocked, add.interactable);
			Assert.Equal(unlocked, custom.activeSelf);
			Assert.Equal(!unlocked, hand.activeSelf);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void EquippingABoughtPowerUpArmsItForTheRaceAndCountsItOut()
		{
			GameData.Load();
			// A shield pack bought in the IAP shop; no armour bought.
			GameData.ApplyConsumable("bk.shields.1");
			int shields = GameData.GetTotalShieldCount();
			int armor = GameData.GetTotalArmorCount();
			// Equipping arms the ability on the player vehicle held by GameManager, so that
			// vehicle must exist before the popup is used.
			Vehicle car = Car();
			GameObject root = new GameObject("PowerupSelectScreen");
			root.SetActive(false);
			// One item per ability in the popup's list, each with Shop, Use and Equipped options
			// and a count label.
			foreach (Vehicle.Ability ability in PowerupSelectPopup.powerupList)
			{
				// The Options children are the states in order: none left, available, equipped.
				string item = "Panel/Items/" + ability;
				Child(root.transform, item + "/Options/Shop").AddComponent<Button>();
				Child(root.transform, item + "/Options/Use").AddComponent<Button>();
				Child(root.transform, item + "/Options/Equipped");
				Child(root.transform, item + "/Icon/Count/Text").AddComponent<Text>();
			}
			Child(root.transform, "Panel/Done").AddComponent<Button>();
			Child(root.transform, "Panel").AddComponent<TweenScale>();
			Child(root.transform, "Dimmer").AddComponent<TweenColor>();
			PowerupSelectPopup popup = root.AddComponent<PowerupSelectPopup>();
			Transform shield = root.transform.Find("Panel/Items/Shield");

			popup.Show();
			// Armour shows its stock as "x" and the count; its Shop option is visible only when
			// none is left.
			Assert.Equal("x" + armor, root.transform.Find("Panel/Items/Armor/Icon/Count/Text").GetComponent<Text>().text);
			Assert.Equal(armor == 0, root.transform.Find("Panel/Items/Armor/Options/Shop").gameObject.activeSelf);
			Assert.True(shield.Find("Options/Use").gameObject.activeSelf);
			// Using one arms the shield for the race, takes one out of the displayed count and
			// swaps Use for Equipped.
			Click(shield, "Options/Use");

			Assert.True(car.abilityManager.IsIAPReady(Vehicle.Ability.Shield));
			Assert.Equal("x" + (shields - 1), shield.Find("Icon/Count/Text").GetComponent<Text>().text);
			Assert.True(shield.Find("Options/Equipped").gameObject.activeSelf);
			Assert.False(shield.Find("Options/Use").gameObject.activeSelf);

			// Reopened before the race, the equipped one is still counted out of the stock.
			root.SetActive(false);
			popup.Show();
			// Still one less than the stock: the armed shield stays counted out until the race
			// uses it.
			Assert.Equal("x" + (shields - 1), shield.Find("Icon/Count/Text").GetComponent<Text>().text);
			Assert.True(shield.Find("Options/Equipped").gameObject.activeSelf);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void TheSettingsTogglesSwitchAndAreKeptForTheNextLaunch()
		{
			BrakesGlobal.Create();
			new GameObject("Audio").AddComponent<AudioManager>();
			new GameObject("HUD").AddComponent<HUDManager>();
			GameObject root = new GameObject("SettingsScreen");
			root.SetActive(false);
			foreach (string button in new[] { "TopRow/Sound", "TopRow/Music" })
			{
				Child(root.transform, button + "/Off");
				Child(root.transform, button + "/On");
				Child(root.transform, button + "/Text").AddComponent<Text>();
			}
			foreach (string button in new[] { "TopRow/Sound", "TopRow/Music", "TopRow/Camera", "TopRow/Review", "TopRow/Review2", "BottomRow/RestorePurchases",
				"BottomRow/Credits", "Back", "BottomRow/DraranorButton", "BottomRow/Privacy" })
				Child(root.transform, button).AddComponent<Button>();
			Image camera = Child(root.transform, "TopRow/Camera/Image").AddComponent<Image>();
			foreach (string path in new[] { "PurchasesRestoredNote", "AdsRemoved", "StatsTicker", "AutoRecordButton" })
				Child(root.transform, path);
			Child(root.transform, "Version/Text").AddComponent<Text>();
			SettingsScreen settings = root.AddComponent<SettingsScreen>();
			// Two separate one-pixel sprites, told apart only by reference through Assert.Same.
			Sprite cockpit = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			Sprite thirdPerson = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
			// Slot 0 is the cockpit view and slot 1 the third-person view, matching the
			// CockpitView preference values 1 and 0 asserted below.
			settings.cameraPerspectiveBikes = new[] { cockpit, thirdPerson };
			root.SetActive(true);
			Assert.Same(thirdPerson, camera.sprite);

			Click(root.transform, "TopRow/Sound");
			Click(root.transform, "TopRow/Music");
			Click(root.transform, "TopRow/Camera");

			// Switching sound off leaves the listener at zero volume and shows the Off child.
			Assert.Equal(0f, AudioListener.volume);
			Assert.True(root.transform.Find("TopRow/Sound/Off").gameObject.activeSelf);
			Assert.False(root.transform.Find("TopRow/Music/On").gameObject.activeSelf);
			Assert.Same(cockpit, camera.sprite);
			Assert.Equal(1, PlayerPrefs.GetInt("CockpitView"));

			// The next launch's AudioManager reads the switches back; the screen shows them on opening.
			UnityEngine.Object.DestroyImmediate(AudioManager.instance.gameObject);
			new GameObject("Audio").AddComponent<AudioManager>();
			// Reopening the screen makes it read the switches and the camera preference again.
			root.SetActive(false);
			root.SetActive(true);
			Assert.False(AudioManager.instance.IsSoundEnabled());
			Assert.False(AudioManager.instance.IsMusicEnabled());
			Assert.True(root.transform.Find("TopRow/Music/Off").gameObject.activeSelf);
			Assert.Same(cockpit, camera.sprite);
			// Toggling back writes 0 and restores the third-person sprite.
			Click(root.transform, "TopRow/Camera");
			Assert.Same(thirdPerson, camera.sprite);
			Assert.Equal(0, PlayerPrefs.GetInt("CockpitView"));
			Assert.Empty(EngineLoop.Errors);
		}

		// The menu's pack screens as the HUD prefab holds them: AllPacksScreen opens its sibling PackScreen once.
		static AllPacksScreen Packs(Transform hud)
		{
			// The pack screen starts hidden, beside AllPacksScreen under the same HUD transform.
			GameObject pack = Child(hud, "PackScreen");
			pack.SetActive(false);
			foreach (string button in new[] { "Back", "Buy" })
				Child(pack.transform, button).AddComponent<Button>();
			foreach (string text in new[] { "Buy/BG/Text", "Savings", "Header/Text", "TransactionStatus/Text" })
				Child(pack.transform, text).AddComponent<Text>();
			Child(pack.transform, "BG").AddComponent<Image>();
			ScrollRect items = Child(pack.transform, "Items").AddComponent<ScrollRect>();
			// The ScrollRect's content is the grid under Viewport, and the viewport is the
			// content's parent.
			items.content = Child(pack.transform, "Items/Viewport/Content").AddComponent<RectTransform>();
			items.viewport = items.content.parent.gameObject.AddComponent<RectTransform>();
			items.content.gameObject.AddComponent<GridLayoutGroup>();
			pack.AddComponent<CanvasGroup>();
			pack.AddComponent<PackScreen>();
			// AllPacksScreen is added last, so its sibling PackScreen and that screen's children
			// already exist when it starts on an active parent.
			return Child(hud, "AllPacksScreen").AddComponent<AllPacksScreen>();
		}

		// The "part of a pack" notes name the first pack still offering the item; a pack all owned is not offered.
		[Fact]
		public void AnItemIsOfferedInTheFirstPackNotYetOwned()
		{
			GameData.Load();
			BrakesGlobal.Create();
			AllPacksScreen packs = Packs(new GameObject("HUD").transform);

			// The chef costume is offered in the starter pack and the digger in the desert pack;
			// the cart belongs to no pack, giving an empty string.
			Assert.Equal("bk.pack.starter", packs.GetPackID("bk.phil.chef"));
			Assert.Equal("bk.pack.desert", packs.GetPackID("bk.digger"));
			Assert.Equal(string.Empty, packs.GetPackID("bk.cart"));

			// With only the scooter owned, the starter pack still has the chef to offer.
			GameData.SetVehicleUnlocked(VehicleInfoSet.instance.GetIndex("bk.scooter"));
			Assert.Equal("bk.pack.starter", packs.GetPackID("bk.phil.chef"));
			GameData.SetCostumeUnlocked(CostumeInfoSet.instance.GetIndex("bk.phil.chef"));
			// With the chef unlocked as well, the starter pack has nothing left to offer, so no
			// pack is named.
			Assert.Equal(string.Empty, packs.GetPackID("bk.phil.chef"));
			// A pack inside a pack is no item of its own: the desert pack is still offered for its car.
			Assert.Equal("bk.pack.desert", packs.GetPackID("bk.digger"));
			Assert.Empty(EngineLoop.Errors);
		}

		// The HUD's always-on overlay (CommonScreen) as its prefab holds it.
		static void Common()
		{
			Transform common = new GameObject("CommonScreen").transform;
			// Inactive while built, so CommonScreen starts only at the final SetActive(true), when
			// all its children exist.
			common.gameObject.SetActive(false);
			common.gameObject.AddComponent<Animator>();
			foreach (string text in new[] { "DriverDistance", "Distance", "ChallengeDistance", "CoinRoot/Coin/Text", "CrashEffectName/Text", "Feedback/Text" })
				Child(common, text).AddComponent<Text>();
			Child(common, "CrashEffectUI/TimerUI/Timer").AddComponent<Image>();
			Child(common, "CrashEffectUI/EffectIcon").AddComponent<Image>();
			Child(common, "CrashEffectUI").AddComponent<RectTransform>();
			Child(common, "CoinRoot").AddComponent<Animator>();
			Child(common, "CoinRoot/CoinGlow");
			Child(common, "CrashEffectName").AddComponent<Animator>();
			Child(common, "Feedback").AddComponent<Animator>();
			common.gameObject.AddComponent<CommonScreen>();
			common.gameObject.SetActive(true);
		}

		[Fact]
		public void TheFirstCoinPresentPays200AndOffersThePrize()
		{
			GameData.Load();
			BrakesGlobal.Create();
			int coins = GameData.GetTotalCoinCount();
			// Precondition: no present has been collected yet, so this is the first.
			Assert.Equal(0, GameData.GetPresentsCollected());
			new GameObject("Audio").AddComponent<AudioManager>();
			new GameObject("Fader").AddComponent<Image>().gameObject.AddComponent<Fader>();
			Car();
			Common();
			new GameObject("CoinBlinger").AddComponent<RectTransform>().gameObject.AddComponent<CoinBlinger>();

			// The present prefab: its animation's event reaches the screen through AE_SendMessage.
			GameObject prefabs = new GameObject("Prefabs");
			// The present template stays inactive under Prefabs, so it never runs as a scene
			// object itself.
			prefabs.SetActive(false);
			GameObject present = Child(prefabs.transform, "Present");
			Child(present.transform, "Audio").AddComponent<AudioSource>();
			Child(present.transform, "Box").AddComponent<Animator>();
			Child(present.transform, "Box").AddComponent<AE_SendMessage>();

			GameObject hudGo = new GameObject("HUD");
			// The HUD's screens are created hidden by name before HUDManager is added.
			foreach (string name in new[] { "StartScreen", "GameOverScreen", "PrizeScreen", "PresentCollectScreen" })
				Child(hudGo.transform, name).SetActive(false);
			Transform screen = hudGo.transform.Find("PresentCollectScreen");
			Child(screen, "RewardBanner/Root/Text").AddComponent<Text>();
			Child(screen, "RewardBanner").SetActive(false);
			Child(screen, "PrizeBanner/Root/Button").AddComponent<Button>();
			Child(screen, "PrizeBanner").SetActive(false);
			Child(screen, "OpenPresent").AddComponent<Button>();
			Child(screen, "BlingPoint");
			Child(screen, "Coin/Text").AddComponent<Text>();
			Child(screen, "Coin").AddComponent<OscillatingMover>();
			// The screen is given the inactive present template as the object it shows.
			screen.gameObject.AddComponent<CoinPresentScreen>().coinPresentObj = present;
			HUDManager hud = hudGo.AddComponent<HUDManager>();

			// HUDManager.GoToEndScreen once the present's time has come.
			hud.GoToScreen(HUDManager.Screen.PresentCollect);
			Click(screen, "OpenPresent");
			// FindObjectsOfType skips inactive objects, so the template is not returned; the relay
			// with a reciever set is the one chosen.
			AE_SendMessage relay = Array.Find(UnityEngine.Object.FindObjectsOfType<AE_SendMessage>(), r => r.reciever != null);
			// Forwards the animation's OpenPresent event, which pays out the present.
			relay.SendMessageToReciever("OpenPresent");

			Assert.Equal(coins + 200, GameData.GetTotalCoinCount());
			Assert.Equal(1, GameData.GetPresentsCollected());
			// Collecting restarts the present timer at about six hours.
			Assert.InRange(GameData.TimeToNextPresent().TotalHours, 5.9, 6.0);
			Assert.Equal("200", screen.Find("Coin/Text").GetComponent<Text>().text);
			Assert.True(screen.Find("PrizeBanner").gameObject.activeSelf);
			// Accepting the prize banner moves the HUD to the prize screen.
			Click(screen, "PrizeBanner/Root/Button");
			Assert.Equal(HUDManager.Screen.Prize, hud.GetCurrentScreen());
			// The reload shows that the collected count was saved.
			GameData.Load();
			Assert.Equal(1, GameData.GetPresentsCollected());
			Assert.Empty(EngineLoop.Errors);
		}

		// The splash's tap (EnterMain) opens the main menu for a returning player and the landing page for a new one.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void LeavingTheSplashOpensTheLandingPageOrTheMenu(bool firstRunComplete)
		{
			GameData.Load();
			BrakesGlobal.Create();
			// Only a returning player has the first-run flag; a new player leaves the splash for
			// the landing page.
			if (firstRunComplete)
				GameData.SetFlag(GameData.GameFlag.FirstRunComplete);
			new GameObject("Audio").AddComponent<AudioManager>();
			new GameObject("Fader").AddComponent<Image>().gameObject.AddComponent<Fader>();
			Car();
			Common();
			GameObject canvas = new GameObject("Canvas");
			Child(canvas.transform, "DynamicDialog/Dialog/Options");
			// A dialog the start screen can find in the canvas, with an options row but no option
			// slots.
			Child(canvas.transform, "DynamicDialog").AddComponent<PopupDialog>();
			Transform hud = Child(canvas.transform, "HUD").transform;
			// The pack screens are placed in the same HUD as the start screen.
			Packs(hud);
			GameObject root = Child(hud, "StartScreen");
			root.SetActive(false);
			foreach (string button in new[] { "Landing/Play", "Splash/TapIcon/ControllerButton", "Main/SettingsButton", "Main/IAPShopButton", "Main/CompassButton",
				"Main/ButtonRow/Garage/Play", "Main/ButtonRow/Start2/Play" })
				Child(root.transform, button).AddComponent<Button>();
			foreach (string path in new[] { "Splash/BikesLogos/LandscapeLogo", "Main/Logos/Bikes/LandscapeLogo", "Main/GPGS", "Main/AutoRecordButton",
				"Main/ButtonRow/Customization", "Main/ButtonRow/Start" })
				Child(root.transform, path);
			Child(root.transform, "Splash/Present/Text").AddComponent<Text>();
			Child(root.transform, "Main/NotificationArea").AddComponent<NotificationArea>();
			root.AddComponent<Animator>();
			StartScreen start = root.AddComponent<StartScreen>();
			// Assigned before activation, so the start screen has its challenge screen when it
			// opens.
			start.challengeScreen = new GameObject("ChallengeScreen").AddComponent<ChallengeScreen>();
			hud.gameObject.AddComponent<HUDManager>();

			// Activation runs the start screen's opening, which may already leave the splash
			// without EnterMain.
			root.SetActive(true);
			// Once the splash has been left, later loads in the session skip it on their own.
			if (root.transform.Find("Splash").gameObject.activeSelf)
				start.EnterMain();

			// Either way the splash ends hidden, and exactly one of Main or Landing is shown,
			// depending on the flag.
			Assert.False(root.transform.Find("Splash").gameObject.activeSelf);
			Assert.Equal(firstRunComplete, root.transform.Find("Main").gameObject.activeSelf);
			Assert.Equal(!firstRunComplete, root.transform.Find("Landing").gameObject.activeSelf);
			Assert.Empty(EngineLoop.Errors);
		}
	}
}

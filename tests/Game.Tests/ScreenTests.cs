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
		// The named child path under root, made as the prefab holds it; returns its last object.
		static GameObject Child(Transform root, string path)
		{
			foreach (string name in path.Split('/'))
			{
				Transform next = root.Find(name);
				if (next == null)
				{
					next = new GameObject(name).transform;
					next.SetParent(root);
				}
				root = next;
			}
			return root.gameObject;
		}

		[Fact]
		public void BuysAVehicleWithCoinsAndEquipsIt()
		{
			GameData.Load();
			VehicleInfo vehicle = VehicleInfoSet.instance.GetData("bk.digger");
			Assert.False(GameData.GetVehicleAvailable(vehicle.index));
			GameData.AddPresentCoins(vehicle.GetCoinsCost());
			int coins = GameData.GetTotalCoinCount();

			// VehicleScreen.CoinsForProductTransaction once its balance check passes.
			GameData.SpendCoinsOnProduct(vehicle.GetCoinsCost());
			GameData.SetVehicleUnlocked(vehicle.index);
			GameData.AddCoinsByCoinsForCars(vehicle.bonusCoins);
			GameData.SetVehicle(vehicle.index);
			GameData.Save(false);

			GameData.Load();
			Assert.Equal(vehicle.index, GameData.GetVehicle());
			Assert.Equal(coins - vehicle.GetCoinsCost() + vehicle.bonusCoins, GameData.GetTotalCoinCount());
		}

		[Fact]
		public void EquipsACostume()
		{
			GameData.Load();
			CostumeItemInfo costume = CostumeInfoSet.instance.GetData("bk.phil.chef");
			GameData.SetCostumeUnlocked(costume.index);

			// CostumeScreen.OnEquipClicked.
			Assert.True(GameData.GetCostumeAvailable(costume.index));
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
			root.SetActive(false);

			List<string> ran = new List<string>();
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
			dialog.Show(popup, result => answer = result);

			Assert.True(dialog.active);
			Assert.Equal("News", root.transform.Find("Dialog/Header/Text").GetComponent<Text>().text);
			Assert.Equal("Go", root.transform.Find("Dialog/Options/Option1/Text").GetComponent<Text>().text);
			Assert.False(root.transform.Find("Dialog/Options/Option2").gameObject.activeSelf);
			root.transform.Find("Dialog/Options/Option1").GetComponent<Button>().OnPointerClick(null);

			Assert.Equal(new[] { "Go", "close" }, ran);
			Assert.Equal(1, answer);
			Assert.False(dialog.active);
			Assert.False(PopupDialog.anInstanceIsActive);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void AMapMilestoneIsReachedAtItsDistance()
		{
			GameData.Load();
			GameData.ResetSessionStats();
			float applied = GameData.GetAppliedDistanceTotal();
			// WorldMap.ShowSessionProgress looks up the next milestone from the applied distance, and
			// WorldMap.Setup places each road's markers between its two locations.
			MapMilestone milestone = MapMilestoneInfoSet.instance.GetNextMilestone(applied);
			ThemeMapDatabase.MapLocation[] locations = ThemeMapDatabase.instance.GetAllValidLocations();
			Assert.Contains(milestone, MapMilestoneInfoSet.instance.GetMilestonesInRange(locations[0].unlockDistance, locations[1].unlockDistance));

			// One run stops a metre short, the next ends on it; the game over screen banks each run.
			foreach (float run in new float[] { milestone.unlockDistance - applied - 1f, 1f })
			{
				Assert.Same(milestone, MapMilestoneInfoSet.instance.GetNextMilestone(GameData.GetTravelledDistanceTotal()));
				GameData.travelledDistance = run;
				GameData.ApplySessionStats();
				GameData.ResetSessionStats();
			}

			float travelled = GameData.GetTravelledDistanceTotal();
			Assert.True(travelled >= milestone.unlockDistance);
			Assert.NotSame(milestone, MapMilestoneInfoSet.instance.GetNextMilestone(travelled));
		}

		[Fact]
		public void ATimedDialogAnswersMinusOneWhenItsTimeRunsOutWhilePaused()
		{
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
			Time.timeScale = 0f;
			dialog.Show(null, "Revive?", null, false, answers.Add, 2f, "Yes", "No");
			EngineLoop.RunUntil(() => Time.unscaledTime >= 1.9f, 1000);
			Assert.Empty(answers);
			EngineLoop.RunUntil(() => answers.Count > 0, 100);
			EngineLoop.RunFrames(5);

			Assert.Equal(new[] { -1 }, answers);
			Assert.InRange(Time.unscaledTime, 2f, 2.2f);
			Assert.False(dialog.active);
			Assert.Empty(EngineLoop.Errors);
		}

		[Fact]
		public void TheCoinBalanceIsEarningsLessSpendingAndSurvivesAReload()
		{
			GameData.Load();
			GameData.ResetSessionStats();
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
			Assert.Equal(expected, GameData.GetTotalCoinCount());
			GameData.Save();
			GameData.Load();
			Assert.Equal(expected, GameData.GetTotalCoinCount());
		}

		// Only coin-purchasable vehicles show the coin button; the price comes from the tier.
		[Theory]
		[InlineData("bk.cart", 500, false)]
		[InlineData("bk.scooter", 1000, false)]
		[InlineData("bk.digger", 2000, true)]
		public void AVehiclesCoinPriceFollowsItsTier(string id, int cost, bool forCoins)
		{
			VehicleInfo vehicle = VehicleInfoSet.instance.GetData(id);
			Assert.Equal(cost, vehicle.GetCoinsCost());
			Assert.Equal(forCoins, vehicle.GetCanPurchaseWithCoins());
		}

		[Fact]
		public void EquippingALockedItemFallsBackToTheDefault()
		{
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
			EngineLoop.Frame();
			VehicleInfo vehicle = VehicleInfoSet.instance.GetData("bk.scooter");
			int coins = GameData.GetTotalCoinCount();

			List<string> updates = new List<string>();
			StoreManager.TransactionUpdateHandler onUpdate = (id, state) => updates.Add(id + " " + state);
			StoreManager.TransactionUpdateEvent += onUpdate;
			try
			{
				// VehicleScreen.OnCashBuyClicked: the store is asked after the rewarded video, which
				// the bridge reports finished; the store then answers unpaid.
				StoreManager.RequestProductPayment(vehicle.id);
				GameObject.Find("AdvertisementManager").SendMessage("WatchVideoFinishCallBackPersonOrCar");
			}
			finally
			{
				StoreManager.TransactionUpdateEvent -= onUpdate;
			}

			Assert.Equal(new[] { vehicle.id + " Failed" }, updates);
			Assert.False(GameData.GetVehicleAvailable(vehicle.index));
			Assert.Equal(coins, GameData.GetTotalCoinCount());
			Assert.Empty(EngineLoop.Errors);
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The data jobs: the save game's rules (presents, prize pool, trial, banked run stats), the
	/// catalogues and the map database as the map asks them, the missions screen and its button,
	/// translated labels, the secret prize and a leaderboard row.
	/// </summary>
	public class DataTests : EngineTest
	{
		// Game over banks the run (GameOverScreen), then the next run starts from zero.
		static void BankRun(float distance)
		{
			GameData.ResetSessionStats();
			GameData.travelledDistance = distance;
			GameData.ApplySessionStats();
			GameData.ResetSessionStats();
		}

		// What the splash screen starts before any screen: the save, then the services.
		static void Boot()
		{
			GameData.Load();
			BrakesGlobal.Create();
			EngineLoop.Frame();
		}

		// The first present is due at once, the next six hours after; the seasonal one once a
		// day. Both survive a restart.
		[Fact]
		public void PresentsAreTimedAndTheTimerSurvivesARestart()
		{
			GameData.Load();
			Assert.Equal(TimeSpan.Zero, GameData.TimeToNextPresent());
			Assert.True(GameData.EligibleForPresentForSeason());

			GameData.SetPresentCollected();
			GameData.SetPresentForSeasonCollected();
			Assert.True(GameData.Save(true));
			GameData.Load();

			Assert.InRange(GameData.TimeToNextPresent().TotalHours, 5.99, 6.0);
			Assert.False(GameData.EligibleForPresentForSeason());
			Assert.Equal(1, GameData.GetPresentsForSeasonCollectedStreak());
		}

		// The prize pool holds neither the default, a special, an owned nor the driven item.
		[Fact]
		public void ThePrizePoolHoldsOnlyUnownedPlainItems()
		{
			GameData.Load();
			Assert.Equal(new[] { "bk.scooter" }, GameData.GetEligiblePrizeCars().Select(v => v.id));
			Assert.Equal(new[] { "bk.phil.chef" }, GameData.GetEligiblePrizeCostumes().Select(c => c.GetId()));
			Assert.Equal("33%", GameData.VehiclesOwnedPercentage());

			GameData.SetVehicleUnlocked(VehicleInfoSet.instance.GetIndex("bk.scooter"));
			GameData.SetCostumeUnlocked(CostumeInfoSet.instance.GetIndex("bk.phil.chef"));

			Assert.Empty(GameData.GetEligiblePrizeCars());
			Assert.Empty(GameData.GetEligiblePrizeCostumes());
			Assert.Equal("67%", GameData.VehiclesOwnedPercentage());
			Assert.Equal("100%", GameData.CostumesOwnedPercentage());
		}

		// The trial offer is switched off: accepting one drives nothing and spends no trial run.
		[Fact]
		public void ATrialVehicleIsNeverDriven()
		{
			GameData.Load();
			int digger = VehicleInfoSet.instance.GetIndex("bk.digger");

			// VehicleTrialScreen's accept button.
			GameData.ActivateTrial(digger);
			BankRun(100f);

			Assert.False(GameData.IsTrial());
			Assert.Equal(GameData.DEFAULT_VEHICLE, GameData.GetVehicle());
			Assert.Equal(3, GameData.GetTrialRunsRemaining());
		}

		// A revive takes the run's distance back out of the total and carries it on, so the run
		// is banked once; the best run is kept beside the total.
		[Fact]
		public void ARevivedRunIsBankedOnce()
		{
			GameData.Load();
			BankRun(300f);
			BankRun(200f);

			// GameOverScreen.Revive, then the revived run goes on to 250 m before game over.
			GameData.Revive(200f);
			Assert.Equal(200f, GameData.travelledDistance);
			GameData.travelledDistance = 250f;
			GameData.ApplySessionStats();

			Assert.Equal(550f, GameData.GetTravelledDistanceTotal());
			Assert.Equal(300f, GameData.GetTravelledDistanceMax());
		}

		// The map's location menu lists the location's free item first, then its own set; the
		// extras button (-1) lists owned items from sets past the last unlocked location.
		[Theory]
		[InlineData(1, "bk.scooter,bk.digger", "bk.anita.default,bk.phil.chef")]
		[InlineData(-1, "bk.digger", "bk.phil.chef")]
		public void AMapLocationListsItsItems(int location, string vehicles, string costumes)
		{
			GameData.Load();
			GameData.SetVehicleUnlocked(VehicleInfoSet.instance.GetIndex("bk.digger"));
			GameData.SetCostumeUnlocked(CostumeInfoSet.instance.GetIndex("bk.phil.chef"));

			// WorldMap.OpenMapLocation.
			Assert.Equal(vehicles, string.Join(",", VehicleInfoSet.instance.GetThemeLocationVehicles(location).Select(v => v.id)));
			Assert.Equal(costumes, string.Join(",", CostumeInfoSet.instance.GetThemeLocationCostumes(location).Select(c => c.GetId())));
		}

		// Forest is the start, the desert opens at 1000 m; the forest's secret-prize chance follows
		// its curve (0.1 at 0 m, 0.5 at 1000 m) until the desert is reached.
		[Theory]
		[InlineData(500f, 0, 500f, 0.3f)]
		[InlineData(1000f, 1, 0f, 0.5f)]
		public void TheDistanceTravelledUnlocksMapLocations(float travelled, int lastUnlocked, float toNext, float forestChance)
		{
			GameData.Load();
			BankRun(travelled);

			ThemeMapDatabase map = ThemeMapDatabase.instance;
			Assert.Equal(lastUnlocked, map.GetIndexOfLastUnlockedTheme());
			Assert.Equal(toNext, map.GetDistanceToNextTheme());
			Assert.Equal(forestChance, map.GetSecretUnlockChance(0), 3);
		}

		// A location offers its secret prize until the player owns it; shooting the balloon
		// collects it (and blows up the car), and the end screen takes it once.
		[Fact]
		public void ASecretPrizeIsCollectedOnceAndOfferedUntilOwned()
		{
			GameData.Load();
			Assert.True(ThemeMapDatabase.instance.ThemeEligibleForSecretPrize(0));
			GameObject manager = new GameObject("GameManager");
			manager.SetActive(false);
			GameManager.instance = manager.AddComponent<GameManager>();
			GameObject car = new GameObject("Car", typeof(Rigidbody));
			GameManager.instance.playerVehicle = car.AddComponent<Vehicle>();

			// SpecialPrize.OnShot / OnDestruct.
			SpecialPrize.SetCollectedPrize();

			Assert.True(car.GetComponent<Rigidbody>().velocity.y > 0f);
			Assert.True(SpecialPrize.GetCollectedPrize());
			Assert.False(SpecialPrize.GetCollectedPrize());
			// The gift screen grants the location's secret, a costume here.
			GameData.SetCostumeUnlocked(CostumeInfoSet.instance.GetIndex(ThemeMapDatabase.instance.content[0].secretIDs[0]));
			Assert.False(ThemeMapDatabase.instance.ThemeEligibleForSecretPrize(0));
		}

		// The HUD with the start screen and the missions screen as its prefab holds it (switched
		// off), the missions button on the start screen; after the splash's boot.
		static HUDManager MissionsScene(out GameObject button)
		{
			Boot();
			GameObject hudGo = new GameObject("HUD");
			Child(hudGo.transform, "StartScreen");
			GameObject screen = Child(hudGo.transform, "MissionsScreen");
			screen.SetActive(false);
			Child(screen.transform, "Back").AddComponent<Button>();
			Child(screen.transform, "Scrollview").AddComponent<ScrollRect>();
			Transform content = Child(screen.transform, "Scrollview/Viewport/Content").AddComponent<RectTransform>();
			GameObject item = Child(content, "Item");
			foreach (string text in new[] { "Text/Name", "Text/Description", "Progress/Text" })
				Child(item.transform, text).AddComponent<Text>();
			Child(item.transform, "Icon").AddComponent<Image>();
			Child(item.transform, "Progress/Color/Fill").AddComponent<Image>();
			item.AddComponent<MissionStub>();
			Child(screen.transform, "MissionsCompleteDialog").AddComponent<PopupDialog>().gameObject.SetActive(false);
			Child(screen.transform, "MissionRewardPopup/Dialog/Options");
			Child(screen.transform, "MissionRewardPopup").AddComponent<PopupDialog>().gameObject.SetActive(false);
			foreach (string text in new[] { "Header/Rewards/Coins/Text", "Header/Rewards/Miles/Text", "Header/Info/Progress/Text",
				"Header/Info/Timer/Time", "Header/Info/Timer/Title" })
				Child(screen.transform, text).AddComponent<Text>();
			Child(screen.transform, "Header/Info/Progress/Bars/Bar/On").AddComponent<Image>();
			screen.AddComponent<MissionScreen>();
			HUDManager hud = hudGo.AddComponent<HUDManager>();

			button = Child(hudGo.transform, "StartScreen/MissionButton");
			Child(button.transform, "Counter/Text").AddComponent<Text>();
			Child(button.transform, "Prize");
			Child(button.transform, "New");
			button.AddComponent<MissionButton>();
			EngineLoop.Frame();
			return hud;
		}

		// A run from the start screen, ended by the game over screen.
		static void MissionRun(HUDManager hud, float distance, int flips, int coins)
		{
			hud.GoToScreen(HUDManager.Screen.Start);
			MissionsSystem.StartRound();
			GameData.ResetSessionStats();
			GameData.travelledDistance = distance;
			GameData.carFlips = flips;
			for (int i = 0; i < coins; i++)
				GameData.AddCollectedCoin();
			MissionsSystem.EndRound();
		}

		[Fact]
		public void TheMissionsScreenListsTheAssignedMissionsAndTheirProgress()
		{
			GameObject button;
			HUDManager hud = MissionsScene(out button);
			Transform screen = hud.transform.Find("MissionsScreen");
			Assert.True(button.transform.Find("New").gameObject.activeSelf);

			// The first visit assigns the day's missions and offers the reward for finishing them.
			hud.GoToScreen(HUDManager.Screen.Missions);
			EngineLoop.Frame();
			Assert.Equal("0/2", screen.Find("Header/Info/Progress/Text").GetComponent<Text>().text);
			Assert.StartsWith("23:59:", screen.Find("Header/Info/Timer/Time").GetComponent<Text>().text);
			Assert.True(screen.Find("Header/Rewards/Coins").gameObject.activeInHierarchy);

			MissionRun(hud, 250f, 1, 50);
			Assert.True(button.transform.Find("Counter").gameObject.activeSelf);
			Assert.Equal("2", button.GetComponentInChildren<Text>().text);

			hud.GoToScreen(HUDManager.Screen.Missions);
			EngineLoop.Frame();
			Dictionary<string, string> progress = new Dictionary<string, string> { { "ride500", "50%" }, { "coins100", "50%" }, { "flips3", "33%" } };
			MissionStub[] rows = screen.Find("Scrollview/Viewport/Content").GetComponentsInChildren<MissionStub>();
			Assert.Equal(2, rows.Length);
			foreach (MissionStub row in rows)
			{
				Assert.Equal(Translation.Get("ach." + row.id_ + ".title"), row.transform.Find("Text/Name").GetComponent<Text>().text);
				Assert.Equal(progress[row.id_], row.transform.Find("Progress/Text").GetComponent<Text>().text);
			}
			Assert.Empty(EngineLoop.Errors);
		}

		// Finishing all the day's missions owes the offered reward (the button shows the prize);
		// the screen asks, and claiming pays it once.
		[Fact]
		public void FinishingTheDaysMissionsOwesARewardTheScreenPaysOnClaim()
		{
			GameObject button;
			HUDManager hud = MissionsScene(out button);
			hud.GoToScreen(HUDManager.Screen.Missions);
			EngineLoop.Frame();

			MissionRun(hud, 600f, 3, 100);
			Assert.True(MissionsSystem.RewardOwed());
			Assert.True(button.transform.Find("Prize").gameObject.activeSelf);

			int coins = GameData.GetTotalCoinCount();
			hud.GoToScreen(HUDManager.Screen.Missions);
			PopupDialog claim = hud.transform.Find("MissionsScreen/MissionsCompleteDialog").GetComponent<PopupDialog>();
			Assert.True(claim.gameObject.activeSelf);
			claim.DismissWithResult(1);

			Assert.False(MissionsSystem.RewardOwed());
			Assert.Equal(coins + 100, GameData.GetTotalCoinCount());
			hud.GoToScreen(HUDManager.Screen.Start);
			Assert.False(button.transform.Find("Prize").gameObject.activeSelf);
			Assert.Empty(EngineLoop.Errors);
		}

		// A label shows its key's text in the device language, or the key where none is shipped.
		[Theory]
		[InlineData("common.shop", "Shop")]
		[InlineData("common.nosuchkey", "common.nosuchkey")]
		public void ALabelShowsItsTranslation(string key, string shown)
		{
			Boot();
			GameObject label = new GameObject("Label");
			Text text = label.AddComponent<Text>();
			label.AddComponent<TranslationText>().key = key;
			EngineLoop.Frame();

			Assert.Equal(shown, text.text);
		}

		// A leaderboard row from the server's score entry: the score is in millimetres, the rank
		// zero-based, theme -1 a random one.
		[Theory]
		[InlineData(0, 12345, -1, "1.", "12m", "Random")]
		[InlineData(9, 999, 1, "10.", "0m", "Desert")]
		public void ALeaderboardRowShowsAScoreEntry(int rank, int score, int theme, string rankText, string distance, string themeName)
		{
			Boot();
			GameObject row = new GameObject("Entry");
			Child(row.transform, "SocialButton").AddComponent<Button>();
			foreach (string text in new[] { "Name", "Rank", "Distance" })
				Child(row.transform, text).AddComponent<Text>();
			ReplayMetaData replay = new ReplayMetaData();
			replay.Parse(rank, new Dictionary<string, object>
			{
				{ "_id", "r1" }, { "data", "http://127.0.0.1:9/r1" }, { "user", new Dictionary<string, object> { { "name", "Ann" } } },
				{ "score", (long)score }, { "theme", (long)theme }, { "vehicle", 1L }, { "driver", 0L }, { "costume", 2L },
			});

			row.AddComponent<LeaderboardEntry>().Setup(replay);

			Assert.Equal("Ann", row.transform.Find("Name").GetComponent<Text>().text);
			Assert.Equal(rankText, row.transform.Find("Rank").GetComponent<Text>().text);
			Assert.Equal(distance, row.transform.Find("Distance").GetComponent<Text>().text);
			Assert.Equal(themeName, replay.GetTheme());
			Assert.Equal(VehicleInfoSet.instance.data[1].label, replay.GetVehicle());
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The services' jobs: the save game, the signed cloud config, missions, seasons, offers, the
	/// leaderboard and the store. Each starts as the game does: the save is loaded, then BrakesGlobal
	/// (what Splash creates) starts the services.
	/// </summary>
	public class ServiceTests : EngineTest
	{
		string SavePath(string ext)
		{
			return Path.Combine(dataDir, "persistent", "savegame" + ext);
		}

		static void Boot()
		{
			GameData.Load();
			BrakesGlobal.Create();
			EngineLoop.Frame();
		}

		[Fact]
		public void SavesProgressAndReadsItBack()
		{
			Assert.False(GameData.Load());
			Assert.True(GameData.IsNewSaveGame());
			GameData.AddCoinsByAd(120);
			GameData.SetVehicleUnlocked(2);
			GameData.SetVehicle(2);

			// The write runs on a worker thread; the load waits for it.
			Assert.True(GameData.Save());

			Assert.True(GameData.Load());
			Assert.False(GameData.IsNewSaveGame());
			Assert.Equal(120, GameData.GetCoinEarnTotal());
			Assert.Equal(2, GameData.GetVehicle());
		}

		// Two saves leave the newer in .dat and the older in .old; a crash between writing .tmp and
		// moving it into place leaves the newer in .tmp.
		[Theory]
		[InlineData("cut", true, 100)]
		[InlineData("newer version", true, 100)]
		[InlineData("crash", true, 200)]
		[InlineData("gone", false, 0)]
		public void LoadFallsBackToABackup(string damage, bool loaded, int coins)
		{
			GameData.Load();
			GameData.AddCoinsByAd(100);
			Assert.True(GameData.Save(true));
			GameData.AddCoinsByAd(100);
			Assert.True(GameData.Save(true));

			string dat = SavePath(".dat");
			byte[] bytes = File.ReadAllBytes(dat);
			switch (damage)
			{
				case "cut":
					File.WriteAllBytes(dat, bytes[..(bytes.Length / 2)]);
					break;
				case "newer version":
					bytes[6] = 30;
					File.WriteAllBytes(dat, bytes);
					break;
				case "crash":
					File.Move(dat, SavePath(".tmp"));
					break;
				case "gone":
					File.Delete(dat);
					File.Delete(SavePath(".old"));
					break;
			}

			Assert.Equal(loaded, GameData.Load());
			Assert.Equal(!loaded, GameData.IsNewSaveGame());
			Assert.Equal(coins, GameData.GetCoinEarnTotal());
		}

		// The signed form is the data, then a last line with the base64 signature; AppKey holds no
		// key, so no signature verifies.
		[Theory]
		[InlineData("{\"missionsConfig\":\"http://127.0.0.1:9/m.json\"}\nAAECAwQFBgcICQoLDA0ODw==")]
		[InlineData("{\"missionsConfig\":\"http://127.0.0.1:9/m.json\"}")]
		public void RefusesASignedConfig(string text)
		{
			CloudConfig config = new CloudConfig(text);

			Assert.False(config.valid);
			Assert.Null(config.missionsConfigUri);
		}

		[Fact]
		public void CompletesAMissionAndPaysItsReward()
		{
			Boot();
			List<MissionsSystem.CompletionStubContainer> completed = new List<MissionsSystem.CompletionStubContainer>();
			Action<MissionsSystem.CompletionStubContainer> onCompleted = completed.Add;
			MissionsSystem.onMissionCompleteNotification += onCompleted;
			try
			{
				// Completions an earlier test left waiting for a handler (a static queue) go first.
				MissionsSystem.DoPendingMissionCompletes();
				completed.Clear();
				MissionsSystem.RefreshActiveMissions(true);
				Assert.Equal(2, MissionsSystem.GetAssignedMissionsRemaining());

				// A run that meets every mission's stat: whichever two were assigned complete.
				MissionsSystem.StartRound();
				GameData.ResetSessionStats();
				GameData.travelledDistance = 600;
				GameData.carFlips = 3;
				for (int i = 0; i < 100; i++)
				{
					GameData.AddCollectedCoin();
				}
				MissionsSystem.EndRound();

				Assert.Equal(2, completed.Count);
				Assert.Equal(0, MissionsSystem.GetAssignedMissionsRemaining());

				// The rewards in missions.json: ride500 100 coins, flips3 50 coins, coins100 50 miles.
				Dictionary<string, int> coinRewards = new Dictionary<string, int> { { "ride500", 100 }, { "flips3", 50 }, { "coins100", 0 } };
				int coins = GameData.GetCoinEarnTotal();
				int expected = 0;
				foreach (MissionsSystem.CompletionStubContainer stub in completed)
				{
					stub.onComplete();
					expected += coinRewards[stub.id];
				}
				GameData.Load();
				Assert.Equal(coins + expected, GameData.GetCoinEarnTotal());
				Assert.Empty(EngineLoop.Errors);
			}
			finally
			{
				MissionsSystem.onMissionCompleteNotification -= onCompleted;
			}
		}

		// The missions user (stats, assigned missions) is saved at the round's end and read back when
		// the missions system next starts.
		[Fact]
		public void KeepsMissionProgressAcrossARestart()
		{
			Boot();
			MissionsSystem.RefreshActiveMissions(true);
			MissionsSystem.StartRound();
			GameData.ResetSessionStats();
			GameData.travelledDistance = 200;
			MissionsSystem.EndRound();
			EngineLoop.Frame();

			new GameObject("Missions").AddComponent<BrakesMissions>();

			long distance;
			Assert.True(MissionsSystem.Stats.TryGetValue("distance", out distance));
			Assert.Equal(200, distance);
			Assert.True(MissionsSystem.HasHadMissionsAssignedBefore());
			Assert.Equal(2, MissionsSystem.GetAssignedMissionsRemaining());
		}

		[Fact]
		public void RunsASeasonOnlyInsideItsDates()
		{
			GameData.Load();
			BrakesSeason christmas = new BrakesSeason();
			christmas.identifier = "Christmas";
			christmas.locationForSeasonId = "themename.desert";
			christmas.startDate = "01-12-16";
			christmas.endDate = "31-12-16";
			christmas.BuildSeason();
			Season season = christmas.season;

			// SeasonsBase.Update passes the clock's date; here the dates step through the span.
			season.Update(new DateTime(2016, 11, 30));
			Assert.False(season.active);
			Assert.False(GameData.GetVehicleUnlocked(44));

			// Starting it puts the player on its theme and its vehicle; ending it puts them back.
			season.Update(new DateTime(2016, 12, 1, 9, 0, 0));
			Assert.True(season.active);
			Assert.Equal(44, GameData.GetVehicle());
			Assert.Equal(1, ThemeInfo.GetThemePreference());

			season.Update(new DateTime(2017, 1, 1));
			Assert.False(season.active);
			Assert.Equal(0, GameData.GetVehicle());
			Assert.Equal(0, ThemeInfo.GetThemePreference());
		}

		// The first offer in the game's order whose condition holds is shown.
		[Theory]
		[InlineData(185, "offerwall.getcoins.1")]
		[InlineData(10, "offerwall.getcoins.2")]
		[InlineData(500, "offerwall.boostwithlives")]
		[InlineData(1500, "offerwall.spendcoins.1")]
		public void ShowsTheOfferWhoseConditionHolds(int coins, string head)
		{
			Boot();
			GameData.ResetSessionStats();
			GameData.AddCoinsByAd(coins);

			// The dialog as its prefab holds it: a PopupDialog with Dialog/Header and Dialog/Options.
			GameObject root = new GameObject("OfferDialog");
			root.AddComponent<PopupDialog>();
			GameObject dialog = new GameObject("Dialog");
			dialog.transform.SetParent(root.transform);
			GameObject header = new GameObject("Header");
			header.transform.SetParent(dialog.transform);
			Text headText = header.AddComponent<Text>();
			new GameObject("Options").transform.SetParent(dialog.transform);

			Assert.False(PopupDialog.anInstanceIsActive);
			Assert.True(BrakesOffers.ShowAnOffer(new DynamicDialog(root.transform), (text, timed) => { }, enable => { }));

			Assert.True(PopupDialog.anInstanceIsActive);
			Assert.Equal(Translation.Get(head), headText.text);
			EngineLoop.RunFrames(2);
			Assert.Empty(EngineLoop.Errors);
		}

		// GameOverScreen's report and its board button; the sign-in is refused, so Play Games answers
		// neither.
		[Fact]
		public void ReportsAScoreAndOpensTheBoardWithoutThrowing()
		{
			Boot();

			Exception thrown = Record.Exception(() =>
			{
				Stores.Leaderboards.ReportScore("failyleaderboard", 123456, true);
				Stores.Leaderboards.Show("failyleaderboard");
			});

			Assert.Null(thrown);
			EngineLoop.RunFrames(2);
			Assert.Empty(EngineLoop.Errors);
		}

		// A consumable is granted once: a restore finds nothing to grant again.
		[Fact]
		public void GrantsATestPaidConsumableAndSavesIt()
		{
			Boot();
			int coins = GameData.GetCoinEarnTotal();
			int armor = GameData.GetTotalArmorCount();
			int rockets = GameData.GetTotalRocketCount();

			Assert.Equal(PurchaseProcessingResult.Complete, StandardPurchasingModule.TestCompletePurchase("bk.coins.1"));
			Assert.Equal(PurchaseProcessingResult.Complete, StandardPurchasingModule.TestCompletePurchase("bk.powerpack.1"));
			bool? restored = null;
			StoreManager.RestorePurchases(result => restored = result);

			Assert.False(restored);
			GameData.Load();
			Assert.Equal(coins + 1000, GameData.GetCoinEarnTotal());
			Assert.Equal(armor + 2, GameData.GetTotalArmorCount());
			Assert.Equal(rockets + 2, GameData.GetTotalRocketCount());
		}

		// A grant whose save fails is taken back and the purchase left pending; the store retries it
		// a second later, and it is granted once the save works.
		[Fact]
		public void RetriesAPurchaseWhoseSaveFailed()
		{
			Boot();
			int coins = GameData.GetCoinEarnTotal();
			Directory.CreateDirectory(SavePath(".tmp"));

			Assert.Equal(PurchaseProcessingResult.Pending, StandardPurchasingModule.TestCompletePurchase("bk.coins.1"));
			Assert.Equal(coins, GameData.GetCoinEarnTotal());

			Directory.Delete(SavePath(".tmp"));
			Assert.True(EngineLoop.RunUntil(() => GameData.GetCoinEarnTotal() != coins, 600));
			EngineLoop.RunFrames(120);
			Assert.Equal(coins + 1000, GameData.GetCoinEarnTotal());
			GameData.Load();
			Assert.Equal(coins + 1000, GameData.GetCoinEarnTotal());
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The start: the host's scene 0 runs Splash's boot chain, which loads the save, starts the
	/// services and stops at the bundle config, whose signature AppKey (holding no key) refuses.
	/// </summary>
	public class BootTests : EngineTest
	{
		[Fact]
		public void BootLoadsTheSaveStartsTheServicesAndStopsAtTheRefusedConfig()
		{
			List<string> lines = new List<string>();
			Boot boot = new Boot();

			Assert.True(boot.Run(600, lines.Add));

			Assert.Equal(new[] { "save", "services" }, boot.stages.ToArray());
			Assert.True(boot.configRefused);
			Assert.IsType<NullReferenceException>(boot.stoppedBy);
			Assert.Contains(lines, line => line.StartsWith("bundle config refused"));
			Assert.Equal(-1, boot.sceneAskedFor);

			Assert.True(GameData.IsLoaded());
			Assert.NotNull(StoreManager.instance);
			Assert.NotNull(MissionsSystem.instance);
			Assert.NotNull(Gamepad.instance);
			Assert.NotNull(GameCenter_GPGSManager.instance);
			Assert.False(GameCenter_GPGSManager.UserSignedIn);

			// The launch report, made once the save is read, is written in this run's data folder.
			string log = File.ReadAllText(Path.Combine(dataDir, "persistent", "analytics.log"));
			Assert.Contains("coinsInBank", log);
		}
	}
}

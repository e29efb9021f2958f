using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in's state is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Each test starts on an empty engine with a data folder of its own; the config server's
	/// address points at this machine, where nothing answers.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		protected readonly string dataDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		protected EngineTest()
		{
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
			Environment.SetEnvironmentVariable("GAME_CONFIG_URI", "http://127.0.0.1:9/master.json");
			EngineLoop.Reset();
			Input.ResetInput();
		}

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			try { Directory.Delete(dataDir, true); } catch (IOException) { }
		}
	}
}

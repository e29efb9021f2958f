using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in's state is global, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Each test starts on an empty engine and an empty data folder (one folder for the run, as the
	/// game keeps its save path for the process); the config server's address points at this
	/// machine, where nothing answers.
	/// </summary>
	public abstract class EngineTest : IDisposable
	{
		static readonly string runDir = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		protected readonly string dataDir = runDir;

		protected EngineTest()
		{
			if (Directory.Exists(dataDir)) Directory.Delete(dataDir, true);
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataDir);
			Environment.SetEnvironmentVariable("GAME_CONFIG_URI", "http://127.0.0.1:9/master.json");
			EngineLoop.Reset();
			Input.ResetInput();
		}

		// The named child path under root, made where missing, as a prefab holds it; returns its last
		// object.
		protected static GameObject Child(Transform root, string path)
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

		public virtual void Dispose()
		{
			EngineLoop.Reset();
			// A load waits for the saves still queued on Persist's worker, so none lands in the
			// next test's folder.
			Persist.LoadDataOrBackup(Path.Combine(dataDir, "none"), null, null, null, false);
		}
	}
}

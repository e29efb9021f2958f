using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
	/// <summary>
	/// The network and platform jobs: analytics events, the HTTP download cache and requests, the
	/// version gate, server messages and notifications, the game-over offer slots, the post-run
	/// pop-up reward, the file cache and the pages opened in the browser. HTTP goes to a listener on
	/// this machine started by the test.
	/// </summary>
	public class NetworkTests : EngineTest
	{
		/// <summary>
		/// A local HTTP server on a free port; each request is answered by the test's handler on one
		/// worker thread. It records each request's If-None-Match and User-Agent.
		/// </summary>
		sealed class Server : IDisposable
		{
			readonly HttpListener listener = new HttpListener();
			public readonly string uri;
			public readonly List<string> validators = new List<string>();
			public string userAgent;

			public Server(Action<HttpListenerRequest, HttpListenerResponse> answer)
			{
				TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				int port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				uri = "http://127.0.0.1:" + port + "/";
				listener.Prefixes.Add(uri);
				listener.Start();
				Task.Run(() =>
				{
					while (listener.IsListening)
					{
						HttpListenerContext ctx;
						try { ctx = listener.GetContext(); }
						catch (Exception) { return; }
						lock (validators)
						{
							validators.Add(ctx.Request.Headers["If-None-Match"]);
							userAgent = ctx.Request.UserAgent;
						}
						try { answer(ctx.Request, ctx.Response); ctx.Response.Close(); }
						catch (Exception) { }
					}
				});
			}

			public int Count { get { lock (validators) return validators.Count; } }

			public void Dispose()
			{
				listener.Close();
			}
		}

		static void Boot()
		{
			GameData.Load();
			BrakesGlobal.Create();
			EngineLoop.Frame();
		}

		// Frames paced by the clock, so a request on the thread pool has time to answer before the
		// frame-counted timeout.
		static bool Pump(Func<bool> done)
		{
			DateTime end = DateTime.UtcNow.AddSeconds(10);
			while (!done() && DateTime.UtcNow < end)
			{
				EngineLoop.Frame();
				Thread.Sleep(1);
			}
			return done();
		}

		static string Fetch(DownloadCache cache, string uri)
		{
			string text = null;
			bool done = false;
			cache.FetchText(uri, t => { text = t; done = true; });
			Assert.True(Pump(() => done));
			return text;
		}

		// HUDManager reports each screen change: the time on the screen left goes to Google Analytics
		// and Unity Analytics; a change within a quarter second is not counted.
		[Fact]
		public void TheTimeSpentOnAScreenIsReportedWhenTheNextOpens()
		{
			Boot();
			string log = Path.Combine(dataDir, "persistent", "analytics.log");
			Thread.Sleep(300);
			Analytics.OpenScreen("net.A");
			int before = File.Exists(log) ? File.ReadAllLines(log).Length : 0;

			Thread.Sleep(300);
			Analytics.OpenScreen("net.B");
			Analytics.OpenScreen("net.C");

			string[] lines = File.ReadAllLines(log);
			Assert.Equal(before + 2, lines.Length);
			Assert.Equal("ga\tevent\t{\"category\":\"Screen\",\"action\":\"timeSpent\",\"label\":\"0 seconds\",\"value\":0}", lines[before]);
			Assert.Equal("unity\tScreen\t{\"timeSpent\":0}", lines[before + 1]);
		}

		// A fresh entry is served from disk without asking; an expired one is revalidated with its
		// ETag and a 304 serves the disk copy; a no-store answer is never kept.
		[Theory]
		[InlineData("public, max-age=600", 1, null)]
		[InlineData("max-age=0", 2, "\"v1\"")]
		[InlineData("no-store", 2, null)]
		public void TheDownloadCacheServesRevalidatesOrRefetches(string cacheControl, int requests, string lastValidator)
		{
			Boot();
			const string body = "{\"a\":1}";
			using (Server server = new Server((req, res) =>
			{
				res.Headers["Cache-Control"] = cacheControl;
				res.Headers["ETag"] = "\"v1\"";
				if (req.Headers["If-None-Match"] == "\"v1\"")
				{
					res.StatusCode = 304;
					return;
				}
				res.ContentType = "application/json";
				byte[] bytes = Encoding.UTF8.GetBytes(body);
				res.OutputStream.Write(bytes, 0, bytes.Length);
			}))
			{
				DownloadCache cache = new DownloadCache("net");
				string uri = server.uri + "a.json";

				Assert.Equal(body, Fetch(cache, uri));
				Assert.Equal(body, Fetch(cache, uri));

				Assert.Equal(requests, server.Count);
				Assert.Equal(lastValidator, server.validators[server.Count - 1]);
				Assert.Equal(cacheControl != "no-store", cache.GetFileInfo(uri, true) != null);
				Assert.StartsWith(Application.productName.Replace(" ", string.Empty) + "/", server.userAgent);
			}
		}

		// The replay upload's request object comes from the server's JSON; its timeout aborts a
		// request the server never answers, and the answer still comes back on the main thread.
		[Fact]
		public void ARequestTheServerNeverAnswersTimesOut()
		{
			Boot();
			using (Server server = new Server((req, res) => Thread.Sleep(3000)))
			{
				object json = MiniJSON.Json.Deserialize("{\"uri\":\"" + server.uri + "slow\",\"timeout\":1}");
				DraranorHttp answered = null;
				float start = Time.unscaledTime;

				DraranorHttp http = DraranorHttp.Request(json);
				http.onResponse = h => answered = h;

				Assert.True(Pump(() => answered != null));
				Assert.NotNull(answered.errorMessage);
				Assert.InRange(Time.unscaledTime - start, 1f, 2f);
			}
		}

		// With the config server not answering there is no config, so the update check lets the game
		// run rather than locking it.
		[Fact]
		public void TheVersionGateLetsTheGameRunWithoutAConfig()
		{
			// The config cache is static: a fetch an earlier test left pending (its engine, and so
			// the request's wait, was reset) would be joined and never answer.
			typeof(CloudConfig).GetField("configCache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Boot();
			CloudConfig.VersionCheckResult? result = null;

			CloudConfig.CheckUpdateRequired(r => result = r);

			Assert.True(Pump(() => result != null));
			Assert.Equal(CloudConfig.VersionCheckResult.Valid, result);
			Assert.False(GameManager.gameVersionLocked);
		}

		// A server message's Notification action shows a stub in the menu's notification area;
		// tapping it runs its Link action and, as it auto-cancels, removes it.
		[Fact]
		public void AMessagesNotificationIsShownAndATapOpensItsLink()
		{
			GameObject area = new GameObject("Notifications");
			GameObject stub = new GameObject("Stub");
			stub.transform.SetParent(area.transform);
			stub.AddComponent<Animator>();
			GameObject root = new GameObject("Root");
			root.transform.SetParent(stub.transform);
			root.AddComponent<Button>();
			new GameObject("Image").AddComponent<Image>().transform.SetParent(root.transform);
			new GameObject("SDFImage").AddComponent<SdfImage>().transform.SetParent(root.transform);
			new GameObject("Text").AddComponent<Text>().transform.SetParent(root.transform);
			new GameObject("TapText").AddComponent<Text>().transform.SetParent(root.transform);
			new GameObject("Close").AddComponent<Button>().transform.SetParent(root.transform);
			stub.AddComponent<NotificationStub>();
			NotificationArea notifications = area.AddComponent<NotificationArea>();
			int count = DraranorMessages.GetNotificationsCount();

			DraranorMessages.Message.Parse("{\"Notification\":{\"id\":\"net.n1\",\"title\":\"Hi\",\"subtitle\":\"Tap\",\"autoCancel\":1," +
				"\"onTap\":{\"Link\":{\"url\":\"http://127.0.0.1:9/x\"}}}}").InvokeActions();

			Assert.Equal(count + 1, DraranorMessages.GetNotificationsCount());
			Assert.False(notifications.empty);
			Transform shown = area.transform.GetChild(1);
			Assert.Equal("Hi", shown.Find("Root/Text").GetComponent<Text>().text);

			shown.Find("Root").GetComponent<Button>().onClick.Invoke();

			Assert.Equal(new[] { "http://127.0.0.1:9/x" }, EngineLoop.OpenedUrls);
			Assert.Equal(count, DraranorMessages.GetNotificationsCount());
			Assert.Empty(EngineLoop.Errors);
		}

		// GameOverScreen's fill: one Earn, one Spend, then Promo in the last slot; a banner the remote
		// settings switch off is never slotted.
		[Fact]
		public void TheGameOverSlotsHoldOneEarnOneSpendAndOnePromo()
		{
			File.WriteAllText(Path.Combine(Application.persistentDataPath, "remote-settings.json"), "{ \"gameover-banner-earn2\": false }");
			RemoteSettings.ForceUpdate();
			GameObject screen = new GameObject("BannerSystem");
			screen.SetActive(false);
			for (int i = 0; i < 3; i++)
				new GameObject("Slot" + i).transform.SetParent(screen.transform);
			Transform bannerRoot = new GameObject("Banners").transform;
			bannerRoot.SetParent(screen.transform);
			new GameObject("Templates").transform.SetParent(screen.transform);
			string[] ids = { "Earn1", "Earn2", "Spend1", "Promo1", "Promo2" };
			foreach (string id in ids)
			{
				GameObject banner = new GameObject(id);
				banner.transform.SetParent(bannerRoot);
				banner.AddComponent<Button>();
				GameObject appear = new GameObject("OnAppear");
				appear.transform.SetParent(banner.transform);
				new GameObject("Text").AddComponent<Text>().transform.SetParent(appear.transform);
			}
			BannerSystem banners = screen.AddComponent<BannerSystem>();
			List<string> added = new List<string>();

			banners.Awake();
			banners.AddBanner(BannerSystem.BannerType.Earn, "Earn1");
			banners.AddBanner(BannerSystem.BannerType.Earn, "Earn2");
			banners.AddBanner(BannerSystem.BannerType.Spend, "Spend1");
			banners.AddBanner(BannerSystem.BannerType.Promo, "Promo1");
			banners.AddBanner(BannerSystem.BannerType.Promo, "Promo2", null, b => false);
			banners.FillComplete(added.Add);
			RemoteSettings.ForceUpdate();

			Assert.Equal(new[] { "Earn1", "Spend1", "Promo1" }, added);
			for (int i = 0; i < 3; i++)
				Assert.Equal(added[i], screen.transform.GetChild(i).GetChild(0).name);
		}

		// The post-run pop-up: an entry is offered once its run condition has held for its count of
		// runs; an in-a-row entry starts counting again after a run that misses it.
		[Theory]
		[InlineData("600 600", "long run")]
		[InlineData("40 40 40", "short run")]
		[InlineData("40 40 600 40 40", null)]
		[InlineData("40 600 40 600", "long run")]
		public void ThePostRunPopupIsOfferedAfterItsRuns(string runs, string label)
		{
			GameData.Load();
			GameManager.popupTracker = null;
			PopUpBannerDatabase.PopupBanner offered = null;

			foreach (string run in runs.Split(' '))
				offered = PopUpBannerDatabase.instance.GetEligiblePopup(float.Parse(run));

			Assert.Equal(label, offered?.label);
		}

		// Taking the long-run pop-up's reward adds the run's distance once more.
		[Fact]
		public void ThePopupRewardDoublesTheRunsDistance()
		{
			GameData.Load();
			GameData.travelledDistance = 600;
			float before = GameData.GetDistanceFromAds();
			PopUpBannerDatabase database = PopUpBannerDatabase.instance;

			database.ProcessReward(Array.Find(database.data, p => p.label == "long run"));

			Assert.Equal(before + 600, GameData.GetDistanceFromAds());
			Assert.True(database.haveDoubledDistance);
		}

		// A file cache keeps only its current version's folder; a cache with no version keeps
		// nothing.
		[Theory]
		[InlineData("v2", new[] { "v2" })]
		[InlineData(null, new string[0])]
		public void TheFileCacheKeepsOnlyItsVersion(string version, string[] kept)
		{
			string cwd = Directory.GetCurrentDirectory();
			Directory.CreateDirectory(dataDir);
			Directory.SetCurrentDirectory(dataDir);
			try
			{
				Directory.CreateDirectory(Path.Combine(FileCache.GetParentCacheDir(), "bake", "v1"));
				Directory.CreateDirectory(Path.Combine(FileCache.GetParentCacheDir(), "bake", "v2"));
				File.WriteAllText(Path.Combine(FileCache.GetParentCacheDir(), "bake", "loose"), "x");

				new FileCache("bake", version);

				string dir = Path.Combine(FileCache.GetParentCacheDir(), "bake");
				string[] left = Directory.Exists(dir) ? Directory.GetFileSystemEntries(dir) : new string[0];
				Assert.Equal(kept, Array.ConvertAll(left, Path.GetFileName));
			}
			finally
			{
				Directory.SetCurrentDirectory(cwd);
			}
		}

		// The settings screen's privacy button opens the page in the browser.
		[Fact]
		public void ThePrivacyButtonOpensThePrivacyPage()
		{
			Assert.True(DraranorSocialMedia.PrivacyPage());

			Assert.Equal(new[] { "http://examplestudio.example/page/privacy" }, EngineLoop.OpenedUrls);
		}
	}
}

/*
 * Tracks player statistics and uses them to drive missions (achievements grouped into sets), rank
 * promotions and reward sets, all configured from JSON. A bundled config is loaded in Awake, and
 * newer copies are fetched through CloudConfig and a DownloadCache, then swapped in from Update.
 * Game code queues stat changes with AddStatMod. Update drains that queue into the persisted User
 * record through ApplyStatMods and then runs Process, which checks mission conditions against
 * per-mission stat bases, promotes ranks and moves offered rewards to owed. Results leave through
 * static events and CompletionStubContainer callbacks, some held back until a round ends. The User
 * record is written as a versioned binary file whenever Save has flagged it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using MiniJSON;

/// <summary>
/// Nearly all state is static. Awake sets instance so that the static entry points can reach the
/// virtual hooks, which subclasses override to connect the system to the game: _Allowed,
/// ApplyProgressiveStats, ApplySessionStats, GrantDigitalProduct, GrantDigitalProductFinalize,
/// LinkAnalytics, _StartRound and _EndRound.
/// </summary>
public class MissionsSystem : MonoBehaviour {
#region Constants

	/// <summary>
	/// Loaded through LoadResourceJson, which prefixes Global.ResourceRoot.
	/// </summary>
	private const string MissionsFilename = "missions.json";
	/// <summary>
	/// Base name of the save file under Application.persistentDataPath; the .dat, .tmp and .old
	/// suffixes are added for Persist's backup scheme.
	/// </summary>
	private const string UserFileName = "user-missions";

#endregion


#region Unity Messages

	/// <summary>
	/// Time.time of the last progressive-stat tick, which limits ticks to one every 2.5 seconds
	/// while a round is active.
	/// </summary>
	private float lastProgressiveStatUpdate;

	protected virtual void Update() {
		// execute on-main-thread actions
		if (semRequest.WaitOne(0)) {
			// WaitOne with a zero timeout is a non-blocking poll. Each successful wait consumes
			// one semaphore count and runs exactly one queued action, so N signals are spread over
			// N frames.
			lock (UpdateOnMainThreadActions) {
				UpdateOnMainThreadActions.Dequeue()();
			}
		}

		// progressive stats
		if (roundActive && Time.time - lastProgressiveStatUpdate > 2.5f) {
			// When this tick doesn't fire, including mid-round frames between ticks, the else
			// branch below runs instead.
			lastProgressiveStatUpdate = Time.time;

			// Queued mods are applied and conditions rechecked only when the subclass reports a
			// changed value.
			if (ApplyProgressiveStats())
			{
				ApplyStatMods();
				Process();
			}
		}
		else
		{
			// apply stat changes
			if (0 < statMods_.Count && 3 < (DateTime.UtcNow - user_.lastProcessed_).TotalSeconds) {
				// Queued mods wait until at least 3 seconds after the last Process, which stamps
				// lastProcessed_ at its end, so rapid AddStatMod calls are batched into one pass.
				// Only one of these three branches runs per frame.
				ApplyStatMods();
				Process();
			}

			// apply cloud config
			else if (null != nextConfig)
			{
				// A downloaded config is adopted here rather than in the fetch callback. Listeners
				// are then told, and Process reruns against the new sets.
				config_ = nextConfig;
				nextConfig = null;
				if (null != onChangedMissionsConfig) onChangedMissionsConfig();

				Process();
			}

			// time to fetch new copy of config
			else if (patchExpired)
			{
				// patchExpired is false while a fetch is in flight, so this doesn't start
				// overlapping downloads.
				DownloadMissionsConfig();
			}
		}

		// Runs the finalize hook once per request; the flag is cleared after the call.
		if (needsGrantDigitalProductItemFinalize) {
			GrantDigitalProductFinalize();
			needsGrantDigitalProductItemFinalize = false;
		}

		// handle save
		if (bSavingRequired) {
			// Save only raises bSavingRequired, so several Save calls within one frame produce a
			// single write here.
			Save_();
		}
	}

#endregion

#region Methods

	/// <summary>
	/// Set in Awake. Static wrappers such as Allowed, StartRound and the reward grants dereference
	/// it, so they need Awake to have run.
	/// </summary>
	public static MissionsSystem instance = null;

	public static bool Allowed() {
		return instance._Allowed();
	}

	protected virtual bool _Allowed() {
		return true;
	}

	/// <summary>
	/// A zero delta is dropped before reaching the stats collection.
	/// </summary>
	protected static void IncrementStat(string name, int value) {
		if (0 == value) {
			return;
		}
		Stats.Add(name, value);
	}

	protected static void SetStat(string name, int value) {
		Stats.Set(name, value);
	}

	/// <summary>
	/// Called from EndRound before _EndRound; EndRound ignores the return value.
	/// </summary>
	protected virtual bool ApplySessionStats() {
		return false;
	}

	/// <summary>
	/// Called with a reward id and quantity whenever a mission, a rank or an owed reward set pays
	/// out. Callers narrow quantities from long to int.
	/// </summary>
	protected virtual void GrantDigitalProduct(string product, int quantity) {
	}

	protected virtual void GrantDigitalProductFinalize() {
	}

#region Content Updating

	/// <summary>
	/// Holds a downloaded config that passed the checks in DownloadMissionsConfig until Update
	/// moves it into config_.
	/// </summary>
	private static MissionsSystem.Config nextConfig = null;

	/// <summary>
	/// Set at the start of DownloadMissionsConfig and cleared by each callback path; patchExpired
	/// stays false meanwhile.
	/// </summary>
	private static bool patching = false;

	/// <summary>
	/// Created in Awake only when a bundled config exists, and used by the fetch callback.
	/// </summary>
	private static DownloadCache cache;

	private static void PushNextConfig(MissionsSystem.Config config) {
		nextConfig = config;
	}

	/// <summary>
	/// MinValue means no fetch has reported back yet, which keeps patchExpired false. Each callback
	/// path sets the next time to try.
	/// </summary>
	private static DateTime patchContentExpires = DateTime.MinValue;
	/// <summary>
	/// Asks CloudConfig for the current config URI, fetches that text through the cache, and stages
	/// it in nextConfig if it passes the checks. Failures and rejected configs retry after one
	/// hour. Otherwise the retry time follows the cache entry's expiry, but never sooner than five
	/// minutes ahead.
	/// </summary>
	private static void DownloadMissionsConfig()
	{
		patching = true;

		// The callback is built once and cached, so repeated downloads reuse the same delegate.
		if (null == onGotCloudConfig) {
			onGotCloudConfig = delegate(CloudConfig config) {
				// No cloud config or no URI: try again in an hour.
				if (null == config || String.IsNullOrEmpty(config.missionsConfigUri)) {
					patchContentExpires = DateTime.UtcNow.AddHours(1);
					
					patching = false;
					return;
				}
				
				string configUri = config.missionsConfigUri;
				cache.FetchText(configUri, delegate (string t) {
					// An empty download also retries in an hour.
					if (String.IsNullOrEmpty(t)) {
						patchContentExpires = DateTime.UtcNow.AddHours(1);
						
						patching = false;
						return;
					}
					
					DownloadCache.CacheFileInfo cfi = cache.GetFileInfo(configUri, true);
					patchContentExpires = cfi.expiry;
					
					// Example: a cache expiry two minutes away is pushed out to five minutes, so a
					// short-lived cache entry doesn't make Update start a new fetch on every
					// frame.
					DateTime future = DateTime.UtcNow.AddMinutes(5);
					
					if (patchContentExpires < future) {
						patchContentExpires = future;
					}
					
					// Text identical to the active config leaves that config and the cache-based
					// expiry alone.
					if (!config_.JsonStringMatches(t)) {
						MissionsSystem.Config newConfig = new MissionsSystem.Config();
						// Application.version must parse as a System.Version, or the constructor
						// throws.
						Version appVersion = new Version(Application.version);
						
						if (newConfig.Setup(t))
						{
							// A new config is accepted only when it parses, carries a newer
							// updated stamp, and the app version lies strictly above the minimum
							// and strictly below the maximum. A missing bound isn't checked.
							if (config_.lastUpdated_ < newConfig.lastUpdated_)
							{
								if (null == newConfig.minimumVersion || appVersion > newConfig.minimumVersion) {
									if (null == newConfig.maximumVersion || appVersion < newConfig.maximumVersion) {
										// update with new config
										nextConfig = newConfig;
									
										patching = false;
										return;
									}
								}
							}
						}

						
						// Any rejection falls through to the one-hour retry.
						patchContentExpires = DateTime.UtcNow.AddHours(1);
						
					}
					
					patching = false;
				});
			};
		}
		
		CloudConfig.GetCurrent(onGotCloudConfig);
	}

	/// <summary>
	/// True only once a callback has set an expiry, no fetch is running, and that expiry has
	/// passed.
	/// </summary>
	public static bool patchExpired {
		get {
			return
				patchContentExpires != DateTime.MinValue 
					&& !patching
					&& DateTime.UtcNow > patchContentExpires;
		}
	}

#endregion

#region MissionsSystem Data

	/// <summary>
	/// The active config. Awake assigns it from the bundled file, and Update replaces it with
	/// accepted downloads. Achievement parsing and the User reward lookups read it directly.
	/// </summary>
	static private MissionsSystem.Config config_;

	/// <summary>
	/// Fired from Update after a downloaded config becomes active, before Process runs.
	/// </summary>
	public static Action onChangedMissionsConfig;

	/// <summary>
	/// Parsed form of the missions JSON: ranks, loose rewards, reward sets, achievement sets and
	/// declared stat names, together with the raw text, the update stamp and the version bounds
	/// that DownloadMissionsConfig checks.
	/// </summary>
	private class Config {
		public List<MissionsSystem.Rank> ranks_;
		public List<MissionsSystem.Reward> rewards_;
		public List<MissionsSystem.RewardSet> rewardSets;
		public List<MissionsSystem.AchievementSet> achSets_;
		public List<string> stats_;

		private string rawJson;
		public DateTime lastUpdated_;
		public Version minimumVersion;
		public Version maximumVersion;

		/// <summary>
		/// ranks_, rewards_ and rewardSets stay null when their keys are absent, which the using
		/// properties test. achSets_ and stats_ start empty and are appended to.
		/// </summary>
		public Config() {
			ranks_ = null;
			rewards_ = null;
			rewardSets = null;
			achSets_ = new List<MissionsSystem.AchievementSet>();
			stats_ = new List<string>();
		}

		/// <summary>
		/// Requires at least one rank, because Awake reads ranks_[0] whenever this is true.
		/// </summary>
		public bool usingRanks {
			get {
				return null != ranks_ && 0 < ranks_.Count;
			}
		}

		public bool usingRewards {
			get {
				return null != rewards_ && 0 < rewards_.Count;
			}
		}

		/// <summary>
		/// Unlike the other flags, an empty reward set list still counts as in use.
		/// </summary>
		public bool usingRewardSets {
			get {
				return null != rewardSets;
			}
		}

		public bool hasAchievementSets {
			get {
				return null != achSets_;
			}
		}

		/// <summary>
		/// Returns false when the text isn't a JSON object. The raw text is kept only after that
		/// check, for JsonStringMatches.
		/// </summary>
		public bool Setup(string jsonstring)
		{
			Dictionary<string, object> dict = Json.Deserialize(jsonstring) as Dictionary<string, object>;
			if (null == dict) return false;

			rawJson = jsonstring;

			return Setup(dict);
		}

		/// <summary>
		/// Compares a downloaded text with the text this config was built from, so an unchanged
		/// download skips parsing.
		/// </summary>
		public bool JsonStringMatches(string str)
		{
			return DraranorString.Compare(str, rawJson);
		}

		/// <summary>
		/// Every section is optional, and a value of the wrong JSON type makes a cast throw to the
		/// caller. Ranks are read first because the single-reward form of an achievement expands
		/// per rank from config_.ranks_, and in Awake config_ already refers to this object while
		/// it parses.
		/// </summary>
		public bool Setup(IDictionary<string, object> dict)
		{
			object obj_ranks;
			if (dict.TryGetValue("ranks", out obj_ranks)) {
				if (null != obj_ranks) {
					ranks_ = new List<MissionsSystem.Rank>();

					IList<object> list_ranks = obj_ranks as IList<object>;
					foreach (object o in list_ranks) {
						ranks_.Add(new MissionsSystem.Rank(o as IDictionary<string, object>));
					}
				}
			}

			object obj_rewards;
			if (dict.TryGetValue("rewards", out obj_rewards)) {
				if (null != obj_rewards) {
					rewards_ = new List<MissionsSystem.Reward>();

					IList<object> list_rewards = obj_rewards as IList<object>;
					foreach (object o in list_rewards) {
						rewards_.Add(new MissionsSystem.Reward(o as IDictionary<string, object>));
					}
				}
			}

			object obj_rewardSets;
			if (dict.TryGetValue("rewardSets", out obj_rewardSets)) {
				if (null != obj_rewardSets) {
					rewardSets = new List<MissionsSystem.RewardSet>();

					foreach (object o in obj_rewardSets as IList<object>) {
						rewardSets.Add(new MissionsSystem.RewardSet(o as IDictionary<string, object>));
					}
				}
			}

			object obj_achievements;
			if (dict.TryGetValue("achSets", out obj_achievements)) {
				if (null != obj_achievements) {
					foreach (object obj_achSet in obj_achievements as IList<object>) {
						achSets_.Add(new MissionsSystem.AchievementSet(obj_achSet as IDictionary<string, object>));
					}
				}
			}

			object obj_stats;
			if (dict.TryGetValue("stats", out obj_stats)) {
				if (null != obj_stats) {
					foreach (object o in obj_stats as IList<object>) {
						// Each entry must be a string. These names declare stats that conditions
						// may use before any value has been recorded; Process gives such stats a
						// base of 0.
						stats_.Add((string)o);
					}
				}
			}

			object obj_update;
			if (dict.TryGetValue("updated", out obj_update)) {
				// Parsed in the invariant culture and adjusted to UTC. A stamp that fails to parse
				// leaves MinValue, the same as a missing one, so such a config never counts as
				// newer than one with a valid stamp.
				DateTime.TryParse((string)obj_update, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out lastUpdated_);
			}
			else
			{
				lastUpdated_ = DateTime.MinValue;
			}

			object obj_minVersion;
			// A present but null bound keeps the previous value; a missing key clears it.
			if (dict.TryGetValue("minimum-version", out obj_minVersion)) {
				if (null != obj_minVersion) {
					minimumVersion = new Version(obj_minVersion as string);
				}
			}
			else {
				minimumVersion = null;
			}

			object obj_maxVersion;
			if (dict.TryGetValue("maximum-version", out obj_maxVersion)) {
				if (null != obj_maxVersion) {
					maximumVersion = new Version(obj_maxVersion as string);
				}
			}
			else {
				maximumVersion = null;
			}

			return true;
		}
	}

	/// <summary>
	/// One rank step. Reaching value_ in stat_ promotes the player to this rank, and rewardId_ and
	/// qty_ are granted on promotion. multiplier scales the single-reward form of achievements for
	/// players at this rank.
	/// </summary>
	private class Rank {
		public string id_;
		public string title_;
		public string desc_;

		public string stat_;
		public long value_;
		public double multiplier = 1.0;

		public string rewardId_;
		public long qty_;

		public string image_;

		public Rank() {
		}

		public Rank(IDictionary<string, object> dict) {
			object obj;
			if (dict.TryGetValue("id", out obj)) {
				id_ = (string)obj;
			}

			if (dict.TryGetValue("title", out obj)) {
				title_ = (string)obj;
			}
			else {
				// Without a title, a translation key built from the id is stored; GetText resolves
				// keys that start with t9n: through Translation.
				title_ = string.Format("t9n:rank.{0}.title", id_);
			}

			if (dict.TryGetValue("desc", out obj)) {
				desc_ = (string)obj;
			}
			else {
				desc_ = string.Format("t9n:rank.{0}.desc", id_);
			}

			if (dict.TryGetValue("stat", out obj)) {
				stat_ = (string)obj;
			}

			if (dict.TryGetValue("value", out obj)) {
				// MiniJSON yields long for integral numbers, so a fractional value here makes the
				// cast throw.
				value_ = (long)obj;
			}

			if (dict.TryGetValue("rewardId", out obj)) {
				rewardId_ = (string)obj;
			}

			if (dict.TryGetValue("qty", out obj)) {
				qty_ = (long)obj;
			}

			if (dict.TryGetValue("image", out obj)) {
				image_ = (string)obj;
			}

			// The multiplier accepts both number forms, so both 2 and 1.5 are valid.
			if (dict.TryGetValue("multiplier", out obj)) {
				if (obj is double) {
					multiplier = (double)obj;
				}
				else if (obj is long) {
					multiplier = (long)obj;
				}
			}
		}
	}

	private class Reward {
		public string id_;
		public string title_;
	
		public Reward() {
		}

		public Reward(IDictionary<string, object> dict) {
			object obj;
			if (dict.TryGetValue("id", out obj)) {
				id_ = (string)obj;
			}
			
			if (dict.TryGetValue("title", out obj)) {
				title_ = (string)obj;
			}
			
		}
		
		public IDictionary<string, object> ToDictionary() {
			Dictionary<string, object> dict = new Dictionary<string, object>();
			
			dict["id"] = id_;
			dict["title"] = title_;
			
			return dict;
		}
	}

	/// <summary>
	/// A bundle of AchRewards identified by id. It is offered to the player and becomes owed once
	/// all assigned missions are done. Both id and rewards are required; the dictionary indexer
	/// throws on a missing key.
	/// </summary>
	private class RewardSet {
		public List<AchReward> rewards;

		public string id;

		public RewardSet(IDictionary<string, object> dict) {
			id = (string)dict["id"];

			IList<object> list_rewards = (IList<object>)dict["rewards"];
			rewards = new List<AchReward>(list_rewards.Count);
			foreach (object o in list_rewards) {
				rewards.Add(new AchReward(o as IDictionary<string, object>));
			}
		}

	}

	/// <summary>
	/// A group of achievements with an active window, a reset rule and an optional limit on how
	/// many are assigned at once.
	/// </summary>
	private class AchievementSet {
		public string id_;
		public string name_;
		public DateTime starts_;
		public DateTime ends_;
		public Recurs recurs_;

		public List<Achievement> achievements_;

		/// <summary>
		/// -1 means unlimited: every achievement in the set is live. Any other value makes the set
		/// assign that many at a time through RefreshActiveMissions.
		/// </summary>
		public int activeCount_ = -1;

		public AchievementSet() {
			achievements_ = new List<Achievement>();
		}

		public AchievementSet(IDictionary<string, object> dict) {
			achievements_ = new List<Achievement>();
			
			object obj;
			if (dict.TryGetValue("id", out obj)) {
				id_ = (string)obj;
			}

			if (dict.TryGetValue("name", out obj)) {
				name_ = (string)obj;
			}
			
			if (dict.TryGetValue("starts", out obj)) {
				DateTime.TryParse((string)obj, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out starts_);
			}
			else {
				// A missing start makes the set active from the earliest time; a missing end,
				// below, keeps it active for good.
				starts_ = DateTime.MinValue;
			}
			
			if (dict.TryGetValue("ends", out obj)) {
				DateTime.TryParse((string)obj, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out ends_);
			}
			else {
				ends_ = DateTime.MaxValue;
			}
			
			if (dict.TryGetValue("recurs", out obj)) {
				// The text must match a Recurs member name exactly, or Enum.Parse throws.
				recurs_ = (MissionsSystem.Recurs)Enum.Parse(typeof(Recurs), (string)obj);
			}
			else {
				recurs_ = Recurs.Never;
			}

			if (dict.TryGetValue("number-active", out obj)) {
				if (obj is double) {
					// number-active may arrive in either number form; a fraction is truncated, so
					// 2.9 gives 2.
					activeCount_ = (int)(double)obj;
				}
				else if (obj is long) {
					activeCount_ = (int)(long)obj;
				}
			}

			if (dict.TryGetValue("achievements", out obj)) {
				achievements_ = new List<Achievement>();
				IList<object> achievements = obj as IList<object>;
				foreach (object achievement in achievements) {
					achievements_.Add(new MissionsSystem.Achievement(achievement as IDictionary<string, object>));
				}
			}
		}

		public bool activeLimited {
			get {
				return -1 != activeCount_;
			}
		}
	}

	private class Achievement {
		public string id_;
		public string title_;
		public string desc_;
		public List<Condition> conditions_;
		public List<AchReward> rewards_;
		public string image_;
		
		public Achievement() {
			conditions_ = new List<Condition>();
			rewards_ = null;
		}
		
		public Achievement(IDictionary<string, object> dict) {
			conditions_ = new List<Condition>();
			rewards_ = new List<AchReward>();
			
			object obj;
			if (dict.TryGetValue("id", out obj)) {
				id_ = (string)obj;
			}

			if (dict.TryGetValue("title", out obj)) {
				title_ = (string)obj;
			}
			else {
				title_ = string.Format("t9n:ach.{0}.title", id_);
			}

			if (dict.TryGetValue("desc", out obj)) {
				desc_ = (string)obj;
			}
			else {
				desc_ = string.Format("t9n:ach.{0}.desc", id_);
			}

			if (dict.TryGetValue("conditions", out obj)) {
				foreach (object o in obj as IList<object>) {
					conditions_.Add(new MissionsSystem.Condition(o as IDictionary<string, object>));
				}
			}
			
			// A rewards list is taken as written. The single-reward form below is expanded into
			// one AchReward per rank of config_, with qty scaled by that rank's multiplier and
			// truncated: qty 10 with multipliers 1.0, 1.5 and 2.25 gives 10, 15 and 22.
			if (dict.TryGetValue("rewards", out obj)) {
				rewards_ = new List<AchReward>();
				foreach (object o in obj as IList<object>) {
					rewards_.Add(new AchReward(o as IDictionary<string, object>));
				}
			}
			else if (dict.TryGetValue("reward", out obj)) {
				rewards_ = new List<AchReward>();

				IDictionary<string, object> rewardObj = obj as IDictionary<string, object>;
					
				object o;
				long qty = 0;
				string rewardId = string.Empty;
				if (rewardObj.TryGetValue("qty", out o)) {
					qty = (long)o;
				}
				if (rewardObj.TryGetValue("rewardId", out o)) {
					rewardId = (string)o;
				}

				// With no ranks configured, the single reward produces no entries.
				if (config_.usingRanks) {
					// determine reward per rank (possibly multiplied)
					for (int nRank = 0; nRank < config_.ranks_.Count; ++nRank) {
						rewards_.Add(new AchReward(
							config_.ranks_[nRank].id_, 
							rewardId,  
							(long)(qty * config_.ranks_[nRank].multiplier)
						));
					}
				}
			}

			if (dict.TryGetValue("image", out obj)) {
				image_ = (string)obj;
			}
			else {
				// image_ is never null after this constructor.
				image_ = string.Empty;
			}
		}

		public bool hasRewards {
			get {
				return null != rewards_ && 0 < rewards_.Count;
			}
		}
	}

	/// <summary>
	/// One test of a stat against value_. Process compares plain stats by their gain since the
	/// mission's stat base, and compares names ending in the per-round, days or streak suffixes by
	/// their absolute value.
	/// </summary>
	private class Condition {
		public string stat_;
		public Comparison comparison_;
		public long value_;
	
		public Condition() {
		}
	
		public Condition(IDictionary<string, object> dict) {
			object obj;
			if (dict.TryGetValue("stat", out obj)) {
				stat_ = (string)obj;
			}
		
			if (dict.TryGetValue("comparison", out obj)) {
				// Must be a Comparison member name.
				comparison_ = (Comparison)Enum.Parse(typeof(Comparison), (string)obj);
			}
		
			if (dict.TryGetValue("value", out obj)) {
				value_ = (long)obj;
			}
		}
	
		public IDictionary<string, object> ToDictionary() {
			Dictionary<string, object> dict = new Dictionary<string, object>();
		
			dict["stat"] = stat_;
			dict["comparison"] = comparison_.ToString();
			dict["value"] = value_;
		
			return dict;
		}
	}

	/// <summary>
	/// A reward id and quantity, tied to a rank by rankId_. Mission completions grant only the
	/// entries whose rankId_ equals the player's current rank, while reward sets grant their
	/// entries regardless of rank.
	/// </summary>
	private class AchReward {
		public string rankId_;
		public string rewardId_;
		public long qty_;

		public AchReward() {
			
		}
	
		public AchReward(IDictionary<string, object> dict) {
			object obj;
			if (dict.TryGetValue("rankId", out obj)) {
				rankId_ = (string)obj;
			}
		
			if (dict.TryGetValue("rewardId", out obj)) {
				rewardId_ = (string)obj;
			}
		
			if (dict.TryGetValue("qty", out obj)) {
				qty_ = (long)obj;
			}
		}

		public AchReward(string rankId, string rewardId, long qty) {
			rankId_ = rankId;
			rewardId_ = rewardId;
			qty_ = qty;
		}
		
		public IDictionary<string, object> ToDictionary() {
			Dictionary<string, object> dict = new Dictionary<string, object>();
			
			dict["rankId"] = rankId_;
			dict["rewardId"] = rewardId_;
			dict["qty"] = qty_;
			
			return dict;
		}
	}

	/// <summary>
	/// Display data for a finished mission or rank, plus onComplete, which grants its rewards.
	/// Listeners call onComplete; RankUp calls it itself when no listener is attached.
	/// </summary>
	public class CompletionStubContainer {
		public CompletionStubContainer(string id, string title, string desc, string image, Action onComplete) {
			this.id = id;
			this.title = title;
			this.desc = desc;
			this.image = image;
			this.onComplete = onComplete;
		}

		public string id { get; private set; }
		public string title { get; private set; }
		public string desc { get; private set; }
		public string image { get; private set; }
		public Action onComplete { get; private set; }
	}

	private enum Comparison {
		Equal,
		NotEqual,
		Greater,
		GreaterEqual,
		Less,
		LessEqual,
	}

	/// <summary>
	/// How a user's progress in a set is reset. Daily, Weekly and Monthly reset when the stored
	/// period index changes, and OnCompletion resets once every achievement is done. Process has no
	/// reset case for the other members.
	/// </summary>
	private enum Recurs {
		Never,
		OnCompletion,
		Once,
		Daily,
		Weekly,
		Monthly,
		Manually,
	}

	/// <summary>
	/// Queues a change without touching any stat. The change takes effect only when ApplyStatMods
	/// drains the queue, from Update, EndRound or a progressive tick. statMods_ must already exist,
	/// which Awake ensures before its own first call.
	/// </summary>
	internal static void AddStatMod(string stat, StatOp op, long amount) {
		StatMod sm = new StatMod();
		sm.name_ = stat;
		sm.op_ = op;
		sm.amount_ = amount;
		statMods_.Enqueue(sm);
	}

	internal enum StatOp {
		Set,
		Add,
	}

	private class StatMod {
		public string name_;
		public StatOp op_;
		public long amount_;
	}

	/// <summary>
	/// Wraps user_.stats_ and is created in Awake after the user record is loaded.
	/// </summary>
	static StatsCollection statsCollection_;
	public static StatsCollection Stats {
		get {
			return statsCollection_;
		}
	}

	/// <summary>
	/// Persisted player state. The binary layout is: Magic, format version, uuid, rank id, round
	/// counter, round flag, counted stat entries, counted achievement-set entries and lastProcessed
	/// ticks, followed in version 2 by the last assignment ticks and the owed and offered
	/// reward-set ids.
	/// </summary>
	private class User
	{
		private const uint Magic = 0xFA117800;
		private const byte Version = 2;

		public User() {
			// A fresh user gets a random GUID in its 32-digit form without hyphens.
			uuid_ = Guid.NewGuid().ToString("N");

			stats_ = new Dictionary<string, UserStat>();
			achs_ = new Dictionary<string, UserAchSet>();
		}

		/// <summary>
		/// A wrong magic number or an unknown version leaves the dictionaries empty and the other
		/// fields at their defaults. A read past the end throws, and Awake's load handler catches
		/// that.
		/// </summary>
		public User(BinaryReader reader) {
			stats_ = new Dictionary<string, UserStat>();
			achs_ = new Dictionary<string, UserAchSet>();

			uint magic = reader.ReadUInt32();
			if (Magic != magic) {
				return;
			}

			byte version = reader.ReadByte();
			switch (version) {
			case 1:
				LoadV1(reader);
				break;
			case Version:
				LoadV2(reader);
				break;
			}
		}

		public string uuid_;
		public string rankId_;

		/// <summary>
		/// StartRound increments this counter. Per-round stats store it in roundDay_ to detect a
		/// new round.
		/// </summary>
		public long round_;
		public bool roundActive_;

		public Dictionary<string, UserStat> stats_;

		public Dictionary<string, UserAchSet> achs_;

		/// <summary>
		/// Stamped at the end of Process; Update waits 3 seconds after it before applying queued
		/// stat mods.
		/// </summary>
		public DateTime lastProcessed_;

		/// <summary>
		/// MinValue means missions have never been assigned. RefreshActiveMissions stamps it
		/// whenever it adds any.
		/// </summary>
		public DateTime lastAssignedMissions_ = DateTime.MinValue;

		public bool hasHadMissionsAssignedBefore {
			get {
				return lastAssignedMissions_ != DateTime.MinValue;
			}
		}

		/// <summary>
		/// Reward sets are stored by id and looked up in the current config on every read, so a set
		/// removed by a config update reads back as null.
		/// </summary>
		string rewardOfferedStr = string.Empty;

		public RewardSet rewardOffered {
			get {
				return config_.rewardSets.Find(delegate (RewardSet set) {
					return set.id == rewardOfferedStr;
				});
			}
			set {
				rewardOfferedStr = (null == value) ? string.Empty : value.id;
			}
		}

		string rewardOwedStr = string.Empty;

		public RewardSet rewardOwed {
			get {
				return (string.IsNullOrEmpty(rewardOwedStr))
					? null
					: config_.rewardSets.Find(delegate (RewardSet set) {
						return set.id == rewardOwedStr;
					});
			}
			set {
				rewardOwedStr = (null == value) ? string.Empty : value.id;
			}
		}

		/// <summary>
		/// Version 1 ends after lastProcessed_, so the assignment time and reward ids keep their
		/// defaults.
		/// </summary>
		private void LoadV1(BinaryReader reader) {
			uuid_ = reader.ReadString();
			rankId_ = reader.ReadString();
				
			round_ = reader.ReadInt64();
			roundActive_ = reader.ReadBoolean();

			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; ++i) {
					string statName = reader.ReadString();
					stats_[statName] = new UserStat(reader);
				}
			}
			
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; ++i) {
					string achName = reader.ReadString();
					achs_[achName] = new UserAchSet(reader);
				}
			}
			
			lastProcessed_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
		}

		private void LoadV2(BinaryReader reader) {
			uuid_ = reader.ReadString();
			rankId_ = reader.ReadString();
				
			round_ = reader.ReadInt64();
			roundActive_ = reader.ReadBoolean();

			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; ++i) {
					string statName = reader.ReadString();
					stats_[statName] = new UserStat(reader);
				}
			}
			
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; ++i) {
					string achName = reader.ReadString();
					achs_[achName] = new UserAchSet(reader);
				}
			}
			
			lastProcessed_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);

			lastAssignedMissions_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
			rewardOwedStr = reader.ReadString();
			rewardOfferedStr = reader.ReadString();
		}

		/// <summary>
		/// Always writes the version 2 layout, so an older file is upgraded on its next save. The
		/// field order must match LoadV2.
		/// </summary>
		public void Save(BinaryWriter writer) {
			writer.Write(Magic);
			writer.Write(Version);

			writer.Write(uuid_);
			writer.Write(rankId_);

			writer.Write(round_);
			writer.Write(roundActive_);

			writer.Write(stats_.Count);
			foreach (KeyValuePair<string, UserStat> kvp in stats_) {
				writer.Write(kvp.Key);
				kvp.Value.Save(writer);
			}

			writer.Write(achs_.Count);
			foreach (KeyValuePair<string, UserAchSet> kvp in achs_) {
				writer.Write(kvp.Key);
				kvp.Value.Save(writer);
			}

			writer.Write(lastProcessed_.Ticks);

			// Version 2
			writer.Write(lastAssignedMissions_.Ticks);
			writer.Write(rewardOwedStr);
			writer.Write(rewardOfferedStr);
		}
	}

	/// <summary>
	/// The player's progress in one achievement set: completed and in-progress records keyed by
	/// achievement id, the assigned mission ids, a daily completion counter, and the period index
	/// the record belongs to.
	/// </summary>
	private class UserAchSet
	{
		private const byte Version = 5;

		public UserAchSet() {
			completedAchs_ = new Dictionary<string, UserAch>();
			inProgressAchs_ = new Dictionary<string, UserAch>();

			missions_ = new List<string>();
			// For a new record, the daily counter's window starts now.
			missionsCompletedDate = DateTime.UtcNow;
		}

		/// <summary>
		/// Older versions lack later sections, which keep their defaults. Versions 1 and 2 hold
		/// only completed records (version 1 stores the period as an int32), version 3 adds
		/// in-progress records, version 4 adds missions and version 5 adds the daily counter.
		/// </summary>
		public UserAchSet(BinaryReader reader) {
			completedAchs_ = new Dictionary<string, UserAch>();
			inProgressAchs_ = new Dictionary<string, UserAch>();

			missions_ = new List<string>();

			byte version = reader.ReadByte();
			switch (version) {
			case 1:
				LoadV1(reader);
				break;
			case 2:
				LoadV2(reader);
				break;
			case 3:
				LoadV3(reader);
				break;
			case 4:
				LoadV4(reader);
				break;
			case Version:
				LoadV5(reader);
				break;
			}
		}

		private void LoadV1(BinaryReader reader) {
			int completedAchCount = reader.ReadInt32();
			for (int i = 0; i < completedAchCount; ++i) {
				string achId = reader.ReadString();
				completedAchs_[achId] = new UserAch(reader);
			}
			
			dayWeekMonth_ = reader.ReadInt32();
		}

		private void LoadV2(BinaryReader reader) {
			int completedAchCount = reader.ReadInt32();
			for (int i = 0; i < completedAchCount; ++i) {
				string achId = reader.ReadString();
				completedAchs_[achId] = new UserAch(reader);
			}

			dayWeekMonth_ = reader.ReadInt64();
		}

		private void LoadV3(BinaryReader reader) {
			// Completed
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; ++i) {
					string achId = reader.ReadString();
					completedAchs_[achId] = new UserAch(reader);
				}
			}

			// In Progress
			{
				int ipCount = reader.ReadInt32();
				for (int i = 0; i < ipCount; ++i) {
					string ipName = reader.ReadString();
					inProgressAchs_[ipName] = new UserAch(reader);
				}
			}

			dayWeekMonth_ = reader.ReadInt64();
		}
		
		private void LoadV4(BinaryReader reader) {
			// Completed
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; ++i) {
					string achId = reader.ReadString();
					completedAchs_[achId] = new UserAch(reader);
				}
			}
			
			// In Progress
			{
				int ipCount = reader.ReadInt32();
				for (int i = 0; i < ipCount; ++i) {
					string ipName = reader.ReadString();
					inProgressAchs_[ipName] = new UserAch(reader);
				}
			}
			
			// Missions
			{
				int ipCount = reader.ReadInt32();
				for (int i = 0; i < ipCount; ++i) {
					missions_.Add(reader.ReadString());
				}
			}
			
			dayWeekMonth_ = reader.ReadInt64();
		}

		/// <summary>
		/// Counts missions completed since missionsCompletedDate. RefreshActiveMissions resets it
		/// once that date is more than 24 hours old and uses it to limit new assignments.
		/// </summary>
		public int missionsCompletedToday;
		public DateTime missionsCompletedDate = DateTime.UtcNow;

		/// <summary>
		/// Reads the sections in the order Save writes them. The daily-counter date is stored as a
		/// Windows file time, unlike the tick values used elsewhere.
		/// </summary>
		private void LoadV5(BinaryReader reader) {
			// Completed
			{
				int count = reader.ReadInt32();
				for (int i = 0; i < count; ++i) {
					string achId = reader.ReadString();
					completedAchs_[achId] = new UserAch(reader);
				}
			}
			
			// In Progress
			{
				int ipCount = reader.ReadInt32();
				for (int i = 0; i < ipCount; ++i) {
					string ipName = reader.ReadString();
					inProgressAchs_[ipName] = new UserAch(reader);
				}
			}
			
			// Missions
			{
				int ipCount = reader.ReadInt32();
				for (int i = 0; i < ipCount; ++i) {
					missions_.Add(reader.ReadString());
				}
			}

			// Daily mission completes
			missionsCompletedDate = DateTime.FromFileTimeUtc(reader.ReadInt64());
			missionsCompletedToday = reader.ReadInt32();

			dayWeekMonth_ = reader.ReadInt64();
		}

		/// <summary>
		/// Writes version 5; every section here must stay in step with LoadV5.
		/// </summary>
		public void Save(BinaryWriter writer) {
			writer.Write(Version);
			
			writer.Write(completedAchs_.Count);
			foreach (KeyValuePair<string, UserAch> kvp in completedAchs_) {
				writer.Write(kvp.Key);
				kvp.Value.Save(writer);
			}

			writer.Write(inProgressAchs_.Count);
			foreach (KeyValuePair<string, UserAch> kvp in inProgressAchs_) {
				writer.Write(kvp.Key);
				kvp.Value.Save(writer);
			}
			
			// Miss
			writer.Write(missions_.Count);
			for (int i = 0; i < missions_.Count; ++i) {
				writer.Write(missions_[i]);
			}

			// Day
			writer.Write(missionsCompletedDate.ToFileTimeUtc());
			writer.Write(missionsCompletedToday);

			// Dates
			writer.Write(dayWeekMonth_);

		}

		public Dictionary<string, UserAch> completedAchs_;

		public Dictionary<string, UserAch> inProgressAchs_;

		/// <summary>
		/// The day, week or month index from RefreshDate when the record was created. For Daily,
		/// Weekly and Monthly sets, Process drops the record once this no longer matches the
		/// current period.
		/// </summary>
		public long dayWeekMonth_;

		// Missions that the user is to complete
		public List<string> missions_;
	}

	/// <summary>
	/// A per-achievement record. date_ is the completion time for completed entries, and statBases_
	/// holds each plain stat's value when tracking began, so progress is the current value minus
	/// the base.
	/// </summary>
	private class UserAch
	{
		private const byte Version = 2;

		public UserAch() {
			statBases_ = new Dictionary<string, long>();
		}

		public UserAch(BinaryReader reader) {
			statBases_ = new Dictionary<string, long>();

			byte version = reader.ReadByte();
			switch (version) {
			case 1:
				LoadV1(reader);
				break;
			case Version:
				LoadV2(reader);
				break;
			}
		}

		/// <summary>
		/// Version 1 stored no bases; Process fills them in on its first check.
		/// </summary>
		private void LoadV1(BinaryReader reader) {
			date_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
		}

		private void LoadV2(BinaryReader reader) {
			// Date
			date_ = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
			
			// Bases
			int count = reader.ReadInt32();
			for (int i = 0; i < count; ++i) {
				string statName = reader.ReadString();
				statBases_[statName] = reader.ReadInt64();
			}
		}

		public void Save(BinaryWriter writer) {
			writer.Write(Version);
			writer.Write(date_.Ticks);

			// Bases
			writer.Write(statBases_.Count);
			foreach (KeyValuePair<string, long> kvp in statBases_) {
				writer.Write(kvp.Key);
				writer.Write(kvp.Value);
			}
		}

		public DateTime date_ = DateTime.MinValue;

		public Dictionary<string, long> statBases_;
	}

	/// <summary>
	/// A stat value plus roundDay_, which holds the round number for per-round stats and the day
	/// index for the others.
	/// </summary>
	internal class UserStat
	{
		private const byte Version = 1;

		public UserStat() {
		}

		public UserStat(BinaryReader reader) {
			byte version = reader.ReadByte();
			switch (version) {
			case Version:
				LoadV1(reader);
				break;
			}
		}

		private void LoadV1(BinaryReader reader) {
			value_ = reader.ReadInt64();
			roundDay_ = reader.ReadInt64();
		}

		public void Save(BinaryWriter writer) {
			writer.Write(Version);

			writer.Write(value_);
			writer.Write(roundDay_);
		}

		public long value_;
		public long roundDay_;

		/// <summary>
		/// ApplyStatMods keeps three derived stats for each base stat under these suffixes: the
		/// amount changed this round, the number of distinct days with a change, and the run of
		/// consecutive such days.
		/// </summary>
		public const string PER_ROUND_SUFFIX = "_per_round";
		public const string FOR_DAYS_SUFFIX = "_days";
		public const string FOR_DAYS_STREAK_SUFFIX = "_day_streak";
	}
#endregion

#region Events

	/// <summary>
	/// progress is the fraction of the way to the next rank; value and valueToNext are measured
	/// from the current rank's threshold.
	/// </summary>
	public delegate void RankStubDelegate(int index, string name, string description, 
										  float progress, long value, long valueToNext);

	public delegate void OtherRankStubDelegate(int rank, string name, string description, 
											   long value, string reward, long rewardQty);

	/// <summary>
	/// ratio is the average per-condition progress computed in CreateAchievementStubs; rewards and
	/// qtys are parallel arrays.
	/// </summary>
	public delegate void AchievementStubsDelegate(string id, string name, string desc, 
												  float ratio, string[] rewards, int[] qtys, string image);

#pragma warning disable 67

	/// <summary>
	/// onMissionComplete fires at once for every completion; the notification event may be held
	/// until a round ends.
	/// </summary>
	public static event Action<CompletionStubContainer> onMissionComplete = null;
	public static event Action<CompletionStubContainer> onMissionCompleteNotification = null;

	/// <summary>
	/// Completions held back during a round, delivered by DoPendingMissionCompletes.
	/// </summary>
	static List<CompletionStubContainer> pendingMissionCompletes = new List<CompletionStubContainer>();
	/// <summary>
	/// Delivers and clears pending completions only when a notification handler is attached. With
	/// no handler they stay queued for a later call.
	/// </summary>
	public static void DoPendingMissionCompletes()
	{
		if (null != onMissionCompleteNotification)
		{
			if (0 < pendingMissionCompletes.Count)
			{
				for (int i = 0; i < pendingMissionCompletes.Count; ++i)
				{
					onMissionCompleteNotification(pendingMissionCompletes[i]);
				}
			}
			
			pendingMissionCompletes.Clear();
		}
	}

	/// <summary>
	/// Fires at once for a completion during a round, while the full notification waits.
	/// </summary>
	public static event Action<CompletionStubContainer> onMissionCompleteToastie = null;

	public static event Action<CompletionStubContainer> onRankUpNotification = null;

	static List<CompletionStubContainer> pendingRankUps = new List<CompletionStubContainer>();
	public static void DoPendingRankUps()
	{
		if (null != onRankUpNotification)
		{
			if (0 < pendingRankUps.Count)
			{
				for (int i = 0; i < pendingRankUps.Count; ++i)
				{
					onRankUpNotification(pendingRankUps[i]);
				}
			}
			
			pendingRankUps.Clear();
		}
	}

	/// <summary>
	/// Fired by AwardOwedReward after an owed set has been granted.
	/// </summary>
	public static Action onRewardOwedAwarded = null;

	public static Action onRewardOffered = null;

	/// <summary>
	/// Fired at the end of every RefreshActiveMissions call, whether or not anything changed.
	/// </summary>
	public static Action onMissionsRefreshed = null;
	
#pragma warning restore 67
#endregion

	/// <summary>
	/// The player's rank is checked when onComplete runs, not when the mission finished, so a
	/// rank-up in between changes which rank's rewards are granted.
	/// </summary>
	static CompletionStubContainer CreateMissionCompletion(Achievement ach) {
		return new CompletionStubContainer(
			ach.id_, 
			GetText(ach.title_), 
			GetText(ach.desc_), 
			ach.image_,
			delegate {
				if (ach.hasRewards) {
					for (int i = 0, count = ach.rewards_.Count; i < count; ++i) {
						AchReward reward = ach.rewards_[i];
						
						if (reward.rankId_ == user_.rankId_) {
							instance.GrantDigitalProduct(reward.rewardId_, (int)reward.qty_);
						}
					}
				}
			});
	}

	/// <summary>
	/// Grants the rank's rewardId_ and qty_ when onComplete runs.
	/// </summary>
	static CompletionStubContainer CreateRankCompletion(Rank rank) {
		return new CompletionStubContainer(
			rank.id_, 
			GetText(rank.title_), 
			GetText(rank.desc_), 
			rank.image_,
			delegate {
				instance.GrantDigitalProduct(rank.rewardId_, (int)rank.qty_);
		});
	}

	/// <summary>
	/// onMissionComplete always fires first, and the notification is then routed by whether a round
	/// is running and whether a handler is attached.
	/// </summary>
	static void MissionComplete(CompletionStubContainer stub) {
		if (null != onMissionComplete)
		{
			onMissionComplete(stub);
		}
		
		// During a round, the completion is queued for the end-of-round notification and only the
		// short toastie event fires now.
		if (MissionsSystem.roundActive) {
			pendingMissionCompletes.Add(stub);

			if (null != onMissionCompleteToastie) {
				onMissionCompleteToastie(stub);
			}
		}
		else
		if (null != onMissionCompleteNotification) {
			onMissionCompleteNotification(stub);
		}
		else {
			// no round, and no notification means we have to do the award here
			pendingMissionCompletes.Add(stub);
		}
	}

	/// <summary>
	/// During a round, the rank-up waits for EndRound. Otherwise a listener receives it, and with
	/// no listener the reward is granted immediately.
	/// </summary>
	static void RankUp(CompletionStubContainer stub) {
		if (roundActive) {
			pendingRankUps.Add(stub);
		}
		else
		if (null != onRankUpNotification) {
			onRankUpNotification(stub);
		}
		else {
			stub.onComplete();
		}
	}

	/// <summary>
	/// Loaded or created in Awake. Most static methods dereference it, so they need Awake to have
	/// run first.
	/// </summary>
	private static User user_;

#region Saving

	/// <summary>
	/// Order matters here: the config is parsed before the user is loaded, because a fresh user
	/// takes the first rank from it. The stat queue exists before the first AddStatMod, and the
	/// stats wrapper is built only after user_ is final.
	/// </summary>
	protected void Awake() {
		instance = this;

		LinkAnalytics();

		// Created before the AddStatMod call further down.
		statMods_ = new Queue<StatMod>();

		// The cache and the first download are set up only when the bundled config is found.
		string configJson = LoadResourceJson(MissionsFilename);
		if (!string.IsNullOrEmpty(configJson)) {
			config_ = new Config();
			config_.Setup(configJson);

			// Stat names declared by the bundled file. CreateAchievementStubs hides missions whose
			// conditions use any other stat, and downloaded configs don't change this list.
			shippedStats = config_.stats_.ToArray();

			cache = new DownloadCache("missions", false, -1 , false);
			DownloadMissionsConfig();
		}

		string filename = Application.persistentDataPath  + "/" + UserFileName;
		string filenameDat = filename + ".dat";
		string filenameTemp = filename + ".tmp";
		string filenameOld = filename + ".old";

		if (null == loadHandler) {
			// A read failure builds a fresh user at the first rank and reports false to
			// Persist.LoadDataOrBackup. The handler is built once and reused.
			loadHandler = s =>
			{
				try {
					user_ = new User(new BinaryReader(s));
				}
				catch {
					user_ = new User();
					user_.rankId_ = !config_.usingRanks ? string.Empty : config_.ranks_[0].id_;

					return false;
				}

				return true;
			};
		}

		// Tries the main file and its temporary and old copies through Persist; if none loads, a
		// fresh user is created below.
		bool loaded = Persist.LoadDataOrBackup(filenameDat, filenameTemp, filenameOld, loadHandler, true);
		if (!loaded) {
			user_ = new User();
			// Set to empty rather than null when ranks aren't used, because User.Save writes
			// rankId_ with BinaryWriter.Write(string), which rejects null.
			user_.rankId_ = !config_.usingRanks ? string.Empty : config_.ranks_[0].id_;
		}

		// Counts a session start; a later ApplyStatMods applies it.
		AddStatMod("logged_in", StatOp.Add, 1);

		// Must follow the load, since it wraps the loaded user's stats dictionary.
		statsCollection_ = new StatsCollection(user_.stats_);

		// Runs before any queued mod is applied, so the logged_in change isn't yet visible to this
		// pass.
		Process();
	}

	static bool bSavingRequired = false;
	/// <summary>
	/// Only raises a flag; Update writes the file during its next frame.
	/// </summary>
	public static void Save() {
		bSavingRequired = true;
	}

	/// <summary>
	/// Serializes the whole user record into memory first, then hands the bytes to Persist, using
	/// the same .dat, .tmp and .old names that Awake reads.
	/// </summary>
	static void Save_() {
		bSavingRequired = false;

		MemoryStream stream = new MemoryStream();
		using (BinaryWriter writer = new BinaryWriter(stream))
		{
			user_.Save(writer);
			
			byte[] data = new byte[stream.Length];
			stream.Position = 0;
			stream.Read(data, 0, (int)stream.Length);
			
			string filedir = Application.persistentDataPath;
			string filename = filedir + "/" + UserFileName;
			string filenameDat = filename + ".dat";
			string filenameTemp = filename + ".tmp";
			string filenameOld = filename + ".old";
						
			Persist.SaveDataWithBackup(filenameDat, filenameTemp, filenameOld, delegate(Stream s) {
				s.Write(data, 0, data.Length);
			}, true);
		}
	}
    
    virtual protected void LinkAnalytics()
    {
    }

	/// <summary>
	/// Returns null when no TextAsset is found at the path.
	/// </summary>
	static string LoadResourceJson(string filename) {
		string adjFile = Global.ResourceRoot + "/" + filename;
		
		TextAsset asset = Resources.Load<TextAsset>(adjFile);
		if (null != asset) {
			return asset.text;
		}

		return null;
	}

#endregion

#region Rounds

	/// <summary>
	/// Stat names from the bundled config, captured once in Awake.
	/// </summary>
	static string[] shippedStats;

	static void ClearProgressiveStats() {
		progressiveStats.Clear();
	}

	/// <summary>
	/// The last absolute value reported for each progressive stat in this round. It is cleared when
	/// the round ends or is cancelled.
	/// </summary>
	private static Dictionary<string, int> progressiveStats = new Dictionary<string, int>();

	// return true if stat updated, false if been same value since last progressive update
	protected static bool UpdateProgressiveStat(string stat, int value) {
		// Turns absolute readings into increments: with 5 recorded and a new reading of 8, 3 is
		// added through IncrementStat and 8 becomes the recorded value. A stat's first call only
		// registers it and returns true.
		int initial;
		if (progressiveStats.TryGetValue(stat, out initial)) {
			int delta = value - initial;
			if (delta != 0) {
				IncrementStat(stat, value - initial);
				
				progressiveStats[stat] = value;
			}
			else {
				return false;
			}
		}
		else {
			// register stat
			progressiveStats.Add(stat, initial);
		}

		return true;
	}

	/// <summary>
	/// Subclasses poll game values here and return true when something changed, so that Update
	/// applies the mods and reprocesses.
	/// </summary>
	protected virtual bool ApplyProgressiveStats()
	{
		return false;
	}

    protected virtual void _StartRound() {
    }

	/// <summary>
	/// An active round is ended properly first. The round counter increases before the round is
	/// marked active, so per-round stats see a new round number and restart from the first change.
	/// </summary>
	public static void StartRound() {
		if (user_.roundActive_) {
			EndRound();
		}

		instance._StartRound();

		++user_.round_;

		user_.roundActive_ = true;
	}

    protected virtual void _EndRound() {
    }

	/// <summary>
	/// Does nothing unless a round is active. Progressive tracking is cleared before the hooks run,
	/// so a late tick can't add to the finished round.
	/// </summary>
	public static void EndRound() {
		if (user_.roundActive_) {
			
			ClearProgressiveStats();
			
			instance.ApplySessionStats();

			instance._EndRound();

			// Pending notifications are delivered before roundActive_ is cleared.
			DoPendingMissionCompletes();
			DoPendingRankUps();

			// The rounds increment and any other queued mods are applied while the round is still
			// active, so they also count toward per-round stats.
			AddStatMod("rounds", StatOp.Add, 1);
			ApplyStatMods();

			user_.roundActive_ = false;

			Process();
			Save();
		}
	}

	/// <summary>
	/// Clears progressive tracking and calls the end hook. It skips the session stats, pending
	/// notifications, stat application, processing and saving that EndRound does.
	/// </summary>
	public static void CancelRound() {
		if (user_.roundActive_) {
			
			ClearProgressiveStats();

			instance._EndRound();
		}
	}

	public static bool roundActive {
		get {
			return user_.roundActive_;
		}
	}

#endregion

	public static bool Available {
		get {
			return true;
		}
	}

	/// <summary>
	/// Records the named mission as completed, without any reward, in each set that contains it, so
	/// RefreshActiveMissions later treats it as done and replaces it.
	/// </summary>
	public static void CancelMission(string name) {
		RefreshDate();

		bool bDirty = false;

		// Update mssions
		for (int i = 0, iCount = config_.achSets_.Count; i < iCount; ++i) {
			AchievementSet achSet = config_.achSets_[i];

			// find mission
			Achievement ach = achSet.achievements_.Find(it => it.id_ == name);
			if (null == ach) {
				continue;
			}
			
			// only get places the user is in
			UserAchSet uas;
			if (user_.achs_.TryGetValue(achSet.id_, out uas)) {
				// not active in this set. so our mission doesn't even apply
				if (uas.completedAchs_.ContainsKey(name)) {
					return;
				}
			}
			else {
				// no active missions were assigned by chance, so we assigned one
				uas = new UserAchSet();
				user_.achs_[achSet.id_] = uas;
				
				// The new record is stamped with the current period so Process doesn't discard it
				// straight away.
				switch (achSet.recurs_) {
				case Recurs.Daily:
					uas.dayWeekMonth_ = day;
					break;
				case Recurs.Weekly:
					uas.dayWeekMonth_ = week;
					break;
				case Recurs.Monthly:
					uas.dayWeekMonth_ = month;
					break;
				}
			}

			UserAch ua = new UserAch();
			uas.completedAchs_[ach.id_] = ua;
			
			ua.date_ = utcNow;
			
			bDirty = true;
		}

		if (bDirty) {
			Save();
		}
		
		Process();
	}

	/// <summary>
	/// For each set the user has, every assigned mission still in the config is recorded as
	/// completed, and the assigned list is emptied. Because the missions leave missions_,
	/// RefreshActiveMissions won't count them toward missionsCompletedToday.
	/// </summary>
	public static void CancelAllMissions() {
		RefreshDate();
		
		bool bDirty = false;

		if (config_.hasAchievementSets) {
			for (int i = 0, iCount = config_.achSets_.Count; i < iCount; ++i) {
				AchievementSet achSet = config_.achSets_[i];
				
				UserAchSet uas;
				if (user_.achs_.TryGetValue(achSet.id_, out uas)) {
					// Iterates backwards so RemoveAt doesn't shift entries not yet visited.
					for (int j = uas.missions_.Count - 1; j >= 0; --j) {
						string missionId = uas.missions_[j];
						Achievement ach = achSet.achievements_.Find(a => a.id_ == missionId);
						if (null != ach) {
							UserAch ua = new UserAch();
							uas.completedAchs_[ach.id_] = ua;
							
							ua.date_ = utcNow;
						}
						
						uas.missions_.RemoveAt(j);
						
						bDirty = true;
					}
				}
			}
		}
		
		
		if (bDirty) {
			Save();
		}


		Process();
	}

	public static bool AreAssignedMissionsCompleted() {
		// currently only using reward sets for missions, and therefore only need this message then
		return user_.hasHadMissionsAssignedBefore && 0 == GetAssignedMissionsRemaining();
	}

	/// <summary>
	/// Counts unfinished assigned missions in limited sets. Example: 3 assigned, of which one is
	/// completed and one is no longer in the config, gives 3 - 1 - 1 = 1. Unlimited sets add
	/// nothing because they have no assigned list.
	/// </summary>
	public static int GetAssignedMissionsRemaining() {
		if (!config_.hasAchievementSets) {
			return 0;
		}

		int sum = 0;
		for (int i = 0, iCount = config_.achSets_.Count; i < iCount; ++i) {
			AchievementSet achSet = config_.achSets_[i];
			
			// only get places the user is in
			UserAchSet uas;
			if (achSet.activeLimited && user_.achs_.TryGetValue(achSet.id_, out uas)) {
				sum += uas.missions_.Count;

				for(int j=0; j <uas.missions_.Count; ++j)
				{
					string missionId = uas.missions_[j];
					if (uas.completedAchs_.ContainsKey(missionId))
					{
						continue;
					}

					Achievement ach = achSet.achievements_.Find(a => a.id_==missionId);
					if (null == ach)
					{
						sum--;
					}
				}

				foreach (KeyValuePair<string, UserAch> kvp in uas.completedAchs_) {
					if (uas.missions_.Contains(kvp.Key)) {
						sum--;
					}
				}
			}
		}

		return sum;
	}
	/// <summary>
	/// Zero when missions have never been assigned.
	/// </summary>
	public static TimeSpan GetTimeSinceAssignedMissionsLast() {
		RefreshDate();

		if (user_.hasHadMissionsAssignedBefore) {
			return utcNow - user_.lastAssignedMissions_;
		}
		else {
			return System.TimeSpan.Zero;
		}
	}

	/// <summary>
	/// Refresh is due 24 hours after the last assignment, so the result turns negative once that
	/// time has passed.
	/// </summary>
	public static TimeSpan GetTimeTillAssignedMissionsRefresh() {
		RefreshDate();

		if (user_.hasHadMissionsAssignedBefore) {
			DateTime nextRefresh = user_.lastAssignedMissions_.AddDays(1);

			return nextRefresh - utcNow;
		}
		else {
			return TimeSpan.Zero;
		}
	}

	public static bool HasHadMissionsAssignedBefore() {
		return user_.hasHadMissionsAssignedBefore;
	}

	// returns true if there was one owed
	public static bool AwardOwedReward() {
		// Grants each entry that has a positive quantity and an id, fires onRewardOwedAwarded, and
		// then clears the owed set. Clearing also happens when nothing was owed.
		RewardSet rsOwed = user_.rewardOwed;

		if (null != rsOwed) {
			// Award the reward set
			for (int i = 0, c = rsOwed.rewards.Count; i < c; ++i) {
				AchReward ach = rsOwed.rewards[i];

				if  (ach.qty_ > 0 && !string.IsNullOrEmpty(ach.rewardId_)) {
					instance.GrantDigitalProduct(ach.rewardId_, (int)ach.qty_);
				}
			}

			if (null != onRewardOwedAwarded) {
				onRewardOwedAwarded();
			}
		}

		user_.rewardOwed = null;


		return rsOwed != null;
	}

	public static bool RewardOwed() {
		// is currently only using reward sets for missions, so no need to check it's only the finishing of missions that cause a reward to be owed
		return null != user_.rewardOwed;
	}

	public static bool RewardOffered() {
		return null != user_.rewardOffered;
	}

	/// <summary>
	/// An id that isn't in the config is ignored, and no event fires.
	/// </summary>
	public static void SetOfferedReward(string id) {
		
		RewardSet rs = config_.rewardSets.Find(delegate (RewardSet set) {
			return set.id == id;
		});
		
		if (null != rs) {
			// surely we don't really have to check if currently owes/getting things?
			
			// Set the reward
			user_.rewardOffered = rs;
			
			if (null != onRewardOffered) {
				onRewardOffered();
			}
		}

	}

	/// <summary>
	/// Lists the owed set's entries without granting them, including zero-quantity entries that
	/// AwardOwedReward would skip.
	/// </summary>
	public static void GetOwedRewards(Action<string, int> perReward) {
		RewardSet rsOwed = user_.rewardOwed;
		
		if (null != rsOwed) {
			// Award the reward set
			for (int i = 0; i < rsOwed.rewards.Count; ++i) {
				AchReward ach = rsOwed.rewards[i];

				perReward(ach.rewardId_, (int)ach.qty_);
			}
		}
	}
	
	/// <summary>
	/// Lists the offered set's entries in the same way, without granting them.
	/// </summary>
	public static void GetOfferedRewards(Action<string, int> perReward) {
		RewardSet rsOwed = user_.rewardOffered;
		
		if (null != rsOwed) {
			// Award the reward set
			for (int i = 0; i < rsOwed.rewards.Count; ++i) {
				AchReward ach = rsOwed.rewards[i];
				
				perReward(ach.rewardId_, (int)ach.qty_);
			}
		}
	}

	/// <summary>
	/// For each limited set the user has, frees the slots of completed or removed missions and,
	/// when asked, refills them with a random pick of missions not yet done. Each new mission
	/// records stat bases so only later gains count toward it.
	/// </summary>
	public static void RefreshActiveMissions(bool shouldAssignNewMissions = true) {
		RefreshDate();

		bool bDirty = false;

		// Update missions
		if (config_.hasAchievementSets) {
			for (int i = 0, iCount = config_.achSets_.Count; i < iCount; ++i) {
				AchievementSet achSet = config_.achSets_[i];
				
				// only get places the user is in
				UserAchSet uas;
				if (achSet.activeLimited && user_.achs_.TryGetValue(achSet.id_, out uas)) {
					// The daily completion counter resets once its window start is more than 24
					// hours old, and the window restarts from now.
					if (uas.missionsCompletedDate.AddHours(24) < utcNow) {
						uas.missionsCompletedDate = utcNow;
						uas.missionsCompletedToday = 0;
					}

					// Runs backwards so removals don't skip entries; it drops assigned ids that
					// the current config no longer contains.
					for(int j=uas.missions_.Count-1; j>=0; --j)
					{
						string missionId = uas.missions_[j];
						Achievement ach = achSet.achievements_.Find(a => a.id_==missionId);
						if (null == ach)
						{
							uas.missions_.RemoveAt(j);
						}
					}

					List<string> completedToBeReplaced = new List<string>(achSet.activeCount_);
					// keep track of which ones we need to replace
					foreach (KeyValuePair<string, UserAch> kvp in uas.completedAchs_) {
						// A completed assigned mission leaves the list to free its slot. It is
						// remembered so the refill below doesn't pick it again, and it counts
						// toward today's total.
						if (uas.missions_.Contains(kvp.Key)) {
							uas.missions_.Remove(kvp.Key);
							
							completedToBeReplaced.Add(kvp.Key);

							uas.missionsCompletedToday++;
						}
					}

					// see if we already have the max number of missions
					if (uas.missions_.Count >= achSet.activeCount_ 
					    || !shouldAssignNewMissions) {
						// Also stops here when the caller passed false, so only the cleanup above
						// runs.
						continue;
					}

					// Candidates are achievements that are neither assigned nor completed in this
					// set.
					List<Achievement> poss = new List<Achievement>(achSet.achievements_.Count);
					foreach (Achievement ach in achSet.achievements_) {
						// make sure it's not already a mission for the user
						if (uas.missions_.Contains(ach.id_)) {
							continue;
						}
						
						// don't select missions that we've completed
						if (uas.completedAchs_.ContainsKey(ach.id_)) {
							continue;
						}
						
						poss.Add(ach);
					}

					// make sure we have enough valid missions to add to the users mission list
					int num = Mathf.Min(poss.Count, achSet.activeCount_ - uas.missions_.Count);

					// num is compared with the full activeCount_, not with the free slots, so this
					// branch runs whenever fewer than activeCount_ missions can be added. Example:
					// activeCount_ 3 with one mission still assigned allows at most 2, so the
					// completion history is cleared and every achievement except the assigned ones
					// and those just replaced becomes a candidate.
					if (num < achSet.activeCount_)
					{
						// not able to complete required missions, so cheat!
						poss.Clear();
						uas.completedAchs_.Clear();
						
						foreach (Achievement ach in achSet.achievements_) {
							// make sure it's not already a mission for the user
							if (uas.missions_.Contains(ach.id_)) {
								continue;
							}
							
							// don't select missions that we've just completed
							if (completedToBeReplaced.Contains(ach.id_)) {
								continue;
							}
							
							poss.Add(ach);
						}
					}

					// Swaps each position with a random index anywhere in the list; Random.Range
					// with int bounds excludes the maximum. The first num entries therefore form a
					// random pick.
					for (int nItem = 0; nItem < poss.Count; ++nItem) {
						Achievement a = poss[nItem];
						int r = UnityEngine.Random.Range(0, poss.Count);
						poss[nItem] = poss[r];
						poss[r] = a;
					}

					// Recomputed because the reset branch may have changed the candidates.
					num = Mathf.Min(poss.Count, achSet.activeCount_ - uas.missions_.Count);

					// we may have some completed goals where we didn't have enough to choose from when choosing missions
					// so we just want to clamp out the number because we don't want to exceed the total for the day
					num = Mathf.Min(num, Mathf.Max(0, achSet.achievements_.Count - uas.missionsCompletedToday));

					// Example of the limit above: 5 achievements, activeCount_ 3 and 4 completed
					// today allow max(0, 5 - 4) = 1 new mission. The assignment time is stamped
					// only when at least one mission is added.
					if (num > 0) {
						user_.lastAssignedMissions_ = utcNow;
					}

					for (int nMiss = 0; nMiss < num; ++nMiss) {
						Achievement newMissionAch = poss[nMiss];

						// assign the mission
						uas.missions_.Add(newMissionAch.id_);

						// create a new process achievement
						int condCount = newMissionAch.conditions_ != null ? newMissionAch.conditions_.Count : 0;

						UserAch userAch = null;
						// An existing in-progress record is reused, and it keeps the bases of any
						// stats not overwritten below.
						if (!uas.inProgressAchs_.TryGetValue(newMissionAch.id_, out userAch)) {
							userAch = new UserAch();
							uas.inProgressAchs_[newMissionAch.id_] = userAch;
						}

						// capture stat bases
						for (int iCond = 0; iCond < condCount; ++iCond) {
							Condition cond = newMissionAch.conditions_[iCond];

							// Derived stats are compared by absolute value, so they get no base.
							if (DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX)
							    || DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_SUFFIX)
							    || DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_STREAK_SUFFIX)) {
								continue;
							}

							UserStat stat;
							// The base is the stat's current value, so only gains after assignment
							// count; a stat never recorded starts from 0.
							if (user_.stats_.TryGetValue(cond.stat_, out stat)) {
								userAch.statBases_[cond.stat_] = stat.value_;
							}
							else {
								userAch.statBases_[cond.stat_] = 0;
							}
						}
					}

					bDirty = true;
				}
			}
		}

		if (bDirty) {
			Save();
		}

		if (null != onMissionsRefreshed) {
			onMissionsRefreshed();
		}
	}

	/// <summary>
	/// Text that starts with the t9n: prefix is looked up through Translation, using the rest of
	/// the string as the key; any other text is returned as is.
	/// </summary>
	static string GetText(string text) {
		if (DraranorString.StartsWith(text, "t9n:")) {
			return Translation.Get(text.Substring(4));
		}
		else {
			return text;
		}
	}

	/// <summary>
	/// Drains the whole queue in order. Each mod updates the base stat and its per-round, days and
	/// streak stats, and a stat seen for the first time is created with all four initialised.
	/// </summary>
	static void ApplyStatMods() {
		RefreshDate();

		while (statMods_.Count > 0) {
			StatMod sm = statMods_.Dequeue();

			UserStat perRoundStat;
			// The three derived stats are created up front with value 0 and roundDay_ 0, so the
			// rules below treat them as never updated.
			if (!user_.stats_.TryGetValue(sm.name_ + UserStat.PER_ROUND_SUFFIX, out perRoundStat)) {
				perRoundStat = new UserStat();
				user_.stats_[sm.name_ + UserStat.PER_ROUND_SUFFIX] = perRoundStat;
			}

			UserStat daysStat;
			if (!user_.stats_.TryGetValue(sm.name_ + UserStat.FOR_DAYS_SUFFIX, out daysStat)) {
				daysStat = new UserStat();
				user_.stats_[sm.name_ + UserStat.FOR_DAYS_SUFFIX] = daysStat;
			}

			UserStat daysStreakStat;
			if (!user_.stats_.TryGetValue(sm.name_ + UserStat.FOR_DAYS_STREAK_SUFFIX, out daysStreakStat)) {
				daysStreakStat = new UserStat();
				user_.stats_[sm.name_ + UserStat.FOR_DAYS_STREAK_SUFFIX] = daysStreakStat;
			}

			UserStat stat;
			if (user_.stats_.TryGetValue(sm.name_, out stat)) {
				switch (sm.op_) {
				case StatOp.Add:
					stat.value_ += sm.amount_;
					break;
				case StatOp.Set:
					stat.value_ = sm.amount_;
					break;
				}

				// roundDay resetting
				if (user_.roundActive_)
				{
					// In the same round the op applies as usual. A new round restarts the
					// per-round value at the amount whatever the op, so Add 2 in a new round gives
					// 2. Outside a round the per-round stat is left alone.
					if (perRoundStat.roundDay_ == user_.round_) {
						switch (sm.op_) {
						case StatOp.Add:
							perRoundStat.value_ += sm.amount_;
							break;
						case StatOp.Set:
							perRoundStat.value_ = sm.amount_;
							break;
						}
					}
					else {
						perRoundStat.value_ = sm.amount_;
					}
				}

				// by day
				if (daysStat.roundDay_ != day) {
					// Counts each day index once, however many changes that day receives.
					daysStat.value_++;
				}

				// streaks
				if (daysStreakStat.roundDay_ == day-1) {
					// Example with today as day d: a stamp of d - 1 extends the streak by one, an
					// older stamp restarts it at 1, and a stamp of d leaves it unchanged.
					daysStreakStat.value_++;
				}
				else if (daysStreakStat.roundDay_ < day-1)
				{
					daysStreakStat.value_ = 1;
				}

				// All four stamps are written after the comparisons above, which depend on the
				// previous stamps.
				stat.roundDay_ = day;
				perRoundStat.roundDay_ = user_.round_;
				daysStat.roundDay_ = day;
				daysStreakStat.roundDay_ = day;
			}
			else {
				// First change of a stat: the derived stats start at one day and a one-day streak,
				// and the per-round value counts only inside a round.
				stat = new UserStat();
				stat.value_ = sm.amount_;
				perRoundStat.value_ = user_.roundActive_ ? sm.amount_ : 0;
				daysStat.value_ = 1;
				daysStreakStat.value_ = 1;

				stat.roundDay_ = day;
				perRoundStat.roundDay_ = user_.round_;
				daysStat.roundDay_ = day;
				daysStreakStat.roundDay_ = day;

				user_.stats_.Add(sm.name_, stat);
			}	
		}
	}

	/// <summary>
	/// Filled by AddStatMod and drained only by ApplyStatMods.
	/// </summary>
	private static Queue<StatMod> statMods_;

	/// <summary>
	/// Reports the player's current rank and progress toward the following rank in list order.
	/// Nothing is reported when the player's rank id isn't in the config.
	/// </summary>
	public static void CreateRankStub(RankStubDelegate onCreateStub) {
		if (!config_.usingRanks) {
			return;
		}

		int nRankCur = -1;
		int nRankNext = -1;
		for (int i = 0, count = config_.ranks_.Count; i < count; ++i) {
			Rank rank = config_.ranks_[i];

			if (rank.id_ == user_.rankId_) {
				nRankCur = i;
			}

			// The next rank is simply the entry after the current one in list order.
			if (-1 != nRankCur && i > nRankCur) {
				nRankNext = i;
				break;
			}
		}

		if (-1 != nRankCur) {
			if (-1 != nRankNext) {
				Rank rankCur = config_.ranks_[nRankCur];
				Rank rankNext = config_.ranks_[nRankNext];

				UserStat stat;
				if (user_.stats_.TryGetValue(rankCur.stat_, out stat)) {
					long valueRelative = stat.value_ - rankCur.value_;
					long valueToNextRank= rankNext.value_ - rankCur.value_;

					// Example: a current threshold of 100, a next threshold of 300 and a stat of
					// 250 give 150 of 200, a ratio of 0.75.
					float ratio = (float)valueRelative / (float)valueToNextRank;

					onCreateStub(nRankCur, GetText(rankCur.title_), GetText(rankCur.desc_), ratio, valueRelative, valueToNextRank);
				}
				else {
					long valueToNextRank= rankNext.value_ - rankCur.value_;
					
					onCreateStub(nRankCur, GetText(rankCur.title_), GetText(rankCur.desc_), 0.0f, 0, valueToNextRank);
				}
			}
			else {
				Rank rankCur = config_.ranks_[nRankCur];

				// Top rank: full progress and nothing left to reach.
				onCreateStub(nRankCur, GetText(rankCur.title_), GetText(rankCur.desc_), 1.0f, 0, 0);
			}
		}
	}

	/// <summary>
	/// Reports the count first so the receiver can size its list, then each rank in config order.
	/// </summary>
	public static void CreateOtherRankStubs(Action<int> onCreateList, OtherRankStubDelegate onCreateStub) {
		if (!config_.usingRanks) {
			return;
		}

		int count = config_.ranks_.Count;

		onCreateList.Invoke(count);

		for (int i = 0; i < count; ++i) {
			Rank r = config_.ranks_[i];
			onCreateStub(i, GetText(r.title_), GetText(r.desc_), r.value_, r.rewardId_, r.qty_);
		}
	}

	/// <summary>
	/// Builds progress stubs for visible missions. Sets outside their window are skipped, and
	/// limited sets show only assigned missions. Progress is derived from the stats the same way
	/// Process tests them.
	/// </summary>
	public static void CreateAchievementStubs(Action<int> onCreateList, AchievementStubsDelegate onCreateStub) {
		if (!config_.hasAchievementSets) {
			return;
		}

		// get fresh date
		RefreshDate();

		int achSetCount = config_.achSets_.Count;
			
		int totalCount = 0;
		for (int i = 0; i < achSetCount; ++i) {
			totalCount += config_.achSets_[i].achievements_.Count;
		}
			
		// Stubs are collected first so that onCreateList receives the final count before any stub
		// is created.
		List<Action> actions = new List<Action>(totalCount);

		// for storing list so not having to recreate each achievement condition
		List<float> poss = new List<float>(1);

		for (int nSet = 0; nSet < achSetCount; ++nSet) {
			AchievementSet achSet = config_.achSets_[nSet];
				
			UserAchSet uas;
			user_.achs_.TryGetValue(achSet.id_, out uas);

			// Sets outside their start and end window show nothing.
			if (utcNow >= achSet.starts_ && utcNow <= achSet.ends_) {
				for (int nAch = 0, achCount = achSet.achievements_.Count; nAch < achCount; ++nAch) {
					// only missions assigned to the user are shown for limited sets
					if (achSet.activeLimited && (null == uas || !uas.missions_.Contains(achSet.achievements_[nAch].id_))) {
						continue;
					}

					Achievement ach = achSet.achievements_[nAch];

					bool customstat = false;

					// work out rewards
					string[] rewards = ach.rewards_.ConvertAll(a => a.rewardId_).ToArray();					
					int[] qtys = ach.rewards_.ConvertAll(a => (int)a.qty_).ToArray();


					// Completed missions show full progress.
					if (null != uas && uas.completedAchs_.ContainsKey(ach.id_)) {

						actions.Add(() => onCreateStub(ach.id_, 
							               GetText(ach.title_), 
							               GetText(ach.desc_), 
							               1, 
							               rewards, 
							               qtys, 
							               ach.image_));
					}
					else {

						UserAch userAchProg = null;
						if (!uas.inProgressAchs_.TryGetValue(ach.id_, out userAchProg)) {
							onCreateStub(ach.id_, 
							             GetText(ach.title_), 
							             GetText(ach.desc_), 
							             0,
							             rewards, 
							             qtys, 
							             ach.image_);
						}
						else {
							poss.Clear();

							// Each condition contributes a progress value between 0 and 1, except
							// that Greater conditions may exceed 1; the values are averaged below.
							int condCount = (null == ach.conditions_) ? 0 : ach.conditions_.Count;
							for (int iCond = 0; iCond < condCount; ++iCond) {
								// get condition
								Condition cond = ach.conditions_[iCond];

								// strip off the suffix
								string cond_stat = cond.stat_;
								// Suffixes are stripped, so kills_per_round is checked as kills
								// against shippedStats. A condition on any stat outside the
								// bundled file's list hides the whole mission.
								if (DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX)) {
									cond_stat = cond_stat.Substring(0, cond_stat.Length - UserStat.PER_ROUND_SUFFIX.Length);
								}
								else if (DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_SUFFIX)) {
									cond_stat = cond_stat.Substring(0, cond_stat.Length - UserStat.FOR_DAYS_SUFFIX.Length);
								}
								else if (DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_STREAK_SUFFIX)) {
									cond_stat = cond_stat.Substring(0, cond_stat.Length - UserStat.FOR_DAYS_STREAK_SUFFIX.Length);
								}

								// if the base stat isn't in the shipped stats the mission is not shown
								customstat |= !Array.Exists(shippedStats, s => s == cond_stat);

								// per round stats show no progress
								if (DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX)) {
									poss.Add(0);
								}
								else {
									// get the current player stat
									UserStat stat;
									if (user_.stats_.TryGetValue(cond.stat_, out stat)) {
										long value = stat.value_;
											
										//base stat by which to add or subtract
										if (!DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX) 
										    && !DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_SUFFIX)
										    && !DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_STREAK_SUFFIX)) {
											long baseStat;
											// Like Process, this records the current value as the
											// base on first sight, so that condition starts from
											// zero progress.
											if (!userAchProg.statBases_.TryGetValue(cond.stat_, out baseStat)) {
												// add base if isn't in dictionary
												baseStat = stat.value_;
												userAchProg.statBases_[cond.stat_] = baseStat;
											}

											value = stat.value_ - baseStat;
										}
										
										// Equal and NotEqual report 0 or 1, and Less and LessEqual
										// report 1 while the value is below the target. Greater
										// and GreaterEqual report value over target without
										// clamping, so 6 toward a target of 4 gives 1.5.
										switch (cond.comparison_) {
										case Comparison.Equal:
											poss.Add(0 == (value - cond.value_) ? 1.0f : 0);
											break;
										case Comparison.Less:
										case Comparison.LessEqual:
											poss.Add(value >= cond.value_ ? 0 : 1.0f);
											break;
										case Comparison.Greater:
										case Comparison.GreaterEqual:
											poss.Add((float)(value)/(float)(cond.value_));
											break;
										case Comparison.NotEqual:
											poss.Add(0 != (value - cond.value_) ? 1.0f : 0);
											break;
										}
									}
									else {
										poss.Add(0);
									}
								}
							}

							// work out aggregate
							float ratio = 0.0f;
							// The mission's ratio is the mean of its conditions: 1, 0.5 and 0
							// average to 0.5.
							if (0 < poss.Count) {
								for (int n = 0; n < poss.Count; ++n) {
									ratio += poss[n];
								}

								ratio /= poss.Count;
							}
	
							if (!customstat) {
								actions.Add(() => onCreateStub(ach.id_, 
								           GetText(ach.title_), 
								           GetText(ach.desc_), 
								           ratio, 
								           rewards, 
								           qtys, 
								           ach.image_));
							}

							continue;
						}

					}
				}
			}
		}

		onCreateList.Invoke(actions.Count);

		for (int n = 0; n < actions.Count; ++n) {
			actions[n].Invoke();
		}
	}

	private static DateTime lastCachedDate = DateTime.MinValue;
	/// <summary>
	/// Captures the current UTC time in utcNow for everything done in this pass, and derives the
	/// period indices that Recurs sets and day-based stats compare.
	/// </summary>
	private static void RefreshDate() {
		// get new date
		utcNow = DateTime.UtcNow;

		// check for changes every hour at most
		if (lastCachedDate.AddHours(1) < utcNow) {
			year = utcNow.Year;
			day = utcNow.DayOfYear + year * 365; // careful with leap years
			week = CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(utcNow, CalendarWeekRule.FirstDay, DayOfWeek.Sunday);
			// The month index grows by one across a year change: month 12 of year y gives 12 +
			// 12y, and month 1 of y + 1 gives 13 + 12y.
			month = utcNow.Month + (year * 12);
		}
	}

    /// <summary>
    /// Shared time for the current pass. RefreshDate sets it, and the methods that read it call
    /// RefreshDate first.
    /// </summary>
    static public DateTime utcNow;
    static int year;
    static long day;
    static long week;
    static long month;

	/// <summary>
	/// Central evaluation pass. It cancels stale assignments, expires set records whose period or
	/// window has ended, tests the conditions of live missions, promotes ranks, and turns an
	/// offered reward set into an owed one when the last assigned mission has just finished. It
	/// ends by stamping lastProcessed_ and firing onProcess.
	/// </summary>
	private static void Process() {
		RefreshDate();

		// Captured before anything changes, so the reward check at the end can tell whether this
		// pass finished the last mission.
		int nMissionsLeft = config_.usingRewardSets ? GetAssignedMissionsRemaining() : 0;
		if (config_.usingRewardSets && nMissionsLeft > 0) {
			// Assigned missions left unfinished for a day or more are all cancelled.
			// CancelAllMissions runs Process itself, so this pass stops here.
			if (GetTimeSinceAssignedMissionsLast().Days >= 1) {
				CancelAllMissions();
				return;
			}
		}

		// Update mssions
		if (config_.hasAchievementSets) {
			for (int i = 0, iCount = config_.achSets_.Count; i < iCount; ++i) {
				AchievementSet achSet = config_.achSets_[i];
				
				// only get places the user is in
				UserAchSet uas;
				if (user_.achs_.TryGetValue(achSet.id_, out uas)) {
					// A period-based record from an earlier period is dropped whole, assignments
					// included, and is recreated below for the current period.
					switch (achSet.recurs_) {
					case Recurs.Daily:
						if (uas.dayWeekMonth_ != day) {
							user_.achs_.Remove(achSet.id_);
							uas = null;
						}
						break;
					case Recurs.Weekly:
						if (uas.dayWeekMonth_ != week) {
							user_.achs_.Remove(achSet.id_);
							uas = null;
						}
						break;
					case Recurs.Monthly:
						if (uas.dayWeekMonth_ != month) {
							user_.achs_.Remove(achSet.id_);
							uas = null;
						}
						break;
					case Recurs.OnCompletion:
						// check if all has been completed, and if so, reset and do it all again!
						bool completed2 = true;
						for (int nAchInCurrentSet = 0; nAchInCurrentSet < achSet.achievements_.Count; ++nAchInCurrentSet) {
							Achievement ach = achSet.achievements_[nAchInCurrentSet];
							if (!uas.completedAchs_.ContainsKey(ach.id_)) {
								completed2 = false;
								break;
							}
						}
						
						if (completed2) {
							user_.achs_.Remove(achSet.id_);
							uas = null;
						}
						break;
					}
					
					
					// Records of sets past their end date are dropped.
					if (null != uas && utcNow > achSet.ends_) {
						user_.achs_.Remove(achSet.id_);
						uas = null;
					}
				}

				// Per-round stats to zero once the whole set has been checked, so every mission in
				// the set sees the same values.
				List<string> statsToReset = new List<string>(5);

				if (utcNow >= achSet.starts_ && utcNow <= achSet.ends_) {
					for (int nAch = 0, achCount = achSet.achievements_.Count; nAch < achCount; ++nAch) {
						Achievement possAch = achSet.achievements_[nAch];

						// create new uas
						if (null == uas) {
							uas = new UserAchSet();
							user_.achs_[achSet.id_] = uas;

							switch (achSet.recurs_) {
							case Recurs.Daily:
								uas.dayWeekMonth_ = day;
								break;
							case Recurs.Weekly:
								uas.dayWeekMonth_ = week;
								break;
							case Recurs.Monthly:
								uas.dayWeekMonth_ = month;
								break;
							}
						}

						// check if achievement is assigned
						if (achSet.activeLimited && !uas.missions_.Contains(possAch.id_)) {
							continue;
						}

						// check if achievement already completed
						if (!uas.completedAchs_.ContainsKey(possAch.id_)) {
							bool bValid = true;

							int condCount = (null == possAch.conditions_) ? 0 : possAch.conditions_.Count;

							UserAch uap = null;
							if (!uas.inProgressAchs_.TryGetValue(possAch.id_, out uap)) {
								uap = new UserAch();
								uas.inProgressAchs_[possAch.id_] = uap;
							}

							// Every condition must hold for the mission to complete.
							for (int iCond = 0; iCond < condCount; ++iCond) {
								// get condition
								Condition cond = possAch.conditions_[iCond];

								// test value against stat value
								UserStat stat;
								if (user_.stats_.TryGetValue(cond.stat_, out stat)) {
									long value = stat.value_;

									//base stat by which to add or subtract
									if (!DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX) 
									    && !DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_SUFFIX)
									    && !DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_STREAK_SUFFIX)) {

										long baseStat;
										if (!uap.statBases_.TryGetValue(cond.stat_, out baseStat)) {
											// add base if isn't in dictionary
											baseStat = stat.value_;
											uap.statBases_[cond.stat_] = baseStat;
										}

										value = stat.value_ - baseStat;
									}

									// After a condition fails, the remaining conditions still get
									// their bases recorded but are not compared, so bValid stays
									// false.
									if (!bValid) {
										continue;
									}

									switch (cond.comparison_) {
									case Comparison.Equal:
										bValid = value == cond.value_;
										break;
									case Comparison.Greater:
										bValid = value > cond.value_;
										break;
									case Comparison.GreaterEqual:
										bValid = value >= cond.value_;
										break;
									case Comparison.Less:
										bValid = value < cond.value_;
										break;
									case Comparison.LessEqual:
										bValid = value <= cond.value_;
										break;
									case Comparison.NotEqual:
										bValid = value != cond.value_;
										break;
									}
								}
								else {
									// stat DNE
									// check if custom stat
									if (config_.stats_.Contains(cond.stat_) 
									    && !DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX) 
									    && !DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_SUFFIX)
									    && !DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_STREAK_SUFFIX)) {
										// A stat declared in the config but never recorded gets
										// base 0, so the first value it reaches counts in full.
										uap.statBases_[cond.stat_] = 0;
									}
									
									bValid = false;
								}
							}

							// if not valid we need to capture stats to prevent an unfair completion
							if (!bValid && condCount > 1) {
								// capture stat bases
								for (int iCond = 0; iCond < condCount; ++iCond) {
									// Example: kills >= 5 and wins >= 1, with 5 kills but no win.
									// Both bases move to the current values, so the kills must be
									// earned again together with a win. Single-condition missions
									// skip this step.
									Condition cond = possAch.conditions_[iCond];

									if (DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX) 
									    || DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_SUFFIX)
									    || DraranorString.EndsWith(cond.stat_, UserStat.FOR_DAYS_STREAK_SUFFIX)) {
										continue;
									}

									UserStat stat;
									if (user_.stats_.TryGetValue(cond.stat_, out stat)) {
										uap.statBases_[cond.stat_] = stat.value_;
									}
									else {
										uap.statBases_[cond.stat_] = 0;
									}
								}

								// reset all the round stats
								for (int iCond = 0; iCond < condCount; ++iCond) {
									Condition cond = possAch.conditions_[iCond];
									if (DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX)) {
										statsToReset.Add(cond.stat_);
									}
								}
							}

							// test if valid and completed
							if (bValid) {
								// reset all the round stats
								for (int iCond = 0; iCond < condCount && false != bValid; ++iCond) {
									Condition cond = possAch.conditions_[iCond];
									if (DraranorString.EndsWith(cond.stat_, UserStat.PER_ROUND_SUFFIX)) {
										statsToReset.Add(cond.stat_);
									}
								}

								// register the completed achievement
								{
									// The completion record replaces any earlier one; the
									// in-progress record is left in place.
									UserAch ua = new UserAch();
									uas.completedAchs_[possAch.id_] = ua;
									
									ua.date_ = utcNow;
								}
								
								// Queued rather than applied, so it appears in the next
								// ApplyStatMods.
								AddStatMod("achievements_completed", StatOp.Add, 1);
								MissionComplete(CreateMissionCompletion(possAch));
							}
						}
					}

					for (int nStatReset = 0; nStatReset < statsToReset.Count; ++nStatReset) {
						string statName = statsToReset[nStatReset];
						UserStat stat;
						if (user_.stats_.TryGetValue(statName, out stat)) {
							user_.stats_[statName].value_ = 0;
						}
					}
				}			
			}
		}

		// check ranks
		if (config_.usingRanks) {
			int rankCount = config_.ranks_.Count;
			// With a single rank there is nowhere to move.
			if (1 != rankCount) {
				int nRankCur = -1;
				int nRankNext = -1;
				for (int i = 0; i < rankCount; ++i) {
					Rank rank = config_.ranks_[i];
					
					if (rank.id_ == user_.rankId_) {
						nRankCur = i;
					}
					
					UserStat stat;
					// The last rank in list order whose threshold is met wins, so several ranks
					// can be passed at once. From index 0 with the thresholds for 1 and 2 met, the
					// user moves to 2, and only rank 2's RankUp fires, with its reward.
					if (i > nRankCur && user_.stats_.TryGetValue(rank.stat_, out stat)) {
						// if the stat value for the stat named in the rank is greater than the next rank's we set the next rank
						if (stat.value_ >= rank.value_) {
							nRankNext = i;
						}
					}
				}
				
				if (nRankNext > nRankCur) {
					Rank rankNext = config_.ranks_[nRankNext];
					
					user_.rankId_ = rankNext.id_;
					
					RankUp(CreateRankCompletion(rankNext));
				}
			}
		}

		// check what rewards have been earned
		if (config_.usingRewardSets) {
			RewardSet rsOffered = user_.rewardOffered;

			// The offered set becomes owed only on the pass that finishes the last assigned
			// mission: missions must have remained at the start of the pass and none remain now.
			if (null != rsOffered && nMissionsLeft > 0 && 0 == GetAssignedMissionsRemaining())
			{
				// Transfer reward set
				user_.rewardOwed = rsOffered;
				user_.rewardOffered = null;

				if (null != onRewardOwed) {
					onRewardOwed();
				}

				Save();
			}
		}

		// Stamped last; Update waits 3 seconds after it before the next batch of stat mods.
		user_.lastProcessed_ = utcNow;
		if (null != onProcess) {
			onProcess();
		}
	}

	/// <summary>
	/// Performs the same transfer as the end of Process, but without requiring that missions
	/// remained beforehand and without saving.
	/// </summary>
	public static void MoveOfferedRewardToOwedReward() {
		RewardSet rsOffered = user_.rewardOffered;
		
		if (null != rsOffered && 0 == GetAssignedMissionsRemaining())
		{
			// Transfer reward set
			user_.rewardOwed = rsOffered;
			user_.rewardOffered = null;
			
			if (null != onRewardOwed) {
				onRewardOwed();
			}
		}
	}

	public static Action onProcess;

#endregion

	/// <summary>
	/// Actions to run on Update's thread, one per semaphore count; access is locked on the queue
	/// itself.
	/// </summary>
	private static readonly Queue<System.Action> UpdateOnMainThreadActions = new Queue<Action>();
	/// <summary>
	/// Initial count 0 and maximum 32. Update's zero-timeout wait takes one count per action, and
	/// releasing beyond 32 outstanding counts throws SemaphoreFullException.
	/// </summary>
	private static Semaphore semRequest = new Semaphore(0, 32);

	private static bool needsGrantDigitalProductItemFinalize = false;

	/// <summary>
	/// Fired when an offered reward set becomes owed.
	/// </summary>
	public static Action onRewardOwed;

	private static System.Action<CloudConfig> onGotCloudConfig;
	/// <summary>
	/// Built once in Awake and reused.
	/// </summary>
	private static Persist.LoadDataHandler loadHandler;
}

/*
 * Loads achievement and leaderboard ID mappings from a JSON text resource at Global.ResourceRoot +
 * "/config", once, on first access to instance. Each entry maps a key to its Game Center and
 * Google Play Games IDs and gets a sequential id. If the resource is missing, both dictionaries
 * are empty.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

public class GameCenter_GPGSConfig{
	[System.Serializable]
	public class Achievement{
		public string  gamecenterID;
		public string  gpgsID;
		public int 	id;
	};

	[System.Serializable]
	public class Leaderboard{		
		public string 	gamecenterID;
		public string 	gpgsID;
		public int 	id;
	};


	public Dictionary<string, Achievement> achievements { get; private set; }
	public Dictionary<string, Leaderboard> leaderboards { get; private set; }

	static GameCenter_GPGSConfig _instance;
	private GameCenter_GPGSConfig ()
	{
		string path = Global.ResourceRoot + "/config";
		var json = Resources.Load<TextAsset>(path);
		if (json != null)
		{
			var config = Json.Deserialize(json.ToString()) as Dictionary<string, object>;
			object achievementsObj;
			// If the file loads but lacks a section, that section's dictionary stays null.
			if(config.TryGetValue("achievements", out achievementsObj)){
				int idCounter = 0;
				var achievementsDict = achievementsObj as Dictionary<string, object>;
				achievements = new Dictionary<string, Achievement>(achievementsDict.Count);
				foreach(var kvp in achievementsDict){
					var itemData = kvp.Value as Dictionary<string, object>;
					var item = new Achievement();
					// Each entry must have "gcID" and "gpgsID" keys, because indexing a missing
					// key throws.
					item.gamecenterID = itemData["gcID"] as string;
					item.gpgsID = itemData["gpgsID"] as string;
					// Ids start at 0 and follow the enumeration order of the parsed section; the
					// third entry gets 2.
					item.id = idCounter++;
					achievements.Add(kvp.Key, item);
				}
			}

			object leaderboardsObj;
			if(config.TryGetValue("leaderboards", out leaderboardsObj)){
				int idCounter = 0;
				var leaderboardsDict = leaderboardsObj as Dictionary<string, object>;
				leaderboards = new Dictionary<string, Leaderboard>(leaderboardsDict.Count);
				foreach(var kvp in leaderboardsDict){
					var itemData = kvp.Value as Dictionary<string, object>;
					var item = new Leaderboard();
					item.gamecenterID = itemData["gcID"] as string;
					item.gpgsID = itemData["gpgsID"] as string;
					item.id = idCounter++;
					leaderboards.Add(kvp.Key, item);
				}
			}
		}else{
			achievements = new Dictionary<string, Achievement>();
			leaderboards = new Dictionary<string, Leaderboard>();
		}
	}
	public static GameCenter_GPGSConfig instance {
		get {
			if (_instance == null) {
				_instance = new GameCenter_GPGSConfig();
			}
			return _instance;
		}
	}
}

/*
 * Holds the designer-set list of end-of-run banners, loaded lazily from Resources, and picks which
 * banner to show after a run. GetEligiblePopup counts down a per-banner counter kept in
 * GameManager.popupTracker, seeding it from each banner's totalRuns on first use. Banners whose
 * distance condition has been met often enough become candidates, and the one with the lowest
 * priority value wins. ProcessReward then pays out coins, doubled distance or timed abilities.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

[CreateAssetMenu(fileName = "PopupDatabase", menuName = "Dataset/Popup Database")]
public class PopUpBannerDatabase : ScriptableObject {
	[Serializable]
	public class RewardType {
		public enum Type {
			DoubleDistance,
			Armor,
			Shield,
			LMG,
			Missiles,
		}
		public RewardType.Type reward;
	}
	[Serializable]
	public class PopupBanner {
		[Header("Label - only used in editor for sanity")]
		public string label;
		[Header("ID")]
		public string[] translationIDs;

		[Header("Conditions")]
		public bool distanceGreater = true;
		public float distance;
		public int totalRuns;
		public bool inARow;
		public string iconURL;
		public int priority;

		[Header("Rewards")]
		public int coins;
		public RewardType[] rewardTypes;

		[HideInInspector] public int translationIdIndex;
		/// <summary>
		/// Each read picks a random translation ID and stores its index, so description must be
		/// read after title to describe the same entry.
		/// </summary>
		[HideInInspector] public string title {
			get {
				translationIdIndex = UnityEngine.Random.Range(0, translationIDs.Length);
				return Translation.Get(translationIDs[translationIdIndex]);
			}
		}
		[HideInInspector] public string description {
			get {
				return Translation.Get(translationIDs[translationIdIndex] + ".desc");
			}
		}
	}

	

	private static PopUpBannerDatabase _instance;
	public static PopUpBannerDatabase instance {
		get {
			if (_instance == null) {
				_instance = Resources.Load<PopUpBannerDatabase>(Global.ResourceRoot + "/PopupDatabase");
			}
			return _instance;
		}
	}
		
	public PopupBanner[] data;	//set data in project settings.
	public bool haveDoubledDistance;

	/// <summary>
	/// Every banner's counter is updated on each call. Every qualifying banner resets to totalRuns,
	/// even though only one is returned.
	/// </summary>
	public PopupBanner GetEligiblePopup(float runDistance) {
		List<PopupBanner> popups = new List<PopupBanner>();
		if (GameManager.popupTracker == null) {
			GameManager.popupTracker = GetRewardConditions();
		}
		for (int i = 0; i < data.Length; i++) {
			bool DistanceConditions = false;			
			if (data[i].distanceGreater) {
				if (runDistance >= data[i].distance) {
					DistanceConditions = true;
				}
			} else {
				if (runDistance <= data[i].distance) {
					DistanceConditions = true;
				}
			}
			if (DistanceConditions) {
				//check runs
				GameManager.popupTracker[i] -= 1;
				if (GameManager.popupTracker[i] <= 0) {
					popups.Add(data[i]);
					GameManager.popupTracker[i] = data[i].totalRuns;				}
			} else if (data[i].inARow) {
				GameManager.popupTracker[i]= data[i].totalRuns;
			}


		}
		if (popups.Count == 0) {
			return null;
		}
		// OrderBy is stable, so ties go to the banner listed first in data.
		popups = popups.OrderBy(x => x.priority).ToList();
		return popups[0];
	}

	/// <summary>
	/// Counters pair with data entries by position.
	/// </summary>
	public int[] GetRewardConditions() {
		List<int> temp = new List<int>();
		for (int i = 0; i < data.Length; i++) {
			temp.Add(data[i].totalRuns);
		}
		return temp.ToArray();
	}

	public void ProcessReward(PopupBanner reward) {
		GameManager.DelayInterstitialAd();
		if (reward.coins > 0) {
			GameData.AddCoinsByAd(reward.coins);
			CoinBlinger.instance.SpawnBling(Vector3.zero, reward.coins);
		}
		for (int i = 0; i < reward.rewardTypes.Length; i++) {
			switch (reward.rewardTypes [i].reward) {
			case RewardType.Type.DoubleDistance:
				// Adds the current run's distance again, which doubles it, and records that the
				// doubling happened.
				float distance = GameData.travelledDistance;
				GameData.AddDistanceFromAds (distance);
				haveDoubledDistance = true;
				break;
			case RewardType.Type.Armor:
				GameManager.instance.playerVehicle.abilityManager.SetAdDuration(Vehicle.Ability.Armor, 3.0f);
				break;
			case RewardType.Type.Shield:
				GameManager.instance.playerVehicle.abilityManager.SetAdDuration(Vehicle.Ability.Shield, 20.0f);
				break;
			case RewardType.Type.LMG:
				GameManager.instance.playerVehicle.abilityManager.SetAdDuration(Vehicle.Ability.LMG, 20.0f);
				break;
			case RewardType.Type.Missiles:
				GameManager.instance.playerVehicle.abilityManager.SetAdDuration(Vehicle.Ability.Missiles, 20.0f);
				break;
			}
		}
	}
}

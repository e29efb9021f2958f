using UnityEngine;

public class BrakesAdUnits : MonoBehaviour {
	// These ad units are based on the SDK in the base project and on what is configured in the Unity Dashboard for monetization.
	// If you change these, be sure to update the Unity Dashboard as well as the appropriate SDK wrappers (e.g. checkVideoAdAvailability)
	public const string COIN_AD_PLACEMENT_NAME = "DefaultRewardedVideo";
	public const string COIN_AD_LOW_FUNDS = "LowFundsReward";
	public const string COIN_AD_CAR_PRIZE = "CarPrizeReward";
	/// <summary>
	/// Credits granted per completed coin rewarded video.
	/// </summary>
	public const int COIN_AD_REWARD_COUNT = 40;
	public const string COIN_AD_REWARD_NAME = "Credits";
	
	public const string REVIVE_AD_PLACEMENT_NAME = "ReviveAd";
	public const int REVIVE_AD_REWARD_COUNT = 1;
	public const string REVIVE_AD_REWARD_NAME = "Revive";
	
	public const string POWERUP_PLACEMENT_NAME = "Home_Screen";
	/// <summary>
	/// Seconds of powerup granted per completed ad.
	/// </summary>
	public const int POWERUP_AD_REWARD_COUNT = 20;
	public const string POWERUP_AD_REWARD_NAME = "Seconds";
	
	public const string TRIAL_AD_PLACEMENT_NAME = "IAP_Store";
	public const int TRIAL_AD_REWARD_COUNT = 1;
	public const string TRIAL_AD_REWARD_NAME = "Trial";
	
	/// <summary>
	/// Placement name and reward name share one string here.
	/// </summary>
	public const string POPUP_AD_PLACEMENT_NAME = "distance_reward";
	public const int POPUP_AD_REWARD_COUNT = 1;
	public const string POPUP_AD_REWARD_NAME = "distance_reward";
}

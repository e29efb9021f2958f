/*
 * Static wrapper that reports game events to the AppsFlyer SDK. Setup sets the dev key and app ID,
 * attaches this component to Global.instance's GameObject and requests conversion data. Each event
 * method then builds a string dictionary keyed by AppsFlyer parameter names and passes it to
 * trackRichEvent.
 */
using UnityEngine;
using System.Collections.Generic;

public class DraranorAppsFlyer : MonoBehaviour{

    public DraranorAppsFlyer()
    {
    }

    public static void Setup(string DEV_ID, string IOS_APP_ID, string ANDROID_PACKAGE_NAME)
    {
        AppsFlyer.setAppsFlyerKey(DEV_ID);

		Global.instance.gameObject.AddComponent<DraranorAppsFlyer>();
        AppsFlyer.setAppID(ANDROID_PACKAGE_NAME);
        // The argument names the GameObject that SDK callbacks are sent to; the component added
        // above supplies empty handlers for those callback names.
        AppsFlyer.loadConversionData("Global");
    }
	
	public static void PurchaseEvent(string id, string currency, string price, string quantity)
    {
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        eventValue.Add("af_currency", currency);
        // price must parse as a float or this throws; revenue is rewritten with two decimals, so
        // "0.999" becomes "1.00".
        eventValue.Add("af_revenue", string.Format("{0:f2}", float.Parse(price)));
        eventValue.Add("af_quantity", quantity);
        eventValue.Add("af_content_id", id);
        AppsFlyer.trackRichEvent("af_purchase", eventValue);
    }

    public static void ScoreEvent(string level, string score)
    {
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        eventValue.Add("af_level", level);
        eventValue.Add("af_score", score);
        AppsFlyer.trackRichEvent("af_level_achieved", eventValue);
    }
    public static void AchievementEvent(string description)
    {
        Dictionary<string, string> eventValue = new Dictionary<string, string>();
        eventValue.Add("af_description", description);
        AppsFlyer.trackRichEvent("af_achievement_unlocked", eventValue);
    }

    public static void WatchRewardAdEvent(string placement, bool success)
    {
	    Dictionary<string, string> eventValue = new Dictionary<string, string>();
		eventValue.Add("af_description", placement);
		// bool.ToString yields "True" or "False".
		eventValue.Add("af_success", success.ToString() );
		AppsFlyer.trackRichEvent("reward_video", eventValue);
	}
	
	public static void Event(string eventName, Dictionary<string, string> eventValues)
	{
		// The caller's dictionary is passed through unchanged, with no parameter names added.
		AppsFlyer.trackRichEvent(eventName, eventValues);
	}
	
	public void didFinishValidateReceipt(string validateResult)
	{
	}

	public void didFinishValidateReceiptWithError(string error)
	{
	}
	
	public void onAppOpenAttribution(string validateResult)
	{
	}

	public void onAppOpenAttributionFailure(string error)
	{
	}
	
    public void onInAppBillingSuccess()
	{
	}

	public void onInAppBillingFailure(string error)
	{
	}
	
	public void didReceiveConversionData(string conversionData)
	{
	}

	public void didReceiveConversionDataWithError(string error)
	{
	}
}

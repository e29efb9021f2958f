// Stand-in for AppsFlyer (AppsFlyer Unity plugin): each tracked event is one line in persistentDataPath/appsflyer.log.
using System.Collections.Generic;

public class AppsFlyer
{
    // The key and app id only address the real service, which is never contacted.
    public static void setAppsFlyerKey(string key)
    {
    }

    public static void setAppID(string appleAppId)
    {
    }

    /// <summary>No attribution service is reached, so no conversion data is ever sent back to callbackObject.</summary>
    public static void loadConversionData(string callbackObject)
    {
    }

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        EventLog.Append("appsflyer.log", "appsflyer", eventName, eventValues);
    }
}

// Stand-in for GoogleAnalyticsV4 (Google Analytics plugin for Unity): each hit is one line in persistentDataPath/analytics.log.
using System.Collections.Generic;

public class GoogleAnalyticsV4
{
    static GoogleAnalyticsV4 instance;

    /// <summary>
    /// Creates an instance on first call, unlike the plugin, which returns the instance its scene
    /// component set up, or null.
    /// </summary>
    public static GoogleAnalyticsV4 getInstance()
    {
        if (instance == null)
            instance = new GoogleAnalyticsV4();
        return instance;
    }

    public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value)
    {
        EventLog.Append("analytics.log", "ga", "event", new Dictionary<string, object>
        {
            { "category", eventCategory }, { "action", eventAction }, { "label", eventLabel }, { "value", value }
        });
    }

    public void LogException(string exceptionDescription, bool isFatal)
    {
        EventLog.Append("analytics.log", "ga", "exception", new Dictionary<string, object>
        {
            { "description", exceptionDescription }, { "fatal", isFatal }
        });
    }

    public void LogSocial(string socialNetwork, string socialAction, string socialTarget)
    {
        EventLog.Append("analytics.log", "ga", "social", new Dictionary<string, object>
        {
            { "network", socialNetwork }, { "action", socialAction }, { "target", socialTarget }
        });
    }
}

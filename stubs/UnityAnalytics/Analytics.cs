// Stand-in for UnityEngine.Analytics.Analytics (Unity Analytics): events go to analytics.log under persistentDataPath.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok,
        InvalidData
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName)
        {
            return CustomEvent(customEventName, new Dictionary<string, object>());
        }

        /// <summary>
        /// No limit on parameter count or size is checked here, unlike Unity Analytics, which
        /// answers TooManyItems or SizeLimitReached.
        /// </summary>
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            if (string.IsNullOrEmpty(customEventName))
                return AnalyticsResult.InvalidData;
            EventLog.Append("analytics.log", "unity", customEventName, eventData);
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            EventLog.Append("analytics.log", "unity", "transaction", new Dictionary<string, object>
            {
                { "productId", productId }, { "amount", amount }, { "currency", currency },
                { "receipt", receiptPurchaseData }, { "signature", signature }
            });
            return AnalyticsResult.Ok;
        }

        /// <summary>Events are written as they are sent, so there is nothing left to flush.</summary>
        public static AnalyticsResult FlushEvents()
        {
            return AnalyticsResult.Ok;
        }
    }
}

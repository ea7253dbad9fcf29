/*
 * Adapts BaseAnalytics to Unity Analytics: events become custom events, purchases become
 * transactions, and any result other than Ok is logged with the event or product name.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

namespace CaltaNo
{
    public class AnalyticsUnity : BaseAnalytics
    {
        public override void SendEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            AnalyticsResult result = Analytics.CustomEvent(eventName, parameters);
            CheckResult(result, eventName);
        }

        public override void SendPurchase(string productID, float price, string reciept = null, string signature = null)
        {
            // The float price is converted to decimal and reported in USD, with the optional
            // receipt and signature passed through.
            AnalyticsResult result = Analytics.Transaction(productID, System.Convert.ToDecimal(price), "USD", reciept, signature);
            CheckResult(result, productID);
        }

        private void CheckResult(AnalyticsResult result, string eventName)
        {
            if(result != AnalyticsResult.Ok)
            {
                Debug.LogError("Analytics, cant send event " + eventName + ": " + result);
            }
        }
    }
}

/*
 * Fans analytics calls out to one or more backend services chosen in the inspector. Init turns
 * each configured AnalyticsMethod into a BaseAnalytics instance, initializes it with its platform
 * key and keeps it in Analytics. SendEvent and SendPurchase then forward every call to each kept
 * backend in list order. Init runs from Awake or Start depending on InitTime, and until it has run
 * the send methods do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace CaltaNo
{
    public class AnalyticsManager : Singleton<AnalyticsManager>
    {
        /// <summary>
        /// Inspector-serialized list of the backends to create; each entry pairs a service type
        /// with its per-platform key.
        /// </summary>
        [Serializable]
        private class AnalyticsParameters
        {
            public enum AnalyticsType
            {
                Flurry,
                Unity
            }

            [Serializable]
            public class AnalyticsMethod
            {
                public AnalyticsType Type = AnalyticsType.Unity;
                public PlatformString Key;
            }

            public AnalyticsMethod[] UsedAnalytics = new AnalyticsMethod[0];
        }

        [SerializeField]
        private StartupMode InitTime = StartupMode.Awake;

        [SerializeField]
        private AnalyticsParameters Parameters = new AnalyticsParameters();

        private List<BaseAnalytics> Analytics = new List<BaseAnalytics>();

        private void Awake()
        {
            base.Awake();
            // Only the object that became the singleton instance initializes, so a duplicate
            // manager in the scene creates no backends.
            if(this == Instance && InitTime == StartupMode.Awake)
            {
                Init();
            } 
        }

        private void Start()
        {
            if(InitTime == StartupMode.Start)
            {
                Init();
            }
        }
        
        public void Init()
        {
            // A non-empty list marks a completed Init; if no backend was created the list stays
            // empty and Init may run again.
            if(Analytics.Count > 0)
            {
                Debug.LogError("Analytics manager were already initialized!");
                return;
            }
            foreach(AnalyticsParameters.AnalyticsMethod analytics in Parameters.UsedAnalytics)
            {
                BaseAnalytics method = null;
                // Only the Unity type yields an instance; any other type, Flurry included, is
                // logged and skipped.
                switch(analytics.Type)
                {
                    case AnalyticsParameters.AnalyticsType.Unity:
                        method = new AnalyticsUnity();
                        break;
                    default:
                        Debug.LogError("Unsupported analytics type: " + analytics.Type);
                        break;
                }
                if(null != method)
                {
                    Analytics.Add(method);
                    method.Init(analytics.Key.Value);
                }
                else
                {
                    Debug.LogError("Can't find analytics for " + analytics.Type);
                }
            }
        }

        public void SendEvent(string eventName, Dictionary<string, object> parameters = null)
        {
            foreach(BaseAnalytics analytics in Analytics)
            {
                analytics.SendEvent(eventName, parameters);
            }
        }

        public void SendPurchase(string productID, float price, string reciept = null, string signature = null)
        {
            foreach(BaseAnalytics analytics in Analytics)
            {
                analytics.SendPurchase(productID, price, reciept, signature);
            }
        }

        private string DictToString(Dictionary<string, object> dict)
        {
            // Builds key:value text for each entry, each followed by a comma and a space; a null
            // dictionary yields an empty string.
            if(null == dict)
            {
                return string.Empty;
            }
            StringBuilder dictStringBuilder = new StringBuilder();
            foreach(KeyValuePair<string, object> entry in dict)
            {
                dictStringBuilder.Append(entry.Key).Append(":").Append(entry.Value).Append(", ");
            }
            string dictString = dictStringBuilder.ToString();
            dictString = dictString.TrimEnd(',');
            return dictString;
        }
    }
}

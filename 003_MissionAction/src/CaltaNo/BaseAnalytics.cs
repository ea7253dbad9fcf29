/*
 * Base for analytics backends: every method is a virtual no-op, so a subclass overrides only the
 * calls its service supports and the rest are silently ignored.
 */
using System.Collections.Generic;

namespace CaltaNo
{
    public abstract class BaseAnalytics
    {
        protected BaseAnalytics()
        {
        }

        public virtual void Init(string key)
        {
        }

        public virtual void SendEvent(string eventName, Dictionary<string, object> parameters = null)
        {
        }

        public virtual void SendPurchase(string productID, float price, string reciept = null, string signature = null)
        {
        }

        public virtual void SetUserID(string id)
        {
        }
    }
}

/*
 * Sends analytics events with a data dictionary and optional extra properties. It also changes
 * numeric user profile counters by a delta.
 */
using System.Collections.Generic;

namespace TorroLor.GameCore.Features.CoreDefaults.Analytics
{
    public interface IAnalyticsAdapter
    {
        void PostEvent(string eventName, Dictionary<string, object> data, AdditionalProps additionalProps = default(AdditionalProps));

        void AddUserProfileCounter(string attributeKey, double delta);
    }
}

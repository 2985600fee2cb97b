// Stand-in for the Helpshift help desk SDK (HelpshiftSdk, HelpshiftConfig): logs what it is asked to show; no unread messages.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Helpshift
{
    public class HelpshiftSdk
    {
        static readonly HelpshiftSdk instance = new HelpshiftSdk();

        public static HelpshiftSdk getInstance() => instance;

        public void install(string apiKey, string domainName, string appId) => Debug.Log("Helpshift: install for " + domainName);
        /// <summary>
        /// Always 0 here. The Helpshift SDK reports the number of unread support messages.
        /// </summary>
        public int getNotificationCount(bool isAsync) => 0;
        public void updateMetaData(Dictionary<string, object> metaData) => Debug.Log("Helpshift: metadata " + Describe(metaData));
        public void showFAQsWithMeta(Dictionary<string, object> configMap) => Debug.Log("Helpshift: show FAQs " + Describe(configMap));
        public void showConversationWithMeta(Dictionary<string, object> configMap) => Debug.Log("Helpshift: show conversation " + Describe(configMap));
        public void showAlertToRateAppWithURL(string url) => Debug.Log("Helpshift: rate-app alert for " + url);

        static string Describe(Dictionary<string, object> d) =>
            d == null ? "{}" : "{" + string.Join(", ", d.Select(kv => kv.Key + ": " + (kv.Value is string[] a ? "[" + string.Join(", ", a) + "]" : kv.Value))) + "}";
    }

    public class HelpshiftConfig
    {
        public static HelpshiftConfig Instance { get; } = new HelpshiftConfig();
        public int ContactUs;
    }
}

// Stand-in for the DeltaDNA analytics SDK (DeltaDNA.SDK, EventBuilder, ProductBuilder): each event is recorded in memory with
// its parameters and logged; nothing is sent. Tests read SDK.RecordedEvents.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DeltaDNA
{
    /// <summary>One event as the game sent it.</summary>
    public class RecordedEvent
    {
        public string Name;
        public Dictionary<string, object> Parameters;
        public override string ToString() => Name + " " + Describe(Parameters);

        internal static string Describe(Dictionary<string, object> p) =>
            "{" + string.Join(", ", p.Select(kv => kv.Key + ": " + (kv.Value is Dictionary<string, object> d ? Describe(d) : kv.Value))) + "}";
    }

    public class SDK
    {
        public const string AUTO_GENERATED_USER_ID = null;

        /// <summary>Every event recorded so far, oldest first (StartSDK is recorded as "StartSDK"); emptied when the engine is reset.</summary>
        public static readonly List<RecordedEvent> RecordedEvents = new List<RecordedEvent>();

        public static SDK Instance { get; } = new SDK();

        // A reset of the engine starts a new run with no events.
        static SDK() { EngineLoop.ResetDone += () => RecordedEvents.Clear(); }

        public void StartSDK(string envKey, string collectURL, string engageURL, string userID) =>
            Record("StartSDK", new Dictionary<string, object>
            {
                { "envKey", envKey }, { "collectURL", collectURL }, { "engageURL", engageURL }, { "userID", userID }
            });

        public void TriggerEvent(string eventName, EventBuilder eventParams) => Record(eventName, eventParams.ToDictionary());

        static void Record(string name, Dictionary<string, object> parameters)
        {
            var e = new RecordedEvent { Name = name, Parameters = parameters };
            RecordedEvents.Add(e);
            Debug.Log("DeltaDNA: " + e);
        }
    }

    public class EventBuilder
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>Adds a parameter; a ProductBuilder is kept as its own dictionary.</summary>
        public EventBuilder AddParam(string key, object value)
        {
            parameters[key] = value is ProductBuilder p ? p.ToDictionary() : value;
            return this;
        }

        public Dictionary<string, object> ToDictionary() => new Dictionary<string, object>(parameters);
    }

    public class ProductBuilder
    {
        readonly Dictionary<string, object> products = new Dictionary<string, object>();

        public ProductBuilder AddVirtualCurrency(string name, string type, int amount)
        {
            products["virtualCurrency"] = new Dictionary<string, object>
            {
                { "name", name }, { "type", type }, { "amount", amount }
            };
            return this;
        }

        public ProductBuilder AddItem(string name, string type, int amount)
        {
            products["item"] = new Dictionary<string, object> { { "name", name }, { "type", type }, { "amount", amount } };
            return this;
        }

        public Dictionary<string, object> ToDictionary() => new Dictionary<string, object>(products);
    }
}

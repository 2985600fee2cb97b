// Stand-in for the Upsight ads plugin (Upsight, UpsightManager, UpsightReward, UpsightPurchase): requests are logged and
// show nothing; no ad is ever shown, so no reward or purchase event comes unless a test raises one.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Upsight
{
    public static void init(string appToken, string appSecret, object options) => Debug.Log("Upsight: init");
    public static void registerForPushNotifications() => Debug.Log("Upsight: register for push notifications");
    public static void requestAppOpen() => Debug.Log("Upsight: app open");

    public static void sendContentRequest(string placementID, bool showsOverlayImmediately = false, bool shouldAnimate = true,
        Dictionary<string, object> dimensions = null) =>
        Debug.Log("Upsight: content request '" + placementID + "' (no content)");
}

public static class UpsightManager
{
    public static event Action<UpsightReward> unlockedRewardEvent;
    public static event Action<UpsightPurchase> makePurchaseEvent;

    // A reset of the engine drops the listeners of the run that is gone.
    static UpsightManager() { EngineLoop.ResetDone += () => { unlockedRewardEvent = null; makePurchaseEvent = null; }; }

    /// <summary>For tests: delivers a reward as the ad network would.</summary>
    public static void RaiseUnlockedRewardEvent(UpsightReward reward) => unlockedRewardEvent?.Invoke(reward);

    /// <summary>For tests: delivers a purchase as the ad network would.</summary>
    public static void RaiseMakePurchaseEvent(UpsightPurchase purchase) => makePurchaseEvent?.Invoke(purchase);
}

public class UpsightReward
{
    public string name;
    public int quantity;
}

public class UpsightPurchase
{
    public string productIdentifier;
}

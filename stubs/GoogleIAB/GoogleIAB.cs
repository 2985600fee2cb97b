// Stand-in for the Google Play billing plugin (GoogleIAB, GoogleIABEventListener, GoogleSkuInfo): requests are logged; the
// store's inventory stays empty and nothing is ever bought or owned.
using System.Collections.Generic;
using UnityEngine;

public static class GoogleIAB
{
    public static void init(string publicKey) => Debug.Log("GoogleIAB: init");
    public static void queryInventory(string[] skus) => Debug.Log("GoogleIAB: query inventory (" + string.Join(", ", skus) + "): no items");
    public static void purchaseProduct(string sku) => Debug.Log("GoogleIAB: purchase '" + sku + "' (never completes)");
}

public static class GoogleIABEventListener
{
    /// <summary>The items the store offers; always empty.</summary>
    public static List<GoogleSkuInfo> AvailableItems = new List<GoogleSkuInfo>();
}

public class GoogleSkuInfo
{
    public string price;
    public long priceAmountMicros;
    public string priceCurrencyCode;
}

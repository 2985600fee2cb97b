using UnityEngine;
using TMPro;

/// <summary>
/// Store popup selling the three Zemulak packs through Google billing. Nothing listens for the billing
/// plugin's purchase; only Upsight's purchase event credits Zemulaks (SaveController.MadePurchase).
/// </summary>
public class IAPPopup : BasePopup
{
    // Product ids of the packs, in the order SaveController queries their prices.
    private string[] packIds = {
        "com.brimevex.puzzlefighter.coinpack2",
        "com.brimevex.puzzlefighter.coinpack3",
        "com.brimevex.puzzlefighter.coinpack4"
    };

    // Called every frame
    void Update()
    {
        timeSpentOnScreen += Time.deltaTime;
        // The store stays open under a no-wifi popup; Escape then closes only that popup.
        if (Input.GetKeyDown(KeyCode.Escape) && ScreenManager.Instance.IsCurrentPopupIAP())
        {
            CloseButtonClicked();
        }
    }

    /// <summary>
    /// notEnoughZemulaks is set when the store was opened because a spend fell short.
    /// </summary>
    public void Init(bool notEnoughZemulaks)
    {
        timeSpentOnScreen = 0;

        if (notEnoughZemulaks)
        {
            transform.Find("Canvas/Header").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("not_enough_zemulaks");
        }
        else
        {
            transform.Find("Canvas/Header").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("get_zemulaks");
        }

        // Row i of the price table is pack i: amount, then price.
        string[,] prices = SaveController.Instance.GetZemulakPrices();
        for (int i = 0; i < packIds.Length; i++)
        {
            Transform pack = transform.Find("Canvas/Pack" + i);
            pack.Find("Amount").GetComponent<TextMeshProUGUI>().text = prices[i, 0];
            pack.Find("Price").GetComponent<TextMeshProUGUI>().text = prices[i, 1];
        }
    }

    /// <summary>
    /// Pack button; pack is 0 to 2.
    /// </summary>
    public void BuyPackClicked(int pack)
    {
        GoogleIAB.purchaseProduct(packIds[pack]);
    }
}

/*
 * Shows the revive offer after a lost fight and settles whether the player pays to continue or
 * gives up. Init resets the on-screen timer, plays an intro scale tween and a voice-over, and
 * picks the portrait for the fighting character; Start caches the balance and cost labels and
 * subscribes to the save controller's balance-change event. ReviveClicked spends the revive cost
 * and asks ScreenManager to revive when the balance covers it, otherwise it opens the purchase
 * popup; GiveUpClicked asks ScreenManager not to revive. timeSpentOnScreen is sent with each
 * UI-interaction event.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DeltaDNA;
using DG.Tweening;

public class RevivePopup : MonoBehaviour
{
    // Variables being set in Unity Editor
    [SerializeField]
    private Sprite[] ReviveTurtles;

    // Variables
    private TextMeshProUGUI zemulaksText;
    private TextMeshProUGUI reviveCostText;
    /// <summary>
    /// Looked up lazily in Init rather than in Start, so Init does not depend on Start having run
    /// first.
    /// </summary>
    private Image TurtleImage;
    /// <summary>
    /// Seconds since the last Init, built up each frame in Update.
    /// </summary>
    private float timeSpentOnScreen;

    // Called at the beginning of the game
    void Start()
    {
        // Event subscriptions
        SaveController.Instance.UpdatedZemulaks += UpdatedZemulaks;

        // Sets current menu type
        ScreenManager.Instance.SetCurrentIAPMenuType(ScreenManager.IAPType.Zemulaks);

        // These paths must match the prefab's hierarchy; if any child is missing, Find returns
        // null and the chained call throws.
        zemulaksText = transform.Find("Canvas").Find("CoinAmountButton").Find("Text").GetComponent<TextMeshProUGUI>();
        zemulaksText.text = SaveController.Instance.Zemulaks.ToString();
        reviveCostText = transform.Find("Canvas").Find("ReviveButton").Find("BG").Find("CoinAmountButton").Find("Text").GetComponent<TextMeshProUGUI>();
        // The cost label is set only here, while the balance label is refreshed every frame and on
        // the balance-change event.
        reviveCostText.text = SaveController.Instance.ReviveCost.ToString();
    }

    // Called every frame
    void Update()
    {
        // Time.deltaTime is scaled time, so the timer does not advance while Time.timeScale is
        // zero.
        timeSpentOnScreen += Time.deltaTime;

        // Update Zemulaks amount
        zemulaksText.text = SaveController.Instance.Zemulaks.ToString();

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape gives up unless a purchase popup is both the current popup and active, so
            // backing out of a purchase popup does not also reject the revive.
            if (!ScreenManager.Instance.IsCurrentPopupIAP() || !ScreenManager.Instance.getPopupActive())
            {
                GiveUpClicked();
            }
        }
    }

    /// <summary>
    /// The balance check uses &gt;=, so a balance exactly equal to the cost is enough: with 50 held
    /// and a cost of 50, the player revives and is left with 0.
    /// </summary>
    public void ReviveClicked()
    {
        // If you have enough Zemulaks then revive
        if (SaveController.Instance.Zemulaks >= SaveController.Instance.ReviveCost)
        {
            // Send DeltaDNA event
            SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Revive", "Revive", "Tap", timeSpentOnScreen);

            // DeltaDNA
            EventBuilder reviveEvent = new EventBuilder().AddParam("productsSpent", new ProductBuilder().AddVirtualCurrency("Zemulaks", "PREMIUM_GRIND", SaveController.Instance.ReviveCost))
                    .AddParam("productsReceived", new ProductBuilder().AddItem("Revive", "Revive", 1))
                    .AddParam("transactionName", "Revive")
                    .AddParam("transactionType", "PURCHASE");
            // Logged before the deduction, recording ReviveCost spent for one revive.
            SDK.Instance.TriggerEvent("transaction", reviveEvent);

            // The deduction happens before the revive request and before the popup is hidden, so
            // the balance is already reduced when ScreenManager resumes play.
            SaveController.Instance.Zemulaks -= SaveController.Instance.ReviveCost;
            ScreenManager.Instance.RevivePlayer();
            // Hidden rather than destroyed, which is why Init resets the timer and scale each time
            // the popup is reused.
            gameObject.SetActive(false);
        }
        // Else, show IAP
        else
        {
            // Send DeltaDNA event
            SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "IAP", "Revive", "Tap", timeSpentOnScreen);

            // Set before ShowPopup so the flag is in place when the purchase popup opens; this
            // popup stays active, so the player can tap Revive again after buying.
            ScreenManager.Instance.NotEnoughZemulaks = true;
            ScreenManager.Instance.ShowPopup("IAP");
        }
    }

    /// <summary>
    /// Also reached from Escape in Update.
    /// </summary>
    public void GiveUpClicked()
    {
        // Send DeltaDNA event
        SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Reject Revival", "Revive Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);

        ScreenManager.Instance.DoNotRevivePlayer();
        gameObject.SetActive(false);

        // (Upsight) Queue request: "game_fail_closeone"
        Upsight.sendContentRequest("game_fail_closeone");
    }

    /// <summary>
    /// Handler for the save controller's balance-change event subscribed in Start.
    /// </summary>
    public void UpdatedZemulaks()
    {
        // Update Zemulaks amount
        zemulaksText.text = SaveController.Instance.Zemulaks.ToString();
    }

    /// <summary>
    /// Unlike the shortfall path in ReviveClicked, this opens the purchase popup without setting
    /// NotEnoughZemulaks.
    /// </summary>
    public void GetZemulaksPressed()
    {
        // Send DeltaDNA event
        SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "IAP", "Revive", "Tap", timeSpentOnScreen);

        // Sets current menu type
        ScreenManager.Instance.SetCurrentIAPMenuType(ScreenManager.IAPType.Zemulaks);

        // Show IAP popup
        ScreenManager.Instance.ShowPopup("IAP");
    }

    public void Init(int characterIndex)
    {
        // characterIndex indexes the fight's turtle list; a scene without a FightManager makes
        // FindObjectOfType return null and this line throw.
        Turtle playerTurtle = FindObjectOfType<FightManager>().GetAllTurtleData()[characterIndex];

        SaveController.Instance.PlayVoiceOver("fugitoid_revivescreen", 100, 5, 2);

        // Scale Tween
        transform.localScale = Vector3.zero;
        // Grows the popup from zero to full size over half a second with an elastic ease-in.
        transform.DOScale(Vector3.one, .5f).SetEase(Ease.InElastic);
        timeSpentOnScreen = 0.0f;
        
        // Sets turtle image on init
        if (TurtleImage == null)
        {
            TurtleImage = transform.Find("Canvas/Turtle").GetComponent<Image>();
        }

        // ReviveTurtles needs at least four entries in this order; a name that matches no case
        // leaves whatever sprite was shown before.
        switch (playerTurtle.TurtleName)
        {
            case "Leonardo":
                TurtleImage.sprite = ReviveTurtles[0];
                break;
            case "Raphael":
                TurtleImage.sprite = ReviveTurtles[1];
                break;
            case "Donatello":
                TurtleImage.sprite = ReviveTurtles[2];
                break;
            case "Michelangelo":
                TurtleImage.sprite = ReviveTurtles[3];
                break;
        }
    }
}

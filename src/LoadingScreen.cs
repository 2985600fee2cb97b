/*
 * Runs a loading overlay with two child layouts, "Normal" and "Boss", and shows one of them per
 * load. Init picks the layout from whether a boss tile is passed, fills it with localized text,
 * hides the continue button and shows the loading items. LoadFinished then swaps the loading items
 * for the continue button and turns the boss animators back on. Pressing the button, or Escape
 * once it is visible, plays particles, sends an analytics event with the time spent on screen and
 * hands control back to ScreenManager. The expected order is Init, then LoadFinished, then
 * ContinueButtonClicked.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;
public class LoadingScreen : MonoBehaviour

{


    /// <summary>
    /// Set from Init's useContinue argument.
    /// </summary>
    private bool showContinue;
    /// <summary>
    /// LoadingTips is reassigned by Init to the tip or instruction text of whichever layout is in
    /// use.
    /// </summary>
    [SerializeField] private TextMeshProUGUI LoadingText;
    [SerializeField] private TextMeshProUGUI Tip;
    [SerializeField] private TextMeshProUGUI LoadingTips;
    /// <summary>
    /// These three references are looked up again on every Init, so they always point into the
    /// layout chosen last.
    /// </summary>
    private Button ContinueButton;
    private GameObject LoadingItems;
    private GameObject TipItems;
    /// <summary>
    /// Seconds since the last Init, reported in the continue analytics event.
    /// </summary>
    private float timeSpentOnScreen = 0;
    /// <summary>
    /// Exclusive upper bound for the random tip index, so tips 0 to 25 can appear.
    /// </summary>
    private int numOfTips = 26;
    private bool firstTimeLoad = true;
    [SerializeField] private GameObject BossImages;
     void Start()
    {

    }
    private void Update()
    {
        timeSpentOnScreen += Time.deltaTime;
        // Escape only counts as continue once LoadFinished has made the button active.
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) && ContinueButton.IsActive())
        {
            ContinueButtonClicked();
        }
    }

    /// <summary>
    /// Prepares the overlay for one load; a null bossTile selects the normal layout with a random
    /// tip, otherwise the boss layout with that boss's tutorial text.
    /// </summary>
    public void Init(bool useContinue, Tile bossTile = null)
    {
        // Stays true while loading; LoadFinished sets it back to false.
        SaveController.Instance.SetIsButtonPressed(true);
        timeSpentOnScreen = 0;

        if (firstTimeLoad)
        {
            firstTimeLoad = false;
        }


        // TipItems still refers to the normal layout's tip group from an earlier Init, so it is
        // re-shown before a layout is picked.
        if(TipItems != null)
        {
            TipItems.SetActive(true);
        }

        // Drawn for every call but only used by the normal layout.
        int RNGTip = UnityEngine.Random.Range(0, numOfTips);
        LoadingText.text = SaveController.Instance.GetLocalizedText("loading");
        Tip.text = SaveController.Instance.GetLocalizedText("tips");
        Transform layout = null;
        if (bossTile==null)
        {
            layout = transform.Find("Normal");
            TipItems = layout.Find("Canvas/TipItems").gameObject;
            LoadingTips = TipItems.transform.Find("TipBody").GetComponent<TextMeshProUGUI>();
            ContinueButton = layout.Find("Canvas/ContinueButton").GetComponent<Button>();
            LoadingItems = layout.Find("Canvas/LoadingItems").gameObject;
            layout.gameObject.SetActive(true);
            // Hiding the other layout keeps exactly one of the two on screen.
            transform.Find("Boss").gameObject.SetActive(false);

            // For example, RNGTip 7 reads the key "loading_tips_7".
            LoadingTips.text = SaveController.Instance.GetLocalizedText("loading_tips_" + RNGTip);
        }
        else
        {
            layout = transform.Find("Boss");
            layout.Find("Canvas/Title").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("boss_level");
            LoadingTips = layout.Find("Canvas/Instruction").GetComponent<TextMeshProUGUI>();
            ContinueButton = layout.Find("Canvas/ContinueButton").GetComponent<Button>();
            LoadingItems = layout.Find("Canvas/LoadingItems").gameObject;
            // All eight instruction objects are hidden first so that only the one chosen by the
            // switch below ends up visible; a boss type matching no case leaves them all hidden
            // and the instruction text unchanged.
            layout.Find("Canvas/FugitoudInstruction_Type_02_00").gameObject.SetActive(false);
            layout.Find("Canvas/FugitoudInstruction_Type_02_01").gameObject.SetActive(false);
            layout.Find("Canvas/FugitoudInstruction_Type_02_02").gameObject.SetActive(false);
            layout.Find("Canvas/FugitoudInstruction_Type_02_03").gameObject.SetActive(false);
            layout.Find("Canvas/FugitoudInstruction_Type_02_04").gameObject.SetActive(false);
            layout.Find("Canvas/FugitoudInstruction_Type_02_05").gameObject.SetActive(false);
            layout.Find("Canvas/FugitoudInstruction_Type_02_06").gameObject.SetActive(false);
            layout.Find("Canvas/FugitoudInstruction_Type_02_07").gameObject.SetActive(false);
            // The Fugitoid animators stay frozen while loading; LoadFinished enables them again.
            transform.Find("Boss/Fugitoid").GetComponent<Animator>().enabled = false;
            foreach(Animator ani in transform.Find("Boss/Fugitoid").GetComponentsInChildren<Animator>())
            {
                ani.enabled = false;
            }
            transform.Find("Normal").gameObject.SetActive(false);
            layout.gameObject.SetActive(true);
            // Each boss type maps to one tutorial text key and one instruction object; the object
            // suffixes do not follow case order, e.g. Missiles uses _07 and Unlock uses _05.
            switch (((BossTileType)bossTile.TileType).BossFightType)
            {
                case BossTileType.BossType.BearHug:
                    LoadingTips.text = SaveController.Instance.GetLocalizedText("tutorial_captain_zombie");
                    layout.Find("Canvas/FugitoudInstruction_Type_02_02").gameObject.SetActive(true);
                    break;
                case BossTileType.BossType.ChargeAttack:
                    LoadingTips.text = SaveController.Instance.GetLocalizedText("tutorial_captain_vreen");
                    layout.Find("Canvas/FugitoudInstruction_Type_02_00").gameObject.SetActive(true);
                    break;
                case BossTileType.BossType.CloseDoor:
                    LoadingTips.text = SaveController.Instance.GetLocalizedText("tutorial_zombie_horde");
                    layout.Find("Canvas/FugitoudInstruction_Type_02_01").gameObject.SetActive(true);
                    break;
                case BossTileType.BossType.Defuse:
                    LoadingTips.text = SaveController.Instance.GetLocalizedText("tutorial_sal_commander");
                    layout.Find("Canvas/FugitoudInstruction_Type_02_03").gameObject.SetActive(true);
                    break;
                case BossTileType.BossType.Escape:
                    LoadingTips.text = SaveController.Instance.GetLocalizedText("tutorial_king_ice_dragon");
                    layout.Find("Canvas/FugitoudInstruction_Type_02_04").gameObject.SetActive(true);
                    break;
                case BossTileType.BossType.Missiles:
                    LoadingTips.text = SaveController.Instance.GetLocalizedText("tutorial_dregg");
                    layout.Find("Canvas/FugitoudInstruction_Type_02_07").gameObject.SetActive(true);
                    break;
                case BossTileType.BossType.OpenHelmet:
                    LoadingTips.text = SaveController.Instance.GetLocalizedText("tutorial_armaggon");
                    layout.Find("Canvas/FugitoudInstruction_Type_02_06").gameObject.SetActive(true);
                    break;
                case BossTileType.BossType.Unlock:
                    LoadingTips.text = SaveController.Instance.GetLocalizedText("tutorial_mozar");
                    layout.Find("Canvas/FugitoudInstruction_Type_02_05").gameObject.SetActive(true);
                    break;
            }
        }
        showContinue = useContinue;
        // The button stays hidden and the loading items visible until LoadFinished.
        ContinueButton.gameObject.SetActive(false);
        LoadingItems.SetActive(true);
    }

    /// <summary>
    /// Relies on the LoadingItems and ContinueButton references that Init cached.
    /// </summary>
    public void LoadFinished()
    {
        //Reset GameObject "Boss Level" when LoadingScreen active
        if(gameObject.transform.Find("Boss").gameObject.activeSelf)
        {
            gameObject.transform.Find("Boss/Fugitoid").GetComponent<Animator>().enabled = true;
            foreach (Animator ani in gameObject.transform.Find("Boss/Fugitoid").GetComponentsInChildren<Animator>())
            {
                ani.enabled = true;
            }
        }

        
        // Swaps the loading indicator for the continue button, which also makes Escape work in
        // Update.
        LoadingItems.SetActive(false);
        ContinueButton.gameObject.SetActive(true);
        SaveController.Instance.SetIsButtonPressed(false);
    }

    /// <summary>
    /// Reached from the button itself or from Escape in Update.
    /// </summary>
    public void ContinueButtonClicked()
    {
        // Both layouts' particle systems are played, whichever one is visible.
        transform.Find("Normal/ButtonPress").GetComponent<ParticleSystem>().Play();
        transform.Find("Boss/ButtonPress").GetComponent<ParticleSystem>().Play();
        // Reports the last selected level and the seconds counted since Init.
        SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Continue", "Loading Screen", "Tap", timeSpentOnScreen);
        ScreenManager.Instance.HandleLoadingScreenClosed();
        SaveController.Instance.SetIsButtonPressed(true);
        
    }
}

/*
 * Shows one tutorial hint chosen by a string key. Init pauses all audio, plays a voice-over, fills
 * the title and instruction labels from a pair of localization keys and marks that tutorial as
 * seen in SaveController. Closing, by button or Escape, goes through the overridden
 * CloseButtonClicked, which runs the base close and then resumes audio, so audio stays paused for
 * as long as the popup is open. The two labels are found on the first Init and reused when the
 * popup is shown again.
 */
using TMPro;
using UnityEngine;

public class TutorialPopup : BasePopup
{
    // Variables
    TextMeshProUGUI headerText;
    TextMeshProUGUI instructionText;

    // Called at the beginning of the game
    void Start()
    {
    }

    // Called every frame
    void Update()
    {
        // Escape takes the same route as the close button, so audio is resumed either way.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseButtonClicked();
        }
    }

    public void Init(string type)
    {
        // Paused here and resumed only in CloseButtonClicked.
        AudioController.PauseAll(0f);
        SaveController.Instance.PlayVoiceOver("fugitoid_assistance", 100, 5, 1);

        // Only instructionText is checked because both labels are always assigned together just
        // below.
        if (instructionText == null)
        {
            headerText = transform.Find("Canvas/Title").GetComponent<TextMeshProUGUI>();
            instructionText = transform.Find("Canvas/Instruction").GetComponent<TextMeshProUGUI>();
        }

        // Each case reads a header key and a body key built the same way and sets the matching
        // flag; for example "LevelSelect" reads "tutorial_level_select_header" and
        // "tutorial_level_select" and sets TutorialLevelSelect. A type that matches no case sets
        // no text and no flag, so the labels keep their earlier text while audio is still paused
        // and the voice-over still plays.
        switch (type)
        {
            case "PlanetSelect":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_planet_select_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_planet_select");
                // The flag is set as soon as the hint is shown, not when it is dismissed.
                SaveController.Instance.TutorialPlanetSelect = true;
                break;
            case "LevelSelect":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_level_select_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_level_select");
                SaveController.Instance.TutorialLevelSelect = true;
                break;
            case "UpgradeButton":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_upgrade_button_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_upgrade_button");
                SaveController.Instance.TutorialUpgradeButton = true;
                break;
            case "UpgradeScreen":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_upgrade_screen_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_upgrade_screen");
                SaveController.Instance.TutorialUpgradeScreen = true;
                break;
            // The only case that sets no tutorial flag.
            case "ElementUsage":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_element_usage_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_element_usage");
                break;
            case "DizzyCombo":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_dizzy_combo_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_dizzy_combo");
                SaveController.Instance.TutorialDizzyCombo = true;
                break;
            case "Match":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_match_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_match");
                SaveController.Instance.TutorialMatch = true;
                break;
            case "CaptainVreen":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_captain_vreen_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_captain_vreen");
                SaveController.Instance.TutorialCaptainVreen = true;
                break;
            case "ZombieHorde":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_zombie_horde_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_zombie_horde");
                SaveController.Instance.TutorialZombieHorde = true;
                break;
            case "CaptainZombie":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_captain_zombie_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_captain_zombie");
                SaveController.Instance.TutorialCaptainZombie = true;
                break;
            case "SalCommander":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_sal_commander_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_sal_commander");
                SaveController.Instance.TutorialSalCommander = true;
                break;
            case "KingIceDragon":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_king_ice_dragon_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_king_ice_dragon");
                SaveController.Instance.TutorialKingIceDragon = true;
                break;
            case "Mozar":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_mozar_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_mozar");
                SaveController.Instance.TutorialMozar = true;
                break;
            case "Armaggon":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_armaggon_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_armaggon");
                SaveController.Instance.TutorialArmaggon = true;
                break;
            case "Dregg":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_dregg_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_dregg");
                SaveController.Instance.TutorialDregg = true;
                break;
            case "BoardInteract":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_board_interact_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_board_interact");
                SaveController.Instance.TutorialBoardInteract = true;
                break;
            // The four special-move hints below follow the same pattern, one per character.
            case "LeoSpecial":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_leo_special_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_leo_special");
                SaveController.Instance.TutorialLeoSpecial = true;
                break;
            case "MikeySpecial":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_mikey_special_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_mikey_special");
                SaveController.Instance.TutorialMikeySpecial = true;
                break;
            case "RaphSpecial":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_raph_special_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_raph_special");
                SaveController.Instance.TutorialRaphSpecial = true;
                break;
            case "DonSpecial":
                headerText.text = SaveController.Instance.GetLocalizedText("tutorial_don_special_header");
                instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_don_special");
                SaveController.Instance.TutorialDonSpecial = true;
                break;
        }
    }

    /// <summary>
    /// The base close runs first, then audio paused in Init is resumed.
    /// </summary>
    public override void CloseButtonClicked()
    {
        base.CloseButtonClicked();
        AudioController.UnpauseAll(0f);
    }
}

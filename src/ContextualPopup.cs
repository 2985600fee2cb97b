using UnityEngine;
using TMPro;

/// <summary>
/// Contextual tip shown once when its situation comes up; the callers set the save flags.
/// </summary>
public class ContextualPopup : BasePopup
{
    // Variables
    TextMeshProUGUI headerText;
    TextMeshProUGUI instructionText;

    // Tip numbers: 0 element usage (versus screen), 1 upgrade screen, 2 special tiles (fight),
    // 3 buying Zemulaks. Each uses key "tutorial_<name>" and "tutorial_<name>_header".
    private string[] tips = { "element_usage", "upgrade_screen", "leo_special", "purchase_zemulaks" };

    // Called every frame
    void Update()
    {
        timeSpentOnScreen += Time.deltaTime;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseButtonClicked();
        }
    }

    public void Init(int tip)
    {
        timeSpentOnScreen = 0;
        // Both labels are looked up together the first time, since Init can run before Start.
        if (instructionText == null)
        {
            headerText = transform.Find("Canvas/Title").GetComponent<TextMeshProUGUI>();
            instructionText = transform.Find("Canvas/Instruction").GetComponent<TextMeshProUGUI>();
        }
        headerText.text = SaveController.Instance.GetLocalizedText("tutorial_" + tips[tip] + "_header");
        instructionText.text = SaveController.Instance.GetLocalizedText("tutorial_" + tips[tip]);
    }
}

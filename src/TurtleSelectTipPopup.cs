/*
 * Shows one localized versus-mode tip chosen by number, closing through the base popup's handler
 * on Escape.
 */
using TMPro;
using UnityEngine;

public class TurtleSelectTipPopup : BasePopup
{
    // Variables
    TextMeshProUGUI HeaderText;
    TextMeshProUGUI InstructionText;

    // Called at the beginning of the game
    void Start()
    {
    }

    // Called every frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseButtonClicked();
        }
    }

    public void Init(int currentTip)
    {
        Debug.Log(currentTip);
        // Both labels are found together on the first Init and reused when the popup is shown
        // again.
        if (HeaderText == null)
        {
            HeaderText = transform.Find("Canvas/Title").GetComponent<TextMeshProUGUI>();
            InstructionText = transform.Find("Canvas/Instruction").GetComponent<TextMeshProUGUI>();
        }
        HeaderText.text = SaveController.Instance.GetLocalizedText("tutorial_header");
        // The tip number is appended to the key, so currentTip 3 reads "vs_tip_3".
        InstructionText.text = SaveController.Instance.GetLocalizedText("vs_tip_" + currentTip);
    }
}

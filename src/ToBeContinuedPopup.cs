using UnityEngine;
using TMPro;
using DeltaDNA;

/// <summary>
/// Notice popup whose body text comes from the "to_be_continued" localization key.
/// </summary>
public class ToBeContinuedPopup : BasePopup
{
    // Called at the beginning of the game
    void Start()
    {
        transform.Find("Canvas/Body").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("to_be_continued");
    }

    // Called every frame
    void Update()
    {
        // Escape Key
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape closes the notice the same way as its close button.
            CloseButtonClicked();
        }
    }
}

using UnityEngine;
using TMPro;

/// <summary>
/// Asks to confirm a gear upgrade for the cost shown; confirming buys it on the upgrade screen.
/// </summary>
public class ConfirmPopup : BasePopup
{
    // Called every frame
    void Update()
    {
        timeSpentOnScreen += Time.deltaTime;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            CloseButtonClicked();
        }
    }

    public void Init(string cost)
    {
        timeSpentOnScreen = 0;
        transform.Find("Canvas/Cost").GetComponent<TextMeshProUGUI>().text = cost;
    }

    /// <summary>
    /// Confirm button: the upgrade screen charges the cost and raises the gear level.
    /// </summary>
    public void ConfirmClicked()
    {
        FindObjectOfType<GearSelectScreen>().FinishUpdatingGear();
        ScreenManager.Instance.ClosePopup();
    }
}

using UnityEngine;
using TMPro;

/// <summary>
/// Offers the free Zemulaks earned for coming back; collecting credits them once.
/// </summary>
public class FreeZemulaksPopup : BasePopup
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

    public void Init()
    {
        timeSpentOnScreen = 0;
        transform.Find("Canvas/Amount").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.FreeZemulaks.ToString();
    }

    /// <summary>
    /// Collect button: the amount is added to the saved balance and cleared, so it is paid once.
    /// </summary>
    public void CollectClicked()
    {
        SaveController.Instance.Zemulaks += SaveController.Instance.FreeZemulaks;
        SaveController.Instance.FreeZemulaks = 0;
        ScreenManager.Instance.ClosePopup();
    }
}

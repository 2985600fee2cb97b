using UnityEngine;
using TMPro;

/// <summary>
/// Shown when the internet check times out.
/// </summary>
public class NoWifiPopup : BasePopup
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

    /// <summary>
    /// Over the start screen nothing sits between it and the popup, so the dimming background is
    /// shown only elsewhere.
    /// </summary>
    public void Init(bool onStartScreen)
    {
        timeSpentOnScreen = 0;
        transform.Find("Canvas/Body").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("no_wifi_body");
        transform.Find("Canvas/Background").gameObject.SetActive(!onStartScreen);
    }
}

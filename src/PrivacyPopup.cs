using UnityEngine;

/// <summary>
/// Privacy policy popup; its PageUpdater keeps the local copy of the page.
/// </summary>
public class PrivacyPopup : BasePopup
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
        // Seeds the local page on first run and refreshes it from the server.
        GetComponentInChildren<PageUpdater>().UpdatePage();
    }
}

using UnityEngine;

/// <summary>
/// Plays a cutscene over the menu and then goes on to the screen that follows the one it was
/// entered from: level select after the first cutscene, the fight after a level's opening
/// cutscene, the planet surface after a level's closing cutscene.
/// </summary>
public class CutsceneScreen : MonoBehaviour
{
    // Variables
    private string lastScreen;
    private Cutscene currentCutscene;
    private Transform ccBox;
    private int currentPanel;

    /// <summary>
    /// lastScreen is "Start", "TurtleSelect" or "Results", as set by the screen that asked for the
    /// cutscene.
    /// </summary>
    public void Init(string lastScreen, GameObject cutscene)
    {
        // The loading screen locked input; the taps that skip panels need it released.
        SaveController.Instance.SetIsButtonPressed(false);

        this.lastScreen = lastScreen;
        currentPanel = 0;

        GameObject o = Instantiate(cutscene);
        o.transform.parent = transform;
        o.transform.localPosition = Vector3.zero;
        o.transform.localEulerAngles = Vector3.zero;
        o.transform.localScale = Vector3.one;

        // Must run before the cutscene's Start, which uses the subtitle box.
        currentCutscene = o.GetComponent<Cutscene>();
        currentCutscene.Init(this);
    }

    /// <summary>
    /// The subtitle box. It is cached on first use, because the cutscene moves it under its panels.
    /// </summary>
    public Transform GetCCBox()
    {
        if (ccBox == null)
        {
            ccBox = transform.Find("CCBox");
        }
        return ccBox;
    }

    /// <summary>
    /// Called by the cutscene each time it moves on to its next panel by itself.
    /// </summary>
    public void UpdatedPanel()
    {
        currentPanel++;
    }

    /// <summary>
    /// Tap on the screen: skips to the next panel. On the last panel the tap is ignored, so the
    /// cutscene ends on its own; each panel is the cutscene's child with the same index.
    /// </summary>
    public void ScreenTapped()
    {
        if (currentPanel + 1 < currentCutscene.transform.childCount)
        {
            currentPanel++;
            currentCutscene.GoToNextPanel();
        }
    }

    /// <summary>
    /// Called by the cutscene when its last panel is done.
    /// </summary>
    public void FinishedPage()
    {
        switch (lastScreen)
        {
            case "Start":
                SaveController.Instance.PlayFirstCutscene = false;
                ScreenManager.Instance.GoToScreen("LevelSelect");
                break;
            case "TurtleSelect":
                ScreenManager.Instance.GoToScreen("Gameplay");
                break;
            case "Results":
                ScreenManager.Instance.GoToScreen("PlanetSurface");
                break;
        }
    }
}

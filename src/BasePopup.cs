using UnityEngine;

/// <summary>
/// Common close handling for popups; timeSpentOnScreen is filled in by subclasses.
/// </summary>
public class BasePopup : MonoBehaviour {

	protected float timeSpentOnScreen;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public virtual void CloseButtonClicked() {
		SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Close", "Popup", "Tap", timeSpentOnScreen);
		SaveController.Instance.SendDeltaDNAEventOptions("Close", "Tap");
		// Reset after both events are sent so they log the full time.
		timeSpentOnScreen = 0.0f;
		ScreenManager.Instance.ClosePopup();
	}
}

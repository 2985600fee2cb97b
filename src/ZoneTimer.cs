using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drains the "Full" child image from full to empty over the time passed to Init.
/// </summary>
public class ZoneTimer : MonoBehaviour {

	private Image image;
	private bool init;
	private float maxTime;
	private float timer;
	// Use this for initialization
	void Start () {
		image = transform.Find("Full").GetComponent<Image>();
	}
	
	// Update is called once per frame
	void Update () {
		if(init) {
			timer += Time.deltaTime;
			// Goes below zero once timer passes maxTime; Unity clamps fillAmount to the 0 to 1
			// range.
			image.fillAmount = 1 - timer / maxTime;
		}
	}

	/// <summary>
	/// A time of zero makes the fill divide by zero.
	/// </summary>
	public void Init(float time) {
		maxTime = time;
		init = true;
	}
}

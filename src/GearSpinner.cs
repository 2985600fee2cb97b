using UnityEngine;
using DG.Tweening;

public class GearSpinner : MonoBehaviour {

	// Use this for initialization
	void Start () {
		// 359.99 rather than 360 so the tween sees a real rotation instead of no change.
		transform.DORotate(new Vector3(0, 359.99f, 0), 4.0f, false).SetLoops(-1).SetEase(Ease.Linear);
	}
	
	// Update is called once per frame
	void Update () {
	}
}

/*
 * Lets a one-finger vertical drag slide the map camera along its local Z within a clamped range. A
 * touch start records the finger and camera positions. Once the finger has moved more than 20
 * pixels, the camera eases toward the start position plus the drag divided by 40. After release it
 * keeps easing toward that target, clamped 4 units inside the range. Nothing moves while a new
 * level is unlocked, movement is locked or a popup is open.
 */
using UnityEngine;

public class PlanetSpinCameraController : MonoBehaviour {
	float dragDistDivisor = 0.0f;

	bool lerpCameraPosition;
	Vector3 fingerPosStart;
	Vector3 currentFingerPos;

	Vector3 cameraStartPos;

	bool didDrag;

	bool lockMovement;

	float minCameraOffsetZ = -20.0f;
	float maxCameraOffsetZ = 53.0f;

	float minDragDistance = 20.0f;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		bool touch0 = false;
		bool touchHold = false;
		bool touch0End = false;

		dragDistDivisor = 40.0f;

		if (Input.touchCount > 0)
		{
			if (Input.GetTouch(0).phase == TouchPhase.Began)
			{
				touch0 = true;
				fingerPosStart =  Input.mousePosition;
				currentFingerPos = Input.mousePosition;
			}
			else if (Input.GetTouch(0).phase == TouchPhase.Ended)
			{
				touch0End = true; 
			}
			else if (Input.GetTouch(0).phase == TouchPhase.Moved)
			{
				touchHold = true;
				currentFingerPos = Input.mousePosition;
			}
		}

		if (!SaveController.Instance.NewLevelUnlocked && !lockMovement && !ScreenManager.Instance.getPopupActive())
		{
			if(touch0) {
				lerpCameraPosition = false;
				cameraStartPos = transform.localPosition;
			}

			if (touchHold)
			{
				if((currentFingerPos - fingerPosStart).magnitude > minDragDistance) {
					didDrag = true;
				} 

				if(didDrag) {
			       // Screen Y drag becomes a Z offset: dragging 400 pixels down gives (start -
			       // current).y = 400, and 400 / 40 adds 10 units to the start Z.
			       Vector3 DragDist = (fingerPosStart - currentFingerPos)/dragDistDivisor;
					DragDist.x = 0.0f;
					DragDist.z = DragDist.y;
					DragDist.y = 0.0f;
			        DragDist += cameraStartPos;
					transform.localPosition = Vector3.Lerp(transform.localPosition, DragDist, Time.deltaTime*10.0f);
					transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, Mathf.Clamp(transform.localPosition.z, minCameraOffsetZ, maxCameraOffsetZ));
	        	}
			}

			if (touch0End)
			{
				lerpCameraPosition = true;
		        didDrag = false;
			}

			if(lerpCameraPosition) {
				Vector3 DragDist = (fingerPosStart - currentFingerPos)/dragDistDivisor;
				DragDist.x = 0.0f;
					DragDist.z = DragDist.y;
					DragDist.y = 0.0f;
			        DragDist += cameraStartPos;
					// The 4-unit margin keeps the resting position inside the drag range, e.g. -16
					// to 49 with the defaults.
					DragDist = new Vector3(transform.localPosition.x, transform.localPosition.y, Mathf.Clamp(DragDist.z, minCameraOffsetZ + 4.0f, maxCameraOffsetZ - 4.0f));
					transform.localPosition = Vector3.Lerp(transform.localPosition, DragDist, Time.deltaTime*10.0f);
			}
		}
	}

	public void SetClamps(int min, int max) {
		minCameraOffsetZ = min;
		maxCameraOffsetZ = max;
	}

	public void LockMovement(bool b) {
		lockMovement = b;
	}

}

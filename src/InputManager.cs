/*
 * Turns the first touch into tile input for the GameplayManager on the same object. While the
 * inherited paused and gameOver flags are both false, a touch that began or moved is raycast from
 * the main camera. A hit whose object's first child has a BoxCollider passes that child's Tile, a
 * miss passes null, and a release passes only its position. GetCurrentIconSelection reads the
 * touch on its own.
 */
using UnityEngine;
using DG.Tweening;
using TMPro;

public class InputManager : BaseManager {
	public static InputManager Instance;

	GameplayManager gameplayManager;

	void Awake () {
		Instance = this;
	}

	void Start () {
		gameplayManager = GetComponent<GameplayManager> ();
	}

	void Update () {
		if (paused == false && gameOver == false) {
			bool beganInputTouch = false;
			bool didReleaseInputTouch = false;
			bool movedInputTouch = false;
			Vector3 inputTouchPos = Vector3.zero;

			//Mobile
			if (Input.touchCount > 0) {
				// Only touch 0 is read, and its phase sets at most one of the three flags per
				// frame.
				if (Input.GetTouch (0).phase == TouchPhase.Began) {
					beganInputTouch = true;
					inputTouchPos = Input.GetTouch (0).position;
				} else if (Input.GetTouch (0).phase == TouchPhase.Ended) {
					didReleaseInputTouch = true;
					inputTouchPos = Input.GetTouch (0).position;
				} else if (Input.GetTouch (0).phase == TouchPhase.Moved) {
					movedInputTouch = true;
					inputTouchPos = Input.GetTouch (0).position;
				}
			}

			RaycastHit hit;
			if (beganInputTouch == true) {
				if (Camera.main != null) {
					Ray ray = Camera.main.ScreenPointToRay (inputTouchPos);
					// A touch start only hits within 11 units, while a moved touch's ray has no
					// such limit.
					Physics.Raycast (ray, out hit, 11);
					// A hit whose object lacks a child with a BoxCollider makes no call at all,
					// unlike a miss, which passes null.
					if (hit.transform != null) {
						if (hit.collider.transform.childCount > 0 && hit.collider.transform.GetChild (0).GetComponent<BoxCollider> () != null) {
							gameplayManager.StartInput (hit.collider.transform.GetChild (0).GetComponent<Tile> (), inputTouchPos);
						}
					} else {
						gameplayManager.StartInput (null, inputTouchPos);
					}
				}

			} else if (didReleaseInputTouch == true) {
				gameplayManager.ReleasedInput (inputTouchPos);
			} else if (movedInputTouch == true && Camera.main != null) {
				Ray ray = Camera.main.ScreenPointToRay (inputTouchPos);
				Physics.Raycast (ray, out hit);
				if (hit.transform != null) {
					if (hit.collider.transform.childCount > 0 && hit.collider.transform.GetChild (0).GetComponent<BoxCollider> () != null) {
						gameplayManager.InputMoved (hit.collider.transform.GetChild (0).GetComponent<Tile> (), inputTouchPos);
					}
				} else {
					gameplayManager.InputMoved (null, inputTouchPos);
				}
			}
		}
	}

	public Tile GetCurrentIconSelection () {
		bool moved = false;
		Vector3 inputPosition = Vector3.zero;

		//Mobile
		if (Input.touchCount > 0) {
			// A Stationary touch counts here as well, unlike in Update.
			if (Input.GetTouch (0).phase == TouchPhase.Moved || Input.GetTouch (0).phase == TouchPhase.Stationary) {
				moved = true;
				inputPosition = Input.GetTouch (0).position;
			}
		}

		if (moved == true) {
			RaycastHit hit;
			Ray ray = Camera.main.ScreenPointToRay (inputPosition);
			Physics.Raycast (ray, out hit);
			if (hit.transform != null) {
				// The Tile is read from the hit object itself, not from its first child as in
				// Update.
				return hit.transform.GetComponent<Tile> ();
			}
		}

		return null;
	}

	public override void Restart () {
		base.Restart ();
		gameOver = false;
	}
}

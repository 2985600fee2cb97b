/*
 * Drives a Unity planet-select screen: five planets hang as children of a ring transform that
 * turns about its right axis, and the player steps the ring one planet at a time by tapping the
 * upper or lower part of the screen or by a vertical drag. Init, called each time the screen
 * opens, finds the scene objects on its first call, sets each planet's lock from the highest
 * unlocked level and turns the ring to the current planet, so Update depends on it having run.
 * Update reads the first touch, starts a step by setting turningRing and a target orientation,
 * then turns the ring a fixed amount each frame until it snaps, reveals the front planet's
 * description and plays its audio. Tapping the unlocked front planet zooms the camera in and hands
 * over to the PlanetSurface screen through SwitchToPlanetSurface. Short coroutines hold flags such
 * as isSwiping and levelSelected for a fixed time to block further input meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using TMPro;

/// <summary>
/// Extends BaseScreen; timeSpentOnScreen, which Init zeroes, Update advances and the analytics
/// calls report, is inherited rather than declared here.
/// </summary>
public class LevelSelectScreen : BaseScreen {

	[SerializeField]
	private GameObject WorldLevelButton;
	[SerializeField]
	private Vector3 SpaceShipPosition;
	[SerializeField]
	private Vector3 SpaceShipRotation;
	[SerializeField]
	private Vector3 SpaceShipShadowPosition;
	[SerializeField]
	private Vector3 SpaceShipShadowRotation;

	/// <summary>
	/// These scene references stay null until the first Init call finds them by path under Scene
	/// and Canvas; Update dereferences Camera and universeTransform whenever planet select is
	/// active.
	/// </summary>
	private Camera Camera;
	private Camera SkyBoxCamera;
	private Transform CameraTransform;
	private Transform ZoomInCameraPos;
	private Transform ZoomOutCameraPos;
	private GameObject SpaceShip;
	private GameObject SpaceShipShadow;

	private CameraPathAnimator universePathAnimator;

	/// <summary>
	/// One-based planet number chosen by a tap (lerpIndex + 1); ShowLevelSelect names the planet
	/// from it and SwitchToPlanetSurface passes it on as ScreenManager.CurrentPlanet.
	/// </summary>
	private int currentPlanetIndex = 0;

	/// <summary>
	/// Set by ShowPlanetSelect and cleared when its camera tween completes; while true, Update
	/// skips the gyro, all touch handling and the ring turn.
	/// </summary>
	private bool inTransition = false;

	private float planetSelectTutorialTimer = 0;
	private float levelSelectTutorialTimer = 0;

	/// <summary>
	/// Gyro offset summed frame by frame in Update and clamped to plus or minus one degree on x and
	/// y; Init and ShowPlanetSelect reset it to zero.
	/// </summary>
	private Vector3 currentCamRotation;
	private Vector3 currentCamPosition;
	private Vector3 startCamPosition;
	/// <summary>
	/// Update handles input and turns the ring only while this is true; ShowPlanetSelect sets it.
	/// </summary>
	private bool planetSelect = true;
	/// <summary>
	/// Set only inside Init's first-call block and cleared by WaitForFirstTimeLoadVO once its voice
	/// over plays, so the greeting runs once per screen instance.
	/// </summary>
	private bool firstTimeLoad = true;

	/// <summary>
	/// Start writes entries 0 to 4, so the inspector must fill at least five.
	/// </summary>
	[SerializeField]
	private TextMeshPro[] PlanetNameText;
	/// <summary>
	/// Start writes entries 0 to 4, so this also needs at least five entries.
	/// </summary>
	[SerializeField]
	private TextMeshPro[] Level;
	[SerializeField]
	private TextMeshProUGUI[] Boss;
	[SerializeField]
	private TextMeshProUGUI MenuText;
	[SerializeField]
	private TextMeshProUGUI ChooseDestinationText;

	/// <summary>
	/// Update draws the badge from this value before refreshing it from SaveController, so the
	/// badge trails the saved count by one frame and stays hidden on the first frame.
	/// </summary>
	private int helpNotifications;

	private GameObject PlanetScreenUI;
	private GameObject SelectedPlanetButton;
	private Transform universeTransform;
	private Vector3 universeStartPos;
	/// <summary>
	/// One ring orientation per planet index 0 to 4; read as rotations about X they are 0, -72,
	/// -144, -216 and -288 degrees, since (x,180,180) equals an X turn of 180 - x. Entries 2 and 3
	/// keep the 180,180 form, which matches how Unity reports localEulerAngles beyond ninety
	/// degrees, so the Euler distance test in Update can match them.
	/// </summary>
	private Vector3[] universeSnapLocations = {new Vector3 (0,0,0), new Vector3(288,0,0), new Vector3(324,180,180), new Vector3(36,180,180), new Vector3(72,0,0)};
	private float xMin = 340;
	private float xMax = 359.99f;
	private float yMin = 320;
	private float yMax = 5;
	/// <summary>
	/// Vertical distance in screen pixels a finger must move from its press point before Update
	/// treats the touch as a swipe.
	/// </summary>
	float maxDragDistance = 100;
	private Vector3 lastPosition;
	private Quaternion lerpQuaternion;
	private int lerpIndex;
	private float currentPathPos = 0;
	private float lastPathPos = 0;
	private float lerpPercentage = 0;
	private float currentLevelPathPos = 0;
	private Vector3 chosenSnapVector;
	/// <summary>
	/// Direction of the current step: true turns the ring by +4 degrees a frame and moves the front
	/// index down by one, false turns it by -4 and moves the index up.
	/// </summary>
	private bool isPos = false;
	/// <summary>
	/// Child index of RotationPoint, and index into universeSnapLocations, of the planet at the
	/// front; wraps between 0 and 4.
	/// </summary>
	private int currentRotationPointIndex;
	/// <summary>
	/// Keeps the ring fade-out tween from being started again while a step is already fading it;
	/// cleared when the ring snaps.
	/// </summary>
	private bool didFadeRing = false;
	/// <summary>
	/// Set on a tap into a planet: true for even indices, false for odd ones, which also fetch that
	/// planet's LevelPath animator.
	/// </summary>
	private bool levelIsPlanet = true;
	private CameraPathAnimator levelPathAnimator;

	private GameObject LevelScreenUI;
	private GameObject LevelWorldUI;

	private Vector3 startPosition;
	private Vector3 currentPosition;
	private bool turningRing;
	private Vector3 planetStartPos;
	/// <summary>
	/// didDrag marks that the current touch already produced a swipe, so its release is not also
	/// read as a tap; canDrag allows at most one swipe per press.
	/// </summary>
	private bool didDrag = false;
	private float dragDistDivisor = 20;
	/// <summary>
	/// Set on a tap into a planet and used to find that planet's LevelCanvas.
	/// </summary>
	private Transform currentPlanetTransform;
	private Vector3 snapPosition;
	private int currentSnappedPlanet = 0;
	private bool canDrag = false;

	protected override void Start()
	{
		// The flag is set before base.Start runs, and the localized texts are filled after it.
		SaveController.Instance.FinishedDownload = true;
		base.Start ();

		ChooseDestinationText.text = SaveController.Instance.GetLocalizedText ("choose_destination");

		// The localized word for level gets a literal "s" appended in each of the five labels.
		for (int i = 0; i < 5; i++) {
			Level [i].text = SaveController.Instance.GetLocalizedText ("level") + "s";
		}

		// Label slots map to planets by position: 0 to 4 follow the planet order used by the ring
		// children.
		PlanetNameText [0].text = SaveController.Instance.GetLocalizedText ("varanon");
		PlanetNameText [1].text = SaveController.Instance.GetLocalizedText ("zombie_ship");
		PlanetNameText [2].text = SaveController.Instance.GetLocalizedText ("moon_of_thalos");
		PlanetNameText [3].text = SaveController.Instance.GetLocalizedText ("triceraton_destroyers");
		PlanetNameText [4].text = SaveController.Instance.GetLocalizedText ("zavori");
	}

	private void Update()
	{
		// Escape (the Android back key) asks to confirm leaving, unless a popup is already open.
		if (Input.GetKeyDown (KeyCode.Escape) && !ScreenManager.Instance.getPopupActive ()) {
			ScreenManager.Instance.ShowPopup ("ConfirmBack");
		}

		if (helpNotifications == 0) {
			transform.Find ("Canvas/MenuButton/NotificationContainer").active = false;
		} else {
			transform.Find ("Canvas/MenuButton/NotificationContainer").active = true;
			transform.Find ("Canvas/MenuButton/NotificationContainer/Text").GetComponent<TextMeshProUGUI> ().text = helpNotifications.ToString();
		}

		helpNotifications = SaveController.Instance.getHelpNotificationCount ();

		// Only the first touch is read, and only its Began, Ended and Moved phases; a stationary
		// or cancelled touch leaves all three flags false and screenPos at zero.
		bool singleTapStarted = false;
		bool singleFingerDrag = false;
		bool singleTapEnded = false;
		Vector3 screenPos = Vector3.zero;
		dragDistDivisor = 20;

		if (Input.touchCount > 0) {
			if (Input.GetTouch(0).phase == TouchPhase.Began) {
				singleTapStarted = true;
				screenPos = Input.GetTouch (0).position;
			} else if (Input.GetTouch (0).phase == TouchPhase.Ended) {
				singleTapEnded = true;
				screenPos = Input.GetTouch (0).position;
			} else if (Input.GetTouch (0).phase == TouchPhase.Moved) {
				singleFingerDrag = true;
				screenPos = Input.GetTouch (0).position;
			}
		}

		timeSpentOnScreen += Time.deltaTime;

		if (!inTransition && !ScreenManager.Instance.getPopupActive() && planetSelect) {

			// The unbiased rotation rate is summed per frame, not scaled by deltaTime; the camera
			// parent turns by the negated offset and the skybox parent by a quarter of it, for
			// example x = 0.8 gives -0.8 degrees on the camera and 0.2 on the skybox.
			currentCamRotation -= Input.gyro.rotationRateUnbiased/20;
			currentCamRotation.x = Mathf.Clamp (currentCamRotation.x, -1, 1);
			currentCamRotation.y = Mathf.Clamp (currentCamRotation.y, -1, 1);
			currentCamRotation.z = 0;
			Camera.transform.parent.localEulerAngles = -currentCamRotation;
			SkyBoxCamera.transform.parent.localEulerAngles = currentCamRotation/4;

			// New input is refused while a step's 0.6 s cooldown runs, for one second after a
			// planet is entered, and while a UI button press is flagged.
			if (!isSwiping && !levelSelected && !SaveController.Instance.IsButtonPressed()) {

				// A press stores its position for drag and tap-zone checks, re-arms swipe
				// detection and remembers the collider under the finger so the release can test
				// for the same object.
				if (singleTapStarted){
					Ray ray = Camera.ScreenPointToRay (screenPos);
					RaycastHit hit;
					Physics.Raycast(ray, out hit);
					startPosition = screenPos;
					currentPosition = screenPos;
					Debug.Log (currentPosition.y);
					lastPosition = screenPos;
					turningRing = false;
					currentPathPos = 0;
					canDrag = true;
					didDrag = false;
					if (hit.transform != null) {
						SelectedPlanetButton = hit.transform.gameObject;
					}

				} else if (singleTapEnded) {
					// A release counts as a tap only if this touch never swiped; a release over a
					// different collider than the press matches neither branch below and is
					// ignored.
					if (!didDrag) {
						Ray ray = Camera.ScreenPointToRay(screenPos);
						RaycastHit hit;
						Physics.Raycast(ray, out hit);
						if (hit.transform != null && SelectedPlanetButton == hit.transform.gameObject) {
							// The planet index comes from the parent name: "Planet_3" splits to
							// "3" and gives index 2. A parent name with no underscore or a
							// non-numeric part throws here.
							lerpIndex = int.Parse (SelectedPlanetButton.transform.transform.parent.name.Split('_') [1]) - 1;
							// Only the front planet can be entered; a tap on any other planet
							// steps the ring by screen zone as if empty space were tapped.
							if (lerpIndex == currentRotationPointIndex) {
								// An active lock icon marks the planet as locked, and a tap on a
								// locked front planet does nothing.
								if (!SelectedPlanetButton.transform.parent.Find ("PlanetDescription/LockIcon").gameObject.activeSelf) {
									// levelSelected blocks touch input until WaitForLevelSelected
									// clears it one second later.
									levelSelected = true;
									StartCoroutine (WaitForLevelSelected ());
									if (lerpIndex % 2 == 0) {
										levelIsPlanet = true;
									} else {
										levelIsPlanet = false;
										levelPathAnimator = transform.Find ("Scene/RotationPoint/Planet_" + (lerpIndex + 1) + "/LevelPath").GetComponent<CameraPathAnimator> ();
										currentLevelPathPos = 0;
									}
									currentPlanetIndex = lerpIndex + 1;
									Transform planetRoot = transform.Find ("Scene/RotationPoint/Planet_" + (lerpIndex + 1));
									currentPlanetTransform = planetRoot.Find ("Planet");
									LevelWorldUI = currentPlanetTransform.Find ("LevelCanvas").gameObject;
									ShowLevelSelect ();
									SaveController.Instance.TutorialPlanetSelect = true;
								}
							} else {
								// Zones use the press or last drag position, not the release
								// point, with integer screen fractions; for a 1920-pixel-high
								// screen, 960 < y < 1680 steps back, 240 < y <= 960 steps forward,
								// and the top and bottom eighths do nothing.
								if (currentPosition.y > Screen.height / 2){
									if (currentPosition.y < Screen.height * 7 / 8){
										if (!didFadeRing) {
											// Fades the ring to alpha 0 over 0.25 s; the getter
											// and setter look the ring up by name on every tween
											// update.
											DOTween.To(()=> transform.Find("Planetary Ring").renderer.material.color, x=> transform.Find("Planetary Ring").renderer.material.color = x, new Color(1,1,1,0), .25f);
											didFadeRing = true;
										}
										isPos = true;
										// Before turning, every planet loses its description, its
										// spin tween and its highlight, and the old front planet's
										// rotation is reset, so only the new front planet gets
										// them back at the snap.
										for (int i = 0; i < universeTransform.childCount; i++) {
											universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (false);
											universeTransform.GetChild (i).Find ("Planet").DOKill ();
											universeTransform.GetChild (i).Find ("PlanetHighlight").gameObject.SetActive (false);
										}
										universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").eulerAngles = Vector3.zero;
										if (currentRotationPointIndex != 0) {
											currentRotationPointIndex -= 1;
										} else {
											currentRotationPointIndex = 4;
										}
										chosenSnapVector = universeSnapLocations [currentRotationPointIndex];
										AudioController.Play ("sfx_planet_swipe");
										turningRing = true;
										// FinishSwipe sets isSwiping for 0.6 s, so no new step
										// starts while this one turns.
										StartCoroutine ("FinishSwipe");
									}
								} else if (currentPosition.y > Screen.height / 8) {
									if (!didFadeRing) {
										DOTween.To(()=> transform.Find("Planetary Ring").renderer.material.color, x=> transform.Find("Planetary Ring").renderer.material.color = x, new Color(1,1,1,0), .25f);
										didFadeRing = true;
									}
									isPos = false;
									for (int i = 0; i < universeTransform.childCount; i++) {
										universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (false);
										universeTransform.GetChild (i).Find ("Planet").DOKill ();
										universeTransform.GetChild (i).Find ("PlanetHighlight").gameObject.SetActive (false);
									}
									universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").eulerAngles = Vector3.zero;
									if (currentRotationPointIndex != 4) {
										currentRotationPointIndex += 1;
									} else {
										currentRotationPointIndex = 0;
									}
									chosenSnapVector = universeSnapLocations [currentRotationPointIndex];
									AudioController.Play ("sfx_planet_swipe");
									turningRing = true;
									StartCoroutine ("FinishSwipe");
								}
							}
						} else if (hit.transform == null) {
							// A tap on empty space uses the same zones as a tap on a planet that
							// is not at the front.
							if (currentPosition.y > Screen.height / 2){
								if (currentPosition.y < Screen.height * 7 / 8){
									if (!didFadeRing) {
										DOTween.To(()=> transform.Find("Planetary Ring").renderer.material.color, x=> transform.Find("Planetary Ring").renderer.material.color = x, new Color(1,1,1,0), .25f);
										didFadeRing = true;
									}
									isPos = true;
									for (int i = 0; i < universeTransform.childCount; i++) {
										universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (false);
										universeTransform.GetChild (i).Find ("Planet").DOKill ();
										universeTransform.GetChild (i).Find ("PlanetHighlight").gameObject.SetActive (false);
									}
									universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").eulerAngles = Vector3.zero;
									if (currentRotationPointIndex != 0) {
										currentRotationPointIndex -= 1;
									} else {
										currentRotationPointIndex = 4;
									}
									chosenSnapVector = universeSnapLocations [currentRotationPointIndex];
									AudioController.Play ("sfx_planet_swipe");
									turningRing = true;
									StartCoroutine ("FinishSwipe");
								}
							} else if (currentPosition.y > Screen.height / 8) {
								if (!didFadeRing) {
									DOTween.To(()=> transform.Find("Planetary Ring").renderer.material.color, x=> transform.Find("Planetary Ring").renderer.material.color = x, new Color(1,1,1,0), .25f);
									didFadeRing = true;
								}
								isPos = false;
								for (int i = 0; i < universeTransform.childCount; i++) {
									universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (false);
									universeTransform.GetChild (i).Find ("Planet").DOKill ();
									universeTransform.GetChild (i).Find ("PlanetHighlight").gameObject.SetActive (false);
								}
								universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").eulerAngles = Vector3.zero;
								if (currentRotationPointIndex != 4) {
									currentRotationPointIndex += 1;
								} else {
									currentRotationPointIndex = 0;
								}
								chosenSnapVector = universeSnapLocations [currentRotationPointIndex];
								AudioController.Play ("sfx_planet_swipe");
								turningRing = true;
								StartCoroutine ("FinishSwipe");
							}
						}
					}
				} else if (singleFingerDrag) {

					// The drag path needs canDrag from a fresh press and fires once the finger
					// moves more than maxDragDistance vertically; screen y grows upward, so
					// dragging up steps back and dragging down steps forward.
					currentPosition = screenPos;
					Ray ray = Camera.ScreenPointToRay(screenPos);
					RaycastHit hit;
					Physics.Raycast(ray, out hit);
					if (canDrag && !didDrag) {
						if (Mathf.Abs (currentPosition.y - startPosition.y) > maxDragDistance) {
							if (!didFadeRing) {
								DOTween.To(()=> transform.Find("Planetary Ring").renderer.material.color, x=> transform.Find("Planetary Ring").renderer.material.color = x, new Color(1,1,1,0), .25f);
								didFadeRing = true;
							}
							if (currentPosition.y > startPosition.y) {
								isPos = true;

								for (int i = 0; i < universeTransform.childCount; i++) {
									universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (false);
									universeTransform.GetChild (i).Find ("Planet").DOKill ();
									universeTransform.GetChild (i).Find ("PlanetHighlight").gameObject.SetActive (false);
								}
								universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").eulerAngles = Vector3.zero;
								if (currentRotationPointIndex != 0) {
									currentRotationPointIndex -= 1;
								} else {
									currentRotationPointIndex = 4;
								}
								chosenSnapVector = universeSnapLocations [currentRotationPointIndex];
								AudioController.Play ("sfx_planet_swipe");
								turningRing = true;
								StartCoroutine ("FinishSwipe");
							} else {
								isPos = false;

								for (int i = 0; i < universeTransform.childCount; i++) {
									universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (false);
									universeTransform.GetChild (i).Find ("Planet").DOKill ();
									universeTransform.GetChild (i).Find ("PlanetHighlight").gameObject.SetActive (false);
								}
								universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").eulerAngles = Vector3.zero;
								if (currentRotationPointIndex != 4) {
									currentRotationPointIndex += 1;
								} else {
									currentRotationPointIndex = 0;
								}
								chosenSnapVector = universeSnapLocations [currentRotationPointIndex];
								AudioController.Play ("sfx_planet_swipe");
								turningRing = true;
								StartCoroutine ("FinishSwipe");
							}
							// Ends swipe detection for this touch so neither a later move nor the
							// release starts another step.
							didDrag = true;
							canDrag = false;
						}
					}
				}
			}

			// Runs every frame until the snap and continues even while a swipe cooldown or level
			// selection blocks input, but pauses while a popup or transition stops the outer
			// block.
			if (turningRing)
			{
				float angleToRotate = -4;
				if (isPos) {
					angleToRotate *= -1;
				}
				// The ring turns 4 degrees per frame, so one 72-degree step takes about 18 frames.
				universeTransform.transform.Rotate (universeTransform.transform.right, angleToRotate, Space.World);

				for (int i = 0; i < universeTransform.childCount; i++) {
					// Each planet's scale follows the angle between the ring's rotation and that
					// planet's snap entry: Lerp(2, 0.5, angle / 180) gives 2 at 0 degrees, 1.4 at
					// 72 and 0.5 at 180. Each child is also turned back by the same angle so its
					// world orientation does not change.
					float scaleAmount = Quaternion.Angle (universeTransform.transform.localRotation, Quaternion.Euler (universeSnapLocations [i]));
					scaleAmount = Mathf.Lerp (2, .5f, scaleAmount / 180);
					universeTransform.GetChild (i).localScale = new Vector3 (scaleAmount, scaleAmount, scaleAmount);
					universeTransform.GetChild (i).transform.Rotate (universeTransform.transform.right, angleToRotate * -1, Space.World);
				}

				// The snap test compares Euler vectors, not quaternions; once within 5 the
				// leftover is applied in the step's direction so the ring lands exactly on
				// chosenSnapVector.
				float angleFromCurrentToChosen = Vector3.Distance (universeTransform.transform.localEulerAngles, chosenSnapVector);
				if (angleFromCurrentToChosen < 5) {
					if (!isPos) {
						angleFromCurrentToChosen = -angleFromCurrentToChosen;
					}
					universeTransform.transform.Rotate (universeTransform.transform.right, angleFromCurrentToChosen, Space.World);
					for (int i = 0; i < universeTransform.childCount; i++) {
						float scaleAmount = Quaternion.Angle (universeTransform.transform.localRotation, Quaternion.Euler (universeSnapLocations [i]));
						scaleAmount = Mathf.Lerp (2, .5f, scaleAmount / 180);
						universeTransform.GetChild (i).localScale = new Vector3 (scaleAmount, scaleAmount, scaleAmount);
						universeTransform.GetChild (i).transform.Rotate (universeTransform.transform.right, angleFromCurrentToChosen * -1, Space.World);
					}
					turningRing = false;
					Transform currentDescription = universeTransform.GetChild (currentRotationPointIndex).Find ("PlanetDescription");
					// The three description texts (children 0 to 2, each needing a TextMeshPro)
					// are set transparent, shown, then faded to full alpha over 0.25 s.
					currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color = new Color (currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color.r, currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color.g, currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color.b, 0);
					currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color = new Color (currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color.r, currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color.g, currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color.b, 0);
					currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color = new Color (currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color.r, currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color.g, currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color.b, 0);
					currentDescription.gameObject.SetActive (true);
					DOTween.To (()=> currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color, x=> currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color = x, new Color (currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color.r, currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color.g, currentDescription.GetChild (0).GetComponent<TextMeshPro> ().color.b, 1), .25f);
					DOTween.To (()=> currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color, x=> currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color = x, new Color (currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color.r, currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color.g, currentDescription.GetChild (1).GetComponent<TextMeshPro> ().color.b, 1), .25f);
					DOTween.To (()=> currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color, x=> currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color = x, new Color (currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color.r, currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color.g, currentDescription.GetChild (2).GetComponent<TextMeshPro> ().color.b, 1), .25f);
					universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").eulerAngles = Vector3.zero;
					// The front planet spins about y to 359.9 degrees over 64 s with linear easing
					// and loops forever until a later step kills it.
					universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").DORotate (new Vector3(0,359.9f,0), 64f, false).SetEase(Ease.Linear).SetLoops(-1);

					// The ring returns to alpha 0.38 once the step has landed.
					DOTween.To(()=> transform.Find("Planetary Ring").renderer.material.color, x=> transform.Find("Planetary Ring").renderer.material.color = x, new Color(1,1,1,.38f), .25f);
			
			
					// Any voice over still playing stops, and a pending lock sound started by name
					// is cancelled, so rapid steps never stack audio for earlier planets.
					AudioController.StopCategory ("VO");
					StopCoroutine ("WaitToPlaySound");
					universeTransform.GetChild (currentRotationPointIndex).Find ("PlanetHighlight").gameObject.SetActive (true);
					// A locked planet gets the lock sound and a delayed voice over; an unlocked
					// one plays its voice over at once unless FinishLevelUnlock is running, in
					// which case that coroutine plays it later.
					if (transform.Find ("Scene/RotationPoint/Planet_" + (currentRotationPointIndex + 1) + "/PlanetDescription/LockIcon").gameObject.activeSelf) {
						StartCoroutine ("WaitToPlaySound", currentRotationPointIndex);
					} else if (!unlockedLevel) {
						SaveController.Instance.PlayVoiceOver ("fugitoid_level_select_" + currentRotationPointIndex);
					}
					// Lets the next step fade the ring again.
					didFadeRing = false;
				}
			}
		}
	}

	/// <summary>
	/// Blocks new taps and drags while set; runs started close together are not coordinated, so the
	/// earliest to finish clears the flag.
	/// </summary>
	private bool isSwiping = false;
	public IEnumerator FinishSwipe(){
		isSwiping = true;
		yield return new WaitForSeconds (.6f);
		isSwiping = false;
	}

	/// <summary>
	/// Parses the clicked button's parent name as the level number, for example a parent named "1",
	/// then records it and moves to TurtleSelect. Passing anything that is not a GameObject throws
	/// on the cast, and a non-numeric parent name throws on the parse.
	/// </summary>
	public void LevelButtonSelected(UnityEngine.Object obj)
	{
		AudioController.Play ("sfx_interface_1");

		SaveController.Instance.TutorialLevelSelect = true;

		GameObject GOobj = (GameObject)obj;

		int levelIndex = int.Parse (GOobj.transform.parent.name);

		ScreenManager.Instance.LastLevelSelected = levelIndex;

		ScreenManager.Instance.GoToScreen ("TurtleSelect");
	}

	/// <summary>
	/// levelSelected blocks touch input after a planet tap until WaitForLevelSelected clears it;
	/// unlockedLevel keeps the snap code from playing a voice over while FinishLevelUnlock runs.
	/// </summary>
	private bool levelSelected = false;
	private bool unlockedLevel = false;
	public void Init(bool fromGameplay)
	{
		// Clears any selection left from before the screen was last shown, so touch input works
		// again.
		levelSelected = false;
		SaveController.Instance.SetIsButtonPressed (false);

		//unload surface packages
		RemotePackageManager.Unload (true, "VaranonSurface");
		RemotePackageManager.Unload (true, "ZombieSurface");
		RemotePackageManager.Unload (true, "MoonOfThalosSurface");
		RemotePackageManager.Unload (true, "TriceratonSurface");
		RemotePackageManager.Unload (true, "ZavooriSurface");

		timeSpentOnScreen = 0;

		Debug.Log ("MY FREE ZEMULAKS ARE: " + SaveController.Instance.FreeZemulaks);

		if (SaveController.Instance.FreeZemulaks > 0) {
			Debug.Log ("CALLING THE POPUP!!!");
			ScreenManager.Instance.ShowPopup ("FreeZemulaks");
		}

		// LevelScreenUI doubles as the marker for the first call; all lookups below run only once
		// per screen instance.
		if (LevelScreenUI == null) {
			Transform canvas = transform.Find ("Canvas");
			PlanetScreenUI = canvas.Find ("PlanetSelect").gameObject;
			LevelScreenUI = canvas.Find ("LevelSelect").gameObject;
			Transform scene = transform.Find ("Scene");
			SkyBoxCamera = scene.Find ("SkyboxCamera").GetComponent<Camera> ();
			Camera = scene.Find ("CameraHolder/GyroscopeRotationPoint/Camera").GetComponent<Camera> ();
			CameraTransform = Camera.transform;
			ZoomInCameraPos = scene.Find ("ZoomInPoint");
			ZoomOutCameraPos = scene.Find ("ZoomOutPoint");
			LevelWorldUI = scene.Find ("RotationPoint").Find ("Planet_1").Find ("Planet").Find ("LevelCanvas").gameObject;
			universeTransform = scene.Find ("RotationPoint");
			SpaceShip = scene.Find ("RotationPoint/Planet_1/Planet/LevelCanvas/Planet_1/1/ShipFugitoid").gameObject;
			SpaceShipShadow = scene.Find ("RotationPoint").Find ("Planet_1").Find ("Planet").Find ("LevelCanvas").Find ("Planet_1").Find ("1").Find ("FugitoidShipShadow").gameObject;

			// The camera's local start position is captured once, before any tween moves it.
			startCamPosition = CameraTransform.localPosition;

			firstTimeLoad = true;
		}

		currentCamRotation = Vector3.zero;
		currentCamPosition = startCamPosition;

		int levelObtained = ScreenManager.Instance.LastLevelSelected;
		int levelHighestObtained = SaveController.Instance.HighestUnlockedLevel;
		int currentPlanet = ScreenManager.Instance.CurrentPlanet;
		// Every planet starts locked, without a description and at scale 1; the loop below unlocks
		// planets and restores the front one.
		for (int i = 0; i < universeTransform.childCount; i++) {
			universeTransform.GetChild (i).Find ("PlanetDescription/LockIcon").gameObject.SetActive (true);
			universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (false);
			universeTransform.GetChild (i).localScale = Vector3.one;
		}
		// Planets unlock at HighestUnlockedLevel thresholds of 0, 13, 37, 61 and 73, which also
		// enables their SphereCollider so taps can hit them.
		for (int i = 0; i < 5; i++) {
			GameObject WorldLevelCanvas = transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/Planet/LevelCanvas").gameObject;
			Transform iconTransform = WorldLevelCanvas.transform.Find ("Planet_" + (i + 1));
			switch (i) {
			case 0:
				if(levelHighestObtained >= 0){
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetDescription/LockIcon").gameObject.SetActive(false);
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/Planet").GetComponent<SphereCollider> ().enabled = true;
					// For the current planet (ScreenManager.CurrentPlanet is one-based) the ring
					// is set to that planet's snap entry and each child a gets entry (start + a)
					// mod 5, with start = (5 - i) mod 5. For i = 2, start is 3, so children 0 to 4
					// get entries 3, 4, 0, 1, 2 and the front child gets entry 0.
					if(currentPlanet == i + 1){
						universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (true);
						universeTransform.transform.localEulerAngles = universeSnapLocations [i];
						int currentIndex = 0;
						for (int a = 0; a < universeTransform.childCount; a++) {
							universeTransform.GetChild (a).transform.localEulerAngles = universeSnapLocations [currentIndex];
							currentIndex++;
							if (currentIndex > 4) {
								currentIndex = 0;
							}
						}
						// Only the front planet is scaled to 2, the value the turning code gives
						// at 0 degrees; the others keep scale 1 until the next step sets their
						// angle-based scale.
						universeTransform.GetChild (i).localScale = new Vector3 (2, 2, 2);
						currentRotationPointIndex = i;
						universeTransform.GetChild (i).Find ("Planet").eulerAngles = Vector3.zero;
						universeTransform.GetChild (i).Find ("Planet").DORotate (new Vector3 (0, 359.9f, 0), 64f, false).SetEase (Ease.Linear).SetLoops (-1);
						transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetHighlight").gameObject.SetActive (true);
					}
				}
				break;
			case 1:
				if(levelHighestObtained >= 13){
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetDescription/LockIcon").gameObject.SetActive(false);
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/Planet").GetComponent<SphereCollider> ().enabled = true;
					if(currentPlanet == i + 1){
						universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (true);
						universeTransform.transform.localEulerAngles = universeSnapLocations [i];

						int currentIndex = 4;
						for (int a = 0; a < universeTransform.childCount; a++) {
							universeTransform.GetChild (a).transform.localEulerAngles = universeSnapLocations [currentIndex];
							currentIndex++;
							if (currentIndex > 4) {
								currentIndex = 0;
							}
						}
						universeTransform.GetChild (i).localScale = new Vector3 (2, 2, 2);
						currentRotationPointIndex = i;
						universeTransform.GetChild (i).Find ("Planet").eulerAngles = Vector3.zero;
						universeTransform.GetChild (i).Find ("Planet").DORotate (new Vector3 (0, 359.9f, 0), 64f, false).SetEase (Ease.Linear).SetLoops (-1);
						transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetHighlight").gameObject.SetActive (true);
					}
				}
				break;
			case 2:
				if(levelHighestObtained >= 37){
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetDescription/LockIcon").gameObject.SetActive(false);
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/Planet").GetComponent<SphereCollider> ().enabled = true;
					if(currentPlanet == i + 1){
						universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (true);
						universeTransform.transform.localEulerAngles = universeSnapLocations [i];
						int currentIndex = 3;
						for (int a = 0; a < universeTransform.childCount; a++) {
							universeTransform.GetChild (a).transform.localEulerAngles = universeSnapLocations [currentIndex];
							currentIndex++;
							if (currentIndex > 4) {
								currentIndex = 0;
							}
						}
						universeTransform.GetChild (i).localScale = new Vector3 (2, 2, 2);
						currentRotationPointIndex = i;
						universeTransform.GetChild (i).Find ("Planet").eulerAngles = Vector3.zero;
						universeTransform.GetChild (i).Find ("Planet").DORotate (new Vector3 (0, 359.9f, 0), 64f, false).SetEase (Ease.Linear).SetLoops (-1);
						transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetHighlight").gameObject.SetActive (true);
					}
				}
				break;
			case 3:
				if(levelHighestObtained >= 61){
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetDescription/LockIcon").gameObject.SetActive(false);
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/Planet").GetComponent<SphereCollider> ().enabled = true;
					if(currentPlanet == i + 1){
						universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (true);
						universeTransform.transform.localEulerAngles = universeSnapLocations [i];
						int currentIndex = 2;
						for (int a = 0; a < universeTransform.childCount; a++) {
							universeTransform.GetChild (a).transform.localEulerAngles = universeSnapLocations [currentIndex];
							currentIndex++;
							if (currentIndex > 4) {
								currentIndex = 0;
							}
						}
						universeTransform.GetChild (i).localScale = new Vector3 (2, 2, 2);
						currentRotationPointIndex = i;
						universeTransform.GetChild (i).Find ("Planet").eulerAngles = Vector3.zero;
						universeTransform.GetChild (i).Find ("Planet").DORotate (new Vector3 (0, 359.9f, 0), 64f, false).SetEase (Ease.Linear).SetLoops (-1);
						transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetHighlight").gameObject.SetActive (true);
					}
				}
				break;
			case 4:
				if(levelHighestObtained >= 73){
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetDescription/LockIcon").gameObject.SetActive(false);
					transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/Planet").GetComponent<SphereCollider> ().enabled = true;
					if(currentPlanet == i + 1){
						universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (true);
						universeTransform.transform.localEulerAngles = universeSnapLocations [i];
						int currentIndex = 1;
						for (int a = 0; a < universeTransform.childCount; a++) {
							universeTransform.GetChild (a).transform.localEulerAngles = universeSnapLocations [currentIndex];
							currentIndex++;
							if (currentIndex > 4) {
								currentIndex = 0;
							}
						}
						universeTransform.GetChild (i).localScale = new Vector3 (2, 2, 2);
						currentRotationPointIndex = i;
						universeTransform.GetChild (i).Find ("Planet").eulerAngles = Vector3.zero;
						universeTransform.GetChild (i).Find ("Planet").DORotate (new Vector3 (0, 359.9f, 0), 64f, false).SetEase (Ease.Linear).SetLoops (-1);
						transform.Find ("Scene/RotationPoint/Planet_" + (i + 1) + "/PlanetHighlight").gameObject.SetActive (true);
					}
				}
				break;
			}
		}

		// Each pair is the level just finished and the first level of the next planet, for example
		// 12 and 13. LastLevelSelected is advanced so the unlock sequence does not repeat on the
		// next Init, and the one-based currentPlanet passed on is, as a zero-based index, the next
		// planet.
		if ((levelObtained == 12 && levelHighestObtained == 13) || (levelObtained == 36 && levelHighestObtained == 37) || (levelObtained == 60 && levelHighestObtained == 61) || (levelObtained == 72 && levelHighestObtained == 73)) {
			ScreenManager.Instance.LastLevelSelected = levelHighestObtained;
			StartCoroutine ("FinishLevelUnlock", currentPlanet);
		}

		// The greeting waits until firstTimeLoad is set and the screen was not opened from
		// gameplay; if the first Init comes from gameplay, a later Init plays it instead.
		if (firstTimeLoad && !fromGameplay) {
			firstTimeLoadPlanet = currentPlanet;
			StartCoroutine ("WaitForFirstTimeLoadVO");
		}

		// The ToBeContinued popup appears once: NewLevelUnlocked is cleared as soon as it shows.
		if (SaveController.Instance.HighestUnlockedLevel == 97 && SaveController.Instance.NewLevelUnlocked) {

			ScreenManager.Instance.ShowPopup("ToBeContinued");

			SaveController.Instance.NewLevelUnlocked = false;
		}

		// No completion callback is attached here, so inTransition is left as it was.
		CameraTransform.DOMove (ZoomOutCameraPos.position, 1f);
	}

	private int firstTimeLoadPlanet = 0;
	/// <summary>
	/// Waits one second and then until no popup is open (such as FreeZemulaks from Init) before
	/// playing the voice over for the zero-based form of the stored planet number.
	/// </summary>
	public IEnumerator WaitForFirstTimeLoadVO(){
		yield return new WaitForSeconds (1);
		while (ScreenManager.Instance.getPopupActive()) {
			yield return null;
		}
		SaveController.Instance.PlayVoiceOver ("fugitoid_level_select_" + (firstTimeLoadPlanet - 1));
		firstTimeLoad = false;
	}

	/// <summary>
	/// Runs the unlock sequence: a step to the new planet with the ring turning forward, the
	/// Lock_Unlock canvas and sound 1.2 s in, and the new planet's voice over at about 2.4 s.
	/// FinishSwipe is restarted every 0.6 s, so input stays blocked through the whole sequence, and
	/// unlockedLevel stops the snap code from playing the voice over early.
	/// </summary>
	public IEnumerator FinishLevelUnlock(int currentPlanet){
		StartCoroutine ("FinishSwipe");
		unlockedLevel = true;
		yield return new WaitForSeconds (.6f);
		// false means a forward step, turning the ring by -4 degrees a frame toward the higher
		// index.
		isPos = false;
		transform.Find ("Scene/RotationPoint/Planet_" + (currentPlanet + 1) + "/PlanetDescription/LockIcon").gameObject.SetActive (false);
		transform.Find ("Scene/RotationPoint/Planet_" + (currentPlanet + 1) + "/Planet").GetComponent<SphereCollider> ().enabled = true;
		universeTransform.GetChild (currentPlanet).Find ("PlanetDescription").gameObject.SetActive (true);
		currentRotationPointIndex = currentPlanet;
		// Every description is hidden again, including the one just shown, so that the snap logic
		// in Update is what fades the description in.
		// The previous planet's highlight and spin go too, as on a swipe.
		for (int i = 0; i < universeTransform.childCount; i++) {
			universeTransform.GetChild (i).Find ("PlanetDescription").gameObject.SetActive (false);
			universeTransform.GetChild (i).Find ("Planet").DOKill ();
			universeTransform.GetChild (i).Find ("PlanetHighlight").gameObject.SetActive (false);
		}
		universeTransform.GetChild (currentRotationPointIndex).Find ("Planet").eulerAngles = Vector3.zero;
		chosenSnapVector = universeSnapLocations [currentRotationPointIndex];
		AudioController.Play ("sfx_planet_swipe");
		turningRing = true;
		StartCoroutine ("FinishSwipe");
		yield return new WaitForSeconds (.6f);
		transform.Find ("Canvas/Lock_Unlock").gameObject.SetActive (true);
		AudioController.Play ("sfx_location_unlock");
		StartCoroutine ("FinishSwipe");
		yield return new WaitForSeconds (.6f);
		StartCoroutine ("FinishSwipe");
		yield return new WaitForSeconds (.6f);
		unlockedLevel = false;
		SaveController.Instance.PlayVoiceOver ("fugitoid_level_select_" + (currentRotationPointIndex));
	}

	/// <summary>
	/// Zooms the camera back out to the planet ring over one second; inTransition blocks input
	/// until the move completes, and the ship and its shadow are hidden.
	/// </summary>
	public void ShowPlanetSelect()
	{	
		inTransition = true;

		AudioController.Play ("sfx_planet_zoom_out");

		// Stops any step in progress so the ring does not keep turning once input resumes.
		turningRing = false;

		planetSelect = true;

		PlanetScreenUI.SetActive (true);
		LevelScreenUI.SetActive (false);
		LevelWorldUI.SetActive (false);
		Debug.Log ("This is where I am going: " + ZoomOutCameraPos.position);
		CameraTransform.DOMove (ZoomOutCameraPos.position, 1f).OnComplete(FinishShowingPlanetSelect);
		CameraTransform.DORotate (ZoomOutCameraPos.eulerAngles, 1f, true);
		SpaceShip.SetActive (false);
		SpaceShipShadow.SetActive (false);
		currentCamRotation = Vector3.zero;
		currentCamPosition = startCamPosition;
	}


	private void FinishShowingPlanetSelect()
	{
		inTransition = false;
		Debug.Log (CameraTransform.position);
	}

	private void FinishShowingLevelSelect()
	{
		inTransition = false;
		Debug.Log (CameraTransform.position);
	}

	/// <summary>
	/// Reports the tap with an English planet name for currentPlanetIndex 1 to 5 (other values give
	/// an empty name), zooms the camera in over one second, fades the camera's first child to
	/// opaque black over 0.5 s and starts the switch to the surface screen.
	/// </summary>
	private void ShowLevelSelect()
	{
		Debug.Log ("ShowLevelSelect");

		string PlanetName = string.Empty;
		switch (currentPlanetIndex) {
		case 1:
			PlanetName = "Varanon";
			break;
		case 2:
			PlanetName = "Astro Zombie Ship";
			break;
		case 3:
			PlanetName = "Moon of Thalos";
			break;
		case 4:
			PlanetName = "Triceraton Destroyers";
			break;
		case 5:
			PlanetName = "Zavoori";
			break;
		}

		SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, PlanetName, "Choose Destination Screen", "Tap", timeSpentOnScreen);

		CameraTransform.DOMove (ZoomInCameraPos.position, 1f).OnComplete(FinishShowingLevelSelect);

		DOTween.To(()=> CameraTransform.GetChild(0).renderer.material.color, x=> CameraTransform.GetChild(0).renderer.material.color = x, new Color(0,0,0,1), .5f);

		StartCoroutine (SwitchToPlanetSurface ());
	}

	/// <summary>
	/// Resets the camera's first child to opaque black and fades it to transparent over 0.5 s, the
	/// reverse of the fade in ShowLevelSelect.
	/// </summary>
	public void DoFadeIn(){
		CameraTransform.GetChild(0).renderer.material.color = new Color(0,0,0,1);
		DOTween.To(()=> CameraTransform.GetChild(0).renderer.material.color, x=> CameraTransform.GetChild(0).renderer.material.color = x, new Color(0,0,0,0), .5f);
	}

	/// <summary>
	/// The 0.6 s wait outlasts the 0.5 s fade to black before the screen changes. Afterwards the
	/// camera is sent to the zoom-in point again, the overlay is made transparent and the unlock
	/// canvas is hidden.
	/// </summary>
	private IEnumerator SwitchToPlanetSurface()
	{
		AudioController.Play ("sfx_planet_zoom_in");

		yield return new WaitForSeconds(.6f);
		ScreenManager.Instance.CurrentPlanet = currentPlanetIndex;
		ScreenManager.Instance.ActivateLoadingScreen (true);
		ScreenManager.Instance.GoToScreen("PlanetSurface");

		CameraTransform.DOMove (ZoomInCameraPos.position, 1f);
		CameraTransform.DORotate (ZoomInCameraPos.eulerAngles, 1f, true);
		CameraTransform.GetChild(0).renderer.material.color = new Color(0,0,0,0);

		transform.Find ("Canvas/Lock_Unlock").gameObject.SetActive (false);
	}

	/// <summary>
	/// Records the menu tap in analytics before opening the MainMenu popup.
	/// </summary>
	public void ShowMainMenu()
	{
		SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, "Options", "Choose Destination Screen", "Tap", timeSpentOnScreen);

		ScreenManager.Instance.ShowPopup ("MainMenu");
	}

	/// <summary>
	/// Clears the input block set by a planet tap after one second.
	/// </summary>
	public IEnumerator WaitForLevelSelected(){
		yield return new WaitForSeconds (1);
		levelSelected = false;
	}

	/// <summary>
	/// Plays the lock sound at once and the voice over after one second, but only if no swipe
	/// cooldown is running and the same planet is still at the front. It is started by name so
	/// Update can cancel it with StopCoroutine on the next snap.
	/// </summary>
	public IEnumerator WaitToPlaySound(int currentIndex){
		AudioController.StopCategory ("SFX");
		AudioController.Play ("sfx_build_lock");
		yield return new WaitForSeconds (1);
		if (!isSwiping && currentIndex == currentRotationPointIndex) {
			SaveController.Instance.PlayVoiceOver ("fugitoid_level_select_" + (currentRotationPointIndex));
		}
	}
}

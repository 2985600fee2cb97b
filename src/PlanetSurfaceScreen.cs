/*
 * Shows one planet's surface as a row of level icons, lets the player press and release on an
 * unlocked icon to go to turtle selection, and places a ship model, its shadow and a locator beam
 * at the player's progress point. Init clears the input-block flag and starts FinishInit, which
 * destroys any earlier surface, loads this planet's package and polls until FinishedLoadingSurface
 * hands back the instance. It then positions the camera, sets each icon's look and places or flies
 * the ship. Update does hit testing in two phases: press remembers and shrinks the icon under the
 * pointer, and release restores it and starts the level only if the pointer never dragged. The
 * three ship objects move between level icons and this screen, and SaveController's button-pressed
 * flag blocks input during the ship's flight and after a level is chosen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using BayatGames.SaveGameFree;
using FortressCore;
using TMPro;

using NetworkTime;

public class PlanetSurfaceScreen : BaseScreen
{
	/// <summary>
	/// Per-planet camera movement limits, read at index planet number minus one in FinishInit, so
	/// each array needs an entry for every planet number that can be loaded.
	/// </summary>
	[SerializeField]
	private int[] MinSurfaceMovementClamp;
	[SerializeField]
	private int[] MaxSurfaceMovementClamp;

	[SerializeField]
	
	private GameObject WorldLevelButton;

	/// <summary>
	/// Looked up under this screen on the first FinishInit only, then reused across loads while
	/// being reparented onto level icons and back.
	/// </summary>
	private GameObject SpaceShip;
	private GameObject SpaceShipShadow;
	private GameObject ShipLocatorBeam;
	private bool firstTimeLoad = true;

	/// <summary>
	/// Local offsets applied after the ship or shadow is parented to a WorldLevelButton; the
	/// rotations are used only when the level has no next level to face.
	/// </summary>
	[SerializeField]
	private Vector3 SpaceShipPosition;
	[SerializeField]
	private Vector3 SpaceShipRotation;
	[SerializeField]
	private Vector3 SpaceShipShadowPosition;	
	[SerializeField]
	private Vector3 SpaceShipShadowRotation;

	[SerializeField]
	private GameObject SelectionParticle;

	/// <summary>
	/// Null while a surface is loading, which makes Update ignore presses.
	/// </summary>
	private GameObject currentSurface = null;

	private Transform TouchableButtons;

	/// <summary>
	/// Index 0 is the sprite for reached levels and index 1 for unreached ones; every twelfth level
	/// keeps its own sprite.
	/// </summary>
	[SerializeField]
	private Sprite[] LevelSprites;

	private Camera camera;

	/// <summary>
	/// Half-width in pixels of the square hit area around an icon's projected point: a press at
	/// (500,300) hits an icon at (540,270), since both offsets are within 50.
	/// </summary>
	private float touchAreaCheck = 50f;

	/// <summary>
	/// Count of levels on earlier planets. Icons are named by global level number, so child i of
	/// LevelCanvas is named i+1 plus this value, e.g. "37" for i=0 on planet 3.
	/// </summary>
	private int previousPlanetLevelCount = 0;

	//Drag steering
	private Vector3 initialMousePos;
	private bool didDrag;
	/// <summary>
	/// Global number of the icon pressed and shrunk, or -1 when none; the release branch runs only
	/// when it is set.
	/// </summary>
	int touchedLevel = -1;
	float maxDragDistance = 20f;
	
	/// <summary>
	/// Lets only the first matching level in FinishInit move the camera and ship, apart from the
	/// last-tapped level (see the focus test there).
	/// </summary>
	private bool foundPlanet;
	/// <summary>
	/// Kept so that a new tap on a locked icon kills the running blink before starting another.
	/// </summary>
	private Tweener lockLevelTapTween = null;

	/// <summary>
	/// The ship's local z under this screen, read before any reparenting; FinishedLevelMove tweens
	/// the ship back to it.
	/// </summary>
	float initialZPosition;
	/// <summary>
	/// Badge count shown on the menu button. It is refreshed after being drawn, so the badge shows
	/// the previous frame's value.
	/// </summary>
	private int helpNotifications; 

	void Start()
	{
		// Cached camera used for the curved hit-test projection in Update.
		camera = transform.Find("Camera").camera;
	}
	
	void Update()
	{

		// Escape acts as Back only while no popup is open and input isn't blocked.
		if(Input.GetKeyDown( KeyCode.Escape) && !ScreenManager.Instance.getPopupActive() && !SaveController.Instance.IsButtonPressed())
		{
			BackToLevelSelect();
		}

		if(helpNotifications == 0)
		{
			transform.Find("Canvas/MenuButton/NotificationContainer").active = false;
		}
		else
		{
			transform.Find("Canvas/MenuButton/NotificationContainer").active = true;
			transform.Find("Canvas/MenuButton/NotificationContainer/Text").GetComponent<TextMeshProUGUI>().text = helpNotifications.ToString();

		}

		helpNotifications = SaveController.Instance.getHelpNotificationCount();

		Vector3 mousePosition = Input.mousePosition;
		// Time on this screen, reset in FinishInit and sent with each analytics event.
		timeSpentOnScreen += Time.deltaTime;

		// Distance from where the current press began; it is measured against the last press point
		// even between presses.
		Vector3 dragOffset = initialMousePos - mousePosition;

		// didDrag turns true once the pointer moves 20 px or more from where the press began.
		// Release only starts a level when it is still false.
		if(dragOffset.magnitude >= maxDragDistance)
		{
			didDrag = true;
		}

		// Press phase. It needs a loaded surface and no open popup.
		if(Input.GetMouseButtonDown(0) && ! ScreenManager.Instance.getPopupActive() && currentSurface != null)
		{

			//initiate drag steering
			initialMousePos = mousePosition;
			didDrag = false;
			
			//LOOP THROUGH LEVELS, DETERMINE IF MOUSE CLICKED ON ONE
			
			Transform planetLevels = currentSurface.transform.Find("LevelCanvas");
			
			for(int i = 0; i < planetLevels.childCount; i ++)
			{ 
				// FinishInit enables the button on every active level, so locked icons pass this
				// check too and are told apart by HighestUnlockedLevel below.
				if(currentSurface.transform.Find("LevelCanvas/" + (i + 1 + previousPlanetLevelCount) + "/WorldLevelButton").GetComponent<UnityEngine.UI.Button>().enabled)
				{
					Transform icon = currentSurface.transform.Find("LevelCanvas/" + (i + 1 + previousPlanetLevelCount) + "/WorldLevelButton");
					
					Vector3 position = icon.position;
					
					// Icons 40 units or more from the camera are skipped before the costlier
					// projection.
					if(Vector3.Distance(position, camera.transform.position) < 40f)
					{
						// Matches the curved rendering: in camera space the icon is pushed back by
						// 50·(y/25)² and lowered by 7 before projecting to the screen. For y=10
						// the angle is 0.4 and z shifts by -8; the release branch repeats the same
						// steps.
						position = camera.worldToCameraMatrix.MultiplyPoint(position);
						
						float angle = (position.y / 25); //angle in radians
						position += new Vector3(0, 0, -50) * angle * angle;
						
						position.y += -7;
						
						position = camera.cameraToWorldMatrix.MultiplyPoint(position);
						position = camera.WorldToScreenPoint(position);
						
						if(position.x >= mousePosition.x - touchAreaCheck && position.x <= mousePosition.x + touchAreaCheck && position.y >= mousePosition.y - touchAreaCheck && position.y <= mousePosition.y + touchAreaCheck)
						{
							int selectedLevel = i + 1 + previousPlanetLevelCount;
							
							// Unlocked icons shrink to 0.8 as press feedback, and release divides
							// by 0.8 to restore the size.
							if(selectedLevel <= SaveController.Instance.HighestUnlockedLevel)
							{
								RectTransform level = icon.GetComponent<RectTransform>();
								level.localScale *= 0.8f;
								touchedLevel = i + 1 + previousPlanetLevelCount;
								Debug.Log (touchedLevel.ToString());
								Debug.Log (icon.GetComponent<RectTransform>().localScale);
							}
							
							else
							{
								AudioController.Play("sfx_lock_click");
								
								// Resets alpha to 1, then tweens it to 0.5 over 0.1 s with four
								// yoyo loops, so the icon blinks twice and ends fully opaque.
								lockLevelTapTween.Kill();
								
								lockLevelTapTween = null;
								
								icon.Find ("Image").GetComponent<Image>().color = new Color(icon.Find ("Image").GetComponent<Image>().color.r,
							                                                           	    icon.Find ("Image").GetComponent<Image>().color.g,
							                                                            	icon.Find ("Image").GetComponent<Image>().color.b, 1); 
								
								lockLevelTapTween = DOTween.To(() => icon.Find ("Image").GetComponent<Image>().color, x => icon.Find ("Image").GetComponent<Image>().color = x, new Color(icon.Find ("Image").GetComponent<Image>().color.r, icon.Find ("Image").GetComponent<Image>().color.g,
	                                                                                                                                                  icon.Find ("Image").GetComponent<Image>().color.b, 0.5f), 0.1f).SetLoops(4, LoopType.Yoyo); 
								
								Debug.Log("Locked");
							}
							
							// Stops at the first icon hit, so overlapping icons resolve to the
							// lower number.
							break;
						}
					} 
				}
				
			}
		}
		
		else if(Input.GetMouseButtonUp(0) && touchedLevel != -1)
		{
			// Release phase. It runs even with a popup open, and always restores the pressed
			// icon's scale and clears touchedLevel, whether or not a level starts.
			Transform planetLevels = currentSurface.transform.Find("LevelCanvas");
			
			int selectedLevel = touchedLevel;
			Transform icon = currentSurface.transform.Find("LevelCanvas/" + touchedLevel + "/WorldLevelButton");
			Vector3 position = icon.position;
			
			position = camera.worldToCameraMatrix.MultiplyPoint(position);
			
			float angle = (position.y / 25); //angle in radians
			position += new Vector3(0, 0, -50) * angle * angle;
			
			position.y += -7;
			
			position = camera.cameraToWorldMatrix.MultiplyPoint(position);
			position = camera.WorldToScreenPoint(position);
			
			// A level starts only when the pointer never dragged 20 px or more, is still over the
			// same icon and input isn't blocked.
			if( !didDrag
				&& position.x >= mousePosition.x - touchAreaCheck && position.x <= mousePosition.x + touchAreaCheck && position.y >= mousePosition.y - touchAreaCheck && position.y <= mousePosition.y + touchAreaCheck 
				&& !SaveController.Instance.IsButtonPressed())
			{
				string planetName = string.Empty;
				
				// Planet name for analytics only; unknown planet numbers send an empty name.
				switch(ScreenManager.Instance.CurrentPlanet)
				{
				case 1:
					planetName = "Varanon";
					break;
				case 2:
					planetName = "Astro Zombie Ship";
					break;
				case 3:
					planetName = "Moon of Thalos";
					break;
				case 4:
					planetName = "Triceraton Destroyers";
					break;
				case 5:
					planetName = "Zavoori";
					break;
				default:
					break;
				}
				
				
				
				GameObject particleGO = Instantiate(SelectionParticle);
				particleGO.transform.position = currentSurface.transform.Find("LevelCanvas/" + touchedLevel + "/WorldLevelButton").position;
				SaveController.Instance.SendDeltaDNAEventUIInteraction(selectedLevel, "Level " + selectedLevel, planetName, "Tap", timeSpentOnScreen);
				SaveController.Instance.TutorialLevelSelect = true;
				ScreenManager.Instance.LastLevelSelected = selectedLevel;
				transform.Find("Canvas/MenuButton").gameObject.SetActive(false);
				transform.Find("Canvas/PreviousButton").gameObject.SetActive(false);

				// As in LevelButtonSelected, the ship objects go back under the screen so they
				// survive when the surface is destroyed on the next load.
				SpaceShip.transform.parent = this.transform;
				SpaceShipShadow.transform.parent = this.transform;
				ShipLocatorBeam.transform.parent = this.transform;

				Debug.Log("WHAT THE FUCK IS GOING ON: " + SaveController.Instance.IsButtonPressed() + " " + Time.time);
				// Blocks further input until the next Init clears the flag.
				SaveController.Instance.SetIsButtonPressed(true);
				AudioController.Play ("sfx_level_select");
				ScreenManager.Instance.GoToScreen("TurtleSelect");
			}

			RectTransform level = icon.GetComponent<RectTransform>();
			level.localScale /= 0.8f;
			
			touchedLevel = -1;
			didDrag = false;
		}
		
	}

	/// <summary>
	/// Package-load callback that stores the loaded object's LevelData as the current level and
	/// then unloads the package.
	/// </summary>
	private void FinishedGettingLevel(GameObject obj)
	{
		Debug.Log ("FinishedGettingLevel: " + obj);
		ScreenManager.Instance.CurrentLevel = obj.GetComponent<LevelData>();

		RemotePackageManager.Unload (false, string.Empty);
		
	}

	/// <summary>
	/// Hides the menu and back buttons until FinishInit has laid out the surface, and clears the
	/// input block left by the last level choice or back action.
	/// </summary>
	public void Init(int currentPlanet)
	{
		transform.Find("Canvas/MenuButton").gameObject.SetActive(false);
		transform.Find("Canvas/PreviousButton").gameObject.SetActive(false);

		
		SaveController.Instance.SetIsButtonPressed(false);

		if(SaveController.Instance.FreeZemulaks > 0)
		{
			ScreenManager.Instance.ShowPopup ("FreeZemulaks"); 
		}


		StartCoroutine(FinishInit(currentPlanet));
	}

	/// <summary>
	/// Setting currentSurface here ends FinishInit's polling loop.
	/// </summary>
	private void FinishedLoadingSurface(GameObject obj)
	{
		currentSurface = obj;

		RemotePackageManager.Unload (false, string.Empty);
	}

	private IEnumerator FinishInit(int currentPlanet)
	{
		foundPlanet = false;


	
		// Undoes the camera lock set by BackToLevelSelect and LevelButtonSelected.
		transform.Find("Camera").GetComponent<PlanetSpinCameraController>().LockMovement(false);


		timeSpentOnScreen = 0f;

		// On a reload the old surface is destroyed; the ship objects were moved back under this
		// screen before leaving, so they survive it.
		if(currentSurface != null)
		{
			Destroy (currentSurface);
		}
		else
		{
			SpaceShip = transform.Find("ShipFugitoid").gameObject;

			initialZPosition = (SpaceShip.transform.localPosition).z;

			SpaceShipShadow = transform.Find("FugitoidShipShadow").gameObject;
			ShipLocatorBeam = transform.Find("FugitoidShipMapLocator").gameObject;
		}

		// Cleared so the wait below waits for the new surface rather than the destroyed one.
		currentSurface = null;

		// Only planets 1 to 5 load a surface, and the wait below ends only once
		// FinishedLoadingSurface has run.
		switch(currentPlanet)
		{
			case 1:
			RemotePackageManager.Load("VaranonSurface").GetAndInstantiate(transform, FinishedLoadingSurface);
				break;
			
			case 2:
			RemotePackageManager.Load("ZombieSurface").GetAndInstantiate(transform, FinishedLoadingSurface);
				break;

			case 3:
			RemotePackageManager.Load("MoonOfThalosSurface").GetAndInstantiate(transform, FinishedLoadingSurface);
				break;
			
			case 4:
			RemotePackageManager.Load("TriceratonSurface").GetAndInstantiate(transform, FinishedLoadingSurface);
				break;

			case 5:
			RemotePackageManager.Load("ZavooriSurface").GetAndInstantiate(transform, FinishedLoadingSurface);
				break;
			default:
				break;

		}

		// Polls every 0.1 s until the load callback fires.
		while(currentSurface == null)
		{
			yield return new WaitForSeconds(0.1f);
		}

		
		currentSurface.transform.parent = transform;

		currentSurface.transform.localPosition = Vector3.zero;
		TouchableButtons = currentSurface.transform.Find("TouchableButtons");

		// The camera starts high and drops to y 5.3 over 0.5 s, while its first child's material
		// fades to clear black over 0.4 s; BackToLevelSelect sets it back to opaque black.
		transform.Find("Camera").localPosition = new Vector3(0f, 19.25f, -16f);
		transform.Find("Camera").DOLocalMoveY(5.3f, 0.5f);

		 DOTween.To(()=> transform.Find ("Camera").GetChild(0).renderer.material.color, 
		            x => transform.Find ("Camera").GetChild(0).renderer.material.color = x, new Color(0f, 0f, 0f, 0f), 0.4f);

		transform.Find("Camera").GetComponent<PlanetSpinCameraController>().SetClamps 
							(MinSurfaceMovementClamp[currentPlanet - 1], 
		                     MaxSurfaceMovementClamp[currentPlanet - 1]);

		// Offsets of 0, 12, 36, 60 and 72 mean that planet 2 begins at level 13, planet 3 at 37,
		// and so on.
		switch(currentPlanet)
		{
			case 1:
				previousPlanetLevelCount = 0;
				break;
			
			case 2:
				previousPlanetLevelCount = 12;
				break;

			case 3:
				previousPlanetLevelCount = 36;
				break;

			case 4:
				previousPlanetLevelCount = 60;
				break;

			case 5:
				previousPlanetLevelCount = 72;
				break;

			default:
				break;
		}


		// A 1-based global level number, while levelNum below is 0-based, so the ship's level is
		// the one where levelNum+1 equals this.
		int currentLevel = SaveController.Instance.HighestUnlockedLevel;

		Transform planetLevels = currentSurface.transform.Find("LevelCanvas");

		// Hidden so that only a planet holding the highest unlocked level shows the ship.
		SpaceShip.SetActive(false);
		SpaceShipShadow.SetActive(false);
		ShipLocatorBeam.SetActive(false);

		bool showParticles = false;

		for(int i = 0 ; i < planetLevels.childCount ; i ++)
		{
			int levelNum = i + previousPlanetLevelCount;

			RectTransform level = planetLevels.Find((i + 1 + previousPlanetLevelCount).ToString()).GetComponent<RectTransform>();

			Debug.Log ("currentLevel: " + currentLevel);

			// On a new unlock the shadow and beam show at once for the flight; otherwise they
			// appear 0.5 s after setup, at the end of this method.
			if(levelNum + 1 == currentLevel)
			{
				SpaceShip.SetActive(true);
				
				if(SaveController.Instance.NewLevelUnlocked)
				{
					SpaceShipShadow.SetActive (true);
					ShipLocatorBeam.SetActive(true);
				}
				showParticles = true;
				if(!SaveController.Instance.NewLevelUnlocked)
				{
					// Parenting to the icon lets the serialized local offsets place the ship;
					// moving it on to the level container keeps that world pose.
					SpaceShip.transform.parent = level.Find("WorldLevelButton");

					SpaceShip.transform.localPosition = SpaceShipPosition;
					SpaceShip.transform.localScale = new Vector3(0.025f, 0.025f, 0.025f);

					SpaceShipShadow.transform.parent = level.Find("WorldLevelButton");
					SpaceShipShadow.transform.localPosition = SpaceShipShadowPosition;
					
					ShipLocatorBeam.transform.parent = level.Find("WorldLevelButton");
					ShipLocatorBeam.transform.localPosition = Vector3.zero;


					// Points the ship from this icon toward the next one, and turns the shadow a
					// further 90° about its right axis to lie flat; the last level uses the
					// serialized angles.
					if(planetLevels.Find((i + 2 + previousPlanetLevelCount).ToString()) != null)
					{
						Vector3 pos1 = planetLevels.Find((i + 2 + previousPlanetLevelCount).ToString()).GetChild(0).position;
						Vector3 pos2 = planetLevels.Find((i + 1 + previousPlanetLevelCount).ToString()).GetChild(0).position;
						
						SpaceShip.transform.rotation = Quaternion.LookRotation(pos1 - pos2);
						SpaceShipShadow.transform.rotation = Quaternion.LookRotation(pos1 - pos2);
						SpaceShipShadow.transform.Rotate(SpaceShipShadow.transform.right, 90f, Space.World);
					}
					else
					{
						SpaceShip.transform.localEulerAngles = SpaceShipRotation;
						SpaceShipShadow.transform.localEulerAngles = SpaceShipShadowRotation;
					}
					
					SpaceShip.transform.parent = level;
					SpaceShipShadow.transform.parent = level;

					ShipLocatorBeam.transform.parent = level;

				}
				
				
			}
			

			if(level.gameObject.activeSelf)
			{
				// Because && binds tighter than ||, the last tapped level always matches, even
				// after foundPlanet is set. The highest-unlocked level and levelNum 11, 35, 59, 71
				// or 95 (each one below an offset 12, 36, 60, 72) match only while foundPlanet is
				// still false.
				if(ScreenManager.Instance.LastLevelSelected - 1 == levelNum || //if this is the last level that the player tapped
				   (levelNum == currentLevel - 1 || //if this is the planet where the ship is on (always a little out of view)
				   levelNum == 11 ||
				    levelNum == 35 ||
				    levelNum == 59||
				    levelNum == 71 ||
				    levelNum == 95

				   ) && !foundPlanet)
				{

					foundPlanet = true;
					
					// Keeps the camera 13.26 units in front of the chosen icon in z. For example,
					// returning from level 14 on planet 2 matches levelNum 13 and centres there.
					transform.Find("Camera").position = new Vector3(transform.Find("Camera").position.x, transform.Find("Camera").position.y, level.position.z - 13.26f);
					
					Debug.Log ("i + 1: " + (i + 1));
					Debug.Log ("previousPlanetLevelCount: " + previousPlanetLevelCount);
					Debug.Log ("Master level num: " + (levelNum));
					
					// The ship follows the camera focus, overriding where the highest-level check
					// above placed it.
					SpaceShip.transform.parent = level.Find("WorldLevelButton");
					SpaceShip.transform.localPosition = SpaceShipPosition;
					SpaceShip.transform.localScale = new Vector3(0.025f, 0.025f, 0.025f);

					SpaceShipShadow.transform.parent = level.Find("WorldLevelButton");
					SpaceShipShadow.transform.localPosition = SpaceShipShadowPosition;

					ShipLocatorBeam.transform.parent = level.Find("WorldLevelButton");
					ShipLocatorBeam.transform.localPosition = Vector3.zero;

					if(planetLevels.Find((i + 2 + previousPlanetLevelCount).ToString()) != null)
					{
						Vector3 pos1 = planetLevels.Find((i + 2 + previousPlanetLevelCount).ToString()).GetChild(0).position;
						Vector3 pos2 = planetLevels.Find((i + 1 + previousPlanetLevelCount).ToString()).GetChild(0).position;

						SpaceShip.transform.rotation = Quaternion.LookRotation(pos1 - pos2);
						SpaceShipShadow.transform.rotation = Quaternion.LookRotation(pos1 - pos2);
						SpaceShipShadow.transform.Rotate(SpaceShipShadow.transform.right, 90f, Space.World);
					}
					else
					{
						SpaceShip.transform.localEulerAngles = SpaceShipRotation;
						SpaceShipShadow.transform.localEulerAngles = SpaceShipShadowRotation;
					}

					SpaceShip.transform.parent = level;
					SpaceShipShadow.transform.parent = level;

					ShipLocatorBeam.transform.parent = level;
					
					// On a new unlock, input stays blocked while the ship flies to the next level.
					// FinishedLevelMove clears the flag and unblocks input. With no next level on
					// this surface no flight starts, so input stays free.
					if(SaveController.Instance.NewLevelUnlocked)
					{
						RectTransform nextLevel = null;

						if(planetLevels.Find((i + 2 + previousPlanetLevelCount).ToString()) != null)
						{
							// Parenting to the next icon before tweening its local position to
							// SpaceShipPosition flies the ship there: 1 s of OutQuad after a 0.5 s
							// delay, with the camera z following on the same timing.
							SaveController.Instance.SetIsButtonPressed(true);
							nextLevel = planetLevels.Find((i + 2 + previousPlanetLevelCount).ToString()).GetComponent<RectTransform>();
							
							SpaceShip.transform.parent = nextLevel.Find("WorldLevelButton");
							SpaceShipShadow.transform.parent = nextLevel.Find("WorldLevelButton");


							StartCoroutine(PlayThrustSound());
							
							SpaceShip.transform.DOLocalMove(SpaceShipPosition, 1f).SetEase(Ease.OutQuad).SetDelay(0.5f).OnComplete
							(() => FinishedLevelMove(nextLevel));
							
							SpaceShipShadow.transform.DOLocalMove(SpaceShipShadowPosition, 1f).SetEase(Ease.OutQuad).SetDelay(0.5f);
							
							transform.Find("Camera").DOMoveZ(nextLevel.position.z - 13.26f, 1).SetEase(Ease.OutQuad).SetDelay(0.5f);

							StartCoroutine(StartLocatorParticleAfterMove(nextLevel));

							// If a level exists after the next one, the ship and shadow also turn
							// during the flight to face it.
							if(planetLevels.Find((i + 3 + previousPlanetLevelCount).ToString()) != null)
							{

								Vector3 pos1 = planetLevels.Find((i + 3 + previousPlanetLevelCount).ToString()).GetChild(0).position;
								Vector3 pos2 = planetLevels.Find((i + 2 + previousPlanetLevelCount).ToString()).GetChild(0).position;
								
								Vector3 spaceShipEulers = Quaternion.LookRotation(pos1 - pos2).eulerAngles; 
								
								// This helper object only works out the shadow's flattened
								// rotation and is destroyed once it has been read.
								GameObject temp = new GameObject();
								
								temp.transform.rotation = Quaternion.LookRotation(pos1 - pos2);
								temp.transform.Rotate(temp.transform.right, 90f, Space.World);
								
								SpaceShip.transform.DORotate(spaceShipEulers, 1f, true).SetEase(Ease.OutQuad).SetDelay(0.5f);
								SpaceShipShadow.transform.DORotate(temp.transform.localEulerAngles, 1f, true).SetEase(Ease.OutQuad).SetDelay(0.5f);
								Destroy(temp);
							}
							
						}
					}
				}

				// Levels up to the highest unlocked one get sprite 0 and child 1 shown, with child
				// 2 hidden. Later levels get sprite 1 with child 1 hidden, and every twelfth shows
				// child 2 instead of changing sprite. For example, with highest unlocked 5,
				// levelNum 0 to 4 count as reached.
				if(levelNum < currentLevel)
				{
					level.Find("WorldLevelButton").GetComponent<Button>().enabled = true;
					if((levelNum + 1)% 12 != 0)
					{
						level.Find("WorldLevelButton").GetChild(0).GetComponent<Image>().sprite = LevelSprites[0];
						level.Find("WorldLevelButton").GetChild(1).gameObject.SetActive(true);	
					}
					level.Find("WorldLevelButton").GetChild(2).gameObject.SetActive(false);
				}
				else
				{
					Debug.Log ("Level num: " + levelNum);
					level.Find("WorldLevelButton").GetComponent<Button>().enabled = true;
					if((levelNum + 1) % 12 != 0)
					{
						level.Find("WorldLevelButton").GetChild(0).GetComponent<Image>().sprite = LevelSprites[1];
					}
					else
					{
						level.Find("WorldLevelButton").GetChild(2).gameObject.SetActive(true);
					}
					level.Find("WorldLevelButton").GetChild(1).gameObject.SetActive(false);
				}
			}
		}
		
		firstTimeLoad = false;
		
		// The buttons return only after the whole layout is done.
		transform.Find("Canvas/MenuButton").gameObject.SetActive(true);
		transform.Find("Canvas/PreviousButton").gameObject.SetActive(true);

		// Planet 1's ambient sound fades in over 1 s; planet 5 has none here.
		switch(currentPlanet)
		{
			case 1:
				AudioController.Play ("sfx_varanon_surface").FadeIn (1);
				break;

			case 2:
				AudioController.Play ("sfx_zombie_surface");
				break;

			case 3:
				AudioController.Play ("sfx_thalos_surface");
				break;

			case 4:
				AudioController.Play ("sfx_triceraton_surface");
				break;

			default:
				break;
		}

		yield return new WaitForSeconds(0.5f);
		
		// Without a new unlock, the hover and beam sounds start 0.5 s after setup, and the shadow
		// and beam show only if the ship is on this planet.
		if(!SaveController.Instance.NewLevelUnlocked)
		{
			
			AudioController.Play ("sfx_ship_hover_loop");
			AudioController.Play ("sfx_ship_beam");
		
			
			if(showParticles)
			{
				SpaceShipShadow.SetActive(true);
				ShipLocatorBeam.SetActive (true);
			}
		}
	}
	
	/// <summary>
	/// The 0.5 s wait matches the delay on the ship's flight tween, so the thrust sound starts with
	/// the movement.
	/// </summary>
	private IEnumerator PlayThrustSound()
	{
		yield return new WaitForSeconds(0.5f);
		AudioController.Play ("sfx_ship_thrust");
	}

	/// <summary>
	/// Stops the beam's emission as the flight starts and moves the beam to the new icon when the 1
	/// s flight ends. It resumes emission 0.5 s later, adding up to 2 s in total.
	/// </summary>
	private IEnumerator StartLocatorParticleAfterMove(Transform level)
	{
		yield return new WaitForSeconds(0.5f);
		
		ShipLocatorBeam.particleSystem.enableEmission = false;
		
		foreach(ParticleSystem ps in ShipLocatorBeam.GetComponentsInChildren<ParticleSystem>())
		{
			ps.enableEmission = false;
		}

		yield return new WaitForSeconds(1f);

		AudioController.Play ("sfx_ship_beam");
		AudioController.Play ("sfx_ship_hover_loop");

		ShipLocatorBeam.transform.parent = level.Find("WorldLevelButton");
		ShipLocatorBeam.transform.localPosition = Vector3.zero;

		yield return new WaitForSeconds(0.5f);

		ShipLocatorBeam.particleSystem.enableEmission = true;
		
		foreach(ParticleSystem ps in ShipLocatorBeam.GetComponentsInChildren<ParticleSystem>())
		{
			ps.enableEmission = true;
		}
	}

	/// <summary>
	/// Runs when the flight tween ends. It clears the unlock flag so a later load won't fly again,
	/// and settles the ship under the level container at the serialized x and y with its original
	/// z.
	/// </summary>
	private void FinishedLevelMove(RectTransform level)
	{
		Debug.Log ("My current UNLOCK position is: " + SpaceShip.transform.position);


		SaveController.Instance.NewLevelUnlocked = false;

		SpaceShip.transform.parent = level;
		SpaceShip.transform.DOLocalMove(new Vector3(SpaceShipPosition.x, SpaceShipPosition.y, initialZPosition), 1f).SetEase(Ease.OutQuad);

		SpaceShipShadow.transform.parent = level;
		ShipLocatorBeam.transform.parent = level;
		

		// Advances the last selected level so the next load focuses the camera on the newly
		// unlocked level.
		ScreenManager.Instance.LastLevelSelected = ScreenManager.Instance.LastLevelSelected + 1;
		SaveController.Instance.SetIsButtonPressed(false);
	}

	/// <summary>
	/// Adds +50·(y/25)² along camera z, the opposite of the push-back in Update's hit test, without
	/// its 7-unit drop; at y=25 the shift is 50.
	/// </summary>
	public Vector3 GetInverseCurvedPosition(Vector3 position)
	{
		position = transform.Find("Camera").camera.worldToCameraMatrix.MultiplyPoint(position);

		float angle = (position.y / 25); //angle in radians
		return transform.Find("Camera").camera.cameraToWorldMatrix.MultiplyPoint(position 
		                                                                         + new Vector3(0, 0, 50) * angle * angle
		                                                                        );
	}

	/// <summary>
	/// Stops every surface ambient sound, locks the camera and moves the ship objects back under
	/// this screen so the next FinishInit can destroy the surface without them.
	/// </summary>
	public void BackToLevelSelect()
	{
		AudioController.Stop ("sfx_ship_hover_loop");
		AudioController.Stop ("sfx_varanon_surface");
		AudioController.Stop ("sfx_zombie_surface");
		AudioController.Stop ("sfx_thalos_surface");
		AudioController.Stop ("sfx_triceraton_surface");
		AudioController.Play ("sfx_planet_zoom_out");
		transform.Find("Camera").GetComponent<PlanetSpinCameraController>().LockMovement(true);
		
		SpaceShip.transform.parent = this.transform;
		SpaceShipShadow.transform.parent = this.transform;

		ShipLocatorBeam.transform.parent = this.transform;

		string planetName = string.Empty;

		switch(ScreenManager.Instance.CurrentPlanet)
		{
		case 1:
			planetName = "Varanon";
			break;
		case 2:
			planetName = "Astro Zombie Ship";
			break;
		case 3:
			planetName = "Moon of Thalos";
			break;
		case 4:
			planetName = "Triceraton Destroyers";
			break;
		case 5:
			planetName = "Zavoori";
			break;
		default:
			break;
		}


		SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Back", planetName, "Tap", timeSpentOnScreen);
		
		ScreenManager.Instance.ActivateLoadingScreen(true);

		transform.Find("Canvas/MenuButton").gameObject.SetActive(false);
		transform.Find("Canvas/PreviousButton").gameObject.SetActive(false);

		ScreenManager.Instance.GoToScreen("LevelSelect");

		// Makes the camera overlay opaque so FinishInit's fade has black to start from.
		transform.Find ("Camera").GetChild(0).renderer.material.color = new Color(0f, 0f, 0f, 1f);
	}	
	
	/// <summary>
	/// Button-event path for choosing a level. The icon's parent name must parse as the global
	/// level number, otherwise int.Parse throws; this method hides the screen but does not change
	/// screens itself.
	/// </summary>
	public void LevelButtonSelected(Object obj)
	{
		transform.Find("Camera").GetComponent<PlanetSpinCameraController>().LockMovement(true);
		gameObject.SetActive(false);

		SpaceShip.transform.parent = this.transform;
		SpaceShipShadow.transform.parent = this.transform;

		ShipLocatorBeam.transform.parent = this.transform;
		
		SaveController.Instance.TutorialLevelSelect = true;
		
		GameObject go = (GameObject)obj;

		int selectedLevel = int.Parse(go.transform.parent.name);
		ScreenManager.Instance.LastLevelSelected = selectedLevel;
		AudioController.Play ("sfx_level_select");
	}

	private IEnumerator FinishSelectingLevel()
	{
		yield return new WaitForSeconds(0.01f);
		ScreenManager.Instance.GoToScreen("TurtleSelect");
	}

	/// <summary>
	/// Logs an "Options" tap with the current planet name, then opens the main menu popup.
	/// </summary>
	public void ShowMainMenu()
	{
		string planetName = string.Empty;
		
		switch(ScreenManager.Instance.CurrentPlanet)
		{
		case 1:
			planetName = "Varanon";
			break;
		case 2:
			planetName = "Astro Zombie Ship";
			break;
		case 3:
			planetName = "Moon of Thalos";
			break;
		case 4:
			planetName = "Triceraton Destroyers";
			break;
		case 5:
			planetName = "Zavoori";
			break;
		default:
			break;
		}
		
		
		SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Options", planetName, "Tap", timeSpentOnScreen);
		ScreenManager.Instance.ShowPopup ("MainMenu"); 
	}
}

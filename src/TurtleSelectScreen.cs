/*
 * Runs the pre-level screen where the player picks one of four turtles, sees its element and stats
 * against the level's enemies, and can open a gear upgrade view. Start relies on Init having
 * already run, because VSScreenUI and SpecialTileSprite are only assigned there. Init then
 * rebuilds the per-turtle upgrade piece tables and starts staggered slide-in tweens. Drags and
 * taps change currentSelection, RotateTurtles moves the models between slot transforms, and
 * UpdateSelection refreshes the name, bars, tiles and match effects. GoToUpgradeScreen and
 * GoToVSScreen swap the camera and canvases, and GoToNextScreen stores the choice and leaves for
 * gameplay or a cutscene.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.EventSystems;

public class TurtleSelectScreen : BaseScreen
{
	/// <summary>
	/// Indexed 0 to 3 in the same order as currentSelection and the L, R, D, M letter slots; its
	/// length sets how many slot transforms and animators Start collects.
	/// </summary>
	[SerializeField] Turtle[] TurtleData;
	/// <summary>
	/// One element tile per turtle; its length also serves as the turtle count when drag and tap
	/// wrap currentSelection around.
	/// </summary>
	[SerializeField] Sprite[] TileIcons;
	[SerializeField] Sprite[] SpecialTileIcons;
	[SerializeField] string[] TurtleNames;

	TextMeshProUGUI TurtleName;
	TextMeshProUGUI TurtleElementText;

	Transform NextButton;

	Image TurtleHealthBar;
	Image TurtleStrengthBar;
	Image TileSprite;
	Image SpecialTileSprite;

	/// <summary>
	/// Largest top-level shield, and largest top-level punch plus kick, across all turtles, found
	/// in Start. The bars divide by these, so only a turtle at the top value fills its bar to 1.
	/// </summary>
	float maxTurtleHealth = 0;
	float maxTurtleStrength = 0;

	/// <summary>
	/// Fixed per turtle index and captured in Start while turtle i still sits in slot i, so moving
	/// models between slots later does not change which animator belongs to which turtle.
	/// </summary>
	Animator[] TurtleAnimators;
	/// <summary>
	/// Slot transforms named "1" to "n" under PlayerContainer. Each holds one turtle model as its
	/// first child, and after RotateTurtles slot 0 holds the selected turtle.
	/// </summary>
	public Transform[] TurtlePositions;

	/// <summary>
	/// Turtle name, then upgrade tag, then zero-based gear level, then the objects shown at that
	/// level. Rebuilt on every Init and handed to GearSelectScreen.
	/// </summary>
	Dictionary<string, Dictionary<string, List<List<GameObject>>>> allPlayerUpgrades;
	/// <summary>
	/// Scratch table that SetupPlayerUpgrades clears and refills on each call, so Init copies it
	/// after each turtle.
	/// </summary>
	Dictionary<string, List<List<GameObject>>> playerUpgrades;

	GameObject VSParticle;

	Transform VSDividerCamera;
	Transform VSScreenUI;
	Transform UpgradeScreenUI;
	Transform TurtleSelectCamera;
	Transform VSScreenCameraPos;
	Transform UpgradeCameraPos;
	Transform UpgradeScreenWorldUI;

	bool didPressUpgrade = false;

	GameObject WeaknessMatchParticle;
	GameObject WeaknessMatchParticleBot;
	GameObject WeaknessMatchParticleTop;

	LevelData levelData;

	/// <summary>
	/// Turtle index 0 to 3; it picks the entry in TurtleData, the icon arrays, TurtleNames and
	/// TurtleAnimators.
	/// </summary>
	int currentSelection = 0;
	string lastSelectedTurtle;
	GameObject cutscene;

	/// <summary>
	/// Hand, weapon and holster objects per turtle, indexed 0 to 3 by the first letter L, R, D or M
	/// found in Start.
	/// </summary>
	GameObject[] playerLeftHand = new GameObject[4];
	GameObject[] playerRightHand = new GameObject[4];
	GameObject[] playerLeftWeapon = new GameObject[4];
	GameObject[] playerRightWeapon = new GameObject[4];
	GameObject[] playerLeftHolster = new GameObject[4];
	GameObject[] playerRightHolster = new GameObject[4];

	/// <summary>
	/// Each weapon's local pose as found in Start, which PlayerHolsterWeapon restores after the
	/// weapon was moved to a hand. The scale is read from the right weapon only and is reused for
	/// both weapons.
	/// </summary>
	Vector3[] playerLeftHolsterOffset = new Vector3[4];
	Vector3[] playerHolsterScale = new Vector3[4];
	Vector3[] playerRightHolsterOffset = new Vector3[4];
	Vector3[] playerLeftHolsterRotation = new Vector3[4];
	Vector3[] playerRightHolsterRotation = new Vector3[4];

	/// <summary>
	/// Set once a swipe has changed the turtle and cleared in OnEndDrag, so one drag moves the
	/// selection by one step and a tap is ignored while it is set.
	/// </summary>
	bool didDrag = false;
	float startHitPosition;
	float currentHitPosition;

	/// <summary>
	/// Drag and tap input is ignored until timeWaitedToAvoidBug, advanced in Update, reaches this
	/// many seconds.
	/// </summary>
	float waitTimeNeededToAvoidBug = 1;
	float timeWaitedToAvoidBug = 0;

	/// <summary>
	/// Chooses what Escape does in Update: false means the upgrade view is open and Escape returns
	/// to the VS view.
	/// </summary>
	bool onVSScreen = true;
	int helpNotifications;

	protected override void Start()
	{
		// VSScreenUI is read below but assigned only in Init, so Init has to be called before
		// Start runs.
		Transform player = transform.Find ("Scene").Find ("PlayerContainer");
		UpgradeScreenUI = transform.Find ("UpgradeCanvas");

		TurtleName = VSScreenUI.Find ("TurtleName/Text").GetComponent<TextMeshProUGUI> ();

		// The upgrade canvas and the world upgrade UI are parked at x = -1000, out of view;
		// GoToUpgradeScreen tweens them in and GoToVSScreen sends them back.
		UpgradeScreenUI.transform.localPosition = new Vector3 (-1000.0f, 1.539986f, -5.22f);
		TurtleSelectCamera = transform.Find ("Camera");
		UpgradeScreenWorldUI = transform.Find ("UpgradeScreen");
		UpgradeScreenWorldUI.localPosition = new Vector3 (-1000.0f, UpgradeScreenWorldUI.localPosition.y, UpgradeScreenWorldUI.localPosition.z);

		VSScreenCameraPos = transform.Find ("VSCameraPos");
		UpgradeCameraPos = transform.Find ("UpgradeCameraPos");

		// The info animator stays off until TurnOffInitialAnim has placed the turtles and filled
		// the panel, and is enabled 0.1 s after that.
		VSScreenUI.Find ("TurtleInfoContainer").GetComponent<Animator> ().enabled = false;
		TurtleElementText = VSScreenUI.Find ("TurtleInfoContainer/Element/Element/Text").GetComponent<TextMeshProUGUI> ();
		TurtleHealthBar = VSScreenUI.Find ("TurtleInfoContainer/Health/BarFull").GetComponent<Image> ();
		TurtleStrengthBar = VSScreenUI.Find ("TurtleInfoContainer/Strength/BarFull").GetComponent<Image> ();

		// The element panel's caption and the special tile's second child get localized text once
		// here; Init does not touch them again.
		TurtleElementText.text = SaveController.Instance.GetLocalizedText ("strength");
		SpecialTileSprite.transform.GetChild (1).GetComponent<TextMeshProUGUI> ().text = SaveController.Instance.GetLocalizedText ("special");

		TurtleAnimators = new Animator[TurtleData.Length];
		TurtlePositions = new Transform[TurtleData.Length];
		for (int i = 0; i < TurtleData.Length; ++i)
		{
			// Slots are found by the names "1" to "n". The animator sits three first-child levels
			// below the model, layer 1 gets full weight when the controller has one, and each slot
			// is turned 90 degrees about Y.
			TurtlePositions [i] = player.Find ((i + 1).ToString ());
			TurtleAnimators [i] = TurtlePositions [i].GetChild(0).GetChild(0).GetChild(0).GetComponent<Animator> ();

			if (TurtleAnimators [i].layerCount > 1)
			{
				TurtleAnimators [i].SetLayerWeight (1, 1);
			}
			TurtlePositions [i].localEulerAngles += new Vector3 (0, 90, 0);

		}

		// Example: top shield levels of 100, 150, 120 and 90 give maxTurtleHealth 150, so a turtle
		// now at 75 shows a half bar. Strength uses one turtle's top punch plus its own top kick,
		// not the separate maxima.
		for (int s = 0; s < TurtleData.Length; ++s)
		{
			if (maxTurtleHealth < TurtleData [s].ShieldPerLevel [TurtleData [s].ShieldPerLevel.Length - 1])
			{
				maxTurtleHealth = TurtleData [s].ShieldPerLevel [TurtleData [s].ShieldPerLevel.Length - 1];
			}

			if (maxTurtleStrength < TurtleData[s].PunchPowerPerLevel [TurtleData[s].PunchPowerPerLevel.Length - 1] + TurtleData[s].KickPowerPerLevel [TurtleData[s].KickPowerPerLevel.Length - 1])
			{
				maxTurtleStrength = TurtleData [s].PunchPowerPerLevel [TurtleData[s].PunchPowerPerLevel.Length - 1] + TurtleData[s].KickPowerPerLevel [TurtleData[s].KickPowerPerLevel.Length - 1];
			}
		}

		// A saved name that matches no case leaves currentSelection at its field value, which is 0
		// unless an earlier run of this code changed it.
		lastSelectedTurtle = SaveController.Instance.GetLastSelectedTurtle ();

		switch(lastSelectedTurtle)
		{
		case "Leonardo":
			currentSelection = 0;
			break;
		case "Raphael":
			currentSelection = 1;
			break;
		case "Donatello":
			currentSelection = 2;
			break;
		case "Michelangelo":
			currentSelection = 3;
			break;
		}

		// Each tagged object is placed by the first letter of its own name. A later object with
		// the same letter overwrites an earlier one, and names that start with any other letter
		// are ignored.
		GameObject[] taggedObjects = GameObject.FindGameObjectsWithTag ("LeftHand");
		for (int i = 0; i < taggedObjects.Length; ++i)
		{
			switch(taggedObjects [i].name.Substring (0, 1))
			{
			case "L":
				playerLeftHand [0] = taggedObjects [i];
				break;
			case "R":
				playerLeftHand [1] = taggedObjects [i];
				break;
			case "D":
				playerLeftHand [2] = taggedObjects [i];
				break;
			case "M":
				playerLeftHand [3] = taggedObjects [i];
				break;
			}
		}

		taggedObjects = GameObject.FindGameObjectsWithTag ("RightHand");
		for (int i = 0; i < taggedObjects.Length; ++i)
		{
			switch(taggedObjects [i].name.Substring (0, 1))
			{
			case "L":
				playerRightHand [0] = taggedObjects [i];
				break;
			case "R":
				playerRightHand [1] = taggedObjects [i];
				break;
			case "D":
				playerRightHand [2] = taggedObjects [i];
				break;
			case "M":
				playerRightHand [3] = taggedObjects [i];
				break;
			}
		}

		// Weapons are expected to start in their holsters, so their local pose here is recorded as
		// the holster pose.
		taggedObjects = GameObject.FindGameObjectsWithTag ("LeftWeapon");
		for (int i = 0; i < taggedObjects.Length; ++i)
		{
			switch(taggedObjects [i].name.Substring (0, 1))
			{
			case "L":
				playerLeftWeapon [0] = taggedObjects [i];
				playerLeftHolsterOffset [0] = playerLeftWeapon [0].transform.localPosition;
				playerLeftHolsterRotation [0] = playerLeftWeapon [0].transform.localEulerAngles;
				break;
			case "R":
				playerLeftWeapon [1] = taggedObjects [i];
				playerLeftHolsterOffset [1] = playerLeftWeapon [1].transform.localPosition;
				playerLeftHolsterRotation [1] = playerLeftWeapon [1].transform.localEulerAngles;
				break;
			case "D":
				playerLeftWeapon [2] = taggedObjects [i];
				playerLeftHolsterOffset [2] = playerLeftWeapon [2].transform.localPosition;
				playerLeftHolsterRotation [2] = playerLeftWeapon [2].transform.localEulerAngles;
				break;
			case "M":
				playerLeftWeapon [3] = taggedObjects [i];
				playerLeftHolsterOffset [3] = playerLeftWeapon [3].transform.localPosition;
				playerLeftHolsterRotation [3] = playerLeftWeapon [3].transform.localEulerAngles;
				break;
			}
		}

		taggedObjects = GameObject.FindGameObjectsWithTag ("RightWeapon");
		for (int i = 0; i < taggedObjects.Length; ++i)
		{
			switch(taggedObjects [i].name.Substring (0, 1))
			{
			case "L":
				playerRightWeapon [0] = taggedObjects [i];
				playerRightHolsterOffset [0] = playerRightWeapon [0].transform.localPosition;
				playerRightHolsterRotation [0] = playerRightWeapon [0].transform.localEulerAngles;
				playerHolsterScale [0] = playerRightWeapon [0].transform.localScale;
				break;
			case "R":
				playerRightWeapon [1] = taggedObjects [i];
				playerRightHolsterOffset [1] = playerRightWeapon [1].transform.localPosition;
				playerRightHolsterRotation [1] = playerRightWeapon [1].transform.localEulerAngles;
				playerHolsterScale [1] = playerRightWeapon [1].transform.localScale;
				break;
			case "D":
				playerRightWeapon [2] = taggedObjects [i];
				playerRightHolsterOffset [2] = playerRightWeapon [2].transform.localPosition;
				playerRightHolsterRotation [2] = playerRightWeapon [2].transform.localEulerAngles;
				playerHolsterScale [2] = playerRightWeapon [2].transform.localScale;
				break;
			case "M":
				playerRightWeapon [3] = taggedObjects [i];
				playerRightHolsterOffset [3] = playerRightWeapon [3].transform.localPosition;
				playerRightHolsterRotation [3] = playerRightWeapon [3].transform.localEulerAngles;
				playerHolsterScale [3] = playerRightWeapon [3].transform.localScale;
				break;
			}
		}


		// A holster is placed by the first letter of its first child's name, which is the weapon
		// inside it, not by its own name.
		taggedObjects = GameObject.FindGameObjectsWithTag ("LeftHolster");
		for (int i = 0; i < taggedObjects.Length; ++i)
		{
			switch(taggedObjects [i].transform.GetChild (0).name.Substring (0, 1))
			{
			case "L":
				playerLeftHolster [0] = taggedObjects [i];
				break;
			case "R":
				playerLeftHolster [1] = taggedObjects [i];
				break;
			case "D":
				playerLeftHolster [2] = taggedObjects [i];
				break;
			case "M":
				playerLeftHolster [3] = taggedObjects [i];
				break;
			}
		}

		taggedObjects = GameObject.FindGameObjectsWithTag ("RightHolster");
		for (int i = 0; i < taggedObjects.Length; ++i)
		{
			// Right holsters with no child are skipped, so they are never stored in
			// playerRightHolster.
			if (taggedObjects [i].transform.childCount > 0)
			{
				switch (taggedObjects [i].transform.GetChild (0).name.Substring (0, 1))
				{
				case "L":
					playerRightHolster [0] = taggedObjects [i];
					break;
				case "R":
					playerRightHolster [1] = taggedObjects [i];
					break;
				case "D":
					playerRightHolster [2] = taggedObjects [i];
					break;
				case "M":
					playerRightHolster [3] = taggedObjects [i];
					break;
				}
			}
		}

		// On level 5 the element tutorial popup is shown once, and the flag is set first so it
		// does not return.
		if (!SaveController.Instance.TutorialElementUsage && ScreenManager.Instance.LastLevelSelected == 5)
		{
			SaveController.Instance.TutorialElementUsage = true;
			ScreenManager.Instance.CurrentContextualTutorial = 0;
			ScreenManager.Instance.ShowPopup ("Contextual");
		}

		StartCoroutine (TurnOffInitialAnim ());
	}

	IEnumerator TurnOffInitialAnim()
	{
		// The turtles are snapped to their slots without a tween, and the panel is filled with the
		// voice line delayed, before the info animators are switched on.
		RotateTurtles (true, true);
		UpdateSelection (true);
		yield return new WaitForSeconds (0.1f);
		VSScreenUI.Find ("TurtleInfoContainer").GetComponent<Animator> ().enabled = true;
		VSScreenUI.Find ("EnemyInfoContainer").GetComponent<Animator> ().enabled = true;
	}

	void Update()
	{
		// Escape is ignored while a popup is open or a button press is already pending. On the
		// upgrade view it goes back to the VS view, otherwise it marks a press and leaves for
		// level select.
		if (Input.GetKeyDown (KeyCode.Escape) && !ScreenManager.Instance.getPopupActive () && !SaveController.Instance.IsButtonPressed())
		{
			if (!onVSScreen)
			{
				GoToVSScreen ();
			}
			else
			{
				SaveController.Instance.SetIsButtonPressed (true);
				GoToLevelSelectScreen ();
			}
		}

		timeSpentOnScreen += Time.deltaTime;

		// The notification badge is refreshed only during the first waitTimeNeededToAvoidBug
		// seconds. The count is read after the badge is drawn, so the badge shows the previous
		// frame's value, which is 0 on the first frame.
		if (timeWaitedToAvoidBug < waitTimeNeededToAvoidBug)
		{ 
			timeWaitedToAvoidBug += Time.deltaTime;

			if (helpNotifications == 0)
			{
				transform.Find ("Canvas/MenuButton/NotificationContainer").active = false;
			}
			else
			{
				transform.Find ("Canvas/MenuButton/NotificationContainer").active = true;
				transform.Find ("Canvas/MenuButton/NotificationContainer/Text").GetComponent<TextMeshProUGUI> ().text = helpNotifications.ToString ();
			}

			helpNotifications = SaveController.Instance.getHelpNotificationCount ();
		}
	}

	public void Init(LevelData data)
	{
		SaveController.Instance.SetIsButtonPressed (false);

		levelData = data;

		timeSpentOnScreen = 0;

		// VSParticle also serves as the first-call flag: the child lookups below run only on the
		// first Init.
		if (VSParticle == null)
		{
			VSParticle = transform.Find ("VS_Divider/VS_Fire").gameObject;
			VSDividerCamera = transform.Find ("VS_Divider/VS_Camera");
			VSScreenUI = transform.Find ("VSCanvas");
			NextButton = transform.Find ("Canvas/SelectNextButton/Button");

			WeaknessMatchParticle = transform.Find ("VS_Divider/WeaknessMatchParticles").gameObject;
			WeaknessMatchParticleBot = VSScreenUI.Find ("TurtleInfoContainer/Zapp_Bot").gameObject;
			WeaknessMatchParticleTop = VSScreenUI.Find ("EnemyInfoContainer/Zapp_Top").gameObject;

			transform.Find ("Canvas/MenuButton").gameObject.SetActive (true);
			TileSprite = VSScreenUI.Find ("TurtleInfoContainer/Element/Element").GetComponent<Image>();
			SpecialTileSprite = VSScreenUI.Find ("TurtleInfoContainer/Special/Special").GetComponent<Image>();

			allPlayerUpgrades = new Dictionary<string, Dictionary<string, List<List<GameObject>>>>();
		}

		// TurtleAnimators is null until Start has run; on later Inits layer 1 gets its full weight
		// again.
		if (TurtleAnimators != null)
		{
			for (int i = 0; i < TurtleData.Length; ++i)
			{
				if (TurtleAnimators [i].layerCount > 1)
				{
					TurtleAnimators [i].SetLayerWeight (1, 1);
				}
			}
		}
		didPressUpgrade = false;
		// The divider camera is pushed 3 units along x so the tween further down can slide it back
		// to 0 over 0.25 s.
		VSDividerCamera.localPosition += new Vector3 (3, 0, 0);
		transform.Find ("VS_Divider/VS_Text").localScale = Vector3.zero;
		VSParticle.SetActive (false);

		transform.Find ("EnemyInfo").GetComponent<EnemyInfoScreen> ().Init (data, TileIcons);
		Dictionary<string, List<List<GameObject>>> d = new Dictionary<string, List<List<GameObject>>> ();
		// Rebuilt on every Init, so the gear pieces follow the current saved gear levels. The
		// pieces the last Init hid are shown first, since the lookup by tag finds only active ones.
		foreach (Dictionary<string, List<List<GameObject>>> turtleUpgrades in allPlayerUpgrades.Values)
			foreach (List<List<GameObject>> levels in turtleUpgrades.Values)
				foreach (List<GameObject> pieces in levels)
					foreach (GameObject piece in pieces)
						piece.SetActive (true);
		allPlayerUpgrades.Clear ();
		SetupPlayerUpgrades ("Leonardo");
		// A copy is stored because playerUpgrades is cleared and refilled by the next
		// SetupPlayerUpgrades call; storing the same instance would leave all four entries holding
		// only the last turtle's pieces.
		d = new Dictionary<string, List<List<GameObject>>> (playerUpgrades);
		allPlayerUpgrades.Add ("Leonardo", d);

		SetupPlayerUpgrades ("Raphael");
		d = new Dictionary<string, List<List<GameObject>>> (playerUpgrades);
		allPlayerUpgrades.Add ("Raphael", d);

		SetupPlayerUpgrades ("Donatello");
		d = new Dictionary<string, List<List<GameObject>>> (playerUpgrades);
		allPlayerUpgrades.Add ("Donatello", d);

		SetupPlayerUpgrades ("Michelangelo");
		d = new Dictionary<string, List<List<GameObject>>> (playerUpgrades);
		allPlayerUpgrades.Add ("Michelangelo", d);

		VSDividerCamera.DOLocalMoveX (0, 0.25f).SetEase (Ease.InQuad);
		// A null StartCutscene later makes GoToNextScreen go straight to gameplay.
		cutscene = data.StartCutscene;

		StartCoroutine (FinishInit());

		// The upgrade button tutorial is shown once enough levels have been played without opening
		// the upgrade view, and only until that tutorial is marked done; the counter is reset when
		// it appears.
		if (SaveController.Instance.TutorialCurrentLevelsWithoutUpgrade >= SaveController.Instance.LevelsPlayedWithoutUpgrading && !SaveController.Instance.TutorialUpgradeButton)
		{
			SaveController.Instance.TutorialCurrentLevelsWithoutUpgrade = 0;
			ScreenManager.Instance.CurrentTutorial = "UpgradeButton";
			ScreenManager.Instance.ShowPopup ("Tutorial");
		}

		// The pulse of an earlier Init is killed and the scale reset before the endless yoyo, so
		// one pulse runs between 1 and 1.1. The animator stays off until a button press turns it on.
		NextButton.DOKill ();
		NextButton.transform.localScale = Vector3.one;
		NextButton.GetComponent<Animator> ().enabled = false;
		NextButton.DOScale (new Vector3(1.1f, 1.1f, 1.1f), 0.5f).SetLoops(-1, LoopType.Yoyo);

		// The element tile exists only on levels above 4; on earlier levels it stays hidden.
		if (ScreenManager.Instance.LastLevelSelected > 4)
		{
			TileSprite.transform.parent.gameObject.SetActive (true);
		}
		else
		{
			TileSprite.transform.parent.gameObject.SetActive (false);
		}
		// The name, tile, enemy and next-button elements are pushed to x = -400 or 400, off
		// screen, so FinishInit can slide them to their final x values.
		VSScreenUI.transform.Find ("TurtleName/Text").localPosition = new Vector3 (-400, VSScreenUI.transform.Find ("TurtleName/Text").localPosition.y, VSScreenUI.transform.Find ("TurtleName/Text").localPosition.z);
		VSScreenUI.transform.Find ("TurtleName/Container").localPosition = new Vector3 (-400, VSScreenUI.transform.Find ("TurtleName/Container").localPosition.y, VSScreenUI.transform.Find ("TurtleName/Container").localPosition.z);
		TileSprite.transform.parent.localPosition = new Vector3 (-400, TileSprite.transform.parent.localPosition.y, TileSprite.transform.parent.localPosition.z);
		SpecialTileSprite.transform.parent.localPosition = new Vector3 (-400, SpecialTileSprite.transform.parent.localPosition.y, SpecialTileSprite.transform.parent.localPosition.z);

		VSScreenUI.transform.Find ("EnemyName/Text").localPosition = new Vector3 (400, VSScreenUI.transform.Find ("EnemyName/Text").localPosition.y, VSScreenUI.transform.Find ("EnemyName/Text").localPosition.z);
		VSScreenUI.transform.Find ("EnemyName/Container").localPosition = new Vector3 (400, VSScreenUI.transform.Find ("EnemyName/Container").localPosition.y, VSScreenUI.transform.Find ("EnemyName/Container").localPosition.z);
		VSScreenUI.transform.Find ("EnemyInfoContainer/Weakness").localPosition = new Vector3 (400, VSScreenUI.transform.Find ("EnemyInfoContainer/Weakness").localPosition.y, VSScreenUI.transform.Find ("EnemyInfoContainer/Weakness").localPosition.z);
		VSScreenUI.transform.Find ("EnemyInfoContainer/EnemyCount").localPosition = new Vector3 (400, VSScreenUI.transform.Find ("EnemyInfoContainer/EnemyCount").localPosition.y, VSScreenUI.transform.Find ("EnemyInfoContainer/EnemyCount").localPosition.z);

		NextButton.transform.localPosition = new Vector3 (400, 0, 0);
	}

	IEnumerator FinishInit()
	{
		// The 0.25 s wait matches the divider camera tween started in Init. After it the turtle
		// name arrives at once, the enemy name and count at 0.25 s, the special tile at 0.5 s, the
		// enemy info at 0.75 s, the element tile at 1 s and the next button at 1.25 s.
		yield return new WaitForSeconds (0.25f);
		AudioController.Play ("sfx_build_vs_screen");
		VSParticle.gameObject.SetActive (true);
		transform.Find ("VS_Divider/VS_Text").DOScale (new Vector3 (0.2f, 0.2f, 1.0f), 1.0f).SetEase (Ease.InElastic);
		VSScreenUI.transform.Find ("TurtleName/Text").DOLocalMoveX (110.0f, 0.25f).SetEase (Ease.InElastic);
		VSScreenUI.transform.Find ("TurtleName/Container").DOLocalMoveX (47.6f, 0.25f).SetEase (Ease.InElastic);
		TileSprite.transform.parent.DOLocalMoveX (-30, 0.25f).SetEase (Ease.InElastic).SetDelay (1.0f);
		SpecialTileSprite.transform.parent.DOLocalMoveX(-30, 0.25f).SetEase(Ease.InElastic).SetDelay(0.5f);

		VSScreenUI.transform.Find ("EnemyName/Text").DOLocalMoveX (-97.3f, 0.25f).SetEase (Ease.InElastic).SetDelay (0.25f);
		VSScreenUI.transform.Find ("EnemyName/Container").DOLocalMoveX (-72.3f, 0.25f).SetEase (Ease.InElastic).SetDelay (0.25f);
		VSScreenUI.transform.Find ("EnemyInfoContainer/EnemyCount").DOLocalMoveX (0, 0.25f).SetEase (Ease.InElastic).SetDelay (0.25f);
		VSScreenUI.transform.Find ("EnemyInfoContainer/Weakness").DOLocalMoveX (0.099745f, 0.25f).SetEase (Ease.InElastic).SetDelay (0.75f);

		NextButton.transform.DOLocalMoveX (0, 0.25f).SetEase (Ease.InElastic).SetDelay (1.25f);

		// Only the weapons in the D slot (index 2) are moved to that turtle's hands here.
		PlayerGrabWeapon ("D");
	}

	public void GoToNextScreen()
	{
		if (!ScreenManager.Instance.getPopupActive ())
		{
			// The navigation buttons are hidden and a press is marked before the transition so
			// further input is blocked.
			onVSScreen = true;
			transform.Find ("Canvas/UpgradePreviousButton").gameObject.SetActive (false);
			transform.Find ("Canvas/UpgradeNextButton").gameObject.SetActive (false);
			transform.Find ("Canvas/MenuButton").gameObject.SetActive (false);
			transform.Find ("Canvas/SelectNextButton").gameObject.SetActive (false);

			SaveController.Instance.SetIsButtonPressed (true);

			// While the element tutorial is still unseen, each departure where the chosen turtle
			// matched no enemy element raises a counter.
			if (!SaveController.Instance.TutorialElementUsage)
			{
				bool matchingElement = false;
				Enemy[] enemies = ScreenManager.Instance.CurrentEnemies;
				// The loop count comes from levelData while the entries come from ScreenManager's
				// current enemies. Only the first WeaknessElement of each enemy is compared, and
				// enemies with an empty array are skipped.
				for (int k = 0; k < levelData.Enemies.Length; ++k)
				{
					if (enemies[k].WeaknessElement.Length > 0)
					{
						if (enemies[k].WeaknessElement [0] == TurtleData[currentSelection].Element)
						{
							matchingElement = true;
							break;
						}
					}
				}

				if (!matchingElement)
				{
					SaveController.Instance.TutorialDidNotMatchElement++;
				}
			}


			// Leaving without opening the upgrade view adds one to the count that Init uses to
			// trigger the upgrade tutorial.
			if (!didPressUpgrade)
			{
				SaveController.Instance.TutorialCurrentLevelsWithoutUpgrade++;
			}

			UpgradeScreenWorldUI.gameObject.SetActive (false);

			// All turtle and enemy animators are stopped before the screen switch.
			foreach (Animator anim in TurtleAnimators)
			{
				anim.enabled = false;
			}
			transform.Find ("EnemyInfo").GetComponent<EnemyInfoScreen> ().DisableAnimators ();
			// The chosen turtle is saved by name for the next Start and handed to ScreenManager by
			// index.
			SaveController.Instance.SetLastSelectedTurtle (lastSelectedTurtle);
			ScreenManager.Instance.SetCurrentTurtle (currentSelection);
			AudioController.Play ("sfx_interface_3");

			// Without a cutscene the game goes straight to gameplay. Otherwise the cutscene and
			// "TurtleSelect" as the last screen are handed to ScreenManager first.
			if (cutscene == null)
			{
				SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, "Gameplay", "Turtle Selection Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);
				ScreenManager.Instance.GoToScreen ("Gameplay");
			}
			else
			{
				SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, "Cutscene", "Turtle Selection Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);
				ScreenManager.Instance.LastScreen = "TurtleSelect";
				ScreenManager.Instance.Cutscene = cutscene;
				ScreenManager.Instance.GoToScreen ("Cutscene");
			}
		}
	}


	public void OnBeginDrag(BaseEventData data)
	{
		PointerEventData point = data as PointerEventData;
		// Only the horizontal position matters; OnDrag compares the current x against it.
		startHitPosition = point.position.x;
	}

	public void OnDrag(BaseEventData data)
	{
		if (timeWaitedToAvoidBug >= waitTimeNeededToAvoidBug)
		{
			if (!didDrag)
			{
				PointerEventData point = data as PointerEventData;
				currentHitPosition = point.position.x;

				// A move of more than 15 pixels counts as a swipe. Example: starting at x 300 and
				// dragging to 280 gives +20, which means next turtle. Dragging to 320 gives -20,
				// which means previous turtle.
				if (Mathf.Abs (startHitPosition - currentHitPosition) > 15.0f)
				{
					didDrag = true;
					// Moving the pointer left selects the next index and shifts every model one
					// slot down, which brings the model from slot 1 into slot 0. For example,
					// index 3 wraps to 0 at TileIcons.Length.
					if (startHitPosition - currentHitPosition > 0)
					{
						++currentSelection;

						if (currentSelection == TileIcons.Length)
						{
							currentSelection = 0;
						}
						AudioController.Play ("sfx_vs_screen_character_select_swoosh");
						RotateTurtles (false);
					}
					else
					{
						// Moving the pointer right selects the previous index and shifts every
						// model one slot up, so the last slot's model wraps into slot 0; -1 wraps
						// to the last index.
						--currentSelection;

						if (currentSelection == -1)
						{
							currentSelection = TileIcons.Length - 1;
						}
						AudioController.Play ("sfx_vs_screen_character_select_swoosh");
						RotateTurtles (true);
					}

					UpdateSelection (false);
				}
			}
		}
	}

	public void OnEndDrag(BaseEventData data)
	{
		didDrag = false;
	}

	public void OnTap(BaseEventData data)
	{
		// A tap steps back one turtle, the same as a rightward swipe, but only while no drag has
		// already changed the selection.
		if (timeWaitedToAvoidBug >= waitTimeNeededToAvoidBug)
		{
			if (!didDrag)
			{
				SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, "Turtle Selection", "Turtle Selection Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);

				--currentSelection;

				if (currentSelection == -1)
				{
					currentSelection = TileIcons.Length - 1;
				}
				AudioController.Play ("sfx_vs_screen_character_select_swoosh");
				RotateTurtles (true);
				UpdateSelection (false);
			}
		}
	}

	void UpdateSelection(bool initial)
	{
		// Maps the index to the saved turtle name. Voice lines play at once on a user change; on
		// the first call they are delayed through PlaySelectedVoiceOver.
		switch (currentSelection)
		{
		case 0:
			lastSelectedTurtle = "Leonardo";
			if (!initial)
			{
				SaveController.Instance.PlayVoiceOver ("leonardo_selected", 100, 3, 2);
			}
			break;
		case 1:
			lastSelectedTurtle = "Raphael";
			if (!initial)
			{
				SaveController.Instance.PlayVoiceOver ("raphael_selected", 100, 3, 2);
			}
			break;
		case 2:
			lastSelectedTurtle = "Donatello";
			if (!initial)
			{
				SaveController.Instance.PlayVoiceOver ("donatello_selected", 100, 3, 2);
			}
			break;
		case 3:
			lastSelectedTurtle = "Michelangelo";
			if (!initial)
			{
				SaveController.Instance.PlayVoiceOver ("michelangelo_selected", 100, 3, 2);
			}
			break;
		}

		if (initial)
		{
			// The coroutine is started by its method name as a string, so renaming
			// PlaySelectedVoiceOver would stop this call from finding it.
			StartCoroutine ("PlaySelectedVoiceOver", lastSelectedTurtle);
		}

		SpecialTileSprite.sprite = SpecialTileIcons [currentSelection];
		// On levels above 4 the turtle's element tile is shown. The match effects are cleared
		// first and only turned back on when the turtle's element equals the first element
		// reported by EnemyInfoScreen.
		if (ScreenManager.Instance.LastLevelSelected > 4)
		{
			TileSprite.transform.parent.gameObject.SetActive (gameObject);
			TileSprite.sprite = TileIcons [currentSelection];
			ElementTypes.Elements[] elements = transform.Find ("EnemyInfo").GetComponent<EnemyInfoScreen> ().GetCurrentEnemyElement ();

			WeaknessMatchParticle.SetActive (false);
			WeaknessMatchParticleBot.SetActive (false);
			WeaknessMatchParticleTop.SetActive (false);

			// If the enemy reports no element, nothing matches and the effects stay off.
			if (elements.Length != 0)
			{
				if (TurtleData [currentSelection].Element == elements[0])
				{
					AudioController.Play ("sfx_vs_screen_elements_match");
					WeaknessMatchParticle.SetActive (true);
					WeaknessMatchParticleBot.SetActive (true);
					WeaknessMatchParticleTop.SetActive (true);
					StartCoroutine (transform.Find ("EnemyInfo").GetComponent<EnemyInfoScreen> ().PlayKnockBack ());
				}
			}
		}
		else
		{
			TileSprite.transform.parent.gameObject.SetActive (false);
			WeaknessMatchParticle.SetActive (false);
			WeaknessMatchParticleBot.SetActive (false);
			WeaknessMatchParticleTop.SetActive (false);
		}

		// Either branch ends up setting the name and both bars, so they are filled on the first
		// call and on every later change.
		if (!initial)
		{
			FinishNameSwap ();
		}

		if (initial)
		{
			TurtleName.text = SaveController.Instance.GetLocalizedText (TurtleData [currentSelection].TurtleName.ToLower ());
			TurtleHealthBar.fillAmount = TurtleData [currentSelection].ShieldPerLevel[TurtleData[currentSelection].currentShieldLevel] / maxTurtleHealth;
			TurtleStrengthBar.fillAmount = (TurtleData [currentSelection].PunchPowerPerLevel[TurtleData[currentSelection].currentPunchLevel] + TurtleData[currentSelection].KickPowerPerLevel[TurtleData[currentSelection].currentKickLevel]) / maxTurtleStrength;

		}
	}

	public IEnumerator PlaySelectedVoiceOver(string turtlename)
	{
		yield return new WaitForSeconds (0.5f);
		// Builds the voice clip key as the given name plus "_selected" after a 0.5 s delay.
		SaveController.Instance.PlayVoiceOver (turtlename + "_selected", 100, 3, 2);
	}

	public ElementTypes.Elements GetCurrentTurtleElement()
	{
		// Reads the element of the turtle currently at index currentSelection, so it changes as
		// soon as a swipe updates the index.
		return TurtleData [currentSelection].Element;
	}

	void FinishNameSwap()
	{
		// The bars show current values against the maxima from Start. Example: current punch 20
		// plus kick 10 with maxTurtleStrength 60 gives a fill of 0.5.
		TurtleName.text = SaveController.Instance.GetLocalizedText (TurtleData [currentSelection].TurtleName.ToLower ());
		TurtleHealthBar.fillAmount = TurtleData [currentSelection].ShieldPerLevel[TurtleData[currentSelection].currentShieldLevel] / maxTurtleHealth;
		Debug.Log (TurtleData [currentSelection].PunchPowerPerLevel[TurtleData[currentSelection].currentPunchLevel] + TurtleData[currentSelection].KickPowerPerLevel[TurtleData[currentSelection].currentKickLevel]);
		TurtleStrengthBar.fillAmount = (TurtleData [currentSelection].PunchPowerPerLevel[TurtleData[currentSelection].currentPunchLevel] + TurtleData[currentSelection].KickPowerPerLevel[TurtleData[currentSelection].currentKickLevel]) / maxTurtleStrength;

		switch (currentSelection)
		{
		case 0:
			break;
		case 1:
			break;
		case 2:
			break;
		case 3:
			break;
		}
	}

	void RotateTurtles(bool right, bool initial = false)
	{
		// Initial mode snaps every model so the selected one lands in slot 0. The other modes
		// tween each model one slot up or down over 0.25 s.
		if (initial)
		{
			for (int i = 0; i < TurtlePositions.Length; ++i)
			{
				Transform turtle = TurtlePositions [i].GetChild (0);
				// Slot of turtle i is i - currentSelection, wrapped by 4. Example with
				// currentSelection 1: turtle 1 goes to slot 0, turtle 2 to slot 1 and turtle 0 to
				// slot 3.
				int goTo = i - currentSelection;

				if (goTo < 0)
				{
					goTo += 4;
				}

				if (TurtleAnimators [i].layerCount > 1)
				{
					TurtleAnimators [i].SetBool ("selected", false);
					TurtleAnimators [i].SetBool ("unselected", true);
				}
				else
				{
					TurtleAnimators [i].enabled = false;
				}
				// Setting the parent appends the model as the new parent's last child, so
				// GetChild(0) on a later slot in the same loop still returns the model that was
				// there before the loop.
				turtle.parent = TurtlePositions [goTo];
				// A zero-length tween snaps the model to its new slot's origin.
				turtle.DOLocalMove (Vector3.zero, 0);
			}

		}
		else if (right)
		{
			for (int i = 0; i < TurtlePositions.Length; ++i)
			{
				Transform turtle = TurtlePositions [i].GetChild (0);
				int goTo = i + 1;

				if (goTo == TurtlePositions.Length)
				{
					goTo = 0;
				}

				if (TurtleAnimators [i].layerCount > 1)
				{
					TurtleAnimators [i].SetBool ("selected", false);
					TurtleAnimators [i].SetBool ("unselected", true);
				}
				else
				{
					TurtleAnimators [i].enabled = false;
				}
				turtle.parent = TurtlePositions [goTo];
				turtle.DOLocalMove (Vector3.zero, 0.25f);

			}
		}
		else
		{
			for (int i = 0; i < TurtlePositions.Length; ++i)
			{
				Transform turtle = TurtlePositions [i].GetChild (0);
				int goTo = i - 1;

				if (goTo == -1)
				{
					goTo = TurtlePositions.Length - 1;
				}

				if (TurtleAnimators [i].layerCount > 1)
				{
					TurtleAnimators [i].SetBool ("selected", false);
					TurtleAnimators [i].SetBool ("unselected", true);
				}
				else
				{
					TurtleAnimators [i].enabled = false;
				}
				turtle.parent = TurtlePositions [goTo];
				turtle.DOLocalMove (Vector3.zero, 0.25f);
			}
		}

		// Every animator was set to unselected or disabled in the loop above; only the chosen
		// turtle's animator is switched to selected or enabled again.
		if (TurtleAnimators [currentSelection].layerCount > 1)
		{
			TurtleAnimators [currentSelection].SetBool ("selected", true);
			TurtleAnimators [currentSelection].SetBool ("unselected", false);
		}
		else
		{
			TurtleAnimators [currentSelection].enabled = true;
		}
	}

	public void SetupPlayerUpgrades(string turtleName)
	{
		Debug.Log (turtleName);
		// The table is created lazily and cleared on every call, so earlier results must be copied
		// before the next call.
		if (playerUpgrades == null)
		{
			playerUpgrades = new Dictionary<string, List<List<GameObject>>> ();
		}
		playerUpgrades.Clear ();

		string upgradeType = "LegUpgrade";
		// FindGameObjectsWithTag returns only active objects, so Init shows the pieces hidden
		// here again before it calls this once more.
		GameObject[] legTags = GameObject.FindGameObjectsWithTag (upgradeType);
		playerUpgrades.Add (upgradeType, new List<List<GameObject>> ());
		for (int i = 0; i < legTags.Length; ++i)
		{
			// A gear object belongs to the turtle whose name shares its first letter.
			if (turtleName.Substring (0, 1) == legTags [i].name.Substring (0, 1))
			{
				Debug.Log (legTags [i].name);
				// The level is the third character from the end of the object's name, made
				// zero-based. Example: a '2' there gives index 1. A non-digit in that place makes
				// int.Parse throw.
				string upgradeLevelString = legTags [i].name.Substring (legTags [i].name.Length - 3, 1);
				int upgradeLevel = int.Parse (upgradeLevelString) - 1;

				// The outer list is padded with empty lists until the level index exists, so
				// levels may be found in any order and gaps stay empty.
				while (playerUpgrades [upgradeType].Count <= upgradeLevel)
				{
					playerUpgrades [upgradeType].Add (new List<GameObject> ());
				}

				playerUpgrades [upgradeType] [upgradeLevel].Add (legTags [i]);
				// Every matching piece is hidden here; the loop below shows only the levels the
				// player owns.
				legTags [i].SetActive (false);
			}
		}

		upgradeType = "ChestUpgrade";
		GameObject[] chestTags = GameObject.FindGameObjectsWithTag (upgradeType);
		playerUpgrades.Add (upgradeType, new List<List<GameObject>> ());
		for (int i = 0; i < chestTags.Length; ++i)
		{
			if (turtleName.Substring (0, 1) == chestTags [i].name.Substring (0, 1))
			{
				string upgradeLevelString = chestTags [i].name.Substring (chestTags [i].name.Length - 3, 1);
				int upgradeLevel = int.Parse (upgradeLevelString) - 1;

				while (playerUpgrades [upgradeType].Count <= upgradeLevel)
				{
					playerUpgrades [upgradeType].Add (new List<GameObject> ());
				}

				playerUpgrades [upgradeType] [upgradeLevel].Add (chestTags [i]);
				chestTags [i].SetActive (false);
			}
		}

		upgradeType = "ShoulderUpgrade";
		GameObject[] shoulderTags = GameObject.FindGameObjectsWithTag (upgradeType);
		playerUpgrades.Add (upgradeType, new List<List<GameObject>> ());
		for (int i = 0; i < shoulderTags.Length; ++i)
		{
			if (turtleName.Substring (0, 1) == shoulderTags [i].name.Substring (0, 1))
			{
				string upgradeLevelString = shoulderTags [i].name.Substring (shoulderTags [i].name.Length - 3, 1);
				int upgradeLevel = int.Parse (upgradeLevelString) - 1;

				while (playerUpgrades [upgradeType].Count <= upgradeLevel)
				{
					playerUpgrades [upgradeType].Add (new List<GameObject> ());
				}

				playerUpgrades [upgradeType] [upgradeLevel].Add (shoulderTags [i]);
				shoulderTags [i].SetActive (false);
			}
		}

		upgradeType = "ArmUpgrade";
		GameObject[] armTags = GameObject.FindGameObjectsWithTag (upgradeType);
		playerUpgrades.Add (upgradeType, new List<List<GameObject>> ());
		for (int i = 0; i < armTags.Length; ++i)
		{
			if (turtleName.Substring (0, 1) == armTags [i].name.Substring (0, 1))
			{
				string upgradeLevelString = armTags [i].name.Substring (armTags [i].name.Length - 3, 1);
				int upgradeLevel = int.Parse (upgradeLevelString) - 1;

				while (playerUpgrades [upgradeType].Count <= upgradeLevel)
				{
					playerUpgrades [upgradeType].Add (new List<GameObject> ());
				}

				playerUpgrades [upgradeType] [upgradeLevel].Add (armTags [i]);
				armTags [i].SetActive (false);
			}
		}

		// The saved gear levels are indexed 0 chest, 1 arm, 2 leg.
		int[] gearLevels = SaveController.Instance.GetGearLevels (turtleName);

		foreach (KeyValuePair<string, List<List<GameObject>>> u in playerUpgrades)
		{
			int typeLevel = 0;
			// ShoulderUpgrade has no case, so it keeps typeLevel 0 and follows the chest level.
			switch (u.Key)
			{
			case "ChestUpgrade":
				typeLevel = 0;
				break;
			case "ArmUpgrade":
				typeLevel = 1;
				break;
			case "LegUpgrade":
				typeLevel = 2;
				break;
			}
			for (int j = 0; j < u.Value.Count; ++j)
			{
				// The lists for levels below the saved level are shown. Example: a saved chest
				// level of 2 shows the pieces of lists 0 and 1 and leaves any higher ones hidden.
				if (gearLevels [typeLevel] > j)
				{
					for (int l = 0; l < u.Value[j].Count; ++l)
					{
						u.Value [j] [l].SetActive (true);
					}
				}
			}
		}
	}

	public void GoToUpgradeScreen()
	{
		if (!ScreenManager.Instance.getPopupActive ())
		{
			SaveController.Instance.StopPressButton ();
			SaveController.Instance.StartPressButton ();
			// The upgrade view opens only on levels above 2; on earlier levels the button leaves
			// directly through GoToNextScreen.
			if (ScreenManager.Instance.LastLevelSelected > 2)
			{
				onVSScreen = false;
				if (!SaveController.Instance.TutorialUpgradeScreen)
				{
					SaveController.Instance.TutorialUpgradeScreen = true;
					ScreenManager.Instance.CurrentContextualTutorial = 1;
					ScreenManager.Instance.ShowPopup ("Contextual");
				}
				transform.Find ("Canvas/SelectPreviousButton").gameObject.SetActive (false);
				transform.Find ("Canvas/SelectNextButton").gameObject.SetActive (false);
				transform.Find ("Canvas/UpgradePreviousButton").gameObject.SetActive (true);
				transform.Find ("Canvas/UpgradeNextButton").gameObject.SetActive (true);
				SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, "Upgrade", "Turtle Selection Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);

				// Opening the upgrade view marks the upgrade tutorial as done and resets the
				// levels-without-upgrade count.
				didPressUpgrade = true;
				SaveController.Instance.TutorialUpgradeButton = true;
				SaveController.Instance.TutorialCurrentLevelsWithoutUpgrade = 0;
				// The VS canvas is switched to world space so its local position can be tweened
				// off screen. FinishMovingVSScreen switches it back after the return tween.
				VSScreenUI.GetComponent<Canvas> ().renderMode = RenderMode.WorldSpace;
				TurtleSelectCamera.DOMove (UpgradeCameraPos.position, 0.25f);
				TurtleSelectCamera.DORotate (UpgradeCameraPos.eulerAngles, 0.25f);
				VSDividerCamera.DOLocalMoveX (-3f, 0.25f).SetEase (Ease.InQuad);
				UpgradeScreenUI.DOLocalMoveX (-0.435913f, 0.25f).SetEase (Ease.InQuad);
				VSScreenUI.DOLocalMoveX (-1000, 0.25f).SetEase (Ease.InQuad);
				UpgradeScreenWorldUI.DOLocalMoveX (-1.22f, 0.25f).SetEase (Ease.InQuad);
				Debug.Log (TurtleData [currentSelection]);
				// GearSelectScreen receives the upgrade tables for all turtles, not only the
				// selected one.
				UpgradeScreenWorldUI.GetComponent<GearSelectScreen> ().Init (TurtleData [currentSelection], TurtleNames [currentSelection], allPlayerUpgrades);
				// The Cube is moved relative to where it is now, so this +5 must stay paired with
				// the -5 in GoToVSScreen.
				TurtleSelectCamera.transform.Find("Cube").DOMoveY (TurtleSelectCamera.transform.Find("Cube").position.y + 5, 0.25f);
				// The selected turtle takes its upgrade stance with the hoverboard paused and its
				// parent held at a fixed height.
				TurtleAnimators [currentSelection].SetBool ("upgrade_stance", true);
				TurtleAnimators [currentSelection].transform.parent.GetComponent<HoverBoard> ().Pause ();
				TurtleAnimators [currentSelection].transform.parent.localPosition = new Vector3 (0, 0.195f, 0);
			}
			else
			{
				GoToNextScreen ();
			}
		}
	}

	public void GoToVSScreen()
	{
		if (!ScreenManager.Instance.getPopupActive ())
		{
			onVSScreen = true;
			SaveController.Instance.StopPressButton ();
			SaveController.Instance.StartPressButton ();
			transform.Find ("Canvas/SelectPreviousButton").gameObject.SetActive (true);
			transform.Find ("Canvas/SelectNextButton").gameObject.SetActive (true);
			transform.Find ("Canvas/UpgradePreviousButton").gameObject.SetActive (false);
			transform.Find ("Canvas/UpgradeNextButton").gameObject.SetActive (false);
			SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, "Back", TurtleNames [currentSelection] + "Upgrade Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);
	
			TurtleSelectCamera.DOMove (VSScreenCameraPos.position, 0.25f);
			TurtleSelectCamera.DORotate (VSScreenCameraPos.eulerAngles, 0.25f);
			VSDividerCamera.DOLocalMoveX (0, 0.25f).SetEase (Ease.InQuad);
			UpgradeScreenUI.DOLocalMoveX (-1000, 0.25f).SetEase (Ease.InQuad);
			// The canvas goes back to screen-space camera mode only once it has slid back into
			// place.
			VSScreenUI.DOLocalMoveX (-0.435913f, 0.25f).SetEase (Ease.InQuad).OnComplete (FinishMovingVSScreen);
			UpgradeScreenWorldUI.DOLocalMoveX (-1000f, 0.25f).SetEase (Ease.InQuad);
			TurtleSelectCamera.transform.Find("Cube").DOMoveY (TurtleSelectCamera.transform.Find("Cube").position.y - 5, 0.25f);
			// The stance is undone, the animator is re-enabled and the hoverboard resumes,
			// reversing GoToUpgradeScreen.
			TurtleAnimators [currentSelection].SetBool ("upgrade_stance", false);
			TurtleAnimators [currentSelection].enabled = true;
			TurtleAnimators [currentSelection].transform.parent.GetComponent<HoverBoard> ().Play ();
		}
	}

	void FinishMovingVSScreen()
	{
		VSScreenUI.GetComponent<Canvas> ().renderMode = RenderMode.ScreenSpaceCamera;
	}

	public void GoToLevelSelectScreen()
	{
		if (!ScreenManager.Instance.getPopupActive ())
		{
			// The turtle and enemy animators are stopped before the switch to the level select
			// screen, as GoToNextScreen does.
			foreach (Animator anim in TurtleAnimators)
			{
				anim.enabled = false;
			}
			transform.Find ("EnemyInfo").GetComponent<EnemyInfoScreen> ().DisableAnimators ();
			SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, "Back", "Turtle Selection Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);
			ScreenManager.Instance.GoToScreen ("PlanetSurface");
		}
	}

	public void ShowMainMenu()
	{
		if (!ScreenManager.Instance.getPopupActive ())
		{
			SaveController.Instance.SendDeltaDNAEventUIInteraction (ScreenManager.Instance.LastLevelSelected, "Options", "Turtle Selection Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);

			ScreenManager.Instance.ShowPopup ("MainMenu");
		}
	}

	public void PlayerGrabWeapon(string turtle)
	{
		// A letter other than L, R, D or M leaves selectIndex at -1, which fails on the first
		// array access.
		int selectIndex = -1;
		switch (turtle)
		{
		case "L":
			selectIndex = 0;
			break;
		case "R":
			selectIndex = 1;
			break;
		case "D":
			selectIndex = 2;
			break;
		case "M":
			selectIndex = 3;
			break;
		}

		// The left weapon is optional and is skipped when Start found none for that letter; the
		// right weapon is always moved.
		if (playerLeftWeapon [selectIndex] != null)
		{
			// Each weapon is parented to its hand with zero local offset and rotation and unit
			// scale.
			playerLeftWeapon [selectIndex].transform.parent = playerLeftHand [selectIndex].transform;
			playerLeftWeapon [selectIndex].transform.localPosition = Vector3.zero;
			playerLeftWeapon [selectIndex].transform.localEulerAngles = Vector3.zero;
			playerLeftWeapon [selectIndex].transform.localScale = Vector3.one;
		}

		playerRightWeapon [selectIndex].transform.parent = playerRightHand [selectIndex].transform;
		playerRightWeapon [selectIndex].transform.localPosition = Vector3.zero;
		playerRightWeapon [selectIndex].transform.localEulerAngles = Vector3.zero;
		playerRightWeapon [selectIndex].transform.localScale = Vector3.one;
	}

	public void PlayerHolsterWeapon(string turtle)
	{
		int selectIndex = -1;
		switch (turtle)
		{
		case "L":
			selectIndex = 0;
			break;
		case "R":
			selectIndex = 1;
			break;
		case "D":
			selectIndex = 2;
			break;
		case "M":
			selectIndex = 3;
			break;
		}

		if (playerLeftWeapon [selectIndex] != null)
		{
			// Each weapon goes back under its holster with the pose recorded in Start, and the
			// weapon's first child is shrunk to zero over 0.25 s.
			playerLeftWeapon [selectIndex].transform.parent = playerLeftHolster [selectIndex].transform;
			playerLeftWeapon [selectIndex].transform.localPosition = playerLeftHolsterOffset [selectIndex];
			playerLeftWeapon [selectIndex].transform.localEulerAngles = playerLeftHolsterRotation [selectIndex];
			playerLeftWeapon [selectIndex].transform.localScale = playerHolsterScale [selectIndex];
			
			if (playerLeftWeapon [selectIndex].transform.childCount > 0)
			{
				playerLeftWeapon [selectIndex].transform.GetChild (0).DOScale (Vector3.zero, 0.25f);
			}
		}

		Debug.Log (selectIndex);
		playerRightWeapon [selectIndex].transform.parent = playerRightHolster[selectIndex].transform;
		playerRightWeapon [selectIndex].transform.localPosition = playerRightHolsterOffset[selectIndex];
		playerRightWeapon [selectIndex].transform.localEulerAngles = playerRightHolsterRotation[selectIndex];
		playerRightWeapon [selectIndex].transform.localScale = playerHolsterScale [selectIndex];

		if (playerRightWeapon [selectIndex].transform.childCount > 0)
		{
			playerRightWeapon [selectIndex].transform.GetChild (0).DOScale (Vector3.zero, 0.25f);
		}
	}

	public void HideTonfaPaticles()
	{
		// Works only on the M slot (index 3) and shrinks the first child of both weapons to zero
		// over 0.25 s.
		playerLeftWeapon [3].transform.GetChild (0).DOScale (Vector3.zero, 0.25f);
		playerRightWeapon [3].transform.GetChild (0).DOScale (Vector3.zero, 0.25f);
	}

	public void VSNextButtonPressed()
	{
		if (!ScreenManager.Instance.getPopupActive ())
		{
			AudioController.Play ("sfx_interface_3");
			// The button's animator was switched off in Init so the scale pulse could run; a press
			// turns it on.
			NextButton.GetComponent<Animator> ().enabled = true;
		}
	}

	public void UpgradeNextButtonPressed()
	{
		if (!ScreenManager.Instance.getPopupActive ())
		{
			AudioController.Play ("sfx_interface_3");
			NextButton.GetComponent<Animator> ().enabled = true;
			// Same as VSNextButtonPressed, but also hides the menu button.
			transform.Find ("Canvas/MenuButton").gameObject.SetActive (false);
		}
	}

	public void ShowMikeysTonfaBlades()
	{
		// Grows the first child of both M-slot weapons back to a fixed scale over 0.1 s, reversing
		// HideTonfaPaticles.
		playerLeftWeapon [3].transform.GetChild (0).DOScale (new Vector3(0.07619167f, 0.07619167f, 0.07619167f), 0.1f);
		playerRightWeapon [3].transform.GetChild (0).DOScale (new Vector3(0.07619167f, 0.07619167f, 0.07619167f), 0.1f);
	}

	public void FinishedGoingToIdle()
	{
		// Only the selected turtle's animator is turned off.
		TurtleAnimators [currentSelection].enabled = false;
	}

	public void ShowTipsScreen(int selection)
	{
		// A selection of 0 stands for the current turtle's index. Example: with turtle 2 selected,
		// 0 opens tip 2. Any other value is passed through, so tip 0 can only be reached with
		// turtle 0 selected.
		if (selection == 0)
		{
			ScreenManager.Instance.CurrentVsScreenTip = currentSelection;
		}
		else
		{
			ScreenManager.Instance.CurrentVsScreenTip = selection;
		}
		ScreenManager.Instance.ShowPopup ("VsTips");
	}
}

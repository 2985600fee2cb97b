/*
 * Runs the gear upgrade screen for one turtle. Init picks that turtle's three gear prefabs and
 * mounts them under the kick, punch and chest holders. It sorts each model's children into
 * per-level groups, using a digit in each child's name. LoadUpgradeData and UpdateUpgradePrefabs
 * fill the three UI panels from a per-turtle cost table, and UpdateGear turns on gear pieces up to
 * the saved levels. A purchase runs UpgradedGear (cost check, then a popup) and later
 * FinishUpdatingGear (analytics, deduction, level raise, refresh); currentUpgradeIndex carries the
 * chosen slot between these calls. Slots are indexed 0 chest/shield, 1 arm/punch, 2 leg/kick.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using TMPro;

public class GearSelectScreen : BaseScreen
{
	//defaults
	[SerializeField]
	private Sprite[] Icons;
	[SerializeField]
	private GameObject[] LeoPrefabs, RaphPrefabs, DonPrefabs, MikeyPrefabs;


	/// <summary>
	/// Indexed by slot and built once, on the first Init; UpgradedGear matches its button argument
	/// against these titles.
	/// </summary>
	private string[] gearTitles;
	private string[] gearDescription;
	private Transform footHolder, punchHolder, chestHolder;
	/// <summary>
	/// Keyed by turtle name, then by "ChestUpgrade", "ArmUpgrade" or "LegUpgrade"; each inner list
	/// is one level's group of pieces. Init replaces it with the caller's dictionary.
	/// </summary>
	private Dictionary<string, Dictionary<string, List<List<GameObject>>>> playerUpgrades; //string = turtle name... string - gear, list of index
	/// <summary>
	/// Same shape as one turtle's entry in playerUpgrades, but holds the pieces of the models
	/// mounted on this screen; it is cleared and rebuilt on every Init.
	/// </summary>
	private Dictionary<string, List<List<GameObject>>> prefabUpgrades;
	private string currentTurtle;
	private TextMeshProUGUI zemulaksText;
	/// <summary>
	/// One row per slot, one cost per level, indexed as costData[slot][level].
	/// </summary>
	private JArray costData;

	private string TurtleName;
	/// <summary>
	/// True only while Init runs, so UpdateGear and UpgradedGear stay silent during setup.
	/// </summary>
	private bool initializing;
	/// <summary>
	/// Set by UpgradedGear and read by FinishUpdatingGear, GetCurrentGear and GetCurrentGearName.
	/// It becomes -1 if the button name matched no title.
	/// </summary>
	private int currentUpgradeIndex;
	private Turtle currentTurtleData;

	protected override void Start ()
	{
		// Keeps the balance label in step with Zemulak changes; UpdatedZemulaks null-checks the
		// label because it is only found on the first Init.
		SaveController.Instance.UpdatedZemulaks += UpdatedZemulaks;
		ScreenManager.Instance.SetCurrentIAPMenuType(ScreenManager.IAPType.Zemulaks);
	}

	void Update()
	{
		// Reset in Init and reported as the dwell time in each analytics event.
		timeSpentOnScreen += Time.deltaTime;
	}

	public void GoToNextScreen()
	{
		SaveController.Instance.SetIsButtonPressed(true);
		SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Gameplay", currentTurtle + "Upgrade Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);
		ScreenManager.Instance.SetCurrentGear(null);
		ScreenManager.Instance.GoToScreen("Gameplay");
	}

	public void Init(Turtle t, string tName, Dictionary<string, Dictionary<string, List<List<GameObject>>>> upgrades)
	{
		// && binds tighter than ||. Level 3 before the upgrade tutorial is seen, or a loss streak
		// of exactly 3, shows tutorial 1. Otherwise, past level 6, either no purchases and no
		// purchase tutorial, or a streak above 4, shows tutorial 3 and resets the streak.
		if ((ScreenManager.Instance.LastLevelSelected == 3 && !SaveController.Instance.TutorialUpgradeScreen) || SaveController.Instance.GetLossStreak() == 3)
		{
			ScreenManager.Instance.CurrentContextualTutorial = 1;
			SaveController.Instance.TutorialUpgradeScreen = true;
			ScreenManager.Instance.ShowPopup("Contextual");
			SaveController.Instance.PlayVoiceOver("fugitoid_suggestupgrade", 100);
		}
		else if (ScreenManager.Instance.LastLevelSelected > 6)
		{
			if (SaveController.Instance.IapsPurchased == 0 && !SaveController.Instance.TutorialDidPurchaseZemulaks || SaveController.Instance.GetLossStreak() > 4)
			{
				SaveController.Instance.ResetLossStreak();
				SaveController.Instance.TutorialDidPurchaseZemulaks = true;
				ScreenManager.Instance.CurrentContextualTutorial = 3;
				ScreenManager.Instance.ShowPopup("Contextual");
			}
		}
		SaveController.Instance.PlayVoiceOver("fugitoid_suggestupgrade", 20);
		initializing = true;
		timeSpentOnScreen = 0;
		Transform upgradeCanvas = transform.parent.Find("UpgradeCanvas");
		// One-time setup keyed on gearDescription being null; the holders, dictionaries and
		// balance label found here are reused by later calls.
		if (gearDescription == null)
		{
			gearTitles = new string[3];
			gearTitles[0] = "shield"; //chest
			gearTitles[1] = "punch"; //arm
			gearTitles[2] = "kick"; //leg

			gearDescription = new string[3];
			gearDescription[0] = "_shield_upgrade_"; //chest
			gearDescription[1] = "_punch_upgrade_"; //arm
			gearDescription[2] = "_kick_upgrade_"; //leg
			footHolder = transform.Find("KickPosition");
			punchHolder = transform.Find("PunchPosition");
			chestHolder = transform.Find("ChestPosition");
			playerUpgrades = new Dictionary<string, Dictionary<string, List<List<GameObject>>>>();
			prefabUpgrades = new Dictionary<string, List<List<GameObject>>>();
			zemulaksText = upgradeCanvas.Find("CoinAmountButton/Text").GetComponent<TextMeshProUGUI>();
			zemulaksText.text = SaveController.Instance.Zemulaks.ToString();
		}
		this.TurtleName = tName;
		upgradeCanvas.Find("NameContainer/Text").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText(this.TurtleName);

		// Only child 0 of each holder is removed, and Destroy completes at the end of the frame,
		// not at once.
		if (footHolder.childCount > 0) 
		{
			Destroy(footHolder.GetChild(0).gameObject);
		}
		if (punchHolder.childCount > 0) 
		{
			Destroy(punchHolder.GetChild(0).gameObject);
		}
		if (chestHolder.childCount > 0) 
		{
			Destroy(chestHolder.GetChild(0).gameObject);
		}

		GameObject[] prefabs = null;
		currentTurtle = t.TurtleName;
		currentTurtleData = t;
		// A name outside these four cases leaves prefabs null, so the Instantiate below throws.
		switch (t.TurtleName)
		{
			case "Leonardo":
				prefabs = LeoPrefabs;
				break;
			case "Raphael":
				prefabs = RaphPrefabs;
				break;
			case "Donatello":
				prefabs = DonPrefabs;
				break;
			case "Michelangelo":
				prefabs = MikeyPrefabs;
				break;
		}
		// Assigning transform.parent keeps the world pose, so the local values are reset to place
		// the model at the holder's origin. The punch model keeps its derived local rotation.
		GameObject footObject = Instantiate(prefabs[2]);
		footObject.transform.parent = footHolder;
		footObject.transform.localPosition = Vector3.zero;
		footObject.transform.localEulerAngles = Vector3.zero;
		footObject.transform.localScale = Vector3.one;

		GameObject punchObject = Instantiate(prefabs[0]);
		punchObject.transform.parent = punchHolder;
		punchObject.transform.localPosition = Vector3.zero;
		punchObject.transform.localScale = Vector3.one;

		GameObject chestObject = Instantiate(prefabs[1]);
		chestObject.transform.parent = chestHolder;
		chestObject.transform.localPosition = Vector3.zero;
		chestObject.transform.localEulerAngles = Vector3.zero;
		chestObject.transform.localScale = Vector3.one;

		playerUpgrades = upgrades;

		prefabUpgrades.Clear();

		//LegUpgrades
		prefabUpgrades.Add ("LegUpgrade", new List<List<GameObject>>());
		for (int i = 0; i < footObject.transform.childCount; i++) 
		{
			// The level digit is the third character from the end of the child's name; for
			// example, "Armor_2_L" gives '2' and group index 1. Names shorter than three
			// characters make Substring throw. Children without a digit there are skipped and stay
			// active.
			string num = footObject.transform.GetChild (i).name.Substring (footObject.transform.GetChild (i).name.Length - 3, 1);
			int iNum = -1;
			if (Int32.TryParse (num, out iNum)) 
			{
				iNum--;
				// Pads with empty groups so index iNum exists even when levels appear out of
				// order. Each matched piece starts hidden until UpdateGear shows it.
				while (prefabUpgrades ["LegUpgrade"].Count <= iNum) 
				{
					prefabUpgrades ["LegUpgrade"].Add (new List<GameObject> ());
				}
				prefabUpgrades ["LegUpgrade"] [iNum].Add (footObject.transform.GetChild (i).gameObject);
				footObject.transform.GetChild (i).gameObject.SetActive (false);
			}
		}

		//ArmUpgrades
		prefabUpgrades.Add ("ArmUpgrade", new List<List<GameObject>>());
		for (int i = 0; i < punchObject.transform.childCount; i++) 
		{
			string num = punchObject.transform.GetChild (i).name.Substring (punchObject.transform.GetChild (i).name.Length - 3, 1);
			int iNum = -1;
			if (Int32.TryParse (num, out iNum)) 
			{
				iNum--;
				while (prefabUpgrades ["ArmUpgrade"].Count <= iNum) 
				{
					prefabUpgrades ["ArmUpgrade"].Add (new List<GameObject> ());
				}
				prefabUpgrades ["ArmUpgrade"] [iNum].Add (punchObject.transform.GetChild (i).gameObject);
				punchObject.transform.GetChild (i).gameObject.SetActive (false);
			}
		}

		//ChestUpgrades
		prefabUpgrades.Add ("ChestUpgrade", new List<List<GameObject>>());
		for (int i = 0; i < chestObject.transform.childCount; i++) 
		{
			string num = chestObject.transform.GetChild (i).name.Substring (chestObject.transform.GetChild (i).name.Length - 3, 1);
			int iNum = -1;
			if (Int32.TryParse (num, out iNum)) 
			{
				iNum--;
				while (prefabUpgrades ["ChestUpgrade"].Count <= iNum) 
				{
					prefabUpgrades ["ChestUpgrade"].Add (new List<GameObject> ());
				}
				prefabUpgrades ["ChestUpgrade"] [iNum].Add (chestObject.transform.GetChild (i).gameObject);
				chestObject.transform.GetChild (i).gameObject.SetActive (false);
			}
		}

		//abilties
		LoadUpgradeData ();

		UpdateGear ();

		UpdateUpgradePrefabs ();

		initializing = false;
	}

	/// <summary>
	/// Parses the whole UpgradeData text resource on every call and keeps the array stored under
	/// the current turtle's name. A missing key makes the ToString call throw.
	/// </summary>
	void LoadUpgradeData()
	{
		JObject obj = null;

		TextAsset textFile = (TextAsset)Resources.Load("UpgradeData", typeof (TextAsset));
		obj = JObject.Parse(textFile.text);

		costData = JArray.Parse(obj["" + currentTurtle].ToString());
		Debug.Log (costData);
		UpdateUpgradePrefabs ();
	}

	/// <summary>
	/// The child order of WorldCanvas is taken as slot order: i indexes gearTitles, upgradeLevels,
	/// costData and Icons alike.
	/// </summary>
	void UpdateUpgradePrefabs()
	{
		Transform upgradeContainers = transform.Find ("WorldCanvas");
		int[] upgradeLevels = SaveController.Instance.GetGearLevels (currentTurtle);

		Debug.Log (upgradeContainers.childCount);
		for (int i = 0; i < upgradeContainers.childCount; i++) 
		{
			Transform upgradePrefab = upgradeContainers.GetChild (i).Find ("UpgradeInfoContainer");
			Debug.Log (SaveController.Instance.GetLocalizedText(gearTitles[i]));
			upgradePrefab.parent.Find ("Text").GetComponent<TextMeshProUGUI> ().text = SaveController.Instance.GetLocalizedText(gearTitles[i]);

			float increase = 0;
			// The bounds check uses ShieldPerLevel's length for all three slots. With level 1 and
			// ShieldPerLevel {10,15,25}, the increase is 25-15=10 and the label shows "+10"; at
			// the last level it stays 0 and the label is hidden.
			if (upgradeLevels [i] + 1 < currentTurtleData.ShieldPerLevel.Length) {
				switch (i) {
				case 0:
					increase = currentTurtleData.ShieldPerLevel [upgradeLevels [i] + 1] - currentTurtleData.ShieldPerLevel [upgradeLevels [i]];
					break;
				case 1:
					increase = currentTurtleData.PunchPowerPerLevel [upgradeLevels [i] + 1] - currentTurtleData.PunchPowerPerLevel [upgradeLevels [i]];
					break;
				case 2:
					increase = currentTurtleData.KickPowerPerLevel [upgradeLevels [i] + 1] - currentTurtleData.KickPowerPerLevel [upgradeLevels [i]];
					break;
				}
			}

			if (increase > 0) {
				upgradePrefab.parent.Find ("UpgradeNumber").gameObject.SetActive (true);
				upgradePrefab.parent.Find ("UpgradeNumber").GetComponent<TextMeshProUGUI> ().text = "+" + increase;
			} else {
				upgradePrefab.parent.Find ("UpgradeNumber").gameObject.SetActive (false);
			}
			// The cost column is clamped to 3 and the description level to 4. For example,
			// "Leonardo", slot 1, level 2 gives the key "leonardo_punch_upgrade_3".
			upgradeContainers.GetChild (i).Find ("UpgradeButton/Cost").GetComponent<TextMeshProUGUI> ().text = costData[i][Mathf.Min(3, upgradeLevels[i])].ToString();
			upgradePrefab.Find ("UpgradeInfoTitleContainer/Text").GetComponent<TextMeshProUGUI> ().text = SaveController.Instance.GetLocalizedText(TurtleName.ToLower() + gearDescription [i] + Mathf.Min(4, (upgradeLevels [i] + 1)));

			Transform iconHolder = upgradePrefab.Find ("IconHolder");
			for (int j = 0; j < iconHolder.childCount; j++) 
			{
				Image icon = iconHolder.GetChild (j).GetComponent<Image> ();
				icon.sprite = Icons [i];
				// The first level+1 icons are opaque and the rest are at half alpha, so level 0
				// still shows one opaque icon.
				if (j < upgradeLevels [i] + 1) 
				{
					icon.color = new Color (1, 1, 1, 1);
				}
				else
				{
					icon.color = new Color (1, 1, 1, 0.5f);
				}
			}

			// Hides the button once the level reaches the row length, because no cost exists for a
			// further level.
			if (JArray.Parse (costData [i].ToString ()).Count <= upgradeLevels [i])
			{
				upgradeContainers.GetChild (i).Find ("UpgradeButton").gameObject.SetActive (false);
			}
			else
			{
				upgradeContainers.GetChild (i).Find ("UpgradeButton").gameObject.SetActive (true);
			}
		}
	}

	/// <summary>
	/// A name matching no title leaves upIndex -1, and the costData lookup then throws. A cost
	/// equal to the balance still counts as affordable.
	/// </summary>
	public void UpgradedGear(string s)
	{
		if (!initializing) {
			AudioController.Play ("sfx_play_button");
		}
		Debug.Log ("UpgradedGear: " + currentTurtle);
		int[] upgradeLevels = SaveController.Instance.GetGearLevels (currentTurtle);
		int upIndex = -1;
		for (int i = 0; i < gearDescription.Length; i++) 
		{
			if (gearTitles [i] == s) 
			{
				upIndex = i;
			}
		}
		currentUpgradeIndex = upIndex;
		if (Int32.Parse (costData [upIndex] [upgradeLevels [upIndex]].ToString ()) <= SaveController.Instance.Zemulaks) 
		{
			ScreenManager.Instance.CurrentUpgradeCost = costData [upIndex] [upgradeLevels [upIndex]].ToString();
			ScreenManager.Instance.ShowPopup ("Confirm");
		}
		else
		{
			SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Upgrade IAP", currentTurtle + "Upgrade Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);
			ScreenManager.Instance.NotEnoughZemulaks = true;
			ScreenManager.Instance.ShowPopup ("IAP");
		}
	}

	/// <summary>
	/// Only ever activates pieces, never hides them; a key outside the three cases falls back to
	/// slot 0.
	/// </summary>
	public void UpdateGear()
	{
		Debug.Log ("UpdateGear");
		if (!initializing) {
			int rand = UnityEngine.Random.Range (0, 2);
			if (rand == 0) {
				SaveController.Instance.PlayVoiceOver ("fugitoid_upgradeconfirm");
			} else {
				SaveController.Instance.PlayVoiceOver (currentTurtle + "_upgrade");
			}
			AudioController.Play ("sfx_upgrade");
		}
		int[] upgradeLevels = SaveController.Instance.GetGearLevels (currentTurtle);

		foreach (KeyValuePair<string, List<List<GameObject>>> pair in prefabUpgrades)
		{
			int ind = 0;
			switch (pair.Key) 
			{
				case "ChestUpgrade":
					ind = 0;
					break;
				case "ArmUpgrade":
					ind = 1;
					break;
				case "LegUpgrade":
					ind = 2;
					break;
			}
			for (int i = 0; i < pair.Value.Count; i++) 
			{
				// Preview groups show when level >= i, so level 0 already shows group 0.
				if (upgradeLevels [ind] >= i) 
				{
					for (int j = 0; j < pair.Value[i].Count; j++) 
					{
						pair.Value[i][j].SetActive(true);
					}
				}
			}
		}

		// Throws if the caller's dictionary has no entry for this turtle.
		foreach(KeyValuePair<string, List<List<GameObject>>> pair in playerUpgrades[currentTurtle])
		{
			int ind = 0;
			switch (pair.Key) 
			{
			case "ChestUpgrade":
				ind = 0;
				break;
			case "ArmUpgrade":
				ind = 1;
				break;
			case "LegUpgrade":
				ind = 2;
				break;
			}
			for (int i = 0; i < pair.Value.Count; i++) 
			{
				// Player pieces use level > i, one step behind the preview: at level 2 the preview
				// shows groups 0 to 2, the player groups 0 to 1.
				if (upgradeLevels [ind] > i) 
				{
					for (int j = 0; j < pair.Value[i].Count; j++) 
					{
						pair.Value[i][j].SetActive(true);
					}
				}
			}
		}
	}

	public void FinishUpdatingGear()
	{
		// Read before UpgradeGearLevels, so the analytics, the transaction cost and the deduction
		// all use the pre-upgrade level and price.
		int[] upgradeLevels = SaveController.Instance.GetGearLevels (currentTurtle);
		int upIndex = currentUpgradeIndex;
		string gear = string.Empty;
		switch (upIndex) 
		{
			case 0:
				gear = "Health";
				break;
			case 1:
				gear = "Punch";
				break;
			case 2:
				gear = "Kick";
				break;
		}
		SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Upgrade " + gear + " " + upgradeLevels[upIndex], currentTurtle + "Upgrade Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);
		DeltaDNA.EventBuilder customTransactionEvent = new DeltaDNA.EventBuilder()
            .AddParam("productsSpent", new DeltaDNA.ProductBuilder().AddVirtualCurrency("Zemulaks", "PREMIUM_GRIND", Int32.Parse(costData[upIndex][upgradeLevels[upIndex]].ToString())))
            .AddParam("productsReceived", new DeltaDNA.ProductBuilder().AddItem(currentTurtle + " Upgrade " + gear + " " + upgradeLevels[upIndex], "Upgrade", 1))
            .AddParam("transactionName", "Upgrade")
            .AddParam("transactionType", "PURCHASE");
        DeltaDNA.SDK.Instance.TriggerEvent("transaction", customTransactionEvent);

		// The particle child named after the gear shows for two seconds and is then hidden by the
		// coroutine.
		transform.Find ("Particles/" + gear).gameObject.SetActive (true);
		StartCoroutine (WaitForUpgradeParticles (gear));
		SaveController.Instance.Zemulaks -= Int32.Parse(costData [upIndex] [upgradeLevels [upIndex]].ToString());
		// The level is raised only after the deduction; both refreshes then read the new level.
		SaveController.Instance.UpgradeGearLevels (currentTurtle, upIndex);

		UpdateUpgradePrefabs ();
		UpdateGear ();
	}

	IEnumerator WaitForUpgradeParticles(string up)
	{
		yield return new WaitForSeconds (2);
		transform.Find ("Particles/" + up).gameObject.SetActive (false);
	}

	public void UpdatedZemulaks()
	{
		if (zemulaksText != null) {
			zemulaksText.text = SaveController.Instance.Zemulaks.ToString ();
		}
	}

	public void BuyZemulaksPressed()
	{
		if (ScreenManager.Instance.getPopupActive() == false) {
			SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "IAP", currentTurtle + "Upgrade Level " + ScreenManager.Instance.LastLevelSelected, "Tap", timeSpentOnScreen);
			ScreenManager.Instance.NotEnoughZemulaks = false;
			ScreenManager.Instance.ShowPopup ("IAP");
		}
	}

	/// <summary>
	/// Returns the model mounted for the chosen slot, or null for any other index.
	/// </summary>
	public GameObject GetCurrentGear()
	{
		switch (currentUpgradeIndex) 
		{
			case 0:
				return chestHolder.GetChild(0).gameObject;
			case 1:
				return punchHolder.GetChild(0).gameObject;
			case 2:
				return footHolder.GetChild(0).gameObject;
		}
		return null;
	}

	/// <summary>
	/// Unlike Init's lowercase keys, this keeps TurtleName's casing and uses level+1 unclamped,
	/// e.g. level 1 kick for "Raphael" gives "Raphael_kick_upgrade_2". An index of -1 makes the
	/// array lookup throw.
	/// </summary>
	public string GetCurrentGearName()
	{
		string g = string.Empty;
		switch (currentUpgradeIndex) 
		{
			case 0:
				g = "shield";
				break;
			case 1:
				g = "punch";
				break;
			case 2:
				g = "kick";
				break;
		}
		int[] upgradeLevels = SaveController.Instance.GetGearLevels (currentTurtle);
		return TurtleName + "_" + g + "_upgrade_" + (upgradeLevels[currentUpgradeIndex] + 1);
	}
}

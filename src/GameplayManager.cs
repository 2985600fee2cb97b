/*
 * Runs one fight level: it sets the level up, turns tile matches into damage, blocking or healing,
 * tracks each enemy's remaining health and the score, and handles pausing and the end of the
 * match. Init resets the session, calls RestartGame to find the other managers and UI objects,
 * then runs ContinueInit, which loads blocker prefabs, places the intro camera, reads gear-based
 * stats and starts the other managers and the countdown. When the intro camera path loops,
 * FinishedDissolve starts the fight. During play, MadeMatch and TileDocked work out amounts and
 * pass them to the fight manager, and GameOver sends a summary and moves to the results screen.
 * The enemies and enemyHealth lists run in parallel, with index 0 always the enemy being fought,
 * and every damage formula reads the shared element-weakness fields.
 */
using System;
using UnityEngine;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;

public class GameplayManager : BaseManager {
	[SerializeField] private CameraPathAnimator cameraAnimator = null;

	private FightManager fightManager;
	private MatchManager matchManager;
	private InputManager inputManager;

	private LevelData.Environments currentEnvironment = LevelData.Environments.NULL;
	private GameObject dissolveCube;

	private TextMeshProUGUI CountDownText;
	private GameObject PauseButton;
	private Transform LevelHolder;
	private Transform IntroCameraTarget;
	private GameObject BlockerPrefab;
	private GameObject BlockerBreakPrefab;

	/// <summary>
	/// Set from the turtle's shield for its gear level in ContinueInit. After that, enemy hits,
	/// missiles and revives resync it from the fight manager, and the pause checks read it.
	/// </summary>
	private float playerHealth = 100;
	private List<float> enemyHealth;
	/// <summary>
	/// Indexed by attack value: 0 punch, 1 kick, 2 weapon, 3 combo. The starting numbers are
	/// replaced in ContinueInit and again in SwapTurtles.
	/// </summary>
	private float[] playerAttackDamage = new float[] { 2, 4, 6, 8 };
	/// <summary>
	/// Compared with a MatchType name such as "Kick", or with "Block" or "Health". RestartGame sets
	/// it to an empty name, so no boost applies until SetBoostValues is called.
	/// </summary>
	private string boostName;
	private float boostAmount;
	private int currentScore;
	/// <summary>
	/// Shared result of CheckElementMatchUp. The support-attack code points it at each support
	/// turtle in turn and then points it back at currentTurtle, so any new code that calls
	/// CheckElementMatchUp must leave it set for currentTurtle.
	/// </summary>
	private bool elementWeakEnemy;
	private float elementNormalDamage;
	private float elementSpecialDamage;
	private Turtle currentTurtle;
	/// <summary>
	/// Scales the length bonus term (length - 3) added to most damage formulas. For example, a
	/// 5-tile match with value 1 adds 2.
	/// </summary>
	[SerializeField] private float tileMultiplier = 1;
	/// <summary>
	/// Runs in parallel with enemyHealth. Both lists drop their first entry together when that
	/// enemy's health reaches zero or below.
	/// </summary>
	private List<Enemy> enemies;
	private List<Turtle> supportTurtleOrder;
	private int totalEnemyCount;
	private float noMatchTimer;
	/// <summary>
	/// Length threshold for support attacks. Lengths above 5 call three support turtles, length 5
	/// (above (5+3)/2 = 4) calls two, and shorter matches call one.
	/// </summary>
	private int strongHit = 5;
	private bool init;
	private bool isBossLevel;
	private BossTileType.BossType bossType;

	private float timeSpentOnScreen;
	private Turtle player;
	private Enemy firstEnemy;
	private int enemyCount;

	/// <summary>
	/// MadeMatch casts its int id straight to this enum, so the order fixes the ids: Punch is 0 and
	/// Boss is 15. Reordering or inserting members changes what every caller's id means.
	/// </summary>
	public enum MatchType {
		Punch, Kick, Combo, Weapon, Block, Health, SupportLeo, SupportRaph, SupportDon,
		SupportMikey, Booyahkasha, SpecialLeo, SpecialRaph, SpecialDon, SpecialMikey,
		Boss
	}

	private void Start () {
	    // Marks that the player entered gameplay, for the screen manager to read later.
	    ScreenManager.Instance.DidComeFromGameplay = true;

	    // Replaces the serialized reference with the camera path found under the FightManager
	    // object. It then subscribes to its loop event, and the end of the intro flight triggers
	    // FinishedDissolve.
	    cameraAnimator = FindObjectOfType<FightManager>().transform.Find("IntroCameraPath").GetComponent<CameraPathAnimator>();
	    cameraAnimator.AnimationLoopedEvent += CameraLoopFinished;
	}

	private void CameraLoopFinished() {
	    // Stops the path after its first loop so the intro plays only once before the fight
	    // starts.
	    cameraAnimator.Stop();
	    FinishedDissolve();
	}

	private void Update () {
		// Escape can only pause here, never resume; resuming goes through the pause popup or
		// another TogglePause call.
		if (Input.GetKeyDown(KeyCode.Escape) && !paused) {
			TogglePause(false);
		}

		timeSpentOnScreen += Time.deltaTime;
	}

	/// <summary>
	/// Shows the special-tile tutorial once. It runs only when the stored unused-special count has
	/// reached the configured threshold and the tutorial flag is still false.
	/// </summary>
	public IEnumerator waitForPopup() {
		if (SaveController.Instance.TutorialSpecialTilesNotUsed >= SaveController.Instance.NumberOfSpecialTilesNotUsed && SaveController.Instance.TutorialLeoSpecial == false) {
			yield return new WaitForSeconds (.28f);
			// Pauses with tutorial = true, so TogglePause skips the pause popup and its analytics
			// event, and the contextual popup (index 2) shows instead.
			TogglePause (true);
			SaveController.Instance.TutorialLeoSpecial = true;
			ScreenManager.Instance.CurrentContextualTutorial = 2;
			ScreenManager.Instance.ShowPopup ("Contextual");
		}
	}

	/// <summary>
	/// Called when the intro camera loop ends. It starts the fight and the board, shows the pause
	/// button, and then checks for the tutorial popup.
	/// </summary>
	public void FinishedDissolve() {
		fightManager.StartFight();
		matchManager.FinishedDissolve();
		PauseButton.SetActive(true);
		if (!SaveController.Instance.TutorialLeoSpecial) {
			// Takes a fresh count of unused special tiles before waitForPopup compares it with the
			// threshold, but only while the tutorial has not been shown.
			SaveController.Instance.TutorialSpecialTilesNotUsed = SaveController.Instance.getSpecialUnused ();
		}
		StartCoroutine (waitForPopup ());
		init = true;
	}

	public void Init(int characterIndex, LevelData levelData, SystemHack hackData) {
		// Reads the turtle through FindObjectOfType, because on the first run fightManager is only
		// resolved later, inside RestartGame.
		Turtle selectedTurtle = FindObjectOfType<FightManager>().GetAllTurtleData()[characterIndex];
		// Clears the per-match counters that GameOver later sends in the match summary.
		ScreenManager.Instance.CurrentEnemiesDefeated = 0;
		ScreenManager.Instance.SpecialPowersActivated = 0;
		ScreenManager.Instance.LongCombosChained = 0;
		ScreenManager.Instance.NumOfDizzyCombos = 0;
		// Planet label for analytics only. Planet numbers 1 to 5 get a name; any other value
		// leaves it empty.
		string PLANET = "";
		switch (ScreenManager.Instance.CurrentPlanet) {
		case (1):
			PLANET = "Varanon";
			break;
		case (2):
			PLANET = "Astro Zombie Ship";
			break;
		case (3):
			PLANET = "Moon of Thalos";
			break;
		case (4):
			PLANET = "Triceraton Destroyers";
			break;
		case (5):
			PLANET = "Zavoori";
			break;
		}
		Enemy[] currentEnemies = ScreenManager.Instance.CurrentEnemies;
		string weakEnemy = "None";
		// Reports only the first weakness element of the first enemy, or "None" when that enemy
		// has none.
		if (currentEnemies [0].WeaknessElement.Length > 0) {
			weakEnemy = currentEnemies [0].WeaknessElement [0].ToString ();
		}
		// A level below the highest unlocked one counts as a replay. Its counter sits in a
		// zero-based JSON array, so level 3 increments index 2, and the array is written back so
		// the save controller stores the change.
		if (ScreenManager.Instance.LastLevelSelected < SaveController.Instance.HighestUnlockedLevel) {
			Newtonsoft.Json.Linq.JArray replayArr = SaveController.Instance.CurrentLevelReplays;
			replayArr [ScreenManager.Instance.LastLevelSelected - 1] = (int.Parse (replayArr [ScreenManager.Instance.LastLevelSelected - 1].ToString ()) + 1);
			SaveController.Instance.CurrentLevelReplays = replayArr;
		}
		SaveController.Instance.SendDeltaDNAEventMatchStarted (ScreenManager.Instance.LastLevelSelected, PLANET, selectedTurtle.TurtleName, selectedTurtle.Element.ToString (), currentEnemies [0].EnemyName, weakEnemy);
		player = selectedTurtle;
		firstEnemy = currentEnemies [0];
		enemyCount = levelData.Enemies.Length;
		timeSpentOnScreen = 0;
		// Must run before ContinueInit, because it resolves the manager references and
		// IntroCameraTarget that ContinueInit uses. It also resets boss state before the boss
		// checks run.
		RestartGame();
		currentTurtle = selectedTurtle;
		StartCoroutine(ContinueInit(currentEnemies, levelData, selectedTurtle, hackData));
	}

	private IEnumerator ContinueInit(Enemy[] currentEnemies, LevelData levelData, Turtle playerCharacter, SystemHack hackData) {
	    // Three enemy types skip the blocker load. For the others, the loop waits frame by frame
	    // until the load callback has set BlockerPrefab; the break prefab is not waited for.
	    if (currentEnemies[0].Type != Enemy.EnemyType.SalCommander && currentEnemies[0].Type != Enemy.EnemyType.Armaggon && currentEnemies[0].Type != Enemy.EnemyType.Dregg) {
	        RemotePackageManager.Load("Blocker_" + currentEnemies[0].Type.ToString()).Get<GameObject>(SetBlockerPrefab);
	        RemotePackageManager.Load("BlockerBreak_" + currentEnemies[0].Type.ToString()).Get<GameObject>(SetBlockerBreakPrefab);

	        while (BlockerPrefab == null) {
	            yield return null;
	        }
		}

		// The intro camera target's local offset depends on the enemy type, and unlisted types
		// keep (0, 0). Boss levels below override these values.
		float fightCameraTargetHeight = 0;
		float fightCameraTargetX = 0;
		switch (currentEnemies [0].Type) {
		case (Enemy.EnemyType.IceDragon):
		        fightCameraTargetHeight = -3;
		        break;
		case (Enemy.EnemyType.AlienC):
		        fightCameraTargetHeight = -3;
		        break;
		case (Enemy.EnemyType.Triceraton):
		        fightCameraTargetHeight = -1;
		        break;
		case (Enemy.EnemyType.Vreen):
		        fightCameraTargetHeight = -1;
		        break;
		case (Enemy.EnemyType.Zombie):
		        fightCameraTargetHeight = -2.5f;
		        break;
		case (Enemy.EnemyType.Armaggon):
		        fightCameraTargetHeight = -3;
		        break;
		default:
			break;
		}
		if (levelData.BossLevel) {
			isBossLevel = true;
			// The first boss tile's type decides the boss behaviour. The branches move path point
			// 4, where the intro flight ends, closer or farther along z.
			bossType = (levelData.BossTile [0].TileType as BossTileType).BossFightType;
			switch (bossType) {
			case (BossTileType.BossType.ChargeAttack):
				cameraAnimator.cameraPath.GetPoint(4).localPosition = new Vector3(0, 3.92f, -19.55f);
				fightCameraTargetX = 2;
				fightCameraTargetHeight = -5;
				break;
			case (BossTileType.BossType.Escape):
			        cameraAnimator.cameraPath.GetPoint(4).localPosition = new Vector3(cameraAnimator.cameraPath.GetPoint(4).localPosition.x, cameraAnimator.cameraPath.GetPoint(4).localPosition.y, -22);
				fightCameraTargetHeight = -5;
				break;
			case (BossTileType.BossType.CloseDoor):
			        cameraAnimator.cameraPath.GetPoint(4).localPosition = new Vector3(cameraAnimator.cameraPath.GetPoint(4).localPosition.x, cameraAnimator.cameraPath.GetPoint(4).localPosition.y, -22);

				fightCameraTargetHeight = -5;
				break;
			default:
			        cameraAnimator.cameraPath.GetPoint(4).localPosition = new Vector3(cameraAnimator.cameraPath.GetPoint(4).localPosition.x, cameraAnimator.cameraPath.GetPoint(4).localPosition.y, -17);

				fightCameraTargetHeight = -4;
				break;
			}
		}
		// Must be set before the intro camera plays, because the camera path aims at this target.
		IntroCameraTarget.localPosition = new Vector3(fightCameraTargetX, fightCameraTargetHeight, 0);
		int[] gearLevel = SaveController.Instance.GetGearLevels(playerCharacter.TurtleName);
		// Gear level index 0 picks shield, 1 punch and 2 kick. Weapon and combo always use the
		// level-0 entry. For example, gear levels {2, 1, 0} read ShieldPerLevel[2],
		// PunchPowerPerLevel[1] and KickPowerPerLevel[0].
		playerHealth = playerCharacter.ShieldPerLevel[gearLevel[0]];
		playerAttackDamage[0] = playerCharacter.PunchPowerPerLevel[gearLevel[1]];
		playerAttackDamage[1] = playerCharacter.KickPowerPerLevel[gearLevel[2]];
		playerAttackDamage[2] = playerCharacter.WeaponPowerPerLevel[0];
		playerAttackDamage[3] = playerCharacter.ComboPowerPerLevel[0];
		// Both lists are created together on the first init and cleared on later ones, so they
		// stay parallel.
		if (enemyHealth == null) {
			enemyHealth = new List<float>();
			enemies = new List<Enemy>();
		}
		enemyHealth.Clear();
		enemies.Clear();
		for (int x = 0; x < currentEnemies.Length; x++) {
			// Each enemy starts with its full Shield value as health.
			enemyHealth.Add(currentEnemies[x].Shield);
			enemies.Add(currentEnemies[x]);
		}
		totalEnemyCount = currentEnemies.Length;
		// Weakness is checked against the first enemy only. MadeMatch and TileDocked check again
		// each time an enemy falls.
		CheckElementMatchUp(currentEnemies[0], playerCharacter);

		// Runs on a later frame, after the camera path point has been moved above, so the fight
		// manager gets the final camera pose.
		StartCoroutine (InitOtherManagers (playerCharacter, levelData, hackData));

		// With the loading screen up, DoCountdown primes the camera and hides the loading screen.
		// Otherwise the camera is snapped to the path start with Play then Stop, and the countdown
		// begins at once.
		if (ScreenManager.Instance.IsLoadingActive()) {
		    StartCoroutine(DoCountdown(levelData.LevelNumber));
        } else {
		    cameraAnimator.Play();
		    cameraAnimator.Stop();
		    StartCoroutine(FinishCountdown(levelData.LevelNumber));
		}
	}

	private void SetBlockerPrefab(GameObject prefab) {
	    BlockerPrefab = prefab;
	    // Parks the prefab at (-1000, -1000, -1000), far away from the play area.
	    BlockerPrefab.transform.position = new Vector3(-1000, -1000, -1000);
	}

	private void SetBlockerBreakPrefab(GameObject prefab) {
	    BlockerBreakPrefab = prefab;
	}

	/// <summary>
	/// Sets elementWeakEnemy when the turtle's element is in the enemy's weakness list, and adds 1
	/// to the matching percentages: 0.25 gives a factor of 1.25. Only the first match counts. When
	/// there is no match, the two factors keep their old values, but nothing reads them while the
	/// flag is false.
	/// </summary>
	private void CheckElementMatchUp(Enemy enemy, Turtle turtle) {
		elementWeakEnemy = false;
		for (int x = 0; x < enemy.WeaknessElement.Length; x++) {
			if (turtle.Element == enemy.WeaknessElement[x]) {
				elementWeakEnemy = true;
				elementNormalDamage = (1 + enemy.ElementDamagePercentage[x]);
				elementSpecialDamage = (1 + enemy.ElementSpecialPercentage[x]);
			    break;
			}
		}
	}

	private IEnumerator InitOtherManagers(Turtle playerCharacter, LevelData levelData, SystemHack hackData) {
		// The tiny wait pushes these calls past the current frame.
		yield return new WaitForSeconds(.0001f);
		// Passes camera path point 4 and orientation 4, the end of the intro flight, as the fight
		// camera's position and rotation.
		fightManager.Init(playerCharacter, levelData, cameraAnimator.cameraPath.GetPoint(4).worldPosition, cameraAnimator.cameraPath.orientationList[4].rotation.eulerAngles);
		matchManager.Init(playerCharacter, levelData, hackData);
	}

	/// <summary>
	/// Turns one completed match into score and an amount. It returns true when the current enemy
	/// died and another one remains. Damage comes out through damage, or the block or heal amount
	/// for those types, and is 0 for Boss and any type without a case.
	/// </summary>
	public bool MadeMatch(int matchId, int matchLength, Tile t, int zoneBoostAmount, float zoneBoostMulti, out float damage) {
		bool nextEnemy = false;
	    MatchType matchType = (MatchType)matchId;
		int attackValue = 0;
		float dmg = 0;
	    // Gear levels are read again on every call, so shield-based block and heal follow the
	    // current turtle.
	    int[] gearLevels = SaveController.Instance.GetGearLevels(currentTurtle.TurtleName);
	    float playerShieldAmount = currentTurtle.ShieldPerLevel[gearLevels[0]];

	    switch (matchType) {
	    case MatchType.Punch:
	    case MatchType.Kick:
	    case MatchType.Combo:
	    case MatchType.Weapon:
	            switch (matchType) {
	            case MatchType.Punch:
	                    attackValue = 0;
	                    break;
	            case MatchType.Weapon:
	                    attackValue = 2;
	                    break;
	            case MatchType.Kick:
	                    attackValue = 1;
	                    break;
	            case MatchType.Combo:
	                    attackValue = 3;
	                    break;
	            }
	            // Score rises with the square of the length and with attack power. For example,
	            // length 4 with damage 6 gives round(14 * 0.06 * 4) = round(3.36) = 3.
	            CurrentScore += Mathf.RoundToInt((10 + matchLength) * (playerAttackDamage[attackValue] / 100) * matchLength);
	    		// Zone-boosted tiles deal damage times zoneBoostMulti, other tiles deal plain
	    		// damage, and the length bonus is added on top. For example, damage 4, length 5, 2
	    		// boosted tiles at 1.5 and tileMultiplier 1 give 4*3 + 4*2*1.5 + 2 = 26.
	    		dmg = playerAttackDamage[attackValue] * (matchLength - zoneBoostAmount) + (playerAttackDamage[attackValue] * zoneBoostAmount) * zoneBoostMulti + ((matchLength - 3) * tileMultiplier);
	    		if (elementWeakEnemy) {
	    			// Weapon matches use the normal element factor, while punch, kick and combo
	    			// use the special factor.
	    			if (attackValue == 2) {
	    				dmg *= elementNormalDamage;
	    			} else {
	    				dmg *= elementSpecialDamage;
	    			}
	    		}

	    		if (boostName == matchType.ToString()) {
	    			dmg *= boostAmount;
	    		}
	    		// Every landed attack deals at least 1 damage.
	    		dmg = Mathf.Max(dmg, 1);
	    		// With no tracked enemy left, the fight manager's current health is pushed so
	    		// there is always an entry to subtract from.
	    		if (enemyHealth.Count == 0) {
	    			enemyHealth.Add(fightManager.GetFightHealth());
	    		}
	    		enemyHealth[0] -= dmg;
	    		if (enemyHealth.Count > 0) {
	    			if (enemyHealth[0] <= 0) {
	    				// The current enemy is down: both parallel lists drop it, and the next
	    				// enemy's weakness is checked for the current turtle.
	    				enemyHealth.RemoveAt(0);
	    			    if (enemies.Count > 0) {
	    			        enemies.RemoveAt(0);
	    			    }
	    				if (enemyHealth.Count == 0) {
	    					HideMatches();
	    				}
	    				else {
	    					nextEnemy = true;
	    					CheckElementMatchUp(enemies[0], currentTurtle);
	    				}
	    			}
	    			// The attack is queued even on a killing blow, so the fight manager can
	    			// animate it.
	    			fightManager.QueueAttack(matchType, matchLength, dmg);
	    		}
	            break;
	    case MatchType.SupportLeo:
	    case MatchType.SupportRaph:
	    case MatchType.SupportDon:
	    case MatchType.SupportMikey:
				float extraDamage = 0;
				float multiplier = 0;
				float dmg2 = 0;
			    float zoneBoostMultiSupport = 0;
			    // All the divisions below are integer divisions. At length 7, multiplier is 7/4 =
			    // 1, and a length bonus with tileMultiplier 1 comes out as (1 - 3) * 1 = -2. Each
			    // support turtle's damage is its weapon power at its weapon level, times its
			    // weapon tile's attack power, split between boosted and plain tiles like the base
			    // formula.
			    if (matchLength > strongHit) {
					multiplier = matchLength / 4;
			        zoneBoostMultiSupport = zoneBoostAmount / 4;

					dmg2 = (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * (multiplier - zoneBoostMultiSupport)) + (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * zoneBoostMultiSupport * zoneBoostMulti) + ((multiplier - 3) * tileMultiplier);
					// Points the shared element fields at this support turtle so its own weakness
					// factor applies.
					CheckElementMatchUp(enemies[0], supportTurtleOrder[2]);
					if (elementWeakEnemy) {
						dmg2 *= elementSpecialDamage;
					}
					extraDamage += dmg2;

					dmg2 = (supportTurtleOrder[1].WeaponPowerPerLevel[supportTurtleOrder[1].currentWeaponLevel] * (supportTurtleOrder[1].WeaponTile.TileType as AttackTileType).AttackPower * (multiplier - zoneBoostMultiSupport)) + (supportTurtleOrder[1].WeaponPowerPerLevel[supportTurtleOrder[1].currentWeaponLevel] * (supportTurtleOrder[1].WeaponTile.TileType as AttackTileType).AttackPower * zoneBoostMultiSupport * zoneBoostMulti) + ((multiplier - 3) * tileMultiplier);
					CheckElementMatchUp(enemies[0], supportTurtleOrder[1]);
					if (elementWeakEnemy) {
						dmg2 *= elementSpecialDamage;
					}
					extraDamage += dmg2;

					dmg2 = (supportTurtleOrder[0].WeaponPowerPerLevel[supportTurtleOrder[0].currentWeaponLevel] * (supportTurtleOrder[0].WeaponTile.TileType as AttackTileType).AttackPower * (multiplier - zoneBoostMultiSupport)) + (supportTurtleOrder[0].WeaponPowerPerLevel[supportTurtleOrder[0].currentWeaponLevel] * (supportTurtleOrder[0].WeaponTile.TileType as AttackTileType).AttackPower * zoneBoostMultiSupport * zoneBoostMulti) + ((multiplier - 3) * tileMultiplier);
					CheckElementMatchUp(enemies[0], supportTurtleOrder[0]);
					if (elementWeakEnemy) {
						dmg2 *= elementSpecialDamage;
					}
					extraDamage += dmg2;
				}
				else if (matchLength > ((strongHit+3)/2)) {
					multiplier = matchLength / 3;
			        zoneBoostMultiSupport = zoneBoostAmount / 3;

					dmg2 = (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * (multiplier - zoneBoostMultiSupport)) + (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * zoneBoostMultiSupport * zoneBoostMulti) + ((multiplier - 3) * tileMultiplier);
					CheckElementMatchUp(enemies[0], supportTurtleOrder[2]);
					if (elementWeakEnemy) {
						dmg2 *= elementSpecialDamage;
					}
					extraDamage += dmg2;

					dmg2 = (supportTurtleOrder[1].WeaponPowerPerLevel[supportTurtleOrder[1].currentWeaponLevel] * (supportTurtleOrder[1].WeaponTile.TileType as AttackTileType).AttackPower * (multiplier - zoneBoostMultiSupport)) + (supportTurtleOrder[1].WeaponPowerPerLevel[supportTurtleOrder[1].currentWeaponLevel] * (supportTurtleOrder[1].WeaponTile.TileType as AttackTileType).AttackPower * zoneBoostMultiSupport * zoneBoostMulti) + ((multiplier - 3) * tileMultiplier);
					CheckElementMatchUp(enemies[0], supportTurtleOrder[1]);
					if (elementWeakEnemy) {
						dmg2 *= elementSpecialDamage;
					}
					extraDamage += dmg2;
				}
				else {
					// A 3- or 4-tile match gives 2 here; any zone boost of one tile gives
					// zoneBoostMultiSupport 0.
					multiplier = matchLength / 2;
			        zoneBoostMultiSupport = zoneBoostAmount / 2;

					dmg2 = (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * (multiplier - zoneBoostMultiSupport)) + (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * zoneBoostMultiSupport * zoneBoostMulti) + ((multiplier - 3) * tileMultiplier);
					CheckElementMatchUp(enemies[0], supportTurtleOrder[2]);
					if (elementWeakEnemy) {
						dmg2 *= elementSpecialDamage;
					}
					extraDamage += dmg2;
				}

		        // Score uses the weapon damage whichever support tile was matched.
		        CurrentScore += Mathf.RoundToInt((10 + matchLength) * (playerAttackDamage[2] / 100) * matchLength);
				dmg = (playerAttackDamage[2] * (multiplier - zoneBoostMultiSupport)) + (playerAttackDamage[2] * zoneBoostMultiSupport * zoneBoostMulti) + ((multiplier - 3) * tileMultiplier);
				// Points the shared element fields back at the active turtle after the support
				// loop. This matters for its own factor here and for every later attack.
				CheckElementMatchUp(enemies[0], currentTurtle);
				if (elementWeakEnemy) {
					dmg *= elementSpecialDamage;
				}
				dmg += extraDamage;
				dmg = Mathf.Max (dmg, 1);
				if (enemyHealth.Count == 0) {
					enemyHealth.Add (fightManager.GetFightHealth());
				}
				enemyHealth [0] -= dmg;
				if (enemyHealth[0] <= 0) {
					enemyHealth.RemoveAt(0);
				    if (enemies.Count > 0) {
				        enemies.RemoveAt(0);
				    }
					if (enemyHealth.Count == 0) {
						HideMatches();
					}
					else {
						nextEnemy = true;
						CheckElementMatchUp(enemies[0], currentTurtle);
					}
				}
				fightManager.QueueAttack(matchType, matchLength, dmg);
			break;
	    case MatchType.Block:
			// Each blocked tile is 1% of max shield. For example, shield 200, length 4 and no
			// boost give 8, which scores round(8 / 100 * 3) = 0.
			float blockAmount = .01f * playerShieldAmount;
	        dmg = blockAmount * (matchLength - zoneBoostAmount) + (blockAmount * (zoneBoostAmount * zoneBoostMulti));
	        CurrentScore += Mathf.RoundToInt(dmg / 100 * 3);
	        if (boostName == "Block") {
	            // A Block or Health boost replaces the computed amount instead of multiplying it.
	            dmg = boostAmount;
	        }
	        fightManager.QueueBlock(dmg);
	            break;
	    case MatchType.Health:
			// The heal tile's HealAmount is a percentage of max shield per tile. For example, 5
			// with shield 200 heals 10 per tile.
			float health = (((t.TileType as HealthTileType).HealAmount / 100f) * playerShieldAmount);
	        dmg = health * (matchLength - zoneBoostAmount) + (health * zoneBoostAmount * zoneBoostMulti);
	        CurrentScore += Mathf.RoundToInt(dmg / 100 * 5);
	        if (boostName == "Health") {
	            dmg = boostAmount;
	        }
	        fightManager.HealPlayer(dmg);
	        break;
	    case MatchType.Boss:
	    		// Boss tiles only score: length 3 gives (15 + 3) * 3 = 54, and they deal no
	    		// damage.
	    		CurrentScore += Mathf.RoundToInt((15 + matchLength) * matchLength);
	    break;
	    }

		damage = dmg;
		return nextEnemy;
	}

	public void EnemyAttack(float dmg) {
	    // Mirrors the fight manager's health minus the hit, for the pause checks to read.
	    playerHealth = fightManager.GetFightHealth(true) - dmg;
	    Debug.Log("My CURRENT ENEMY HEALTH is: " + playerHealth);
	}

	public void TakedownKingDragon() {
	    StartCoroutine(fightManager.TakedownKingDragon());
	}

	/// <summary>
	/// Relies on Init having set player and firstEnemy. The summary reports the first enemy and the
	/// replay count that Init may have incremented.
	/// </summary>
	public void GameOver(bool won, float enemyHealthPercentage = 0) {
	    // A loss on a non-boss level while the active turtle has the weakness matchup sends one
	    // extra content request.
	    if (elementWeakEnemy && !won && !isBossLevel) {
	        Upsight.sendContentRequest("game_fail_wrong_character", false, true, null);
	    }

		//for analytics
		string PLANET = "";
		switch (ScreenManager.Instance.CurrentPlanet) {
		case (1):
			PLANET = "Varanon";
			break;
		case (2):
			PLANET = "Astro Zombie Ship";
			break;
		case (3):
			PLANET = "Moon of Thalos";
			break;
		case (4):
			PLANET = "Triceraton Destroyers";
			break;
		case (5):
			PLANET = "Zavoori";
			break;
		}
		string code = won ? "WIN" : "LOSS";
		string weakEnemy = "None";
		if (firstEnemy.WeaknessElement.Length > 0) {
			weakEnemy = firstEnemy.WeaknessElement [0].ToString ();
		}
		SaveController.Instance.SendDeltaDNAEventMatchSummary (ScreenManager.Instance.LastLevelSelected, PLANET, player.TurtleName, player.Element.ToString (), firstEnemy.EnemyName, weakEnemy, code, timeSpentOnScreen,
			int.Parse(SaveController.Instance.CurrentLevelReplays[ScreenManager.Instance.LastLevelSelected - 1].ToString()), ScreenManager.Instance.CurrentEnemiesDefeated, ScreenManager.Instance.SpecialPowersActivated,
			ScreenManager.Instance.LongCombosChained, ScreenManager.Instance.NumOfDizzyCombos);
		// After the analytics, this stops music, stores the result and score, ends the other
		// managers and opens the Results screen, in that order.
		AudioController.StopMusic(1);
		ScreenManager.Instance.SetGameplayResult(won);
		ScreenManager.Instance.CurrentScore = CurrentScore;
		fightManager.GameOver();
		matchManager.GameOver();
		inputManager.GameOver();
		ScreenManager.Instance.GoToScreen("Results");
	}

	/// <summary>
	/// Resets the session for a new run. Manager and UI lookups happen only once, keyed on
	/// fightManager being null, and use child paths under this object's parent.
	/// </summary>
	public void RestartGame()
	{
	    isBossLevel = false;
	    bossType = BossTileType.BossType.NoDamage;
		init = false;
		paused = false;
	    if (fightManager == null) {
	        fightManager = FindObjectOfType<FightManager>();
	        matchManager = FindObjectOfType<MatchManager>();
	        inputManager = FindObjectOfType<InputManager>();
	        CountDownText = transform.parent.Find("GameplayCanvas").Find("CountDownText").GetComponent<TextMeshProUGUI>();
	        PauseButton = transform.parent.Find("GameplayCanvas").Find("PauseButton").gameObject;
	        LevelHolder = transform.parent.Find("Fighting/Scene/LevelHolder");
	        IntroCameraTarget = transform.parent.Find("Fighting/IntroCameraTarget");
	    }
		PauseButton.SetActive (false);
		boostAmount = 1;
		boostName = "";
		fightManager.Restart();
		matchManager.Restart();
		inputManager.Restart();
		matchManager.HideForIntro();
		CountDownText.gameObject.SetActive(true);
		// The "3" starts at zero scale, so it stays hidden until the countdown tween grows it.
		CountDownText.text = "3";
        CountDownText.transform.localScale = Vector3.zero;
		// Goes through the CurrentScore setter, so the fight manager's score display resets too.
		CurrentScore = 0;
	}

	/// <summary>
	/// The short waits let the camera path snap to its start. If the loading screen is still up
	/// after 0.5 s, this only hides it and does not start FinishCountdown.
	/// </summary>
	private IEnumerator DoCountdown(int levelNum)
	{
		yield return new WaitForSeconds(.001f);
		cameraAnimator.Play ();
		yield return new WaitForSeconds (.0001f);
		cameraAnimator.Stop ();
		yield return new WaitForSeconds(.5f);
		if (ScreenManager.Instance.IsLoadingActive()) {
			ScreenManager.Instance.ActivateLoadingScreen(false);
		} else {
			StartCoroutine(FinishCountdown(levelNum));
		}
	}

	/// <summary>
	/// Plays the intro camera and counts 3, 2, 1 and a localized fight label, one second each. Each
	/// step grows the text to scale 2 over 1 s and fades its alpha to 0 over 0.5 s after a 0.5 s
	/// delay.
	/// </summary>
	public IEnumerator FinishCountdown(int levelNum) {
		cameraAnimator.Play ();
		AudioController.Play("sfx_camera_effect_in");
		yield return new WaitForSeconds (.2f);

		// Each count step has a turtle voice line, except the OpenHelmet and Escape boss fights,
		// which play a single start line instead.
		if (bossType != BossTileType.BossType.OpenHelmet && bossType != BossTileType.BossType.Escape) {
			SaveController.Instance.PlayVoiceOver (currentTurtle.name + "_3", 100, 5, 1);
		} else if (bossType == BossTileType.BossType.OpenHelmet) {
			SaveController.Instance.PlayVoiceOver ("armaggon_start", 100, 5, 2);
		} else {
			SaveController.Instance.PlayVoiceOver (SaveController.Instance.GetCurrentTurtle () + "_boss_icicle_start", 100, 5, 2);
		}

        CountDownText.transform.localScale = Vector3.zero;
        CountDownText.color = Color.white;
		CountDownText.text = "3";
        CountDownText.transform.DOScale(new Vector3(2f, 2f, 2f), 1f);
	    DOTween.To(() => CountDownText.color, x => CountDownText.color = x, new Color(1f, 1f, 1f, 0f), .5f)
	        .SetDelay(.5f);
	    yield return new WaitForSeconds(1f);
		if (bossType != BossTileType.BossType.OpenHelmet && bossType != BossTileType.BossType.Escape) {
			SaveController.Instance.PlayVoiceOver (currentTurtle.name + "_2", 100, 5, 1);
		}
        CountDownText.transform.localScale = Vector3.zero;
        CountDownText.color = Color.white;
		CountDownText.text = "2";
        CountDownText.transform.DOScale(new Vector3(2f, 2f, 2f), 1f);
	    DOTween.To(() => CountDownText.color, x => CountDownText.color = x, new Color(1f, 1f, 1f, 0f), .5f)
	        .SetDelay(.5f);
        yield return new WaitForSeconds(1f);
		if (bossType != BossTileType.BossType.OpenHelmet && bossType != BossTileType.BossType.Escape) {
			SaveController.Instance.PlayVoiceOver (currentTurtle.name + "_1", 100, 5, 1);
		}
        CountDownText.transform.localScale = Vector3.zero;
        CountDownText.color = Color.white;
		CountDownText.text = "1";
        CountDownText.transform.DOScale(new Vector3(2f, 2f, 2f), 1f);
	    DOTween.To(() => CountDownText.color, x => CountDownText.color = x, new Color(1f, 1f, 1f, 0f), .5f)
	        .SetDelay(.5f);
        SaveController.Instance.SetIsButtonPressed(false);
		yield return new WaitForSeconds(1f);
		if (bossType != BossTileType.BossType.OpenHelmet && bossType != BossTileType.BossType.Escape) {
			SaveController.Instance.PlayVoiceOver (currentTurtle.name + "_fight", 100, 5, 1);
		}
        CountDownText.transform.localScale = Vector3.zero;
        CountDownText.color = Color.white;
        CountDownText.text = SaveController.Instance.GetLocalizedText("fight") + "!";
        CountDownText.transform.DOScale(new Vector3(2f, 2f, 2f), 1f);
	    DOTween.To(() => CountDownText.color, x => CountDownText.color = x, new Color(1f, 1f, 1f, 0f), .5f)
	        .SetDelay(.5f);
        yield return new WaitForSeconds(1f);

		// "Fighting" is the marker that TogglePause and OnApplicationFocus check before allowing a
		// pause, so it must be set before the text is hidden.
		CountDownText.text = "Fighting";
		CountDownText.gameObject.SetActive(false);

		// Enables player and enemy shifting in the fight manager once the countdown is over.
		fightManager.setPlayerShift(true);
		fightManager.setEnemyShift(true);
	}

	public void HideMatches() {
	}

	public void ActivateLargeMatchAttack(string turtle) {
	}

	public void ActivatedBooyakasha() {
        matchManager.ActivatedBooyakasha();
	}

	/// <summary>
	/// Rechecks weakness and recomputes the four attack damages for the new turtle. playerHealth is
	/// left as it was.
	/// </summary>
	public void SwapTurtles(Turtle currentTurtle, Turtle newTurtle) {
		matchManager.SwapTurtles(currentTurtle, newTurtle);
		this.currentTurtle = newTurtle;
	    if (enemies.Count > 0) {
	        CheckElementMatchUp(enemies[0], newTurtle);
	    }
		int[] gearLevel = SaveController.Instance.GetGearLevels(newTurtle.TurtleName);
		playerAttackDamage[0] = newTurtle.PunchPowerPerLevel[gearLevel[1]];
		playerAttackDamage[1] = newTurtle.KickPowerPerLevel[gearLevel[2]];
		playerAttackDamage[2] = newTurtle.WeaponPowerPerLevel[0];
		playerAttackDamage[3] = newTurtle.ComboPowerPerLevel[0];
	}

	public int GetStrongHit() {
		return strongHit;
	}

	public void TogglePause(bool tutorial) {
	    // Before Init and after the last enemy is down there is no enemy health to pause on.
	    if (enemyHealth == null || enemyHealth.Count == 0) {
	        return;
	    }
	    Debug.Log("My CURRENT ENEMY HEALTH is: " + enemyHealth[0]);
	    Debug.Log("My CURRENT HEALTH is: " + playerHealth);

		// Pausing only works while fighting, with the enemy alive and the player alive or the
		// revive popup showing.
		if ((CountDownText.text == "Fighting" || CountDownText.text == "Fight!") && enemyHealth[0] > 0f && (playerHealth > 0 || fightManager.GetShowRevivePopup())) {
		    paused = !paused;

		    // The pause popup and its analytics event appear only for a player-initiated pause
		    // with no revive popup showing.
		    if (paused && !tutorial && !fightManager.GetShowRevivePopup()) {
		        SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Pause", "Gameplay", "Tap", timeSpentOnScreen);
		        ScreenManager.Instance.ShowPopup("Pause");
		    }
		
		    if (paused) {
		        // Pausing divides music volume by 3 and resuming multiplies it by 3, so a pause
		        // and resume pair brings it back to the level it had.
		        AudioController.SetCategoryVolume("Music", AudioController.GetCategoryVolume("Music")/3);
		    } else {
		        AudioController.SetCategoryVolume("Music", AudioController.GetCategoryVolume("Music")*3);
		    }

		    fightManager.PauseManager();
		    matchManager.PauseManager();
		    inputManager.PauseManager();
		}
	}

	private void OnApplicationFocus(bool focusStatus)
	{
		// Losing focus during a live fight pauses once. It never resumes, and it needs
		// playerHealth above 0, unlike TogglePause, which also allows the revive-popup case.
		if (!focusStatus)
		{
			if (CountDownText.text == "Fighting" || CountDownText.text == "Fight!")
			{
				if (enemyHealth.Count > 0 && enemyHealth[0] > 0f)
				{
					if (!paused)
					{
						if(playerHealth > 0)
						{
							ScreenManager.Instance.ShowPopup("Pause");
							SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Pause", "Gameplay", "Tap", timeSpentOnScreen);
							AudioController.SetCategoryVolume("Music", AudioController.GetCategoryVolume("Music")/3);
							paused = !paused;
							fightManager.PauseManager();
							matchManager.PauseManager();
							inputManager.PauseManager();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// name must equal a MatchType name for attacks, or "Block" or "Health", to take effect in
	/// MadeMatch.
	/// </summary>
	public void SetBoostValues(string name, float amount) {
		boostName = name;
		boostAmount = amount;
	}

	public void FinishedKO() {
		matchManager.FinishedKO();
	}

	public void DeactivateForKO() {
		matchManager.DeactivateForKO();
	}

	public void DidDeactivateBossObject() {
		fightManager.DidDeactivateBossObject();
	}

	public void DidStopBossChargeAttack() {
		fightManager.DidStopBossChargeAttack();
	}

	public bool DidStopUnmask() {
		return fightManager.DidStopUnmask();
	}

	public void SetSupportTurtlePowerOrder(List<Turtle> turtles) {
		supportTurtleOrder = turtles;
		fightManager.SetSupportTurtlePowerOrder(turtles);
	}

	#region BaseManager
	public override void PlayerRevived() {
		base.PlayerRevived();
		fightManager.PlayerRevived();
		matchManager.PlayerRevived();
		inputManager.PlayerRevived();
		// Resyncs local health after every manager has handled the revive.
		playerHealth = fightManager.GetFightHealth(true);
	}

	public void PlayerNotRevived() {
		fightManager.PlayerNotRevived();
	}
	#endregion

	public void EnemySpecialAttackActivated(int rand) {
	    // Ignored once every tracked enemy is down.
	    if (enemies.Count > 0) {
	        matchManager.EnemySpecialActivated(rand);
	    }
	}

	public void ActivatedSpecialTile() {
		SaveController.Instance.TutorialLeoSpecial = true;
		// Using a special tile marks that tutorial as done and adds a flat 50 to the score.
		CurrentScore += 50;
	}

	public int CurrentScore {
        get { return currentScore; }
        // Every score change is pushed to the fight manager right away.
        set {
            currentScore = value;
            fightManager.UpdatePlayerScore(currentScore);
        }
    }

	public void PlayEnemySpecialParticle(GameObject particle)
	{
		matchManager.PlayEnemySpecialParticle(particle);
	}

	public void GetBlockerInfo(out GameObject Blocker, out Material BlockerMat, out GameObject BlockerBreak) {
		Blocker = BlockerPrefab;
	    // The material is loaded by the current enemy's type name, so at least one enemy must
	    // remain.
	    BlockerMat = Resources.Load("BlockerMat_" + enemies[0].Type.ToString()) as Material;
		BlockerBreak = BlockerBreakPrefab;
	}

	public Turtle[] GetAllTurtleData()
	{
		return fightManager.GetAllTurtleData();
	}

	public Material getWhiteDoorMaterial() {
		return Resources.Load("WhiteDoorMaterial") as Material;
	}

	public string GetCurrentEnemyName() {
		if (enemies.Count > 0) {
			return enemies[0].Type.ToString();
		}

		return string.Empty;
	}

	public void StartInput(Tile t, Vector3 vect) {
		matchManager.StartInput(t, vect);
		fightManager.StartInput();
	}

	public void ReleasedInput(Vector3 vect) {
		matchManager.ReleasedInput(vect);
		fightManager.ReleasedInput();
	}

	public void InputMoved(Tile t, Vector3 vect) {
		matchManager.InputMoved(t, vect);
	}

	public void DidCloseDoor() {
		fightManager.ClosedDoor();
	}

	public void FirstTimeCloseDoor() {
		fightManager.FirstTimeCloseDoor();
	}

	public void DidUnlockBubble() {
		fightManager.UnlockedBubble();
	}
	
	public void EnemyWeaknessExposed(bool b) {
		fightManager.EnemyWeaknessExposed(b);
	}

	public void EnemyWeaknessCovered(bool b) {
		fightManager.EnemyWeaknessCovered(b);
	}

	public void MakeDreggTiles(int tileCount) {
		matchManager.MakeDreggTiles(tileCount);
	}

	public void ActivePauseButton(bool b) {
		PauseButton.SetActive(b);
	}

	public void MissileExploded(float damage) {
	    // Same resync as EnemyAttack, applied to a missile hit.
	    playerHealth = fightManager.GetFightHealth(true) - damage;
	    Debug.Log("My CURRENT ENEMY HEALTH is: " + playerHealth);
	}

	public void PushedZombieOff() {
		fightManager.PushedZombieOff();
	}

	public void CloseZombieDoor(float percentage) {
		fightManager.CloseZombieDoor(percentage);
	}

	public void DestroyedMissile() {
		fightManager.DestroyedMissile();
	}

	public bool BossDotActive() {
		return fightManager.BossDotActive;
	}

	public void SalCommanderShootLaser(int amount) {
		StartCoroutine(fightManager.SummonSalCommander(amount));
	}

	public void BossSpecialAbilityActive(bool active) {
		// Shifting is switched off while a boss ability runs and back on when it ends.
		fightManager.setPlayerShift(!active);
		fightManager.setEnemyShift(!active);
		matchManager.ActivateBossSpecialAbility(active);
	}

	/// <summary>
	/// Applies a docked tile as a fixed 6-tile match, with no zone boost, weakness factor or damage
	/// boost on punch, kick or weapon. For example, punch 4 with tileMultiplier 1 deals 4*6 + 3 =
	/// 27.
	/// </summary>
	public void TileDocked(BoardDocking.BoardDockingType dockType, float multi, Tile t) {
		float dmg;
	    int attackValue = 0;
	    MatchType matchType;
	    int numberMatched = 6;
		switch (dockType) {
		case (BoardDocking.BoardDockingType.Punch):
			attackValue = 0;
			matchType = MatchType.Punch;
			dmg = (playerAttackDamage[attackValue] * numberMatched) + ((numberMatched - 3) * tileMultiplier);
	    if (enemyHealth.Count > 0) {
				enemyHealth [0] -= dmg;
				if (enemyHealth[0] <= 0) {
					enemyHealth.RemoveAt(0);
					enemies.RemoveAt(0);
					if (enemyHealth.Count == 0) {
						HideMatches();
					}
					else {
						CheckElementMatchUp(enemies[0], currentTurtle);
					}
				}
				fightManager.QueueAttack(matchType, numberMatched, dmg);
			}
		    break;
		case (BoardDocking.BoardDockingType.Kick):
			attackValue = 1;
			matchType = MatchType.Kick;
			dmg = (playerAttackDamage[attackValue] * numberMatched) + ((numberMatched - 3) * tileMultiplier);
			if (enemyHealth.Count > 0) {
				enemyHealth[0] -= dmg;
				if (enemyHealth[0] <= 0) {
					enemyHealth.RemoveAt(0);
					enemies.RemoveAt(0);
					if (enemyHealth.Count == 0) {
						HideMatches();
					}
					else {
						CheckElementMatchUp(enemies[0], currentTurtle);
					}
				}
				fightManager.QueueAttack(matchType, numberMatched, dmg);
			}
		    break;
		case (BoardDocking.BoardDockingType.Weapon):
			attackValue = 2;
			matchType = MatchType.Weapon;
			dmg = (playerAttackDamage[attackValue] * numberMatched) + ((numberMatched - 3) * tileMultiplier);
			if (enemyHealth.Count > 0) {
				enemyHealth[0] -= dmg;
				if (enemyHealth[0] <= 0) {
					enemyHealth.RemoveAt(0);
					enemies.RemoveAt(0);
					if (enemyHealth.Count == 0) {
						HideMatches();
					}
					else {
						CheckElementMatchUp(enemies[0], currentTurtle);
					}
				}
				fightManager.QueueAttack(matchType, numberMatched, dmg);
			}
		    break;
		case (BoardDocking.BoardDockingType.Support):
			matchType = MatchType.SupportDon;
			float extraDamage = 0;
			float multiplier = 0;
			float dmg2 = 0;
            // numberMatched is fixed at 6, so only this first branch can run. It gives multiplier
            // 6/4 = 1 and calls all three support turtles.
            if (numberMatched > strongHit) {
				multiplier = numberMatched / 4;
				dmg2 = (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * multiplier) + ((multiplier - 3) * tileMultiplier);
				CheckElementMatchUp(enemies[0], supportTurtleOrder[2]);
				if (elementWeakEnemy) {
					dmg2 *= elementSpecialDamage;
				}
				extraDamage += dmg2;

				dmg2 = (supportTurtleOrder[1].WeaponPowerPerLevel[supportTurtleOrder[1].currentWeaponLevel] * (supportTurtleOrder[1].WeaponTile.TileType as AttackTileType).AttackPower * multiplier) + ((multiplier - 3) * tileMultiplier);
				CheckElementMatchUp(enemies[0], supportTurtleOrder[1]);
				if (elementWeakEnemy) {
					dmg2 *= elementSpecialDamage;
				}
				extraDamage += dmg2;

				dmg2 = (supportTurtleOrder[0].WeaponPowerPerLevel[supportTurtleOrder[0].currentWeaponLevel] * (supportTurtleOrder[0].WeaponTile.TileType as AttackTileType).AttackPower * multiplier) + ((multiplier - 3) * tileMultiplier);
				CheckElementMatchUp(enemies[0], supportTurtleOrder[0]);
				if (elementWeakEnemy) {
					dmg2 *= elementSpecialDamage;
				}
				extraDamage += dmg2;
			}
			else if (numberMatched > ((strongHit + 3)/2)) {
				multiplier = numberMatched / 3;
				dmg2 = (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * multiplier) + ((multiplier - 3) * tileMultiplier);
				CheckElementMatchUp(enemies[0], supportTurtleOrder[2]);
				if (elementWeakEnemy) {
					dmg2 *= elementSpecialDamage;
				}
				extraDamage += dmg2;

				dmg2 = (supportTurtleOrder[1].WeaponPowerPerLevel[supportTurtleOrder[1].currentWeaponLevel] * (supportTurtleOrder[1].WeaponTile.TileType as AttackTileType).AttackPower * multiplier) + ((multiplier - 3) * tileMultiplier);
				CheckElementMatchUp(enemies[0], supportTurtleOrder[1]);
				if (elementWeakEnemy) {
					dmg2 *= elementSpecialDamage;
				}
				extraDamage += dmg2;
			}
			else {
				multiplier = numberMatched / 2;
				dmg2 = (supportTurtleOrder[2].WeaponPowerPerLevel[supportTurtleOrder[2].currentWeaponLevel] * (supportTurtleOrder[2].WeaponTile.TileType as AttackTileType).AttackPower * multiplier) + ((multiplier - 3) * tileMultiplier);
				CheckElementMatchUp(enemies[0], supportTurtleOrder[2]);
				if (elementWeakEnemy) {
					dmg2 *= elementSpecialDamage;
				}
				extraDamage += dmg2;
			}
			// The active turtle's weapon share is added to the support total, with its weakness
			// factor reapplied after the support loop.
			dmg = (playerAttackDamage[2] * multiplier) + ((multiplier - 3) * tileMultiplier);
			CheckElementMatchUp(enemies[0], currentTurtle);
			if (elementWeakEnemy) {
				dmg *= elementSpecialDamage;
			}
			dmg += extraDamage;
			enemyHealth [0] -= dmg;
			if (enemyHealth[0] <= 0) {
				enemyHealth.RemoveAt(0);
				enemies.RemoveAt(0);
				if (enemyHealth.Count == 0) {
					HideMatches();
				}
				else {
					CheckElementMatchUp(enemies[0], currentTurtle);
				}
			}
			// Queued as a length-3 SupportDon attack whichever support turtles dealt the damage.
			fightManager.QueueAttack(matchType, 3, dmg);
		    break;
		case (BoardDocking.BoardDockingType.Health):
			// Heal is HealAmount * 3 * multi. Block below is 3 * multi, with no shield scaling.
			dmg = (t.TileType as HealthTileType).HealAmount * 3 * multi;
			fightManager.HealPlayer(dmg);
		    break;
		case (BoardDocking.BoardDockingType.Block):
			dmg = 3 * multi;
			fightManager.QueueBlock(dmg);
		    break;
			case (BoardDocking.BoardDockingType.Zemulaks):
				// The cast drops the fraction, so a multi of 2.7 adds 2.
				SaveController.Instance.Zemulaks += (int) multi;
				break;
		}
	}

	public Camera GetFightManagerCamera() {
		return fightManager.GetFightManagerCamera();
	}

	public Transform GetCurrentBossPropFlyToPoint() {
		return fightManager.GetCurrentBossPropFlyToPoint();
	}

	public Transform GetPlayerHealthBarFlyToPoint() {
		return fightManager.GetPlayerHealthBarFlyToPoint();
	}
}

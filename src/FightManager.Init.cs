/*
 * Prepares a fight scene from the chosen turtle and the level data. It binds UI references from
 * either the normal or the boss top bar, spawns the player prefab and the first enemy prefab under
 * their holders, and moves helper transforms onto the spawned animators so they follow the models.
 * Player health comes from ShieldPerLevel at the turtle's first gear slot, and enemy health comes
 * from the first enemy's Shield. Boss levels also build per-turtle health tables, either swap
 * choices or locked turtles, and a boss prop chosen by BossFightType. Particles are loaded
 * asynchronously through RemotePackageManager callbacks, so they may arrive after Init returns.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public partial class FightManager : BaseManager
{
	/// <summary>
	/// Needs a non-empty ScreenManager.Instance.CurrentEnemies and every child path looked up below
	/// to exist; a missing Find or tag target gives a NullReferenceException partway through setup.
	/// Both top bars are left inactive when Init returns.
	/// </summary>
	public void Init(Turtle playerCharacter, LevelData levelData, Vector3 cameraEndPos, Vector3 cameraEndRot){
		//save off data
		playerTurtle = playerCharacter;
		// The turtle name is the key for the save data, for the gear lookups and for the boss bar
		// paths.
		SaveController.Instance.SetCurrentTurtle(playerTurtle.TurtleName);
		// totalEnemies counts levelData.Enemies, while totalEnemyCount further down counts
		// enemyList once the incoming enemies are appended.
		totalEnemies = levelData.Enemies.Length;

		// The first tile named "Booyakasha" sets the charge threshold; if none matches,
		// booyakashaTilesNeeded keeps whatever value it already had.
		for (int i = 0; i < levelData.Tiles.Length; i++) {
			if (levelData.Tiles[i].TileName == "Booyakasha") {
				booyakashaTilesNeeded = levelData.Tiles[i].FullChargeCount;
				break;
			}
		}

		int[] currentGearLevel = SaveController.Instance.GetGearLevels(playerCharacter.TurtleName);

		Transform gameplayCanvas = this.transform.parent.Find("GameplayCanvas");
		// Normal fight: both bars are switched off and every widget is bound from fixed child
		// paths under NormalTopBar.
		if(!levelData.BossLevel){
			NormalTopBar.SetActive(false);
			BossTopBar.SetActive(false);
			playerNameText = NormalTopBar.transform.Find("PlayerHealthBar").Find("Name").GetComponent<TextMeshProUGUI>();
			enemyNameText = NormalTopBar.transform.Find("EnemyHealthBar").Find("Name").GetComponent<TextMeshProUGUI>();
			playerHealthBar = NormalTopBar.transform.Find("PlayerHealthBar").Find("Bar").GetComponent<Image>();
			playerHealthText = NormalTopBar.transform.Find("PlayerHealthBar/HealthText").GetComponent<TextMeshProUGUI>();
			enemyHealthBar = NormalTopBar.transform.Find("EnemyHealthBar").Find("Bar").GetComponent<Image>();
			enemyHealthText = NormalTopBar.transform.Find("EnemyHealthBar/HealthText").GetComponent<TextMeshProUGUI>();
			playerDamageBar = NormalTopBar.transform.Find("PlayerHealthBar").Find("DamageBar").GetComponent<Image>();
			enemyDamageBar = NormalTopBar.transform.Find("EnemyHealthBar").Find("DamageBar").GetComponent<Image>();

			playerShieldBar = NormalTopBar.transform.Find("PlayerHealthBar/ShieldBar").GetComponent<Image>();
			playerShieldDamageBar = NormalTopBar.transform.Find("PlayerHealthBar/ShieldDamageBar").GetComponent<Image>();

			playerScoreText = NormalTopBar.transform.Find("PlayerHealthBar").Find("Score").GetComponent<TextMeshProUGUI>();
			// The score text exists in the normal bar but is hidden in normal fights.
			playerScoreText.enabled = false;

			playerCharacterIcon = NormalTopBar.transform.Find("PlayerHealthBar/CharacterIcon").GetComponent<Image>();
			enemyCharacterIcon = NormalTopBar.transform.Find("EnemyHealthBar/CharacterIcon").GetComponent<Image>();
			numberOfEnemiesLeft = NormalTopBar.transform.Find("EnemyHealthBar/EnemyNum").GetComponent<TextMeshProUGUI>();
			// The counter is shown only when there are several enemies and starts at the first
			// one, for example "1/3" for three enemies.
			if(levelData.Enemies.Length > 1){
				numberOfEnemiesLeft.gameObject.SetActive(true);
				numberOfEnemiesLeft.text = "1/" + totalEnemies;
			}
			else{
				numberOfEnemiesLeft.gameObject.SetActive(false);
			}
		}
		else{
			NormalTopBar.SetActive(false);
			BossTopBar.SetActive(true);
			
			// Boss fight: the player's name, score and shield bars are shared under
			// PlayerHealthBars, while the health bar, text and damage bar come from the child
			// named after the current turtle.
			playerNameText = BossTopBar.transform.Find("PlayerHealthBars").Find("Name").GetComponent<TextMeshProUGUI>();
			enemyNameText = BossTopBar.transform.Find("EnemyHealthBar").Find("Name").GetComponent<TextMeshProUGUI>();
			playerScoreText = BossTopBar.transform.Find("PlayerHealthBars").Find("Score").GetComponent<TextMeshProUGUI>();
			playerHealthBar = BossTopBar.transform.Find("PlayerHealthBars").Find(playerTurtle.TurtleName).Find("Bar").GetComponent<Image>();
			playerHealthText = BossTopBar.transform.Find("PlayerHealthBars/" + playerTurtle.TurtleName + "/HealthText").GetComponent<TextMeshProUGUI>();
			playerDamageBar = BossTopBar.transform.Find("PlayerHealthBars").Find(playerTurtle.TurtleName).Find("DamageBar").GetComponent<Image>();
			playerShieldBar = BossTopBar.transform.Find("PlayerHealthBars/ShieldBar").GetComponent<Image>();
			playerShieldDamageBar = BossTopBar.transform.Find("PlayerHealthBars/ShieldDamageBar").GetComponent<Image>();
			enemyDamageBar = BossTopBar.transform.Find("EnemyHealthBar").Find("DamageBar").GetComponent<Image>();

			// With no icon in the boss bar, the sprite assignment further down is skipped.
			playerCharacterIcon = null;
			enemyCharacterIcon = BossTopBar.transform.Find("EnemyHealthBar/CharacterIcon").GetComponent<Image>();
			
			// Moves the player's bar group to sibling index 6 by exchanging it with the current
			// child 6. Trace: player at 4, X at 5, Q at 6; Q.SetSiblingIndex(4) gives Q,P,X; then
			// P.SetSiblingIndex(6) gives Q,X,P. World positions are swapped as well, so both
			// groups keep their on-screen slots.
			if(playerHealthBar.transform.parent.GetSiblingIndex() != 6){
				Transform priorElement = BossTopBar.transform.Find("PlayerHealthBars").GetChild(6);
				Vector3 recordedLocation = playerHealthBar.transform.parent.position;
				
				playerHealthBar.transform.parent.position = priorElement.transform.position;
				priorElement.transform.position = recordedLocation;
				
				priorElement.SetSiblingIndex(playerHealthBar.transform.parent.GetSiblingIndex());
				playerHealthBar.transform.parent.SetSiblingIndex(6);
			}
			
			// Each turtle's bar gets a fixed color by name; a name outside the four cases keeps
			// its existing color.
			for(int i = 0; i < TurtleData.Length; i++){
				Image otherTurtleBar = BossTopBar.transform.Find("PlayerHealthBars/" + TurtleData[i].TurtleName + "/Bar").GetComponent<Image>();
				switch(TurtleData[i].TurtleName){
				case "Leonardo":
					otherTurtleBar.color = new Color32(6, 151, 236, 255);
					break;
				case "Raphael":
					otherTurtleBar.color = new Color32(235, 4, 2, 255);
					break;
				case "Donatello":
					otherTurtleBar.color = new Color32(168, 11, 242, 255);
					break;
				case "Michelangelo":
					otherTurtleBar.color = new Color32(233, 130, 0, 255);		
					break;
				}

				// The other turtles show full health as "max/max". The player's text is set later
				// from maxPlayerHealth.
				if(TurtleData[i] != playerTurtle){
					TextMeshProUGUI otherTurtleHealthText = BossTopBar.transform.Find("PlayerHealthBars/" + TurtleData[i].TurtleName + "/HealthText").GetComponent<TextMeshProUGUI>();
					// This overwrites currentGearLevel with another turtle's levels, which is why
					// the player's levels are fetched again before player health is set.
					currentGearLevel = SaveController.Instance.GetGearLevels(TurtleData[i].TurtleName);
					otherTurtleHealthText.text = TurtleData[i].ShieldPerLevel[currentGearLevel[0]] + "/" + TurtleData[i].ShieldPerLevel[currentGearLevel[0]];
				}
			}
			
			enemyHealthBar = BossTopBar.transform.Find("EnemyHealthBar").Find("Bar").GetComponent<Image>();
			enemyHealthText = BossTopBar.transform.Find("EnemyHealthBar/HealthText").GetComponent<TextMeshProUGUI>();
			
			// Created fresh on each boss Init; Add throws if TurtleData holds the same TurtleName
			// twice.
			allTurtleCurrentHealth = new Dictionary<string, float>();
			allTurtleMaxHealth = new Dictionary<string, float>();
			
			for(int i = 0; i < TurtleData.Length; i++){
				currentGearLevel = SaveController.Instance.GetGearLevels(TurtleData[i].TurtleName);
				allTurtleCurrentHealth.Add(TurtleData[i].TurtleName, TurtleData[i].ShieldPerLevel[currentGearLevel[0]]);
				allTurtleMaxHealth.Add(TurtleData[i].TurtleName, TurtleData[i].ShieldPerLevel[currentGearLevel[0]]);
			}
		}


		// Shield bars start empty in both layouts.
		playerShieldBar.fillAmount = 0;
		playerShieldDamageBar.fillAmount = 0;
		
		// Assigning transform.parent keeps the world position, so localPosition is reset to put
		// the model exactly on its holder.
		GameObject playerObject = MonoBehaviour.Instantiate(playerTurtle.GameplayPrefab);
		playerObject.transform.parent = playerHolder;
		playerObject.transform.localPosition = Vector3.zero;
		playerAnimator = playerObject.GetComponent<Animator>();
		
		if(playerCharacterIcon != null){
			playerCharacterIcon.sprite = playerCharacter.InGameIcon;
		}
		
		// The particle is parented to the first object tagged "Shield", which must exist in the
		// scene at this point.
		GameObject shieldParticleObject = MonoBehaviour.Instantiate(ShieldParticlePrefab);
		shieldParticle = shieldParticleObject.particleSystem;
		shieldParticleObject.transform.parent = GameObject.FindGameObjectWithTag("Shield").transform;
		shieldParticleObject.transform.localPosition = new Vector3(0f, 0f, 0.0029f);
		
		// These helpers become children of the player's animator so hit effects, the support
		// turtle and the takedown camera move with the model.
		playerParticleHitParent.transform.parent = playerAnimator.transform;
		playerParticleHitParent.transform.localPosition = new Vector3(0f, 2.37f, 0.16f);
		
		supportPlayerHolder.transform.parent = playerAnimator.transform;
		supportPlayerHolder.transform.localPosition = new Vector3(3f, 0f, -0.3f);

		DreggMissileTarget.transform.parent = playerAnimator.transform;
		turtleTakeDownCameraPos.parent = playerAnimator.transform;
		turtleTakeDownCameraPos.transform.localPosition = new Vector3(-2.17f, 1.05f, -4.16f);
		
		
		UpdateShieldColor(0, 0);
		
		// Scene-wide tag lookups each return a single object. The left weapon is optional and
		// null-checked; the right weapon is required, since its pose is read unguarded.
		playerLeftHand = GameObject.FindGameObjectWithTag("LeftHand");
		playerRightHand = GameObject.FindGameObjectWithTag("RightHand");
		playerLeftWeapon = GameObject.FindGameObjectWithTag("LeftWeapon");
		playerRightWeapon = GameObject.FindGameObjectWithTag("RightWeapon");
		playerLeftHolster = GameObject.FindGameObjectWithTag("LeftHolster");
		playerRightHolster = GameObject.FindGameObjectWithTag("RightHolster");
		
		if(playerLeftWeapon != null){
			// The weapons' starting local pose is recorded as the holster offset, rotation and
			// scale.
			playerLeftHolsterOffset = playerLeftWeapon.transform.localPosition;
			playerLeftHolsterRotation = playerLeftWeapon.transform.localEulerAngles;
		}
		
		playerRightHolsterOffset = playerRightWeapon.transform.localPosition;
		playerRightHolsterRotation = playerRightWeapon.transform.localEulerAngles;
		playerHolsterScale = playerRightWeapon.transform.localScale;
		
		// FindGameObjectsWithTag returns only active objects, so this hides every dizzy eye that
		// is currently showing.
		GameObject[] dizzyEyes = GameObject.FindGameObjectsWithTag("DizzyEye");
		
		foreach(GameObject obj in dizzyEyes){
			obj.SetActive(false);
		}
		
		currentGearLevel = SaveController.Instance.GetGearLevels(playerCharacter.TurtleName);
		
		enemyOnLastAttack = false;
		// Health is the shield value at the first gear slot; with ShieldPerLevel {100, 150, 200}
		// and gear level 1 it is 150, shown as "150/150".
		currentPlayerHealth = playerCharacter.ShieldPerLevel[currentGearLevel[0]];
		maxPlayerHealth = currentPlayerHealth;
		playerHealthText.text = maxPlayerHealth + "/" + maxPlayerHealth;
		// The localization key is the lowercased turtle name.
		playerNameText.text = SaveController.Instance.GetLocalizedText(playerCharacter.TurtleName.ToLower());
		playerScoreText.text = "0";
		
		currentTurtle = playerCharacter;
		SetupPlayerUpgrades(playerCharacter.TurtleName);
		
		//spawn our enemy in
		Enemy[] incomingEnemies = ScreenManager.Instance.CurrentEnemies;
		
		// Entries are appended to enemyList rather than replacing it.
		for(int i = 0; i < incomingEnemies.Length; i++){
			enemyList.Add(incomingEnemies[i]);
		}
		
		
		// Only the first incoming enemy is spawned and shown; the rest wait in enemyList.
		enemyCharacterIcon.sprite = incomingEnemies[0].BountyImage;
		
		GameObject enemyObject = MonoBehaviour.Instantiate(incomingEnemies[0].GameplayPrefab);
		enemyObject.transform.parent = enemyHolder;
		enemyObject.transform.localPosition = Vector3.zero;
		enemyAnimator = enemyObject.GetComponent<Animator>();
		enemyAnimator.SetBool("stationary", false);
		totalEnemyCount = enemyList.Count;
		
		//load UI particle
		if(incomingEnemies[0].Type != Enemy.EnemyType.SalCommander && incomingEnemies[0].Type != Enemy.EnemyType.Armaggon && incomingEnemies[0].Type != Enemy.EnemyType.Dregg){
			RemotePackageManager.Load("BoardHit_" + incomingEnemies[0].Type.ToString()).Get<GameObject>(SetEnemyBoardHitParticle);
		}
		
		// These loads are exclusive: a tagged gun in the scene wins over the level-number checks.
		if(GameObject.FindGameObjectWithTag("Gun") != null){
			RemotePackageManager.Load("AlienC_Shot").Get<GameObject>(SetEnemyShootingParticle);
		}
		else if(levelData.LevelNumber == 36){
			RemotePackageManager.Load("ZombieCaptainHit").Get<GameObject>(SetZombieCaptainHitParticle);
		}
		else if(levelData.LevelNumber == 60){
			RemotePackageManager.Load("Sal").Get<GameObject>(SetSalCommanderPrefab);
		}
		
		// Reparented so enemy hit effects and missile spawns follow the enemy model.
		enemyParticleHitParent.transform.parent = enemyAnimator.transform;
		
		DreggMissileSpawn.transform.parent = enemyAnimator.transform;
		
		//do we have board tiles to flip?
		enemyCanDoBoardInteract = enemyList[0].UseBoardInteraction;
		boardInteraction = levelData.boardInteraction;
		
		// The attack speed is fixed; power and wait time come from the first enemy.
		enemyAttackSpeed = 0.4f;
		enemyPower = incomingEnemies[0].Power;
		enemyWaitTime = incomingEnemies[0].AttackRate;
		
		currentEnemyHealth = incomingEnemies[0].Shield;
		maxEnemyHealth = currentEnemyHealth;
		
		// The localization key is the name lowercased with spaces removed, so "Big Bad Bot"
		// becomes "bigbadbot".
		string[] split = incomingEnemies[0].EnemyName.Split(' ');
		string combinedString = string.Empty;
		for(int i = 0; i < split.Length; i++){
			combinedString += split[i].ToLower();
		}
		
		enemyNameText.text = SaveController.Instance.GetLocalizedText(combinedString);
		enemyHealthText.text = maxEnemyHealth + "/" + maxEnemyHealth;

		// The integer Random.Range excludes its upper bound, hence the +1. With Power {5, 8} and a
		// boost of 2 the damage falls in 7..10.
		currentEnemyDamage = UnityEngine.Random.Range(enemyPower[0], enemyPower[1] + 1) + enemyAttackBoost;
		
		muzzleFlash = GameObject.FindGameObjectWithTag("MuzzleFlash");
		
		// Muzzle flash and boss charge effects are optional and start hidden when present.
		if(muzzleFlash != null){
			muzzleFlash.SetActive(false);
		}

		bossChargeParticle = GameObject.FindGameObjectWithTag("BossCharge");
		bossChargeFireParticle = GameObject.FindGameObjectWithTag("BossChargeFire");

		if(bossChargeParticle != null){
			bossChargeParticle.SetActive(false);
			
			// The fire particle is handled only when the charge particle exists; its starting
			// local pose is recorded.
			if(bossChargeFireParticle != null){
				bossChargeFireParticle.SetActive(false);
				bossChargeFireParticleStartPos = bossChargeFireParticle.transform.localPosition;
				bossChargeFireParticleStartRot = bossChargeFireParticle.transform.localEulerAngles;
			}
		}
		
		// -1 marks that no "Dash" layer exists; if several share the name, the last index wins.
		enemyDashIndex = -1;
		
		for(int i = 0; i < enemyAnimator.layerCount; i++){
			if(enemyAnimator.GetLayerName(i) == "Dash"){
				enemyDashIndex = i;
			}
		}

		// Sets the spawn X and the height prefix per enemy type. The default case leaves
		// currentEnemyHeight at its previous value.
		switch(enemyList[0].Type){
		case Enemy.EnemyType.Vreen:
			enemyStartingX = 3.65f;
			currentEnemyHeight = "high_";
			break;
		case Enemy.EnemyType.Armaggon:
			enemyStartingX = 5f;
			currentEnemyHeight = "med_";
			break;
		case Enemy.EnemyType.AlienC:
			enemyStartingX = 2.4f;
			currentEnemyHeight = "low_";
			break;
		case Enemy.EnemyType.Dregg:
			enemyStartingX = 2.4f;
			currentEnemyHeight = "med_";
			break;
		case Enemy.EnemyType.IceDragon:
			enemyStartingX = 2.4f;
			currentEnemyHeight = "med_";
			break;
		case Enemy.EnemyType.SalCommander:
			enemyStartingX = 2.4f;
			currentEnemyHeight = "med_";
			break;
		case Enemy.EnemyType.Triceraton:
			enemyStartingX = 2.4f;
			currentEnemyHeight = "high_";
			break;
		case Enemy.EnemyType.Zombie:
			enemyStartingX = 2.4f;
			currentEnemyHeight = "med_";
			break;
		default:
			enemyStartingX = 2.4f;
			break;
		}

		enemyHolder.transform.localPosition = new Vector3(enemyStartingX, -0.143f, 1.5f);
		
		fightCameraHolder.position = cameraEndPos;
		fightCameraHolder.localEulerAngles = cameraEndRot;
		originalCamRotation = cameraEndRot;
		
		// Measured after the enemy holder is placed, so it reflects enemyStartingX.
		startXDistance = Mathf.Abs(enemyHolder.position.x - playerHolder.position.x);
		
		// Starts the idle movement routines for both sides: false for the enemy, true for the
		// player.
		WaitToDoRandomIdleMovement(false);
		WaitToDoRandomIdleMovement(true);
		
		// Environments not listed keep the movement limits they already had.
		switch(levelData.Environment){
		case LevelData.Environments.Varanon:
			playerMaxMovement = -11;
			enemyMaxMovement = 12;
			break;
		case LevelData.Environments.ZombieShip_Horde:
            playerMaxMovement = -37;
            enemyMaxMovement = 67;
			break;
		case LevelData.Environments.MoonOfThalos:
            playerMaxMovement = -14;
            enemyMaxMovement = 2;
            break;
		case LevelData.Environments.TriceratonDestroyer:
            playerMaxMovement = -18;
            enemyMaxMovement = 12;
            break;
		case LevelData.Environments.Zavoori:
            playerMaxMovement = -17;
            enemyMaxMovement = 20;
            break;
		}
		
		// Zero means no override; any non-zero level value replaces the environment limit.
		if(levelData.maxEnemyPositionOverride != 0){
            enemyMaxMovement = levelData.maxEnemyPositionOverride;
		}
		
		if(levelData.maxPlayerPositionOverride != 0){
			playerMaxMovement = levelData.maxPlayerPositionOverride;
		}
		

		if(levelData.BossLevel){
			isBossLevel = true;
			turtleSwapTimer = 0f;
			
			// The lists are created once and cleared on each boss Init, so earlier fights leave no
			// entries behind.
			if(swapChoices == null){
				swapChoices = new List<string>();
				LockedTurtles = new List<string>();
			}
			
			swapChoices.Clear();
			LockedTurtles.Clear();

			// Only the first boss tile is used; the explicit cast throws if its TileType is not a
			// BossTileType.
			BossTileType type = (BossTileType)levelData.BossTile[0].TileType;
			bossTileType = type;

			// Non-unlock bosses offer the other three turtles as swaps. The bar colors are read
			// after the tinting above, so they capture the per-turtle colors.
			if(type.BossFightType != BossTileType.BossType.Unlock){
				swapChoices.Add("Leonardo");
				swapChoices.Add("Raphael");
				swapChoices.Add("Donatello");
				swapChoices.Add("Michelangelo");
				swapChoices.Remove(playerTurtle.TurtleName);
				
				BossTopBar.transform.Find("PlayerHealthBars/Leonardo").gameObject.SetActive(true);
				LeoBarColor = BossTopBar.transform.Find("PlayerHealthBars").Find("Leonardo").Find("Bar").GetComponent<Image>().color;
				
				BossTopBar.transform.Find("PlayerHealthBars/Raphael").gameObject.SetActive(true);
				RaphBarColor = BossTopBar.transform.Find("PlayerHealthBars").Find("Raphael").Find("Bar").GetComponent<Image>().color;
				
				BossTopBar.transform.Find("PlayerHealthBars/Donatello").gameObject.SetActive(true);
				DonnieBarColor = BossTopBar.transform.Find("PlayerHealthBars").Find("Donatello").Find("Bar").GetComponent<Image>().color;
				
				BossTopBar.transform.Find("PlayerHealthBars/Michelangelo").gameObject.SetActive(true);
				MikeyBarColor = BossTopBar.transform.Find("PlayerHealthBars").Find("Michelangelo").Find("Bar").GetComponent<Image>().color;			
				
			}
			else{
				// Unlock bosses lock the other three turtles and dim all four bars to 0.25 alpha.
				// The player's bar is then restored to full alpha, which must come after the
				// dimming because it is one of the four.
				BossTopBar.transform.Find("PlayerHealthBars/Leonardo").gameObject.SetActive(true);
				BossTopBar.transform.Find("PlayerHealthBars/Raphael").gameObject.SetActive(true);
				BossTopBar.transform.Find("PlayerHealthBars/Donatello").gameObject.SetActive(true);
				BossTopBar.transform.Find("PlayerHealthBars/Michelangelo").gameObject.SetActive(true);
				
				LockedTurtles.Add("Leonardo");
				LockedTurtles.Add("Raphael");
				LockedTurtles.Add("Donatello");
				LockedTurtles.Add("Michelangelo");
				
				LockedTurtles.Remove(playerTurtle.TurtleName);

				foreach(Image image in BossTopBar.transform.Find("PlayerHealthBars/Leonardo").GetComponentsInChildren<Image>()){
					image.color = new Color(image.color.r, image.color.g, image.color.b, 0.25f);
				}
				
				foreach(TextMeshProUGUI text in BossTopBar.transform.Find("PlayerHealthBars/Leonardo").GetComponentsInChildren<TextMeshProUGUI>()){
					text.color = new Color(text.color.r, text.color.g, text.color.b, 0.25f);
				}
				
				foreach(Image image in BossTopBar.transform.Find("PlayerHealthBars/Raphael").GetComponentsInChildren<Image>()){
					image.color = new Color(image.color.r, image.color.g, image.color.b, 0.25f);
				}
				
				foreach(TextMeshProUGUI text in BossTopBar.transform.Find("PlayerHealthBars/Raphael").GetComponentsInChildren<TextMeshProUGUI>()){
					text.color = new Color(text.color.r, text.color.g, text.color.b, 0.25f);
				}
				
				foreach(Image image in BossTopBar.transform.Find("PlayerHealthBars/Donatello").GetComponentsInChildren<Image>()){
					image.color = new Color(image.color.r, image.color.g, image.color.b, 0.25f);
				}
				
				foreach(TextMeshProUGUI text in BossTopBar.transform.Find("PlayerHealthBars/Donatello").GetComponentsInChildren<TextMeshProUGUI>()){
					text.color = new Color(text.color.r, text.color.g, text.color.b, 0.25f);
				}
				
				foreach(Image image in BossTopBar.transform.Find("PlayerHealthBars/Michelangelo").GetComponentsInChildren<Image>()){
					image.color = new Color(image.color.r, image.color.g, image.color.b, 0.25f);
				}
				
				foreach(TextMeshProUGUI text in BossTopBar.transform.Find("PlayerHealthBars/Michelangelo").GetComponentsInChildren<TextMeshProUGUI>()){
					text.color = new Color(text.color.r, text.color.g, text.color.b, 0.25f);
				}
				
				foreach(Image image in BossTopBar.transform.Find("PlayerHealthBars/" + playerTurtle.TurtleName).GetComponentsInChildren<Image>()){
					image.color = new Color(image.color.r, image.color.g, image.color.b, 1f);
				}
				
				foreach(TextMeshProUGUI text in BossTopBar.transform.Find("PlayerHealthBars/" + playerTurtle.TurtleName).GetComponentsInChildren<TextMeshProUGUI>()){
					text.color = new Color(text.color.r, text.color.g, text.color.b, 1f);
				}
			}

			// Any prop from an earlier fight is destroyed before a new one is created.
			if(currentBossProp != null){
				Destroy(currentBossProp);
			}

			switch(type.BossFightType){
			// CloseDoor turns on infiniteEnemies and places its prop at (0, 10, 0). Escape only
			// spawns its prop; Unlock also passes TurtleData, the player and this manager to
			// MozarProps.Init.
			case BossTileType.BossType.CloseDoor:
				infiniteEnemies = true;
				currentBossProp = MonoBehaviour.Instantiate(type.BossProp);
				currentBossProp.transform.position = new Vector3(0f, 10f, 0f);
				
				break;
			case BossTileType.BossType.Escape:
				currentBossProp = MonoBehaviour.Instantiate(type.BossProp);
				
				break;
			case BossTileType.BossType.Unlock:
				currentBossProp = MonoBehaviour.Instantiate(type.BossProp);
				currentBossProp.GetComponent<MozarProps>().Init(TurtleData, playerCharacter, this);
				
				break;
			}
		}
		else{
			isBossLevel = false;
		}
		
		// The boss bar is hidden here for every level type.
		BossTopBar.SetActive(false);

		// Levels numbered below 3 are marked as first levels and reset enemyFinishedAttack.
		if(levelData.LevelNumber < 3){
			firstLevel = true;
			enemyFinishedAttack = false;
		}
		else{
			firstLevel = false;
		}
		
		//start battle phase
		enemyAnimator.enabled = true;
	}

	/// <summary>
	/// Does nothing once gameOver is set. The coroutine is started by name, so it can also be
	/// stopped by that name.
	/// </summary>
	private void WaitToDoRandomIdleMovement(bool isPlayer){
		if(!gameOver){
			StartCoroutine("DoRandomIdleMovement", isPlayer);
		}
	}
}

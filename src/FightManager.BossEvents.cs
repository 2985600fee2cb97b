/*
 * Runs the boss-fight side of the fight: it scores the win, plays enemy special attacks, and
 * drives the boss set pieces. Those set pieces are helmet exposure, door closing, homing missiles,
 * grabs that must be pushed off, and icicles broken by a summoned helper. Most methods flip shared
 * FightManager flags, animator parameters and layer weights, then let coroutines and DOTween
 * callbacks do the timed follow-up. Some steps come in pairs: MakeDreggTiles fills dreggMissiles
 * before MissileExploded or DestroyedMissile empty it. SummonSalCommander queues requests while a
 * helper is alive, and FinishSalCommander drains that queue one entry at a time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using DG.Tweening;

public partial class FightManager : BaseManager{
	
	/// <summary>
	/// Writes end-of-fight results into ScreenManager: health left, health bonus, time bonus, and
	/// win streak. The Super KO flag changes only when an attack is still queued; with an empty
	/// queue it keeps its earlier value.
	/// </summary>
	public void GetResultBonuses(){
		ScreenManager.Instance.HealthLeft = currentPlayerHealth;
		
		if(bossTileType == null){
			ScreenManager.Instance.HealthBonus = Mathf.RoundToInt((currentPlayerHealth) / 1000);
		}else{
			// The active hero's entry is brought up to its health now before the sum.
			allTurtleCurrentHealth[currentTurtle.TurtleName] = currentPlayerHealth;
			ScreenManager.Instance.HealthBonus = 0;
			// In a boss fight each hero contributes separately. A stored value of 3700 gives
			// RoundToInt(3.7) = 4, so several wounded heroes each add their own rounded share.
			foreach(KeyValuePair<string, float> item in allTurtleCurrentHealth){
				
				ScreenManager.Instance.HealthBonus += Mathf.RoundToInt((item.Value) / 1000);
			}
		}
		
		if(bossTileType == null){
			ScreenManager.Instance.TimeBonus = Mathf.Max(0, Mathf.RoundToInt((((((maxEnemyHealth * totalEnemyCount) / 250) - (Mathf.RoundToInt(fightTime)))) / 2)));
		}
		
		// Whichever branch runs here replaces any TimeBonus set just above. Levels 60 and 24 use a
		// fixed budget: a fight time of 100 gives 130 - 50 = 80, and any time above about 260 is
		// floored to 0.
		if(ScreenManager.Instance.LastLevelSelected == 60 || ScreenManager.Instance.LastLevelSelected == 24){
			ScreenManager.Instance.TimeBonus = Mathf.Max(0, 130 - Mathf.RoundToInt(fightTime / 2));
		}else{
			// A larger enemy pool raises the budget. For example, max health 5000 times 10 enemies
			// is 50000, and 50000 / 250 = 200. A 60-second fight then gives (200 - 60) / 2 = 70,
			// and the bonus never drops below 0.
			ScreenManager.Instance.TimeBonus = Mathf.Max(0, Mathf.RoundToInt((((((maxEnemyHealth * totalEnemyCount) / 250) - (Mathf.RoundToInt(fightTime)))) / 2)));		
		}
		
		ScreenManager.Instance.CurrentWinStreak += 1;
		
		if(queuedAttacks.Count > 0){
			
			// Only the first queued attack is checked. Its power must be strictly above the
			// strong-hit threshold from gameplayManager.
			if(queuedAttacks[0].power > gameplayManager.GetStrongHit()){
				ScreenManager.Instance.SuperKOBonus = true;
			}else{
				ScreenManager.Instance.SuperKOBonus = false;
			}
			
		}
	}
	
	public void UpdatePlayerScore(int playerScore){
		if(playerScoreText != null){
			// The "#,##0" format adds group separators and drops decimals, so 1234567 shows as
			// 1,234,567 under a culture that uses commas.
			playerScoreText.text = playerScore.ToString("#,##0");
		}
	}
	
	/// <summary>
	/// Nothing happens once the player has already stopped the board effect. If the player is only
	/// about to stop it, the enemy animator is disabled instead of starting the special.
	/// </summary>
	public void EnemySpecialActivated(){
		if(!playerDidStopBoardEffect){
			if(!playerShouldStopBoardEffect){
				Debug.Log ("FightManager: EnemySpecialActivated");
				Debug.Log ("enemyIsAttacking is true");
				enemyIsAttacking = true;
				enemyVulnerable = false;
				
				StopCoroutine("PlayWarningSound");
				
				// Sound names come from the lowercased type of the first enemy in the list. For
				// example, Vreen gives "sfx_vreen_special_started".
				string sfxName = enemyList[0].Type.ToString().ToLower();
				AudioController.Play("sfx_" + sfxName + "_special_started");
				
				if(GameObject.FindGameObjectWithTag("EnemySpecialParticle") != null){
					GameObject.FindGameObjectWithTag("EnemySpecialParticle").transform.GetChild(0).particleSystem.Play();
				}
			}else{
				enemyAnimator.enabled = false;
			}
		}
	}
	
	public void EnemySpecialAffectedTiles(){
		
		string sfxName = enemyList[0].Type.ToString().ToLower();
		
		// The +1 makes the upper bound reachable, because the integer Random.Range excludes its
		// maximum. The tile count therefore runs from MinSpecialAttackEffect to
		// MaxSpecialAttackEffect inclusive.
		int maxRand = UnityEngine.Random.Range(boardInteraction.MinSpecialAttackEffect, boardInteraction.MaxSpecialAttackEffect + 1);
		
		
			gameplayManager.EnemySpecialAttackActivated(maxRand);
			gameplayManager.PlayEnemySpecialParticle(enemyBoardHitParticle);
			
			// The affected-tiles sound is delayed one second after the board effect starts.
			StartCoroutine(PlayAffectedTileSound(sfxName));
	}
	
	IEnumerator PlayAffectedTileSound(string enemyName){
		yield return new WaitForSeconds(1f);
		AudioController.Play("sfx_" + enemyName + "_special_affected_tiles");
	}
	
	public void EnemySpecialFinished(){
		enemyAnimator.SetBool("special", false);
		
		if(GameObject.FindGameObjectWithTag("EnemySpecialParticle") != null){
			GameObject.FindGameObjectWithTag("EnemySpecialParticle").transform.GetChild(0).particleSystem.Stop();
		}
	}
	
	/// <summary>
	/// Loops forever: each finished position tween calls this method again, which picks a new
	/// random offset within ±0.075 and a new roll within ±0.35 degrees. Only the position tween
	/// chains, and the rotation tween runs beside it.
	/// </summary>
	public void DoCameraBobble(){
		fightCamera.DOLocalMove(new Vector3(UnityEngine.Random.Range(-0.075f, 0.075f), UnityEngine.Random.Range(-0.075f, 0.075f), fightCamera.localPosition.z), 0.75f).SetEase(Ease.InOutQuad).OnComplete(DoCameraBobble);;
		fightCamera.DOLocalRotate(new Vector3(fightCamera.localEulerAngles.x, fightCamera.localEulerAngles.y, UnityEngine.Random.Range(-0.35f, 0.35f)), 0.75f).SetEase(Ease.InOutQuad);
	}
	
	IEnumerator PlayWarningSound(){
		
		// Repeats the one-second alarm until StopCoroutine ends it, as EnemySpecialActivated does.
		while(true){
			AudioController.Play("sfx_enemy_board_attack_alarm_1_second");
			
			yield return new WaitForSeconds(1f);
		}
	}
	
	/// <summary>
	/// Clears the attack flags at once so the enemy no longer counts as attacking. The follow-up
	/// coroutine handles voice, particles and the release of "boss_stopped".
	/// </summary>
	public void TurtleKickedChargeAttack(){
		playerAnimator.SetBool("charge attack counter", false);
		enemyAnimator.SetBool("boss_stopped", true);
		
		Debug.Log ("enemyIsAttacking is FALSE");
		enemyIsAttacking = false;
		enemyFinishedAttack = false;
		
		StartCoroutine(FinishTurtleKickedChargeAttack());
	}
	
	IEnumerator FinishTurtleKickedChargeAttack(){
		SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_cancelcharge",100, 3, 2);
		StartCoroutine(AllowTurtleSwitching());
		
		yield return new WaitForSeconds(0.1f);
		
		// bossChargeParticle guards the whole cleanup. When it is set, bossChargeFireParticle and
		// bossCountdownText are used without their own checks.
		if(bossChargeParticle != null){
			bossChargeParticle.SetActive(false);
			bossChargeFireParticle.SetActive(false);
			bossChargingLaser = false;
			bossCharingLaserTimer = 0;
			
			bossCountdownText.gameObject.SetActive(false);
		}
		
		enemyAnimator.SetBool("boss_stopped", false);
	}
	
	public void StartInput(){
		fingerDown = true;
	}
	
	public void ReleasedInput(){
		fingerDown = false;
	}
	
	/// <summary>
	/// Stores the camera holder's rotation before tweening it toward the door prop. Unlike
	/// FirstTimeCloseDoor, the end of the rotation here closes the doors fully, and infiniteEnemies
	/// is switched off.
	/// </summary>
	public void ClosedDoor(){
		
		bossCameraMove = true;
		
		originalCamRotation = fightCameraHolder.localEulerAngles;
		
		fightCameraHolder.DOMove(currentBossProp.transform.position + new Vector3(-4.02f, 0, -5.13f), 0.5f).OnComplete(() => FinishedDoingBossZoomIn(2));
		fightCameraHolder.DORotate(currentBossProp.transform.eulerAngles + new Vector3(43.3459f, 0, 0), 0.5f).OnComplete(FinishClosingZombieDoor);
		infiniteEnemies = false;
	}
	
	public void FirstTimeCloseDoor(){
		bossCameraMove = true;
		
		originalCamRotation = fightCameraHolder.localEulerAngles;
		
		fightCameraHolder.DOMove(currentBossProp.transform.position + new Vector3(-4.02f, 0, -5.13f), 0.5f).OnComplete(() => FinishedDoingBossZoomIn(2));
		fightCameraHolder.DORotate(currentBossProp.transform.eulerAngles + new Vector3(43.3459f, 0, 0), 0.5f);
	}
	
	private void FinishClosingZombieDoor(){
		CloseZombieDoor(1);
	}
	
	/// <summary>
	/// Each call frees at most one locked hero, taking them in list order. It is ignored during the
	/// enemy's last attack or when no heroes remain locked.
	/// </summary>
	public void UnlockedBubble(){
		if(!enemyOnLastAttack){
			if(LockedTurtles.Count > 0){
				LockedTurtles.RemoveAt(0);
				currentBossProp.GetComponent<MozarProps>().UnlockTurtle();
				AudioController.Play("sfx_pop_bubble");
			}
		}
	}
	
	/// <summary>
	/// The unlock string must match a child name under "PlayerHealthBars", because the path lookup
	/// is built from it. The hero becomes selectable, and that hero's bar images and texts are
	/// raised to full alpha with their RGB kept.
	/// </summary>
	public void FinishedUnlock(string unlock){
		if(!enemyOnLastAttack){
			Debug.Log(unlock);
			swapChoices.Add(unlock);
			
			Image[] healthBars = BossTopBar.transform.Find("PlayerHealthBars/" + unlock).GetComponentsInChildren<Image>();
			
			foreach(Image healthBar in healthBars){
				healthBar.color = new Color(healthBar.color.r, healthBar.color.g, healthBar.color.b, 1);
			}
			
			TextMeshProUGUI[] nameTexts = BossTopBar.transform.Find("PlayerHealthBars/" + unlock).GetComponentsInChildren<TextMeshProUGUI>();
			
			foreach(TextMeshProUGUI text in nameTexts){
				text.color = new Color(text.color.r, text.color.g, text.color.b, 1);
			}
			
		}
	}
	
	/// <summary>
	/// When canAttack is false, only enemyFinishedAttack is cleared. Otherwise the camera zooms
	/// onto the boss, animator layer 3 is weighted in, the helmet bools are set, and the enemy's
	/// attack boost becomes the boss special-ability damage.
	/// </summary>
	public void EnemyWeaknessExposed(bool canAttack){
		if(!canAttack){
			enemyFinishedAttack = false;
		}else{
			bossCameraMove = true;
			
			originalCamRotation = fightCameraHolder.localEulerAngles;
		
			fightCameraHolder.DOMove(enemyAnimator.transform.position + new Vector3(0, 5.02f, -8.140001f), 0.5f).OnComplete(() => FinishedDoingBossZoomIn(1));
			playerAnimator.SetBool ("open_helmet", false);
			
			enemyAnimator.SetLayerWeight(3, 1);
			
			enemyAnimator.SetBool("helm is off", true);
			enemyAnimator.SetBool("helmet off", true);
			
			enemyAttackBoost = bossTileType.BossSpecialAbilityDamage;
			
			//ARMAGGON_VO_
			int randVO = UnityEngine.Random.Range(0, 2);
			
			if(randVO == 0){
				SaveController.Instance.PlayVoiceOver("armaggon_unmasked", 100, 3, 1);
			}else{
				SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_unmask", 100, 3, 2);
			}
			
			AudioController.Play("sfx_armagon_helmetopens");
		}
	}
	
	public void ResetHelmetOffBool(){
		enemyAnimator.SetBool("helmet off", false);
	}
	
	public void FinishTakingHelmetOffEvent(){
		Debug.Log("takingHelmetOff is FALSE");
		enemyAnimator.SetBool("helmet off", false);
		takingHelmetOff = false;
	}
	
	/// <summary>
	/// canAttack is not read here. The helmet is flagged to close only while the enemy still has
	/// health.
	/// </summary>
	public void EnemyWeaknessCovered(bool canAttack){
		if(currentEnemyHealth > 0){
			shouldCloseHelmet = true;
		}
	}
	
	public void ResetHelmetOnBool(){
		enemyAnimator.SetBool("helmet on", false);
		enemyAnimator.SetBool("helm is off", false);
	}
	
	/// <summary>
	/// Weighting layer 3 back to 0 undoes what EnemyWeaknessExposed set up. puttingOnHelmet is
	/// cleared once the helmet animation ends.
	/// </summary>
	public void FinishedPuttingHelmetOn(){
		enemyAnimator.SetBool("helmet on", false);
		enemyAnimator.SetBool("helm is off", false);
		
		enemyAnimator.SetLayerWeight(3, 0);
		
		puttingOnHelmet = false;
		
		Debug.Log("puttingOnHelmet is FALSE");
	}
	
	
	/// <summary>
	/// Resets the missile timer before spawning. Missiles are placed at random offsets within ±1 on
	/// each axis around the spawn point, and each one gets the target and BossSpecialAbilityTime.
	/// Here the count excludes MaxSpecialAttackEffect, and when Min equals Max it is exactly Min.
	/// </summary>
	public void MakeDreggTiles(){
		dreggMissilesFired = true;
		dreggMissileTimer = 0;
		
		int missileCount = UnityEngine.Random.Range(boardInteraction.MinSpecialAttackEffect, boardInteraction.MaxSpecialAttackEffect);
		
		for(int i = 0; i < missileCount; i++){
			GameObject missile = Instantiate(bossTileType.BossProp);
			missile.transform.position = DreggMissileSpawn.position + new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f));
			
			missile.GetComponent<DreggMissile>().Init(DreggMissileTarget, bossTileType.BossSpecialAbilityTime);
			dreggMissiles.Add(missile);

		}
			bossCountdownText.gameObject.SetActive(true);
			didMakeBossProp = true;
	}
	
	/// <summary>
	/// Runs when the missiles hit. Each missile still in the list deals one ApplyDamage, so three
	/// live missiles mean three hits, and the list ends up empty.
	/// </summary>
	public void MissileExploded(){
		dreggMissilesFired = false;
		didMakeBossProp = false;
		
		AudioController.Play("sfx_lorddregg_missile_explode");
		
		while(dreggMissiles.Count > 0){	
			ApplyDamage(true, bossTileType.BossSpecialAbilityDamage);
			dreggMissiles.RemoveAt(0);
		}
		
		// The knockback runs only when the hero is neither attacking nor swapping. The hero is
		// pushed back one unit, then tweened to x = -2.4 after 0.2 s.
		if(!playerIsAttacking && !turtleSwaping){
			playerAnimator.SetBool("hit", true);
			playerHolder.DOLocalMoveX(playerHolder.localPosition.x - 1, 0.2f);
			playerHolder.DOLocalMoveX(-2.4f, 0.2f).SetDelay(0.2f);
		}
		
		gameplayManager.BossSpecialAbilityActive(false);
		StartCoroutine(FinishPlayerHit());
		StartCoroutine(AllowTurtleSwitching());
	}
	
	/// <summary>
	/// Acts only while animator layer 3 is fully weighted in and the boss is not dead. It releases
	/// the grab, moves the enemy holder one unit toward negative x, sets the tutorial flag, and
	/// stops the grab voice line.
	/// </summary>
	public void PushedZombieOff(){
		if(enemyAnimator.GetLayerWeight(3) == 1){
			if(!enemyAnimator.GetBool("boss_killed")){	
				SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_hug", 100, 3, 2);
				
				FinishedDoingBossZoomIn(1);
				
				gameplayManager.BossSpecialAbilityActive(false);
				
				SaveController.Instance.TutorialCaptainZombie = true;
				
				enemyHolder.transform.localPosition -= new Vector3(1, 0, 0);
				enemyAnimator.SetBool("boss_removed", true);
				playerAnimator.SetBool("zombie_ripped_off", true);
				
				bossDotActive = false;
				
				AudioController.Stop("vo_zombie_special");
			}
		}
	}

	
	
	/// <summary>
	/// A tagged Gun object takes priority: its first child's animator is put into "fire" and a shot
	/// particle is spawned that lasts 2 s. Without a Gun, only a Vreen enemy gets a laser, which
	/// flies to the shield in 0.1 s and destroys itself.
	/// </summary>
	public void ShowMuzzleFlash(){
		muzzleFlash.SetActive(true);
		
		if(GameObject.FindGameObjectWithTag("Gun") != null){
			GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("unfold", false);
			GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("fold", false);
			GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("fire", true);
			
			GameObject particle = Instantiate(enemyShootingParticle);
			particle.transform.position = muzzleFlash.transform.position;
			
			Destroy(particle, 2);
		}else if(enemyList[0].Type == Enemy.EnemyType.Vreen){
			GameObject laser = (GameObject)Instantiate(Resources.Load("VreenLaser"));
			
			laser.transform.position = muzzleFlash.transform.position;
			laser.transform.DOMove(shieldParticle.transform.position, 0.1f).SetEase(Ease.Linear).OnComplete(() => Destroy(laser));

			
		}
		
		StartCoroutine(StopMuzzleFlash());
	}
	
	/// <summary>
	/// Returns the TurtleData array itself, so changes made by callers affect this manager's data.
	/// </summary>
	public Turtle[] GetAllTurtleData(){
		return TurtleData;
	}
	
	
	/// <summary>
	/// Hides the flash 0.4 s after it appears and returns the gun animator to a neutral state.
	/// </summary>
	private IEnumerator StopMuzzleFlash(){
		yield return new WaitForSeconds(0.4f);
		
		if(GameObject.FindGameObjectWithTag("Gun") != null){
			GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("unfold", false);
			GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("fold", false);
			GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("fire", false);
		}
		
		muzzleFlash.SetActive(false);
	}
	
	/// <summary>
	/// Kills running tweens before setting scale and position. Without that, a tween such as
	/// TweenZombieBossBackToNormal's could overwrite the reset. The 3.6 scale and z of 1.5 match
	/// that tween's targets.
	/// </summary>
	public void BossFinishedRipOff(){
		if(enemyAnimator.GetLayerWeight(3) == 1){
			enemyAnimator.transform.DOKill();
			enemyHolder.transform.DOKill();
			
			enemyAnimator.transform.localScale = new Vector3(3.6f, 3.6f, 3.6f);
			enemyHolder.transform.localPosition = new Vector3(enemyStartingX, enemyHolder.transform.localPosition.y, 1.5f);
			
			enemyAnimator.SetLayerWeight(3, 0);
			Debug.Log ("enemyIsAttacking is FALSE");
			enemyFinishedAttack = true;
			enemyIsAttacking = false;
		}
	}

	/// <summary>
	/// Runs the same reset as BossFinishedRipOff but without the layer check. It also clears player
	/// layer 2 and the damage-over-time flag, and sets player health to 0.
	/// </summary>
	public void BossFinishedTurtleKill(){
		Debug.LogError("BossFinishedTurtleKill");
		Debug.Log ("enemyIsAttacking is FALSE");
		gameplayManager.BossSpecialAbilityActive(false);
		AudioController.Stop("vo_zombie_special");
		
		enemyAnimator.transform.DOKill();
		enemyHolder.transform.DOKill();
		
		enemyAnimator.transform.localScale = new Vector3(3.6f, 3.6f, 3.6f);
		enemyHolder.transform.localPosition = new Vector3(enemyStartingX, enemyHolder.transform.localPosition.y, 1.5f);
		
		enemyAnimator.SetLayerWeight(3, 0);
		playerAnimator.SetLayerWeight(2, 0);
		enemyFinishedAttack = true;
		bossDotActive = false;
		enemyIsAttacking = false;
		currentPlayerHealth = 0;
	}
	
	public void TweenZombieBossBackToNormal(){
		if(bossTileType != null && bossTileType.BossFightType == BossTileType.BossType.BearHug){
			Debug.LogError ("TweenZombieBossBackToNormal");
			enemyAnimator.transform.DOScale(new Vector3(3.6f, 3.6f, 3.6f), 0.3f);
			enemyHolder.transform.DOLocalMove(new Vector3(enemyStartingX, enemyHolder.transform.localPosition.y, 1.5f), 0.3f);
		}
	}
	
	public void ApplyZombieBossHoldDamage(){
		GameObject particle = Instantiate(zombieCaptainHitParticle);
		particle.transform.position = enemyAnimator.transform.position + new Vector3(-6, 2, 0f);
		
		Destroy(particle, 2);
		
		ApplyDamage(true, bossTileType.BossSpecialAbilityDamage);
	}
	
	/// <summary>
	/// Passes the accumulated damageToIcicle to the Icicle on the boss prop's first child.
	/// </summary>
	public void BreakIcicle(){
		currentBossProp.transform.GetChild(0).GetComponent<Icicle>().BreakIcicle(this, damageToIcicle);
	}
	
	/// <summary>
	/// Percentage runs from 0 to 1, and Mathf.Lerp clamps it. For example, 0.5 gives a door
	/// distance of 3.625 from centre. At 1 or above, the doors shut at 2.5, their children drop to
	/// y = -5, and the prop lifts to y = 10 after 2 s.
	/// </summary>
	public void CloseZombieDoor(float percentage){
		float distance = Mathf.Lerp(4f, 3.25f, percentage);
		
		if(percentage >= 1){
			distance = 2.5f;
			
			for(int i = 0; i < currentBossProp.transform.Find("LeftDoor").childCount; i++){
				currentBossProp.transform.Find("LeftDoor").GetChild(i).DOLocalMoveY(-5f, 1f);
			}
			
			for(int i = 0; i < currentBossProp.transform.Find("RightDoor").childCount; i++){
				currentBossProp.transform.Find("RightDoor").GetChild(i).DOLocalMoveY(-5f, 1f);
			}
			
		}
		if(percentage < 1){
			SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_closedoor",100, 3, 2);
			AudioController.Play("sfx_close_door");
			StartCoroutine(flashDoorsWhite());
			
			currentBossProp.transform.Find("LeftDoor").DOLocalMoveX(-distance, 0.5f);
			currentBossProp.transform.Find("RightDoor").DOLocalMoveX(distance, 0.5f);
		}else{
			SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_closedoor_end",100, 3, 3);
			AudioController.Play("sfx_close_door_final");
			
			currentBossProp.transform.Find("LeftDoor").DOLocalMoveX(-distance, 1f);
			currentBossProp.transform.Find("RightDoor").DOLocalMoveX(distance, 1f);
			
			currentBossProp.transform.DOMoveY(10f, 0.5f).SetEase(Ease.OutElastic, 0, 0.5f).SetDelay(2f);
			
		}
	}
	
	/// <summary>
	/// Three white flashes of 0.1 s each, for 0.6 s in all. Both doors are restored to the material
	/// read from LeftDoor.
	/// </summary>
	private IEnumerator flashDoorsWhite(){
		Material originalMaterial = currentBossProp.transform.Find("LeftDoor").GetComponent<Renderer>().material;
		Material whiteMaterial = gameplayManager.getWhiteDoorMaterial();
		
		currentBossProp.transform.Find("LeftDoor").GetComponent<Renderer>().material = whiteMaterial;
		currentBossProp.transform.Find("RightDoor").GetComponent<Renderer>().material = whiteMaterial;
		
		yield return new WaitForSeconds(0.1f);
		
		currentBossProp.transform.Find("LeftDoor").GetComponent<Renderer>().material = originalMaterial;
		currentBossProp.transform.Find("RightDoor").GetComponent<Renderer>().material = originalMaterial;
		
		yield return new WaitForSeconds(0.1f);
		
		currentBossProp.transform.Find("LeftDoor").GetComponent<Renderer>().material = whiteMaterial;
		currentBossProp.transform.Find("RightDoor").GetComponent<Renderer>().material = whiteMaterial;
		
		yield return new WaitForSeconds(0.1f);
		
		currentBossProp.transform.Find("LeftDoor").GetComponent<Renderer>().material = originalMaterial;
		currentBossProp.transform.Find("RightDoor").GetComponent<Renderer>().material = originalMaterial;
		
		yield return new WaitForSeconds(0.1f);
		
		currentBossProp.transform.Find("LeftDoor").GetComponent<Renderer>().material = whiteMaterial;
		currentBossProp.transform.Find("RightDoor").GetComponent<Renderer>().material = whiteMaterial;

		yield return new WaitForSeconds(0.1f);
		
		currentBossProp.transform.Find("LeftDoor").GetComponent<Renderer>().material = originalMaterial;
		currentBossProp.transform.Find("RightDoor").GetComponent<Renderer>().material = originalMaterial;
	}
		
		/// <summary>
		/// Used when the missiles are shot down rather than landing. Every missile is blown up and
		/// removed with no damage dealt, and the voice line plays only if any were left.
		/// </summary>
		public void DestroyedMissile(){
			
			AudioController.Play("sfx_lorddregg_missile_explode");
			
			if(dreggMissiles.Count > 0){
				SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_missile",100, 3, 2);
			}
			
			while(dreggMissiles.Count > 0){
				Debug.Log ("My current number of missiles is: " + dreggMissiles.Count);
				dreggMissiles[0].GetComponent<DreggMissile>().BlowUpMissile();
				dreggMissiles.RemoveAt(0);
			}
			dreggMissilesFired = false;
			didMakeBossProp = false;
			
			bossCountdownText.gameObject.SetActive(false);
			
			gameplayManager.BossSpecialAbilityActive(false);
			StartCoroutine(AllowTurtleSwitching());
		}
	
	public bool BossDotActive{
		get { return bossDotActive; }
	}
	
	public void SalCommanderStartLaser(){
		if(salCommander != null){
			muzzleFlash.SetActive(true);
			AudioController.Play("sfx_salcommander_laser");
		}
	}
	
	public void SalCommanderFinishedLaser(){
		if(salCommander != null){
			muzzleFlash.SetActive(false);
			AudioController.Stop("sfx_salcommander_laser");
		}
	}
	
	public void FinishSalCommander(){
		Destroy(salCommander);
		salCommander = null;
		
		if(queuedSalCommanders.Count > 0){
			Debug.Log("Summonded queued sal commander");
			StartCoroutine(SummonSalCommander(queuedSalCommanders[0]));
			queuedSalCommanders.RemoveAt(0);
		}
	}
	
	/// <summary>
	/// While no helper exists, amount is added to the icicle damage and a helper is spawned. The
	/// helper is parented under supportPlayerHolder and then placed at world origin. After one
	/// second it breaks an icicle and the damage resets to 0. If a helper already exists, amount is
	/// queued for FinishSalCommander.
	/// </summary>
	public IEnumerator SummonSalCommander(int amount){
		if(salCommander == null){
			damageToIcicle += amount;
			Debug.Log ("SummonSalCommander: " + damageToIcicle);
			salCommander = Instantiate(salCommanderPrefab);
			
			salCommander.GetComponent<Animator>().SetLayerWeight(3, 1);
			
			salCommander.transform.parent = supportPlayerHolder;
			salCommander.transform.position = Vector3.zero;
			
			// Expects an object tagged MuzzleFlash to exist once the helper is spawned, because
			// SetActive is called on the result without a check.
			muzzleFlash = GameObject.FindGameObjectWithTag("MuzzleFlash");
			muzzleFlash.SetActive(false);
						
			yield return new WaitForSeconds(1);
						
			BreakIcicle();
			damageToIcicle = 0;
		}else{
			queuedSalCommanders.Add(amount);
		}
	}
	
	public void StartDoingIcicleSlowmo(){
		StartCoroutine(FinishDoingIcicleSlowmo());
	}
	
	/// <summary>
	/// Waits 0.5 s, then sets finalTakedown before starting the player takedown slow motion.
	/// </summary>
	private IEnumerator FinishDoingIcicleSlowmo(){
		yield return new WaitForSeconds(0.5f);
		
		finalTakedown = true;
		StartPlayerTakedownSlow();
	}
	
	/// <summary>
	/// The leftover is floored at 0 and becomes the next icicle's damage. The drop damage is scaled
	/// by 200, so 0.5 becomes 100. A leftover of 3 or more calls in a helper with amount 0, so that
	/// leftover alone breaks the next icicle.
	/// </summary>
	public void DroppedIcicle(int id, float damage, int leftOver){
		damageToIcicle = Mathf.Max(0, leftOver);
		
		Debug.Log ("DroppedIcicle: " + damageToIcicle);
		ApplyDamage(false, (damage * 200f));
		StartCoroutine(FinishDroppingIcicle());
		
		if(damageToIcicle >= 3){
			StartCoroutine(SummonSalCommander(0));
		}
	}

}

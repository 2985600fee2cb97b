/*
 * Handles the fight's health and turn state. Matches queue attacks or build a shield capped at 15%
 * of max player health, and heals raise player health. ApplyDamage lowers player or enemy health,
 * tweens the bars, plays hit sounds chosen by level number, and handles deaths. A player death
 * either ends the run or, on a boss level with another unlocked turtle still alive, starts a swap
 * timer. An enemy death either calls game over or starts DoEnemyJumpIn, which spawns the next
 * enemy and runs FinishEnemyJumpIn. Shared flags such as enemyOnLastAttack, waitingOnTurtleDeath,
 * bossDotActive and enemyJumpingIn decide which calls take effect.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using System;

public partial class FightManager : BaseManager {

    /// <summary>
    /// Turns a board match into a QueuedAttack and appends it to queuedAttacks. While bossDotActive
    /// is true the match is dropped and nothing is queued.
    /// </summary>
    public void QueueAttack(GameplayManager.MatchType matchType, int powerLevel, float dmg) {
        if(bossDotActive == false) {
            AttackType aType = AttackType.Punch;
            // Maps each MatchType to the AttackType of the same name. Any MatchType not listed
            // keeps the Punch default set above.
            switch (matchType) {
                case GameplayManager.MatchType.Punch:
                    aType = AttackType.Punch;
                    break;
                case GameplayManager.MatchType.Kick:
                    aType = AttackType.Kick;
                    break;
                case GameplayManager.MatchType.Weapon:
                    aType = AttackType.Weapon;
                    break;
                case GameplayManager.MatchType.Combo:
                    aType = AttackType.Combo;
                    break;
                case GameplayManager.MatchType.SupportDon:
                    aType = AttackType.SupportDon;
                    break;
                case GameplayManager.MatchType.SupportLeo:
                    aType = AttackType.SupportLeo;
                    break;
                case GameplayManager.MatchType.SupportMikey:
                    aType = AttackType.SupportMikey;
                    break;
                case GameplayManager.MatchType.SupportRaph:
                    aType = AttackType.SupportRaph;
                    break;
            }
            QueuedAttack attack = new QueuedAttack();
            attack.power = powerLevel;
            attack.type = aType;
            attack.damage = dmg;
            queuedAttacks.Add(attack);

            // first enemy should wait until player does a match
            if (firstLevel) {
                firstLevel = false;
                enemyFinishedAttack = true;
            }
        }
    }

    public void QueueBlock(float value) {
        // Shield gain is ignored during the enemy's last attack, while a turtle death is pending,
        // or while bossDotActive is set.
        if (enemyOnLastAttack == false && waitingOnTurtleDeath == false && bossDotActive == false) {
            // The shield is capped at 15% of max player health. For example, with max health 200
            // the cap is 30: a block of 12 added to 20 is clamped to 30 and fills the bar.
            float maxBlock = maxPlayerHealth * 0.15f;
            currentBlock += value;
            currentBlock = Mathf.Min(currentBlock, maxBlock);
            playerShieldBar.fillAmount = currentBlock / maxBlock;
            playerShieldDamageBar.fillAmount = playerShieldBar.fillAmount;
            // The shield colour has three tiers: full, at least half, and below half. The
            // max-shield voice line plays only when the cap is reached by a single gain of at
            // least a third of the cap, which is 10 of 30 in the example above.
            if (currentBlock >= maxBlock) {
                UpdateShieldColor(255, 255);
                if (value >= maxBlock / 3) {
                    SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_maxshield", 100, 1, 1);
                }
            }
            else if (currentBlock >= maxBlock / 2) {
                UpdateShieldColor(170, 170);
            }
            else {
                UpdateShieldColor(85, 85);
            }
        }
    }

    public void HealPlayer(float value) {
        // Unlike QueueBlock, healing is not blocked by bossDotActive. It is still ignored during
        // the enemy's last attack and while a turtle death is pending.
        if (enemyOnLastAttack == false && waitingOnTurtleDeath == false) {
            currentPlayerHealth += value;
            currentPlayerHealth = Mathf.Min(currentPlayerHealth, maxPlayerHealth);
            playerHealthBar.fillAmount = currentPlayerHealth / maxPlayerHealth;
            // The int cast truncates, so a health of 49.7 shows as "49/100".
            playerHealthText.text = ((int)currentPlayerHealth) + "/" + maxPlayerHealth;

            // The damage bar snaps straight to the new fill without a tween, so no trailing lag
            // remains after a heal.
            playerDamageBar.fillAmount = playerHealthBar.fillAmount;
            // Tier colours apply only off boss levels. On boss levels ApplyDamage gives the bar a
            // fixed per-turtle colour instead.
            if (isBossLevel == false) {
                if (playerHealthBar.fillAmount > 0.5F) {
                    playerHealthBar.color = healthBarColorHigh;
                }
                else if (playerHealthBar.fillAmount > 0.25F) {
                    playerHealthBar.color = healthBarColorMedium;
                }
                else {
                    playerHealthBar.color = healthBarColorLow;
                }
            }
        }
    }

    public void ApplyDamage(bool isPlayer, float amount) {
        // lastDamageTime is stamped on every call, even when the player is invincible and no
        // damage is applied.
        lastDamageTime = Time.time;
        if (isPlayer && SaveController.Instance.PlayerInvincible == false)
        {
			// shield
			bool useBlockColors = false;
			// Local aliases for the player's bar and text. Everything below reads and writes
			// through these names.
			Image playerBar = playerHealthBar;
			TextMeshProUGUI playerText = playerHealthText;
			float dmg = amount;
            // The shield soaks damage first. dmg is what passes through to health, and the shield
            // loses the full hit amount. Example with maxBlock 15: block 10 and a hit of 25 give
            // dmg 15 and block 0; block 10 and a hit of 6 give dmg 0 and block 4.
            if (currentBlock > 0 && enemyOnLastAttack == false) {
                float maxBlock = maxPlayerHealth * 0.15f;
                dmg -= currentBlock;
                dmg = Mathf.Max(dmg, 0);
                currentBlock -= amount;
                currentBlock = Mathf.Max(currentBlock, 0);
                playerShieldBar.fillAmount = (currentBlock / maxBlock);
                // The shield's damage bar eases down to the new shield fill over one second,
                // leaving a visible trail.
                DOTween.To(() => playerShieldDamageBar.fillAmount, x => playerShieldDamageBar.fillAmount = x, playerShieldBar.fillAmount, 1.0f);
                if (currentBlock > maxBlock) {
                    useBlockColors = true;
                    UpdateShieldColor(255, 255);
                } else if (currentBlock > maxBlock * 0.5f) {
                    useBlockColors = true;
                    UpdateShieldColor(170, 170);
                } else if (currentBlock > 0) {
                    useBlockColors = true;
                    UpdateShieldColor(85, 85);
                } else {
                    UpdateShieldColor(0, 0);
                }
            } else if (currentBlock > 0 && enemyOnLastAttack == true) {
                currentBlock = 0;
                currentBlock = Mathf.Max(currentBlock, 0);
                playerShieldBar.fillAmount = (currentBlock / 10);
                DOTween.To(() => playerShieldDamageBar.fillAmount, x => playerShieldDamageBar.fillAmount = x, playerShieldBar.fillAmount, 1.0f);
                UpdateShieldColor(0, 0);
            }

			// player health
			currentPlayerHealth -= dmg;
			// Health is clamped at 0. A value strictly between 0 and 1 is raised to 1, so a
			// surviving player never displays "0" after the int cast.
			if(currentPlayerHealth < 0) {
				currentPlayerHealth = 0;
			}
			if(currentPlayerHealth > 0 && currentPlayerHealth < 1) {
				currentPlayerHealth = 1;
			}
			playerBar.fillAmount = currentPlayerHealth / maxPlayerHealth;;
			playerText.text = ((int)currentPlayerHealth) + "/" + maxPlayerHealth;

            // A running strobe is completed first, so the bar is back at its tier colour before
            // the new tier is read and set.
            if (playerHealthBarStrobe != null)
                playerHealthBarStrobe.Kill(true);
            // Only a drop into the low tier from medium or high recolours the bar and plays the
            // low-health voice line. Later hits while already low leave the colour alone, so the
            // line plays once per drop.
            if (isBossLevel == false) {
                // update health bar
                if (playerBar.fillAmount > 0.5F) {
                    playerBar.color = healthBarColorHigh;
                }
                else if (playerBar.fillAmount > 0.25F) {
                    playerBar.color = healthBarColorMedium;
                }
                else if (playerBar.color == healthBarColorMedium || playerBar.color == healthBarColorHigh) {
                    playerBar.color = healthBarColorLow;
                    SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_low", 100, 1, 1);
                }
            } else {
                // Boss levels use one fixed bar colour per turtle name. A name not listed keeps
                // the current colour.
                switch (currentTurtle.TurtleName) {
                    case "Leonardo":
                        playerBar.color = new Color32(6, 151, 236, 255);
                        break;
                    case "Raphael":
                        playerBar.color = new Color32(235, 4, 2, 255);
                        break;
                    case "Donatello":
                        playerBar.color = new Color32(168, 11, 242, 255);
                        break;
                    case "Michelangelo":
                        playerBar.color = new Color32(233, 130, 0, 255);
                        break;
                }
            }

            // The camera shakes on every player hit that leaves less than a quarter of max health.
            if (playerBar.fillAmount < 0.25f) {
                ShakeCamera();
            }

            // The damage bar takes the bar's current colour at half alpha, then eases down to the
            // new fill over one second.
            playerDamageBar.color = new Color(playerBar.color.r, playerBar.color.g, playerBar.color.b, 0.5f);

            DOTween.To(() => playerDamageBar.fillAmount, x => playerDamageBar.fillAmount = x, playerBar.fillAmount, 1.0f);

            // The red strobe runs only when the shield was not left holding a value. It is stored
            // so the next hit can complete it before reading the tier colour.
            if (!useBlockColors) {
                playerHealthBarStrobe = DOTween.To(() => playerBar.color, x => playerBar.color = x, new Color(1f, 0f, 0f, 1f), 0.125f).SetLoops(4, LoopType.Yoyo).SetEase(Ease.Linear);
            }

            // On a boss level the fallen turtle's health (0) is written to allTurtleCurrentHealth
            // first. The run counts as final only if no other unlocked turtle in that dictionary
            // has health above 0.
            if (currentPlayerHealth <= 0) { // player will die
                bool final = true;
                if (isBossLevel) {
                    allTurtleCurrentHealth[currentTurtle.TurtleName] = currentPlayerHealth;

                    foreach (KeyValuePair<string, float> p in allTurtleCurrentHealth) {
                        if (p.Value > 0 && LockedTurtles.Contains(p.Key) == false) {
                            final = false;
                            break;
                        }
                    }
                }

                // Shifting stops for both sides and the camera starts its turtle-death move in
                // every death case, whether the run ends or a swap follows.
                playerCanShift = false;
                enemyCanShift = false;
                turtleDeathCameraMove = true;

                // A final death plays the defeat particle and sound and marks the player dead. The
                // lose screen is not opened here; PlayerNotRevived leads to it through
                // WaitForLoseScreen.
                if (isBossLevel == false || final == true) {
                    fightCamera.Find("TempLoseParticle").particleSystem.Play();
                    AudioController.Play("sfx_turtle_defeat_stars_explosion");
                    playerAnimator.SetBool("dead", true);
                    waitingOnTurtleDeath = true;
                    enemyAnimator.SetBool("takedown", false);
                    playerParticleHitParent.GetChild(1).gameObject.SetActive(true);
                    StartCoroutine(DestroyDefeatedCharacter(playerAnimator));
                }
                else {
                    // A non-final death hides this turtle's health bar and starts turtleSwapTimer.
                    // When the boss effect is active, the boss zoom is finished first and
                    // slump/boss-killed animations are used in place of the plain death animation.
                    if (bossDotActive == true) {
                        FinishedDoingBossZoomIn(1.0f);
                        playerAnimator.SetBool("zombie_slump", true);
                        enemyAnimator.SetBool("boss_killed", true);
                        turtleDidDie = true;
                        playerBar.transform.parent.gameObject.SetActive(false);
                        turtleSwapTimer = turtleSwapTime;
                        waitingOnTurtleDeath = true;
                        StartCoroutine(DestroyDefeatedCharacter(playerAnimator));
                    }
                    else {
                        turtleDidDie = true;
                        playerAnimator.SetBool("dead", true);
                        playerBar.transform.parent.gameObject.SetActive(false);
                        turtleSwapTimer = turtleSwapTime;
                        waitingOnTurtleDeath = true;
                        StartCoroutine(DestroyDefeatedCharacter(playerAnimator));
                    }
                }
            }
            else if(!useBlockColors) {
                if (playerFlashingBarTween != null) {
                    playerFlashingBarTween.Kill();
                }
                if (!playerFlashingBar.IsActive()) {
                    playerFlashingBar.enabled = true;
                }

                playerFlashingBar.color = new Color(1f, 0f, 0f, 0f);

                if (currentPlayerHealth / maxPlayerHealth >= 0.2f) {
                    DOTween.To(() => playerFlashingBar.color, x => playerFlashingBar.color = x, new Color(1f, 0f, 0f, 1f), 0.25f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);
                }
                else {
                    playerFlashingBarTween = DOTween.To(() => playerFlashingBar.color, x => playerFlashingBar.color = x, new Color(1f, 0f, 0f, 1f), 0.25f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.Linear);
                }
            }
        }
		else if (isPlayer == false)
		{
			// decide whether the turtle or the enemy voices the hit
			int voiceOverType = UnityEngine.Random.Range(0,3);

			// damage enemy screen sounds
			if(ScreenManager.Instance.LastLevelSelected != 12 && ScreenManager.Instance.LastLevelSelected < 37)
			{
                AudioController.Play("sfx_enemy_gets_hit_small");
                if (voiceOverType == 0) {
					SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_attack", 100, 0, 1);
                }
				else if(ScreenManager.Instance.LastLevelSelected < 12){
					SaveController.Instance.PlayVoiceOver("alien_hit", 100, 0, 1);
				}
				else{
					SaveController.Instance.PlayVoiceOver("zombie_hit", 100, 0, 1);
				}
			}
			
			if(ScreenManager.Instance.LastLevelSelected == 12 || (ScreenManager.Instance.LastLevelSelected > 72 && ScreenManager.Instance.LastLevelSelected!= 84 && ScreenManager.Instance.LastLevelSelected!= 96))
			{
                AudioController.Play("sfx_enemy_gets_hit_med");
                if (voiceOverType == 0) {
                    SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_attack", 100, 0, 1);
                } else {
                    SaveController.Instance.PlayVoiceOver("vreen_hit", 100, 0, 1);
                }
			}
			
			if(ScreenManager.Instance.LastLevelSelected > 36 && ScreenManager.Instance.LastLevelSelected<73 && ScreenManager.Instance.LastLevelSelected != 60)
			{
                AudioController.Play("sfx_enemy_gets_hit_big");
                if (voiceOverType == 0) {
                    SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_attack", 100, 0, 1);
                }
				else if(ScreenManager.Instance.LastLevelSelected < 60 && ScreenManager.Instance.LastLevelSelected!= 48){
					SaveController.Instance.PlayVoiceOver("icedragon_hit", 100, 0, 1);
				} else if(ScreenManager.Instance.LastLevelSelected == 48){
					SaveController.Instance.PlayVoiceOver("salcommander_hit", 100, 0, 1);
				} else if(ScreenManager.Instance.LastLevelSelected < 72){
					SaveController.Instance.PlayVoiceOver("triceraton_hit", 100, 0, 1);
				} else {
					SaveController.Instance.PlayVoiceOver("mozar_hit", 100, 0, 1);
				}
			}

			if(ScreenManager.Instance.LastLevelSelected == 60)
			{
				AudioController.Play("sfx_opponent_hugehitv9");
                if (voiceOverType == 0) {
                    SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_attack", 100, 0, 1);
                }
				else{
					SaveController.Instance.PlayVoiceOver("icedragon_hit", 100, 0, 1);
				}
			}

			if(ScreenManager.Instance.LastLevelSelected == 84)
			{
				// A hit of 1 or less here plays a no-damage sound and the turtle's line with 35 in
				// place of 100 as the second argument. Larger hits use the huge-hit sound.
				if(amount<=1){
					AudioController.Play("sfx_armagon_hitnodamage");
					SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_attack", 35, 0, 1);
				} else {
					AudioController.Play("sfx_opponent_hugehitv9");
                    if (voiceOverType == 0) {
                        SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_attack", 100, 0, 1);
                    } else {
                        SaveController.Instance.PlayVoiceOver("armaggon_hit", 100, 0, 1);
                    }
				}
			}

			if(ScreenManager.Instance.LastLevelSelected == 96){
				AudioController.Play("sfx_enemy_gets_hit_big");
                if (voiceOverType == 0) {
                    SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_attack", 100, 0, 1);
                } else {
                    SaveController.Instance.PlayVoiceOver("dregg_hit", 100, 0, 1);
                }
			}
			
			// enemy health bar
			currentEnemyHealth -= amount;
			// Same clamp as the player: below 0 becomes 0 and a value inside (0, 1) becomes 1. The
			// text rounds up with CeilToInt.
			if(currentEnemyHealth < 0) {
				currentEnemyHealth = 0;
			}
			if(currentEnemyHealth > 0 && currentEnemyHealth < 1) {
				currentEnemyHealth = 1;
			}
			enemyHealthBar.fillAmount = currentEnemyHealth / maxEnemyHealth;
			enemyHealthText.text = Mathf.CeilToInt(currentEnemyHealth) + "/" + maxEnemyHealth;
			// Running enemy tweens are killed without completing because the tier colour is
			// assigned right after.
			if (enemyHealthBarStrobe != null)
				enemyHealthBarStrobe.Kill();
			if (enemyHealthBarFlash != null)
				enemyHealthBarFlash.Kill();
			if (enemyHealthBar.fillAmount > 0.5F) {
				enemyHealthBar.color = healthBarColorHigh;
			}
			else if (enemyHealthBar.fillAmount > 0.25F) {
				enemyHealthBar.color = healthBarColorMedium;
			}
			else {
				enemyHealthBar.color = healthBarColorLow;
			}

			// The damage bar takes the tier colour at half alpha and trails the health bar over
			// one second. The bar then strobes red, and the flashing overlay pulses once.
			enemyDamageBar.color = new Color(enemyHealthBar.color.r, enemyHealthBar.color.g, enemyHealthBar.color.b, 0.5f);
			DOTween.To(() => enemyDamageBar.fillAmount, x => enemyDamageBar.fillAmount = x, enemyHealthBar.fillAmount, 1.0f);
			enemyHealthBarStrobe = DOTween.To(() => enemyHealthBar.color, x => enemyHealthBar.color = x, new Color(1f, 0f, 0f, 1f), 0.125f).SetLoops(4, LoopType.Yoyo).SetEase(Ease.Linear);

			// strobe flash bar
			enemyFlashingBar.color = new Color(1f, 0f, 0f, 0f);
			enemyHealthBarFlash = DOTween.To(() => enemyFlashingBar.color, x => enemyFlashingBar.color = x, new Color(1f, 0f, 0f, 1f), 0.25f).SetLoops(2, LoopType.Yoyo).SetEase(Ease.Linear);

			// enemy takes damage
			if (currentEnemyHealth <= 0) { // enemy will die
                // The defeat counter is incremented before any check, so it counts every enemy
                // health drop to 0 that reaches this branch.
                ScreenManager.Instance.CurrentEnemiesDefeated += 1;

                playerCanShift = false;
                enemyCanShift = false;
                StopCoroutine("PlayWarningSound");
                enemyAnimator.SetBool("special", false);
                
                // In CloseDoor boss fights the list is left untouched, so enemies are drawn from
                // it at random. Otherwise the front enemy is removed, unless a replacement is
                // still jumping in.
                if(bossTileType == null || bossTileType.BossFightType != BossTileType.BossType.CloseDoor) {
                    if (enemyList.Count > 0 && enemyJumpingIn == false) {
                        enemyList.RemoveAt(0);
                    }
                }
                
                // The fight ends when the list is empty, or in a CloseDoor fight without
                // infiniteEnemies. GameOver(true) is called only if slowForFinalTakeDown is set
                // and the boss type is not Escape.
                if (enemyList.Count == 0 || (bossTileType != null && bossTileType.BossFightType == BossTileType.BossType.CloseDoor && infiniteEnemies == false)) { // last enemy to die
                    if (slowForFinalTakeDown == true) {
                        if (bossTileType == null || bossTileType.BossFightType != BossTileType.BossType.Escape) {
                            gameplayManager.HideMatches();
                            gameplayManager.GameOver(true, 0f);
                        }
                    }
                }
                else if (enemyJumpingIn == false) {
                    enemyDeathCameraMove = true;
                    Debug.Log("I AM SWITCHING ENEMIES");
                    enemyJumpingIn = true;
                    StartCoroutine(DestroyDefeatedCharacter(enemyAnimator));
                    StartCoroutine(DoEnemyJumpIn());
                }
			}
        }
    }

    public void PlayerNotRevived() {
        StartCoroutine(WaitForLoseScreen());
    }

    private IEnumerator WaitForLoseScreen() {
        // The very short wait defers the lose screen until after the current frame's work, instead
        // of calling GameOver inside PlayerNotRevived.
        yield return new WaitForSeconds(0.0001f);
        gameplayManager.HideMatches();
        // The loss passes the enemy's remaining health fraction. For example, 30 of 120 left gives
        // 0.25.
        gameplayManager.GameOver(false, currentEnemyHealth / maxEnemyHealth);

        // With no upgrades at all a single "none" content request is sent. Otherwise one request
        // is sent for each of shield, punch and kick still at level 0.
        if (currentTurtle.currentKickLevel == 0 && currentTurtle.currentPunchLevel == 0 && currentTurtle.currentShieldLevel == 0) {
            Upsight.sendContentRequest("game_fail_upgrades_none", false, true, null);
        } else {
            if (currentTurtle.currentShieldLevel == 0) {
                Upsight.sendContentRequest("game_fail_upgrades_notshield", false, true, null);
            }
            if (currentTurtle.currentPunchLevel == 0) {
                Upsight.sendContentRequest("game_fail_upgrades_notpunch", false, true, null);
            }
            if (currentTurtle.currentKickLevel == 0) {
                Upsight.sendContentRequest("game_fail_upgrades_notkick", false, true, null);
            }
        }
    }

    private IEnumerator DoEnemyJumpIn() {
        // The one-second wait lets the defeated enemy's death play before the replacement appears.
        yield return new WaitForSeconds(1.0f);
        int index = 0;
        // Index 0 is the front of enemyList, which ApplyDamage has already trimmed. CloseDoor
        // fights keep the full list and pick at random. Either way the list must not be empty
        // here.
        if (bossTileType != null && bossTileType.BossFightType == BossTileType.BossType.CloseDoor) {
            index = UnityEngine.Random.Range(0, enemyList.Count);
        }

        if (numberOfEnemiesLeft != null) {
            // Shows which enemy number this is. For example, with 5 total and 4 left in the list
            // it reads "2/5".
            numberOfEnemiesLeft.text = (totalEnemies - enemyList.Count + 1) + "/" + totalEnemies;
        }
        // The dying enemy is detached from enemyHolder and kept in currentlyDyingEnemy before
        // enemyAnimator is pointed at the new prefab.
        currentlyDyingEnemy = enemyAnimator.gameObject;
        enemyAnimator.gameObject.transform.parent = null;
        GameObject enemyPrefab = Instantiate(enemyList[index].GameplayPrefab);
        // The board-hit particle is loaded by enemy type, and SetEnemyBoardHitParticle receives it
        // when it is ready.
        RemotePackageManager.Load("BoardHit_" + enemyList[index].Type.ToString()).Get<GameObject>(SetEnemyBoardHitParticle);
        enemyPrefab.transform.parent = enemyHolder;
        enemyPrefab.transform.localPosition = Vector3.zero;
        enemyAnimator = enemyPrefab.GetComponent<Animator>();
        enemyAnimator.SetBool("stationary", false);
        enemyAnimator.SetBool("jump in", true);
        enemyDashIndex = -1;
        enemyCanDoBoardInteract = enemyList[index].UseBoardInteraction;
        // enemyDashIndex ends as the index of the last layer named "Dash", or -1 if the new
        // animator has none.
        for (int i = 0; i < enemyAnimator.layerCount; i++) {
            if (enemyAnimator.GetLayerName(i) == "Dash") {
                enemyDashIndex = i;
            }
        }
        StartCoroutine(FinishEnemyJumpIn());

        // Set stat values (power levels and attack frequency)
        enemyPower = enemyList[index].Power;
        enemyWaitTime = enemyList[index].AttackRate;
        // The new enemy's first blow is rolled from its own power, as Init does for the first.
        currentEnemyDamage = UnityEngine.Random.Range(enemyPower[0], enemyPower[1] + 1) + enemyAttackBoost;

        // health
        currentEnemyHealth = enemyList[index].Shield;
        maxEnemyHealth = currentEnemyHealth;

        // The localisation key is the name with spaces removed and lower-cased. For example, "Foot
        // Soldier" becomes "footsoldier".
        string[] names = enemyList[index].EnemyName.Split(' ');
        string enemyName = string.Empty;
        for (int i = 0; i < names.Length; i++)
        {
            enemyName += names[i].ToLower();
        }
        enemyNameText.text = SaveController.Instance.GetLocalizedText(enemyName);
        enemyHealthBar.fillAmount = 1;
        enemyDamageBar.fillAmount = 1;
        enemyHealthText.text = maxEnemyHealth.ToString() + "/" + maxEnemyHealth;
        enemyHealthBar.color = healthBarColorHigh;

        // Vreen and Armaggon start at their own x offsets. Every other type uses 2.4.
        switch (enemyList[index].Type) {
            case Enemy.EnemyType.Vreen:
                enemyStartingX = 3.65f;
                break;
            case Enemy.EnemyType.Armaggon:
                enemyStartingX = 5f;
                break;
            default:
                enemyStartingX = 2.4f;
                break;
        }

        // The hit-particle parent and missile spawn point are moved onto the new animator, so
        // effects follow the current enemy.
        enemyParticleHitParent.transform.parent = enemyAnimator.transform;
        enemyParticleHitParent.transform.localPosition = new Vector3(-0.1875f, 0.309f, 0.02f);

        DreggMissileSpawn.transform.parent = enemyAnimator.transform;
        DreggMissileSpawn.transform.localPosition = new Vector3(-0.1875f, 0.309f, 0.02f);

        // Tagged effect objects are looked up again for the new enemy and hidden. If no object
        // carries the BossCharge tag, its fire partner is not touched.
        muzzleFlash = GameObject.FindGameObjectWithTag("MuzzleFlash");
        if(muzzleFlash != null) {
            muzzleFlash.SetActive(false);
        }

        bossChargeParticle = GameObject.FindGameObjectWithTag("BossCharge");
        bossChargeFireParticle = GameObject.FindGameObjectWithTag("BossChargeFire");
        if (bossChargeParticle != null) {
            bossChargeParticle.SetActive(false);
            bossChargeFireParticle.SetActive(false);
        }
    }

    /// <summary>
    /// Resets the enemy's attack state so the new enemy starts idle. It clears the "jump in" bool
    /// after 0.1 s and releases enemyJumpingIn 0.5 s later, about 1.6 s after the swap began.
    /// </summary>
    private IEnumerator FinishEnemyJumpIn() {
        enemyIsAttacking = false;
        enemyFinishedAttack = true;
        enemyVulnerable = false;

        yield return new WaitForSeconds(0.1f);

        enemyAnimator.SetBool("jump in", false);

        yield return new WaitForSeconds(0.5f);

        enemyJumpingIn = false;
    }
}

/*
 * Runs one fight's turn flow frame by frame as a set of shared boolean flags that Update, the
 * coroutines below and other FightManager members set and clear in turn. Update decides whether
 * the queued player attack or a follow-up action can start, then whether the enemy attacks, uses a
 * board special or uses a boss special, then advances the dizzy, combo, swap and boss countdown
 * timers, and finally moves the fight camera. Coroutines here end timed phases after a delay by
 * clearing a flag or an animator bool, for example ending a boss zoom or starting the charge
 * countdown. The shift setters and getters expose whether either fighter may move.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public partial class FightManager : BaseManager
{
	/// <summary>
	/// Per-frame fight state machine. Nothing runs once gameOver or paused is set. Each frame it starts
	/// the player's queued attack, then starts the enemy attack or boss special, then ticks the
	/// timers and finally moves the camera. Later blocks read flags that earlier blocks set in the
	/// same frame, so reordering them changes who acts first.
	/// </summary>
	private void Update()
	{
		if (!this.gameOver && !this.paused)
		{
			// Both clocks advance only while the fight is live. timeSinceLastSpecial is compared
			// with BossSpecialAbilityWaitTime when a boss special is being chosen.
			this.fightTime += Time.deltaTime;
			this.timeSinceLastSpecial += Time.deltaTime;
			// When no damage has been recorded for more than TIMETOFIXIMPOSSIBLEBUG seconds, every
			// turn flag is put back to neutral. Both sides are marked finished and neither can
			// attack, so the follow-up branch can grant playerCanAttack and the enemy wait timer
			// can run again. lastDamageTime is set to now, so the reset repeats at most once per
			// interval.
			if (Time.time - this.lastDamageTime > this.TIMETOFIXIMPOSSIBLEBUG && !this.paused && !this.bossChargingSpecial && ScreenManager.Instance.LastLevelSelected > 2)
			{
				this.lastDamageTime = Time.time;
				this.playerCanAttack = false;
				this.playerFinishedAttack = true;
				this.playerIsAttacking = false;
				this.enemyCanAttack = false;
				this.enemyFinishedAttack = true;
				this.enemyIsAttacking = false;
				this.enemyVulnerable = false;
				this.puttingOnHelmet = false;
				this.takingHelmetOff = false;
				this.turtleShouldDoUnmask = false;
				this.shouldDoGrenadeKick = false;
				this.turtleShouldDoChargeAttackCounter = false;
				this.waitingOnTurtleDeath = false;
				this.doingSupportAttack = false;
				this.enemyJumpingIn = false;
				this.turtleSwaping = false;
			}
			// Only queuedAttacks[0] is read in this block, and it is not removed here. A
			// vulnerable enemy can be hit even in the middle of its own attack.
			if (this.playerCanAttack && this.queuedAttacks.Count > 0 && (!this.enemyIsAttacking || this.enemyVulnerable) && !this.turtleSwaping && !this.enemyJumpingIn && !this.waitingOnTurtleDeath && !this.puttingOnHelmet && !this.takingHelmetOff)
			{
				Debug.Log("PLAYER IS ATTACKING");
				this.playerCanAttack = false;
				this.playerFinishedAttack = false;
				this.playerIsAttacking = true;
				// finalBlow means this hit ends the fight. The hit must drop enemy health to zero or
				// below, and this must be the last enemy or a CloseDoor boss without infinite
				// enemies. For example, health 10 against damage 12 on the last enemy sets it.
				bool finalBlow = this.currentEnemyHealth - this.queuedAttacks[0].damage <= 0f && (this.enemyList.Count <= 1 || (this.bossTileType != null && this.bossTileType.BossFightType == BossTileType.BossType.CloseDoor && !this.infiniteEnemies));
				// attackAnimation starts as the attack type name and becomes the animator bool name. It may
				// gain "weapon", a "mega " prefix or the enemy height prefix before it is set.
				string attackAnimation = this.queuedAttacks[0].type.ToString();
				// The sound name comes from the lowercased type name, for example Punch gives
				// "sfx_punch". Weapon adds the active turtle's name, and support types use their
				// own turtle's weapon sound.
				string attackSound = "sfx_" + attackAnimation.ToLower();
				if (this.queuedAttacks[0].type == FightManager.AttackType.Weapon)
				{
					attackSound = attackSound + "_" + this.playerTurtle.TurtleName.ToLower();
				}
				else if (this.queuedAttacks[0].type == FightManager.AttackType.Combo || this.queuedAttacks[0].type == FightManager.AttackType.Booyakasha)
				{
					attackSound = "sfx_punch";
				}
				else if (this.queuedAttacks[0].type > FightManager.AttackType.Booyakasha)
				{
					Turtle turtle = null;
					switch (this.queuedAttacks[0].type)
					{
					case FightManager.AttackType.SupportDon:
						turtle = this.TurtleData[2];
						break;
					case FightManager.AttackType.SupportLeo:
						turtle = this.TurtleData[0];
						break;
					case FightManager.AttackType.SupportMikey:
						turtle = this.TurtleData[3];
						break;
					case FightManager.AttackType.SupportRaph:
						turtle = this.TurtleData[1];
						break;
					}
					attackSound = "sfx_weapon_" + turtle.TurtleName.ToLower();
				}
				// Types after Booyakasha are played with the "weapon" animation and also start the
				// DoSupportAttack coroutine. Any running one is stopped first, so only one runs at
				// a time. The string form of StartCoroutine is required for StopCoroutine by name
				// to work.
				if (this.queuedAttacks[0].type > FightManager.AttackType.Booyakasha)
				{
					attackAnimation = "weapon";
					base.StopCoroutine("DoSupportAttack");
					base.StartCoroutine("DoSupportAttack", this.queuedAttacks[0].power);
				}
				// The "mega " prefix goes on hits stronger than GetStrongHit and on every support
				// attack. For example, a support attack ends as "mega weapon".
				if (this.queuedAttacks[0].power > this.gameplayManager.GetStrongHit() || this.queuedAttacks[0].type > FightManager.AttackType.Booyakasha)
				{
					attackAnimation = "mega " + attackAnimation.ToLower();
				}
				// pushInForWeaponAttack moves the camera 6 units closer in the framing code at the
				// end of Update. It is not set on a final blow, because the match camera is
				// switched off then.
				if (this.queuedAttacks[0].power > 0)
				{
					if (this.queuedAttacks[0].type == FightManager.AttackType.Weapon)
					{
						// The integer Range excludes its maximum, so this picks woosh1 to woosh4.
						int wooshNum = UnityEngine.Random.Range(0, 4) + 1;
						AudioController.Play("sfx_attack_woosh" + wooshNum);
						if (!finalBlow)
						{
							this.pushInForWeaponAttack = true;
						}
					}
				}
				// The height prefix is added after any "mega " prefix, so the name reads as
				// currentEnemyHeight, then "mega ", then the type.
				if (this.queuedAttacks[0].type < FightManager.AttackType.Punch)
				{
					int wooshNum = UnityEngine.Random.Range(0, 4) + 1;
					AudioController.Play("sfx_attack_woosh" + wooshNum);
					attackAnimation = this.currentEnemyHeight + attackAnimation;
				}
				// Both completion coroutines start before the takedown branch. FinishPlayerAttack
				// is skipped below only when attackAnimation became "takedown".
				base.StartCoroutine(this.FinishPlayerHit());
				// The bool name is lowercased, so mixed case in the prefixes doesn't matter.
				// Renaming to "takedown" further down only affects the check that decides whether
				// FinishPlayerAttack starts.
				this.playerAnimator.SetBool(attackAnimation.ToLower(), true);
				if (finalBlow)
				{
					// Setting finalTakedown stops any later enemy attack and freezes the camera
					// code at the end of Update. The charge layer (3) and its particle are
					// cleared, and a CloseDoor prop is hidden.
					attackAnimation = "takedown";
					UnityEngine.Debug.Log("Not going into mini KO");
					this.finalTakedown = true;
					if (this.bossTileType != null)
					{
						if (this.bossTileType.BossFightType == BossTileType.BossType.ChargeAttack)
						{
							this.enemyAnimator.SetLayerWeight(3, 0f);
							this.bossChargeParticle.SetActive(false);
						}
						if (this.bossTileType.BossFightType == BossTileType.BossType.CloseDoor)
						{
							this.currentBossProp.gameObject.SetActive(false);
						}
					}
					this.enemyAnimator.SetBool("special", false);
					// The canvas is found by name under the parent, so renaming "GameplayCanvas"
					// makes Find return null.
					base.transform.parent.Find("GameplayCanvas").gameObject.SetActive(false);
					this.MatchCamera.gameObject.SetActive(false);
					if (this.isBossLevel && this.bossTileType.BossFightType == BossTileType.BossType.Unlock)
					{
						SaveController.Instance.PlayVoiceOver("mozar_lose", 100, 4, 2f);
					}
					if (this.isBossLevel && this.bossTileType.BossFightType == BossTileType.BossType.Missiles)
					{
						SaveController.Instance.PlayVoiceOver("dregg_lose", 100, 4, 2f);
					}
				}
				else if (this.currentEnemyHealth - this.queuedAttacks[0].damage <= 0f && this.queuedAttacks[0].power <= this.gameplayManager.GetStrongHit() && this.queuedAttacks[0].type <= FightManager.AttackType.Booyakasha)
				{
					UnityEngine.Debug.Log("FightManager: Update: MiniKO");
				}
				// On a final blow, FinishPlayerAttack is skipped, so playerIsAttacking stays true
				// and blocks the enemy attack block.
				if (attackAnimation != "takedown")
				{
					base.StartCoroutine("FinishPlayerAttack");
				}
				else
				{
					this.playerCanShift = false;
					this.enemyCanShift = false;
				}
			}
			else if (this.playerFinishedAttack)
			{
				// After an attack finishes, at most one follow-up starts per frame, in priority
				// order: charge counter, grenade kick, unmask, turtle swap, then re-enabling
				// attacks. Each one clears playerFinishedAttack so it isn't repeated.
				if (this.turtleShouldDoChargeAttackCounter && !this.waitingOnTurtleDeath && !this.turtleSwaping && !this.enemyIsAttacking)
				{
					UnityEngine.Debug.Log("SHOULD DO SLIDE KICK");
					this.turtleShouldDoChargeAttackCounter = false;
					this.playerAnimator.SetBool("charge attack counter", true);
					this.playerFinishedAttack = false;
					// Clearing both enemy flags keeps the enemy wait timer stopped until whatever
					// ends the counter sets them again.
					this.enemyCanAttack = false;
					this.enemyFinishedAttack = false;
				}
				else if (this.shouldDoGrenadeKick && !this.waitingOnTurtleDeath && !this.turtleSwaping && !this.enemyIsAttacking)
				{
					this.shouldDoGrenadeKick = false;
					this.playerFinishedAttack = false;
					this.playerIsAttacking = true;
					this.enemyCanAttack = false;
					this.enemyFinishedAttack = false;
					this.StartKickingGrenade();
				}
				else if (this.turtleShouldDoUnmask && !this.waitingOnTurtleDeath && !this.enemyIsAttacking && !this.puttingOnHelmet && !this.takingHelmetOff && !this.turtleSwaping)
				{
					UnityEngine.Debug.Log("takingHelmetOff is TRUE");
					this.turtleShouldDoUnmask = false;
					this.takingHelmetOff = true;
					this.playerAnimator.SetBool("open_helmet", true);
					this.playerFinishedAttack = false;
					this.playerCanAttack = false;
				}
				else
				{
					// A swap is allowed when no special or pending death is active, or when both
					// are, which covers a turtle knocked out during a boss special.
					if (this.shouldSwapTurtle && !this.enemyIsAttacking && !this.enemyJumpingIn && ((!this.enemyPerformingSpecial && !this.waitingOnTurtleDeath) || (this.enemyPerformingSpecial && this.waitingOnTurtleDeath)))
					{
						this.shouldSwapTurtle = false;
						this.turtleSwaping = true;
						this.SwapTurtle();
					}
					else if (!this.playerCanAttack && !this.turtleSwaping)
					{
						UnityEngine.Debug.Log("playerCanAttack: TRUE");
						this.playerCanAttack = true;
					}
				}
			}
			else if (this.waitingOnTurtleDeath && (this.playerIsAttacking || this.playerCanAttack))
			{
				UnityEngine.Debug.Log("playerCanAttack: FALSE");
				this.playerIsAttacking = false;
				this.playerCanAttack = false;
				this.playerFinishedAttack = true;
			}
			// An enemy turn arriving while the boss is charging ends the charge and starts
			// AllowTurtleSwitching.
			if (this.enemyCanAttack && this.bossChargingSpecial)
			{
				this.bossChargingSpecial = false;
				base.StartCoroutine(this.AllowTurtleSwitching());
			}
			if (this.enemyCanAttack && !this.playerIsAttacking && !this.turtleSwaping && !this.waitingOnTurtleDeath && !this.doingSupportAttack && !this.puttingOnHelmet && !this.takingHelmetOff && !this.finalTakedown)
			{
				UnityEngine.Debug.Log("ENEMY IS ATTACKING");
				// The float Range includes both ends. enemyWaitTime[0] and enemyWaitTime[1] are
				// the lower and upper bounds for the next wait.
				this.currentEnemyWaitTime = UnityEngine.Random.Range(this.enemyWaitTime[0], this.enemyWaitTime[1]);
				this.enemyCanAttack = false;
				this.enemyFinishedAttack = false;
				this.enemyIsAttacking = true;
				this.enemyDidTelegraph = false;
				float value = UnityEngine.Random.value;
				// A boss special runs only when all of these hold: boss level, no prop made, value
				// at or below the activation percentage, and the wait time elapsed. For example,
				// with percentage 0.3, a roll of 0.2 and enough elapsed time, the special starts.
				// Any other case takes the normal path.
				if (!this.isBossLevel || this.didMakeBossProp || value > this.bossTileType.BossSpecialAbilityActivationPercentage || this.timeSinceLastSpecial < this.bossTileType.BossSpecialAbilityWaitTime)
				{
					value = UnityEngine.Random.value;
					// The board special makes the enemy vulnerable, so the player's attack
					// condition lets a queued hit interrupt it. The enemy holder's tweens are
					// killed first, and a new board wait is drawn between the min and max.
					if (this.shouldDoBoardSpecialAttack && this.enemyCanDoBoardInteract)
					{
						DOTween.Kill(this.enemyHolder, false);
						this.currentEnemyBoardWaitTime = UnityEngine.Random.Range(this.boardInteraction.MinBoardAttackSpecialWaitTime, this.boardInteraction.MaxBoardAttackSpecialWaitTime);
						this.shouldDoBoardSpecialAttack = false;
						this.playerCanShift = false;
						this.enemyCanShift = false;
						this.enemyVulnerable = true;
						this.enemyAnimator.SetBool("special", true);
						// Voice line by level band: below 12, 12 to 35, 36 to 59, 60 to 71, and 72
						// and above.
						if (ScreenManager.Instance.LastLevelSelected < 12)
						{
							SaveController.Instance.PlayVoiceOver("alien_interaction", 100, 2, 2f);
						}
						else if (ScreenManager.Instance.LastLevelSelected < 36)
						{
							SaveController.Instance.PlayVoiceOver("zombie_interaction", 100, 2, 2f);
						}
						else if (ScreenManager.Instance.LastLevelSelected < 60)
						{
							SaveController.Instance.PlayVoiceOver("icedragon_interaction", 100, 2, 2f);
						}
						else if (ScreenManager.Instance.LastLevelSelected < 72)
						{
							SaveController.Instance.PlayVoiceOver("triceraton_interaction", 100, 2, 2f);
						}
						else
						{
							SaveController.Instance.PlayVoiceOver("vreen_interaction", 100, 2, 2f);
						}
					}
					else
					{
						this.gameplayManager.EnemyAttack(this.currentEnemyDamage);
						// Block counts toward survival here. For example, health 5 plus block 3
						// minus damage 7 gives 1, so the enemy plays a normal attack animation.
						if (this.currentPlayerHealth + this.currentBlock - this.currentEnemyDamage > 0f)
						{
							value = UnityEngine.Random.value;
							// Non-Unlock fights split the roll into thirds: 0.66 and up is attack,
							// 0.33 and up is kick, anything lower is alt punch. Unlock bosses use
							// quarters and add attack4.
							if (!this.isBossLevel || this.bossTileType.BossFightType != BossTileType.BossType.Unlock)
							{
								if (value >= 0.66f)
								{
									this.enemyAnimator.SetBool("attack", true);
									// Levels below 12 set the alien gun flags. The vreen blaster
									// is set on level 12 and on levels 73 to 95 except 84.
									if (ScreenManager.Instance.LastLevelSelected < 12)
									{
										this.alienGun1 = true;
									}
								}
								else if (value >= 0.33f)
								{
									this.enemyAnimator.SetBool("kick", true);
									if (ScreenManager.Instance.LastLevelSelected < 12)
									{
										this.alienGun2 = true;
										this.alienGunCounter = 0;
									}
									if ((ScreenManager.Instance.LastLevelSelected > 72 && ScreenManager.Instance.LastLevelSelected < 96 && ScreenManager.Instance.LastLevelSelected != 84) || ScreenManager.Instance.LastLevelSelected == 12)
									{
										this.vreenBlaster = true;
									}
								}
								else
								{
									this.enemyAnimator.SetBool("alt punch", true);
								}
							}
							else if (value >= 0.75f)
							{
								this.enemyAnimator.SetBool("attack", true);
							}
							else if (value >= 0.5f)
							{
								this.enemyAnimator.SetBool("kick", true);
							}
							else if (value >= 0.25f)
							{
								this.enemyAnimator.SetBool("alt punch", true);
							}
							else
							{
								this.enemyAnimator.SetBool("attack4", true);
							}
						}
						else
						{
							// This counts turtles at zero health. The count stays 0 outside boss
							// levels.
							int knockedOutTurtles = 0;
							if (this.isBossLevel)
							{
								using (Dictionary<string, float>.Enumerator enumerator = this.allTurtleCurrentHealth.GetEnumerator())
								{
									while (enumerator.MoveNext())
									{
										if (enumerator.Current.Value <= 0f)
										{
											knockedOutTurtles++;
										}
									}
								}
							}
							// On a boss level with swap choices left, a lethal hit still plays a
							// normal animation instead of a takedown, so the fight goes on with a
							// swap. The animation pick is the same as in the survivor branch.
							if (this.isBossLevel && this.swapChoices.Count != 0)
							{
								UnityEngine.Debug.Log("I AM KILLING a turtle");
								value = UnityEngine.Random.value;
								if (!this.isBossLevel || this.bossTileType.BossFightType != BossTileType.BossType.Unlock)
								{
									if (value >= 0.66f)
									{
										this.enemyAnimator.SetBool("attack", true);
										if (ScreenManager.Instance.LastLevelSelected < 12)
										{
											this.alienGun1 = true;
										}
									}
									else if (value >= 0.33f)
									{
										this.enemyAnimator.SetBool("kick", true);
										if (ScreenManager.Instance.LastLevelSelected < 12)
										{
											this.alienGun2 = true;
											this.alienGunCounter = 0;
										}
										if ((ScreenManager.Instance.LastLevelSelected > 72 && ScreenManager.Instance.LastLevelSelected < 96 && ScreenManager.Instance.LastLevelSelected != 84) || ScreenManager.Instance.LastLevelSelected == 12)
										{
											this.vreenBlaster = true;
										}
									}
									else
									{
										this.enemyAnimator.SetBool("alt punch", true);
									}
								}
								else if (value >= 0.75f)
								{
									this.enemyAnimator.SetBool("attack", true);
								}
								else if (value >= 0.5f)
								{
									this.enemyAnimator.SetBool("kick", true);
								}
								else if (value >= 0.25f)
								{
									this.enemyAnimator.SetBool("alt punch", true);
								}
								else
								{
									this.enemyAnimator.SetBool("attack4", true);
								}
							}
							else
							{
								// On level 72 the fight also goes on until locked turtles plus
								// knocked-out turtles reach 3. For example, 1 locked plus 1
								// knocked out gives 2, so a normal animation plays.
								if (ScreenManager.Instance.LastLevelSelected == 72 && this.LockedTurtles.Count + knockedOutTurtles != 3)
								{
									UnityEngine.Debug.Log("I AM KILLING a turtle");
									value = UnityEngine.Random.value;
									if (!this.isBossLevel || this.bossTileType.BossFightType != BossTileType.BossType.Unlock)
									{
										if (value >= 0.66f)
										{
											this.enemyAnimator.SetBool("attack", true);
											if (ScreenManager.Instance.LastLevelSelected < 12)
											{
												this.alienGun1 = true;
											}
										}
										else if (value >= 0.33f)
										{
											this.enemyAnimator.SetBool("kick", true);
											if (ScreenManager.Instance.LastLevelSelected < 12)
											{
												this.alienGun2 = true;
												this.alienGunCounter = 0;
											}
											if ((ScreenManager.Instance.LastLevelSelected > 72 && ScreenManager.Instance.LastLevelSelected < 96 && ScreenManager.Instance.LastLevelSelected != 84) || ScreenManager.Instance.LastLevelSelected == 12)
											{
												this.vreenBlaster = true;
											}
										}
										else
										{
											this.enemyAnimator.SetBool("alt punch", true);
										}
									}
									else if (value >= 0.75f)
									{
										this.enemyAnimator.SetBool("attack", true);
									}
									else if (value >= 0.5f)
									{
										this.enemyAnimator.SetBool("kick", true);
									}
									else if (value >= 0.25f)
									{
										this.enemyAnimator.SetBool("alt punch", true);
									}
									else
									{
										this.enemyAnimator.SetBool("attack4", true);
									}
								}
								else
								{
									// Otherwise the enemy wins. Shifting stops, the music fades
									// out over 0.25 s, camera tweens are killed, and the match
									// camera and pause button are switched off.
									this.enemyOnLastAttack = true;
									this.playerCanShift = false;
									this.enemyCanShift = false;
									AudioController.StopMusic(0.25f);
									AudioController.Play("sfx_lose_screen");
									DOTween.Kill(this.fightCamera, false);
									this.enemyAnimator.SetBool("takedown", true);
									this.MatchCamera.gameObject.SetActive(false);
									this.gameplayManager.ActivePauseButton(false);
									// A revive is offered only when one enemy is left and its
									// health fraction is at most totalEnemyCount times 0.25,
									// outside Escape bosses. For example, with one enemy in total,
									// 20 of 100 health gives 0.2, which is at most 0.25, so a
									// revive is offered. With two enemies the threshold is 0.5.
									if (this.enemyList.Count == 1 && this.currentEnemyHealth / this.maxEnemyHealth <= this.totalEnemyCount * 0.25f && (this.bossTileType == null || this.bossTileType.BossFightType != BossTileType.BossType.Escape))
									{
										this.showRevivePopup = true;
										this.isReviving = true;
									}
									else
									{
										// When no revive is offered, each boss type plays its own
										// win line. Levels 61 to 71 also play one regardless of
										// boss type.
										if (this.isBossLevel && this.bossTileType.BossFightType == BossTileType.BossType.OpenHelmet)
										{
											SaveController.Instance.PlayVoiceOver("armaggon_win", 100, 4, 2f);
										}
										if (this.isBossLevel && this.bossTileType.BossFightType == BossTileType.BossType.Defuse)
										{
											SaveController.Instance.PlayVoiceOver("salcommander_win", 100, 4, 2f);
										}
										if (this.isBossLevel && this.bossTileType.BossFightType == BossTileType.BossType.Unlock)
										{
											SaveController.Instance.PlayVoiceOver("mozar_win", 100, 4, 2f);
										}
										if (this.isBossLevel && this.bossTileType.BossFightType == BossTileType.BossType.Missiles)
										{
											SaveController.Instance.PlayVoiceOver("dregg_win", 100, 4, 2f);
										}
										if (ScreenManager.Instance.LastLevelSelected > 60 && ScreenManager.Instance.LastLevelSelected < 72)
										{
											SaveController.Instance.PlayVoiceOver("triceraton_win", 100, 2, 1f);
										}
									}
								}
							}
						}
					}
				}
				else
				{
					// Specials by boss type. Defuse, Missiles and BearHug keep enemyIsAttacking
					// true. ChargeAttack clears it, so the player can still act during the charge.
					if (this.bossTileType.BossFightType == BossTileType.BossType.Defuse)
					{
						this.enemyPerformingSpecial = true;
						this.enemyAnimator.SetBool("special", true);
						SaveController.Instance.PlayVoiceOver("salcommander_special_start", 100, 3, 2f);
					}
					else if (this.bossTileType.BossFightType == BossTileType.BossType.ChargeAttack)
					{
						// The charge sequence: FinishBossIntoIdle shows the particle 0.1 s later,
						// and BossWaitToFireChargeAttack starts the laser countdown. The camera
						// moves to the enemy over 0.5 s, holds for 1 s in FinishedDoingBossZoomIn,
						// and is then handed back to the normal framing.
						SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_cancelcharge_start", 100, 3, 2f);
						this.bossCameraMove = true;
						this.enemyCanShift = false;
						this.enemyPerformingSpecial = true;
						this.enemyAnimator.SetLayerWeight(3, 1f);
						this.enemyAnimator.SetBool("boss_into_idle", true);
						this.bossChargingSpecial = true;
						UnityEngine.Debug.Log("enemyIsAttacking is FALSE");
						this.enemyIsAttacking = false;
						base.StartCoroutine(this.FinishBossIntoIdle());
						base.StartCoroutine("BossWaitToFireChargeAttack");
						this.gameplayManager.BossSpecialAbilityActive(true);
						// The angles are saved before the move so WaitToFinishBossZoomIn can
						// rotate back to them.
						this.originalCamRotation = this.fightCameraHolder.localEulerAngles;
						this.fightCameraHolder.DOMove(this.enemyHolder.position + new Vector3(-3.579999f, 5.02f, -8.140001f), 0.5f, false).OnComplete(delegate
						{
							this.FinishedDoingBossZoomIn(1f);
						});
					}
					else if (this.bossTileType.BossFightType == BossTileType.BossType.Missiles)
					{
						this.enemyPerformingSpecial = true;
						this.enemyAnimator.SetBool("special", true);
						AudioController.Play("sfx_lorddregg_missile_spawn");
						this.bossCameraMove = true;
						this.originalCamRotation = this.fightCameraHolder.localEulerAngles;
						this.fightCameraHolder.DOMove(this.enemyHolder.position + new Vector3(0f, 5.02f, -8.140001f), 0.5f, false).OnComplete(delegate
						{
							this.FinishedDoingBossZoomIn(1f);
						});
						// The integer Range gives 0 or 1, an even chance between the two voice
						// lines.
						int randVO = UnityEngine.Random.Range(0, 2);
						if (randVO == 0)
						{
							SaveController.Instance.PlayVoiceOver("dregg_special_start", 100, 3, 2f);
						}
						else
						{
							SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_missile_start", 100, 3, 2f);
						}
						this.gameplayManager.BossSpecialAbilityActive(true);
					}
					else if (this.bossTileType.BossFightType == BossTileType.BossType.BearHug)
					{
						UnityEngine.Debug.Log("Start bear hug");
						// Started by name. FinishZombieBossHug checks the boss type again before
						// doing anything.
						base.StartCoroutine("FinishZombieBossHug");
					}
				}
			}
			else if (this.enemyIsDizzy)
			{
				// This timer is shared with the combo block below, which also advances it when
				// enemyIsComboed is set.
				this.currentEnemyComboedTimer += Time.deltaTime;
				if (this.currentEnemyComboedTimer >= this.enemyDizzyWaitTime)
				{
					// Turning layer 2 weight to 0 ends the dizzy pose. The combo count and its
					// text are reset, and the enemy can shift again.
					this.enemyAnimator.SetLayerWeight(2, 0f);
					this.currentPlayerCombo = 0;
					this.currentEnemyComboedTimer = 0f;
					this.enemyIsDizzy = false;
					this.enemyIsComboed = false;
					this.enemyCanShift = true;
					this.comboCountText.gameObject.SetActive(false);
				}
			}
			else if (!this.enemyCanAttack && this.enemyFinishedAttack && !this.playerIsAttacking && !this.enemyJumpingIn)
			{
				// The wait timers advance only while the enemy is between attacks, the player
				// isn't attacking and no enemy is jumping in.
				this.enemyTimer += Time.deltaTime;
				this.boardSpecialAttackTimer += Time.deltaTime;
				// Closing the helmet takes priority over telegraphing. It also sets
				// enemyAttackBoost back to 0.
				if (this.shouldCloseHelmet)
				{
					this.shouldCloseHelmet = false;
					UnityEngine.Debug.Log("puttingOnHelmet is TRUE");
					this.puttingOnHelmet = true;
					this.enemyAnimator.SetBool("helmet on", true);
					SaveController.Instance.PlayVoiceOver("armaggon_masked", 100, 3, 2f);
					this.enemyAttackBoost = 0f;
					AudioController.Play("sfx_armagon_helmetclosed");
				}
				else if (!this.enemyDidTelegraph && this.currentPlayerHealth - this.currentEnemyDamage <= 0f)
				{
					this.enemyDidTelegraph = true;
					this.playerCanShift = false;
					this.enemyCanShift = false;
				}
				else if (!this.enemyDidTelegraph && this.enemyTimer >= 1f && this.currentEnemyWaitTime >= 1f)
				{
					this.enemyDidTelegraph = true;
				}
				// Board specials happen only in non-boss fights and take priority over the normal
				// timer. enemyTimer isn't reset in that case, so it keeps counting.
				if (this.boardSpecialAttackTimer >= this.currentEnemyBoardWaitTime && this.bossTileType == null)
				{
					UnityEngine.Debug.Log("boardSpecialAttackTimer: " + this.boardSpecialAttackTimer);
					UnityEngine.Debug.Log("currentEnemyBoardWaitTime: " + this.currentEnemyBoardWaitTime);
					this.boardSpecialAttackTimer = 0f;
					this.shouldDoBoardSpecialAttack = true;
					this.enemyCanAttack = true;
					UnityEngine.Debug.Log("EnemyCanAttack is TRUE");
				}
				else if (this.enemyTimer >= this.currentEnemyWaitTime)
				{
					this.enemyTimer = 0f;
					this.enemyCanAttack = true;
					UnityEngine.Debug.Log("EnemyCanAttack is TRUE");
				}
			}
			if (this.enemyIsComboed)
			{
				// If no new hit restarts the combo window before enemyHitWaitTime, the combo count
				// and its text are cleared.
				this.currentEnemyComboedTimer += Time.deltaTime;
				if (this.currentEnemyComboedTimer >= this.enemyHitWaitTime)
				{
					this.currentPlayerCombo = 0;
					this.enemyIsComboed = false;
					this.comboCountText.gameObject.SetActive(false);
				}
			}
			if (this.isBossLevel)
			{
				// The swap timer pauses while bossDotActive is set, which happens during the bear
				// hug. The timer and turtleDidDie are reset only when choices exist.
				// SetupSwapTurtle is skipped if a swap is already pending or running.
				if (!this.bossDotActive)
				{
					this.turtleSwapTimer += Time.deltaTime;
					if (this.turtleSwapTimer >= this.turtleSwapTime || this.turtleDidDie)
					{
						if (this.swapChoices.Count > 0)
						{
							this.turtleSwapTimer = 0f;
							this.turtleDidDie = false;
							if (!this.shouldSwapTurtle && !this.turtleSwaping)
							{
								this.SetupSwapTurtle();
							}
						}
					}
				}
				if (this.doBossChargeBlend)
				{
					// Layer 4 weight ramps up with time over one second, for example 0.5 after
					// half a second, and is set to exactly 1 at the end.
					this.bossBlendTime += Time.deltaTime;
					this.enemyAnimator.SetLayerWeight(4, this.bossBlendTime);
					if (this.bossBlendTime >= 1f)
					{
						this.doBossChargeBlend = false;
						this.bossBlendTime = 0f;
						this.enemyAnimator.SetLayerWeight(4, 1f);
					}
				}
				if (this.bossChargingLaser)
				{
					this.bossCharingLaserTimer += Time.deltaTime;
					// The "##" format rounds to a whole number, for example 4.6 seconds left shows
					// "5".
					this.bossCountdownText.text = (this.bossTileType.BossSpecialAbilityTime - this.bossCharingLaserTimer).ToString("##");
					if (this.bossCharingLaserTimer >= this.bossTileType.BossSpecialAbilityTime)
					{
						this.bossChargingLaser = false;
						this.bossCharingLaserTimer = 0f;
						this.bossChargeParticle.SetActive(false);
						// When the countdown reaches BossSpecialAbilityTime, the charge attack
						// fires, and the particle and countdown text are hidden.
						this.ActivateBossChargeAttack();
						this.bossCountdownText.gameObject.SetActive(false);
					}
				}
				if (this.salCommanderTossedGrenade)
				{
					this.salGrenadeTimer += Time.deltaTime;
					this.bossCountdownText.text = (this.bossTileType.BossSpecialAbilityTime - this.salGrenadeTimer).ToString("##");
					if (this.salGrenadeTimer >= this.bossTileType.BossSpecialAbilityTime)
					{
						this.salGrenadeTimer = 0f;
						// The warning sound coroutine was started by name, so it is stopped by
						// name before the prop's Grenade is destroyed.
						base.StopCoroutine("PlayWarningSound");
						this.salCommanderTossedGrenade = false;
						this.currentBossProp.GetComponent<Grenade>().DestroyGrenade();
						this.bossCountdownText.gameObject.SetActive(false);
					}
				}
				if (this.dreggMissilesFired)
				{
					this.dreggMissileTimer += Time.deltaTime;
					this.bossCountdownText.text = (this.bossTileType.BossSpecialAbilityTime - this.dreggMissileTimer).ToString("##");
					if (this.dreggMissileTimer >= this.bossTileType.BossSpecialAbilityTime)
					{
						// When the countdown runs out, MissileExploded handles the missiles and
						// the countdown text is hidden.
						this.MissileExploded();
						this.bossCountdownText.gameObject.SetActive(false);
					}
				}
			}
			// After a final takedown the camera is left where it is.
			if (!this.finalTakedown)
			{
				// While bossCameraMove is set, neither lerp runs, so the DOTween move controls the
				// camera. Death moves ease toward a point above and behind the fallen side.
				if (this.bossCameraMove || this.turtleDeathCameraMove || this.enemyDeathCameraMove)
				{
					if (this.turtleDeathCameraMove)
					{
						this.fightCameraHolder.transform.position = Vector3.Lerp(this.fightCameraHolder.transform.position, this.playerHolder.transform.position + new Vector3(0f, 2f, -8f), Time.deltaTime);
					}
					else if (this.enemyDeathCameraMove)
					{
						this.fightCameraHolder.transform.position = Vector3.Lerp(this.fightCameraHolder.transform.position, this.enemyHolder.transform.position + new Vector3(0f, 3f, -8f), Time.deltaTime);
					}
				}
				else
				{
					// The pull-back is the fighters' gap beyond startXDistance times 2.5, never
					// negative. The camera pitch splits it between y and z. For example, gap 10,
					// start 6 and pitch 30 degrees give a pull-back of 10, y plus 3.33 and z minus
					// 6.67.
					float cameraPullBack = Mathf.Max(0f, (this.enemyHolder.transform.position.x - this.playerHolder.transform.position.x - this.startXDistance) * 2.5f);
					float y = this.startFightCameraHolderY + cameraPullBack * (this.fightCameraHolder.transform.eulerAngles.x / 90f);
					float cameraZ = this.startFightCameraHolderZ - cameraPullBack * ((90f - this.fightCameraHolder.transform.eulerAngles.x) / 90f);
					if (this.pushInForWeaponAttack && !this.helperCameraMove)
					{
						cameraZ += 6f;
					}
					// Pulling back (smaller z) runs ten times faster than pushing in. The target x
					// is the midpoint between the player and the enemy.
					if (cameraZ < this.fightCameraHolder.transform.position.z)
					{
						this.fightCameraHolder.transform.position = Vector3.Lerp(this.fightCameraHolder.transform.position, new Vector3(this.playerHolder.transform.position.x + (this.enemyHolder.transform.position.x - this.playerHolder.transform.position.x) / 2f, y, cameraZ), Time.deltaTime * 10f);
					}
					else
					{
						this.fightCameraHolder.transform.position = Vector3.Lerp(this.fightCameraHolder.transform.position, new Vector3(this.playerHolder.transform.position.x + (this.enemyHolder.transform.position.x - this.playerHolder.transform.position.x) / 2f, y, cameraZ), Time.deltaTime);
					}
				}
			}
		}
	}

	/// <summary>
	/// Called from a tween's OnComplete, this only starts the hold coroutine. The default hold is 1
	/// s.
	/// </summary>
	private void FinishedDoingBossZoomIn(float time = 1f)
	{
		base.StartCoroutine(this.WaitToFinishBossZoomIn(time));
	}

	/// <summary>
	/// After the hold, clearing bossCameraMove hands the camera back to Update's framing, and it
	/// rotates back to the saved angles over 0.25 s.
	/// </summary>
	private IEnumerator WaitToFinishBossZoomIn(float time)
	{
		yield return new WaitForSeconds(time);
		this.bossCameraMove = false;
		this.fightCameraHolder.DORotate(this.originalCamRotation, 0.25f, true);
		yield break;
	}

	/// <summary>
	/// The bear hug sequence. Holder tweens are killed so they don't move the fighters while the
	/// enemy is placed. After 1 s the camera zooms on the player, the enemy is scaled and set 6.54
	/// units to the player's right, and the player enters the hold layer. bossDotActive pauses the
	/// swap timer.
	/// </summary>
	private IEnumerator FinishZombieBossHug()
	{
		if (this.bossTileType != null && this.bossTileType.BossFightType == BossTileType.BossType.BearHug)
		{
			this.playerCanShift = false;
			this.enemyCanShift = false;
			DOTween.Kill(this.enemyHolder, false);
			DOTween.Kill(this.playerHolder, false);
			yield return new WaitForSeconds(1f);
			this.bossCameraMove = true;
			this.originalCamRotation = this.fightCameraHolder.localEulerAngles;
			this.fightCameraHolder.DOMove(this.playerHolder.position + new Vector3(0f, 2.83f, -9f), 0.5f, false);
			this.enemyAnimator.SetBool("boss_removed", false);
			this.enemyAnimator.SetBool("boss_killed", false);
			this.enemyAnimator.SetBool("boss_into_idle", true);
			this.enemyAnimator.SetLayerWeight(3, 1f);
			this.enemyAnimator.transform.localScale = new Vector3(3.2f, 3.2f, 3.2f);
			this.enemyHolder.transform.localPosition = new Vector3(this.playerHolder.transform.localPosition.x + 6.54f, this.enemyHolder.transform.localPosition.y, 0f);
			this.playerAnimator.SetBool("zombie_ripped_off", false);
			this.playerAnimator.SetBool("zombie_slump", false);
			this.playerAnimator.SetBool("zombie_hold", true);
			this.playerAnimator.SetLayerWeight(2, 1f);
			this.bossDotActive = true;
			base.StartCoroutine(this.FinishBossIntoIdle());
			this.gameplayManager.BossSpecialAbilityActive(true);
			SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_hug_start", 100, 3, 2f);
			SaveController.Instance.PlayVoiceOver("zombie_special", 100, 3, 2f);
		}
		yield break;
	}

	private IEnumerator WaitForCameraReset()
	{
		// alreadyMovingCamera is cleared one second after this starts.
		yield return new WaitForSeconds(1f);
		this.alreadyMovingCamera = false;
		yield break;
	}

	private IEnumerator WaitToShowRevive()
	{
		// WaitForSeconds uses scaled time. After 0.1 s, time is slowed to a tenth, and nothing in
		// this coroutine restores it.
		yield return new WaitForSeconds(0.1f);
		Time.timeScale = 0.1f;
		yield break;
	}

	public void setPlayerShift(bool state)
	{
		// StopCoroutine by name only stops DoRandomIdleMovement if it was started with the string
		// form.
		base.StopCoroutine("DoRandomIdleMovement");
		this.playerCanShift = state;
	}

	public void setEnemyShift(bool state)
	{
		base.StopCoroutine("DoRandomIdleMovement");
		this.enemyCanShift = state;
	}

	public bool returnPlayerShift()
	{
		return this.playerCanShift;
	}

	public bool returnEnemyShift()
	{
		return this.enemyCanShift;
	}

	private IEnumerator BossWaitToFireChargeAttack()
	{
		// After a very short delay, setting bossChargingLaser starts the countdown that Update
		// advances.
		yield return new WaitForSeconds(0.01f);
		this.bossChargingLaser = true;
		this.bossCountdownText.gameObject.SetActive(true);
		yield break;
	}

	private IEnumerator FinishBossIntoIdle()
	{
		// For every type other than ChargeAttack, this clears the player's zombie_hold 0.1 s after
		// it starts, including the bear hug, which sets that bool.
		yield return new WaitForSeconds(0.1f);
		if (this.bossTileType.BossFightType == BossTileType.BossType.ChargeAttack)
		{
			this.bossChargeParticle.SetActive(true);
		}
		else
		{
			this.playerAnimator.SetBool("zombie_hold", false);
		}
		// Clearing boss_into_idle after 0.1 s keeps the animator from re-entering that transition.
		this.enemyAnimator.SetBool("boss_into_idle", false);
		yield break;
	}
}

/*
 * Runs the animation-event side of a fight. It reacts when a queued player attack lands on the
 * enemy, when an enemy attack lands on the player, and when either side's attack animation ends.
 * It also drives two boss specials, the thrown grenade and the charged laser. The methods share
 * FightManager state: queuedAttacks, whose head is the attack in progress; the
 * playerIsAttacking/playerFinishedAttack and enemyIsAttacking/enemyFinishedAttack flag pairs; the
 * two Animators; and the holder transforms moved with DOTween. ApplyDamage is called with true on
 * the player-hit paths and false on the enemy-hit path, and short coroutines clear hit bools about
 * a tenth of a second after they are set.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The fight manager.
/// </summary>
public partial class FightManager : BaseManager
{
    /// Handles the end behavior depending on the type of hit and how many players there are.
    private IEnumerator FinishEnemyHit(bool powerAttack)
    {
        // Nothing happens without a queued attack. queuedAttacks[0] is the attack that just
        // landed, and PlayerFinishedAttack removes it rather than this coroutine, so it stays
        // readable across the yields below.
        if (queuedAttacks.Count > 0)
        {
            // Make the sound and particles.
            var attackString = queuedAttacks[0].type.ToString();
            // Any AttackType ordered after Weapon counts as a weapon here, so its sound and the
            // animator bool names built from attackString use "weapon".
            if (queuedAttacks[0].type > AttackType.Weapon)
            {
                attackString = "weapon";
            }
            // An attack is two-hit when its power exceeds gameplayManager's strong-hit threshold,
            // and that flag picks the divisor below. For queued damage 6, a punch deals 2 two-hit
            // or 3 single, and a kick deals 6 two-hit or 3 single.
            bool twoHitAttack = queuedAttacks[0].power > gameplayManager.GetStrongHit();
            // Damage starts as the queued value, and only the punch, kick and weapon branches
            // change it. Other types hit for the full amount.
            float damage = queuedAttacks[0].damage;
            if(queuedAttacks[0].type == AttackType.Punch)
            {
                damage = twoHitAttack ? queuedAttacks[0].damage / 3.0f : queuedAttacks[0].damage / 2.0f; //Punch does half damage, or 1.33 damage if two punch hit
            }
            else if(queuedAttacks[0].type == AttackType.Kick)
            {
                //Kick does 1 damage if one kick hits, full damage if two kick hit
                damage = twoHitAttack ? queuedAttacks[0].damage : queuedAttacks[0].damage / 2.0f;
            }
            else if(queuedAttacks[0].type == AttackType.Weapon || queuedAttacks[0].type > AttackType.Weapon)
            {
                //Weapon hits for all but leo and donny should do half damage to counter how they have a stronger weapon and special
                if(currentTurtle.TurtleName.Substring(0, 1) != "L" && currentTurtle.TurtleName.Substring(0, 1) != "D")
                {
                    // Only the first character of the turtle's name is tested. Any turtle whose
                    // name starts with neither "L" nor "D" gets weapon damage halved, so damage 6
                    // becomes 3.
                    damage /= 2.0f;
                }
            }

            // Weapon-type hits play the metal swipe sound every time. Other hits play an impact
            // sound only when the queued damage is above 1 and LastLevelSelected is not 60.
            if (attackString != "weapon")
            {
                if (queuedAttacks[0].damage > 1 && ScreenManager.Instance.LastLevelSelected != 60)
                {
                    if (queuedAttacks[0].power > gameplayManager.GetStrongHit())
                    {
                        // Random.Range with int bounds excludes the upper bound, so this picks
                        // suffix 1 or 2, and the weak branch picks 1 to 3.
                        var attackNum = Random.Range(0, 2) + 1;
                        AudioController.Play("sfx_hit_strong" + attackNum);
                    }
                    else
                    {
                        var attackNum = Random.Range(0, 3) + 1;
                        AudioController.Play("sfx_hit_weak" + attackNum);
                    }
                }
            }
            else
            {
                AudioController.Play("sfx_enemy_gets_hit_metalswipe");
            }

            // Decides whether the enemy survives before ApplyDamage actually subtracts the damage
            // at the end. A hit that lands health on exactly 0 (health 3, damage 3) takes the KO
            // branch.
            if (currentEnemyHealth - damage > 0)
            {
                // While the enemy's "special" bool is set there is no knockback. Layer 1 is
                // half-weighted instead, and FinishBlendedHit clears it.
                if (!enemyAnimator.GetBool("special"))
                {
                    if (powerAttack)
                    {
                        enemyAnimator.SetBool("mega hit", true);
                        // Knockback is 2.5 units for a power attack and 5 for a plain hit, clamped
                        // to enemyMaxMovement. At x 4 with a limit of 6, a plain hit tweens to
                        // min(9, 6) = 6. Idle movement restarts when the tween completes.
                        var newPosition = enemyHolder.localPosition.x + 2.5f;
                        newPosition = Mathf.Min(newPosition, enemyMaxMovement);
                        enemyHolder.DOLocalMoveX(newPosition, .25f).OnComplete(() =>
                        {
                            WaitToDoRandomIdleMovement(false);
                        });
                    }
                    else
                    {
                        // On a boss level whose animator has layer 3 at full weight, and whose
                        // boss type is not OpenHelmet, the hit is shown by half-weighting layer 4
                        // instead of moving the enemy.
                        if(isBossLevel && enemyAnimator.layerCount > 3 && enemyAnimator.GetLayerWeight(3) == 1 && bossTileType.BossFightType != BossTileType.BossType.OpenHelmet)
                        {
							enemyAnimator.SetLayerWeight(4, 0.5f);
							StartCoroutine(FinishBlendedHit());
						}
						else
						{
							enemyAnimator.SetBool("hit", true);
							var newPosition = enemyHolder.localPosition.x + 5f;
							newPosition = Mathf.Min(newPosition, enemyMaxMovement);
							enemyHolder.DOLocalMoveX(newPosition, .25f).OnComplete(() =>
							{
								WaitToDoRandomIdleMovement(false);
							});
						}
                    }
                }
                else
                {
                    enemyAnimator.SetLayerWeight(1, 0.5f);
                    StartCoroutine(FinishBlendedHit());
                }
            }
            else
            {
                // Three lethal cases. Outside a final takedown with no enemy jumping in, the KO
                // graphic shows and the animators nearly freeze. Otherwise, when
                // slowForFinalTakeDown is set, the full takedown KO runs. Otherwise the hit bool
                // is set only if the enemy is not jumping in.
                if (!finalTakedown && !enemyJumpingIn)
                {
                    // The graphic scales from zero to full over 0.5 s, and its alpha fades to 0
                    // over 0.25 s starting at 0.5 s. Its color is reset to opaque white first
                    // because an earlier KO's fade left the alpha at 0.
                    koGraphic.transform.localScale = Vector3.zero;
                    koGraphic.GetComponent<Image>().color = Color.white;
                    koGraphic.transform.DOScale(Vector3.one, .5f);
                    DOTween.To(() => koGraphic.GetComponent<Image>().color, x => koGraphic.GetComponent<Image>().color = x, new Color(1, 1, 1, 0), 0.25f).SetDelay(0.5f);
                    koGraphic.gameObject.SetActive(true);
                    enemyAnimator.SetBool("dead", true);
                    yield return new WaitForSeconds(0.1f);
                    // A speed of 0.01 gives a near-freeze hit-stop, skipped for the CloseDoor boss
                    // type. Both animators are set back to 1 after the 1 s wait in every case.
                    if (bossTileType == null || bossTileType.BossFightType != BossTileType.BossType.CloseDoor)
                    {
                        playerAnimator.speed = 0.01f;
                        enemyAnimator.speed = 0.01f;
                    }
                    yield return new WaitForSeconds(1);
                    koGraphic.gameObject.SetActive(false);
                    playerAnimator.speed = 1;
                    enemyAnimator.speed = 1;
                }
                else if (slowForFinalTakeDown)
                {
                    enemyAnimator.SetBool("dead", true);
                    koExplosion.gameObject.SetActive(true);
                    // The hit particles are hidden as the KO explosion starts so they do not
                    // overlap it.
                    enemyParticleHitParent.Find("Punch_Med").gameObject.SetActive(false);
                    enemyParticleHitParent.Find("Punch_High").gameObject.SetActive(false);
                    enemyParticleHitParent.Find("Hit_NoDamage").gameObject.SetActive(false);
                    yield return new WaitForSeconds(0.2f);
                    // Clears every player attack bool this attack could have set, built from the
                    // lowercased attackString in plain, med_, low_ and high_ forms and their mega
                    // variants. A Kick, for example, clears "kick" through "high_mega kick".
                    playerAnimator.SetBool(attackString.ToLower(), false);
                    playerAnimator.SetBool("med_" + attackString.ToLower(), false);
                    playerAnimator.SetBool("low_" + attackString.ToLower(), false);
                    playerAnimator.SetBool("high_" + attackString.ToLower(), false);
                    enemyAnimator.SetBool("hit", false);
                    playerAnimator.SetBool("mega " + attackString.ToLower(), false);
                    playerAnimator.SetBool("med_mega " + attackString.ToLower(), false);
                    playerAnimator.SetBool("low_mega " + attackString.ToLower(), false);
                    playerAnimator.SetBool("high_mega " + attackString.ToLower(), false);
                    enemyAnimator.SetBool("mega hit", false);
                    FadeOutSprite.gameObject.SetActive(true);
                    // Time.timeScale is tweened back to 1 over 0.5 s. WaitForSeconds uses scaled
                    // time, so the waits here last longer in real time while the scale is below 1.
                    // The fade to black waits 1.75 s and then takes 1 s.
                    DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1, .5f);
                    DOTween.To(() => FadeOutSprite.color, x => FadeOutSprite.color = x, new Color(0, 0, 0, 1), 1).SetDelay(1.75f).SetEase(Ease.Unset);
                    yield return new WaitForSeconds(.25f);
                    enemyAnimator.SetBool("dead", false);
                    yield return new WaitForSeconds(.25f);
                    fightCamera.Find("KOParticle").gameObject.SetActive(true);
                    fightCamera.Find("TakedownKO").DOScale(Vector3.one, .5f);
                    // The IsPlaying check keeps the KO and explosion sounds from stacking if this
                    // sequence runs again while sfx_ko is still playing.
                    if (!AudioController.IsPlaying("sfx_ko"))
                    {
                        AudioController.Play("sfx_ko");
                        AudioController.Play("sfx_turtle_defeat_stars_explosion");
                    }
                    yield return new WaitForSeconds(2.5f);
                    // After the KO display, every hit particle is switched off. The camera holder,
                    // rotation point and KO explosion are reparented and reset so the takedown rig
                    // is back in its resting layout.
                    for (int i = 0; i < enemyParticleHitParent.childCount; i++)
                    {
                        enemyParticleHitParent.GetChild(i).gameObject.SetActive(false);
                    }
                    fightCameraHolder.parent = transform;
                    takedownRotationPoint.localEulerAngles = Vector3.zero;
                    koExplosion.gameObject.SetActive(false);
                    koExplosion.parent = takedownRotationPoint;
                    fightCamera.Find("KOParticle").gameObject.SetActive(false);
                    fightCamera.Find("TakedownKO").localScale = Vector3.zero;
                }
                else
                {
                    if (!enemyJumpingIn)
                    {
                        enemyAnimator.SetBool("hit", true);
                    }
                }
            }

            // Damage is applied after the hit reactions start and uses the adjusted value. In the
            // KO branches that is only after their waits, so the health drop follows the KO
            // display.
            ApplyDamage(false, damage);

            // The hit and mega hit bools stay set for 0.1 s and are then cleared, so they act as
            // one-shot triggers.
            yield return new WaitForSeconds(.1f);

            enemyAnimator.SetBool("hit", false);
            enemyAnimator.SetBool("mega hit", false);
        }
    }

    /// <summary>
    /// Clears the half-weight hit layers after 0.175 s. Layer 4 is only touched when the animator
    /// has more than four layers.
    /// </summary>
    private IEnumerator FinishBlendedHit()
    {
        yield return new WaitForSeconds(0.175f);
        enemyAnimator.SetLayerWeight(1, 0);
        if (enemyAnimator.layerCount > 4)
        {
            enemyAnimator.SetLayerWeight(4, 0);
        }
    }

    /// Reset player attack flag on player finish attack.
    public void PlayerFinishedAttack(string attackType)
    {
        // Runs when a player attack animation ends and hides the three strike particles.
        playerDidStopBoardEffect = false;
        enemyParticleHitParent.Find("Punch_Med").gameObject.SetActive(false);
        enemyParticleHitParent.Find("Punch_High").gameObject.SetActive(false);
        enemyParticleHitParent.Find("Hit_NoDamage").gameObject.SetActive(false);

        // After game over nothing below runs, so the queue and the attack flags are left
        // unchanged.
        if (!gameOver)
        {
            WaitToDoRandomIdleMovement(true);
            playerAnimator.transform.localPosition = Vector3.zero;

            // A finishing Slide does not consume a queued attack. Any other type removes the queue
            // head, which FinishEnemyHit and PlayerGrabWeapon read as the current attack.
            if (queuedAttacks.Count > 0 && attackType != "Slide")
            {
                if (queuedAttacks[0].power > 0)
                {
                    // A weapon attack with power above 0 outside the final takedown triggers the
                    // large match attack on gameplayManager and clears pushInForWeaponAttack.
                    if (queuedAttacks[0].type == AttackType.Weapon && !finalTakedown)
                    {
                        gameplayManager.ActivateLargeMatchAttack(currentTurtle.name);
                        pushInForWeaponAttack = false;
                    }
                }
                Debug.Log("REMOVED A QUEUED ATTACK: " + attackType);
                queuedAttacks.RemoveAt(0);

            }

            // The enemy's turn is released only when no laser charge timer, helmet change or
            // vulnerable window is running. Otherwise those sequences keep the enemy flags as they
            // are.
            if (bossCharingLaserTimer == 0 && !puttingOnHelmet && !takingHelmetOff && !enemyVulnerable)
            {
                enemyIsAttacking = false;
                enemyFinishedAttack = true;
            }

            // These two flags always change together. GrenadeExploded, DestroyGrenade and
            // ActivateBossChargeAttack set the same pair to end a player attack.
            playerIsAttacking = false;
            playerFinishedAttack = true;
        }
    }

    // Handles the behavior needed when the turtle picks up their mega weapons
    public void PlayerGrabWeapon(string attackType)
    {
        // "Takedown" adds a draw sound and, like "Both", also moves the left weapon into the left
        // hand. Any other type moves only the right weapon.
        if (attackType == "Takedown")
        {
            AudioController.Play("sfx_takedown_leo_sword_draw");
        }

        if (attackType == "Both" || attackType == "Takedown")
        {
            // The left weapon can be null, in which case only the right weapon is moved.
            if (playerLeftWeapon != null)
            {
                playerLeftWeapon.transform.parent = playerLeftHand.transform;
                playerLeftWeapon.transform.localPosition = Vector3.zero;
                playerLeftWeapon.transform.localEulerAngles = Vector3.zero;
                // A weapon with a child is flipped 180 degrees around Z, and its first child grows
                // to a fixed in-hand scale over 0.25 s. PlayerHolsterWeapon shrinks that child
                // back to zero.
                if (playerLeftWeapon.transform.childCount > 0)
                {
                    playerLeftWeapon.transform.localEulerAngles += new Vector3(0, 0, 180);
                    playerLeftWeapon.transform.GetChild(0).DOScale(new Vector3(.07619167f, .07619167f, .07619167f), .25f);
                }
            }
        }
        playerRightWeapon.transform.parent = playerRightHand.transform;
        playerRightWeapon.transform.localPosition = Vector3.zero;
        playerRightWeapon.transform.localEulerAngles = Vector3.zero;
        if (playerRightWeapon.transform.childCount > 0)
        {
            playerRightWeapon.transform.localEulerAngles += new Vector3(0, 0, 180);
            playerRightWeapon.transform.GetChild(0).DOScale(new Vector3(.07619167f,.07619167f,.07619167f), .25f);
        }

        // At least one attack must be queued here, since queuedAttacks[0] is read. Weapon attacks
        // also play the current turtle's strong voice line.
        if(queuedAttacks[0].type == AttackType.Weapon)
        {
            SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_strong", 100, 1, 2);
        }
    }

    // Handles the behavior needed when the turtle holsters their mega weapons
    public void PlayerHolsterWeapon(string attackType)
    {
        // Only "Both" returns the left weapon to its holster, while the right weapon is holstered
        // on every call. Each weapon takes its holster's stored offset and rotation plus the
        // shared holster scale.
        if (attackType == "Both")
        {
            if (playerLeftWeapon != null)
            {
                playerLeftWeapon.transform.parent = playerLeftHolster.transform;
                playerLeftWeapon.transform.localPosition = playerLeftHolsterOffset;
                playerLeftWeapon.transform.localEulerAngles = playerLeftHolsterRotation;
                playerLeftWeapon.transform.localScale = playerHolsterScale;
                if(playerLeftWeapon.transform.childCount > 0)
                {
                    playerLeftWeapon.transform.GetChild(0).DOScale(Vector3.zero, .25f);
                }
            }
        }

        playerRightWeapon.transform.parent = playerRightHolster.transform;
        playerRightWeapon.transform.localPosition = playerRightHolsterOffset;
        playerRightWeapon.transform.localEulerAngles = playerRightHolsterRotation;
        playerRightWeapon.transform.localScale = playerHolsterScale;
        if (playerRightWeapon.transform.childCount > 0)
        {
            playerRightWeapon.transform.GetChild(0).DOScale(Vector3.zero, .25f);
        }
    }

    /// Handles the behavior needed for when the player gets hit.
    public void HitPlayer(int shouldntDoDamage)
    {
        Debug.Log("Hit Player");
        Debug.Log("attack bool: " + enemyAnimator.GetBool("attack"));
        Debug.Log("kick bool: " + enemyAnimator.GetBool("kick"));
        Debug.Log("alt punch bool: " + enemyAnimator.GetBool("alt punch"));
        Debug.Log("attack4 bool: " + enemyAnimator.GetBool("attack4"));
        // A blocked hit needs currentBlock above 0 with no player attack or turtle swap in
        // progress. It plays only a block sound, picked from suffix 0 or 1, with no voice or
        // knockback. Damage below still applies unless shouldntDoDamage is nonzero.
        if (currentBlock > 0 && !playerIsAttacking && !turtleSwaping)
        {
            int blockNum = Random.Range(0, 2);
            AudioController.Play("sfx_block_hit_" + blockNum);
        }
        else
        {
            // One time in three the enemy voice plays, otherwise the turtle's hit voice. Exact
            // level values are tested before the ranges, and the ranges go from high to low. Level
            // 12 hits the second-range branch, 90 falls into "> 72", and 50 into "> 36".
            var voiceOverType = Random.Range(0, 3);
            if(voiceOverType == 0)
            {
                if (ScreenManager.Instance.LastLevelSelected == 96)
                {
                    SaveController.Instance.PlayVoiceOver("dregg_attack", 100, 0, 1);
                }
                else if (ScreenManager.Instance.LastLevelSelected == 84)
                {
                    SaveController.Instance.PlayVoiceOver("armaggon_attack", 100, 0, 1);
                }
                else if (ScreenManager.Instance.LastLevelSelected == 72)
                {
                    SaveController.Instance.PlayVoiceOver("mozar_attack", 100, 0, 1);
                }
                else if (ScreenManager.Instance.LastLevelSelected == 48)
                {
                    SaveController.Instance.PlayVoiceOver("salcommander_attack", 100, 0, 1);
                }
                else if (ScreenManager.Instance.LastLevelSelected > 72 || ScreenManager.Instance.LastLevelSelected == 12)
                {
                    SaveController.Instance.PlayVoiceOver("vreen_attack", 100, 0, 1);
                }
                else if (ScreenManager.Instance.LastLevelSelected > 60)
                {
                    SaveController.Instance.PlayVoiceOver("triceraton_attack", 100, 0, 1);
                }
                else if (ScreenManager.Instance.LastLevelSelected > 36)
                {
                    SaveController.Instance.PlayVoiceOver("icedragon_attack", 100, 0, 1);
                }
                else if (ScreenManager.Instance.LastLevelSelected > 12)
                {
                    SaveController.Instance.PlayVoiceOver("zombie_attack", 100, 0, 1);
                }
                else
                {
                    SaveController.Instance.PlayVoiceOver("alien_attack", 100, 0, 1);
                }
            }
            else
            {
                SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_hit", 100, 0, 1);
            }

            // Punch and impact sounds play only when no gun-shot flag is set. Level 48 gets a weak
            // impact, 12 and anything above 36 a strong one, and all else weak.
            if (!vreenBlaster && !alienGun1 && !alienGun2)
            {
                AudioController.Play("sfx_punch");
                if (ScreenManager.Instance.LastLevelSelected == 48)
                {
                    var attackNum = Random.Range(0, 3) + 1;
                    AudioController.Play("sfx_hit_weak" + attackNum);
                }
                else if (ScreenManager.Instance.LastLevelSelected == 12)
                {
                    var attackNum = Random.Range(0, 2) + 1;
                    AudioController.Play("sfx_hit_strong" + attackNum);
                }
                else if (ScreenManager.Instance.LastLevelSelected > 36)
                {
                    var attackNum = Random.Range(0, 2) + 1;
                    AudioController.Play("sfx_hit_strong" + attackNum);
                }
                else
                {
                    var attackNum = Random.Range(0, 3) + 1;
                    AudioController.Play("sfx_hit_weak" + attackNum);
                }
            }

            // vreenBlaster and alienGun1 cover one hit each. alienGun2 stays set for three hits:
            // alienGunCounter goes 1, 2, 3, then resets to 0 and clears the flag.
            if (vreenBlaster)
            {
                AudioController.Play("sfx_vreen_blaster");
                vreenBlaster = false;
            }
            if (alienGun1)
            {
                AudioController.Play("sfx_alien_gun");
                alienGun1 = false;
            }
            if (alienGun2)
            {
                AudioController.Play("sfx_alien_gun");
                alienGunCounter++;
                if (alienGunCounter == 3)
                {
                    alienGunCounter = 0;
                    alienGun2 = false;
                }
            }

            // The player is knocked 2.5 units toward negative x, so Mathf.Max enforces the limit.
            // At -9 with a limit of -10 the target is max(-11.5, -10) = -10.
            if (!playerIsAttacking && !turtleSwaping)
            {
                playerAnimator.SetBool("hit", true);
                playerParticleHitParent.GetChild(0).gameObject.SetActive(true);
                var newPosition = playerHolder.localPosition.x - 2.5f;
                newPosition = Mathf.Max(newPosition, playerMaxMovement);
                playerHolder.DOLocalMoveX(newPosition, .2f).OnComplete(() =>
                {
                    WaitToDoRandomIdleMovement(true);
                });
            }
        }

        // The enemy attack bools are cleared on every call, blocked or not, so the attack
        // animation does not replay.
        enemyAnimator.SetBool("attack", false);
        enemyAnimator.SetBool("kick", false);
        enemyAnimator.SetBool("alt punch", false);
        enemyAnimator.SetBool("attack4", false);

        // shouldntDoDamage comes as an int, and only 0 applies damage. The amount is
        // currentEnemyDamage, rolled by EnemyFinishedAttack or overwritten by
        // ActivateBossChargeAttack.
        if (shouldntDoDamage == 0)
        {
            ApplyDamage(true, currentEnemyDamage);
        }
        StartCoroutine(FinishPlayerHit());
    }

    // Handles the end behavior depending on the type of hit and if the turtle was swapped.
    private IEnumerator FinishPlayerHit()
    {
        // Clearing "block" here also ends a block that CheckForPlayerBlock started.
        yield return new WaitForSeconds(.1f);
        playerAnimator.SetBool("block", false);
        playerAnimator.SetBool("hit", false);
    }

    // Reset enemy attack flag on enemy finish attack and find out what the next attack will be.
    public void EnemyFinishedAttack()
    {
        playerParticleHitParent.GetChild(0).gameObject.SetActive(false);
        // The next enemy hit is rolled now, even after game over. The +1 makes enemyPower[1]
        // reachable: with {2, 4} and a boost of 1 the result is 3 to 5.
        currentEnemyDamage = Random.Range(enemyPower[0], enemyPower[1] + 1) + enemyAttackBoost;

        if (!gameOver)
        {
            WaitToDoRandomIdleMovement(false);
            enemyAnimator.transform.localPosition = Vector3.zero;

            Debug.Log("enemyIsAttacking is FALSE");
            enemyIsAttacking = false;
            enemyFinishedAttack = true;

            // For ChargeAttack bosses with more than five layers, layer 3 drops to 0 after each
            // attack. DidStopBossChargeAttack checks that layer at full weight to judge the
            // player's timing.
            if (enemyAnimator.layerCount > 5 && bossTileType != null && bossTileType.BossFightType == BossTileType.BossType.ChargeAttack)
            {
                enemyAnimator.SetLayerWeight(3, 0f);
            }
        }
    }

    // Reset the player after they finish their takedown.
    public void PlayerFinishedTakeDown()
    {
        //Hold the takedown rotation for a moment before hitting
        playerAnimator.Play("Takedown", 0, .519f);
        // Speed 0 holds the Takedown pose at 51.9% of the clip. Nothing in this method restores
        // the speed, and the damage follows from the coroutine below.
        playerAnimator.speed = 0;
        StartCoroutine(FinishPlayerFinishedTakeDown());
    }

    private IEnumerator FinishPlayerFinishedTakeDown()
    {
        // After 3 s of scaled time, the queue head's full damage is applied to the enemy without
        // removing it from the queue.
        yield return new WaitForSeconds(3);
        ApplyDamage(false, queuedAttacks[0].damage);
    }

    //Called after the enemy hits the takedown banner
    public void EnemyFinishedReactingToTakedown()
    {
        // Only during the final takedown: playing Death at normalized time 1 with speed 0 holds
        // the enemy on the last death frame.
        if (finalTakedown)
        {
            enemyAnimator.Play("Death", 0, 1f);
            enemyAnimator.speed = 0;

        }
    }


    public void PlayerChargeForward()
    {
    }

    public void PlayerJumpBack()
    {
    }

    /// Checks to see if the player is currently attacking so they can block.
    public void CheckForPlayerBlock()
    {
        // Uses the same test as HitPlayer's block branch, so the block pose matches how the next
        // hit will be treated.
        if (currentBlock > 0 && !playerIsAttacking && !turtleSwaping)
        {
            playerAnimator.SetBool("block", true);
        }
    }

    /// Switchs emeny to idle left or idle right.
    public void SwitchEnemyMoveIdle()
    {
        // Toggles rather than sets, so each event flips between the two idle poses.
        enemyAnimator.SetBool("idle left", !enemyAnimator.GetBool("idle left"));
    }

    /// Switchs player to idle left or idle right.
    public void SwitchPlayerMoveIdle()
    {
        playerAnimator.SetBool("idle left", !playerAnimator.GetBool("idle left"));
    }


    /// Handles the behavior needed when the grenade explodes when its timer hits 0.
    public void GrenadeExploded(float dmg)
    {
        // The explosion ends any player attack first. Because playerIsAttacking is then false, the
        // hit reaction below depends only on turtleSwaping.
        if (playerIsAttacking)
        {
            playerIsAttacking = false;
            playerFinishedAttack = true;
        }

        bossCameraMove = true;
        // originalCamRotation is captured before the camera holder moves to 2 units above and 8.14
        // behind the grenade, as ThrowGrenade and ContinueKickingGrenade also do.
        originalCamRotation = fightCameraHolder.localEulerAngles;

        fightCameraHolder.DOMove(currentBossProp.transform.position + new Vector3(0, 2, -8.14f), 0.5f).OnComplete(() => {
            FinishedDoingBossZoomIn(1f);
        });
        StartCoroutine(AllowTurtleSwitching());
        AudioController.Play("sfx_lorddregg_missile_explode");
        if (!playerIsAttacking && !turtleSwaping)
        {
            playerAnimator.SetBool("hit", true);
            // Two X tweens: 1 unit left over 0.2 s, then to -2.4 after a 0.2 s delay, the same x
            // PlayerKickedGrenade returns to.
            playerHolder.DOLocalMoveX(playerHolder.localPosition.x - 1, .2f);
            playerHolder.DOLocalMoveX(-2.4f, .2f).SetDelay(.2f);

        }
        // The boss type's special damage is used, not currentEnemyDamage, and it applies whether
        // or not the player was blocking.
        ApplyDamage(true, bossTileType.BossSpecialAbilityDamage);
        StartCoroutine(FinishPlayerHit());
        
        // Deactivating the special, clearing didMakeBossProp and hiding the countdown end the
        // grenade phase.
        gameplayManager.BossSpecialAbilityActive(false);
        didMakeBossProp = false;

        bossCountdownText.gameObject.SetActive(false);

    }


    /// Throw the grenade when the boss special appears on the screen
    public void ThrowGrenade()
    {
        bossCameraMove = true;
        originalCamRotation = fightCameraHolder.localEulerAngles;

        fightCameraHolder.DOMove(enemyHolder.position + new Vector3(-6.58f, 2.043f, -8.14f), 0.5f).OnComplete(() => {
            FinishedDoingBossZoomIn(1f);
        });

        // didMakeBossProp and salCommanderTossedGrenade mark a live grenade. StartKickingGrenade
        // clears the second flag, and DestroyGrenade or GrenadeExploded the first.
        didMakeBossProp = true;
        salCommanderTossedGrenade = true;
        currentBossProp = Instantiate(bossTileType.BossProp);
        // The grenade spawns at the object tagged GrenadeHand, so one must exist in the scene, or
        // FindGameObjectWithTag returns null.
        currentBossProp.transform.position = GameObject.FindGameObjectWithTag("GrenadeHand").transform.position;

        bossCountdownText.gameObject.SetActive(true);

        currentBossProp.GetComponent<Grenade>().Init(this, bossCountdownText);

        // The grenade drops 3 units left to y 0 over 0.25 s, then its ground-hit particle plays.
        currentBossProp.transform.DOMove(new Vector3(currentBossProp.transform.position.x - 3, 0, currentBossProp.transform.position.z),.25f).OnComplete(currentBossProp.GetComponent<Grenade>().PlayGrenadeHitGroundParticle);
        enemyAnimator.SetBool("special", false);

        gameplayManager.BossSpecialAbilityActive(true);

        // Started by name so that StartKickingGrenade's StopCoroutine("PlayWarningSound") can stop
        // it. The string form of StopCoroutine only stops coroutines started with a string.
        StartCoroutine("PlayWarningSound");
    }

    // If the grenade still exists and it was deactivated, then the player should kick it.
    public void DidDeactivateBossObject()
    {
        // Only sets shouldDoGrenadeKick when a grenade exists; the kick is not started here.
        if (currentBossProp != null)
        {
            shouldDoGrenadeKick = true;
        }
    }

    // If the corutine returned to here the player should immediately start the kick animation and run towards the grenade.
    private void StartKickingGrenade()
    {
        StopCoroutine("PlayWarningSound");
        // The player runs to x -12 in 0.25 s, and ContinueKickingGrenade runs on completion. The
        // grenade timer and toss flag reset at once.
        playerHolder.DOMoveX(-12, .25f).OnComplete(ContinueKickingGrenade);

        salGrenadeTimer = 0f;
        salCommanderTossedGrenade = false;

        bossCountdownText.gameObject.SetActive(false);
    }

    // Move the camera and kick the grenade.
    private void ContinueKickingGrenade()
    {
        // The grenade can be gone by the time the run ends, in which case the kick does nothing.
        if (currentBossProp != null)
        {
            bossCameraMove = true;
            originalCamRotation = fightCameraHolder.localEulerAngles;

            fightCameraHolder.DOMove(currentBossProp.transform.position + new Vector3(0, 2, -8.14f), 0.5f).OnComplete(() => {
                FinishedDoingBossZoomIn(0.5f);
            });

            // FinishGrenadeKick clears grenade_kick 0.05 s later, so it acts as a trigger.
            playerAnimator.SetBool("grenade_kick", true);
            StartCoroutine(FinishGrenadeKick());

            gameplayManager.BossSpecialAbilityActive(false);

            //Stop the grenade timer
            currentBossProp.GetComponent<Grenade>().enabled = false;

            //Slow down game to draw player's eye to the kick
            StartCoroutine(SlowDownGrenadeKick());
        }
 
    }

    private IEnumerator SlowDownGrenadeKick()
    {
        // Full speed for 0.4 s, then quarter speed. The second wait is scaled, so it lasts about 1
        // s in real time.
        yield return new WaitForSeconds(0.4f);
        Time.timeScale = 0.25f;
        yield return new WaitForSeconds(0.25f);
        Time.timeScale = 1f;
    }

    //Kicked the grenade after doing the kick animation, send it flying
    public void PlayerKickedGrenade()
    {
        AudioController.Play("sfx_grenade_kicked");
        // The grenade flies 200 units right over 1 s and is destroyed on completion. Meanwhile the
        // player walks back to x -2.4.
        currentBossProp.transform.DOMove(currentBossProp.transform.position + new Vector3(200, 0, 0), 1f).OnComplete(DestroyGrenade);
        playerHolder.DOMoveX(-2.4f, 1f);
    }

    //Called after the grenade is kicked past the boundaries
    private void DestroyGrenade()
    {
        //Enable the player to attack again
        playerFinishedAttack = true;
        playerIsAttacking = false;

        Destroy(currentBossProp);
        didMakeBossProp = false;
    }

    // Resets the kick animation shortly after it starts.
    private IEnumerator FinishGrenadeKick()
    {
        yield return new WaitForSeconds(.05f);
        playerAnimator.SetBool("grenade_kick", false);
        // Also re-enables turtle switching and hands the turn back through enemyFinishedAttack.
        SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_boss_defuse", 100, 3, 2);
        StartCoroutine(AllowTurtleSwitching());
        enemyFinishedAttack = true;
    }


    /// Activates the armaggon super laser deal.
    public void ActivateBossChargeAttack()
    {
        Debug.Log("ActivateBossChargeAttack");
        if (playerIsAttacking)
        {
            playerIsAttacking = false;
            playerFinishedAttack = true;
        }

        // The fire particle is unparented so it stays in world space. FinishBossChargeAttack
        // reparents it under bossChargeParticle's parent and restores its stored local position
        // and rotation.
        bossChargeFireParticle.transform.parent = null;
        bossChargeFireParticle.SetActive(true);

        gameplayManager.BossSpecialAbilityActive(false);

        // currentEnemyDamage takes the special's damage, so a HitPlayer during this attack applies
        // it. EnemyFinishedAttack rolls a normal value afterward.
        currentEnemyDamage = bossTileType.BossSpecialAbilityDamage;
        enemyAnimator.SetBool("boss_attack", true);
        Debug.Log("enemyIsAttacking is true");
        bossChargingSpecial = false;
        StartCoroutine(AllowTurtleSwitching());
        enemyIsAttacking = true;
        StartCoroutine(FinishBossChargeAttack());
    }

    /// Stop the laser after 1 second.
    private IEnumerator FinishBossChargeAttack()
    {
        // boss_attack is held for 0.1 s as a trigger, and the fire particle stays visible for 1 s
        // in total.
        yield return new WaitForSeconds(.1f);
        enemyAnimator.SetBool("boss_attack", false);
        yield return new WaitForSeconds(.9f);
        bossChargeFireParticle.SetActive(false);
        bossChargeFireParticle.transform.parent = bossChargeParticle.transform.parent;
        bossChargeFireParticle.transform.localPosition = bossChargeFireParticleStartPos;
        bossChargeFireParticle.transform.localEulerAngles = bossChargeFireParticleStartRot;
    }

    // Was the boss charging attack stopped during the right time?
    public void DidStopBossChargeAttack()
    {
        // The stop counts only when layer 3 weight is exactly 1. Stopping
        // BossWaitToFireChargeAttack by name works only if it was started with its string name.
        if (enemyAnimator.GetLayerWeight(3) == 1)
        {
            gameplayManager.BossSpecialAbilityActive(false);
            SaveController.Instance.TutorialCaptainVreen = true;
            turtleShouldDoChargeAttackCounter = true;
            StopCoroutine("BossWaitToFireChargeAttack");
        }
    }

    // Was the mask removed during the right time?
    public bool DidStopUnmask()
    {
        // The opposite timing: unmasking succeeds only when layer 3 weight is exactly 0, and the
        // return value reports whether it did.
        if (enemyAnimator.GetLayerWeight(3) == 0)
        {
            SaveController.Instance.TutorialArmaggon = true;
            turtleShouldDoUnmask = true;
            return true;
        }
        else
        {
            return false;
        }
    }

    // After a second give the player time to resume.
    private IEnumerator FinishStoppingBossChargeAttack()
    {
        yield return new WaitForSeconds(1);
        Debug.Log("playerCanAttack: TRUE");
        // After 1 s of scaled time, player attacks are allowed again and the enemy turn is marked
        // finished.
        playerCanAttack = true;
        enemyFinishedAttack = true;
    }

    public void FinishedHelperAnimation()
    {

    }

    /// Set the support turtle order.
    public void SetSupportTurtlePowerOrder(List<Turtle> turtles)
    {
        // Stores the caller's list reference, so later changes to that list show up in
        // supportTurtleOrder.
        supportTurtleOrder = turtles;
    }

}

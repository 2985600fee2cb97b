/*
 * Handles the end of a fight for either side: a defeated character blinks and is removed, the run
 * ends or offers a revive, and a revive resets the fight. DestroyDefeatedCharacter waits on the
 * shared health table, the locked-turtle set and the revive-popup flag. It then either hands off
 * to the lose screen or revive screen, or clears the attack and shift flags so the fight can go
 * on. GameOver and PlayerRevived reset the same shared flags, tweens and animators. The setters
 * near the end only store particle and prefab objects that other parts of the class use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using DG.Tweening;
using UnityEngine.UI;
using System.Linq;

public partial class FightManager : BaseManager
{
    IEnumerator DestroyDefeatedCharacter(Animator character)
    {
        // The Unity null check on gameObject skips the whole sequence if the object is gone, but
        // the flag resets at the end still run.
        if(character.gameObject != null)
        {
            GameObject go = character.gameObject;
            yield return new WaitForSeconds(1f);

            // A match on any of the four turtle clone names marks the defeated character as the
            // player's side.
            if(go.name == "Mikey(Clone)" || go.name == "Leo(Clone)" || go.name == "Raph(Clone)" || go.name == "Don(Clone)")
            {
                bool allTurtlesDead = true;
                // On a boss level, one turtle with health above zero that is not locked is enough
                // to keep the fight going. On other levels the first turtle death ends it.
                if(isBossLevel)
                {
                    foreach(KeyValuePair<string, float> kvp in allTurtleCurrentHealth)
                    {
                        if(kvp.Value > 0 && !LockedTurtles.Contains(kvp.Key))
                        {
                            allTurtlesDead = false;
                            break;
                        }
                    }
                }

                if(!isBossLevel || allTurtlesDead)
                {
                    if(!showRevivePopup)
                    {
                        // The early yield break skips the flag resets at the end of this method,
                        // because the lose screen takes over.
                        StartCoroutine(WaitForLoseScreen());
                    playerParticleHitParent.GetChild(1).gameObject.SetActive(false);
                    yield break;
                    }
                    else
                    {
                        // This path also exits before the blink and the flag resets, and leaves
                        // the revive screen to continue.
                        ShouldShowReviveScreen();
                        yield break;
                    }
                }
                else
                {
                    turtleDeathCameraMove = false;
                }
            }
            else
            {
                enemyDeathCameraMove = false;
            }

            // Eight SetActive toggles 0.125 s apart give about one second of blinking. The
            // character ends visible before the final hide or destroy.
            yield return new WaitForSeconds(1f);

            character.enabled = false;
            go.SetActive(false);

            yield return new WaitForSeconds(.125f);
            go.SetActive(true);

            yield return new WaitForSeconds(.125f);
            go.SetActive(false);

            yield return new WaitForSeconds(.125f);
            go.SetActive(true);

            yield return new WaitForSeconds(.125f);
            go.SetActive(false);

            yield return new WaitForSeconds(.125f);
            go.SetActive(true);

            yield return new WaitForSeconds(.125f);
            go.SetActive(false);

            yield return new WaitForSeconds(.125f);
            go.SetActive(true);

            yield return new WaitForSeconds(.125f);

            // Enemies are destroyed outright and their attack flags cleared. Turtles are only
            // hidden so they can be revived or swapped back in.
            if(go.name != "Mikey(Clone)" && go.name != "Leo(Clone)" && go.name != "Raph(Clone)" && go.name != "Don(Clone)")
            {
                Destroy(go);
                enemyIsAttacking = false;
                enemyCanAttack = false;
                enemyFinishedAttack = true;
            }
            else
            {
                go.SetActive(false);
                playerIsAttacking = false;
                playerCanAttack = false;
                playerFinishedAttack = true;
            }
        }

        waitingOnTurtleDeath = false;
        playerCanShift = true;
        enemyCanShift = true;
    }

    public override void GameOver()
    {
        Debug.Log("FightManager: GameOver");
        if(playerFlashingBarTween != null) playerFlashingBarTween.Kill();
        playerFlashingBar.color = new Color(1, 0, 0, 0);
        // A level that ends without the enemy being dizzied adds one to the tutorial counter. A
        // level where it was dizzied resets the counter to zero.
        if(!didDizzyEnemy)
        {
            SaveController.Instance.TutorialCurrentLevelsWithoutDizzying++;
        }
        else
        {
            SaveController.Instance.TutorialCurrentLevelsWithoutDizzying = 0;
        }
        base.GameOver();

        enemyAnimator.SetLayerWeight(1,0);

        StopCoroutine("PlayWarningSound");
        // Stopping every coroutine also ends any DestroyDefeatedCharacter blink that is still
        // running.
        StopAllCoroutines();
        // Missiles are destroyed from the front until the list is empty, so none stay in the scene
        // after the game ends.
        while(dreggMissiles.Count > 0)
        {
            Destroy(dreggMissiles[0]);
            dreggMissiles.RemoveAt(0);
        }

        if(currentBossProp != null)
        {
            Destroy(currentBossProp);
        }
    }

    public override void PlayerRevived()
    {
        base.PlayerRevived();
        finalTakedown = false;
        // Health returns to the full maximum, not to the value before death.
        currentPlayerHealth = maxPlayerHealth;
        MatchCamera.gameObject.SetActive(true);
        playerAnimator.gameObject.SetActive(true);
        playerAnimator.SetBool("dead", false);
        ApplyDamage(true, 0);

        playerParticleHitParent.GetChild(1).gameObject.SetActive(false);

        enemyAnimator.SetBool("takedown", false);
        enemyAnimator.enabled = true;
        // Enemy damage is re-rolled from the enemyPower bounds plus the current attack boost.
        currentEnemyDamage = Random.Range(enemyPower[0], enemyPower[1]+1) + enemyAttackBoost;
        enemyAnimator.transform.localPosition = Vector3.zero;
        Debug.Log("enemyIsAttacking is FALSE");
        enemyIsAttacking = false;
        enemyFinishedAttack = true;
        enemyOnLastAttack = false;
        playerCanShift = true;
        enemyCanShift = true;
        waitingOnTurtleDeath = false;
        turtleDeathCameraMove = false;
        gameplayManager.ActivePauseButton(true);
        // The flags cleared above match the ones DestroyDefeatedCharacter would have reset if the
        // lose or revive path had not exited early.
        isReviving = false;
    }



    IEnumerator FinishPlayerAttack()
    {
        yield return new WaitForSeconds(0.00001f); //We do this so that the animation has a chance to actually start so we don't set the value to true right before the animation happens
        float totalWaitTime = 0.4f; // How long to wait for before going to the next attack - changes based on the attack type
        // The index check falls back to 0.4 s for any attack type beyond the speeds array. For
        // example, a type cast to 2 with five speeds uses playerAttackSpeeds[2].
        if((int)queuedAttacks[0].type < playerAttackSpeeds.Length)
        {
            totalWaitTime = playerAttackSpeeds[(int)queuedAttacks[0].type];
        }

        string attackString = queuedAttacks[0].type.ToString();

        // An attack counts as a power attack when its power exceeds the strong-hit threshold or
        // its type comes after Booyakasha. Either case sets the wait to 1.4 s.
        bool powerAttack = queuedAttacks[0].power > gameplayManager.GetStrongHit() || queuedAttacks[0].type > AttackType.Booyakasha;

        if(powerAttack)
        {
            totalWaitTime = 1.4f;
            if(queuedAttacks[0].type != AttackType.Weapon)
            {
            }

        }
    }

    IEnumerator TakedownEnemy()
    {
        turtleSwaping = true;
        yield return new WaitForSeconds(.2f);
        // WaitForSeconds runs on scaled time, so at a timeScale of 0.1 the next 0.2 s wait lasts
        // about 2 real seconds.
        Time.timeScale = .1f;
        AudioController.StopMusic(0.25f);
        AudioController.Play("sfx_takedown");
        AudioController.Play("sfx_win_screen_music_cue");
        yield return new WaitForSeconds(.2f);
    }

    public IEnumerator TakedownKingDragon()
    {
        // The gameplay canvas and match camera are hidden before the enemy animator is reset.
        transform.parent.Find("GameplayCanvas").gameObject.SetActive(false);

        MatchCamera.gameObject.SetActive(false);

        yield return new WaitForSeconds(.1f);

        // Every listed attack, hit and death bool is cleared, and layer 1 is zeroed, so no attack
        // or reaction state stays active on the enemy.
        enemyAnimator.SetLayerWeight(1, 0);
        enemyAnimator.SetBool("special", false);
        enemyAnimator.SetBool("jump in", false);
        enemyAnimator.SetBool("mega hit", false);
        enemyAnimator.SetBool("hit", false);
        enemyAnimator.SetBool("kick", false);
        enemyAnimator.SetBool("attack4", false);
        enemyAnimator.SetBool("takedown", false);
        enemyAnimator.SetBool("dead", false);
        enemyAnimator.SetBool("attack", false);
        enemyAnimator.SetBool("alt punch", false);

    }

    /// <summary>
    /// Updates the locations of all queued attack item uis. We need this as we can remove and add queued attacks at any time (especially in testing)
    /// </summary>
    /// <param name="uiList">The list of the queued attack UIs, which are transforms</param>
    public void UpdateQueuedItemPositions(List<Transform> uiList)
    {
        for (int a = 0; a < uiList.Count; a++)
        {
            // Items are spaced 82 units apart along x by their list index, so index 3 sits at 246.
            // The method is called again after any add or remove to close gaps.
            uiList[a].localPosition = new Vector3(82 * a, 0, 0);
        }
    }

    public void SetEnemyBoardHitParticle(GameObject obj)
    {
        enemyBoardHitParticle = obj;
    }

    public void SetEnemyShootingParticle(GameObject obj)
    {
        enemyShootingParticle = obj;
    }

    public void SetZombieCaptainHitParticle(GameObject obj)
    {
        zombieCaptainHitParticle = obj;
    }

    public void SetSalCommanderPrefab(GameObject obj)
    {
        salCommanderPrefab = obj;
        // The stored object is placed at -1000 on each axis right after it is assigned.
        salCommanderPrefab.transform.position = new Vector3(-1000f, -1000f, -1000f);
    }
}

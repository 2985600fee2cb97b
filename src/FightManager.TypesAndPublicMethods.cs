/*
 * Declares the attack kinds and the queued-attack record, resolves a dropped icicle into either a
 * full KO sequence or a brief enemy hit, and handles animation events. It also exposes public
 * calls that slide the fighters together, run the final-takedown camera orbit and leaderboard
 * report, spawn helper-turtle particles and report fight health. These share state: queuedAttacks
 * feeds both the animator-flag clearing in CloseDistance and the projected enemy health in
 * GetFightHealth. The camera and KO-explosion parenting set up by StartPlayerTakedownSlow is
 * undone at the end of the KO branch of FinishDroppingIcicle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using System;
using DG.Tweening;
using UnityEngine.UI;
using TMNT_Data;

public partial class FightManager : BaseManager
{
	#region Variables

	#region Private Variables

	/// <summary>
	/// In CloseDistance, member names are lowercased into animator parameter names, so Kick clears
	/// "kick", "med_kick" and "high_mega kick"; renaming a member changes which parameters are
	/// reset.
	/// </summary>
	private enum AttackType
	{
		Punch,
		Kick,
		Weapon,
		Combo,
		Booyakasha,
		SupportLeo,
		SupportRaph,
		SupportDon,
		SupportMikey
	}

	/// <summary>
	/// GetFightHealth subtracts damage from the enemy's health, and CloseDistance reads type from
	/// the first queued entry.
	/// </summary>
	private struct QueuedAttack
	{
		public AttackType type;
		public int power;
		public float damage;
	}

    #endregion

	#endregion
	
	#region Coroutines
	/// <summary>
	/// At zero or lower enemy health this plays the KO sequence and ends the game with a win;
	/// otherwise the enemy only flinches for 0.1 seconds.
	/// </summary>
	private IEnumerator FinishDroppingIcicle()
    {
        if(currentEnemyHealth <= 0)
        {
            enemyAnimator.SetBool("dead", true);
            koExplosion.gameObject.SetActive(true);
            enemyParticleHitParent.Find("Punch_Med").gameObject.SetActive(false);
            enemyParticleHitParent.Find("Punch_High").gameObject.SetActive(false);
            enemyParticleHitParent.Find("Hit_NoDamage").gameObject.SetActive(false);

            yield return new WaitForSeconds(0.2f);

            enemyAnimator.SetBool("hit", false);
            enemyAnimator.SetBool("mega hit", false);

            FadeOutSprite.gameObject.SetActive(true);

            // Time scale eases back to 1 over 0.5 seconds, while the black fade waits 1.75 seconds
            // and then takes one second.
            DOTween.To(() => Time.timeScale, x => Time.timeScale = x, 1, 0.5f);
            DOTween.To(() => FadeOutSprite.color, x => FadeOutSprite.color = x, new Color(0.0f, 0.0f, 0.0f, 1.0f), 1f).SetDelay(1.75f).SetEase(Ease.Linear);

            yield return new WaitForSeconds(0.25f);

            enemyAnimator.SetBool("dead", false);

            yield return new WaitForSeconds(0.25f);

            fightCamera.Find("KOParticle").gameObject.SetActive(true);
            fightCamera.Find("TakedownKO").DOScale(Vector3.one, 0.5f);

            // The guard keeps the KO sounds from stacking if they are already playing.
            if (!AudioController.IsPlaying("sfx_ko"))
            {
                AudioController.Play("sfx_ko");
                AudioController.Play("sfx_turtle_defeat_stars_explosion");
            }

            yield return new WaitForSeconds(2.5f);

            // Every hit particle is switched off, not just the three disabled at the start.
            for (int i = 0; i < enemyParticleHitParent.childCount; i++)
            {
                enemyParticleHitParent.GetChild(i).gameObject.SetActive(false);
            }

            // This reverses the reparenting from StartPlayerTakedownSlow so the camera and KO
            // explosion are back in place before GameOver runs.
            fightCameraHolder.parent = this.transform;
            takedownRotationPoint.localEulerAngles = Vector3.zero;
            koExplosion.gameObject.SetActive(false);
            koExplosion.parent = takedownRotationPoint;
            fightCamera.Find("KOParticle").gameObject.SetActive(false);
            fightCamera.Find("TakedownKO").localScale = Vector3.zero;

            gameplayManager.GameOver(true, 0);
        }
        else
        {
            enemyAnimator.SetBool("hit", true);

            yield return new WaitForSeconds(0.1f);

            enemyAnimator.SetBool("hit", false);
        }
    }
	#endregion
	
	#region Animation Events
    /// <summary>
    /// Dropping layer 2 to zero weight stops that layer from overriding the base animation.
    /// </summary>
    public void PlayerFinishedZombieRipOff()
    {
        playerAnimator.SetLayerWeight(2, 0);
    }
    
    public void DreggFiredMissiles()
    {
        // The special flag is cleared before the tiles are made so the special animation does not
        // loop.
        enemyAnimator.SetBool("special", false);
        MakeDreggTiles();
    }
    #endregion
	
	#region Public Methods
    public void CloseDistance(bool isPlayer, float time)
    {
        StopCoroutine("DoRandomIdleMovement");

        #region Reset Dash Blending

        // The current dash layer weight is tweened to zero over 0.25 seconds through
        // BlendLayerWeights; the old tween is killed first so two tweens never write the same
        // weight.
        float val = playerAnimator.GetLayerWeight(3);
        playerDashBlendTween.Kill();
        playerDashBlendTween = DOTween.To(() => val, x => val = x, 0.0f, 0.25f).OnUpdate(delegate { BlendLayerWeights(true, val); });

        // An index of -1 means the enemy has no dash layer, so it is left alone.
        if (enemyDashIndex != -1)
        {
            float enemyVal = enemyAnimator.GetLayerWeight(enemyDashIndex);
            enemyDashBlendTween.Kill();
            enemyDashBlendTween = DOTween.To(() => enemyVal, x => enemyVal = x, 0.0f, 0.25f).OnUpdate(delegate { BlendLayerWeights(false, enemyVal); });
        }

        #endregion

        // In-flight moves on both holders are killed so the new move below is not overridden.
        enemyHolder.DOKill();
        playerHolder.DOKill();

        if (isPlayer)
        {
            // The player stops startXDistance minus offset short of the enemy. With startXDistance
            // 5, an enemy at x 10 and a Vreen enemy (offset 2.25), the target is 10 - 2.75 = 7.25;
            // with the default offset of 1 it would be 6.
            float offset = 1;

            if (enemyList.Count > 0)
            {
                if (enemyList[0].Type == Enemy.EnemyType.Vreen)
                {
                    offset = 2.25f;
                }
                else if (enemyList[0].Type == Enemy.EnemyType.Armaggon)
                {
                    offset = 3.6f;
                }
            }

            playerHolder.DOLocalMoveX(enemyHolder.position.x - (startXDistance - offset), time);
            // When the helmet is not open, every strength and mega variant of the first queued
            // attack's animator flag is cleared.
            if (!playerAnimator.GetBool("open_helmet") && queuedAttacks.Count > 0)
            {
                string type = queuedAttacks[0].type.ToString();
                playerAnimator.SetBool(type.ToLower(), false);
                playerAnimator.SetBool("med_" + type.ToLower(), false);
                playerAnimator.SetBool("low_" + type.ToLower(), false);
                playerAnimator.SetBool("high_" + type.ToLower(), false);
                playerAnimator.SetBool("mega " + type.ToLower(), false);
                playerAnimator.SetBool("med_mega " + type.ToLower(), false);
                playerAnimator.SetBool("low_mega " + type.ToLower(), false);
                playerAnimator.SetBool("high_mega " + type.ToLower(), false);
            }
        }
        else
        {
            // The enemy moves to startXDistance ahead of the player, and its attack flags are
            // cleared.
            enemyHolder.DOLocalMoveX(playerHolder.position.x + startXDistance, time);

            enemyAnimator.SetBool("attack", false);
            enemyAnimator.SetBool("kick", false);
            enemyAnimator.SetBool("alt punch", false);
            enemyAnimator.SetBool("attack4", false);
        }
    }
    public Camera GetFightManagerCamera()
    {
        return fightCamera.camera;
    }
    /// <summary>
    /// The Gun-tagged object is looked up on every call. Only child 0's Animator is driven, with
    /// exactly one of unfold or fold set true and fire off.
    /// </summary>
    public void SpacePirateUnfoldGun()
    {
        GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("unfold", true);
        GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("fold", false);
        GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("fire", false);
    }
    public void SpacePirateFoldGun()
    {
        GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("unfold", false);
        GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("fold", true);
        GameObject.FindGameObjectWithTag("Gun").transform.GetChild(0).GetComponent<Animator>().SetBool("fire", false);
    }
    /// <summary>
    /// The flag is cleared before the popup is shown, so later calls do nothing until
    /// showRevivePopup is set again. Time scale and pause are restored first.
    /// </summary>
    public void ShouldShowReviveScreen()
    {
        if (showRevivePopup)
        {
            Time.timeScale = 1.0f;

            showRevivePopup = false;

            gameplayManager.TogglePause(false);

            ScreenManager.Instance.ShowPopup("Revive");
        }

    }
    /// <summary>
    /// The value returned is isReviving, not showRevivePopup.
    /// </summary>
    public bool GetShowRevivePopup()
    {
        return isReviving;
    }
    public void StartEnemyTakedownSlow()
    {
    }

    /// <summary>
    /// Nothing happens unless finalTakedown is set.
    /// </summary>
    public void StartPlayerTakedownSlow()
    {
        if (finalTakedown)
        {
            GetResultBonuses();

            Enemy[] enemies = ScreenManager.Instance.CurrentEnemies;

            int defeatScore = 0;

            for (int i = 0; i < enemies.Length; i++)
            {
                defeatScore += enemies[i].DefeatScore;
            }

            // For example, a score of 2000, health bonus 0.5, time bonus 2, win streak 4 and
            // defeat score 300 gives 2000 + 500 + 1000 + 300 + 300 = 4100. The streak term is
            // capped at 1500 and is -100 for a streak of 0. The cast truncates the total.
            int score = (int)(gameplayManager.CurrentScore + ScreenManager.Instance.HealthBonus * 1000f + ScreenManager.Instance.TimeBonus * 500
                    + Mathf.Min((ScreenManager.Instance.CurrentWinStreak - 1) * 100, 1500)
                    + defeatScore);

            if (Social.localUser.authenticated)
            {
                // The leaderboard id pads the level to two digits, so level 3 reports to
                // "TMNT_Level03_Leaderboard". Nothing is sent unless the local user is
                // authenticated.
                Social.ReportScore(score, "TMNT_Level" + ScreenManager.Instance.CurrentLevel.LevelNumber.ToString("00") + "_Leaderboard", null);
            }

            slowForFinalTakeDown = true;

            // The explosion is detached so it stays 2 units above the enemy while the camera
            // orbits.
            koExplosion.parent = null;
            koExplosion.transform.position = enemyHolder.position + new Vector3(0, 2, 0);

            // The pivot sits 2.4 units left of the enemy, and the camera holder becomes its child,
            // so turning the pivot swings the camera around.
            takedownRotationPoint.position = enemyHolder.position - new Vector3(2.4f, 0, 0);
            fightCameraHolder.parent = takedownRotationPoint;

            koExplosion.parent = null;
            
            // A quick 0.4-second move is followed by a slow 6-second drift that starts once the
            // first move ends.
            fightCameraHolder.DOLocalMove(new Vector3(-3.56f, 4.12f, -13.44f), 0.4f);
            fightCameraHolder.DOLocalMove(new Vector3(-4.08f, 4.29f, -15.2f), 6f).SetDelay(0.4f);

            fightCameraHolder.DOLocalRotate(new Vector3(5.361722f, 18.77312f, 1.819203f), 0.4f);

            StopCoroutine("DoRandomIdleMovement");

            playerHolder.DOKill();
            enemyHolder.DOKill();

            enemyAnimator.SetLayerWeight(2, 0);

            // Combo and dizzy state are reset so neither the counter nor the status carries into
            // the takedown.
            currentPlayerCombo = 0;
            currentEnemyComboedTimer = 0;
            enemyIsDizzy = false;
            enemyIsComboed = false;

            comboCountText.gameObject.SetActive(false);
            comboParticle.gameObject.SetActive(false);

            // The pivot makes nearly a full turn in 0.6 seconds at a constant speed.
            takedownRotationPoint.DOLocalRotate(new Vector3(0f, 359.9f, 0.0f), 0.6f, false).SetEase(Ease.Linear);

            StartCoroutine(TakedownEnemy());
        }
    }
    public Transform GetCurrentBossPropFlyToPoint()
    {
        return currentBossProp.transform.Find("FlyToPoint");
    }
    public Transform GetPlayerHealthBarFlyToPoint()
    {
        return playerHealthBar.transform;
    }
    /// <summary>
    /// turtle must be "L", "R", "D" or "M", mapping to TurtleData index 0 to 3; any other value
    /// leaves player null.
    /// </summary>
    public void PlayHelperParticle(string turtle)
    {
        Turtle player = null;

        switch (turtle)
        {
            case "L":
                player = TurtleData[0];
                break;
            case "R":
                player = TurtleData[1];
                break;
            case "D":
                player = TurtleData[2];
                break;
            case "M":
                player = TurtleData[3];
                break;
        }

        // Outside the final takedown, each particle also shakes the camera and makes the enemy
        // flinch for 0.1 seconds.
        if (!finalTakedown)
        {
            ShakeCamera();

            if (enemyAnimator != null)
            {
                enemyAnimator.SetBool("hit", true);
                StartCoroutine(StopEnemyHit());
            }

            
        }

        // The particle spawns at the missile target and is destroyed after 6 seconds.
        GameObject obj = Instantiate(player.ElementParticle);
        obj.transform.position = DreggMissileTarget.position;

        AudioController.Play("sfx_special_attack_particle");

        Destroy(obj, 6);
    }
    IEnumerator StopEnemyHit()
    {
        yield return new WaitForSeconds(0.1f);

        enemyAnimator.SetBool("hit", false);
    }
 
	#region Slomo

    /// <summary>
    /// The helper camera target is reset to zero after 0.05 seconds.
    /// </summary>
    IEnumerator WaitToHelperTarget()
    {
        yield return new WaitForSeconds(0.05f);

        helperCameraMoveTarget = Vector3.zero;
    }
	
	public void HelperSlomo()
	{
	    
	}

    /// <summary>
    /// After one second enemyPerformingSpecial is cleared. The caller must start this as a
    /// coroutine.
    /// </summary>
    public IEnumerator AllowTurtleSwitching()
    {
        yield return new WaitForSeconds(1);

        enemyPerformingSpecial = false;
    }
	
	#endregion
	
	/// <summary>
	/// For the player, block counts as extra health. For the enemy, all queued damage is
	/// subtracted, so health 100 with queued hits of 20 and 15 reports 65, and the result can go
	/// below zero.
	/// </summary>
	public float GetFightHealth(bool player = false)
    {
        if (player)
        {
            return currentPlayerHealth + currentBlock;
        }
        else
        {
            float attackingEnemyHealth = currentEnemyHealth;

            for (int i = 0; i < queuedAttacks.Count; i++)
            {
                attackingEnemyHealth -= queuedAttacks[i].damage;
            }

            return attackingEnemyHealth;
        }
    }
	
	public void SupportTurtleJumpOut()
	{
	}
	#endregion

    /// <summary>
    /// This and OnBossZoomInFinishedAlt both pass 1, so either callback finishes the zoom the same
    /// way.
    /// </summary>
    private void OnBossZoomInFinished()
    {
        FinishedDoingBossZoomIn(1);
    }

    private void OnBossZoomInFinishedAlt()
    {
        FinishedDoingBossZoomIn(1);
    }

}

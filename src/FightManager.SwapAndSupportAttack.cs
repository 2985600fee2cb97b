/*
 * Runs the fight's turtle swap, the chained support attack, pause handling for animators and
 * missiles, camera shake, shield particle fading and the reaction to a landed player hit.
 * SwapTurtle does the immediate work: jump animations, voice line, health bookkeeping and
 * reordering the health-bar rows. It then starts FinishTurtleSwap, which later replaces
 * playerAnimator with the incoming model and re-parents the attachment objects onto it.
 * DoSupportAttack spawns one to three support turtles depending on power, blocking shifting and
 * steering the camera until it restores those flags at the end. HitEnemy updates combo and dizzy
 * state from the first queued attack, shows hit particles, clears the attack bools and hands off
 * to FinishEnemyHit.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;

public partial class FightManager : BaseManager
{
    void SwapTurtle()
    {
        // turtleToSwapTo is the incoming model's animator and starts jumping in at once; the
        // outgoing model only plays its jump-out when it still has health.
        turtleToSwapTo.SetBool("jump in", true);
        if (currentPlayerHealth > 0)
        {
            // Hit and block are cleared on the outgoing model so those states don't stay set while
            // it jumps out.
            playerAnimator.SetBool("hit", false);
            playerAnimator.SetBool("block", false);
            playerAnimator.SetBool("jump out", true);

            SaveController.Instance.PlayVoiceOver(swapTurtle.TurtleName.ToLower() + "_swap", 100, 2, 1);
        }
        else
        {
            // Random.Range with integers excludes the upper bound, so rand3 is 0 or 1, an even
            // choice between the swap line and the eliminated line.
            int rand3 = Random.Range(0, 2);
            if (rand3 == 0)
            {
                SaveController.Instance.PlayVoiceOver(swapTurtle.TurtleName.ToLower() + "_swap", 100, 2, 1);
            }
            else
            {
                SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_eliminated", 100, 2, 1);
            }
            // A knocked-out turtle's attack is ended here by marking it finished.
            playerIsAttacking = false;
            playerFinishedAttack = true;
        }

        SaveController.Instance.SetCurrentTurtle(swapTurtle.TurtleName);
        turtleToSwapTo.transform.parent = playerHolder;
        turtleToSwapTo.transform.localPosition = Vector3.zero;

        gameplayManager.SwapTurtles(currentTurtle, swapTurtle);
        // objToMove keeps the outgoing bar because playerHealthBar is reassigned below, and
        // oldSiblingIndex is that bar's row position before the rows are reordered.
        Transform objToMove = playerHealthBar.transform;
        int oldSiblingIndex = objToMove.parent.GetSiblingIndex();
        playerNameText.text = SaveController.Instance.GetLocalizedText(swapTurtle.TurtleName.ToLower());
        // The bars are found by the path PlayerHealthBars/<TurtleName>/..., so the hierarchy names
        // must match TurtleName exactly, without lowercasing. A missing child makes Find return
        // null, and GetComponent then throws.
        playerHealthBar = BossTopBar.transform.Find("PlayerHealthBars/" + swapTurtle.TurtleName + "/Bar").GetComponent<Image>();
        playerHealthText = BossTopBar.transform.Find("PlayerHealthBars/" + swapTurtle.TurtleName + "/HealthText").GetComponent<TextMeshProUGUI>();
        playerDamageBar = BossTopBar.transform.Find("PlayerHealthBars/" + swapTurtle.TurtleName + "/DamageBar").GetComponent<Image>();
        // The outgoing health is written back before the incoming health is read, so damage taken
        // since the last swap is kept. Both dictionaries must hold the incoming turtle's name, or
        // the indexer throws KeyNotFoundException.
        allTurtleCurrentHealth[currentTurtle.TurtleName] = currentPlayerHealth;
        currentPlayerHealth = allTurtleCurrentHealth[swapTurtle.TurtleName];
        maxPlayerHealth = allTurtleMaxHealth[swapTurtle.TurtleName];

        //Slide positions of old health bar and new one

        objToMove.parent.SetSiblingIndex(playerHealthBar.transform.parent.GetSiblingIndex());
        // The two rows trade sibling indices and then tween to each other's local Y over one
        // second. Both targets are read before either tween has moved, so the rows swap places.
        playerHealthBar.transform.parent.SetSiblingIndex(oldSiblingIndex);
        objToMove.parent.DOLocalMoveY(playerHealthBar.transform.parent.localPosition.y, 1);
        playerHealthBar.transform.parent.DOLocalMoveY(objToMove.parent.localPosition.y, 1);
        // The swap continues in FinishTurtleSwap after the jump animations have had time to play.
        StartCoroutine("FinishTurtleSwap");

    }
    /// <summary>
    /// Completes a swap that SwapTurtle started; it relies on turtleToSwapTo, swapTurtle and
    /// currentTurtle still being set from that call.
    /// </summary>
    IEnumerator FinishTurtleSwap()
    {
        // The jump bools are held for about one frame so the animators pick up the transition,
        // then cleared so it doesn't repeat.
        yield return new WaitForSeconds(0.033f);
        playerAnimator.SetBool("jump out", false);
        turtleToSwapTo.SetBool("jump in", false);
        // Every active object tagged DizzyEye in the scene is hidden.
        GameObject[] turtleDizzyEffect = GameObject.FindGameObjectsWithTag("DizzyEye");
        foreach (GameObject newObj in turtleDizzyEffect)
        {
            newObj.SetActive(false);
        }
        yield return new WaitForSeconds(0.9f);
        // The attachment objects are unparented before the old model may be destroyed, since
        // Destroy would take its children with it. TileFlyToPoint is looked up beside the shield
        // particle under the same parent.
        Transform fightObjectTransform = shieldParticle.transform.parent.Find("TileFlyToPoint");
        fightObjectTransform.parent = null;
        shieldParticle.transform.parent = null;
        playerParticleHitParent.transform.parent = null;

        DreggMissileTarget.transform.parent = null;

        turtleTakeDownCameraPos.parent = null;
        supportPlayerHolder.transform.parent = null;

        // The old model is destroyed only when its stored health is above zero; an eliminated
        // turtle's model is not destroyed here.
        if (allTurtleCurrentHealth[currentTurtle.TurtleName] > 0)
        {
            Destroy(playerAnimator.gameObject);
        }
        playerAnimator = turtleToSwapTo;
        turtleToSwapTo = null;
        playerAnimator.transform.parent = playerHolder;

        playerAnimator.transform.localPosition = Vector3.zero;

        currentTurtle = swapTurtle;

        // Destroy takes effect at the end of the frame, so waiting first keeps the tag searches
        // below from returning a destroyed model's hands and weapons.
        yield return new WaitForSeconds(0.01f);
        playerLeftHand = GameObject.FindGameObjectWithTag("LeftHand");
        playerRightHand = GameObject.FindGameObjectWithTag("RightHand");

        playerLeftWeapon = GameObject.FindGameObjectWithTag("LeftWeapon");
        playerRightWeapon = GameObject.FindGameObjectWithTag("RightWeapon");

        playerLeftHolster = GameObject.FindGameObjectWithTag("LeftHolster");
        playerRightHolster = GameObject.FindGameObjectWithTag("RightHolster");

        // The left weapon may be absent. The right weapon is read without a check, so each turtle
        // model needs a RightWeapon-tagged object.
        if (playerLeftWeapon != null)
        {
            playerLeftHolsterOffset = playerLeftWeapon.transform.localPosition;
            playerLeftHolsterRotation = playerLeftWeapon.transform.localEulerAngles;
        }

        playerRightHolsterOffset = playerRightWeapon.transform.localPosition;
        playerHolsterScale = playerRightWeapon.transform.localScale;
        playerRightHolsterRotation = playerRightWeapon.transform.localEulerAngles;

        // The shield particle moves onto the new model's Shield-tagged object. The hit parent,
        // support holder and takedown camera point are placed on the new model at fixed local
        // offsets.
        shieldParticle.transform.parent = GameObject.FindGameObjectWithTag("Shield").transform;
        shieldParticle.transform.localPosition = new Vector3(0, 0, 0.0029f);
        playerParticleHitParent.transform.parent = playerAnimator.transform;
        playerParticleHitParent.transform.localPosition = new Vector3(0, 2.37f, 0.16f);

        supportPlayerHolder.transform.parent = playerAnimator.transform;
        supportPlayerHolder.transform.localPosition = new Vector3(3, 0, -0.3f);

        turtleTakeDownCameraPos.parent = playerAnimator.transform;
        turtleTakeDownCameraPos.transform.localPosition = new Vector3(-2.17f, 1.05f, -4.16f);

        // The missile target is re-attached only in Missiles boss fights; otherwise it stays
        // unparented from the step above.
        if (bossTileType.BossFightType == BossTileType.BossType.Missiles)
        {
            DreggMissileTarget.transform.parent = playerAnimator.transform;
            DreggMissileTarget.transform.localPosition = new Vector3(0, 2.37f, 0.16f);

        }

        // TileFlyToPoint follows the shield particle's new parent.
        fightObjectTransform.parent = shieldParticle.transform.parent;
        fightObjectTransform.localPosition = new Vector3(0, 2, 0.5f);
        // turtleSwaping is cleared only after every attachment has moved, which marks the swap as
        // complete.
        turtleSwaping = false;

    }

    /// <summary>
    /// Animators are toggled only once gameStarted is set. Missiles are paused only while
    /// dreggMissileTimer is under 15, and null slots in dreggMissiles are skipped.
    /// </summary>
    public override void PauseManager()
    {
        base.PauseManager();
        if (gameStarted)
        {
            playerAnimator.enabled = !paused;
            enemyAnimator.enabled = !paused;
        }
        if (dreggMissileTimer < 15)
        {

            for (int i = 0; i < dreggMissiles.Count; i++)
            {
                if (dreggMissiles[i] != null)
                {
                    dreggMissiles[i].GetComponent<DreggMissile>().Pause();
                }
            }
        }
        // lastDamageTime is reset to the current time on both pause and unpause.
        lastDamageTime = Time.time;
    }

    /// <summary>
    /// power sets how many support turtles join: under 5 gives one (order index 2), 5 or 6 gives
    /// two (indices 2 then 1), and 7 or more gives three (2, 1, 0). For example, power 6 runs the
    /// first and second blocks. During finalTakedown only the first turtle appears, with no camera
    /// moves or voice. supportTurtleOrder needs at least three entries.
    /// </summary>
    IEnumerator DoSupportAttack(int power)
    {
        //We've "hit" the enemy
        helperCameraMove = true;
        // Both sides are blocked from shifting for the whole sequence, and the closing lines
        // restore them.
        doingSupportAttack = true;
        playerCanShift = false;
        enemyCanShift = false;
        // startRot is the camera rotation that each turtle's camera turn returns to.
        Vector3 startRot = originalCamRotation;
        helperCameraMoveTarget = startRot;
        yield return new WaitForSeconds(0.5f);
        supportTurtleAttacksIndex = 2;
        // Any model left in slot 0 from an earlier support attack is removed before a new one is
        // spawned.
        if (supportTurtleAnimator[0] != null)
        {
            Destroy(supportTurtleAnimator[0].gameObject);
        }
        supportTurtleAnimator[0] = Instantiate(supportTurtleOrder[supportTurtleAttacksIndex].GameplayPrefab).GetComponent<Animator>();
        supportTurtleAnimator[0].transform.parent = supportPlayerHolder;
        // The model spawns far off-screen with its support attack bool set, and moves into place
        // one short wait later. The animation is therefore already running when it first shows.
        supportTurtleAnimator[0].transform.localPosition = new Vector3(-1000, -1000, 0);
        supportTurtleAnimator[0].SetBool("support attack", true);
        yield return new WaitForSeconds(0.01f);
        supportTurtleAnimator[0].transform.localPosition = new Vector3(0, 0, -5);
        supportTurtleAnimator[0].SetBool("support attack", false);
        SetupPlayerUpgrades(supportTurtleOrder[supportTurtleAttacksIndex].TurtleName);
        yield return new WaitForSeconds(0.01f);
        // The model slides from z -5 to 0 over 0.75 s. After a 1.25 s delay it rises to (0, 5, -5)
        // over 0.5 s, so the two tweens don't overlap.
        supportTurtleAnimator[0].transform.DOLocalMoveZ(0, 0.75f);
        supportTurtleAnimator[0].transform.DOLocalMove(new Vector3(0, 5, -5), 0.5f).SetDelay(1.25f);
        if (!finalTakedown)
        {
            // Camera tweens are killed, and after 0.4 s the camera aims at the model's Cog bone.
            // That rig path must exist in every support prefab.
            fightCameraHolder.DOKill();
            yield return new WaitForSeconds(0.4f);
            fightCameraHolder.transform.LookAt(supportTurtleAnimator[0].transform.Find("rig:Move_all_ctrl/rig:bones_grp/rig:bones_bind_group/rig:Cog").position);
            yield return new WaitForSeconds(0.01f);

            // With a one-in-three chance (0 of 0..2), a paired line naming the current and support
            // turtle plays. Otherwise the voice priority is set to 3 and that turtle's generic
            // support line plays.
            int rand3 = Random.Range(0, 3);
            if (rand3 == 0)
            {
                SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_support_" + supportTurtleOrder[supportTurtleAttacksIndex].TurtleName, 100, 2, 2);
            }
            else
            {
                SaveController.Instance.SetVOPriority(3);
                AudioController.Play("vo_" + supportTurtleOrder[supportTurtleAttacksIndex].TurtleName.ToLower() + "_support");
            }

            // The camera turns back to startRot over 0.6 s, and the next turtle's block kills this
            // tween if it starts.
            fightCameraHolder.DORotate(startRot, 0.6f, true);
        }

        if (power >= 5 && !finalTakedown)
        {
            yield return new WaitForSeconds(0.75f);
            // The index counts down from 2, so the second turtle is supportTurtleOrder[1].
            supportTurtleAttacksIndex--;
            supportTurtleAnimator[1] = Instantiate(supportTurtleOrder[supportTurtleAttacksIndex].GameplayPrefab).GetComponent<Animator>();
            supportTurtleAnimator[1].transform.parent = supportPlayerHolder;
            supportTurtleAnimator[1].transform.localPosition = new Vector3(-1000, -1000, 0);

            supportTurtleAnimator[1].SetBool("support attack", true);
            fightCameraHolder.DOKill();
            yield return new WaitForSeconds(0.01f);
            supportTurtleAnimator[1].transform.localPosition = new Vector3(0, 0, -5);
            supportTurtleAnimator[1].SetBool("support attack", false);
            SetupPlayerUpgrades(supportTurtleOrder[supportTurtleAttacksIndex].TurtleName);
            yield return new WaitForSeconds(0.01f);
            supportTurtleAnimator[1].transform.DOLocalMoveZ(0, 0.75f);
            supportTurtleAnimator[1].transform.DOLocalMove(new Vector3(0, 5, -5), 0.5f).SetDelay(1.25f);
            yield return new WaitForSeconds(0.4f);

            fightCameraHolder.transform.LookAt(supportTurtleAnimator[1].transform.Find("rig:Move_all_ctrl/rig:bones_grp/rig:bones_bind_group/rig:Cog").position);
            yield return new WaitForSeconds(0.01f);

            int rand3 = Random.Range(0, 3);
            if (rand3 == 0)
            {
                SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_support_" + supportTurtleOrder[supportTurtleAttacksIndex].TurtleName, 100, 2, 2);
            }
            else
            {
                SaveController.Instance.SetVOPriority(3);
                AudioController.Play("vo_" + supportTurtleOrder[supportTurtleAttacksIndex].TurtleName.ToLower() + "_support");
            }

            fightCameraHolder.DORotate(startRot, 0.6f, true);
        }

        if (power >= 7 && !finalTakedown)
        {
            yield return new WaitForSeconds(0.75f);
            // The third turtle uses supportTurtleOrder[0].
            supportTurtleAttacksIndex--;
            supportTurtleAnimator[2] = Instantiate(supportTurtleOrder[supportTurtleAttacksIndex].GameplayPrefab).GetComponent<Animator>();
            supportTurtleAnimator[2].transform.parent = supportPlayerHolder;
            supportTurtleAnimator[2].transform.localPosition = new Vector3(-1000, -1000, 0);
            supportTurtleAnimator[2].SetBool("support attack", true);
            fightCameraHolder.DOKill();
            yield return new WaitForSeconds(0.01f);
            supportTurtleAnimator[2].transform.localPosition = new Vector3(0, 0, -5);
            supportTurtleAnimator[2].SetBool("support attack", false);
            SetupPlayerUpgrades(supportTurtleOrder[supportTurtleAttacksIndex].TurtleName);
            yield return new WaitForSeconds(0.01f);
            supportTurtleAnimator[2].transform.DOLocalMoveZ(0, 0.75f);
            supportTurtleAnimator[2].transform.DOLocalMove(new Vector3(0, 5, -5), 0.5f).SetDelay(1.25f);
            yield return new WaitForSeconds(0.4f);
            fightCameraHolder.transform.LookAt(supportTurtleAnimator[2].transform.Find("rig:Move_all_ctrl/rig:bones_grp/rig:bones_bind_group/rig:Cog").position);
            yield return new WaitForSeconds(0.01f);

            int rand3 = Random.Range(0, 3);
            if (rand3 == 0)
            {
                SaveController.Instance.PlayVoiceOver(SaveController.Instance.GetCurrentTurtle() + "_support_" + supportTurtleOrder[supportTurtleAttacksIndex].TurtleName, 100, 2, 2);
            }
            else
            {
                SaveController.Instance.SetVOPriority(3);
                AudioController.Play("vo_" + supportTurtleOrder[supportTurtleAttacksIndex].TurtleName.ToLower() + "_support");
            }

            fightCameraHolder.DORotate(startRot, 0.6f, true);
        }
        // After 1.5 s the camera is released and the models are destroyed with 0.5 s between them.
        // The destroy checks reuse the spawn conditions, so only spawned slots are touched.
        yield return new WaitForSeconds(1.5f);
        helperCameraMove = false;
        Destroy(supportTurtleAnimator[0].gameObject);
        if (power >= 5 && !finalTakedown)
        {
            yield return new WaitForSeconds(0.5f);
            Destroy(supportTurtleAnimator[1].gameObject);

        }

        if (power >= 7 && !finalTakedown)
        {
            yield return new WaitForSeconds(0.5f);
            Destroy(supportTurtleAnimator[2].gameObject);

        }
        doingSupportAttack = false;
        playerCanShift = true;
        enemyCanShift = true;

        // The voice priority returns to 0 once the sequence ends.
        SaveController.Instance.SetVOPriority(0);
    }

    /// <summary>
    /// Chains five 0.05 s moves, each delayed by i × 0.05 s, to random local offsets within ±2 on
    /// each axis. A final move returns to zero at 0.25 s, so the whole shake lasts 0.3 s.
    /// </summary>
    private void ShakeCamera()
    {
        float power = 2.0f;
        float maxPower = 5f;
        float duration = 0.05f;
        int maxTimes = 5;
        Vector3 tempRot = fightCamera.localEulerAngles;
        for (int i = 0; i < maxTimes; i++)
        {
            fightCamera.DOLocalMove(new Vector3(Random.Range(-power, power), Random.Range(-power, power), Random.Range(-power, power)), duration).SetDelay(i * duration);
        }
        fightCamera.DOLocalMove(Vector3.zero, duration).SetDelay(maxTimes * duration);

    }


    /// <summary>
    /// intAlpha sets the start colour and alpha sets particles already alive. For example, intAlpha
    /// 128 gives 128 / 255 ≈ 0.502.
    /// </summary>
    void UpdateShieldColor(byte alpha, int intAlpha)
    {

        float fAlpha = (float)intAlpha / 255f;
        shieldParticle.startColor = new Color(shieldParticle.startColor.r, shieldParticle.startColor.g, shieldParticle.startColor.b, fAlpha);
        for (int i = 0; i < shieldParticle.transform.childCount; i++)
        {
            // Each child system's start colour takes the root's RGB with the new alpha.
            shieldParticle.transform.GetChild(i).particleSystem.startColor = new Color(shieldParticle.startColor.r, shieldParticle.startColor.g, shieldParticle.startColor.b, fAlpha);
        }
        // GetParticles fills at most the array's length, so only up to 1000 live particles per
        // system are recoloured. The same buffer is reused for each child.
        ParticleSystem.Particle[] p = new ParticleSystem.Particle[1000];
        int numParticlesAlive = shieldParticle.GetParticles(p);


        for (int i = 0; i < numParticlesAlive; i++)
        {
            p[i].color = new Color32(p[i].color.r, p[i].color.g, p[i].color.b, alpha);
        }
        shieldParticle.SetParticles(p, numParticlesAlive);
        for (int i = 0; i < shieldParticle.transform.childCount; i++)
        {
            numParticlesAlive = shieldParticle.transform.GetChild(i).particleSystem.GetParticles(p);
            for (int j = 0; j < numParticlesAlive; j++)
            {
                p[j].color = new Color32(p[j].color.r, p[j].color.g, p[j].color.b, alpha);

            }
            shieldParticle.transform.GetChild(i).particleSystem.SetParticles(p, numParticlesAlive);
        }
    }
    public void HitEnemy(int powerAttack)
    {
        // Layer 3 is read only when the animator has at least four layers, and a zero weight there
        // means the enemy is not blocking.
        if (enemyAnimator.layerCount < 4 || enemyAnimator.GetLayerWeight(3) == 0) //Don't hurt the enemy if they're blocking
        {

            if (!enemyIsDizzy)
            {
                enemyIsComboed = true;
                enemyCanShift = false;
                currentEnemyComboedTimer = 0;
                currentPlayerCombo++;
                // After enemyDizzyCount hits in one combo the enemy is stunned (layer 2) for
                // enemyDizzyWaitTime; Update brings it round.
                if (currentPlayerCombo == enemyDizzyCount)
                {
                    enemyIsDizzy = true;
                    didDizzyEnemy = true;
                    enemyAnimator.SetLayerWeight(2, 1);
                    ScreenManager.Instance.NumOfDizzyCombos++;
                }
                // From the second hit of a combo, and only when the first queued attack deals more
                // than 1 damage, the combo count is shown at full white. The last pair of tweens
                // fades both texts to transparent over enemyHitWaitTime.
                if (currentPlayerCombo >= 2)
                {
                    if (queuedAttacks[0].damage > 1)
                    {
                        comboParticle.particleSystem.Play();
                        comboCountText.text = currentPlayerCombo.ToString();
                        comboCountText.gameObject.SetActive(true);
                        comboFadeTween.Kill();
                        comboHitsFadeTween.Kill();
                        comboCountText.color = new Color(1, 1, 1, 1);
                        comboCountText.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = new Color(1, 1, 1, 1);
                        comboFadeTween = DOTween.To(() => comboCountText.color, x => comboCountText.color = x, new Color(1, 1, 1, 0), enemyHitWaitTime);
                        comboHitsFadeTween = DOTween.To(() => comboCountText.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color, x => comboCountText.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = x,  new Color(1, 1, 1, 0), enemyHitWaitTime);
                        comboFadeTween.Kill();
                        comboHitsFadeTween.Kill();
                        comboFadeTween = DOTween.To(() => comboCountText.color, x => comboCountText.color = x, new Color(1, 1, 1, 0), enemyHitWaitTime);
                        comboHitsFadeTween = DOTween.To(() => comboCountText.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color, x => comboCountText.transform.GetChild(0).GetComponent<TextMeshProUGUI>().color = x, new Color(1, 1, 1, 0), enemyHitWaitTime);
                    }
                }
            }
        }
        // Hit particles are pre-placed children that get switched on. Damage above 2 shows
        // Punch_Med, or Punch_High with bigAttack when powerAttack is non-zero; anything else
        // shows Hit_NoDamage.
        GameObject newObj = null;
        bool bigAttack = false;
        if (queuedAttacks[0].damage > 2)
        {
            if (powerAttack == 0)
            {
                enemyParticleHitParent.Find("Punch_Med").gameObject.SetActive(true);
            }
            else
            {
                enemyParticleHitParent.Find("Punch_High").gameObject.SetActive(true);
                bigAttack = true;
            }
        }
        else
        {
            enemyParticleHitParent.Find("Hit_NoDamage").gameObject.SetActive(true);
        }
        

        //Do Glow particles
        if (queuedAttacks.Count > 0)
        {
            // Weapon and every attack type ordered after it spawn the current turtle's element
            // particle at the missile target, removed after 6 s. Only Weapon itself shakes the
            // camera, and not during the final takedown.
            if (queuedAttacks[0].type == AttackType.Weapon || queuedAttacks[0].type > AttackType.Weapon)
            {
                if (queuedAttacks[0].type == AttackType.Weapon)
                {
                    if (!finalTakedown)
                    {
                        ShakeCamera();
                    }

                }

                newObj = Instantiate(currentTurtle.ElementParticle);
                {
                    newObj.transform.position = DreggMissileTarget.position;
                    AudioController.Play("sfx_special_attack_particle");
                    Destroy(newObj, 6f);
                }
            }
        }

        // Types after Weapon share the weapon bool names. For Weapon the eight bools cleared are
        // weapon, med_weapon, low_weapon, high_weapon, mega weapon, med_mega weapon, low_mega
        // weapon and high_mega weapon; the mega names use a space.
        string attackName = queuedAttacks[0].type.ToString();
        if (queuedAttacks[0].type > AttackType.Weapon)
        {
            attackName = "weapon";
        }
        playerAnimator.SetBool(attackName.ToLower(), false);
        playerAnimator.SetBool("med_" + attackName.ToLower(), false);
        playerAnimator.SetBool("low_" + attackName.ToLower(), false);
        playerAnimator.SetBool("high_" + attackName.ToLower(), false);
        playerAnimator.SetBool("mega " + attackName.ToLower(), false);
        playerAnimator.SetBool("med_mega " + attackName.ToLower(), false);
        playerAnimator.SetBool("low_mega " + attackName.ToLower(), false);
        playerAnimator.SetBool("high_mega " + attackName.ToLower(), false);
        // FinishEnemyHit receives whether the high-power particle was used.
        StartCoroutine(FinishEnemyHit(bigAttack));

    }
}

/*
 * Drives the fighters' random idle shuffling, attaches the chosen turtle's gear, and resets,
 * starts and re-targets the fight. DoRandomIdleMovement picks a clamped target x for one side and
 * tweens the holder there at 10 units per second. Around that move it blends a dash animator layer
 * in and out, and on completion it hands off to WaitToDoRandomIdleMovement so the shuffle can
 * repeat. Restart caches scene references on its first run, returns the per-fight fields, bars and
 * holders to their start state, sets paused and kills the holder tweens; StartFight then clears
 * paused and rolls the enemy wait times, so idle movement runs only after StartFight.
 * SetupSwapTurtle picks the next turtle from a refilling pool, spawns it under the swap holder and
 * calls SetupPlayerUpgrades to rebuild the gear table for it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using TMPro;
using UnityEngine.Assertions;
using UnityEngine.UI;
using UnityEngine.Monetization;
using I2.Loc;
using System.Linq;

public partial class FightManager : BaseManager
{

    //=============== RANDOM IDLE MOVEMENT [START] ===============

    IEnumerator DoRandomIdleMovement(bool isPlayer)
    {
        // Each side shifts only while its own flag is set, and Restart clears both flags. When
        // either check fails, the coroutine ends and nothing in it schedules another move, so the
        // idle chain for that side stops.
        if ((isPlayer && playerCanShift) || (isPlayer == false && enemyCanShift))
        {
            // A reset sets paused to true and StartFight sets it back to false, so no idle movement
            // starts between a reset and the next fight.
            if (paused == false)
            {
                float pos = 0;
                float val = 0f;
                float dist = 0f;
                // A random 0.5 to 1 s delay before each shuffle varies the rhythm between moves.
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 1f));

                if (isPlayer == false)
                {



                    // Half the time the step is +2.5 to +5, otherwise −5 to −2.5, so before
                    // clamping a step is never shorter than 2.5 in either direction.
                    dist = UnityEngine.Random.value > 0.5f ? UnityEngine.Random.Range(2.5f, 5f) : UnityEngine.Random.Range(-5f, -2.5f);
                    pos = enemyHolder.position.x + dist;

                    // Keeps the enemy at least startXDistance and at most 20 units to the right of
                    // the player.
                    pos = Mathf.Max(playerHolder.position.x + startXDistance, pos);
                    pos = Mathf.Min(playerHolder.position.x + 20f, pos);

                    // limit max distance enemy can move forward
                    pos = Mathf.Min(enemyMaxMovement, pos);


                    // dist is recomputed from the clamped target, so the duration matches the real
                    // travel. Example with the player at 0, startXDistance 3 and enemyMaxMovement
                    // 12: an enemy at 10 rolling +4 aims at 14, which is inside 3..20, and the
                    // last clamp caps it to 12, giving dist 2.
                    dist = pos - enemyHolder.position.x;

                    // Constant speed of 10 units per second: dist 2 gives 0.2 s, and a fully
                    // clamped move with dist 0 gives a zero-length tween.
                    float moveTime = Mathf.Abs(dist) / 10f;

                    // DOMoveX uses the transform as its tween target, so DOTween.Kill(enemyHolder)
                    // in Restart stops it without firing OnComplete, which ends the idle chain.
                    // Otherwise, completion hands control to WaitToDoRandomIdleMovement.
                    enemyHolder.DOMoveX(pos, moveTime).OnComplete(() => WaitToDoRandomIdleMovement(false));

                    // Only one dash blend per side is kept. A leftover fade-out from the previous
                    // move is killed so two tweens do not write the layer weight at once.
                    if (enemyDashBlendTween != null) { enemyDashBlendTween.Kill(); }
                    // Ramps the dash layer weight from 0 to 1 over the first half of the move. Its
                    // OnComplete starts a 1 to 0 fade over the second half, so the layer reaches
                    // zero as the holder arrives.
                    enemyDashBlendTween = DOTween.To(() => val, x => val = x, 1f, moveTime / 2f).
                        OnUpdate(() =>
                        {
                            BlendLayerWeights(false, val);
                        }
                    ).OnComplete(() =>
                    {
                        BlendOutOfLayerWeights(false, moveTime / 2f);
                    });

                    // The clamps keep the enemy to the player's right, so moving to a larger x
                    // takes it away from the player and plays dash_backward.
                    if (pos > enemyHolder.position.x)
                    {
                        enemyAnimator.SetBool("dash_forward", false);
                        enemyAnimator.SetBool("dash_backward", true);
                    }
                    else
                    {
                        enemyAnimator.SetBool("dash_forward", true);
                        enemyAnimator.SetBool("dash_backward", false);
                    }
                    // The dash bools are only pulsed; TurnOffDashLooping clears them shortly
                    // after.
                    StartCoroutine(TurnOffDashLooping(false));
                }
                else
                {
                    // Mirror of the enemy branch: the same ±2.5 to 5 step, but the gap clamps keep
                    // the player between startXDistance and 20 units left of the enemy.
                    dist = UnityEngine.Random.value > 0.5f ? UnityEngine.Random.Range(2.5f, 5f) : UnityEngine.Random.Range(-5f, -2.5f);
                    pos = playerHolder.position.x + dist;
                    pos = Mathf.Min(enemyHolder.position.x - startXDistance, pos);
                    pos = Mathf.Max(enemyHolder.position.x - 20f, pos);
                    // limit max distance player can move forward
                    pos = Mathf.Max(playerMaxMovement, pos);


                    // Mathf.Max makes playerMaxMovement a floor on the target x, and since it is
                    // applied last it overrides the gap clamps. Example with the enemy at 5,
                    // startXDistance 3 and playerMaxMovement −8: a player at 0 rolling −4 aims at
                    // −4, which is inside −15..2 and above −8, so dist is −4 and the move takes
                    // 0.4 s.
                    dist = pos - playerHolder.position.x;
                    float moveTime = Mathf.Abs(dist) / 10f;

                    // Same hand-off as the enemy move, keyed to the player side.
                    playerHolder.DOMoveX(pos, moveTime).OnComplete(() => WaitToDoRandomIdleMovement(true));

                    if (playerDashBlendTween != null) { playerDashBlendTween.Kill(); }
                    playerDashBlendTween = DOTween.To(() => val, x => val = x, 1f, moveTime / 2f).
                        OnUpdate(() =>
                        {
                            BlendLayerWeights(true, val);
                        }
                    ).OnComplete(() =>
                    {
                        BlendOutOfLayerWeights(true, moveTime / 2f);
                    });

                    // For the player on the left, a larger x closes on the enemy and plays
                    // dash_forward.
                    if (pos > playerHolder.position.x)
                    {
                        playerAnimator.SetBool("dash_forward", true);
                        playerAnimator.SetBool("dash_backward", false);
                    }
                    else
                    {
                        playerAnimator.SetBool("dash_forward", false);
                        playerAnimator.SetBool("dash_backward", true);
                    }
                    StartCoroutine(TurnOffDashLooping(true));
                }
            }
        }
    }

    /// <summary>
    /// Writes one side's dash layer weight. The player uses animator layer 3; the enemy uses
    /// enemyDashIndex, where −1 means the enemy has no dash layer and the call does nothing. A null
    /// animator is skipped, so a blend tween still running after its fighter is destroyed has no
    /// effect.
    /// </summary>
    void BlendLayerWeights(bool isPlayer, float val)
    {
        if (isPlayer)
        {
            if (playerAnimator != null)
            {
                playerAnimator.SetLayerWeight(3, val);
            }
        }
        else
        {
            if (enemyAnimator != null && enemyDashIndex != -1)
            {
                enemyAnimator.SetLayerWeight(enemyDashIndex, val);
            }
        }
    }

    /// <summary>
    /// Fades one side's dash layer from 1 to 0 over time and stores the tween in the same field as
    /// the ramp-up, so the next idle move's Kill also cancels this fade. val is a fresh local
    /// starting at 1, so the fade begins from full weight.
    /// </summary>
    void BlendOutOfLayerWeights(bool isPlayer, float time)
    {
        float val = 1f;

        if (isPlayer)
        {
            if (playerDashBlendTween != null) playerDashBlendTween.Kill();
            playerDashBlendTween = DOTween.To(() => val, x => val = x, 0f, time).
                OnUpdate(() =>
                {
                    BlendLayerWeights(isPlayer, val);
                });
        }
        else
        {
            if (enemyDashBlendTween != null) enemyDashBlendTween.Kill();
            enemyDashBlendTween = DOTween.To(() => val, x => val = x, 0f, time).
                OnUpdate(() =>
                {
                    BlendLayerWeights(isPlayer, val);
                });
        }
    }

    /// <summary>
    /// Clears both dash bools 0.05 s after they are set. The bools act as a short pulse that starts
    /// the dash transition without staying true for the whole move.
    /// </summary>
    IEnumerator TurnOffDashLooping(bool isPlayer)
    {
        yield return new WaitForSeconds(0.05f);
        if (isPlayer)
        {
            playerAnimator.SetBool("dash_forward", false);
            playerAnimator.SetBool("dash_backward", false);
        }
        else
        {
            enemyAnimator.SetBool("dash_forward", false);
            enemyAnimator.SetBool("dash_backward", false);
        }
    }

    //=============== RANDOM IDLE MOVEMENT [END] ===============

    public void SetupPlayerUpgrades(string turtleName)
    {
        // Cleared first because each tag block below calls Add, which throws on a key that is
        // already present.
        playerUpgrades.Clear();

        //Load gear objects
        string upgradeName = "LegUpgrade";
        // FindGameObjectsWithTag returns only active objects. The objects matched here are
        // deactivated below and re-enabled by level at the end.
        GameObject[] gearObjects = GameObject.FindGameObjectsWithTag(upgradeName);
        playerUpgrades.Add(upgradeName, new List<List<GameObject>>());
        for (int i = 0; i < gearObjects.Length; i++)
        {
            // Gear belongs to the turtle whose name shares its first character; other turtles'
            // gear is left untouched.
            if (turtleName.Substring(0, 1) == gearObjects[i].name.Substring(0, 1))
            {
                // The level is the single digit third from the end of the object name, counted
                // from 1: a name ending in "2_A" gives '2' and list index 1. A non-digit in that
                // position makes Int32.Parse throw.
                String levelStr = gearObjects[i].name.Substring(gearObjects[i].name.Length - 3, 1);
                int lvlNum = Int32.Parse(levelStr) - 1;

                // Grows the outer list so that index lvlNum exists, and levels with no gear stay
                // as empty lists. For example, if a level-3 object is found first, three lists are
                // created.
                while (playerUpgrades[upgradeName].Count <= lvlNum)
                {
                    playerUpgrades[upgradeName].Add(new List<GameObject>());
                }

                playerUpgrades[upgradeName][lvlNum].Add(gearObjects[i]);
                gearObjects[i].SetActive(false);
            }
        }

        // Chest, shoulder and arm gear are collected exactly like the leg gear above, each under
        // its own tag key.
        upgradeName = "ChestUpgrade";
        gearObjects = GameObject.FindGameObjectsWithTag(upgradeName);
        playerUpgrades.Add(upgradeName, new List<List<GameObject>>());
        for (int i = 0; i < gearObjects.Length; i++)
        {
            if (turtleName.Substring(0, 1) == gearObjects[i].name.Substring(0, 1))
            {
                String levelStr = gearObjects[i].name.Substring(gearObjects[i].name.Length - 3, 1);
                int lvlNum = Int32.Parse(levelStr) - 1;

                while (playerUpgrades[upgradeName].Count <= lvlNum)
                {
                    playerUpgrades[upgradeName].Add(new List<GameObject>());
                }

                playerUpgrades[upgradeName][lvlNum].Add(gearObjects[i]);
                gearObjects[i].SetActive(false);
            }
        }

        upgradeName = "ShoulderUpgrade";
        gearObjects = GameObject.FindGameObjectsWithTag(upgradeName);
        playerUpgrades.Add(upgradeName, new List<List<GameObject>>());
        for (int i = 0; i < gearObjects.Length; i++)
        {
            if (turtleName.Substring(0, 1) == gearObjects[i].name.Substring(0, 1))
            {
                String levelStr = gearObjects[i].name.Substring(gearObjects[i].name.Length - 3, 1);
                int lvlNum = Int32.Parse(levelStr) - 1;

                while (playerUpgrades[upgradeName].Count <= lvlNum)
                {
                    playerUpgrades[upgradeName].Add(new List<GameObject>());
                }

                playerUpgrades[upgradeName][lvlNum].Add(gearObjects[i]);
                gearObjects[i].SetActive(false);
            }
        }

        upgradeName = "ArmUpgrade";
        gearObjects = GameObject.FindGameObjectsWithTag(upgradeName);
        playerUpgrades.Add(upgradeName, new List<List<GameObject>>());
        for (int i = 0; i < gearObjects.Length; i++)
        {
            if (turtleName.Substring(0, 1) == gearObjects[i].name.Substring(0, 1))
            {
                String levelStr = gearObjects[i].name.Substring(gearObjects[i].name.Length - 3, 1);
                int lvlNum = Int32.Parse(levelStr) - 1;

                while (playerUpgrades[upgradeName].Count <= lvlNum)
                {
                    playerUpgrades[upgradeName].Add(new List<GameObject>());
                }

                playerUpgrades[upgradeName][lvlNum].Add(gearObjects[i]);
                gearObjects[i].SetActive(false);
            }
        }

        //Turn on armor for current turtle
        int[] gearLevels = SaveController.Instance.GetGearLevels(turtleName);
        // gearLevels is read from the save data once per call. Levels are cumulative, so a stored
        // level switches on every gear list below it.
        foreach(KeyValuePair<string, List<List<GameObject>>> entry in playerUpgrades)
        {
            int gearIndex = 0;
            // Maps each tag to its slot in gearLevels. ShoulderUpgrade matches no case and keeps
            // index 0, so it follows the chest level.
            switch(entry.Key)
            {
                case "ChestUpgrade": gearIndex = 0; break;
                case "ArmUpgrade": gearIndex = 1; break;
                case "LegUpgrade": gearIndex = 2; break;
            }
            
            for(int i = 0; i < entry.Value.Count; i++)
            {
                // Level list i is shown when the saved level exceeds i. A saved level of 2 turns
                // on lists 0 and 1 and leaves list 2 and above hidden; a saved 0 shows none.
                if(gearLevels[gearIndex] > i)
                {
                    for (int j = 0; j < entry.Value[i].Count; j++)
                    {
                        entry.Value[i][j].SetActive(true);
                    }
                }
            }
        }
    }

    public void StartFight()
    {
        // Boss levels swap in the boss top bar. The CloseDoor boss type also drops its prop to y 0
        // over 0.5 s and spawns smoke just after.
        if (isBossLevel)
        {
            NormalTopBar.SetActive(false);
            BossTopBar.SetActive(true);

            if (bossTileType.BossFightType == BossTileType.BossType.CloseDoor)
            {
                currentBossProp.transform.DOMoveY(0f, 0.5f).SetEase(Ease.InElastic, 0f, 0.5f);
                StartCoroutine(PlayZombieSmoke());
            }
        }
        else
        {
            NormalTopBar.SetActive(true);
            BossTopBar.SetActive(false);
        }

        // enemyWaitTime must hold at least two values here. Restart leaves it null, so it has to
        // be assigned between Restart and StartFight.
        currentEnemyWaitTime = UnityEngine.Random.Range(enemyWaitTime[0], enemyWaitTime[1]);
        if (boardInteraction != null)
        {
            currentEnemyBoardWaitTime = UnityEngine.Random.Range(boardInteraction.MinBoardAttackSpecialWaitTime, boardInteraction.MaxBoardAttackSpecialWaitTime);
        }
        else
        {
            // Without board interaction, the board-special wait is set to the largest int.
            currentEnemyBoardWaitTime = int.MaxValue;
        }

        // Camera baselines are read at fight start, after Restart has zeroed the camera's local
        // position and rotation and killed the holder's tweens.
        startFightCameraHolderZ = fightCameraHolder.transform.position.z;
        startFightCameraHolderY = fightCameraHolder.transform.position.y;
        cameraStartRotateX = fightCamera.transform.eulerAngles.x;

        // Clearing paused here is what lets DoRandomIdleMovement move the fighters again after
        // Restart.
        paused = false;

        gameStarted = true;
        DoCameraBobble();
    }

    /// <summary>
    /// Spawns the horde prop's stop particle at a fixed world position 0.1 s after the door drop
    /// starts, and removes it after 5 s.
    /// </summary>
    private IEnumerator PlayZombieSmoke()
    {
        yield return new WaitForSeconds(0.1f);
        GameObject smoke = Instantiate(currentBossProp.GetComponent<ZombieHordeProp>().StopParticle);
        smoke.transform.position = new Vector3(0, 6.7f, 0);
        Destroy(smoke, 5);
    }

    /// <summary>
    /// Returns the fight to its pre-start state, with base.Restart running first. paused ends true,
    /// so StartFight is needed before idle movement resumes.
    /// </summary>
    public override void Restart()
    {
        base.Restart();

        // A null queuedAttacks marks the first run. Scene lookups and list creation happen once
        // and are cached; later restarts only reset values.
        if (queuedAttacks == null)
        {
            queuedAttacks = new List<QueuedAttack>();
            enemyList = new List<Enemy>();
            gameplayManager = FindObjectOfType<GameplayManager>();

            //need this ugly format to search within a place not on the unity hierarchy view
            Transform gameCanvas = transform.parent.Find("GameplayCanvas");
            MatchCamera = transform.parent.Find("Matching/MatchCamera");
            fightCameraHolder = this.transform.Find("FightCameraHolder");
            fightCamera = fightCameraHolder.Find("FightCamera");
            NormalTopBar = gameCanvas.Find("NormalTop").gameObject;
            BossTopBar = gameCanvas.Find("BossTop").gameObject;
            playerHolder = this.transform.Find("Scene/PlayerHolder");
            enemyHolder = this.transform.Find("Scene/EnemyHolder");
            swapPlayerHolder = this.transform.Find("Scene/SwapPlayerHolder");
            nextEnemyHolder = this.transform.Find("Scene/NextEnemyHolder");
            supportPlayerHolder = this.transform.Find("Scene/SupportPlayerHolder");
            koGraphic = gameCanvas.Find("KO").gameObject;
            playerFlashingBar = gameCanvas.Find("PlayerFlashingBar").GetComponent<Image>();
            enemyFlashingBar = gameCanvas.Find("EnemyFlashingBar").GetComponent<Image>();
            playerParticleHitParent = this.transform.Find("PlayerParticleHitHolder");
            enemyParticleHitParent = this.transform.Find("EnemyParticleHitHolder");

            comboCountText = gameCanvas.Find("ComboCountText").GetComponent<TextMeshProUGUI>();
            // The combo label's child text is localized once, on the first run.
            comboCountText.transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("hits") + "!";
            damageCountText = gameCanvas.Find("DamageCountText").GetComponent<TextMeshProUGUI>();
            comboParticle = fightCamera.Find("ComboCounter").gameObject;

            playerUpgrades = new Dictionary<string, List<List<GameObject>>>();

            dreggMissiles = new List<GameObject>();


            salCommander = null;

            queuedSalCommanders = new List<int>();
            FinishSalCommander();

            DreggMissileSpawn = transform.Find("MissileSpawn");
            DreggMissileTarget = transform.Find("MissileTarget");

            takedownRotationPoint = this.transform.Find("TakedownRotationPoint");
            koExplosion = takedownRotationPoint.Find("KO_Explosion");

            FadeOutSprite = fightCamera.Find("FadeOut").GetComponent<SpriteRenderer>();

            bossCountdownText = gameCanvas.Find("BossCountdownText").GetComponent<TextMeshProUGUI>();
        }

        playerParticleHitParent.GetChild(1).gameObject.SetActive(false);

        enemyJumpingIn = false;

        turtleSwaping = false;
        puttingOnHelmet = false;
        takingHelmetOff = false;
        turtleShouldDoUnmask = false;

        enemyDeathCameraMove = false;
        turtleDeathCameraMove = false;

        salGrenadeTimer = 0f;
        salCommanderTossedGrenade = false;
        pushInForWeaponAttack = false;

        dreggMissileTimer = 0f;
        dreggMissilesFired = false;

        shouldDoGrenadeKick = false;

        bossCameraMove = false;
        bossCountdownText.gameObject.SetActive(false);
        slowForFinalTakeDown = false;
        // Kills the camera holder's tweens, including a delayed MoveCameraBack that would
        // otherwise still move the holder after the reset.
        DOTween.Kill(fightCameraHolder);

        waitingOnTurtleDeath = false;

        showRevivePopup = false;
        isReviving = false;
        FadeOutSprite.color = new Color(0f, 0f, 0f, 0f);
        FadeOutSprite.gameObject.SetActive(false);

        finalTakedown = false;

        bossChargingLaser = false;
        bossCharingLaserTimer = 0;

        shouldCloseHelmet = false;

        playerCanShift = false;

        doingSupportAttack = false;

        enemyCanShift = false;

        turtleDidDie = false;
        didDizzyEnemy = false;

        bossDotActive = false;
        enemyAttackBoost = 0f;
        bossTileType = null;
        infiniteEnemies = false;

        playerDidStopBoardEffect = false;
        enemyOnLastAttack = false;

        gameplayManager.BossSpecialAbilityActive(false);
        timeSinceLastSpecial = 0;
        DestroyGrenade();

        transform.parent.Find("GameplayCanvas").gameObject.SetActive(true);
        MatchCamera.gameObject.SetActive(true);
        currentBlock = 0f;
        StopCoroutine("PlayWarningSound");
        comboCountText.text = "0";
        comboCountText.gameObject.SetActive(false);
        damageCountText.text = "0";
        damageCountText.gameObject.SetActive(false);

        gameOver = false;

        // paused goes true to block idle movement until StartFight clears it.
        paused = true;

        gameStarted = false;

        queuedAttacks.Clear();
        enemyList.Clear();

        currentPlayerHealth = 0;
        maxPlayerHealth = 0;

        Debug.Log("playerCanAttack: TRUE");
        playerCanAttack = true;
        playerFinishedAttack = true;
        Debug.Log("Restart: playerCanAttack: " + playerCanAttack);

        playerIsAttacking = false;
        enemyTimer = 0f;

        enemyPower = null;
        enemyAttackSpeed = 0f;
        enemyWaitTime = null;

        currentEnemyHealth = 0f;
        maxEnemyHealth = 0f;
        currentEnemyDamage = 0f;
        currentEnemyWaitTime = 0f;
        enemyCanAttack = false;
        Debug.Log("enemyIsAttacking is FALSE");
        enemyFinishedAttack = true;
        enemyIsAttacking = false;
        enemyVulnerable = false;

        currentBooyakashaPercentage = 0f;

        // Both top bars are refilled even though only one is shown, because StartFight chooses
        // which bar to show after Restart.
        NormalTopBar.transform.Find("PlayerHealthBar").Find("Bar").GetComponent<Image>().fillAmount = 1f;
        NormalTopBar.transform.Find("PlayerHealthBar").Find("DamageBar").GetComponent<Image>().fillAmount = 1f;
        NormalTopBar.transform.Find("PlayerHealthBar").Find("Bar").GetComponent<Image>().color = healthBarColorHigh;

        BossTopBar.transform.Find("PlayerHealthBars").Find("Leonardo").Find("Bar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("PlayerHealthBars").Find("Raphael").Find("Bar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("PlayerHealthBars").Find("Donatello").Find("Bar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("PlayerHealthBars").Find("Michelangelo").Find("Bar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("PlayerHealthBars").Find("Leonardo").Find("DamageBar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("PlayerHealthBars").Find("Raphael").Find("DamageBar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("PlayerHealthBars").Find("Donatello").Find("DamageBar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("PlayerHealthBars").Find("Michelangelo").Find("DamageBar").GetComponent<Image>().fillAmount = 1f;

        NormalTopBar.transform.Find("EnemyHealthBar").Find("Bar").GetComponent<Image>().fillAmount = 1f;
        NormalTopBar.transform.Find("EnemyHealthBar").Find("DamageBar").GetComponent<Image>().fillAmount = 1f;
        NormalTopBar.transform.Find("EnemyHealthBar").Find("Bar").GetComponent<Image>().color = healthBarColorHigh;

        BossTopBar.transform.Find("EnemyHealthBar").Find("Bar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("EnemyHealthBar").Find("DamageBar").GetComponent<Image>().fillAmount = 1f;
        BossTopBar.transform.Find("EnemyHealthBar").Find("Bar").GetComponent<Image>().color = healthBarColorHigh;

        // Destroy is deferred to the end of the frame, so each child is also unparented at once.
        // Without that, childCount never drops and the loop does not end.
        while (playerHolder.childCount > 0)
        {
            // These transforms can sit under the character, so they are moved to the scene root
            // first to keep them out of the destroyed hierarchy.
            playerParticleHitParent.transform.parent = null;
            supportPlayerHolder.transform.parent = null;
            DreggMissileTarget.transform.parent = null;
            turtleTakeDownCameraPos.parent = null;
            Destroy(playerHolder.GetChild(0).gameObject);
            playerHolder.GetChild(0).parent = null;
        }
        while (enemyHolder.childCount > 0)
        {
            // Any enemy still playing its death is destroyed along with the current enemy.
            if (currentlyDyingEnemy != null) { Destroy(currentlyDyingEnemy); }
            enemyParticleHitParent.transform.parent = null;
            DreggMissileSpawn.transform.parent = null;
            Destroy(enemyHolder.GetChild(0).gameObject);
            enemyHolder.GetChild(0).parent = null;
        }
        while (supportPlayerHolder.childCount > 0)
        {
            Destroy(supportPlayerHolder.GetChild(0).gameObject);
            supportPlayerHolder.GetChild(0).parent = null;
        }
        // Removing from the front until the list is empty destroys every tracked missile.
        while (dreggMissiles.Count > 0)
        {
            Destroy(dreggMissiles[0]);
            dreggMissiles.RemoveAt(0);
        }
        dreggMissiles.Clear();

        // Kills the idle DOMoveX before snapping the position back, so the tween does not keep
        // sliding the holder and its OnComplete never restarts the idle chain.
        DOTween.Kill(playerHolder);
        playerHolder.transform.localPosition = new Vector3(-2.4f, 0, 0);

        enemyStartingX = 2.4f;
        DOTween.Kill(enemyHolder);
        // The enemy starts 4.8 local units right of the player, with its own height and depth
        // offset.
        enemyHolder.transform.localPosition = new Vector3(enemyStartingX, 0 - 0.143f, 1.5f);

        fightTime = 0f;
        DOTween.Kill(fightCamera);
        fightCamera.localPosition = Vector3.zero;
        fightCamera.localEulerAngles = Vector3.zero;

        boardSpecialAttackTimer = 0;

        playerFlashingBar.enabled = false;
        // Damage timing restarts from the moment of the reset.
        lastDamageTime = Time.time;
    }

    /// <summary>
    /// Swings the camera holder onto a given pose in 0.25 s. FastBeyond360 turns through the raw
    /// angle difference rather than the shortest path.
    /// </summary>
    private void DoBigAttackCameraMove(Transform cameraAngle)
    {

        fightCameraHolder.DOMove(cameraAngle.position, 0.25f).SetEase(Ease.InQuad);
        fightCameraHolder.DORotate(cameraAngle.eulerAngles, 0.25f, RotateMode.FastBeyond360).SetEase(Ease.InQuad);
    }

    /// <summary>
    /// Returns the holder to fightCameraStartPosition in 0.125 s after a 0.75 s hold, or 1.5 s for
    /// a combo, so it is back 0.875 s or 1.625 s after the call.
    /// </summary>
    private void MoveCameraBack(bool combo)
    {
        float moveDelay = 0.75f;
        if (combo)
        {
            moveDelay = 1.5f;
        }

        fightCameraHolder.DOMove(fightCameraStartPosition.position, 0.125f).SetEase(Ease.InQuad).SetDelay(moveDelay);
        fightCameraHolder.DORotate(fightCameraStartPosition.eulerAngles, 0.125f, RotateMode.FastBeyond360).SetEase(Ease.InQuad).SetDelay(moveDelay);
    }

    /// <summary>
    /// Picks the next turtle at random from swapChoices, spawns its gameplay prefab under
    /// swapPlayerHolder and sets shouldSwapTurtle. With an empty pool it does nothing.
    /// </summary>
    void SetupSwapTurtle()
    {
        if (swapChoices.Count > 0)
        {
            // Stops a pending FinishTurtleSwap before a new swap is prepared.
            StopCoroutine("FinishTurtleSwap");

            // Random.Range with ints excludes the maximum, so index is a valid position in
            // swapChoices.
            int index = UnityEngine.Random.Range(0, swapChoices.Count);
            Turtle newTurtle = null;
            // Each name in swapChoices must match a TurtleData entry, otherwise newTurtle stays
            // null and Instantiate below fails. If several entries match, the last one wins.
            for (int i = 0; i < TurtleData.Length; i++)
            {
                if (TurtleData[i].TurtleName == swapChoices[index])
                {
                    newTurtle = TurtleData[i];
                }
            }
            swapChoices.RemoveAt(index);

            swapTurtle = newTurtle;
            turtleToSwapTo = Instantiate(newTurtle.GameplayPrefab).GetComponent<Animator>();
            turtleToSwapTo.transform.parent = swapPlayerHolder;
            turtleToSwapTo.transform.localPosition = Vector3.zero;

            // The outgoing turtle's health is stored before the pool refill below reads
            // allTurtleCurrentHealth.
            allTurtleCurrentHealth[currentTurtle.TurtleName] = currentPlayerHealth;


            // Once the pool is empty, it is refilled with every unlocked turtle still above 0
            // health, minus the one just chosen. The outgoing turtle is included only if the
            // health stored above is positive.
            if (swapChoices.Count == 0)
            {
                if (allTurtleCurrentHealth["Leonardo"] > 0f && LockedTurtles.Contains("Leonardo") == false)
                {
                    swapChoices.Add("Leonardo");
                }
                if (allTurtleCurrentHealth["Raphael"] > 0f && LockedTurtles.Contains("Raphael") == false)
                {
                    swapChoices.Add("Raphael");
                }
                if (allTurtleCurrentHealth["Donatello"] > 0f && LockedTurtles.Contains("Donatello") == false)
                {
                    swapChoices.Add("Donatello");
                }
                if (allTurtleCurrentHealth["Michelangelo"] > 0f && LockedTurtles.Contains("Michelangelo") == false)
                {
                    swapChoices.Add("Michelangelo");
                }
                swapChoices.Remove(swapTurtle.TurtleName);

                SaveController.Instance.SetCurrentTurtle(swapTurtle.TurtleName);
            }

            shouldSwapTurtle = true;
            // Runs after the new prefab is instantiated, so its gear objects are active and found
            // by tag. The first-letter match keeps the outgoing turtle's gear out of the table.
            SetupPlayerUpgrades(newTurtle.TurtleName);
        }
    }
}

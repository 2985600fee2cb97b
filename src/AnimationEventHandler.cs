/*
 * Public event methods that forward calls to the scene's FightManager or TurtleSelectScreen, both
 * looked up once in Start. Most methods call FightManager with no null check, so they need a fight
 * scene. The weapon grab and holster methods, and their VSScreen forms, prefer FightManager and
 * fall back to TurtleSelectScreen. A few boss and player events skip quietly when no FightManager
 * exists. The tonfa and idle methods call TurtleSelectScreen directly, and two methods act on this
 * object itself: the bubble escape and the landing rotation.
 */
using UnityEngine;
using DG.Tweening;

public class AnimationEventHandler : MonoBehaviour{

    /// <summary>
    /// Null when the scene has no FightManager; the guarded methods below rely on that null to tell
    /// turtle select apart from a fight.
    /// </summary>
    private FightManager fightManager;
    private TurtleSelectScreen turtleSelect;

    void Start()
    {
        // FindObjectOfType returns an active instance or null, so any method below without a null
        // check throws a NullReferenceException in a scene lacking its controller.
        fightManager = FindObjectOfType<FightManager>();
        turtleSelect = FindObjectOfType<TurtleSelectScreen>();
    }

    void Update()
    { }

    public void HitEnemy(int powerAttack)
    {
        fightManager.HitEnemy(powerAttack);
    }

    public void PlayerFinishedAttack(string attackType)
    {
        fightManager.PlayerFinishedAttack(attackType);
    }

    public void PlayerGrabWeapon(string attackType)
    {
        // FightManager wins when both exist; if neither was found the call does nothing.
        if (fightManager != null)
        {
            fightManager.PlayerGrabWeapon(attackType);
        }
        else if (turtleSelect != null)
        {
            turtleSelect.PlayerGrabWeapon(attackType);
        }
    }

    public void PlayerHolsterWeapon(string attackType)
    {
        if (fightManager != null)
        {
            fightManager.PlayerHolsterWeapon(attackType);
        }
        else if (turtleSelect != null)
        {
            turtleSelect.PlayerHolsterWeapon(attackType);
        }
    }

    public void HitPlayer(int shouldntDoDamage)
    {
        // The int passes through unchanged; its meaning is decided inside FightManager.HitPlayer.
        fightManager.HitPlayer(shouldntDoDamage);
    }

    public void EnemyFinishedAttack()
    {
        fightManager.EnemyFinishedAttack();
    }

    public void PlayerFinishedTakeDown()
    {
        fightManager.PlayerFinishedTakeDown();
    }

    public void EnemyFinishedReactingToTakedown()
    {
        fightManager.EnemyFinishedReactingToTakedown();
    }

    public void PlayerChargeForward()
    {
        fightManager.PlayerChargeForward();
    }

    public void PlayerJumpBack()
    {
        fightManager.PlayerJumpBack();
    }

    public void CheckForPlayerBlock()
    {
        fightManager.CheckForPlayerBlock();
    }

    public void SwitchPlayerMoveIdle()
    {
        fightManager.SwitchPlayerMoveIdle();
    }

    public void SwitchEnemyMoveIdle()
    {
        fightManager.SwitchEnemyMoveIdle();
    }

    public void ThrowGrenade()
    {
        fightManager.ThrowGrenade();
    }

    public void FinishedHelperAnimation()
    {
        fightManager.FinishedHelperAnimation();
    }

    public void EnemySpecialActivated()
    {
        fightManager.EnemySpecialActivated();
    }

    public void EnemySpecialFinished()
    {
        fightManager.EnemySpecialFinished();
    }

    public void ActivateBossChargeAttack()
    {
        fightManager.ActivateBossChargeAttack();
    }

    public void TurtleKickedChargeAttack()
    {
        fightManager.TurtleKickedChargeAttack();
    }

    public void ShowMuzzleFlash()
    {
        fightManager.ShowMuzzleFlash();
    }

    public void BossFinishedRipOff()
    {
        if(fightManager != null)
            fightManager.BossFinishedRipOff();
    }

    public void TweenZombieBossBackToNormal()
    {
        if(fightManager != null)
            fightManager.TweenZombieBossBackToNormal();
    }

    public void ApplyZombieBossHoldDamage()
    {
        fightManager.ApplyZombieBossHoldDamage();
    }

    public void BossFinishedTurtleKill()
    {
        fightManager.BossFinishedTurtleKill();
    }

    public void SalCommanderStartLaser()
    {
        if(fightManager != null)
            fightManager.SalCommanderStartLaser();
    }

    public void SalCommanderFinishedLaser()
    {
        if(fightManager != null)
            fightManager.SalCommanderFinishedLaser();
    }

    public void SalCommanderFinishedJumpOut()
    {
        // The event name differs from its target: it forwards to FinishSalCommander.
        if(fightManager != null)
            fightManager.FinishSalCommander();
    }

    public void PlayerFinishedZombieRipOff()
    {
        fightManager.PlayerFinishedZombieRipOff();
    }

    public void DreggFiredMissiles()
    {
        fightManager.DreggFiredMissiles();
    }

    public void FinishedPuttingHelmetOn()
    {
        fightManager.FinishedPuttingHelmetOn();
    }

    public void EnemySpecialAffectedTiles()
    {
        fightManager.EnemySpecialAffectedTiles();
    }

    public void EnemyClosingDistance(float time)
    {
        // Enemy and player closing share CloseDistance and differ only by the flag (false here,
        // true for the player); only the player form is null-guarded.
        fightManager.CloseDistance(false, time);
    }

    public void PlayerClosingDistance(float time)
    {
        if(fightManager != null)
            fightManager.CloseDistance(true, time);
    }

    public void PlayerKickedGrenade()
    {
        fightManager.PlayerKickedGrenade();
    }

    /// <summary>
    /// Same body as PlayerGrabWeapon under a separate event name.
    /// </summary>
    public void VSScreenPlayerGrabWeapon(string attackType)
    {
        if (fightManager != null)
        {
            fightManager.PlayerGrabWeapon(attackType);
        }
        else if (turtleSelect != null)
        {
            turtleSelect.PlayerGrabWeapon(attackType);
        }
    }

    public void VSScreenPlayerHolsterWeapon(string attackType)
    {
        if (fightManager != null)
        {
            fightManager.PlayerHolsterWeapon(attackType);
        }
        else if (turtleSelect != null)
        {
            turtleSelect.PlayerHolsterWeapon(attackType);
        }
    }

    public void SpacePirateUnfoldGun()
    {
        fightManager.SpacePirateUnfoldGun();
    }

    public void SpacePirateFoldGun()
    {
        fightManager.SpacePirateFoldGun();
    }

    public void FinishedBubbleEscape()
    {
        // Passes this GameObject's name to FinishedUnlock before destroying it, so the handler
        // must sit on the escaping object itself.
        fightManager.FinishedUnlock(gameObject.name);
        Destroy(gameObject);
    }

    public void LandedAfterEscapingBubble()
    {
        // Tweens this object to a Y rotation of 90 degrees over 0.1 seconds.
        gameObject.transform.DORotate(new Vector3(0, 90, 0), 0.1f, true);
    }

    public void ShowMikeysTonfaBlades()
    {
        // Unguarded TurtleSelectScreen call; it throws if that screen is absent.
        turtleSelect.ShowMikeysTonfaBlades();
    }

    public void EnemyWeaknessExposed()
    {
        fightManager.EnemyWeaknessExposed(true);
    }

    public void FinishedGoingToIdle()
    {
        turtleSelect.FinishedGoingToIdle();
    }

    public void ShouldShowReviveScreen()
    {
    }

    public void StartEnemyTakedownSlow()
    {
        fightManager.StartEnemyTakedownSlow();
    }

    public void StartPlayerTakedownSlow()
    {
        fightManager.StartPlayerTakedownSlow();
    }

    /// <summary>
    /// The turtle string passes straight to PlayHelperParticle.
    /// </summary>
    public void PlayHelperParticle(string turtle)
    {
        fightManager.PlayHelperParticle(turtle);
    }

    public void HelperSlomo()
    {
        fightManager.HelperSlomo();
    }

    public void FinishTakingHelmetOffEvent()
    {
        fightManager.FinishTakingHelmetOffEvent();
    }

    public void ResetHelmetOffBool()
    {
        fightManager.ResetHelmetOffBool();
    }

    public void ResetHelmetOnBool()
    {
        fightManager.ResetHelmetOnBool();
    }

    public void HideTonfaPaticles()
    {
        // Unguarded like the other TurtleSelectScreen calls, so it needs the turtle select scene.
        turtleSelect.HideTonfaPaticles();
    }
}

/*
 * Builds a fight from test parts and checks its rules by driving it the way animation clips and
 * the board would. Fight() boots the first scene, makes a GameplayScene for a level, adds enemies
 * and then calls Ready(), which fills in the models' event relays, the bar slots, the intro camera
 * and the results, revive and pause popups before Start() runs. The tests then hand chains to the
 * gameplay manager through Match() and raise the clip events themselves by calling the
 * AnimationEventHandler methods (HitEnemy, PlayerFinishedAttack, HitPlayer and others). They read
 * the manager's private state back through reflection with F and Field. They also share
 * ScreenManager.Instance, SaveController.Instance, the captured log in Debug.Lines and the
 * recorded analytics events.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The fight content the shared gameplay scene does not hold: the models' animation-event relay (the clips' events come
/// from it), the boss bars' slots, the intro camera path the scene wires into the gameplay manager, and the results
/// screen and the pause and revive popups of the "GameplayItems" package. Call Ready() after adding the enemies.
/// </summary>
static class FightContent
{
    /// <summary>
    /// Returns the same scene, so it can be chained after the enemies are added, as Fight() and the
    /// revive setup do; enemies added after this call get no event relay on their models.
    /// </summary>
    public static GameplayScene Ready(this GameplayScene s)
    {
        // The check keeps a model that already carries a relay from getting a second one; the
        // relay is what the tests later call to raise hit and finish events.
        foreach (GameObject model in s.Turtles.Select(t => t.GameplayPrefab).Concat(s.Enemies.Select(e => e.GameplayPrefab)))
            if (model.GetComponent<AnimationEventHandler>() == null) model.AddComponent<AnimationEventHandler>();
        // Only turtles with no element particle get one, an empty object named after the turtle
        // and parented under the scene's content without keeping its world position.
        foreach (Turtle t in s.Turtles.Where(t => t.ElementParticle == null))
        {
            t.ElementParticle = new GameObject(t.TurtleName + "Element");
            t.ElementParticle.transform.SetParent(s.Content, false);
        }
        // The summary counts these bar slots as content Ready provides; the lookups' results are
        // thrown away, so only the calls themselves matter here, once for each of the four part
        // names and each turtle name.
        Transform bars = s.Screen.transform.Find("GameplayCanvas/BossTop/PlayerHealthBars");
        foreach (string part in new[] { "Name", "Score", "ShieldBar", "ShieldDamageBar" }.Concat(GameplayScene.TurtleNames))
            bars.Find(part);
        // The gameplay manager's private camera field is set by reflection to the path animator
        // found under the fight's IntroCameraPath.
        FirstScene.SetField(s.Gameplay, "cameraAnimator", s.Fight.transform.Find("IntroCameraPath").GetComponent<CameraPathAnimator>());

        GameObject results = new GameObject("Results");
        // Kept inactive, as the revive and pause objects are, so the popup stays hidden and Unity
        // holds back its components' Awake until something shows it.
        results.SetActive(false);
        ResultsScreen screen = results.AddComponent<ResultsScreen>();
        // Each of the five bonus labels gets its own TextMeshProUGUI at Canvas/Labels/<label> and
        // is set into the results screen's field of the same name.
        foreach (string label in new[] { "HealthBonus", "SuperKOBonus", "TimeBonus", "WinStreakBonus", "BountyBonusText" })
            FirstScene.SetField(screen, label, results.transform.Find("Canvas/Labels/" + label).gameObject.AddComponent<TextMeshProUGUI>());
        // One lose sprite for each turtle name, named "<name>Lose", in turtle-name order.
        FirstScene.SetField(screen, "LoseSprites", GameplayScene.TurtleNames.Select(n => new Sprite { name = n + "Lose" }).ToArray());
        // Each of these three transforms gets one child named "Child".
        foreach (string path in new[] { "Camera", "ScoreWinParticles/Target", "Results_Lose/Turtle" })
            new GameObject("Child").transform.SetParent(results.transform.Find(path), false);
        // The four enemy-face slots, named 0 to 3, are only looked up here, like the bar slots
        // above.
        for (int i = 0; i < 4; i++) results.transform.Find("Canvas/Results_Win/BonusContainer_03/EnemyFaces/" + i);
        GameObject revive = new GameObject("Revive");
        revive.SetActive(false);
        revive.AddComponent<RevivePopup>();
        // The revive popup gets one sprite for each turtle, named after the turtle.
        FirstScene.SetField(revive.GetComponent<RevivePopup>(), "ReviveTurtles", GameplayScene.TurtleNames.Select(n => new Sprite { name = n }).ToArray());
        GameObject pause = new GameObject("Pause");
        pause.SetActive(false);
        ScreenManager screens = ScreenManager.Instance;
        // The screen manager opens its popups from these private fields; ReviveTests reads the
        // same fields back through Popup().
        FirstScene.SetField(screens, "ResultsScreen", results);
        FirstScene.SetField(screens, "RevivePopup", revive);
        FirstScene.SetField(screens, "PausePopup", pause);
        return s;
    }

    /// <summary>The models the fight is playing now (after a swap or a jump-in, the newcomers).</summary>
    public static GameObject Hero(this GameplayScene s) => s.F<Animator>("playerAnimator").gameObject;
    public static GameObject Foe(this GameplayScene s) => s.F<Animator>("enemyAnimator").gameObject;
    /// <summary>
    /// The relay Ready added to every turtle and enemy model; calling its methods stands in for the
    /// events an animation clip would raise.
    /// </summary>
    public static AnimationEventHandler PlayerEvents(this GameplayScene s) => s.Hero().GetComponent<AnimationEventHandler>();
    public static AnimationEventHandler EnemyEvents(this GameplayScene s) => s.Foe().GetComponent<AnimationEventHandler>();
    public static Animator PlayerAnimator(this GameplayScene s) => s.F<Animator>("playerAnimator");
    public static Animator EnemyAnimator(this GameplayScene s) => s.F<Animator>("enemyAnimator");
    public static string Text(this GameplayScene s, string path) => s.Screen.transform.Find("GameplayCanvas/" + path).GetComponent<TextMeshProUGUI>().text;
    public static Image Bar(this GameplayScene s, string path) => s.Screen.transform.Find("GameplayCanvas/" + path).GetComponent<Image>();
    /// <summary>
    /// Every private-state read in these tests goes through here, by reflection on the fight's
    /// GameplayManager.
    /// </summary>
    public static T F<T>(this GameplayScene s, string field) => GameplayScene.Field<T>(s.Fight, field);

    /// <summary>A finished chain handed to the gameplay manager, as the board does on release; returns its amount.</summary>
    public static float Match(this GameplayScene s, GameplayManager.MatchType type, int length)
    {
        // The chain is passed as the "Health" tile with the fixed arguments 0 and 1f whatever its
        // kind; the returned amount for a punch of 3, for example, is 12.
        s.Gameplay.MadeMatch((int)type, length, s.Tiles["Health"], 0, 1f, out float amount);
        // One frame lets the manager's update act on the match, so an attack it starts shows in
        // the animator before the test looks.
        EngineLoop.RunFrame();
        return amount;
    }

    /// <summary>Whether the enemy's model is playing one of its attacks.</summary>
    public static bool EnemyAttacks(this GameplayScene s) =>
        new[] { "attack", "kick", "alt punch", "attack4" }.Any(s.EnemyAnimator().GetBool);

    /// <summary>
    /// Both entries of Power and AttackRate are set to the same value, so whichever entry the fight
    /// reads gives the same strength and wait; returns the enemy for chaining.
    /// </summary>
    public static Enemy Strikes(this Enemy e, float power, float every)
    {
        e.Power = new[] { power, power };
        e.AttackRate = new[] { every, every };
        return e;
    }

    public static float PlayerHealth(this GameplayScene s) => s.F<float>("currentPlayerHealth");
    public static float EnemyHealth(this GameplayScene s) => s.F<float>("currentEnemyHealth");
    /// <summary>
    /// True if any captured log line holds "play '&lt;sound&gt;'"; this matches the name only as a
    /// prefix, so "sfx_ko" would also match a longer name that starts with it.
    /// </summary>
    public static bool Played(string sound) => Debug.Lines.Any(l => l.Contains("play '" + sound + "'"));
    /// <summary>
    /// The last matchSummary event recorded; Last throws if no summary has been sent yet, so read
    /// it only after the fight has ended.
    /// </summary>
    public static DeltaDNA.RecordedEvent Summary => DeltaDNA.SDK.RecordedEvents.Last(e => e.Name == "matchSummary");
}

public class FightTests : GameTest
{
    /// <summary>
    /// Each enemy is an AlienC, and the float given as its shield is what its health bar shows: 40
    /// gives "40/40".
    /// </summary>
    static GameplayScene Fight(int level, params (string name, float shield)[] enemies)
    {
        BootFirstScene();
        var scene = new GameplayScene(level);
        foreach (var e in enemies) scene.AddEnemy(e.name, Enemy.EnemyType.AlienC, e.shield);
        return scene.Ready();
    }

    [Fact]
    public void FightSetUpSpawnsTheHeroAndFirstEnemyWithHealthFromGearAndRestartsCleanOnAReplay()
    {
        var scene = Fight(5, ("Alien Grunt", 40f), ("Alien Boss", 60f));
        // After these two upgrades, entry 2 of Raphael's ShieldPerLevel is the one the fight
        // reads, so setting it to 250 below gives the hero "250/250".
        SaveController.Instance.UpgradeGearLevels("Raphael", 0);
        SaveController.Instance.UpgradeGearLevels("Raphael", 0);
        scene.Turtles[1].ShieldPerLevel[2] = 250;
        // Hero 1 is Raphael, so the player model spawned is Raph(Clone).
        scene.Start(hero: 1);

        Assert.Equal("Raph(Clone)", scene.Player.name);
        Assert.Equal("AlienGrunt(Clone)", scene.Enemy.name);
        Assert.Equal("250/250", scene.Text("NormalTop/PlayerHealthBar/HealthText"));
        Assert.Equal("40/40", scene.Text("NormalTop/EnemyHealthBar/HealthText"));
        Assert.Equal("1/2", scene.Text("NormalTop/EnemyHealthBar/EnemyNum"));
        Assert.True(scene.Screen.transform.Find("GameplayCanvas/NormalTop").gameObject.activeSelf);
        Assert.False(scene.Screen.transform.Find("GameplayCanvas/BossTop").gameObject.activeSelf);

        // A hurt enemy, then the level played again on the same screen: one fresh hero and enemy at full health.
        scene.Match(GameplayManager.MatchType.Punch, 3);
        // The punch of 3 is worth 12 and one hit lands half of it: 40 − 6 leaves "34/40".
        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal("34/40", scene.Text("NormalTop/EnemyHealthBar/HealthText"));
        // Going to the Gameplay screen again replays the level on the same screen; the checks
        // after it show one model in each holder and an empty attack queue, not the models left
        // over from the first run.
        ScreenManager.Instance.GoToScreen("Gameplay");
        EngineLoop.RunSeconds(6f);
        Assert.Equal(1, scene.Fight.transform.Find("Scene/PlayerHolder").childCount);
        Assert.Equal(1, scene.Fight.transform.Find("Scene/EnemyHolder").childCount);
        Assert.Equal("40/40", scene.Text("NormalTop/EnemyHealthBar/HealthText"));
        Assert.Empty(GameplayScene.Field<System.Collections.IList>(scene.Fight, "queuedAttacks"));
    }

    [Fact]
    public void FightQueuedPunchStartsOnThePlayersTurnEachHitLandsHalfAndItsEndHandsTheTurnBack()
    {
        var scene = Fight(5, ("Alien Grunt", 40f));
        scene.Start(seconds: 0.5f);

        Assert.Equal(12f, scene.Match(GameplayManager.MatchType.Punch, 3));
        Assert.True(scene.PlayerAnimator().GetBool("punch"));
        Assert.True(scene.F<bool>("playerIsAttacking"));
        // Made while the punch is still running, the kick is queued instead of started, so its
        // flag stays off.
        scene.Match(GameplayManager.MatchType.Kick, 3);
        Assert.False(scene.PlayerAnimator().GetBool("kick"));

        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(0.1f);
        // Two hits of 6 take 12 from 40: 28/40, a bar filled to 0.7 and still green, and a combo
        // of 2.
        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(1f);
        Assert.Equal("28/40", scene.Text("NormalTop/EnemyHealthBar/HealthText"));
        Assert.Equal(0.7f, scene.Bar("NormalTop/EnemyHealthBar/Bar").fillAmount, 3);
        Assert.Equal(Color.green, scene.Bar("NormalTop/EnemyHealthBar/Bar").color);
        Assert.Equal("2", scene.Text("ComboCountText"));
        Assert.False(scene.PlayerAnimator().GetBool("punch"));

        // The punch ends: the kick queued behind it starts on the next free frame.
        scene.PlayerEvents().PlayerFinishedAttack("Punch");
        EngineLoop.RunFrames(2);
        Assert.True(scene.PlayerAnimator().GetBool("kick"));
        // The queue still holds exactly one entry after the kick has started.
        Assert.Single(GameplayScene.Field<System.Collections.IList>(scene.Fight, "queuedAttacks"));
    }

    [Fact]
    public void FightEachHitDealsItsShareByKindAndPower()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Start(seconds: 0.5f);
        // One match and one hit, measured as the enemy's health drop; finishing the attack
        // afterwards frees the hero, so the next call's match starts at once instead of being
        // queued.
        float Hit(GameplayManager.MatchType type, int length, string flag)
        {
            float before = scene.EnemyHealth();
            scene.Match(type, length);
            Assert.True(scene.PlayerAnimator().GetBool(flag));
            scene.PlayerEvents().HitEnemy(0);
            EngineLoop.RunSeconds(0.3f);
            scene.PlayerEvents().PlayerFinishedAttack(type.ToString());
            EngineLoop.RunFrames(2);
            return before - scene.EnemyHealth();
        }

        Assert.Equal(27f / 3, Hit(GameplayManager.MatchType.Punch, 6, "mega punch"), 3);   // a strong punch lands a third
        Assert.Equal(15f / 2, Hit(GameplayManager.MatchType.Kick, 3, "kick"), 3);          // a kick lands half
        Assert.Equal(33f, Hit(GameplayManager.MatchType.Kick, 6, "mega kick"), 3);         // a strong kick lands whole
        Assert.Equal(30f, Hit(GameplayManager.MatchType.Weapon, 3, "weapon"), 3);          // Leonardo's weapon lands whole
    }

    [Fact]
    public void FightWeaponHitsOfHeroesOtherThanLeonardoAndDonatelloLandHalf()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Start(hero: 1, seconds: 0.5f);

        scene.Match(GameplayManager.MatchType.Weapon, 3);                  // Raphael: 11 a tile
        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(0.3f);
        // Three Raphael weapon tiles make 33, and his weapon hit lands half of it: 16.5.
        Assert.Equal(1000f - 33f / 2, scene.EnemyHealth(), 3);
    }

    [Fact]
    public void FightHitOnTheHeroWhileInvincibleHurtsNeitherTheHeroNorTheEnemy()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Enemies[0].Strikes(20f, 1f);
        SaveController.Instance.PlayerInvincible = true;
        scene.Start(seconds: 0.5f);

        // With an attack rate of 1 s the enemy should start an attack well inside the 3 s allowed.
        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 3f));
        scene.EnemyEvents().HitPlayer(0);
        // Neither side's health moves: the hit is ignored outright, not turned back on the enemy.
        Assert.Equal(100f, scene.PlayerHealth());
        Assert.Equal(1000f, scene.EnemyHealth());
    }

    [Fact]
    public void FightShieldAbsorbsUpToItsCapAndHealingStopsAtTheMaximum()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Enemies[0].Strikes(20f, 3f);
        scene.Start(seconds: 0.5f);

        // A Block chain of 10 gives a shield of 10; the second chain of 10 would bring it to 20,
        // but the cap of 15 stops it there.
        scene.Match(GameplayManager.MatchType.Block, 10);
        Assert.Equal(10f, scene.F<float>("currentBlock"));
        scene.Match(GameplayManager.MatchType.Block, 10);
        Assert.Equal(15f, scene.F<float>("currentBlock"), 3);                 // 15% of the 100 health
        // At the cap the shield bar is full.
        Assert.Equal(1f, scene.Bar("NormalTop/PlayerHealthBar/ShieldBar").fillAmount);

        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 5f));
        scene.EnemyEvents().HitPlayer(0);
        float health = scene.PlayerHealth();
        Assert.InRange(health, 100f - (21f - 15f), 100f - (20f - 15f));    // the shield took 15 of the 20-21
        // The blow used up the whole shield, which also plays one of the two block-hit sounds.
        Assert.Equal(0f, scene.F<float>("currentBlock"));
        Assert.True(FightContent.Played("sfx_block_hit_0") || FightContent.Played("sfx_block_hit_1"));

        scene.Match(GameplayManager.MatchType.Health, 3);                  // 3 x 10% of the shield value
        // Healing 3 x 10% of the shield value from 94 or so would pass 100; it stops at the
        // maximum instead.
        Assert.Equal(100f, scene.PlayerHealth());
        Assert.Equal("100/100", scene.Text("NormalTop/PlayerHealthBar/HealthText"));
    }

    [Fact]
    public void FightEnemyWaitsItsAttackRateThenHitsForItsRolledPower()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Enemies[0].Strikes(10f, 2f);
        scene.Start(seconds: 0.5f);

        // With an attack rate of 2 s no attack has started after the first second, and one starts
        // within the next.
        EngineLoop.RunSeconds(1f);
        Assert.False(scene.EnemyAttacks());
        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 1f));

        scene.EnemyEvents().HitPlayer(1);                                  // a clip's later event does no damage
        Assert.Equal(100f, scene.PlayerHealth());
        scene.EnemyEvents().HitPlayer(0);
        Assert.InRange(scene.PlayerHealth(), 89f, 90f);                    // Power 10 rolled up to Power + 1
        Assert.True(scene.PlayerAnimator().GetBool("hit"));
        // The enemy's attack flags drop once its hit has landed, and the hero shows the hit
        // reaction.
        Assert.False(scene.EnemyAttacks());

        scene.EnemyEvents().EnemyFinishedAttack();
        Assert.False(scene.F<bool>("enemyIsAttacking"));
        // The damage rolled for the blow that just landed, kept at between 10 and 11 for Power 10.
        Assert.InRange(scene.F<float>("currentEnemyDamage"), 10f, 11f);
        // The next attack waits the full 2 s again: none at 1.5 s, one within the following
        // second.
        EngineLoop.RunSeconds(1.5f);
        Assert.False(scene.EnemyAttacks());
        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 1f));
    }

    [Fact]
    public void FightLethalEnemyAttackBecomesTheLastAttackAndEndsInTheLossWithoutARevive()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Enemies[0].Strikes(110f, 1f);
        scene.Start(seconds: 0.2f);

        // Health and a full shield outlast the blow: a plain attack.
        scene.Match(GameplayManager.MatchType.Block, 15);
        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 3f));
        Assert.False(scene.F<bool>("enemyOnLastAttack"));
        scene.EnemyEvents().HitPlayer(0);
        Assert.InRange(scene.PlayerHealth(), 4f, 5f);
        scene.EnemyEvents().EnemyFinishedAttack();

        // Without a shield the next blow is lethal: the enemy's last attack.
        Assert.True(EngineLoop.RunUntil(() => scene.F<bool>("enemyOnLastAttack"), 3f));
        Assert.True(scene.EnemyAnimator().GetBool("takedown"));
        Assert.True(FightContent.Played("sfx_lose_screen"));
        Assert.False(scene.Screen.transform.Find("GameplayCanvas/PauseButton").gameObject.activeSelf);
        Assert.False(scene.F<bool>("showRevivePopup"));                   // the enemy is unhurt

        scene.EnemyEvents().HitPlayer(0);
        Assert.True(scene.PlayerAnimator().GetBool("dead"));
        EngineLoop.RunSeconds(1.5f);
        // A result of false marks the loss on the screen manager; the summary and the fail content
        // request follow.
        Assert.False(GameplayScene.Field<bool>(ScreenManager.Instance, "gameplayResult"));
        Assert.Equal("LOSS", FightContent.Summary.Parameters["matchResult"]);
        Assert.True(Logged("Upsight: content request 'game_fail_upgrades_none'"));
    }

    [Fact]
    public void FightKnockOutBringsInTheNextEnemyAndTheLastOneEndsInTheTakedownAndTheWin()
    {
        var scene = Fight(5, ("Alien Grunt", 10f), ("Alien Boss", 20f));
        int streak = ScreenManager.Instance.CurrentWinStreak;
        scene.Start(seconds: 0.5f);

        // The grunt has 10 health, so the second hit of 6 knocks it out and its model shows the
        // dead flag.
        scene.Match(GameplayManager.MatchType.Punch, 3);                   // 12, two hits of 6
        Assert.False(scene.F<bool>("finalTakedown"));
        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(0.2f);
        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(0.2f);
        Assert.True(scene.EnemyAnimator().GetBool("dead"));
        scene.PlayerEvents().PlayerFinishedAttack("Punch");
        // Finishing the attack lets the boss come in as enemy 2 of 2, at its own full health of
        // 20, with one enemy counted as defeated.
        EngineLoop.RunSeconds(3f);
        Assert.Equal("AlienBoss(Clone)", scene.Foe().name);
        Assert.Equal("2/2", scene.Text("NormalTop/EnemyHealthBar/EnemyNum"));
        Assert.Equal("20/20", scene.Text("NormalTop/EnemyHealthBar/HealthText"));
        Assert.Equal(1, ScreenManager.Instance.CurrentEnemiesDefeated);

        // The last enemy: a strong kick is the final blow; its clip slows into the takedown and its hit wins.
        scene.Match(GameplayManager.MatchType.Kick, 6);
        Assert.True(scene.F<bool>("finalTakedown"));
        Assert.True(scene.PlayerAnimator().GetBool("mega kick"));
        UnityEngine.Input.SetKeyDown(KeyCode.Escape);                      // no enemy left to pause on: nothing happens
        EngineLoop.RunFrame();
        Assert.DoesNotContain(Debug.Lines, l => l.Contains("ArgumentOutOfRange"));
        Assert.False(GameplayScene.Field<bool>(scene.Gameplay, "paused"));
        Assert.False(scene.Screen.transform.Find("GameplayCanvas").gameObject.activeSelf);
        scene.PlayerEvents().StartPlayerTakedownSlow();
        // The win streak and the super KO bonus are counted when the takedown slow starts, before
        // the final hit lands.
        Assert.Equal(streak + 1, ScreenManager.Instance.CurrentWinStreak);
        Assert.True(ScreenManager.Instance.SuperKOBonus);
        EngineLoop.RunSeconds(0.3f);
        // During the takedown the game runs at a tenth of normal speed; the winning hit returns it
        // to 1.
        Assert.Equal(0.1f, Time.timeScale, 3);
        scene.PlayerEvents().HitEnemy(1);
        Assert.True(EngineLoop.RunUntil(() => GameplayScene.Field<bool>(ScreenManager.Instance, "gameplayResult"), 10f));
        // The final hit leaves the boss at 0 and ends the fight as a win, with both opponents
        // counted as defeated.
        Assert.Equal(0f, scene.EnemyHealth());
        Assert.Equal(1f, Time.timeScale, 3);
        Assert.Equal("WIN", FightContent.Summary.Parameters["matchResult"]);
        Assert.Equal(2, FightContent.Summary.Parameters["opponentsDefeated"]);
        Assert.True(FightContent.Played("sfx_ko"));
    }

    [Fact]
    public void FightNextEnemysFirstBlowIsRolledFromItsOwnPower()
    {
        var scene = Fight(5, ("Alien Grunt", 10f), ("Alien Boss", 1000f));
        scene.Enemies[0].Strikes(1f, 2f);
        scene.Enemies[1].Strikes(50f, 2f);
        scene.Start(seconds: 0.5f);

        // A strong kick lands whole, and 33 is more than the grunt's 10.
        scene.Match(GameplayManager.MatchType.Kick, 6);                    // 33: the first enemy is out
        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(0.2f);
        scene.PlayerEvents().PlayerFinishedAttack("Kick");
        Assert.True(EngineLoop.RunUntil(() => scene.Foe().name == "AlienBoss(Clone)" && scene.EnemyAttacks(), 8f));
        float health = scene.PlayerHealth();
        scene.EnemyEvents().HitPlayer(0);
        // The boss's first blow costs 50–51, rolled from its own Power of 50, not from the grunt's
        // 1.
        Assert.InRange(health - scene.PlayerHealth(), 50f, 51f);
    }

    [Fact]
    public void FightResultBonusesCountTheHealthLeftTheTimeAgainstTheEnemysHealthAndTheStreak()
    {
        var scene = Fight(5, ("Alien Boss", 5000f));
        // Shield 2600 for Leonardo's gear level 0 gives 2600 health, kept whole because the boss
        // never hits.
        scene.Turtles[0].ShieldPerLevel[0] = 2600;
        scene.Turtles[0].KickPowerPerLevel[0] = 1000;
        scene.Start(seconds: 0.5f);

        scene.Match(GameplayManager.MatchType.Kick, 5);                    // 5002, the final blow at power 5
        float seconds = scene.F<float>("fightTime");
        scene.PlayerEvents().StartPlayerTakedownSlow();
        Assert.Equal(2600f, ScreenManager.Instance.HealthLeft);
        // The health bonus counts thousands of health left, rounded: 2600 gives 2.6, which rounds
        // to 3.
        Assert.Equal(3f, ScreenManager.Instance.HealthBonus);              // 2.6 thousands, rounded
        // The time bonus is half of the boss's health divided by 250, less the rounded fight time:
        // a time rounding to 2 s gives (20 − 2) / 2 = 9.
        Assert.Equal(Mathf.RoundToInt((5000f / 250 - Mathf.RoundToInt(seconds)) / 2), ScreenManager.Instance.TimeBonus);
        Assert.False(ScreenManager.Instance.SuperKOBonus);
        Assert.True(scene.F<bool>("slowForFinalTakeDown"));
    }

    [Fact]
    public void FightSevenHitComboDizziesTheEnemyForItsWaitAndTheDizzyIsCounted()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        // Set above zero so the check at the end can show that a counted dizzy resets it to 0.
        SaveController.Instance.TutorialCurrentLevelsWithoutDizzying = 3;
        scene.Start(seconds: 0.5f);

        scene.Match(GameplayManager.MatchType.Punch, 3);
        // Six hits in a row leave the enemy's dizzy layer at weight 0; the seventh hit sets it to
        // 1 and counts one dizzy combo.
        for (int i = 0; i < 6; i++) { scene.PlayerEvents().HitEnemy(0); EngineLoop.RunSeconds(0.1f); }
        Assert.Equal(0f, scene.EnemyAnimator().GetLayerWeight(2));
        scene.PlayerEvents().HitEnemy(0);
        Assert.Equal(1f, scene.EnemyAnimator().GetLayerWeight(2));
        Assert.True(scene.F<bool>("enemyIsDizzy"));
        Assert.Equal(1, ScreenManager.Instance.NumOfDizzyCombos);
        scene.PlayerEvents().PlayerFinishedAttack("Punch");
        float clock = scene.F<float>("enemyTimer");

        EngineLoop.RunSeconds(4f);
        Assert.True(scene.F<bool>("enemyIsDizzy"));
        // While dizzy the enemy's attack timer stays where it was; the dizzy ends after more than
        // 4 s but within 6 s.
        Assert.Equal(clock, scene.F<float>("enemyTimer"));                 // stunned: its attack clock stands
        EngineLoop.RunSeconds(2f);
        Assert.False(scene.F<bool>("enemyIsDizzy"));
        Assert.Equal(0f, scene.EnemyAnimator().GetLayerWeight(2));

        // Ending the fight sends the summary that records the dizzy.
        scene.Gameplay.GameOver(false);
        Assert.Equal(1, FightContent.Summary.Parameters["enemyDizzyEnabled"]);
        Assert.Equal(0, SaveController.Instance.TutorialCurrentLevelsWithoutDizzying);
    }

    [Fact]
    public void FightEnemyBoardSpecialTurnsBoardTilesIntoBlockers()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Enemies[0].UseBoardInteraction = true;
        BoardInteraction special = scene.Level.gameObject.AddComponent<BoardInteraction>();
        // Fixed waits and effects make the special predictable: it is due at 5 s, and it turns
        // exactly 2 tiles into blockers.
        special.MinBoardAttackSpecialWaitTime = special.MaxBoardAttackSpecialWaitTime = 5f;
        special.MinSpecialAttackEffect = special.MaxSpecialAttackEffect = 2;
        scene.Level.boardInteraction = special;
        scene.Start(seconds: 4.5f);
        FirstScene.SetField(scene.Gameplay, "BlockerPrefab", scene.Prefab("Blocker", null).gameObject);   // the "Blocker_AlienC" package

        Assert.False(scene.EnemyAnimator().GetBool("special"));
        // With 4.5 s already run, the special is expected within the next second; while it winds
        // up the enemy is vulnerable.
        Assert.True(EngineLoop.RunUntil(() => scene.EnemyAnimator().GetBool("special"), 1f));
        Assert.True(scene.F<bool>("enemyVulnerable"));
        Assert.True(FightContent.Played("vo_alien_interaction"));
        // Raising the activation event makes the special count as the enemy's attack.
        scene.EnemyEvents().EnemySpecialActivated();
        Assert.True(scene.F<bool>("enemyIsAttacking"));
        Assert.True(FightContent.Played("sfx_alienc_special_started"));
        scene.EnemyEvents().EnemySpecialAffectedTiles();
        EngineLoop.RunSeconds(1.2f);
        // The match board's private tile list holds exactly 2 blockers, the MinSpecialAttackEffect
        // set above.
        Assert.Equal(2, GameplayScene.Field<System.Collections.Generic.List<Tile>>(scene.Match, "allTiles").Count(t => t.TileName == "Blocker"));
        Assert.True(FightContent.Played("sfx_alienc_special_affected_tiles"));
        scene.EnemyEvents().EnemySpecialFinished();
        Assert.False(scene.EnemyAnimator().GetBool("special"));
    }

    [Fact]
    public void FightPauseFreezesTheFightersAndTheWatchdogDoesNotCountThePausedTime()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Start(seconds: 4.5f);                                        // past the countdown
        scene.Match(GameplayManager.MatchType.Punch, 3);                   // an attack whose clip never ends
        Assert.True(scene.F<bool>("playerIsAttacking"));

        float clock = scene.F<float>("fightTime");

        // The same call both pauses and resumes; here it pauses.
        scene.Gameplay.TogglePause(false);
        EngineLoop.RunSeconds(10f);
        Assert.False(scene.PlayerAnimator().enabled);
        Assert.False(scene.EnemyAnimator().enabled);
        Assert.True(GameplayScene.Field<GameObject>(ScreenManager.Instance, "PausePopup").activeSelf);
        // Ten paused seconds leave the fight clock where it was, and both animators are disabled.
        Assert.Equal(clock, scene.F<float>("fightTime"));

        // Resumed: the watchdog counts its 7 s from the resume, not from the attack's start.
        scene.Gameplay.TogglePause(false);
        // The resume time, against which the 7 s watchdog is measured below.
        float resumed = Time.time;
        Assert.True(scene.PlayerAnimator().enabled);
        EngineLoop.RunSeconds(6.5f);
        // Until the 7 s pass, the last damage time stays at the moment of the resume.
        Assert.Equal(resumed, scene.F<float>("lastDamageTime"));
        EngineLoop.RunSeconds(1f);                                         // 7 s of play without damage: reset
        Assert.InRange(scene.F<float>("lastDamageTime"), resumed + 7f, resumed + 7.2f);
        Assert.Equal(2, Debug.Lines.Count(l => l == "PLAYER IS ATTACKING"));   // the stuck attack was started again
    }

    [Fact]
    public void FightSupportMatchCallsTheStrongestHelpersInWhoLeaveAfterTheShow()
    {
        var scene = Fight(5, ("Alien Grunt", 1000f));
        scene.Level.UsesSupportCharacters = true;
        scene.Start(seconds: 0.5f);
        // Helpers are placed under the hero model's SupportPlayerHolder.
        Transform helpers = scene.Hero().transform.Find("SupportPlayerHolder");

        // A Support chain of 5 plays the hero's mega weapon and starts the support show.
        scene.Match(GameplayManager.MatchType.SupportDon, 5);
        Assert.True(scene.PlayerAnimator().GetBool("mega weapon"));
        Assert.True(scene.F<bool>("doingSupportAttack"));
        EngineLoop.RunSeconds(2f);
        // The helpers by weapon power: Michelangelo 13, Donatello 12, Raphael 11; the weakest comes first.
        Assert.Equal(new[] { "Raph(Clone)", "Don(Clone)" }, Enumerable.Range(0, helpers.childCount).Select(i => helpers.GetChild(i).name).ToArray());
        // The first helper's particle event makes the enemy show a hit and plays the special
        // particle sound.
        helpers.GetChild(0).GetComponent<AnimationEventHandler>().PlayHelperParticle("R");
        Assert.True(scene.EnemyAnimator().GetBool("hit"));
        Assert.True(FightContent.Played("sfx_special_attack_particle"));
        EngineLoop.RunSeconds(3f);
        // Three seconds later both helpers have left and the support show is over.
        Assert.Equal(0, helpers.childCount);
        Assert.False(scene.F<bool>("doingSupportAttack"));

        // The next support match, and one more while its show runs, which restarts the show: no helper stays.
        scene.PlayerEvents().PlayerFinishedAttack("Weapon");
        scene.Match(GameplayManager.MatchType.SupportDon, 5);
        EngineLoop.RunSeconds(1f);
        scene.PlayerEvents().PlayerFinishedAttack("Weapon");
        scene.Match(GameplayManager.MatchType.SupportDon, 5);
        EngineLoop.RunSeconds(5f);
        Assert.Equal(0, helpers.childCount);
    }
}

public class ReviveTests : GameTest
{
    /// <summary>A fight on planet 2 whose enemy has been beaten down to 7 of 40 and now strikes a lethal blow.</summary>
    static GameplayScene NearlyWonThenStruckDown(int zemulaks)
    {
        BootFirstScene();
        SaveController.Instance.Zemulaks = zemulaks;
        var scene = new GameplayScene(5);
        ScreenManager.Instance.CurrentPlanet = 2;
        // Power 150 beats any health the hero can have here; the 5 s rate leaves time for the kick
        // below before the first blow.
        scene.AddEnemy("Alien Grunt", Enemy.EnemyType.AlienC, 40f).Strikes(150f, 5f);
        scene.Ready().Start(seconds: 0.5f);
        // A strong kick lands its 33 whole, leaving the grunt 7 of its 40.
        scene.Match(GameplayManager.MatchType.Kick, 6);
        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(0.2f);
        scene.PlayerEvents().PlayerFinishedAttack("Kick");
        // The enemy's next blow is lethal, so it becomes its last attack.
        Assert.True(EngineLoop.RunUntil(() => scene.F<bool>("enemyOnLastAttack"), 6f));
        scene.EnemyEvents().HitPlayer(0);
        // The 1.5 s let the loss go on to the revive popup, which is offered because the enemy is
        // hurt.
        EngineLoop.RunSeconds(1.5f);
        return scene;
    }

    /// <summary>
    /// Reads one of the screen manager's private popup fields, such as RevivePopup or IAPPopup.
    /// </summary>
    static GameObject Popup(string name) => GameplayScene.Field<GameObject>(ScreenManager.Instance, name);

    [Fact]
    public void ReviveIsOfferedOnALossAtItsPlanetsPriceAndPayingRevivesTheHero()
    {
        GameplayScene scene = NearlyWonThenStruckDown(400);
        GameObject revive = Popup("RevivePopup");
        Assert.True(revive.activeSelf);
        // Planet 2's revive price is 350; the fight is paused while the popup is up.
        Assert.Equal("350", revive.transform.Find("Canvas/ReviveButton/BG/CoinAmountButton/Text").GetComponent<TextMeshProUGUI>().text);
        Assert.True(GameplayScene.Field<bool>(scene.Fight, "paused"));

        revive.GetComponent<RevivePopup>().ReviveClicked();
        EngineLoop.RunFrame();
        // 400 − 350 leaves 50, and the purchase is recorded as a transaction.
        Assert.Equal(50, SaveController.Instance.Zemulaks);
        Assert.Contains(DeltaDNA.SDK.RecordedEvents, e => e.Name == "transaction");
        Assert.False(revive.activeSelf);
        // The hero comes back at full health and the pending last attack is dropped, so the enemy
        // goes on attacking.
        Assert.Equal("100/100", scene.Text("NormalTop/PlayerHealthBar/HealthText"));
        Assert.False(scene.PlayerAnimator().GetBool("dead"));
        Assert.False(scene.F<bool>("enemyOnLastAttack"));
        Assert.False(GameplayScene.Field<bool>(scene.Fight, "paused"));
        Assert.False(GameplayScene.Field<bool>(scene.Fight, "gameOver"));
        Assert.True(EngineLoop.RunUntil(() => scene.F<bool>("enemyIsAttacking"), 6f));   // the fight goes on
    }

    [Fact]
    public void ReviveWithTooLittleCurrencyOpensTheStoreAndGivingUpLosesTheFight()
    {
        GameplayScene scene = NearlyWonThenStruckDown(100);
        RevivePopup revive = Popup("RevivePopup").GetComponent<RevivePopup>();

        // 100 is less than the 350 price: the store opens, the shortage is flagged and nothing is
        // charged.
        revive.ReviveClicked();
        EngineLoop.RunSeconds(0.2f);
        Assert.True(Popup("IAPPopup").activeSelf);
        Assert.True(ScreenManager.Instance.NotEnoughZemulaks);
        Assert.Equal(100, SaveController.Instance.Zemulaks);

        // Giving up closes the popup and ends the fight as a loss, with the summary, the fail
        // content request and the game-over flag.
        revive.GiveUpClicked();
        EngineLoop.RunSeconds(0.2f);
        Assert.False(revive.gameObject.activeSelf);
        Assert.True(Logged("Upsight: content request 'game_fail_closeone'"));
        Assert.False(GameplayScene.Field<bool>(ScreenManager.Instance, "gameplayResult"));
        Assert.Equal("LOSS", FightContent.Summary.Parameters["matchResult"]);
        Assert.True(GameplayScene.Field<bool>(scene.Fight, "gameOver"));
    }
}


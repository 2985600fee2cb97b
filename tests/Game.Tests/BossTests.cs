/*
 * Builds boss levels through GameplayScene and asserts how the fight answers each boss kind, the
 * hero swap clock, and the health and time bonuses. Boss sets up the level. PlayOnBossBoard starts
 * it past the loading screen and countdown. Each test then advances time with EngineLoop, fires
 * animation events by hand through EnemyEvents and PlayerEvents, and reads private fight state by
 * field name. MatchBossPieces is the board's answer in each boss kind's test. In the Defuse,
 * ChargeAttack and Missiles tests the special is first left alone to land, then met by that match
 * on its next turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Boss levels: each boss kind's special and its answer, three boss pieces matched on the board (MatchManager hands the
/// kind's answer to the fight), the hero swap and the heroes the Unlock boss holds in bubbles.
/// </summary>
public class BossTests : GameTest
{
    /// <summary>A boss level with one boss enemy; its boss pieces say the kind, and the special comes at every chance.</summary>
    static GameplayScene Boss(int level, Enemy.EnemyType type, BossTileType.BossType kind, Func<GameplayScene, GameObject> prop = null, float chance = 1f)
    {
        BootFirstScene();
        var scene = new GameplayScene(level);
        // The boss enters with 1000 health. The Escape test's 800 after one icicle, and the 1000
        // kick power in the health-bonus test, are measured against it.
        scene.AddEnemy("The Boss", type, 1000f).Strikes(5f, 2f);
        // The 5 s special time is the window a left-alone special runs before it lands, and the 10
        // special damage is what it costs the hero: 100 becomes 90. Tests that pass a chance of 0
        // drive their kind only from the board.
        var boss = new BossTileType
        {
            BossFightType = kind, BossProp = prop?.Invoke(scene), BossSpecialAbilityTime = 5f, BossSpecialAbilityDamage = 10f,
            BossSpecialAbilityActivationPercentage = chance,
        };
        // FullChargeCount 3 means one three-piece match fills the boss piece's charge. The
        // CloseDoor and Escape tests raise it to 6, so they need two matches.
        Tile tile = scene.Prefab("Boss_" + kind, boss, 10);
        tile.FullChargeCount = 3;
        tile.transform.Find("Glow");                                       // the piece's glow, its child 0
        tile.normalTile.name = "Boss_" + kind;                             // a plain piece: no "_Top"/"_Bottom" docking half
        // The BossLevel flag and the one-element BossTile array together are what make this a boss
        // level for the fight.
        scene.Level.BossLevel = true;
        scene.Level.BossTile = new[] { tile };
        return scene;
    }

    /// <summary>Content of a package (a prop, a particle): a prefab root with the named children.</summary>
    static GameObject Content(GameplayScene s, string name, params string[] children)
    {
        // The root is placed under the scene's content without keeping world position, so its
        // transform stays local to that parent.
        var go = new GameObject(name);
        go.transform.SetParent(s.Content, false);
        // The loop relies on Find to give the root each named child path, so later lookups such as
        // door.Find("LeftDoor/Top") resolve.
        foreach (string child in children) go.transform.Find(child);
        return go;
    }

    /// <summary>
    /// Returns the tagged child so a caller can tag that child's own children in turn, as the
    /// ChargeAttack test does with Charge and then Fire.
    /// </summary>
    static GameObject Tagged(GameObject parent, string name, string tag)
    {
        GameObject go = parent.transform.Find(name).gameObject;
        go.tag = tag;
        return go;
    }

    /// <summary>
    /// Starts the level on a board with two rows of boss pieces along the bottom, the loading screen up first as on a
    /// level's first play (so the board is settled when the fight starts); on return the countdown is over and the
    /// board takes touches.
    /// </summary>
    static void PlayOnBossBoard(GameplayScene scene)
    {
        // Six rows. The last two each start with three O cells, giving six boss pieces in all, so
        // a FullChargeCount of 6 can be filled by two matches.
        scene.Layout("?????? ?????? ?????? ?????? OOO??? OOO???");
        BoardTests.ShowLoading(scene.Ready());
        scene.Start(0, null, 1f);
        // Continuing past the loading screen starts the fight. The 3.8 s run then lets the
        // countdown finish before any test drags pieces.
        FirstScene.Press("LoadingScreen.ContinueButtonClicked");
        EngineLoop.RunSeconds(3.8f);
    }

    /// <summary>The player matches three boss pieces: MatchManager hands the boss kind's answer to the fight.</summary>
    static void MatchBossPieces(GameplayScene scene) => scene.Drag((5, 0), (5, 1), (5, 2));

    /// <summary>
    /// Reads the fight's private field by name, so renaming that field breaks every test that uses
    /// Prop.
    /// </summary>
    static GameObject Prop(GameplayScene s) => GameplayScene.Field<GameObject>(s.Fight, "currentBossProp");
    static TextMeshProUGUI Countdown(GameplayScene s) => s.Screen.transform.Find("GameplayCanvas/BossCountdownText").GetComponent<TextMeshProUGUI>();

    /// <summary>
    /// Defuse: a thrown grenade keeps its own 9 s countdown. Left alone it costs the special's 10;
    /// after a boss-piece match it stops, and the hero's kick removes it with no harm.
    /// </summary>
    [Fact]
    public void BossDefuseGrenadeCountsDownAndExplodesUnlessTheBoardDefusesItForTheKick()
    {
        var scene = Boss(48, Enemy.EnemyType.SalCommander, BossTileType.BossType.Defuse, s =>
        {
            GameObject grenade = Content(s, "Grenade");
            Grenade g = grenade.AddComponent<Grenade>();
            FirstScene.SetField(g, "DetonationTime", 9f);
            FirstScene.SetField(g, "HitGroundParticle", Content(s, "GrenadeLanding"));
            FirstScene.SetField(g, "ExplodeParticle", Content(s, "GrenadeBlast"));
            return grenade;
        });
        Tagged(scene.Enemies[0].GameplayPrefab, "Hand", "GrenadeHand");
        scene.Enemies[0].Strikes(5f, 6f);                                  // its next turn comes after the blast
        PlayOnBossBoard(scene);

        void Throw()
        {
            Assert.True(EngineLoop.RunUntil(() => scene.EnemyAnimator().GetBool("special"), 3f));
            // The throw and finish events fire in that order, so the grenade prop exists before
            // the boss's turn ends and the countdown shows.
            scene.EnemyEvents().ThrowGrenade();
            scene.EnemyEvents().EnemyFinishedAttack();
            Assert.NotNull(Prop(scene));
            Assert.True(Countdown(scene).gameObject.activeSelf);
        }

        // Left alone, the grenade shows its own countdown and blows up when the boss's time is up.
        Throw();
        // 1.05 s is just past one tick, so the grenade's 9 s reads 8.
        EngineLoop.RunSeconds(1.05f);
        Assert.Equal("8", Countdown(scene).text);                          // the grenade's 9 s, not the boss's 5 s
        Assert.True(FightContent.Played("sfx_grenade_landing"));
        Assert.True(FightContent.Played("sfx_enemy_board_attack_alarm_1_second"));
        // This brings the total to about 5.15 s, past the boss's 5 s special time. The grenade is
        // gone and the hero is down from 100 to 90.
        EngineLoop.RunSeconds(4.1f);
        Assert.True(Prop(scene) == null);
        Assert.Equal(90f, scene.PlayerHealth());
        Assert.True(FightContent.Played("sfx_lorddregg_missile_explode"));

        // The next one is defused on the board: the hero kicks it away, and it does no harm.
        Throw();
        // The component is taken before the match so it can still be checked once the fight has
        // dealt with the prop.
        Grenade grenade = Prop(scene).GetComponent<Grenade>();
        MatchBossPieces(scene);
        Assert.False(grenade.enabled);                                    // its countdown stops
        Assert.False(Countdown(scene).gameObject.activeSelf);
        scene.PlayerEvents().PlayerKickedGrenade();
        // Six seconds outlast the 5 s special time, so health still at 90 shows the defused
        // grenade did nothing.
        EngineLoop.RunSeconds(6f);
        Assert.True(Prop(scene) == null);
        Assert.True(FightContent.Played("sfx_grenade_kicked"));
        Assert.Equal(90f, scene.PlayerHealth());
    }

    /// <summary>
    /// ChargeAttack: a left-alone charge ends in a laser for 10. A match during the next charge
    /// triggers the hero's counter, and the laser never fires.
    /// </summary>
    [Fact]
    public void BossChargeAttackFiresItsLaserUnlessTheBoardStopsTheChargeForTheCounter()
    {
        var scene = Boss(12, Enemy.EnemyType.Vreen, BossTileType.BossType.ChargeAttack);
        // The children get the tags whose objects the test later finds active through the fight's
        // bossChargeParticle and bossChargeFireParticle fields.
        GameObject charge = Tagged(scene.Enemies[0].GameplayPrefab, "Charge", "BossCharge");
        Tagged(charge, "Fire", "BossChargeFire");
        PlayOnBossBoard(scene);
        GameObject Particle(string field) => GameplayScene.Field<GameObject>(scene.Fight, field);

        // Left alone, the charge runs its 5 s and the laser lands the boss's special damage.
        Assert.True(EngineLoop.RunUntil(() => GameplayScene.Field<bool>(scene.Fight, "bossChargingSpecial"), 3f));
        Assert.Equal(1f, scene.EnemyAnimator().GetLayerWeight(3));
        EngineLoop.RunSeconds(0.2f);
        Assert.True(Particle("bossChargeParticle").activeSelf);
        Assert.True(Countdown(scene).gameObject.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => scene.F<bool>("enemyIsAttacking"), 5f));
        Assert.True(Particle("bossChargeFireParticle").activeSelf);
        // The hit event lands the special's 10, taking the hero from 100 to 90.
        scene.EnemyEvents().HitPlayer(0);
        Assert.Equal(90f, scene.PlayerHealth());
        scene.EnemyEvents().EnemyFinishedAttack();

        // The next charge is stopped on the board: the hero's counter kicks it and the laser never fires.
        Assert.True(EngineLoop.RunUntil(() => scene.F<bool>("bossChargingLaser"), 4f));
        MatchBossPieces(scene);
        Assert.True(scene.PlayerAnimator().GetBool("charge attack counter"));
        // The counter runs in two steps: the match sets the player's animator bool, then the kick
        // event stops the boss.
        scene.PlayerEvents().TurtleKickedChargeAttack();
        Assert.True(scene.EnemyAnimator().GetBool("boss_stopped"));
        EngineLoop.RunSeconds(0.2f);
        Assert.False(scene.F<bool>("bossChargingLaser"));
        Assert.False(Countdown(scene).gameObject.activeSelf);
        Assert.False(Particle("bossChargeParticle").activeSelf);
        EngineLoop.RunSeconds(6f);
        Assert.Equal(90f, scene.PlayerHealth());
        // Stopping the charge also sets the TutorialCaptainVreen flag in the save.
        Assert.True(SaveController.Instance.TutorialCaptainVreen);
    }

    /// <summary>
    /// Missiles: each missile of a volley hits for 10 when left alone. A boss-piece match destroys
    /// every missile in flight.
    /// </summary>
    [Fact]
    public void BossMissilesEachHitTheHeroUnlessTheBoardShootsThemDown()
    {
        var scene = Boss(96, Enemy.EnemyType.Dregg, BossTileType.BossType.Missiles, s =>
        {
            GameObject missile = Content(s, "Missile");
            FirstScene.SetField(missile.AddComponent<DreggMissile>(), "Explosion", Content(s, "MissileBlast"));
            return missile;
        });
        // The BoardInteraction added to the level decides the volley size through its min and max
        // special effect.
        BoardInteraction volley = scene.Level.gameObject.AddComponent<BoardInteraction>();
        volley.MinSpecialAttackEffect = 2;
        volley.MaxSpecialAttackEffect = 3;                                 // the top is left out: two missiles
        scene.Level.boardInteraction = volley;
        scene.Enemies[0].Strikes(5f, 6f);                                  // its next turn comes after the volley lands
        PlayOnBossBoard(scene);
        // The list is read once. The fight changes this same object, so later counts and emptiness
        // checks see the live volley.
        List<GameObject> missiles = GameplayScene.Field<List<GameObject>>(scene.Fight, "dreggMissiles");

        void Fire()
        {
            Assert.True(EngineLoop.RunUntil(() => scene.EnemyAnimator().GetBool("special"), 3f));
            Assert.True(FightContent.Played("sfx_lorddregg_missile_spawn"));
            scene.EnemyEvents().DreggFiredMissiles();
            scene.EnemyEvents().EnemyFinishedAttack();
            Assert.Equal(2, missiles.Count);
            Assert.True(Countdown(scene).gameObject.activeSelf);
        }

        Fire();
        // 5.2 s passes the 5 s special time. Both missiles land, 100 − 2 × 10 = 80, and the list
        // empties.
        EngineLoop.RunSeconds(5.2f);
        Assert.Equal(80f, scene.PlayerHealth());                           // two missiles of 10
        Assert.Empty(missiles);

        Fire();
        // A copy is taken because the match clears the live list. The copy keeps each reference so
        // every missile can be checked as destroyed.
        List<GameObject> flying = missiles.ToList();
        MatchBossPieces(scene);
        Assert.All(flying, m => Assert.True(m == null));
        Assert.False(Countdown(scene).gameObject.activeSelf);
        EngineLoop.RunSeconds(6f);
        Assert.Equal(80f, scene.PlayerHealth());
    }

    /// <summary>
    /// BearHug: the zombie boss holds the hero, blocking queued attacks and doing hold damage,
    /// until a boss-piece match rips it off.
    /// </summary>
    [Fact]
    public void BossBearHugHoldsAndHurtsTheHeroUntilTheBoardPushesTheZombieOff()
    {
        var scene = Boss(36, Enemy.EnemyType.Zombie, BossTileType.BossType.BearHug);
        PlayOnBossBoard(scene);

        // The hold shows as enemy layer 3 and player layer 2 weighted fully, with the boss
        // rescaled.
        Assert.True(EngineLoop.RunUntil(() => scene.F<bool>("bossDotActive"), 4f));
        Assert.Equal(1f, scene.EnemyAnimator().GetLayerWeight(3));
        Assert.Equal(1f, scene.PlayerAnimator().GetLayerWeight(2));
        Assert.Equal(3.2f, scene.Foe().transform.localScale.x, 3);
        scene.Match(GameplayManager.MatchType.Punch, 3);                   // held: no attack is queued
        Assert.Empty(GameplayScene.Field<System.Collections.IList>(scene.Fight, "queuedAttacks"));
        // One hold-damage event costs 10, from 100 to 90.
        scene.EnemyEvents().ApplyZombieBossHoldDamage();
        Assert.Equal(90f, scene.PlayerHealth());

        MatchBossPieces(scene);
        Assert.False(scene.F<bool>("bossDotActive"));
        Assert.True(scene.EnemyAnimator().GetBool("boss_removed"));
        Assert.True(scene.PlayerAnimator().GetBool("zombie_ripped_off"));
        // The rip-off ends through two events, enemy then player. After them the scale and both
        // layer weights return, and the boss is no longer attacking.
        scene.EnemyEvents().BossFinishedRipOff();
        scene.PlayerEvents().PlayerFinishedZombieRipOff();
        Assert.Equal(3.6f, scene.Foe().transform.localScale.x, 3);
        Assert.Equal(0f, scene.EnemyAnimator().GetLayerWeight(3));
        Assert.Equal(0f, scene.PlayerAnimator().GetLayerWeight(2));
        Assert.False(scene.F<bool>("enemyIsAttacking"));
        // A punch match now animates, where during the hold it queued nothing.
        scene.Match(GameplayManager.MatchType.Punch, 3);
        Assert.True(scene.PlayerAnimator().GetBool("punch"));
    }

    /// <summary>
    /// OpenHelmet: with no special rolled, the match alone starts the unmask. Unmasked, the boss's
    /// blows carry the special damage, until its 5 s end and it masks again.
    /// </summary>
    [Fact]
    public void BossOpenHelmetIsUnmaskedFromTheBoardHitsHarderUnmaskedAndMasksAgain()
    {
        var scene = Boss(84, Enemy.EnemyType.Armaggon, BossTileType.BossType.OpenHelmet, chance: 0f);
        scene.Enemies[0].Strikes(5f, 8f);
        PlayOnBossBoard(scene);

        MatchBossPieces(scene);
        Assert.True(scene.PlayerAnimator().GetBool("open_helmet"));
        Assert.True(scene.F<bool>("takingHelmetOff"));
        // Weakness-exposed fires before finish-taking-helmet-off. Only after both is the helmet
        // layer fully up and takingHelmetOff cleared.
        scene.PlayerEvents().EnemyWeaknessExposed();
        scene.PlayerEvents().FinishTakingHelmetOffEvent();
        Assert.False(scene.PlayerAnimator().GetBool("open_helmet"));
        Assert.Equal(1f, scene.EnemyAnimator().GetLayerWeight(3));
        Assert.True(scene.EnemyAnimator().GetBool("helm is off"));
        Assert.False(scene.F<bool>("takingHelmetOff"));
        Assert.False(scene.Gameplay.DidStopUnmask());                     // already open

        // Unmasked, its next blow is rolled with the special damage on top.
        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 4f));
        scene.EnemyEvents().HitPlayer(0);
        scene.EnemyEvents().EnemyFinishedAttack();
        // The strike rolls 5 to 6, plus the special's 10, giving 15 to 16.
        Assert.InRange(scene.F<float>("currentEnemyDamage"), 15f, 16f);

        // The weak spot's 5 s are up on the board: the boss masks again and loses the bonus.
        Assert.True(EngineLoop.RunUntil(() => scene.EnemyAnimator().GetBool("helmet on"), 4f));
        Assert.True(FightContent.Played("sfx_armagon_helmetclosed"));
        scene.EnemyEvents().FinishedPuttingHelmetOn();
        Assert.Equal(0f, scene.EnemyAnimator().GetLayerWeight(3));
        // The wait is up to 8 s to cover the longer turn set by Strikes(5f, 8f).
        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 8f));
        scene.EnemyEvents().HitPlayer(0);
        scene.EnemyEvents().EnemyFinishedAttack();
        // Masked again, the roll is back to the plain 5 to 6.
        Assert.InRange(scene.F<float>("currentEnemyDamage"), 5f, 6f);
    }

    /// <summary>
    /// CloseDoor: while the horde door is open, knocked-out zombies are replaced. Six boss pieces
    /// close it, and the next lethal blow becomes the final takedown.
    /// </summary>
    [Fact]
    public void BossCloseDoorSendsEndlessZombiesUntilTheBoardHasClosedTheDoorThenTheLastBlowWins()
    {
        var scene = Boss(24, Enemy.EnemyType.Zombie, BossTileType.BossType.CloseDoor, s =>
        {
            GameObject door = Content(s, "HordeDoor", "LeftDoor/Top", "LeftDoor/Bottom", "RightDoor/Top", "RightDoor/Bottom");
            door.AddComponent<ZombieHordeProp>().StopParticle = Content(s, "Smoke");
            return door;
        }, chance: 0f);
        scene.Enemies[0].Strikes(5f, 1000f).Shield = 10f;
        // This 10-health zombie is what a knocked-out one is replaced with, so enemyList stays at
        // two and the health read back is 10.
        scene.AddEnemy("Horde Zombie", Enemy.EnemyType.Zombie, 10f);
        scene.Level.BossTile[0].FullChargeCount = 6;
        PlayOnBossBoard(scene);
        Transform door = Prop(scene).transform;
        Assert.Equal(0f, door.position.y, 3);                              // dropped in from y = 10

        // While the door is open a knocked-out zombie is replaced and none is the last.
        scene.Match(GameplayManager.MatchType.Kick, 6);
        Assert.False(scene.F<bool>("finalTakedown"));
        scene.PlayerEvents().HitEnemy(0);
        EngineLoop.RunSeconds(0.2f);
        scene.PlayerEvents().PlayerFinishedAttack("Kick");
        EngineLoop.RunSeconds(3f);
        Assert.Equal(2, GameplayScene.Field<List<Enemy>>(scene.Fight, "enemyList").Count);
        Assert.Equal(10f, scene.EnemyHealth());

        MatchBossPieces(scene);                                            // half of the six pieces

        // After three of the six pieces the door halves sit part-way, mirrored about the middle.
        Assert.Equal(-3.625f, door.Find("LeftDoor").localPosition.x, 3);
        Assert.Equal(3.625f, door.Find("RightDoor").localPosition.x, 3);
        MatchBossPieces(scene);                                            // all six
        // The short run lets the halves reach their closed positions before they are read.
        EngineLoop.RunSeconds(0.2f);
        Assert.Equal(-2.5f, door.Find("LeftDoor").localPosition.x, 3);
        Assert.Equal(-5f, door.Find("LeftDoor/Top").localPosition.y, 3);

        // Closed: the next lethal blow is the final one.
        scene.Match(GameplayManager.MatchType.Kick, 6);
        // Once the door is closed, the same kick match is the final takedown and the door prop is
        // hidden.
        Assert.True(scene.F<bool>("finalTakedown"));
        Assert.False(door.gameObject.activeSelf);
        float seconds = scene.F<float>("fightTime");
        scene.PlayerEvents().StartPlayerTakedownSlow();
        // With fightTime 41 s, RoundToInt(20.5) gives 20, since halves round to even, and the
        // bonus is 130 − 20 = 110. Past 260 s the Max holds it at 0.
        Assert.Equal(Mathf.Max(0, 130 - Mathf.RoundToInt(seconds / 2)), ScreenManager.Instance.TimeBonus);
        scene.PlayerEvents().HitEnemy(1);
        // The result flag is waited on for up to 10 s after the last hit lands on the second
        // enemy.
        Assert.True(EngineLoop.RunUntil(() => GameplayScene.Field<bool>(ScreenManager.Instance, "gameplayResult"), 10f));
    }

    /// <summary>
    /// Unlock: three heroes start in bubbles. A match frees the first one in LockedTurtles, who is
    /// then added to swapChoices and brought in by the swap clock.
    /// </summary>
    [Fact]
    public void BossUnlockFreesABubbledHeroFromTheBoardWhoThenJoinsTheSwap()
    {
        var scene = Boss(72, Enemy.EnemyType.Triceraton, BossTileType.BossType.Unlock, s =>
        {
            GameObject bubbles = Content(s, "MozarBubbles", "Bubble1", "Bubble2", "Bubble3");
            bubbles.AddComponent<MozarProps>();
            return bubbles;
        }, chance: 0f);
        scene.Enemies[0].Strikes(5f, 1000f);
        PlayOnBossBoard(scene);
        Transform bubbles = Prop(scene).transform;
        Image Bar(string hero) => scene.Screen.transform.Find("GameplayCanvas/BossTop/PlayerHealthBars/" + hero + "/Bar").GetComponent<Image>();

        // The locked order matches the bubble order, Bubble1 to Bubble3, so the first match pops
        // Raphael from Bubble1.
        Assert.Equal(new[] { "Raphael", "Donatello", "Michelangelo" }, GameplayScene.Field<List<string>>(scene.Fight, "LockedTurtles"));
        Assert.Equal(new[] { "Raphael", "Donatello", "Michelangelo" }, Enumerable.Range(1, 3).Select(i => bubbles.Find("Bubble" + i).GetChild(0).name));
        // A locked hero's bar shows at 0.25 alpha and a free hero's at 1.
        Assert.Equal(0.25f, Bar("Raphael").color.a, 3);
        Assert.Equal(1f, Bar("Leonardo").color.a, 3);

        MatchBossPieces(scene);
        GameObject freed = bubbles.Find("Bubble1/Raphael").gameObject;
        Assert.True(freed.GetComponent<Animator>().GetBool("escape"));
        Assert.True(FightContent.Played("sfx_pop_bubble"));
        Assert.Equal(new[] { "Donatello", "Michelangelo" }, GameplayScene.Field<List<string>>(scene.Fight, "LockedTurtles"));
        freed.GetComponent<AnimationEventHandler>().FinishedBubbleEscape();
        // One frame lets the destroy started by the escape event take effect, so the model reads
        // as null.
        EngineLoop.RunFrame();
        Assert.True(freed == null);
        Assert.Equal(new[] { "Raphael" }, GameplayScene.Field<List<string>>(scene.Fight, "swapChoices"));
        Assert.Equal(1f, Bar("Raphael").color.a, 3);

        // The swap clock brings the freed hero in, with the fight's anchors on its model.
        Assert.True(EngineLoop.RunUntil(() => scene.Hero().name == "Raph(Clone)" && !scene.F<bool>("turtleSwaping"), 25f));
        Assert.Equal("Raphael", SaveController.Instance.GetCurrentTurtle());
        // The shield particle and right weapon are moved onto the new model's Shield and Weapon
        // children.
        Assert.Same(scene.Hero().transform.Find("Shield"), GameplayScene.Field<ParticleSystem>(scene.Fight, "shieldParticle").transform.parent);
        Assert.Same(scene.Hero().transform.Find("Weapon").gameObject, GameplayScene.Field<GameObject>(scene.Fight, "playerRightWeapon"));
    }

    /// <summary>
    /// Escape: three pieces call the helper to break the small icicle onto the dragon. Six break
    /// the big one, which ends in slow motion, the takedown and a win.
    /// </summary>
    [Fact]
    public void BossEscapeIciclesBrokenFromTheBoardHurtTheDragonAndTheLastOneWins()
    {
        var scene = Boss(60, Enemy.EnemyType.IceDragon, BossTileType.BossType.Escape, s =>
        {
            GameObject cave = Content(s, "Icicles", "Small", "Big");
            // Each tuple gives an icicle's child name, id, damage and fall amount.
            foreach (var (name, id, damage, fall) in new[] { ("Small", 1, 1f, 3), ("Big", 3, 5f, 2) })
            {
                Icicle icicle = cave.transform.Find(name).gameObject.AddComponent<Icicle>();
                FirstScene.SetField(icicle, "id", id);
                FirstScene.SetField(icicle, "damage", damage);
                FirstScene.SetField(icicle, "FallAmount", fall);
                FirstScene.SetField(icicle, "IcicleHitParticle", Content(s, "IceShards"));
            }
            return cave;
        }, chance: 0f);
        scene.Enemies[0].Strikes(5f, 1000f);
        scene.Level.BossTile[0].FullChargeCount = 6;
        PlayOnBossBoard(scene);
        // The helper prefab is put into the fight's salCommanderPrefab field after start. Its
        // instances appear under the hero's SupportPlayerHolder as Sal(Clone).
        GameObject sal = Content(scene, "Sal");                            // the "Sal" package's helper
        sal.AddComponent<AnimationEventHandler>();
        Tagged(sal, "Gun", "MuzzleFlash");
        FirstScene.SetField(scene.Fight, "salCommanderPrefab", sal);
        Transform helper() => scene.Hero().transform.Find("SupportPlayerHolder/Sal(Clone)");

        // Three of six boss pieces: the helper breaks the small icicle, which drops on the dragon for 200.
        MatchBossPieces(scene);
        Assert.NotNull(helper());
        helper().GetComponent<AnimationEventHandler>().SalCommanderStartLaser();
        Assert.True(FightContent.Played("sfx_salcommander_laser"));
        EngineLoop.RunSeconds(1f);
        // The small icicle takes the boss from 1000 to 800.
        Assert.Equal(800f, scene.EnemyHealth());
        // The broken icicle is removed from the cave, leaving only Big.
        Assert.Equal(new[] { "Big" }, Prop(scene).transform.Cast<Transform>().Select(t => t.name));

        // All six: the helper is called again once the first has left, and breaks the big icicle: slow motion, the
        // takedown and the win.
        MatchBossPieces(scene);
        Assert.False(scene.Screen.transform.Find("Matching/MatchCamera").gameObject.activeSelf);
        // The jump-out event ends the first helper's visit, so the second call can break the big
        // icicle.
        helper().GetComponent<AnimationEventHandler>().SalCommanderFinishedJumpOut();
        Assert.True(EngineLoop.RunUntil(() => scene.F<bool>("finalTakedown"), 2f));
        Assert.True(scene.F<bool>("slowForFinalTakeDown"));
        Assert.True(EngineLoop.RunUntil(() => GameplayScene.Field<bool>(ScreenManager.Instance, "gameplayResult"), 10f));
        Assert.Equal(0f, scene.EnemyHealth());
        Assert.Equal("WIN", FightContent.Summary.Parameters["matchResult"]);
    }

    /// <summary>
    /// Hero swap: after about 20 s the next hero comes in. It keeps the block count and gets its
    /// own full health, while the outgoing hero's health is stored.
    /// </summary>
    [Fact]
    public void BossHeroSwapsInEveryTwentySecondsKeepingTheShieldAndEachHerosHealth()
    {
        var scene = Boss(48, Enemy.EnemyType.SalCommander, BossTileType.BossType.Defuse, chance: 0f);
        // Starting without the loading screen, half a second of countdown, puts the swap clock's
        // start near zero.
        scene.Ready().Start(seconds: 0.5f);
        GameObject leo = scene.Hero();
        scene.Match(GameplayManager.MatchType.Block, 10);

        // At 18 s Leonardo still stands. The swap must finish within the next 4 s.
        EngineLoop.RunSeconds(18f);
        Assert.Same(leo, scene.Hero());
        Assert.True(EngineLoop.RunUntil(() => scene.Hero() != leo && !scene.F<bool>("turtleSwaping"), 4f));
        Assert.True(leo == null);                                          // the outgoing model goes
        string hero = scene.F<Turtle>("currentTurtle").TurtleName;
        Assert.NotEqual("Leonardo", hero);
        Assert.Equal(hero, SaveController.Instance.GetCurrentTurtle());
        Assert.True(FightContent.Played("vo_" + hero.ToLower() + "_swap"));
        Assert.Equal(10f, scene.F<float>("currentBlock"), 3);
        // The incoming hero's full health is its level-0 shield value.
        float full = scene.Turtles.First(t => t.TurtleName == hero).ShieldPerLevel[0];
        Assert.Equal(full, scene.PlayerHealth());
        Assert.Equal(6, scene.Screen.transform.Find("GameplayCanvas/BossTop/PlayerHealthBars/" + hero).GetSiblingIndex());
        Assert.Equal(100f, GameplayScene.Field<Dictionary<string, float>>(scene.Fight, "allTurtleCurrentHealth")["Leonardo"]);
        // A 10-block match now returns the new hero's shield divided by ten.
        Assert.Equal(full / 10, scene.Match(GameplayManager.MatchType.Block, 10), 3);   // the new hero's shield gear blocks
    }

    /// <summary>
    /// HealthBonus: only the active hero's health left is counted.
    /// </summary>
    [Fact]
    public void BossHealthBonusCountsTheActiveHeroAtTheHealthItHasLeft()
    {
        var scene = Boss(48, Enemy.EnemyType.SalCommander, BossTileType.BossType.Defuse, chance: 0f);
        // A 1500 strike against Leonardo's 2600 shield leaves about 1100. The 1000 kick power
        // meets the boss's 1000 health, so five kicks end the fight.
        scene.Enemies[0].Strikes(1500f, 1f);
        scene.Turtles[0].ShieldPerLevel[0] = 2600;
        scene.Turtles[0].KickPowerPerLevel[0] = 1000;
        scene.Ready().Start(seconds: 0.5f);

        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 3f));
        scene.EnemyEvents().HitPlayer(0);
        scene.EnemyEvents().EnemyFinishedAttack();
        scene.Match(GameplayManager.MatchType.Kick, 5);                    // the final blow
        scene.PlayerEvents().StartPlayerTakedownSlow();
        Assert.Equal(1f, ScreenManager.Instance.HealthBonus);              // Leonardo's 1099-1100 left, the others under 500
    }

    /// <summary>
    /// Knockout: a lethal strike downs Leonardo without ending the fight. Another hero swaps in,
    /// and the downed one is kept out of later swaps.
    /// </summary>
    [Fact]
    public void BossHeroKnockedOutIsSwappedOutWhileAnotherStandsAndTheFightGoesOn()
    {
        var scene = Boss(48, Enemy.EnemyType.SalCommander, BossTileType.BossType.Defuse, chance: 0f);
        // A 150 strike is lethal against Leonardo's 100.
        scene.Enemies[0].Strikes(150f, 2f);
        scene.Ready().Start(seconds: 0.5f);
        GameObject leo = scene.Hero();

        Assert.True(EngineLoop.RunUntil(scene.EnemyAttacks, 3f));          // lethal, yet a plain attack
        // Other heroes still stand, so this is not treated as the enemy's last attack.
        Assert.False(scene.F<bool>("enemyOnLastAttack"));
        scene.EnemyEvents().HitPlayer(0);
        scene.EnemyEvents().EnemyFinishedAttack();
        Assert.True(scene.PlayerAnimator().GetBool("dead"));
        // The downed hero's health bar is hidden.
        Assert.False(scene.Screen.transform.Find("GameplayCanvas/BossTop/PlayerHealthBars/Leonardo").gameObject.activeSelf);

        Assert.True(EngineLoop.RunUntil(() => scene.Hero() != leo && !scene.F<bool>("turtleSwaping"), 5f));
        Assert.NotEqual("Leonardo", scene.F<Turtle>("currentTurtle").TurtleName);
        // Leonardo's stored health is 0. gameOver stays false and he is not offered as a swap
        // choice.
        Assert.Equal(0f, GameplayScene.Field<Dictionary<string, float>>(scene.Fight, "allTurtleCurrentHealth")["Leonardo"]);
        Assert.False(GameplayScene.Field<bool>(scene.Fight, "gameOver"));
        Assert.DoesNotContain("Leonardo", GameplayScene.Field<List<string>>(scene.Fight, "swapChoices"));
    }
}

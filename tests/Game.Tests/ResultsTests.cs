/*
 * Plays fights through to the results screen and checks the bonus tally, saved data, content
 * placement requests, analytics events and the buttons that lead away. Fighting boots the scene,
 * adds one enemy per bounty and builds a bare results screen holding only the labels, sprites and
 * indexed children its code reaches, then registers it with the screen manager before the scene
 * starts. FightEnds sets the score and calls GameOver, and each test runs time forward long enough
 * for the tally or lose screen to settle before asserting. Saved parses the written save text as
 * JSON, so assertions cover both the live controller and what reached storage.
 */
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The results screen as a fight ends into it: GameplayManager.GameOver hands the result and the score to the screen
/// manager and goes to "Results", the screen that LoadGameplay found in the "GameplayItems" package.
/// </summary>
public class ResultsTests : GameTest
{
    /// <summary>
    /// Assigned by Fighting, which every test calls first.
    /// </summary>
    ScreenManager screens;
    SaveController save;
    GameplayScene scene;
    ResultsScreen results;

    /// <summary>
    /// Boots the first scene and starts a fight on the level (its enemies with one bounty each), with the results
    /// screen beside the gameplay screen as LoadGameplay finds it in the "GameplayItems" package.
    /// </summary>
    void Fighting(int level, params (int score, int currency)[] bounties)
    {
        BootFirstScene();
        screens = ScreenManager.Instance;
        save = SaveController.Instance;
        // The level number feeds the placement names requested later; level 7, for example, gives
        // game_fail_world1 and game_fail_level7.
        scene = new GameplayScene(level);
        for (int i = 0; i < bounties.Length; i++)
        {
            // Each enemy's DefeatScore and DefeatZemulaks form the bounty tallied on a win, and
            // its sprite fills the faces row.
            Enemy e = scene.AddEnemy("Grunt " + i, Enemy.EnemyType.Triceraton, 1000);
            e.DefeatScore = bounties[i].score;
            e.DefeatZemulaks = bounties[i].currency;
            e.BountyImage = new Sprite { name = "Face" + i };
        }

        GameObject screen = new GameObject("Results");
        // Created inactive, as a screen waits until the manager shows it.
        screen.SetActive(false);
        results = screen.AddComponent<ResultsScreen>();
        // Set writes each private TextMeshProUGUI field with the same name as its label.
        foreach (string label in new[] { "HealthBonus", "SuperKOBonus", "TimeBonus", "WinStreakBonus", "BountyBonusText" })
            Set(results, label, Node(screen, "Canvas/Results_Win/Labels/" + label).AddComponent<TextMeshProUGUI>());
        // One lose sprite per turtle name, so the loss test can read LeonardoLose.
        Set(results, "LoseSprites", GameplayScene.TurtleNames.Select(n => new Sprite { name = n + "Lose" }).ToArray());
        // The children the screen reaches by index.
        foreach (string path in new[] { "Camera/LoseLight", "ScoreWinParticles/Target/Sparks", "Results_Lose/Turtle/Tears" })
            Node(screen, path);
        // Four face slots under the bounty row.
        for (int i = 0; i < 4; i++) Node(screen, "Canvas/Results_Win/BonusContainer_03/EnemyFaces/" + i);
        // The manager finds the results screen through this field when GameOver goes to Results.
        Set(screens, "ResultsScreen", screen);
        // Started last, so everything the end of the fight reaches is already in place.
        scene.Start();
    }

    /// <summary>The fight is decided with the given score: GameplayManager.GameOver goes to the results.</summary>
    void FightEnds(bool won, int score)
    {
        // The score is set before GameOver, because the results take it at that call.
        scene.Gameplay.CurrentScore = score;
        scene.Gameplay.GameOver(won);
    }

    /// <summary>
    /// The menu package "Gameplay" that LoadMainMenu fetches on the way back to the map: the cutscene screen with its
    /// subtitle box and the planet surface screen with its camera.
    /// </summary>
    static void ProvideMenuPackage()
    {
        // Built only from the paths the return trip reaches, with every screen left inactive like
        // the results screen.
        var menu = new GameObject("Gameplay");
        Node(menu, "Screens/Cutscene/CCBox/List/Text");
        Node(menu, "Screens/Cutscene").AddComponent<CutsceneScreen>();
        GameObject surface = Node(menu, "Screens/PlanetSurface");
        surface.AddComponent<PlanetSurfaceScreen>();
        Node(surface, "Camera/Fade");
        Node(surface, "Camera").AddComponent<PlanetSpinCameraController>();
        foreach (Transform screen in menu.transform.Find("Screens")) screen.gameObject.SetActive(false);
        // Registered under the name LoadMainMenu fetches, so the fetch is answered with this
        // object.
        RemotePackageManager.Provide("Gameplay", menu);
    }

    /// <summary>
    /// True when a uiInteraction was recorded with exactly this name and location, for example
    /// Restart at Results Lose.
    /// </summary>
    static bool UiEvent(string name, string location) => DeltaDNA.SDK.RecordedEvents.Any(e =>
        e.Name == "uiInteraction" && Equals(e.Parameters["UIName"], name) && Equals(e.Parameters["UILocation"], location));

    /// <summary>
    /// Counts match starts; a restart that begins a new match brings it to 2.
    /// </summary>
    static int MatchesStarted => DeltaDNA.SDK.RecordedEvents.Count(e => e.Name == "matchStarted");

    string Label(string path) => results.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
    /// <summary>
    /// Reads one field from each of the four bonus rows in order: health, time, streak, bounty.
    /// </summary>
    string[] Row(string field) => Enumerable.Range(0, 4).Select(i => Label("Canvas/Results_Win/BonusContainer_0" + i + "/" + field)).ToArray();
    JObject Saved => JObject.Parse(SaveText);
    /// <summary>
    /// A placement counts as requested when its content request line was logged.
    /// </summary>
    static bool Requested(string placement) => Logged("Upsight: content request '" + placement + "'");

    [Fact]
    public void WinTalliesTheBonusesIntoTheSavedCurrencyHighScoreAndNextLevel()
    {
        Fighting(1, (100, 5), (200, 7));
        screens.HealthBonus = 3;
        screens.TimeBonus = 20;
        screens.CurrentWinStreak = 4;
        int before = save.Zemulaks;

        FightEnds(true, 10000);
        // Twelve seconds is enough for the whole tally; the Escape test shows it still running at
        // 1 s.
        EngineLoop.RunSeconds(12);

        // health 3 x1000 / 3, time 20 x500 / 20, streak (4-1) x100 / x2, bounty 100+200 / 5+7
        Assert.Equal(new[] { "3,000", "10,000", "300", "300" }, Row("Score"));
        Assert.Equal(new[] { "3", "20", "6", "12" }, Row("Zemulak"));
        // Currency 3 + 10... rather 3 + 20 + 6 + 12 = 41 reaches both the controller and the save
        // text.
        Assert.Equal(before + 41, save.Zemulaks);
        Assert.Equal(before + 41, (int)Saved["zemulaks"]);
        // 10,000 + 3,000 + 10,000 + 300 + 300 = 23,600, which is also stored as the new high score
        // under level1.
        Assert.Equal("23,600", Label("Canvas/Results_Win/TopObjects/Score"));
        Assert.Equal("23,600", Label("Canvas/Results_Win/TopObjects/HighScore_Container/HighScoreNumber"));
        Assert.Equal(23600, (int)Saved["tutorial"]["level1"]);
        // Winning level 1 unlocks level 2.
        Assert.Equal(2, save.HighestUnlockedLevel);
        Assert.Equal(2, (int)Saved["level"]);
        Assert.True(Requested("game_win_world1"));
        Assert.True(Logged("play 'vo_leonardo_win'"));
        Assert.False(scene.Screen.activeSelf);
        // Sign-in is never granted here, so the leaderboard panel stays hidden.
        Assert.False(results.transform.Find("Canvas/Results_Win/Leaderboard").gameObject.activeSelf);
    }

    [Fact]
    public void WinCapsTheStreakPaysOneBountyAboveFourEnemiesSkipsZeroRowsAndKeepsABetterHighScore()
    {
        // Five enemies: only the first bounty, 100 and 5, is paid.
        Fighting(3, (100, 5), (200, 7), (300, 9), (400, 11), (500, 13));
        save.HighestUnlockedLevel = 5;
        // A high score above this fight's total must survive the win.
        save.setNewHighScore(99999);
        screens.HealthBonus = 0;
        screens.TimeBonus = 0;
        // A streak of 20 is capped: 1,500 = 15 x 100 and 30 = 15 x 2, so 15 steps count rather
        // than 19.
        screens.CurrentWinStreak = 20;
        int before = save.Zemulaks;

        FightEnds(true, 1000);
        EngineLoop.RunSeconds(12);

        Assert.Equal(new[] { "0", "0", "1,500", "100" }, Row("Score"));
        Assert.Equal(before + 30 + 5, save.Zemulaks);
        // Rows worth zero skip their animations: the beating heart stays off and the clock hand's
        // animator is disabled.
        Assert.False(results.transform.Find("Canvas/Results_Win/BonusContainer_00/Results_HeartBeating").gameObject.activeSelf);
        Assert.False(results.transform.Find("Canvas/Results_Win/BonusContainer_01/Clock_Hand_00").GetComponent<Animator>().enabled);
        // 1,000 + 1,500 + 100 = 2,600, below 99,999, so both the high score label and level3 in
        // the save keep 99,999.
        Assert.Equal("2,600", Label("Canvas/Results_Win/TopObjects/Score"));
        Assert.Equal("99,999", Label("Canvas/Results_Win/TopObjects/HighScore_Container/HighScoreNumber"));
        Assert.Equal(99999, (int)Saved["tutorial"]["level3"]);
        // Level 5, already unlocked, is not lowered to 4 by winning level 3.
        Assert.Equal(5, save.HighestUnlockedLevel);
    }

    [Fact]
    public void EscapeDuringTheTallySkipsItAndCreditsTheCurrencyOnce()
    {
        Fighting(1, (100, 5));
        screens.HealthBonus = 2;
        screens.TimeBonus = 10;
        screens.CurrentWinStreak = 1;
        int before = save.Zemulaks;
        FightEnds(true, 5000);
        // One second in, the tally is still counting.
        EngineLoop.RunSeconds(1);

        // One Escape finishes the tally at once: currency 2 + 10 + 0 + 5 = 17, since a streak of 1
        // gives (1 - 1) = 0.
        Input.SetKeyDown(KeyCode.Escape);
        EngineLoop.RunFrame();
        Assert.Equal(before + 17, save.Zemulaks);
        Assert.Equal(new[] { "2,000", "5,000", "0", "100" }, Row("Score"));
        // 5,000 + 2,000 + 5,000 + 0 + 100 = 12,100.
        Assert.Equal("12,100", Label("Canvas/Results_Win/TopObjects/Score"));

        // The tally's own end must not credit the 17 a second time.
        EngineLoop.RunSeconds(12);
        Assert.Equal(before + 17, save.Zemulaks);
        Assert.True(results.gameObject.activeSelf); // the first Escape skipped; it did not leave
    }

    [Fact]
    public void LossShowsTheLoseScreenCountsTheLossAndAsksForTheFailurePlacements()
    {
        Fighting(7, (100, 5));
        // Marked as a boss level so that losing sets the boss-loss flag.
        scene.Level.BossLevel = true; // the boss fight itself is the fight tests'
        // A retry count of 2 adds the game_fail_retry_2 placement.
        screens.CurrentRetry = 2;
        int before = save.Zemulaks;

        FightEnds(false, 500);
        EngineLoop.RunSeconds(2);

        // Any one of the four headers is accepted.
        Assert.Contains(Label("Canvas/Results_Lose/Header"), new[] { "Try again!", "So close!", "Don't give up!", "Shell-shocked!" });
        Assert.True(results.transform.Find("Canvas/Results_Lose").gameObject.activeSelf);
        Assert.False(results.transform.Find("Canvas/Results_Win").gameObject.activeSelf);
        Transform loser = results.transform.Find("Results_Lose/Turtle");
        Assert.Equal("LeonardoLose", loser.GetComponent<SpriteRenderer>().sprite.name);
        Assert.Equal(1f, results.transform.Find("Results_Lose/BG").GetComponent<SpriteRenderer>().color.a);
        Assert.True(Logged("play 'vo_leonardo_loss'"));
        Assert.False(scene.Screen.activeSelf);
        // Level 7 falls in world 1, so its placements are the world1 and level7 names.
        foreach (string placement in new[] { "game_fail", "game_fail_world1", "game_fail_level7", "game_fail_retry_2" })
            Assert.True(Requested(placement), placement);
        Assert.True(save.TutorialDidLoseLastBossLevel);
        Assert.Equal(1, save.TutorialNumberOfLosses);
        Assert.True((bool)Saved["tutorial"]["didLoseLastBossLevel"]);
        Assert.Equal(1, (int)Saved["tutorial"]["numberOfLosses"]);
        // A loss pays nothing and unlocks nothing.
        Assert.Equal(before, save.Zemulaks);
        Assert.Equal(1, save.HighestUnlockedLevel);
    }

    [Fact]
    public void LossAfterTheFourthRetrySendsNoRetryPlacementAndANormalLevelClearsTheBossLoss()
    {
        Fighting(7, (100, 5));
        save.TutorialDidLoseLastBossLevel = true;
        // A retry count of 5 lies beyond the range that gets a retry placement, so no
        // game_fail_retry_ line is logged at all.
        screens.CurrentRetry = 5;

        FightEnds(false, 500);
        EngineLoop.RunSeconds(2);

        Assert.True(Requested("game_fail"));
        Assert.False(Logged("game_fail_retry_"));
        // Losing a normal level clears the flag left by an earlier boss loss.
        Assert.False(save.TutorialDidLoseLastBossLevel);
    }

    [Fact]
    public void RetryAfterALossCountsTheRetryAndTheLossStreakAndRestartsTheFight()
    {
        Fighting(5, (100, 5));
        // Index 4 is level 5's slot in the zero-based replay array.
        save.HighestUnlockedLevel = 9; // a level already passed: its plays count as replays
        int replays = (int)save.CurrentLevelReplays[4];
        const string laidOut = "PPKBHK\nKPBHKB\nBHKPBH\nHKBHKP\nKBHKPB\nBHKBHK"; // it has moves: no shuffle
        // Lays out a known board so the restarted fight can be compared against it.
        scene.Layout(laidOut);
        FightEnds(false, 500);
        EngineLoop.RunSeconds(2);

        results.RestartButtonSelected();
        // Six seconds lets the restart bring the fight back.
        EngineLoop.RunSeconds(6);

        Assert.Equal(1, screens.CurrentRetry);
        Assert.Equal(1, save.GetLossStreak());
        Assert.True(UiEvent("Restart", "Results Lose"));
        Assert.False(results.gameObject.activeSelf);
        Assert.True(scene.Screen.activeSelf);
        Assert.Equal(2, MatchesStarted);
        // The restarted fight's enemy is a fresh clone, and the board returns exactly as it was
        // laid out.
        Assert.Equal("Grunt0(Clone)", scene.Enemy.name);
        Assert.Equal(laidOut, scene.Board());
        // The replay count rises by one in both the controller and the save.
        Assert.Equal(replays + 1, (int)save.CurrentLevelReplays[4]);
        Assert.Equal(replays + 1, (int)Saved["tutorial"]["allLevelReplays"][4]);
    }

    [Fact]
    public void RetryAfterAWinResetsTheLossStreakAndTheRetries()
    {
        Fighting(5, (100, 5));
        save.HighestUnlockedLevel = 9;
        // A loss streak of 1 and a retry count of 3 are both reset by restarting after a win.
        save.AddLossStreak();
        screens.CurrentRetry = 3;
        screens.CurrentWinStreak = 1; // as the fight's result bonuses leave it after a first win
        FightEnds(true, 500);
        EngineLoop.RunSeconds(12);

        results.RestartButtonSelected();
        EngineLoop.RunSeconds(6);

        Assert.Equal(0, screens.CurrentRetry);
        Assert.Equal(0, save.GetLossStreak());
        Assert.True(UiEvent("Restart", "Results Win"));
        Assert.Equal(2, MatchesStarted);
    }

    [Fact]
    public void LevelSelectAfterALossCountsTheLossStreakAndGoesBackToThePlanetSurface()
    {
        Fighting(5, (100, 5));
        // The menu package must be registered before the button fetches it.
        ProvideMenuPackage();
        screens.CurrentRetry = 2;
        FightEnds(false, 500);
        EngineLoop.RunSeconds(2);

        results.LevelSelectButtonSelected();

        // Leaving resets the retries while the loss streak still grows.
        Assert.Equal(0, screens.CurrentRetry);
        Assert.Equal(1, save.GetLossStreak());
        Assert.True(UiEvent("Level Select", "Results Lose"));
        // Polls for up to 10 s until the planet surface screen exists.
        Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<PlanetSurfaceScreen>() != null, 10f));
        Assert.True(AudioController.IsPlaying("music_level_select_screen_loop"));
        // Unity's overloaded == makes a destroyed component compare equal to null.
        Assert.True(results == null); // the gameplay scene is unloaded
    }

    [Fact]
    public void LevelSelectAfterAWinPlaysTheLevelsClosingCutsceneThenGoesToThePlanetSurface()
    {
        Fighting(12, (100, 5));
        // An end cutscene with no lines; leaving after a win plays it before the planet surface.
        scene.Level.EndCutscene = CutscenePrefab("Cutscene_End", new string[0]);
        ProvideMenuPackage();
        save.AddLossStreak();
        screens.CurrentWinStreak = 1;
        FightEnds(true, 500);
        EngineLoop.RunSeconds(12);

        results.LevelSelectButtonSelected();

        Assert.Equal(0, save.GetLossStreak());
        Assert.True(UiEvent("Level Select", "Results Win"));
        Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<CutsceneScreen>() != null, 10f));
        // LastScreen records the screen the cutscene was entered from.
        Assert.Equal("Results", screens.LastScreen);
        Assert.Equal("Cutscene_End(Clone)", Object.FindObjectOfType<Cutscene>().name);
        Assert.True(EngineLoop.RunUntil(() => Object.FindObjectOfType<PlanetSurfaceScreen>() != null, 10f));
    }

    [Fact]
    public void HackSelectOpensTheHackListOfTheLevelsTiles()
    {
        Fighting(5, (100, 5));
        // The hack select screen beside the results in "GameplayItems": three hacks with a list entry each.
        var assets = new GameObject("Assets");
        // The inactive holder keeps the hack templates out of play.
        assets.SetActive(false);
        GameObject screen = new GameObject("ModifierSelect");
        screen.SetActive(false);
        ModifierSelectScreen hacks = screen.AddComponent<ModifierSelectScreen>();
        string[] names = { "Punch", "Kick", "Zap" };
        // Each hack has a name and an entry template at the same index.
        Set(hacks, "SystemHacks", names.Select(n =>
        {
            SystemHack hack = Node(assets, "Hack_" + n).AddComponent<SystemHack>();
            hack.Name = n;
            return hack;
        }).ToArray());
        Set(hacks, "HackListPrefabs", names.Select(n =>
        {
            GameObject entry = Node(assets, "Entry_" + n);
            entry.AddComponent<UnityEngine.UI.Button>();
            Node(entry, "LockText");
            return entry;
        }).ToArray());
        Set(screens, "ModifierSelectScreen", screen);
        FightEnds(true, 500);
        EngineLoop.RunSeconds(1);

        results.ModiferButtonSelected();
        // One frame for the hack screen to build its list.
        EngineLoop.RunFrame();

        Assert.False(results.gameObject.activeSelf);
        Assert.True(screen.activeSelf);
        // The level has punch and kick tiles but no zap: those two hacks, with a padding copy at each end.
        Assert.Equal(new[] { "Entry_Punch(Clone)", "Entry_Punch(Clone)", "Entry_Kick(Clone)", "Entry_Zap(Clone)" },
            Enumerable.Range(0, 4).Select(i => screen.transform.Find("Canvas/List/Contents").GetChild(i).name).ToArray());
    }

    [Fact]
    public void StoreOpensOverTheResultsAndEscapeLeavesNothingWhileItIsOpen()
    {
        Fighting(5, (100, 5));
        FightEnds(false, 500);
        EngineLoop.RunSeconds(2);

        // Opens the store popup over the results screen.
        results.ShowIAPPopup();
        EngineLoop.RunSeconds(1);
        // Escape while the popup is open must not leave the results.
        Input.SetKeyDown(KeyCode.Escape);
        EngineLoop.RunFrame();

        Assert.True(screens.IsCurrentPopupIAP());
        Assert.True(Object.FindObjectOfType<IAPPopup>().gameObject.activeInHierarchy);
        // The header is lowered and its spaces turned into underscores before comparing.
        Assert.Equal("get_zemulaks", Object.FindObjectOfType<IAPPopup>().transform.Find("Canvas/Header").GetComponent<TextMeshProUGUI>().text.ToLower().Replace(" ", "_"));
        Assert.True(results.gameObject.activeSelf);
        // The loss streak stays 0 because leaving was never triggered.
        Assert.Equal(0, save.GetLossStreak());
    }
}

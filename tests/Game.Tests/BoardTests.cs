/*
 * Plays a level's match board from start to finish. Each test lays out a 6x6 board from letters (P
 * punch, K kick, B block, H health, with other letters for special pieces), changes the level's
 * spawn weights, zones, docks, boss pieces or hack, then plays chains with Touch, Drag or raw
 * touches. It then checks the board string, enemy and player health, block, score and saved
 * currency. Level boots the first scene and builds the GameplayScene. Play starts it through the
 * loading screen's Continue press and runs five seconds. In each test the level is changed before
 * Play or a Replay, and non-public state is read through GameplayScene.Field.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The match board: a level's board built by MatchManager inside the gameplay screen, played with touches through
/// InputManager, and what its matches hand to the fight.
/// </summary>
public class BoardTests : GameTest
{
    /// <summary>
    /// The first play of a level: the loading screen is up while the gameplay screen starts (as ScreenManager's
    /// loader leaves it), and the player taps Continue once it is done, which starts the countdown and the intro path.
    /// </summary>
    internal static GameplayScene Play(GameplayScene scene, int hero = 0, SystemHack hack = null)
    {
        // The loading screen goes up before Start, and Continue is pressed only after Start
        // returns. Continue is what starts the countdown: the first test shows the fight not
        // started before the press.
        ShowLoading(scene);
        // Hero 0 plays as Leonardo, as the voice lines and the Weapon_Leo tile in later tests
        // show.
        scene.Start(hero, hack, 1f);
        FirstScene.Press("LoadingScreen.ContinueButtonClicked");
        // Five seconds is the whole intro. The first test sees the board in place one second after
        // Continue and "Fighting" four seconds later, so every move a test makes comes after the
        // countdown.
        EngineLoop.RunSeconds(5f);
        return scene;
    }

    internal static void ShowLoading(GameplayScene scene)
    {
        // The loading screen is taken from ScreenManager's non-public LoadingScreen field rather
        // than found by name, so this helper depends on that field existing on the singleton.
        LoadingScreen loading = GameplayScene.Field<GameObject>(ScreenManager.Instance, "LoadingScreen").GetComponent<LoadingScreen>();
        // BossTile[0] is read for every level, not only boss levels, so the level's BossTile must
        // hold at least one tile before ShowLoading. Boss() replaces it with a one-element array.
        loading.Init(true, scene.Level.BossTile[0]);
        loading.gameObject.SetActive(true);
    }

    internal static GameplayScene Level(string layout, params int[] nextTiles)
    {
        // The first scene is booted before the GameplayScene is made. Layout fills the level from
        // the letters, and nextTiles are kinds scripted to come in before random spawns: the
        // leftover-tiles test passes 2 six times for six kicks.
        BootFirstScene();
        var scene = new GameplayScene();
        scene.Layout(layout, nextTiles);
        return scene;
    }

    /// <summary>Only the named level tile (and no special) comes out of the random spawn.</summary>
    internal static void SpawnOnly(GameplayScene scene, string tile)
    {
        // The named tile gets weight 25 and every other tile gets 0. A name that matches no tile,
        // such as "none", zeroes all of them, which leaves the level's NewTileSpawnPercentage or a
        // hack to decide what spawns.
        foreach (Tile t in scene.Tiles.Values) t.SpawnPercent = t.TileName == tile ? 25 : 0;
        // Each support turtle's special tile is zeroed too, so that no special comes in through a
        // refill.
        foreach (Turtle t in scene.Turtles) t.SpecialTile.SpawnPercent = 0;
    }

    /// <summary>
    /// A bonus zone layout of the level: one character a cell as in Layout, '.' for none, a digit for the kind.
    /// </summary>
    internal static BoardZone Zone(GameplayScene scene, string cells, params (BoardZone.BoardZoneType type, float multiplier)[] kinds)
    {
        // Spaces and line breaks are stripped, so the indentation of a verbatim layout does not
        // count. What is left should be one character a cell in row order, 36 for the 6x6 board,
        // as in "000..." followed by 30 dots.
        string c = cells.Replace(" ", "").Replace("\n", "").Replace("\r", "");
        // A '.' cell is unfilled and gets type 0. A digit cell is filled, and the digit indexes
        // the kinds array: with (Damage, 2) and (Health, 3), a '1' cell is a x3 health zone. Types
        // and multipliers are kept as two parallel lists.
        var zone = new BoardZone
        {
            FilledSpace = c.Select(ch => ch != '.').ToList(),
            SpaceType = c.Select(ch => ch == '.' ? 0 : ch - '0').ToList(),
            boardZoneType = kinds.Select(k => k.type).ToList(),
            BoardZoneMultiplier = kinds.Select(k => k.multiplier).ToList(),
        };
        // The zone list is created on the first call only. Later calls append, so zones are played
        // in the order the test declares them; the zone test sees the second layout after the
        // first one's LifeTime.
        if (scene.Level.boardZone == null)
        {
            scene.Level.boardZone = scene.Level.gameObject.AddComponent<BoardZoneList>();
            scene.Level.boardZone.BoardZones = new List<BoardZone>();
        }
        scene.Level.boardZone.BoardZones.Add(zone);
        // The zone is returned so the caller can set LifeTime on it; zones not given one keep the
        // default.
        return zone;
    }

    /// <summary>The level's boss piece (BossTile[0]): a boss tile of the kind, with its glow as child 0.</summary>
    internal static Tile Boss(GameplayScene scene, BossTileType type, int charge, string sprite = "Boss_Piece")
    {
        // Builds a boss tile of the given boss type from the "Boss" prefab.
        Tile boss = scene.Prefab("Boss", type, 0);
        // The sprite name tells the pieces apart: the helmet test passes "Boss_Helmet_Bottom" so
        // that the spawned bottom half differs from the laid-out top half.
        boss.normalTile.name = sprite;
        // FullChargeCount is how many matched boss pieces fill the charge; the door test uses 6,
        // which is two chains of three.
        boss.FullChargeCount = charge;
        boss.transform.Find("Glow");
        // BossLevel is set, and BossTile becomes a single tile, which ShowLoading then reads at
        // index 0.
        scene.Level.BossLevel = true;
        scene.Level.BossTile = new[] { boss };
        return boss;
    }

    /// <summary>
    /// Every level here starts the enemy at 1000, so each expected value is 1000 less the damage
    /// traced in the comments.
    /// </summary>
    static float EnemyHealth(GameplayScene s) => s.Fight.GetFightHealth();
    /// <summary>
    /// selectedTiles is the chain in the order it was touched. The drag test expects [(0,0), (1,1),
    /// (0,1)], which is touch order and not board order.
    /// </summary>
    static List<Tile> Selected(GameplayScene s) => GameplayScene.Field<List<Tile>>(s.Match, "selectedTiles");
    /// <summary>
    /// highlightedTiles are the like neighbours that could extend the chain. After touching (0,0)
    /// they are (0,1) and the diagonal (1,1), both punches, and not the kick at (1,0).
    /// </summary>
    static List<Tile> Highlighted(GameplayScene s) => GameplayScene.Field<List<Tile>>(s.Match, "highlightedTiles");

    [Fact]
    public void LevelStartBuildsTheLayoutAndTheIntroPathEndsTheDissolveAndStartsTheFight()
    {
        // '_' is an empty slot and 'C' a crate. Both show as '.' in Board(). Each '?' is filled by
        // a spawn at start, here always a health tile.
        GameplayScene scene = Level(@"PPK_??
                                      KKPC??
                                      BBH???
                                      ??????
                                      ??????
                                      HHB???");
        SpawnOnly(scene, "none"); // no tile's own weight: the level's weight for health decides
        // Tiles and NewTileSpawnPercentage are indexed together, so the health tile's slot is
        // found with IndexOf. With every tile weight zeroed, this weight of 40 is the only one
        // left, and each '?' becomes H.
        scene.Level.NewTileSpawnPercentage[System.Array.IndexOf(scene.Level.Tiles, scene.Tiles["Health"])] = 40;
        ShowLoading(scene);
        scene.Start(0, null, 1f);

        // Board() joins the rows with '\n'. Here every '?' reads as H, while '_' and 'C' read as
        // '.'.
        Assert.Equal("PPK.HH\nKKP.HH\nBBHHHH\nHHHHHH\nHHHHHH\nHHBHHH", scene.Board());
        Assert.NotNull(scene.Match.transform.Find("Row_0/0_3").GetComponentInChildren<EmptyTile>());
        Assert.NotNull(scene.Match.transform.Find("Row_1/1_3").GetComponentInChildren<ZemulakCrateTile>());
        // The board waits below the view and the fight waits for the countdown.
        Assert.Equal(-10f, scene.Match.transform.localPosition.y, 3);
        // The fight has not started before Continue is pressed.
        Assert.False(GameplayScene.Field<bool>(scene.Fight, "gameStarted"));
        TextMeshProUGUI countdown = scene.Screen.transform.Find("GameplayCanvas/CountDownText").GetComponent<TextMeshProUGUI>();
        // The countdown shows "3" while the loading screen is still up.
        Assert.Equal("3", countdown.text);

        // One second after Continue the board has risen to 0, the fight has started and the pause
        // button shows.
        FirstScene.Press("LoadingScreen.ContinueButtonClicked");
        EngineLoop.RunSeconds(1f);
        Assert.Equal(0f, scene.Match.transform.localPosition.y, 3);
        Assert.True(GameplayScene.Field<bool>(scene.Fight, "gameStarted"));
        Assert.True(scene.Screen.transform.Find("GameplayCanvas/PauseButton").gameObject.activeSelf);
        Assert.Equal("PPK.HH\nKKP.HH\nBBHHHH\nHHHHHH\nHHHHHH\nHHBHHH", scene.Board()); // a move exists: no shuffle

        // Four more seconds, five in all, plays the 3, 1 and fight voice lines and then hides the
        // countdown, which ends on "Fighting".
        EngineLoop.RunSeconds(4f);
        Assert.True(Logged("play 'vo_leonardo_3'") && Logged("play 'vo_leonardo_1'") && Logged("play 'vo_leonardo_fight'"));
        Assert.Equal("Fighting", countdown.text);
        Assert.False(countdown.gameObject.activeSelf);
    }

    [Fact]
    public void DraggingThroughLikeNeighboursBuildsAChainThatBacksUpAndMatchesOnlyFromThreeTiles()
    {
        GameplayScene scene = Play(Level(@"PPKBHK
                                           KPBHKB
                                           BHKPBH
                                           HKBHKP
                                           KBHKPB
                                           BHKBHK"));
        string before = scene.Board();
        // Touch takes a row, a column and a phase. Pressing (0,0) selects it and highlights its
        // like neighbours.
        scene.Touch(0, 0, TouchPhase.Began);
        Assert.Equal(new[] { scene.At(0, 0) }, Selected(scene));
        // The two lists are compared after sorting by name, because the order of highlighting is
        // not part of the rule.
        Assert.Equal(new[] { scene.At(0, 1), scene.At(1, 1) }.OrderBy(t => t.name), Highlighted(scene).OrderBy(t => t.name));
        scene.Touch(1, 0, TouchPhase.Moved); // a kick: not part of the group
        scene.Touch(1, 1, TouchPhase.Moved); // diagonal
        scene.Touch(0, 1, TouchPhase.Moved);
        // The kick at (1,0) was skipped, and the diagonal (1,1) joined the chain.
        Assert.Equal(new[] { scene.At(0, 0), scene.At(1, 1), scene.At(0, 1) }, Selected(scene));
        // Holding the finger back over the middle tile pops the end of the chain.
        for (int i = 0; i < 100 && Selected(scene).Count == 3; i++) scene.Touch(1, 1, TouchPhase.Moved);
        Assert.Equal(new[] { scene.At(0, 0), scene.At(1, 1) }, Selected(scene));
        // Releasing a two-tile chain plays nothing. After a second the selection is clear, the
        // board is unchanged, and both health and score are untouched: a match needs three tiles.
        scene.Touch(1, 1, TouchPhase.Ended);
        EngineLoop.RunSeconds(1f);
        Assert.Empty(Selected(scene));
        Assert.Equal(before, scene.Board());
        Assert.Equal(1000f, EnemyHealth(scene));
        Assert.Equal(0, scene.Gameplay.CurrentScore);

        // The same three punches dragged in one go match: 1000 - 4 x 3 = 988. A three-tile chain
        // scores 2.
        scene.Drag((0, 0), (1, 1), (0, 1));
        Assert.Equal(988f, EnemyHealth(scene)); // punch 4 x 3 tiles
        Assert.Equal(2, scene.Gameplay.CurrentScore);
        Assert.NotEqual(before, scene.Board());
    }

    [Fact]
    public void AMatchQueuesAnAttackABlockOrAHealByTheTileKindAndTheChainLength()
    {
        GameplayScene scene = Play(Level(@"PPPKKK
                                           BBBBHK
                                           HHHPKB
                                           KPBKBP
                                           PKHBPK
                                           BHKPBH"));
        // Player health is lowered to 50 first, so a heal of 30 shows as 80 instead of being lost
        // at full health.
        FirstScene.SetField(scene.Fight, "currentPlayerHealth", 50f);

        scene.Drag((0, 0), (0, 1), (0, 2));
        // Three punches: 1000 - 12 = 988.
        Assert.Equal(1000f - 4 * 3, EnemyHealth(scene));
        scene.Drag((0, 3), (0, 4), (0, 5), (1, 5));
        Assert.Equal(1000f - 12 - (5 * 4 + 1), EnemyHealth(scene)); // kick 5 a tile, +1 a tile past three
        // Four block tiles add block but deal no damage.
        scene.Drag((1, 0), (1, 1), (1, 2), (1, 3));
        Assert.Equal(4f, GameplayScene.Field<float>(scene.Fight, "currentBlock")); // 1% of the 100 shield a tile
        scene.Drag((2, 0), (2, 1), (2, 2));
        // Three health tiles heal 3 x 10: 50 + 30 = 80.
        Assert.Equal(80f, GameplayScene.Field<float>(scene.Fight, "currentPlayerHealth")); // 10% of the shield a tile
        // Scores by chain: three punches 2, four kicks 3, four blocks 0 and three heals 2, so
        // block chains score nothing.
        Assert.Equal(2 + 3 + 0 + 2, scene.Gameplay.CurrentScore);
    }

    [Fact]
    public void ARefillDropsTheTilesAboveAndBringsNewOnesFromTheEdgeTheGravityTurnsTo()
    {
        GameplayScene scene = Level(@"PKBPKB
                                      KBPKBP
                                      BPKBPK
                                      PKBPKB
                                      KBPKBP
                                      PPPKBP");
        // With TilesFromRight set as well as the default, refills alternate: down, then from the
        // right, then down again, as the three drags show.
        scene.Level.TilesFromRight = true;
        // Every new tile is H, so the cells refilled by each drag can be read straight off the
        // board.
        SpawnOnly(scene, "Health");
        Play(scene);

        scene.Drag((5, 0), (5, 1), (5, 2)); // gravity down: the columns fall, new tiles enter at the top
        // Columns 0-2 drop one row and H enters at the top. Row 1 becomes the old row 0's PKB next
        // to the old row 1's KBP.
        Assert.Equal("HHHPKB\nPKBKBP\nKBPBPK\nBPKPKB\nPKBKBP\nKBPKBP", scene.Board());
        scene.Drag((0, 0), (0, 1), (0, 2)); // then from the right: the row moves left, new tiles enter on the right
        // Row 0 held HHH, which is now matched. Its remaining PKB shift left, and three new H come
        // in on the right.
        Assert.Equal("PKBHHH\nPKBKBP\nKBPBPK\nBPKPKB\nPKBKBP\nKBPKBP", scene.Board());
        // The kicks at (0,1), (1,1) and (2,0) go. Column 0 was P,P,K and becomes H,P,P; column 1
        // was K,K,B and becomes H,H,B.
        scene.Drag((0, 1), (1, 1), (2, 0)); // and back to falling from the top
        Assert.Equal("HHBHHH\nPHBKBP\nPBPBPK\nBPKPKB\nPKBKBP\nKBPKBP", scene.Board());
    }

    [Fact]
    public void ABoardWithoutAMoveIsShuffledUntilAChainOfThreeExists()
    {
        // No tile has a like neighbour, even diagonally, so there is no chain of three at the
        // start.
        GameplayScene scene = Play(Level(@"PKPKPK
                                           BHBHBH
                                           PKPKPK
                                           BHBHBH
                                           PKPKPK
                                           BHBHBH"));
        // The shuffle is seen through its log line, and the board it leaves holds a chain of at
        // least three.
        Assert.True(Logged("ShuffleAllTiles"));
        Assert.True(GameplayScene.Field<List<Tile>>(scene.Match, "longestChain").Count >= 3);
        // The layout has nine punches (three in each of rows 0, 2 and 4), and the shuffle keeps
        // that count, so it only moves tiles.
        Assert.Equal(9, scene.Board().Count(ch => ch == 'P'));
    }

    [Fact]
    public void ABoardWithFewerThanThreeOfEveryKindHasTilesTurnedIntoAThirdOfOneKind()
    {
        // Six tiles in all: two punches, two kicks, one block and one heal. No kind has three, so
        // shuffling alone could not make a move.
        GameplayScene scene = Play(Level(@"PKB___
                                           HPK___
                                           ______
                                           ______
                                           ______
                                           ______"));
        // The empty '_' slots show as '.' and are stripped with the line breaks, which leaves just
        // the six tiles.
        string tiles = scene.Board().Replace(".", "").Replace("\n", "");
        Assert.Equal(6, tiles.Length);
        // The tiles were retyped rather than added: six remain, and at least one kind now has
        // three, forming a chain.
        Assert.Contains(tiles.GroupBy(ch => ch), g => g.Count() >= 3);
        Assert.True(GameplayScene.Field<List<Tile>>(scene.Match, "longestChain").Count >= 3);
    }

    [Fact]
    public void TouchesPressDragAndReleaseTheTileUnderTheFingerThroughTheCameraAndColliders()
    {
        GameplayScene scene = Play(Level(@"PPKBHK
                                           KPBHKB
                                           BHKPBH
                                           HKBHKP
                                           KBHKPB
                                           BHKBHK"));
        // Maps a slot's world position to screen pixels through the match camera, so the touches
        // below go through the same path as a real finger.
        Vector3 Screen(int r, int c) => scene.MatchCamera.WorldToScreenPoint(scene.Match.transform.Find("Row_" + r + "/" + r + "_" + c).position);
        void Finger(TouchPhase phase, params Vector3[] points)
        {
            // Each call sets every finger for one frame and runs that frame, so the InputManager
            // sees it once.
            UnityEngine.Input.SetTouches(points.Select(p => new Touch { position = new Vector2(p.x, p.y), phase = phase }).ToArray());
            EngineLoop.RunFrame();
        }

        Finger(TouchPhase.Began, new Vector3(5, 5)); // off the board: nothing to press
        Assert.Empty(Selected(scene));
        // Only the first finger counts, and only the tile in the slot under it.
        Finger(TouchPhase.Began, Screen(1, 1) + new Vector3(8, -8), Screen(3, 3));
        Assert.Equal(new[] { scene.At(1, 1) }, Selected(scene));
        Finger(TouchPhase.Moved, new Vector3(5, 5)); // dragging off the board keeps the chain
        // (0,0) is a punch diagonal to the punch at (1,1), so the chain grows.
        Finger(TouchPhase.Moved, Screen(0, 0));
        Assert.Equal(new[] { scene.At(1, 1), scene.At(0, 0) }, Selected(scene));
        // Releasing a two-tile chain clears it without a match.
        Finger(TouchPhase.Ended, Screen(0, 0));
        Assert.Empty(Selected(scene));
    }

    [Fact]
    public void PauseFromTheButtonEscapeOrFocusLossPausesTheThreeManagersTogether()
    {
        GameplayScene scene = Play(Level(@"PPPKKK
                                           KKKPPP
                                           BBBHHH
                                           HHHBBB
                                           PPPKKK
                                           KKKPPP"));
        // Reads the non-public paused flag of the gameplay, match, fight and input managers. Each
        // check expects all four to agree.
        bool[] Paused() => new BaseManager[] { scene.Gameplay, scene.Match, scene.Fight, scene.Input }
            .Select(m => GameplayScene.Field<bool>(m, "paused")).ToArray();
        GameObject popup = GameplayScene.Field<GameObject>(ScreenManager.Instance, "PausePopup");

        // Pausing in the middle of a drag ends the drag: a chain of three is played.
        scene.Touch(0, 0, TouchPhase.Began);
        scene.Touch(0, 1, TouchPhase.Moved);
        scene.Touch(0, 2, TouchPhase.Moved);
        // The chain of three is still held when the pause comes.
        scene.Gameplay.TogglePause(false);
        EngineLoop.RunSeconds(1f);
        // The held chain was played as the pause ended the drag: 1000 - 12 = 988. All four
        // managers are paused and the popup shows.
        Assert.Equal(new[] { true, true, true, true }, Paused());
        Assert.True(popup.activeSelf);
        Assert.Equal(988f, EnemyHealth(scene));
        string board = scene.Board();
        scene.Drag((1, 0), (1, 1), (1, 2)); // input is ignored while paused
        Assert.Equal(board, scene.Board());

        // The same call resumes all four.
        scene.Gameplay.TogglePause(false);
        Assert.Equal(new[] { false, false, false, false }, Paused());
        // Escape pauses them all again.
        UnityEngine.Input.SetKeyDown(KeyCode.Escape);
        EngineLoop.RunSeconds(1f);
        Assert.Equal(new[] { true, true, true, true }, Paused());
        UnityEngine.Input.SetKeyDown(KeyCode.Escape); // the back key never resumes
        EngineLoop.RunSeconds(1f);
        Assert.Equal(new[] { true, true, true, true }, Paused());

        // Resume before the focus test.
        scene.Gameplay.TogglePause(false);
        // Losing focus pauses.
        EngineLoop.SendApplicationFocus(false);
        EngineLoop.RunSeconds(1f);
        Assert.Equal(new[] { true, true, true, true }, Paused());
        // A second focus loss leaves the game paused, so focus loss does not toggle.
        EngineLoop.SendApplicationFocus(false);
        Assert.Equal(new[] { true, true, true, true }, Paused());
        // After resuming, the row 1 kicks play: 988 - 5 x 3 = 973.
        scene.Gameplay.TogglePause(false);
        scene.Drag((1, 0), (1, 1), (1, 2));
        Assert.Equal(988f - 15, EnemyHealth(scene)); // kick 5 x 3
    }

    [Fact]
    public void AChainOfSixLeavesTheHerosWeaponTileWhoseMatchFreezesTheRefillForTheKnockOut()
    {
        GameplayScene scene = Level(@"PPPPPP
                                      KWWBHK
                                      BHWKBH
                                      HKBHKP
                                      KBHKPB
                                      BHKBHK");
        // The weapon prefab is added as a level tile, so the 'W' letters can be laid out.
        scene.Level.Tiles = scene.Level.Tiles.Concat(new[] { scene.Prefab("Weapon", null) }).ToArray();
        // The weights array is rebuilt to the new length, because it is indexed alongside Tiles.
        // All weights are zero.
        scene.Level.NewTileSpawnPercentage = new float[scene.Level.Tiles.Length];
        Play(scene);
        // Row 1 starts at index 7 (six cells and a '\n'), so index 8 and the four after it are
        // columns 1-5.
        Assert.Equal("WWBHK", scene.Board().Substring(8, 5));
        Assert.Equal("Weapon_Leo", scene.At(1, 1).TileName);

        // Six punches deal 4 x 6 + 3 = 27. The bonus is one a tile past three, as the kick chain
        // of four showed.
        scene.Drag((0, 0), (0, 1), (0, 2), (0, 3), (0, 4), (0, 5));
        Assert.Equal(1000f - (4 * 6 + 3), EnemyHealth(scene));
        // A chain of six leaves a weapon tile in the slot where it ended.
        Assert.Equal("Weapon_Leo", scene.At(0, 5).TileName);
        Assert.Equal(3, scene.At(0, 5).GetID());

        // The weapon chain is touched step by step rather than dragged, so no time passes before
        // the checks.
        scene.Touch(1, 1, TouchPhase.Began);
        scene.Touch(1, 2, TouchPhase.Moved);
        scene.Touch(2, 2, TouchPhase.Moved);
        scene.Touch(2, 2, TouchPhase.Ended);
        Assert.True(GameplayScene.Field<bool>(scene.Match, "bigHit"));
        EngineLoop.RunSeconds(0.4f); // the tiles above have dropped, but no new tile comes in yet
        // (1,1), (1,2) and (2,2) went, so column 1 lost one tile and column 2 lost two. After the
        // drop, the top of both columns, row 0 columns 1-2, is empty.
        Assert.Equal("..", scene.Board().Substring(1, 2));
        EngineLoop.RunSeconds(0.6f);
        // By one second the refill has come in and bigHit has cleared.
        Assert.DoesNotContain(".", scene.Board());
        Assert.False(GameplayScene.Field<bool>(scene.Match, "bigHit"));
        // Three weapon tiles at 10 each: 1000 - 27 - 30 = 943.
        Assert.Equal(1000f - 27 - 10 * 3, EnemyHealth(scene)); // weapon power 10 a tile
    }

    [Fact]
    public void SupportChainsCallInMoreSupportTurtlesAsTheyGrowAndGainOnADamageZone()
    {
        GameplayScene scene = Level(@"SSSKBH
                                      KBHKBP
                                      SSSSSB
                                      HKBHKP
                                      SSSSSS
                                      SSSKHK");
        // Support tiles ('S') are only used when the level enables support characters.
        scene.Level.UsesSupportCharacters = true;
        // A single x2 damage zone over row 0, columns 0-2.
        Zone(scene, @"000...
                      ......
                      ......
                      ......
                      ......
                      ......", (BoardZone.BoardZoneType.Damage, 2));
        Play(scene);
        // Leo's weapon power is 10; the support turtles by power are Mikey 13, Don 12, Raph 11, each with AttackPower 1.
        // A tier of n tiles gives a multiplier m and each turtle deals power x m, less 1 a tile short of three.
        // Three tiles on a x2 damage zone: each term doubles, as the player's own does.
        scene.Drag((0, 0), (0, 1), (0, 2));
        // 1000 - 38 = 962.
        Assert.Equal(1000f - (18 + 20), EnemyHealth(scene));
        scene.Drag((2, 0), (2, 1), (2, 2), (2, 3), (2, 4));
        // 962 - 27 = 935.
        Assert.Equal(962f - (8 + 9 + 10), EnemyHealth(scene)); // 5 tiles: Leo, Raph and Don
        scene.Drag((4, 0), (4, 1), (4, 2), (4, 3), (4, 4), (4, 5));
        // 935 - 38 = 897.
        Assert.Equal(935f - (8 + 9 + 10 + 11), EnemyHealth(scene)); // 6 tiles: and Mikey
        scene.Drag((5, 0), (5, 1), (5, 2));
        // 897 - 17 = 880.
        Assert.Equal(897f - (8 + 9), EnemyHealth(scene)); // 3 tiles off the zone: Leo and Raph
    }

    [Fact]
    public void AHackRaisesItsTilesSpawnWeightAndBoostsTheirMatches()
    {
        GameplayScene scene = Level(@"PPPKBH
                                      KBHKBP
                                      BHKPKH
                                      HKBHBK
                                      KBHKBP
                                      BHKBHK");
        // Only kicks come in by their own weight. A punch can still come in through the hack.
        SpawnOnly(scene, "Kick"); // no punch comes in on its own
        // The hack's Percentage and PowerLevels are given one entry each.
        SystemHack hack = scene.Content.gameObject.AddComponent<SystemHack>();
        hack.Name = "Punch";
        hack.Percentage = new[] { 50f };
        hack.PowerLevels = new[] { 2f };
        Play(scene, 0, hack);

        scene.Drag((0, 0), (0, 1), (0, 2));
        // Its power of 2 doubles each punch: 1000 - 2 x 4 x 3 = 976.
        Assert.Equal(1000f - 2 * 4 * 3, EnemyHealth(scene));
        // Row 0's first three cells are the ones refilled. A P there can only have come in through
        // the hack, since the punch's own weight is zero.
        Assert.Contains('P', scene.Board().Substring(0, 3));
    }

    [Fact]
    public void BlockersTheEnemyLaysCannotBePressedAndBreakUnderAMatchBesideThem()
    {
        GameplayScene scene = Level(@"PPPKBH
                                      KBLKBP
                                      BHKPKH
                                      HKBHBK
                                      KBHKBP
                                      BHKBHK");
        SpawnOnly(scene, "Health");
        // The enemy's blocker package: a shell tile with one hit point.
        Tile shell = new GameObject("Blocker").AddComponent<Tile>();
        shell.TileName = "Blocker";
        shell.MiniumumConnection = 1;
        shell.TileType = new TileType();
        shell.normalTile = new Sprite { name = "Blocker_Normal" };
        RemotePackageManager.Provide("Blocker_Triceraton", shell.gameObject);
        shell.gameObject.SetActive(true);
        Play(scene);
        // Index 7 + 2 is row 1, column 2, where the layout put 'L'.
        Assert.Equal('L', scene.Board()[7 + 2]);
        // The piece laid out under the blocker is kept as the blocker slot's child 0.
        Assert.Equal("Health", scene.At(1, 2).transform.GetChild(0).GetComponent<Tile>().TileName); // the tile under it

        // Pressing the blocker selects nothing.
        scene.Touch(1, 2, TouchPhase.Began);
        Assert.Empty(Selected(scene));
        scene.Touch(1, 2, TouchPhase.Ended);
        EngineLoop.RunSeconds(0.5f);
        scene.Drag((0, 0), (0, 1), (0, 2)); // (0, 2) is right above it
        // The match beside the blocker broke it, leaving the covered health tile in the slot.
        Assert.Equal("Health", scene.At(1, 2).TileName);
        Assert.Equal(5, scene.At(1, 2).GetID());

        // Asking for three blockers puts down between one and three. The test only checks that
        // range.
        scene.Gameplay.EnemySpecialAttackActivated(3);
        EngineLoop.RunSeconds(0.5f);
        Assert.InRange(scene.Board().Count(ch => ch == 'L'), 1, 3);
        scene.Gameplay.EnemySpecialAttackActivated(30); // at least 15 tiles are always left free
        EngineLoop.RunSeconds(0.5f);
        // Of the 36 cells, between 15 and 20 are not blockers.
        Assert.InRange(scene.Board().Count(ch => ch != 'L' && ch != '\n'), 15, 20);
    }

    [Fact]
    public void ACrateBreaksOnItsThirdMatchBesideItAndCountsItsCurrencyUp()
    {
        GameplayScene scene = Level(@"PPCKBH
                                      PHKKBB
                                      BHKPKH
                                      HKBHBK
                                      KBHKBP
                                      BHKBHK");
        SpawnOnly(scene, "Health");
        Play(scene);
        // The crate is the child of slot 0_2. Its CrateLightning children show how many hits it
        // has taken.
        Transform crate = scene.Match.transform.Find("Row_0/0_2").GetChild(0);
        // The currency is recorded before play, and each check compares against it.
        int zemulaks = SaveController.Instance.Zemulaks;

        scene.Drag((0, 3), (1, 2), (1, 3)); // two of its tiles touch the crate: one hit
        Assert.False(crate.Find("CrateLightning_00").gameObject.activeSelf);
        Assert.True(crate.Find("CrateLightning_01").gameObject.activeSelf);
        // A second hit moves the crate on to the next lightning frame. No currency is paid until
        // it breaks.
        scene.Drag((0, 0), (0, 1), (1, 0));
        Assert.False(crate.Find("CrateLightning_01").gameObject.activeSelf);
        Assert.Equal(zemulaks, SaveController.Instance.Zemulaks);
        scene.Drag((1, 2), (1, 3), (0, 3));
        EngineLoop.RunSeconds(1f);
        // Breaking the crate pays 3. The crate then compares false, as a destroyed
        // UnityEngine.Object does.
        Assert.Equal(zemulaks + 3, SaveController.Instance.Zemulaks);
        Assert.False(crate);
        Assert.NotNull(scene.At(0, 2)); // its slot takes a tile
    }

    [Fact]
    public void ZonesMultiplyTheMatchesOnThemShowTheirMultiplierAndMoveOnWhenTheirTimeIsUp()
    {
        GameplayScene scene = Level(@"PPPKBH
                                      KBHKBP
                                      BHKPKH
                                      KKKHBK
                                      KBHKBP
                                      HHHBPK");
        // The first layout lasts nine seconds: a x2 damage zone on row 0 and a x3 health zone on
        // row 5.
        Zone(scene, @"000...
                      ......
                      ......
                      ......
                      ......
                      111...", (BoardZone.BoardZoneType.Damage, 2), (BoardZone.BoardZoneType.Health, 3)).LifeTime = 9;
        // The second layout has a x1 currency zone on row 4, selected by '2' as index 2 of its
        // kinds.
        Zone(scene, @"......
                      ......
                      ......
                      ......
                      222...
                      ......", (BoardZone.BoardZoneType.Damage, 2), (BoardZone.BoardZoneType.Health, 3), (BoardZone.BoardZoneType.Zemulaks, 1));
        Play(scene);
        // Collects the "Full/Number" labels of every zone timer showing.
        string[] Labels() => scene.Screen.transform.Find("Matching/ZoneBoardCanvas").GetComponentsInChildren<ZoneTimer>()
            .Select(z => z.transform.Find("Full/Number").GetComponent<TextMeshProUGUI>().text).ToArray();
        Assert.Equal(new[] { "x2", "x3" }, Labels());
        // After Play's five seconds of a nine-second life, about 4/9 (0.44) should be left. The
        // range allows for when the clock starts.
        Assert.InRange(scene.Screen.transform.Find("Matching/ZoneBoardCanvas").GetComponentInChildren<ZoneTimer>()
            .transform.Find("Full").GetComponent<UnityEngine.UI.Image>().fillAmount, 0.3f, 0.6f); // drains over its life

        scene.Drag((0, 0), (0, 1), (0, 2));
        // Three punches on the x2 zone: 1000 - 24 = 976.
        Assert.Equal(1000f - 4 * 3 * 2, EnemyHealth(scene));
        // Player health is set low so that the x3 heal is not cut off at full health.
        FirstScene.SetField(scene.Fight, "currentPlayerHealth", 5f);
        scene.Drag((5, 0), (5, 1), (5, 2));
        // 5 + 10 x 3 x 3 = 95.
        Assert.Equal(95f, GameplayScene.Field<float>(scene.Fight, "currentPlayerHealth")); // 10 a tile, x3

        EngineLoop.RunSeconds(2f); // the next layout
        Assert.Equal(new[] { "x1" }, Labels());
        int zemulaks = SaveController.Instance.Zemulaks;
        // Row 5's match dropped columns 0-2 by one row, so the kicks laid out on row 3 are now on
        // the x1 currency zone on row 4.
        scene.Drag((4, 0), (4, 1), (4, 2)); // the kicks that dropped a row
        Assert.Equal(zemulaks + 3, SaveController.Instance.Zemulaks);
        // 976 - 15 = 961, the plain kick damage with no multiplier.
        Assert.Equal(976f - 15, EnemyHealth(scene)); // no damage zone any more
    }

    [Fact]
    public void DocksTakeTheTilesOfTheirKindThatLandOnThemAndPayOut()
    {
        GameplayScene scene = Level(@"KBHBKK
                                      BHKHPP
                                      HBKPBK
                                      PHBBHH
                                      KHHKBB
                                      KKKKBB");
        SpawnOnly(scene, "Health");
        BoardDocking docks = scene.Level.boardDocking = scene.Level.gameObject.AddComponent<BoardDocking>();
        // Index r x 6 + c: 30 is (5,0), 33 is (5,3), 35 is (5,5) and 0 is (0,0).
        docks.FilledSpace = Enumerable.Range(0, 36).Select(i => i == 30 || i == 33 || i == 35 || i == 0).ToList();
        // 30: punch, fixed, used once; 33: block and 35: health, fixed and kept; 0: kick, moving along row 0, kept.
        docks.SpaceType = Enumerable.Range(0, 36).Select(i => i == 30 ? 1 : i == 0 ? 2 : 0).ToList();
        // The dock indices, types and scores are parallel lists: the punch, block and health docks
        // pay x2 and the moving kick dock x1.
        docks.SetDockIndicies = new List<int> { 30, 33, 35, 0 };
        docks.boardDockingType = new List<BoardDocking.BoardDockingType> { BoardDocking.BoardDockingType.Punch,
            BoardDocking.BoardDockingType.Block, BoardDocking.BoardDockingType.Health, BoardDocking.BoardDockingType.Kick };
        docks.BoardDockingScore = new List<float> { 2, 2, 2, 1 };
        docks.NextTiles = new List<GameObject>();
        docks.NextTilesIndex = new List<int>();
        docks.NextTilesIsCol = new List<bool>();
        docks.NextTilesRowColIndex = new List<int>();
        // The dock at 0 follows the path "path" over slots 0, 1 and 2. The checks below see it
        // step 0_1, 0_2 and back to 0_0, once after each refill.
        docks.SetDockMovingIndiciesMap = new SerializableDictionaryOfIntString { { 0, "path" } };
        docks.SetDockMovingPathCount = new SerializableDictionaryOfStringListInt { { "path", new SerializableDictionaryList { list = new List<int> { 0, 1, 2 } } } };
        Play(scene);
        Transform Dock(int r, int c) => scene.Screen.transform.Find("Matching/ZoneBoard/Row_" + r + "/" + r + "_" + c);
        TileDock moving = Dock(0, 0).GetComponentInChildren<TileDock>();
        // Player health 20 leaves room for the docked heal.
        FirstScene.SetField(scene.Fight, "currentPlayerHealth", 20f);

        scene.Drag((4, 0), (5, 0), (5, 1)); // the punch above falls onto the punch dock
        EngineLoop.RunSeconds(1f);
        // The kicks deal 15. The punch from (3,0) falls onto the punch dock and counts double, as
        // six punches: 4 x 6 + 3 = 27.
        Assert.Equal(1000f - 15 - (4 * 6 + 3), EnemyHealth(scene)); // docked: a six-tile punch
        // The punch dock is used once and then goes; the other two stay.
        Assert.Null(Dock(5, 0).GetComponentInChildren<TileDock>());
        Assert.Equal("x2", scene.Screen.transform.Find("Matching/FeedbackCanvas/DockedMultiplierText").GetComponent<TextMeshProUGUI>().text);
        Assert.Equal("0_1", moving.transform.parent.name); // the moving dock steps on after the refill

        // Three block tiles give block 3. The health tile from (3,5) lands on the health dock.
        scene.Drag((4, 5), (5, 5), (5, 4)); // a health tile lands on the health dock
        EngineLoop.RunSeconds(1f);
        // 20 + 10 x 3 x 2 = 80.
        Assert.Equal(80f, GameplayScene.Field<float>(scene.Fight, "currentPlayerHealth")); // HealAmount 10 x 3 x2
        Assert.NotNull(Dock(5, 5).GetComponentInChildren<TileDock>());
        Assert.Equal("0_2", moving.transform.parent.name);

        // The block tile from (3,3) falls onto the block dock at (5,3).
        scene.Drag((4, 3), (5, 3), (5, 2)); // a block tile lands on the block dock
        EngineLoop.RunSeconds(1f);
        Assert.Equal(3f + 6f, GameplayScene.Field<float>(scene.Fight, "currentBlock")); // the block chain's 3, then 3 x2
        Assert.Equal("0_0", moving.transform.parent.name);
    }

    [Fact]
    public void BossPiecesMatchedUpToTheirChargeCloseTheDoorAndLeaveTheBoard()
    {
        GameplayScene scene = Level(@"OOOPPP
                                      KBHKBP
                                      BHOOOK
                                      HKBHBK
                                      OKHBKO
                                      KBHKBP");
        SpawnOnly(scene, "Health");
        // CloseDoor boss with a charge of 6: two chains of three boss pieces fill it.
        Boss(scene, new BossTileType { BossFightType = BossTileType.BossType.CloseDoor }, 6);
        GameObject door = new GameObject("HordeDoor");
        door.transform.SetParent(scene.Content, false);
        door.transform.Find("LeftDoor/Top");
        door.transform.Find("RightDoor/Top");
        // The door prop is hung under the level content, and the boss type points at it through
        // BossProp.
        door.AddComponent<ZombieHordeProp>().StopParticle = new GameObject("Smoke");
        ((BossTileType)scene.Level.BossTile[0].TileType).BossProp = door;
        Play(scene);
        // The match manager's count of boss pieces matched so far.
        int Charge() => GameplayScene.Field<int>(scene.Match, "currentBossTiles");
        Assert.True(scene.At(0, 0).transform.GetChild(0).gameObject.activeSelf); // the biggest boss group glows

        // A punch chain adds nothing to the charge.
        scene.Drag((0, 3), (0, 4), (0, 5));
        Assert.Equal(0, Charge());
        // Boss pieces only score: health stays at the 988 from the punches.
        scene.Drag((0, 0), (0, 1), (0, 2));
        Assert.Equal(3, Charge());
        Assert.Equal(988f, EnemyHealth(scene)); // boss pieces only score
        // The save records the horde as seen once boss pieces are matched.
        Assert.Contains("\"zombieHorde\": true", SaveText);
        scene.Drag((2, 2), (2, 3), (2, 4)); // the charge is full: the door shuts and every boss piece goes
        Assert.DoesNotContain('O', scene.Board());
        Assert.Equal(988f, EnemyHealth(scene));
        // 110 in all: the punch chain's 2 plus 108 for the boss pieces.
        Assert.Equal(2 + 2 * (15 + 3) * 3, scene.Gameplay.CurrentScore);
    }

    [Fact]
    public void ATopBossPieceThatComesToRestOnItsBottomPieceDocksAndActsForTheBoss()
    {
        GameplayScene scene = Level(@"PKBHKB
                                      KBHKBP
                                      BHKPKH
                                      OKBHBK
                                      PBHKBP
                                      PPKBHK");
        // New pieces enter from below, so a refill pushes them up under the pieces above.
        scene.Level.TilesFromTop = false;
        scene.Level.TilesFromBottom = true; // new pieces come in from below
        // Every level weight is zero, so the boss bottom's weight of 10 is the only one, and each
        // refill brings bottom pieces.
        SpawnOnly(scene, "none");
        // BossSpecialAbilityTime 2: once the helmet opens, it shuts again two seconds later.
        var helmet = new BossTileType { BossFightType = BossTileType.BossType.OpenHelmet, BossSpecialAbilityTime = 2 };
        // The level's own boss piece is the top half (laid out); the boss tile, which spawns, the bottom half.
        Tile top = scene.Prefab("Boss", helmet);
        top.normalTile.name = "Boss_Helmet_Top";
        top.transform.Find("Glow");
        // The top half is added as a level tile so it can be laid out as 'O'. The weights are
        // rebuilt to match Tiles index by index.
        scene.Level.Tiles = scene.Level.Tiles.Concat(new[] { top }).ToArray();
        scene.Level.NewTileSpawnPercentage = new float[scene.Level.Tiles.Length];
        Boss(scene, helmet, 10, "Boss_Helmet_Bottom").SpawnPercent = 10;
        Play(scene);
        bool Invincible() => GameplayScene.Field<bool>(scene.Match, "bossInvincible");
        // The laid-out 'O' at (3,0) is a top boss piece, and the boss is invincible while it
        // waits.
        Assert.True(scene.At(3, 0).GetDockBossTile() && scene.At(3, 0).GetIsTopBossTile());
        Assert.True(Invincible());

        // The bottom halves come in from below, and (4,0) is now a bottom piece under the top one.
        scene.Drag((4, 0), (5, 0), (5, 1)); // bottom pieces come in under the top piece
        Assert.True(scene.At(4, 0).GetDockBossTile() && !scene.At(4, 0).GetIsTopBossTile());
        Assert.True(Invincible());
        scene.Drag((0, 2), (1, 1), (2, 0)); // the next refill finds the top resting on a bottom
        // On the next refill the top rests on a bottom and is activated. The helmet opens, the
        // save records the boss, and no top piece is left on the board.
        Assert.True(Logged("ActivateDockedBossTile"));
        Assert.False(Invincible()); // the helmet is open
        Assert.Contains("\"armaggon\": true", SaveText);
        Assert.DoesNotContain(Enumerable.Range(0, 36).Select(i => scene.At(i / 6, i % 6)), t => t.GetIsTopBossTile());
        EngineLoop.RunSeconds(2f);
        Assert.True(Invincible()); // and shuts when the boss's time is up
    }

    /// <summary>The level played again on the same screen, as a replay or the next level does.</summary>
    static void Replay()
    {
        ScreenManager.Instance.GoToScreen("Gameplay");
        EngineLoop.RunSeconds(6f);
    }

    [Fact]
    public void ScriptedNextTilesLeftOverFromAnUnfinishedLevelDoNotCarryIntoTheNextOne()
    {
        const string rows = @"PPPKBH
                              KBHKBP
                              BHKPKH
                              HKBHBK
                              KBHKBP
                              BHKBHK";
        // Six kicks are scripted ahead of random spawns.
        GameplayScene scene = Level(rows, 2, 2, 2, 2, 2, 2); // six kicks come in first
        SpawnOnly(scene, "Health");
        Play(scene);
        scene.Drag((0, 0), (0, 1), (0, 2));
        // The first three kicks refill row 0, which leaves three unused.
        Assert.Equal("KKK", scene.Board().Substring(0, 3));

        // The layout is set again with no scripted tiles.
        scene.Layout(rows); // left with three kicks unused; the next level scripts none
        Replay();
        scene.Drag((0, 0), (0, 1), (0, 2));
        // The first refill after the replay comes from the health spawn weight, not from the three
        // leftover kicks.
        Assert.Equal("HHH", scene.Board().Substring(0, 3));
    }

    [Fact]
    public void ALevelPlayedAgainOrFollowedByOneWithoutZonesOrDocksKeepsNoneOfTheLevelBefore()
    {
        GameplayScene scene = Level(null);
        Zone(scene, @"000...
                      ......
                      ......
                      ......
                      ......
                      111...", (BoardZone.BoardZoneType.Damage, 2), (BoardZone.BoardZoneType.Health, 3)).LifeTime = 2;
        // A single fixed kick dock at 35, the bottom-right slot.
        BoardDocking docks = scene.Level.boardDocking = scene.Level.gameObject.AddComponent<BoardDocking>();
        docks.FilledSpace = Enumerable.Range(0, 36).Select(i => i == 35).ToList();
        docks.SpaceType = new List<int>(new int[36]); // a fixed dock that stays
        docks.SetDockIndicies = new List<int> { 35 };
        docks.boardDockingType = new List<BoardDocking.BoardDockingType> { BoardDocking.BoardDockingType.Kick };
        docks.BoardDockingScore = new List<float> { 2 };
        docks.NextTiles = new List<GameObject>();
        Play(scene);
        Transform matching = scene.Screen.transform.Find("Matching");
        (int, int, int) Left() => (matching.Find("ZoneBoard").GetComponentsInChildren<TileZone>().Length,
            matching.Find("ZoneBoardCanvas").GetComponentsInChildren<ZoneTimer>().Length, matching.GetComponentsInChildren<TileDock>().Length);
        // 6 zone cells (three for each kind), 2 timers and 1 dock.
        Assert.Equal((6, 2, 1), Left());

        Replay();
        // A replay rebuilds the level's zones and docks without doubling them.
        Assert.Equal((6, 2, 1), Left());

        scene.Level.boardZone = null;
        scene.Level.boardDocking = null;
        Replay();
        // With no zones or docks in the level, none are left from the level before.
        Assert.Equal((0, 0, 0), Left());
        EngineLoop.RunSeconds(3f); // past the old zone's life
        // And none come back when the old zone's two-second life would have run out.
        Assert.Equal((0, 0, 0), Left());
    }

    [Fact]
    public void ASupportChainBackedUpFromFiveToFourShowsItsOnePartHelperArtAgain()
    {
        GameplayScene scene = Level(@"SSSSSK
                                      KBHKBP
                                      BHKPKH
                                      HKBHBK
                                      KBHKBP
                                      BHKBHK");
        scene.Level.UsesSupportCharacters = true;
        // Don's one-part helper art gets four named sprites, so the check can tell them by name.
        scene.Content.Find("Support_Don/Helper").GetComponent<HelperTile>().One =
            Enumerable.Range(0, 4).Select(i => new Sprite { name = "One" + i }).ToArray();
        Play(scene);
        // The Helper art of the first tile in the chain and of the fifth tile, the one left out
        // after backing up.
        Transform one = scene.At(0, 0).transform.Find("Helper").GetChild(0), left = scene.At(0, 4).transform.Find("Helper").GetChild(0);

        // Touches along row 0 to build a five-tile support chain.
        for (int c = 0; c < 5; c++) scene.Touch(0, c, c == 0 ? TouchPhase.Began : TouchPhase.Moved);
        Assert.False(one.gameObject.activeSelf); // five tiles show the two-part art
        // Holding over (0,3) backs the chain up to four. The cap stops the loop after 100 touches.
        for (int i = 0; i < 100 && Selected(scene).Count == 5; i++) scene.Touch(0, 3, TouchPhase.Moved);
        Assert.Equal(4, Selected(scene).Count);
        Assert.True(one.gameObject.activeSelf);
        Assert.StartsWith("One", one.GetChild(0).GetComponent<SpriteRenderer>().sprite.name);
        Assert.True(left.gameObject.activeSelf); // and so does the tile left out of the chain
    }

    [Fact]
    public void ABlockerSwappedToASupportOrTopBossPieceMarksTheCoveredPieceNotItself()
    {
        GameplayScene scene = Level(@"PPPKBH
                                      KBLKBP
                                      BHKPKH
                                      HKBHBK
                                      KBHKBP
                                      BHKBHK");
        Tile shell = new GameObject("Blocker").AddComponent<Tile>();
        shell.TileName = "Blocker";
        shell.TileType = new TileType();
        shell.normalTile = new Sprite { name = "Blocker_Normal" };
        RemotePackageManager.Provide("Blocker_Triceraton", shell.gameObject);
        Tile top = scene.Prefab("Boss", new BossTileType());
        top.normalTile.name = "Boss_Helmet_Top";
        Play(scene);
        // The blocker at (1,2) and the piece it covers.
        Tile blocker = scene.At(1, 2), covered = blocker.GetBlockerCoveredTiled();

        // Swapping in a support tile changes what the blocker covers, and the blocker itself stays
        // as it was.
        blocker.SwapBlockerTile(scene.Content.Find("Support_Don").GetComponent<Tile>());
        Assert.True(covered.IsSupportTile());
        Assert.False(blocker.IsSupportTile());
        Assert.Equal("Support_Don_Normal", covered.GetComponent<SpriteRenderer>().sprite.name);
        // Swapping in a top boss piece marks the covered piece as docked and top, not the blocker.
        blocker.SwapBlockerTile(top);
        Assert.True(covered.GetDockBossTile() && covered.GetIsTopBossTile());
        Assert.False(blocker.GetDockBossTile() || blocker.GetIsTopBossTile());
    }

    [Fact]
    public void AZoneLevelRestartedFromItsResultsSwapsItsZonesOnlyOnTheNewLevelsClock()
    {
        GameplayScene scene = Level(null);
        // Two one-row layouts, each with a three-second life.
        Zone(scene, "000..." + new string('.', 30), (BoardZone.BoardZoneType.Damage, 2)).LifeTime = 3;
        Zone(scene, new string('.', 30) + "000...", (BoardZone.BoardZoneType.Damage, 2)).LifeTime = 3;
        Play(scene);
        // One second of the first level's zone clock passes before the results open.
        EngineLoop.RunSeconds(1f);
        // The results open over the gameplay screen, which stays active; their restart starts the level again.
        Set(ScreenManager.Instance, "currentScreen", new GameObject("Results"));
        // Replay runs six seconds on the restarted level before the count begins.
        Replay();
        Transform zoneBoard = scene.Screen.transform.Find("Matching/ZoneBoard");
        string shown = null;
        int swaps = 0;
        // 270 frames are nine seconds, so one frame is 1/30 s.
        for (int f = 0; f < 270; f++) // nine seconds
        {
            EngineLoop.RunFrame();
            // The slots holding zone cells, joined into a string. A change in that string is one
            // swap.
            string now = string.Join(",", zoneBoard.GetComponentsInChildren<TileZone>().Select(z => z.transform.parent.name));
            if (shown != null && now != shown) swaps++;
            shown = now;
        }
        // Three swaps in nine seconds, one for each three-second life.
        Assert.Equal(3, swaps);
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each hero's special tile on a board built by MatchManager: pressed (or, for Raph's, dragged from) as a player
/// does, its power changes the board.
/// </summary>
public class TilePowerTests : GameTest
{
    const string Board = @"PKBHKB
                           KBHKBP
                           BHKPKH
                           HKBXBK
                           KBHKBP
                           BHKBHK";

    static GameplayScene Hero(int hero, TileType power, Tile.ActivationType activation = Tile.ActivationType.Tap)
    {
        GameplayScene scene = BoardTests.Level(Board);
        Tile special = scene.Turtles[hero].SpecialTile;
        special.TileType = power;
        special.Activation = activation;
        return BoardTests.Play(scene, hero);
    }

    static int Score(GameplayScene s) => s.Gameplay.CurrentScore;
    static GameObject Particle(string name) => new GameObject(name);

    [Fact]
    public void LeosGravitronGathersTheCommonestKindAroundItAndBecomesOneOfThem()
    {
        GameplayScene scene = Hero(0, new GravitronTileType());
        Tile special = scene.At(3, 3);
        int kicksAround = special.GetAllNeighbors().Count(t => t.TileName == "Kick");

        scene.Drag((3, 3));
        Assert.True(special.GetAllNeighbors().Count(t => t.TileName == "Kick") > kicksAround);
        EngineLoop.RunSeconds(0.5f);
        Assert.Equal("Kick", scene.At(3, 3).TileName);
        Assert.Equal(50, Score(scene));
        Assert.Equal(1, ScreenManager.Instance.SpecialPowersActivated);
    }

    [Fact]
    public void RaphsTurboBlasterDraggedOntoANeighbourClearsEveryTileOfThatKind()
    {
        GameplayScene scene = Hero(1, new TurboBlasterTileType { ActivationParticle = Particle("Blast") }, Tile.ActivationType.Connect);
        int kicks = scene.Board().Count(ch => ch == 'K');

        scene.Touch(3, 3, TouchPhase.Began);
        // Every neighbour, of any kind, is open to it.
        Assert.Equal(8, GameplayScene.Field<List<Tile>>(scene.Match, "highlightedTiles").Count);
        scene.Touch(3, 5, TouchPhase.Moved); // not a neighbour
        Assert.Equal('X', scene.Board()[3 * 7 + 3]);
        scene.Touch(2, 2, TouchPhase.Moved); // a kick next to it
        scene.Touch(2, 2, TouchPhase.Ended);
        EngineLoop.RunSeconds(0.2f);
        Assert.DoesNotContain('K', scene.Board());
        Assert.DoesNotContain('X', scene.Board());
        Assert.DoesNotContain('W', scene.Board()); // a blast leaves no weapon tile
        EngineLoop.RunSeconds(1f);
        Assert.True(scene.Fight.GetFightHealth() < 1000f - 5 * kicks);
        Assert.True(Score(scene) >= 50);
    }

    [Fact]
    public void DonsRowChangerTurnsTheFirstFourteenTilesIntoOneKindAndLeaves()
    {
        GameplayScene scene = Hero(2, new RowChangerTileType { ActivationParticle = Particle("Change") });

        scene.Touch(3, 3, TouchPhase.Began);
        string rows = scene.Board().Replace("\n", "");
        Assert.Single(rows.Substring(0, 14).Distinct());
        Assert.Contains(rows[0], "PKBH"); // a plain kind, not a special
        Assert.Equal("HKB.BK", rows.Substring(18, 6)); // the rest stays; the used special has left
        scene.Touch(3, 3, TouchPhase.Ended);
        EngineLoop.RunSeconds(1f);
        Assert.NotEqual('X', scene.Board()[3 * 7 + 3]); // the special is used up and its slot refilled
        Assert.Equal(50, Score(scene));
    }

    [Fact]
    public void MikeysSpecialMakesTheBoardOneKindUntilTheNextMatch()
    {
        GameplayScene scene = BoardTests.Level(Board);
        scene.Turtles[3].SpecialTile.Activation = Tile.ActivationType.Tap;
        scene.Turtles[3].SpecialTile.TileType = new MikeySpecialTileType
        {
            Tiles = new[] { scene.Tiles["Punch"], scene.Tiles["Kick"] }, ActivationTime = 3, ActivationParticle = Particle("Mikey")
        };
        BoardTests.Play(scene, 3);
        int[] Ids() => Enumerable.Range(0, 36).Select(i => scene.At(i / 6, i % 6).GetID()).ToArray();
        int[] before = Ids();

        scene.Drag((3, 3));
        int kind = scene.At(0, 0).GetID();
        Assert.All(Ids(), id => Assert.Equal(kind, id));
        scene.Drag((0, 0), (0, 1), (0, 2)); // punch, kick and block now chain
        Assert.Equal(1000f - (kind == 0 ? 4 : 5) * 3, scene.Fight.GetFightHealth());
        // The match ends it: the other tiles are themselves again, the special keeps the kind it gave.
        Assert.Equal(before.Skip(6).Take(15), Ids().Skip(6).Take(15));
        Assert.Equal(kind, scene.At(3, 3).GetID());
    }

    [Fact]
    public void RaphsTurboBlasterPressedRightAfterAMatchBesideItOpensOnlyTheNeighboursLeft()
    {
        GameplayScene scene = Hero(1, new TurboBlasterTileType { ActivationParticle = Particle("Blast") }, Tile.ActivationType.Connect);

        scene.Touch(3, 4, TouchPhase.Began); // blocks: two of them beside the special
        scene.Touch(4, 4, TouchPhase.Moved);
        for (int i = 0; i < 12; i++) scene.Touch(5, 3, TouchPhase.Moved); // held past the press lock
        scene.Touch(5, 3, TouchPhase.Ended);
        scene.Touch(3, 3, TouchPhase.Began); // before the refill
        List<Tile> open = GameplayScene.Field<List<Tile>>(scene.Match, "highlightedTiles");
        Assert.Equal(6, open.Count);
        Assert.All(open, t => Assert.True(t));
    }
}

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The gameplay screen as the GameplayItems package holds it (GameplayManager with InputManager, "Fighting" with the
/// FightManager, "Matching" with the MatchManager's 6x6 board and its match camera), the four heroes, one enemy and a
/// level, built from the test's own small data. Prefabs and package objects sit under an inactive holder, as assets
/// outside the scene do. Start() hands the level to the ScreenManager and goes to the gameplay screen, as the level
/// select flow does; the first scene must be booted first. Shared by the board and fight tests.
/// </summary>
public sealed class GameplayScene
{
    public static readonly string[] TurtleNames = { "Leonardo", "Raphael", "Donatello", "Michelangelo" };
    static readonly string[] Short = { "Leo", "Raph", "Don", "Mikey" };

    public readonly Transform Content = Inactive("Content").transform;
    public readonly GameObject Screen;
    public readonly GameplayManager Gameplay;
    public readonly InputManager Input;
    public readonly FightManager Fight;
    public readonly MatchManager Match;
    public readonly Camera MatchCamera;
    public readonly Turtle[] Turtles = new Turtle[4];
    /// <summary>The level's enemies (package objects), in order; AddEnemy adds one, Start adds a default one if none.</summary>
    public readonly List<Enemy> Enemies = new List<Enemy>();
    public readonly LevelData Level;
    /// <summary>The level's plain tiles by name: Punch, Kick, Block, Health.</summary>
    public readonly Dictionary<string, Tile> Tiles = new Dictionary<string, Tile>();

    public GameplayScene(int levelNumber = 5)
    {
        Screen = Inactive("Gameplay");
        GameObject manager = Child(Screen, "GameplayManager");
        Gameplay = manager.AddComponent<GameplayManager>();
        Input = manager.AddComponent<InputManager>();

        // The fight: heroes with their weapon and special tiles, and one enemy that attacks rarely.
        GameObject fighting = Child(Screen, "Fighting");
        Fight = fighting.AddComponent<FightManager>();
        for (int i = 0; i < 4; i++)
        {
            Turtle t = Asset(TurtleNames[i]).AddComponent<Turtle>();
            t.TurtleName = TurtleNames[i];
            t.GameplayPrefab = Asset(Short[i]);
            Child(t.GameplayPrefab, "Shield").tag = "Shield";
            Child(t.GameplayPrefab, "Weapon").tag = "RightWeapon";
            t.WeaponTile = Prefab("Weapon_" + Short[i], new AttackTileType { AttackPower = 1 });
            t.SpecialTile = Prefab("Special_" + Short[i], null, 5);
            Child(t.SpecialTile.gameObject, "Art");
            for (int l = 0; l < 100; l++)
            {
                t.PunchPowerPerLevel[l] = 4; t.KickPowerPerLevel[l] = 5; t.ComboPowerPerLevel[l] = 6;
                t.WeaponPowerPerLevel[l] = 10 + i; t.ShieldPerLevel[l] = 100 + 10 * i;
            }
            Turtles[i] = t;
        }
        // Scene parts the fight reads by child index.
        foreach (string path in new[] { "Fighting/PlayerParticleHitHolder/Hit0", "Fighting/PlayerParticleHitHolder/Hit1",
                     "GameplayCanvas/ComboCountText/Label" }.Concat(new[] { "Name", "Score", "ShieldBar", "ShieldDamageBar" }
                     .Concat(TurtleNames).Select(bar => "GameplayCanvas/BossTop/PlayerHealthBars/" + bar)))
            Path(Screen, path);
        Set(Fight, "TurtleData", Turtles);
        Set(Fight, "ShieldParticlePrefab", Asset("ShieldParticle"));

        // The board: rows of "r_c" slots 0.7 apart, each with a collider in front of its tile for touches.
        GameObject matching = Child(Screen, "Matching");
        GameObject camera = Child(matching, "MatchCamera");
        camera.tag = "MainCamera";
        camera.transform.position = new Vector3(0, -1.75f, -10);
        MatchCamera = camera.AddComponent<Camera>();
        MatchCamera.orthographic = true;
        MatchCamera.orthographicSize = 3;
        GameObject board = Child(matching, "Board");
        Match = board.AddComponent<MatchManager>();
        GameObject zoneBoard = Child(matching, "ZoneBoard");
        for (int r = 0; r < 6; r++)
        {
            GameObject row = Child(board, "Row_" + r), zoneRow = Child(zoneBoard, "Row_" + r);
            row.transform.localPosition = zoneRow.transform.localPosition = new Vector3(0, -0.35f - 0.7f * r, 0);
            for (int c = 0; c < 6; c++)
            {
                GameObject slot = Child(row, r + "_" + c), zoneSlot = Child(zoneRow, r + "_" + c);
                slot.transform.localPosition = zoneSlot.transform.localPosition = new Vector3(-1.75f + 0.7f * c, 0, 0);
                slot.AddComponent<NeighborChecker>();
                slot.AddComponent<BoxCollider>().size = new Vector3(0.7f, 0.7f, 4);
            }
        }
        Set(Match, "WeaponTiles", new[] { "Don", "Leo", "Mikey", "Raph" }.Select(n => Turtles[System.Array.IndexOf(Short, n)].WeaponTile.gameObject).ToArray());
        Tile support = Prefab("Support_Don", null);
        GameObject helper = Child(support.gameObject, "Helper");
        HelperTile art = helper.AddComponent<HelperTile>();
        art.One = new Sprite[4]; art.Two = new Sprite[8]; art.Three = new Sprite[12];
        for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) Path(helper, "Part" + i + "/Piece" + j);
        Set(Match, "SupportCharacterTile", support.gameObject);
        GameObject empty = Asset("EmptyTile");
        empty.AddComponent<EmptyTile>();
        foreach (string side in new[] { "Top", "Bottom", "Left", "Right", "TopLeft", "TopRight", "BottomLeft", "BottomRight" })
            Child(empty, side);
        Set(Match, "EmptyTile", empty);
        GameObject crate = Asset("ZemulakCrate");
        crate.AddComponent<ZemulakCrateTile>();
        for (int i = 0; i < 3; i++) { Child(crate, "CrateLightning_0" + i); Child(crate, "CrateLightning_Burst_0" + i); }
        Set(Match, "ZemulakCrate", crate);
        GameObject zone = Asset("ZoneFrame");
        zone.AddComponent<ZoneTimer>();
        Child(Child(zone, "Full"), "Number");
        Set(Match, "ZoneCanvasZonePrefab", zone);
        foreach (string fx in new[] { "MatchParticle", "ConnectionLine", "ConnectionDot", "BoostIcon", "ConnectionParticle",
                     "SupportTileParticle", "FlyingParticle", "WeaponTileSpawnParticle", "DockPrefab", "DockParticlePrefab", "TutorialFinger" })
            Set(Match, fx, Asset(fx));
        Path(Content.Find("DockPrefab").gameObject, "Arrow/Particle");
        Path(Content.Find("DockParticlePrefab").gameObject, "Burst");

        foreach (string name in new[] { "Punch", "Kick", "Block", "Health" })
        {
            Tiles[name] = Prefab(name, name == "Health" ? new HealthTileType { HealAmount = 10 } : null, 25);
            Tiles[name].StackType = Tile.QueueType.None; // plain pieces do not stack
        }
        Level = Asset("Level").AddComponent<LevelData>();
        Level.LevelNumber = levelNumber;
        Level.Tiles = Tiles.Values.ToArray();
        Level.NewTileSpawnPercentage = new float[Level.Tiles.Length];
        Level.BossTile = new Tile[1];
        Level.UsesSupportCharacters = false;
        Level.TilesFromTop = true;
        Level.boardLayout = Level.gameObject.AddComponent<BoardLayout>();
        Layout(null);
    }

    /// <summary>
    /// Lays the board out row by row, one letter a cell: P punch, K kick, W weapon, H health, B block, S support,
    /// X special, O boss, C crate, L blocker, _ hole, ? random. Null leaves the whole board random.
    /// </summary>
    public void Layout(string rows, params int[] nextTiles)
    {
        const string codes = "_LKPWHBSXOC";
        string cells = (rows ?? new string('?', 36)).Replace(" ", "").Replace("\n", "");
        Level.boardLayout.FilledSpace = cells.Select(ch => ch != '?').ToList();
        Level.boardLayout.SpaceType = cells.Select(ch => System.Math.Max(0, codes.IndexOf(ch))).ToList();
        Level.boardLayout.NextTiles = nextTiles.ToList();
    }

    /// <summary>A tile prefab: a GameObject named like its TileName, with the tile's sprites and kind.</summary>
    public Tile Prefab(string tileName, TileType type, float spawnPercent = 0)
    {
        Tile t = Asset(tileName).AddComponent<Tile>();
        t.TileName = tileName;
        t.TileType = type ?? new TileType();
        t.Activation = Tile.ActivationType.Connect;
        t.SpawnPercent = spawnPercent;
        t.normalTile = new Sprite { name = tileName + "_Normal" };
        t.activeTile = new Sprite { name = tileName + "_Active" };
        t.inactiveTile = new Sprite { name = tileName + "_Inactive" };
        return t;
    }

    /// <summary>An enemy of the level (a package object) that attacks rarely; its model is named like it without spaces.</summary>
    public Enemy AddEnemy(string name, Enemy.EnemyType type, float shield)
    {
        Enemy e = Asset(name).AddComponent<Enemy>();
        e.EnemyName = name;
        e.Type = type;
        e.GameplayPrefab = Asset(name.Replace(" ", ""));
        e.Shield = shield;
        e.Power = new float[] { 1, 1 };
        e.AttackRate = new float[] { 1000, 1000 };
        e.WeaknessElement = new ElementTypes.Elements[0];
        Enemies.Add(e);
        return e;
    }

    /// <summary>The hero's and the first enemy's models the fight spawned.</summary>
    public GameObject Player => Fight.transform.Find("Scene/PlayerHolder").GetChild(0).gameObject;
    public GameObject Enemy => Fight.transform.Find("Scene/EnemyHolder").GetChild(0).gameObject;

    /// <summary>Hands the level, hero and hack to the ScreenManager and goes to the gameplay screen.</summary>
    public void Start(int hero = 0, SystemHack hack = null, float seconds = 6f)
    {
        if (Enemies.Count == 0) AddEnemy("Triceraton", global::Enemy.EnemyType.Triceraton, 1000);
        Level.Enemies = Enemies.Select(e => LevelData.EnemyEnum.Easy_Triceraton).ToArray();
        ScreenManager screens = ScreenManager.Instance;
        Set(screens, "GameplayScreen", Screen);
        Set(screens, "currentLevel", Level);
        Set(screens, "currentTurtle", hero);
        Set(screens, "currentHack", hack);
        Set(screens, "currentEnemies", Enemies.ToArray());
        foreach (string popup in new[] { "PausePopup", "RevivePopup" })
            if (Field<GameObject>(screens, popup) == null) Set(screens, popup, Inactive(popup.Replace("Popup", "")));
        screens.LastLevelSelected = Level.LevelNumber;
        screens.GoToScreen("Gameplay");
        EngineLoop.RunSeconds(seconds);
    }

    /// <summary>The tile now in the board slot at row r, column c (null for a hole or a crate).</summary>
    public Tile At(int r, int c)
    {
        Transform slot = Match.transform.Find("Row_" + r + "/" + r + "_" + c);
        return slot.childCount > 0 ? slot.GetChild(0).GetComponent<Tile>() : null;
    }

    /// <summary>The board as the letters of Layout, one row a line ('.' for no tile, D for a dock tile).</summary>
    public string Board()
    {
        var letters = new Dictionary<string, char> { { "Support", 'S' }, { "Special", 'X' }, { "Boss", 'O' }, { "Blocker", 'L' } };
        return string.Join("\n", Enumerable.Range(0, 6).Select(r => new string(Enumerable.Range(0, 6)
            .Select(c => At(r, c) is Tile t ? (letters.TryGetValue(t.TileName.Split('_')[0], out char ch) ? ch : t.TileName[0]) : '.').ToArray())));
    }

    /// <summary>A finger on the screen point over a board cell: Began on the first, Moved over the rest, then Ended.</summary>
    public void Drag(params (int r, int c)[] cells)
    {
        for (int i = 0; i < cells.Length; i++)
            Touch(cells[i].r, cells[i].c, i == 0 ? TouchPhase.Began : TouchPhase.Moved);
        Touch(cells[cells.Length - 1].r, cells[cells.Length - 1].c, TouchPhase.Ended);
        EngineLoop.RunSeconds(1.5f);
    }

    public void Touch(int r, int c, TouchPhase phase)
    {
        Vector3 p = MatchCamera.WorldToScreenPoint(Match.transform.Find("Row_" + r + "/" + r + "_" + c).position);
        UnityEngine.Input.SetTouches(new Touch { position = new Vector2(p.x, p.y), phase = phase });
        EngineLoop.RunFrame();
    }

    static GameObject Inactive(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    // A prefab or package object: active itself, but out of the scene under the inactive holder.
    GameObject Asset(string name) => Child(Content.gameObject, name);

    // Transform.Find makes the missing objects on the way, as blank scene parts.
    static GameObject Path(GameObject root, string path) => root.transform.Find(path).gameObject;

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    static void Set(object target, string field, object value) => FirstScene.SetField(target, field, value);

    /// <summary>A private field's value, read as the tests read the game's state.</summary>
    public static T Field<T>(object target, string field)
    {
        for (System.Type t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }
}

/*
 * Fixtures and tests for the screens before a fight: turtle select, the gear view, the hack list
 * and the loading screen. SelectTest builds each package as an inactive object tree with the
 * components and private fields the screens read, and registers it with
 * RemotePackageManager.Provide under the name the screens load. GoToTurtleSelect boots the first
 * scene, provides the level and turtle-select packages, runs an optional hook before the screen is
 * loaded, then opens the screen and waits until it has loaded. Tests that go on to the fight must
 * provide GameplayItems before leaving turtle select. The prefab holder is static, so it is built
 * once and kept across tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// What the pre-fight packages hold, built from the tests' own small data and handed to the package stand-in:
/// "Level_n" (the level) and one package per enemy, "TurtleSelect" (the versus screen with its gear view and its
/// popups), "GameplayItems" (the gameplay, results and hack screens, the fight's popups) and "Gameplay" (the menu
/// screens, among them the cutscene screen). Prefabs sit under an inactive holder kept over scene loads, as assets do.
/// </summary>
public abstract class SelectTest : GameTest
{
    /// <summary>
    /// The turtle order used everywhere: the index is the turtle's element, its versus-screen slot
    /// minus one, and its index in the gear prefab fields.
    /// </summary>
    protected static readonly string[] Names = { "Leonardo", "Raphael", "Donatello", "Michelangelo" };
    /// <summary>
    /// Names of the gear view's private fields, one per turtle in the same order as Names.
    /// </summary>
    static readonly string[] Prefabs = { "LeoPrefabs", "RaphPrefabs", "DonPrefabs", "MikeyPrefabs" };
    /// <summary>
    /// Holds every prefab; being inactive and kept over scene loads, nothing under it starts or is
    /// destroyed by a load.
    /// </summary>
    static GameObject assets;

    /// <summary>The level package's content, which the test may change before going to turtle select.</summary>
    protected LevelData Level;

    protected static ScreenManager Screens => ScreenManager.Instance;
    protected static SaveController Save => SaveController.Instance;
    protected JObject Saved => JObject.Parse(SaveText);

    /// <summary>A prefab: an object outside the scene, so nothing on it runs until a copy is made.</summary>
    protected static GameObject Asset(string name)
    {
        // The holder is made the first time a prefab is asked for and then reused.
        if (assets == null)
        {
            assets = new GameObject("Assets");
            assets.SetActive(false);
            Object.DontDestroyOnLoad(assets);
        }
        return Node(assets, name);
    }

    /// <summary>
    /// Package roots start inactive, so their components do not run before the screen that loads
    /// them makes a copy.
    /// </summary>
    static GameObject Package(string name)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        return root;
    }

    protected static string Text(Component screen, string path) => screen.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
    protected static bool Played(string audio) => Logged("AudioController: play '" + audio + "'");
    protected static bool Active(Component screen, string path) => screen.transform.Find(path).gameObject.activeSelf;

    /// <summary>The level package and a package per enemy (its model inside), as LoadTurtleSelect loads them.</summary>
    protected static LevelData ProvideLevel(int number, params (LevelData.EnemyEnum kind, ElementTypes.Elements weakness)[] enemies)
    {
        // The root's name matches the key it is provided under, so LoadTurtleSelect finds it by
        // level number.
        GameObject root = Package("Level_" + number);
        LevelData level = root.AddComponent<LevelData>();
        level.LevelNumber = number;
        // A boss tile array of one empty slot; the boss test replaces it with a real tile.
        level.BossTile = new Tile[1];
        level.Enemies = enemies.Select(e => e.kind).ToArray();
        foreach (var e in enemies)
        {
            GameObject go = Package(e.kind.ToString());
            Enemy enemy = go.AddComponent<Enemy>();
            // The enemy name is the enum name with underscores replaced by spaces: Easy_Varanon
            // shows as "Easy Varanon".
            enemy.EnemyName = e.kind.ToString().Replace("_", " ");
            enemy.WeaknessElement = new[] { e.weakness };
            // The model under the enemy package is what the versus screen copies, seen later as
            // "Model(Clone)".
            enemy.GameplayPrefab = Node(go, "Model");
            RemotePackageManager.Provide(e.kind.ToString(), go);
        }
        RemotePackageManager.Provide("Level_" + number, root);
        return level;
    }

    /// <summary>
    /// The "TurtleSelect" package: the versus screen with the four turtles (slot/model/board/rig, the rig holding the
    /// animator, the hand and weapon the screen reparents, and tier-1 gear pieces), the enemy half, the gear view with
    /// three upgrade rows and each turtle's gear preview prefabs, and the popups beside it.
    /// </summary>
    protected static void ProvideTurtleSelect()
    {
        GameObject root = Package("TurtleSelect");
        GameObject screen = Node(root, "Screens/TurtleSelect", false);
        TurtleSelectScreen select = screen.AddComponent<TurtleSelectScreen>();
        var turtles = new Turtle[4];
        for (int i = 0; i < 4; i++)
        {
            Turtle t = Node(root, "Data/" + Names[i]).AddComponent<Turtle>();
            t.TurtleName = Names[i];
            // Each turtle's element is its index, so Raphael goes with Sai and Donatello with
            // Staff, the weaknesses used by the tests.
            t.Element = (ElementTypes.Elements)i;
            // Shield rises by 20 per level from 40 + 10·i: Raphael starts at 50 and Michelangelo
            // tops out at 150, which gives the 50/150 health bar the tests expect.
            t.ShieldPerLevel = new float[] { 40 + 10 * i, 60 + 10 * i, 80 + 10 * i, 100 + 10 * i, 120 + 10 * i };
            // Punch and kick are the same for every turtle; 10 + 10 at the first level against 18
            // + 14 at the top matches the 20/32 strength bar the tests expect.
            t.PunchPowerPerLevel = new float[] { 10, 12, 14, 16, 18 };
            t.KickPowerPerLevel = new float[] { 10, 11, 12, 13, 14 };
            turtles[i] = t;

            // The first letter of the name prefixes every model part, for example "L_Model" and
            // "L_RightHand".
            string l = Names[i].Substring(0, 1);
            // Slots are numbered 1 to 4 under PlayerContainer, and the hover board is the rig's
            // parent.
            GameObject rig = Node(screen, "Scene/PlayerContainer/" + (i + 1) + "/" + l + "_Model/Board/Rig");
            rig.transform.parent.gameObject.AddComponent<HoverBoard>();
            rig.AddComponent<Animator>().SetLayerWeight(1, 0);
            // The tags let the screen find the hand and weapon to reparent, and let the tests find
            // gear pieces with FindWithTag.
            foreach (string tag in new[] { "RightHand", "RightWeapon" })
                Node(rig, l + "_" + tag).tag = tag;
            // Only tier-1 "_A" pieces exist on the rig, so a turtle's first purchase in a gear
            // shows exactly one piece.
            foreach (string tag in new[] { "ChestUpgrade", "ArmUpgrade", "LegUpgrade" })
                Node(rig, l + "_" + tag + "_1_A").tag = tag;
        }
        Node(screen, "VSCanvas/TurtleInfoContainer/Special/Special/Icon");
        Node(screen, "VSCanvas/TurtleInfoContainer/Special/Special/Text");
        Node(screen, "EnemyInfo").AddComponent<EnemyInfoScreen>();
        // The screen reads its turtle data, icons and names from private fields, so they are set
        // by reflection.
        FirstScene.SetField(select, "TurtleData", turtles);
        FirstScene.SetField(select, "TileIcons", Names.Select(n => new Sprite { name = n + "Tile" }).ToArray());
        FirstScene.SetField(select, "SpecialTileIcons", Names.Select(n => new Sprite { name = n + "Special" }).ToArray());
        FirstScene.SetField(select, "TurtleNames", Names);

        GearSelectScreen gear = Node(screen, "UpgradeScreen").AddComponent<GearSelectScreen>();
        // Three upgrade rows (shield, punch, kick), each with four icon slots.
        for (int row = 0; row < 3; row++)
            for (int icon = 0; icon < 4; icon++)
                Node(gear.gameObject, "WorldCanvas/Row" + row + "/UpgradeInfoContainer/IconHolder/Icon" + icon);
        FirstScene.SetField(gear, "Icons", new[] { "Shield", "Punch", "Kick" }.Select(n => new Sprite { name = n }).ToArray());
        // ToArray runs the Select at once, so each lambda reads i during its own pass through the
        // loop.
        for (int i = 0; i < 4; i++)
            FirstScene.SetField(gear, Prefabs[i], new[] { "Glove", "Chest", "Boot" }.Select(piece =>
            {
                GameObject prefab = Asset(Names[i] + piece);
                // Each gear prefab holds pieces for tiers 1 to 4 that the equip popup can show.
                for (int tier = 1; tier <= 4; tier++) Node(prefab, piece + "_" + tier + "_A");
                return prefab;
            }).ToArray());

        Node(root, "Popups/Confirm", false).AddComponent<ConfirmPopup>();
        Node(root, "Popups/Equip", false).AddComponent<EquipPopup>();
        Node(root, "Popups/Tip", false).AddComponent<TurtleSelectTipPopup>();
        Node(root, "Popups/Tutorial", false).AddComponent<TutorialPopup>();
        RemotePackageManager.Provide("TurtleSelect", root);
    }

    /// <summary>
    /// The "GameplayItems" package: the gameplay screen (its GameplayManager with the intro camera path; the fight
    /// itself, the FightManager, is the fight tests' content and absent here), the results screen, the hack select
    /// screen with one list entry per hack, and the fight's popups.
    /// </summary>
    protected static void ProvideGameplayItems(params string[] hacks)
    {
        GameObject root = Package("GameplayItems");
        GameplayManager manager = Node(root, "Screens/Gameplay/GameplayManager").AddComponent<GameplayManager>();
        // The gameplay manager's intro camera animator is a private field, so it is set by
        // reflection.
        FirstScene.SetField(manager, "cameraAnimator", Node(root, "Screens/Gameplay/IntroCameraPath").AddComponent<CameraPathAnimator>());
        Node(root, "Screens/Gameplay", false);
        Node(root, "Screens/Results", false).AddComponent<ResultsScreen>();

        GameObject hackScreen = Node(root, "Screens/ModifierSelect", false);
        ModifierSelectScreen modifier = hackScreen.AddComponent<ModifierSelectScreen>();
        // The hack screen scrolls this ScrollRect; its Contents child is what the drag helper
        // moves.
        FirstScene.SetField(modifier, "list", Node(hackScreen, "Canvas/List").AddComponent<ScrollRect>());
        // The list starts with its first real entry (child 1) in the middle.
        Node(hackScreen, "Canvas/List/Contents").AddComponent<RectTransform>().localPosition = new Vector3(-500, 0, 0);
        // SystemHacks and HackListPrefabs are built from the same names in the same order, so
        // entry n of each belongs to one hack.
        FirstScene.SetField(modifier, "SystemHacks", hacks.Select(h =>
        {
            SystemHack hack = Asset("Hack" + h).AddComponent<SystemHack>();
            hack.Name = h;
            return hack;
        }).ToArray());
        FirstScene.SetField(modifier, "HackListPrefabs", hacks.Select(h =>
        {
            // Each list item has a button and the five named children the hack screen fills in.
            GameObject item = Asset("HackItem" + h);
            item.AddComponent<Button>();
            foreach (string part in new[] { "LockText", "BoostIcon", "HackName", "HackDescription", "ItemImage" })
                Node(item, part);
            return item;
        }).ToArray());

        // These popups only need to exist by name, so the screen manager can find and show them.
        foreach (string popup in new[] { "Pause", "Revive", "ConfirmExit" })
            Node(root, "Popups/" + popup, false);
        RemotePackageManager.Provide("GameplayItems", root);
    }

    /// <summary>Boots the first scene, provides the packages and goes to turtle select for the level, as level select does.</summary>
    protected TurtleSelectScreen GoToTurtleSelect(int level, Action beforeGoing = null, params (LevelData.EnemyEnum, ElementTypes.Elements)[] enemies)
    {
        BootFirstScene();
        // With no enemies given, the level has one Easy Varanon weak to Sai.
        if (enemies.Length == 0) enemies = new[] { (LevelData.EnemyEnum.Easy_Varanon, ElementTypes.Elements.Sai) };
        Level = ProvideLevel(level, enemies);
        ProvideTurtleSelect();
        // The hook runs after the packages exist but before the screen loads them, so it can
        // change Level or the save in time.
        beforeGoing?.Invoke();
        Screens.LastLevelSelected = level;
        Screens.CurrentPlanet = 1;
        Screens.GoToScreen("TurtleSelect");
        // Four seconds is long enough for the loading screen to close and turtle select to come
        // up.
        EngineLoop.RunSeconds(4f);
        return Object.FindObjectOfType<TurtleSelectScreen>();
    }

    /// <summary>
    /// Only x matters to the screen's swipe logic; y is fixed at 400.
    /// </summary>
    protected static PointerEventData At(float x) => new PointerEventData { position = new Vector2(x, 400) };

    /// <summary>A finger dragged sideways over the versus screen by dx pixels.</summary>
    protected static void Swipe(TurtleSelectScreen screen, float dx, float seconds = 1f)
    {
        // Begin, move and end are sent at once; the wait afterwards lets the screen finish the
        // turn to the next turtle.
        screen.OnBeginDrag(At(500));
        screen.OnDrag(At(500 + dx));
        screen.OnEndDrag(At(500 + dx));
        EngineLoop.RunSeconds(seconds);
    }

    /// <summary>A press on a UI button: the engine's event system logs an exception from the handler and goes on.</summary>
    protected static void Click(Action handler)
    {
        // An exception is logged instead of thrown, so the test carries on from where the handler
        // stopped, the way the engine's event system does.
        try { handler(); }
        catch (Exception e) { UnityEngine.Debug.LogException(e); }
    }
}

public class TurtleSelectTests : SelectTest
{
    [Fact]
    public void TurtleSelectShowsTheLevelsEnemiesAndTheSavedTurtleAgainstThem()
    {
        // The saved turtle is set in the hook, before turtle select reads it.
        TurtleSelectScreen screen = GoToTurtleSelect(7, () => Save.SetLastSelectedTurtle("Raphael"),
            (LevelData.EnemyEnum.Easy_Varanon, ElementTypes.Elements.Sai), (LevelData.EnemyEnum.Med_Varanon, ElementTypes.Elements.Staff));

        Assert.Equal(7, Screens.CurrentLevel.LevelNumber);
        Assert.Equal(new[] { "Easy Varanon", "Med Varanon" }, Screens.CurrentEnemies.Select(e => e.EnemyName));
        Assert.Equal(Save.GetLocalizedText("easyvaranon"), Text(screen, "VSCanvas/EnemyName/Text"));
        Assert.Equal("2", Text(screen, "VSCanvas/EnemyInfoContainer/EnemyCount/Text"));
        // The weakness icon is the tile sprite of the turtle whose element is the weakness: Sai
        // gives "RaphaelTile".
        Assert.Equal("RaphaelTile", screen.transform.Find("VSCanvas/EnemyInfoContainer/Weakness/Weakness").GetComponent<Image>().sprite.name);
        Assert.True(AudioController.IsPlaying("tmntsh_music1a"));

        // The saved turtle is selected: its name, its bars against the strongest turtle's top level, its voice.
        Assert.Equal(Save.GetLocalizedText("raphael"), Text(screen, "VSCanvas/TurtleName/Text"));
        Assert.Equal(50f / 150f, screen.transform.Find("VSCanvas/TurtleInfoContainer/Health/BarFull").GetComponent<Image>().fillAmount, 3);
        Assert.Equal(20f / 32f, screen.transform.Find("VSCanvas/TurtleInfoContainer/Strength/BarFull").GetComponent<Image>().fillAmount, 3);
        Animator[] animators = Enumerable.Range(0, 4).Select(i => GameObject.Find(Names[i].Substring(0, 1) + "_Model/Board/Rig").GetComponent<Animator>()).ToArray();
        // Only the selected turtle's animator has "selected" set.
        Assert.Equal(new[] { false, true, false, false }, animators.Select(a => a.GetBool("selected")));
        Assert.True(Played("vo_raphael_selected"));

        // From level 5 on, the turtle whose element the first enemy is weak to gets the match, and the enemy flinches.
        Assert.True(Active(screen, "VSCanvas/TurtleInfoContainer/Element"));
        Assert.True(Played("sfx_vs_screen_elements_match"));
        Assert.True(Active(screen, "VS_Divider/WeaknessMatchParticles"));
        Animator enemy = screen.transform.Find("EnemyInfo/Model(Clone)").GetComponent<Animator>();
        // A swipe away and a short swipe back, with only 0.1 s of wait, leave the "hit" flag still
        // set when it is checked; one more second clears it.
        Swipe(screen, -40);
        Swipe(screen, 40, 0.1f);
        Assert.True(enemy.GetBool("hit"));
        EngineLoop.RunSeconds(1f);
        Assert.False(enemy.GetBool("hit"));
    }

    [Fact]
    public void TurtleSelectSwipesAndTapsStepThroughTheTurtlesAndBelowLevelFiveNoElementMatches()
    {
        TurtleSelectScreen screen = GoToTurtleSelect(4, null, (LevelData.EnemyEnum.Easy_Varanon, ElementTypes.Elements.Sai));
        Assert.Equal(Save.GetLocalizedText("leonardo"), Text(screen, "VSCanvas/TurtleName/Text"));

        // A 10-pixel swipe is too short to change turtles; the 40-pixel one that follows is
        // enough.
        Swipe(screen, -10);
        Assert.Equal(Save.GetLocalizedText("leonardo"), Text(screen, "VSCanvas/TurtleName/Text"));

        Swipe(screen, -40);
        Assert.Equal(Save.GetLocalizedText("raphael"), Text(screen, "VSCanvas/TurtleName/Text"));
        Assert.True(Played("vo_raphael_selected"));
        Assert.Equal(50f / 150f, screen.transform.Find("VSCanvas/TurtleInfoContainer/Health/BarFull").GetComponent<Image>().fillAmount, 3);
        // Raphael matches the enemy's weakness, but level 4 shows no element and no match.
        Assert.False(Active(screen, "VSCanvas/TurtleInfoContainer/Element"));
        Assert.False(Played("sfx_vs_screen_elements_match"));

        // Swiping right steps backwards and wraps: Raphael to Leonardo, then Leonardo to
        // Michelangelo.
        Swipe(screen, 40);
        Swipe(screen, 40);
        Assert.Equal(Save.GetLocalizedText("michelangelo"), Text(screen, "VSCanvas/TurtleName/Text"));

        // A tap at x 500 moves from Michelangelo to Donatello and logs a UI event.
        screen.OnTap(At(500));
        EngineLoop.RunSeconds(1f);
        Assert.Equal(Save.GetLocalizedText("donatello"), Text(screen, "VSCanvas/TurtleName/Text"));
        Assert.Contains(DeltaDNA.SDK.RecordedEvents, e => e.Name == "uiInteraction" && e.Parameters.Values.Contains("Turtle Selection"));
    }

    [Fact]
    public void TurtleSelectOnLevelFiveShowsTheElementTipAndMarksItSeen()
    {
        GoToTurtleSelect(5);

        // Level 5 shows the element tip and marks it seen in the save.
        Assert.True(Save.TutorialElementUsage);
        GameObject tip = GameObject.Find("ScreenManager/ContextualTip");
        Assert.True(tip.activeSelf);
        Assert.Equal(Save.GetLocalizedText("tutorial_element_usage"), Text(tip.transform, "Canvas/Instruction"));
    }

    [Fact]
    public void TurtleSelectShowsTheUpgradeTutorialAfterTenLevelsWithoutUpgradeAndTheVersusTips()
    {
        // Ten levels without an upgrade, set before the screen loads, trigger the upgrade
        // tutorial, which resets the count to 0 and saves the flag.
        TurtleSelectScreen screen = GoToTurtleSelect(8, () => Save.TutorialCurrentLevelsWithoutUpgrade = 10);

        TutorialPopup tutorial = Object.FindObjectOfType<TutorialPopup>();
        Assert.NotNull(tutorial);
        Assert.Equal(Save.GetLocalizedText("tutorial_upgrade_button"), Text(tutorial, "Canvas/Instruction"));
        Assert.True(Save.TutorialUpgradeButton);
        Assert.Equal(0, Save.TutorialCurrentLevelsWithoutUpgrade);
        Assert.True((bool)Saved["tutorial"]["upgradeButton"]);

        tutorial.CloseButtonClicked();
        EngineLoop.RunSeconds(0.5f);
        Assert.False(tutorial.gameObject.activeSelf);

        // Tip index 0 shows the localized "vs_tip_0".
        screen.ShowTipsScreen(0);
        EngineLoop.RunSeconds(0.5f);
        TurtleSelectTipPopup tips = Object.FindObjectOfType<TurtleSelectTipPopup>();
        Assert.Equal(Save.GetLocalizedText("vs_tip_0"), Text(tips, "Canvas/Instruction"));
    }

    [Fact]
    public void TurtleSelectShownAgainWearsTheGearBoughtSinceTheFirstVisit()
    {
        GoToTurtleSelect(4);
        // No arm piece is worn before the upgrade.
        Assert.Null(GameObject.FindWithTag("ArmUpgrade"));

        // Gear index 1 is the punch gear, whose pieces are tagged ArmUpgrade; going back to the
        // screen reapplies the saved levels.
        Save.UpgradeGearLevels("Leonardo", 1);
        Screens.GoToScreen("TurtleSelect");
        EngineLoop.RunSeconds(1f);
        Assert.Equal("L_ArmUpgrade_1_A", GameObject.FindWithTag("ArmUpgrade")?.name);
        Assert.Null(GameObject.FindWithTag("ChestUpgrade"));
    }

    [Fact]
    public void TurtleSelectUpgradeButtonBelowLevelThreeStartsTheFightInstead()
    {
        // On level 2 the upgrade button leads to the fight instead of the gear view, so
        // GameplayItems must be provided first.
        TurtleSelectScreen screen = GoToTurtleSelect(2);
        ProvideGameplayItems();

        screen.GoToUpgradeScreen();
        EngineLoop.RunSeconds(1f);

        Assert.False(Save.TutorialUpgradeScreen);
        Assert.True(Logged("RemotePackageManager: unload 'TurtleSelect'"));
        Assert.True(GameObject.Find("ScreenManager/Loading").activeSelf);
    }

    [Fact]
    public void TurtleSelectPlaySavesTheTurtleCountsTheTutorialsAndLoadsTheFight()
    {
        TurtleSelectScreen screen = GoToTurtleSelect(7, null,
            (LevelData.EnemyEnum.Easy_Varanon, ElementTypes.Elements.Sai), (LevelData.EnemyEnum.Med_Varanon, ElementTypes.Elements.Staff));
        ProvideGameplayItems();
        // Two left swipes go from Leonardo to Raphael to Donatello, index 2.
        Swipe(screen, -40);
        Swipe(screen, -40);

        screen.GoToNextScreen();
        EngineLoop.RunSeconds(1f);

        Assert.Equal(2, Screens.GetCurrentTurtle());
        Assert.Equal("Donatello", (string)Saved["lastSelectedTurtle"]);
        // Starting a level without upgrading raises the count from 0 to 1.
        Assert.Equal(1, Save.TutorialCurrentLevelsWithoutUpgrade);
        // Donatello's staff is what the second enemy is weak to: a match, so not counted as a start without one.
        Assert.Equal(0, Save.TutorialDidNotMatchElement);
        Assert.Contains(DeltaDNA.SDK.RecordedEvents, e => e.Name == "uiInteraction" && e.Parameters.Values.Contains("Gameplay"));
        Assert.True(Logged("RemotePackageManager: unload 'TurtleSelect'"));
    }
}

public class GearSelectTests : SelectTest
{
    /// <summary>
    /// Sets the currency and runs any extra setup before the screen loads, then opens the gear view
    /// and waits for it.
    /// </summary>
    GearSelectScreen OpenGearView(int level, int currency, Action beforeGoing = null)
    {
        TurtleSelectScreen screen = GoToTurtleSelect(level, () =>
        {
            Save.Zemulaks = currency;
            beforeGoing?.Invoke();
        });
        screen.GoToUpgradeScreen();
        EngineLoop.RunSeconds(1f);
        return Object.FindObjectOfType<GearSelectScreen>();
    }

    /// <summary>
    /// Reads the cost label of an upgrade row: 0 shield, 1 punch, 2 kick.
    /// </summary>
    static string Cost(GearSelectScreen gear, int row) => Text(gear, "WorldCanvas/Row" + row + "/UpgradeButton/Cost");

    [Fact]
    public void GearSelectBuyingALevelAsksThenChargesSavesReportsAndShowsTheGear()
    {
        // Marking the upgrade-screen tutorial as seen keeps its tutorial from opening over the
        // gear view.
        GearSelectScreen gear = OpenGearView(4, 300, () => { Save.TutorialUpgradeScreen = true; });
        Assert.Equal(new[] { "100", "100", "100" }, Enumerable.Range(0, 3).Select(r => Cost(gear, r)));
        // The punch row shows the next level's gain: 12 - 10 gives "+2".
        Assert.Equal("+2", Text(gear, "WorldCanvas/Row1/UpgradeNumber"));

        // Buying opens a confirmation first; nothing is charged until it is confirmed.
        gear.UpgradedGear("punch");
        EngineLoop.RunSeconds(0.5f);
        ConfirmPopup confirm = Object.FindObjectOfType<ConfirmPopup>();
        Assert.Equal("100", Text(confirm, "Canvas/Cost"));
        Assert.Equal(300, Save.Zemulaks);

        confirm.ConfirmClicked();
        EngineLoop.RunSeconds(0.5f);
        Assert.False(confirm.gameObject.activeSelf);
        Assert.Equal(200, Save.Zemulaks);
        // The first three numbers in the saved Leonardo array are the shield, punch and kick
        // levels, and only punch went up.
        Assert.Equal(new[] { 0, 1, 0 }, Saved["Leonardo"].Take(3).Select(t => (int)t));
        Assert.Equal(200, (int)Saved["zemulaks"]);
        DeltaDNA.RecordedEvent transaction = DeltaDNA.SDK.RecordedEvents.Single(e => e.Name == "transaction");
        var spent = (Dictionary<string, object>)((Dictionary<string, object>)transaction.Parameters["productsSpent"])["virtualCurrency"];
        var received = (Dictionary<string, object>)((Dictionary<string, object>)transaction.Parameters["productsReceived"])["item"];
        Assert.Equal(100, spent["amount"]);
        Assert.Equal("Leonardo Upgrade Punch 0", received["name"]);
        // The next punch level costs 250 against 100 for the first.
        Assert.Equal("250", Cost(gear, 1));
        Assert.True(Played("sfx_upgrade"));
        Assert.Equal("200", Text(gear.transform.parent, "UpgradeCanvas/CoinAmountButton/Text"));
        // The turtle now wears its first arm piece; the other pieces stay hidden.
        Assert.True(GameObject.Find("L_Model/Board/Rig/L_ArmUpgrade_1_A") != null);
        Assert.Null(GameObject.FindWithTag("ChestUpgrade"));

        Screens.ShowPopup("Equip");
        EngineLoop.RunSeconds(0.5f);
        EquipPopup equip = Object.FindObjectOfType<EquipPopup>();
        Assert.Equal(Save.GetLocalizedText("leonardo_punch_upgrade_2"), Text(equip, "Canvas/Name"));
        // The popup copies the gear prefab, and the name shows two clones.
        Assert.Equal("LeonardoGlove(Clone)(Clone)", equip.transform.Find("GearPosition").GetChild(0).name);
    }

    [Fact]
    public void GearSelectWithoutEnoughCurrencyOpensTheStoreAndAMaxedGearHasNoBuyButton()
    {
        GearSelectScreen gear = OpenGearView(4, 50, () =>
        {
            Save.TutorialUpgradeScreen = true;
            // Four shield upgrades take the shield to its last level, so its row shows no buy
            // button.
            for (int i = 0; i < 4; i++) Save.UpgradeGearLevels("Leonardo", 0);
        });
        Assert.False(Active(gear, "WorldCanvas/Row0/UpgradeButton"));
        Assert.True(Active(gear, "WorldCanvas/Row2/UpgradeButton"));

        // Kick costs 100 against the 50 held, so the store opens and no confirmation appears.
        gear.UpgradedGear("kick");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Screens.NotEnoughZemulaks);
        Assert.True(GameObject.Find("ScreenManager/IAP").activeSelf);
        Assert.Equal(50, Save.Zemulaks);
        Assert.Null(Object.FindObjectOfType<ConfirmPopup>());
    }

    [Fact]
    public void GearSelectAfterLevelSixSuggestsBuyingCurrencyToAPlayerWhoNeverBought()
    {
        // Level 8 with no currency, for a player who never bought, shows contextual tutorial 3,
        // and the upgrade and purchase flags are set.
        GearSelectScreen gear = OpenGearView(8, 0);
        Assert.True(Save.TutorialUpgradeScreen);
        Assert.True(Save.TutorialDidPurchaseZemulaks);
        Assert.Equal(3, Screens.CurrentContextualTutorial);
        Assert.True(GameObject.Find("ScreenManager/ContextualTip").activeSelf);
    }
}

public class ModifierSelectTests : SelectTest
{
    static Transform Entry(Transform list, int child) => list.GetChild(child);
    /// <summary>
    /// An entry counts as chosen when its button is enabled; the tests expect only the centred
    /// entry to be enabled.
    /// </summary>
    static bool Clickable(Transform list, int child) => Entry(list, child).GetComponent<Button>().enabled;

    /// <summary>A finger dragging the hack list: the scroll view moves the contents by dx, then the finger lifts.</summary>
    static void Drag(ModifierSelectScreen screen, Transform list, float dx)
    {
        screen.OnBeginDrag(null);
        list.localPosition += new Vector3(dx, 0, 0);
        screen.OnDrag(null);
        EngineLoop.RunSeconds(0.3f);
        screen.OnDragEnd(null);
    }

    [Fact]
    public void ModifierSelectFromResultsOffersTheHacksOfTheLevelsTilesAndTheChosenOneGoesOnToTheFight()
    {
        TurtleSelectScreen select = GoToTurtleSelect(9, () =>
        {
            // The level's tile names start with "Punch" and "Kick", so only those hacks and the
            // ones the level always offers are in the list.
            Level.Tiles = new[] { "Punch_Leo", "Kick_Raph" }.Select(n =>
            {
                Tile t = Asset(n).AddComponent<Tile>();
                t.TileName = n;
                return t;
            }).ToArray();
            Level.UsesSupportCharacters = false;
        });
        // Block and Support hacks are also given, so the test shows that hacks not in the level
        // are left out.
        ProvideGameplayItems("Punch", "Block", "Kick", "Special", "Support");
        select.GoToNextScreen();
        // LoadGameplay finds the screens and popups, then stops at GameplayManager.Init: the fight is absent here.
        EngineLoop.RunSeconds(6f);

        GameObject items = GameObject.Find("GameplayItems(Clone)");
        // The results screen's hack button opens the hack list.
        Click(items.transform.Find("Screens/Results").GetComponent<ResultsScreen>().ModiferButtonSelected);
        EngineLoop.RunFrame();

        ModifierSelectScreen screen = Object.FindObjectOfType<ModifierSelectScreen>();
        Assert.NotNull(screen);
        Transform list = screen.transform.Find("Canvas/List/Contents");
        // A padding copy at each end around Punch, Kick and Special (Block and Support are not in the level).
        Assert.Equal(new[] { "HackItemPunch(Clone)", "HackItemPunch(Clone)", "HackItemKick(Clone)", "HackItemSpecial(Clone)", "HackItemSupport(Clone)" },
            Enumerable.Range(0, list.childCount).Select(i => Entry(list, i).name));
        // Entries sit 500 apart, so a contents x of -500 centres entry 1 and -1000 centres entry
        // 2.
        Assert.Equal(new[] { 0f, 500f, 1000f, 1500f, 2000f }, Enumerable.Range(0, 5).Select(i => Entry(list, i).localPosition.x));
        Assert.Equal(new[] { false, true, false, false, false }, Enumerable.Range(0, 5).Select(i => Clickable(list, i)));
        // The Special entry is locked: its name is hidden and the description gives the unlock
        // level.
        Assert.Equal("???", Text(Entry(list, 3), "HackName"));
        Assert.Equal("Unlocks at level 8", Text(Entry(list, 3), "HackDescription"));

        // A drag of -150 snaps forward one entry to x -1000, which makes Kick (entry 2) the only
        // clickable entry.
        Drag(screen, list, -150);
        Assert.Equal(-1000f, list.localPosition.x);
        Assert.Equal(new[] { false, false, true, false, false }, Enumerable.Range(0, 5).Select(i => Clickable(list, i)));
        // One more step centres Special, which is locked and so not clickable.
        Drag(screen, list, -150);
        Assert.False(Clickable(list, 3));
        // Past the last entry the list wraps round to the first.
        Drag(screen, list, -150);
        // A step past the last real entry wraps back to x -500 with entry 1 centred.
        Assert.Equal(-500f, list.localPosition.x);
        Assert.True(Clickable(list, 1));
        // One more step brings Kick back to the centre before its button is clicked.
        Drag(screen, list, -150);

        Click(Entry(list, 2).GetComponent<Button>().onClick.Invoke);
        // Choosing a hack closes the list and shows the gameplay screen.
        Assert.Equal("Kick", Screens.CurrentHack.Name);
        Assert.False(screen.gameObject.activeSelf);
        Assert.True(items.transform.Find("Screens/Gameplay").gameObject.activeSelf);
    }

    [Fact]
    public void ModifierSelectStartsWithTheFirstShownEntryClickableWhenTheLevelLacksTheFirstHack()
    {
        TurtleSelectScreen select = GoToTurtleSelect(9, () =>
        {
            Tile t = Asset("Kick_Raph").AddComponent<Tile>();
            t.TileName = "Kick_Raph";
            Level.Tiles = new[] { t };
            Level.UsesSupportCharacters = false;
        });
        ProvideGameplayItems("Punch", "Kick", "Special");
        select.GoToNextScreen();
        EngineLoop.RunSeconds(6f);
        Click(GameObject.Find("GameplayItems(Clone)").transform.Find("Screens/Results").GetComponent<ResultsScreen>().ModiferButtonSelected);
        EngineLoop.RunFrame();

        Transform list = Object.FindObjectOfType<ModifierSelectScreen>().transform.Find("Canvas/List/Contents");
        Assert.Equal("HackItemKick(Clone)", Entry(list, 1).name);
        // Without a Punch tile the list starts at Kick, and entry 1 is still the clickable one at
        // the start.
        Assert.Equal(new[] { false, true, false, false }, Enumerable.Range(0, 4).Select(i => Clickable(list, i)));
    }
}

public class LoadingTests : SelectTest
{
    /// <summary>
    /// Loading is found through its parent, because Find by path only sees active objects.
    /// </summary>
    static LoadingScreen Loading => GameObject.Find("ScreenManager").transform.Find("Loading").GetComponent<LoadingScreen>();

    [Fact]
    public void LoadingShowsARandomTipWhileTurtleSelectLoads()
    {
        BootFirstScene();
        ProvideLevel(3, (LevelData.EnemyEnum.Easy_Varanon, ElementTypes.Elements.Sai));
        ProvideTurtleSelect();
        Screens.LastLevelSelected = 3;
        Screens.GoToScreen("TurtleSelect");
        // At 0.4 s the level is still loading, so the loading screen is showing.
        EngineLoop.RunSeconds(0.4f);

        LoadingScreen loading = Loading;
        Assert.True(loading.gameObject.activeSelf);
        Assert.True(Active(loading, "Normal"));
        Assert.False(Active(loading, "Boss"));
        // The tip is one of the 26 localized loading tips, chosen at random.
        Assert.Contains(Text(loading, "Normal/Canvas/TipItems/TipBody"), Enumerable.Range(0, 26).Select(i => Save.GetLocalizedText("loading_tips_" + i)));
        Assert.False(Active(loading, "Normal/Canvas/ContinueButton"));
        Assert.True(Active(loading, "Normal/Canvas/LoadingItems"));
        // The loading screen holds the button lock and lets go when it closes.
        Assert.True(Save.IsButtonPressed());

        EngineLoop.RunSeconds(4f);
        Assert.False(loading.gameObject.activeSelf);
        Assert.False(Save.IsButtonPressed());
    }

    [Fact]
    public void LoadingABossFightShowsItsBriefingAndContinueStartsTheCountdown()
    {
        TurtleSelectScreen select = GoToTurtleSelect(12, () =>
        {
            Tile boss = Asset("Boss_Mozar").AddComponent<Tile>();
            // An unlock-type boss tile picks the boss briefing with its matching instruction.
            boss.TileType = new BossTileType { BossFightType = BossTileType.BossType.Unlock };
            Level.BossLevel = true;
            Level.BossTile = new[] { boss };
        });
        ProvideGameplayItems();
        select.GoToNextScreen();
        EngineLoop.RunSeconds(0.6f);

        LoadingScreen loading = Loading;
        Assert.True(Active(loading, "Boss"));
        Assert.False(Active(loading, "Normal"));
        Assert.Equal(Save.GetLocalizedText("boss_level"), Text(loading, "Boss/Canvas/Title"));
        Assert.Equal(Save.GetLocalizedText("tutorial_mozar"), Text(loading, "Boss/Canvas/Instruction"));
        // Of the eight instruction pictures only index 5 is active, the one for this boss type.
        Assert.Equal(new[] { false, false, false, false, false, true, false, false },
            Enumerable.Range(0, 8).Select(i => Active(loading, "Boss/Canvas/FugitoudInstruction_Type_02_0" + i)));
        Assert.False(Active(loading, "Boss/Canvas/ContinueButton"));
        // The briefing's character is still until loading ends, when its animator is turned on.
        Assert.False(loading.transform.Find("Boss/Fugitoid").GetComponent<Animator>().enabled);

        // LoadGameplay finds the fight's popups, then stops at GameplayManager.Init: the fight is absent here.
        EngineLoop.RunSeconds(6f);
        Screens.ShowPopup("ConfirmExit");
        EngineLoop.RunSeconds(0.3f);
        GameObject items = GameObject.Find("GameplayItems(Clone)");
        Assert.True(items.transform.Find("Popups/ConfirmExit").gameObject.activeSelf);
        Screens.ClosePopup();
        EngineLoop.RunSeconds(0.3f);
        Assert.False(items.transform.Find("Popups/ConfirmExit").gameObject.activeSelf);

        // What GameplayManager does once its intro is ready.
        Screens.ActivateLoadingScreen(false);
        Assert.True(Active(loading, "Boss/Canvas/ContinueButton"));
        Assert.False(Active(loading, "Boss/Canvas/LoadingItems"));
        Assert.True(loading.transform.Find("Boss/Fugitoid").GetComponent<Animator>().enabled);
        Assert.False(Save.IsButtonPressed());

        // Continue closes the loading screen, plays the camera sound and logs a UI event.
        loading.ContinueButtonClicked();
        EngineLoop.RunSeconds(0.5f);
        Assert.False(loading.gameObject.activeSelf);
        Assert.True(Played("sfx_camera_effect_in"));
        Assert.Contains(DeltaDNA.SDK.RecordedEvents, e => e.Name == "uiInteraction" && e.Parameters.Values.Contains("Loading Screen"));
    }
}

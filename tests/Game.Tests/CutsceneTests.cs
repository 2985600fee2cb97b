using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Cutscenes as their three callers start them: the first one from the title, a level's opening one from turtle
/// select, a level's closing one from the results. The menu package "Gameplay" holds the cutscene screen with its
/// subtitle box; a cutscene prefab holds one page per panel, each with its panel image.
/// </summary>
public class CutsceneTests : SelectTest
{
    /// <summary>The menu package: level select, planet surface (their content is the map tests'), the cutscene screen.</summary>
    static void ProvideMenu()
    {
        var root = new GameObject("Gameplay");
        root.SetActive(false);
        foreach (string screen in new[] { "Screens/LevelSelect", "Screens/PlanetSurface", "Popups/FreeZemulaks", "Popups/ToBeContinued" })
            Node(root, screen, false);
        GameObject cutscenes = Node(root, "Screens/Cutscene", false);
        cutscenes.AddComponent<CutsceneScreen>();
        // The subtitle box: UI objects, each with its RectTransform.
        foreach (string ui in new[] { "CCBox", "CCBox/Scroll", "CCBox/Scroll/Text" })
            Node(cutscenes, ui).AddComponent<RectTransform>();
        Node(cutscenes, "CCBox").AddComponent<Image>();
        Node(cutscenes, "CCBox/Scroll").AddComponent<ScrollRect>();
        Node(cutscenes, "CCBox/Scroll/Text").AddComponent<TextMeshProUGUI>();
        RemotePackageManager.Provide("Gameplay", root);
    }

    static CutsceneScreen Screen => Object.FindObjectOfType<CutsceneScreen>();
    static GameObject Menu(string screen) => GameObject.Find("Gameplay(Clone)").transform.Find("Screens/" + screen).gameObject;
    // A voice line, whatever the language prefix before its name.
    static bool Voiced(string line) => Logged(line + "' (");
    static int Count(string text) => UnityEngine.Debug.Lines.Count(l => l.Contains(text));

    [Fact]
    public void CutsceneFirstOnePlaysItsPanelsWithTheirVoicesThenGoesToLevelSelectOnce()
    {
        BootFirstScene();
        ProvideMenu();
        Set(Save, "firstCutScene", CutscenePrefab("FirstCutscene", new[] { "leo:intro_a" }, new[] { "raph:intro_b", "leo:intro_c" }));
        using var server = TitleTest.Cdn();

        // A first run downloads the content; the purchase notice it opens is closed while the download runs.
        Object.FindObjectOfType<StartScreen>().PlayButtonClicked();
        EngineLoop.RunSeconds(2f);
        Screens.ClosePopup();
        Assert.True(EngineLoop.RunUntil(() => Screen != null, 15f));
        EngineLoop.RunSeconds(1f);
        CutsceneScreen screen = Screen;
        Assert.NotNull(screen.transform.Find("FirstCutscene(Clone)"));
        Assert.True(Voiced("intro_a"));
        Assert.False(Voiced("intro_b"));
        // English plays without subtitles.
        Assert.False(screen.GetCCBox().gameObject.activeSelf);

        EngineLoop.RunSeconds(1.5f);
        Assert.True(Played("sfx_results_swoosh"));
        Assert.True(Voiced("intro_b") && Voiced("intro_c"));
        Assert.True(Save.PlayFirstCutscene);

        EngineLoop.RunSeconds(1.5f);
        Assert.False(Save.PlayFirstCutscene);
        Assert.False((bool)Saved["playFirstCutscene"]);
        Assert.False(screen.gameObject.activeSelf);
        Assert.True(Menu("LevelSelect").activeSelf);
        Assert.True(AudioController.IsPlaying("music_level_select_screen_loop"));
    }

    [Fact]
    public void CutsceneTapsSkipToTheNextPanelButNotPastTheLastAndTheOpeningOneLeadsToTheFight()
    {
        TurtleSelectScreen select = GoToTurtleSelect(7, () =>
            Level.StartCutscene = CutscenePrefab("Opening", new[] { "leo:open_a" }, new[] { "leo:open_b" }, new[] { "leo:open_c" }));
        ProvideMenu();
        ProvideGameplayItems();

        select.GoToNextScreen();
        EngineLoop.RunSeconds(2f);
        Assert.Contains(DeltaDNA.SDK.RecordedEvents, e => e.Name == "uiInteraction" && e.Parameters.Values.Contains("Cutscene"));
        CutsceneScreen screen = Screen;
        Assert.True(Voiced("open_a"));
        Assert.False(Voiced("open_b"));

        screen.ScreenTapped();
        EngineLoop.RunFrames(2);
        Assert.True(Voiced("open_b"));
        screen.ScreenTapped();
        EngineLoop.RunFrames(2);
        Assert.True(Voiced("open_c"));
        int swooshes = Count("play 'sfx_results_swoosh'");
        screen.ScreenTapped();
        EngineLoop.RunFrames(2);
        Assert.Equal(swooshes, Count("play 'sfx_results_swoosh'"));
        Assert.False(Logged("Exception"));

        // The fight's load leaves the menu scene, the cutscene screen with it.
        EngineLoop.RunSeconds(2f);
        Assert.True(screen == null);
        Assert.True(Save.PlayFirstCutscene);
        Assert.True(GameObject.Find("ScreenManager/Loading").activeSelf);
        EngineLoop.RunSeconds(3f);
        Assert.True(Logged("Loading environment"));
    }

    [Fact]
    public void CutsceneATapOnTheLastPanelOfOneWithAFrameBesideItsPagesLetsItEnd()
    {
        TurtleSelectScreen select = GoToTurtleSelect(7, () =>
            Node(Level.StartCutscene = CutscenePrefab("Opening", new[] { "leo:open_a" }, new[] { "leo:open_b" }), "Frame"));
        ProvideMenu();
        ProvideGameplayItems();

        select.GoToNextScreen();
        EngineLoop.RunSeconds(2f);
        Screen.ScreenTapped();
        EngineLoop.RunFrames(2);
        Screen.ScreenTapped();
        EngineLoop.RunSeconds(5f);
        Assert.False(Logged("Exception"));
        Assert.True(Logged("Loading environment"));
    }

    [Fact]
    public void CutsceneClosingOneShowsSubtitlesWithTheSpeakerOutsideEnglishThenGoesToTheMap()
    {
        Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", "French");
        BootFirstScene();
        Assert.Equal("french", Save.Language);
        ProvideMenu();

        // What ResultsScreen.LevelSelectButtonSelected does after a won level that has a closing cutscene.
        Screens.LastScreen = "Results";
        Screens.Cutscene = CutscenePrefab("Closing", new[] { "leo:end_a", "leo:end_b", "raph:end_c" }, new[] { "raph:end_d" });
        Screens.GoToScreen("Cutscene");
        EngineLoop.RunSeconds(2.5f);

        Transform box = Screen.GetCCBox();
        Assert.True(box.gameObject.activeSelf);
        Assert.Equal("Panel", box.parent.name);
        Assert.Equal("Page0", box.parent.parent.name);
        Assert.Equal("leo: end_a end_b raph: end_c ", box.Find("Scroll/Text").GetComponent<TextMeshProUGUI>().text);

        EngineLoop.RunSeconds(1.5f);
        Assert.Equal("Page1", box.parent.parent.name);
        Assert.Equal("raph: end_d ", box.Find("Scroll/Text").GetComponent<TextMeshProUGUI>().text);

        EngineLoop.RunSeconds(4f);
        Assert.False(Screen != null);
        Assert.True(Menu("PlanetSurface").activeSelf);
        Assert.True(AudioController.IsPlaying("music_level_select_screen_loop"));
    }
}

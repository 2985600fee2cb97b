/*
 * Drives the map screens end to end on the engine loop. Each test boots the first scene and
 * registers hand-built hierarchies as remote packages under the names the screens load. It then
 * enters a screen with GoTo and feeds touches and key presses one frame at a time. Finally it
 * checks which screens are active, the save and ScreenManager fields, camera and ring transforms,
 * logged audio lines and recorded UI events. MapTest holds the shared helpers and content
 * builders; LevelSelectTests covers the planet ring and PlanetSurfaceTests a planet's level map.
 * Save and ScreenManager values are set before the screen is entered, because the assertions
 * expect the screen to act on them as it shows.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The map: the planet ring (LevelSelectScreen) and a planet's level map (PlanetSurfaceScreen). The menu package
/// "Gameplay" and the surface packages are art; each test builds what they hold and provides it to the package stand-in.
/// The ring's camera looks along +z from z -10 at the front planet (z -3, the screen centre); a surface's levels stand in
/// a row in front of its camera, 7 units above the camera's eye line, where the curved map draws them on the eye line.
/// </summary>
public abstract class MapTest : GameTest
{
    /// <summary>
    /// The point Tap(Centre) uses to hit the front planet on the ring, or the surface level placed
    /// at levelAtCentre.
    /// </summary>
    protected static readonly Vector2 Centre = new Vector2(640, 360);
    /// <summary>
    /// SurfacePackage adds 7 to this, so every level stands at y 12.3.
    /// </summary>
    protected const float SurfaceCameraY = 5.3f;

    /// <summary>
    /// These are read through Instance on each use rather than cached, so a test never holds a
    /// singleton from an earlier boot.
    /// </summary>
    protected static ScreenManager Screens => ScreenManager.Instance;
    protected static SaveController Save => SaveController.Instance;
    // The screens once shown (a hidden one is not found by FindObjectOfType).
    LevelSelectScreen ring;
    PlanetSurfaceScreen surface;
    /// <summary>
    /// A found screen is written back into the field. When the screen is hidden, the cached field
    /// is returned instead, so Ring still answers activeInHierarchy checks after flying to a
    /// surface (and Surface does after going back).
    /// </summary>
    protected LevelSelectScreen Ring => ring = Object.FindObjectOfType<LevelSelectScreen>() ?? ring;
    protected PlanetSurfaceScreen Surface => surface = Object.FindObjectOfType<PlanetSurfaceScreen>() ?? surface;

    /// <summary>Boots the first scene and provides the menu package and planet 1's and 2's surfaces.</summary>
    protected void BootWithMapContent(int surfaceLevelAtCentre = 1)
    {
        // One second of running is enough here; the screens load their content later, from the
        // packages provided below.
        BootFirstScene(1f);
        RemotePackageManager.Provide("Gameplay", MenuPackage());
        // Planet 1's surface holds levels 1 to 12 and planet 2's holds 13 to 36. Both use the same
        // levelAtCentre offset, so with the default of 1, level 13 on planet 2 sits at x = 6 * (13
        // - 1) = 72.
        RemotePackageManager.Provide("VaranonSurface", SurfacePackage(1, 12, surfaceLevelAtCentre));
        RemotePackageManager.Provide("ZombieSurface", SurfacePackage(13, 36, surfaceLevelAtCentre));
    }

    /// <summary>Goes to the screen and runs until it shows, then for the given seconds (its camera settles in 1).</summary>
    protected void GoTo(string screen, float settle = 1.5f)
    {
        Screens.GoToScreen(screen);
        // The cast to Component gives both branches of the conditional one type. "LevelSelect"
        // waits for the ring and any other name waits for the surface, for up to 10 s of engine
        // time.
        Assert.True(EngineLoop.RunUntil(() => (screen == "LevelSelect" ? (Component)Ring : Surface) != null, 10f), screen + " never showed");
        EngineLoop.RunSeconds(settle);
    }

    /// <summary>
    /// Began and Ended arrive on two frames at the same point, so no movement falls between them.
    /// </summary>
    protected static void Tap(Vector2 at)
    {
        Input.SetTouches(new Touch { position = at, phase = TouchPhase.Began });
        EngineLoop.RunFrame();
        Input.SetTouches(new Touch { position = at, phase = TouchPhase.Ended });
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// The first Moved frame jumps straight to the target, and the next 19 frames hold there. With
    /// release false, a test can check positions mid-drag or move back before letting go.
    /// </summary>
    protected static void Drag(Vector2 from, Vector2 to, bool release = true)
    {
        Input.SetTouches(new Touch { position = from, phase = TouchPhase.Began });
        EngineLoop.RunFrame();
        for (int i = 0; i < 20; i++)
        {
            Input.SetTouches(new Touch { position = to, phase = TouchPhase.Moved });
            EngineLoop.RunFrame();
        }
        if (release) Release(to);
    }

    protected static void Release(Vector2 at)
    {
        Input.SetTouches(new Touch { position = at, phase = TouchPhase.Ended });
        EngineLoop.RunFrame();
    }

    protected static void Press(KeyCode key)
    {
        Input.SetKeyDown(key);
        EngineLoop.RunFrame();
    }

    /// <summary>
    /// Matches only logged lines of this exact form, so a partial audio name can also match a
    /// longer one.
    /// </summary>
    protected static bool Played(string audio) => Logged("AudioController: play '" + audio + "'");

    /// <summary>
    /// The static Equals compares the parameter values as objects, so a string parameter matches by
    /// value.
    /// </summary>
    protected static bool UiEvent(string name, string location) => DeltaDNA.SDK.RecordedEvents.Any(e =>
        e.Name == "uiInteraction" && Equals(e.Parameters["UIName"], name) && Equals(e.Parameters["UILocation"], location));

    // ---- the menu package "Gameplay": Screens/LevelSelect, Screens/PlanetSurface, Popups/FreeZemulaks, Popups/ToBeContinued

    static GameObject MenuPackage()
    {
        // The root is inactive, so the screens built under it do not run until a screen takes them
        // from the package.
        var root = new GameObject("Gameplay");
        root.SetActive(false);
        GameObject screens = Child(root, "Screens");
        // Both screens start inactive; GoTo waits for the requested one to become findable.
        BuildRing(Child(screens, "LevelSelect", false));
        BuildSurfaceScreen(Child(screens, "PlanetSurface", false), root);
        GameObject popups = Child(root, "Popups");
        // The popups are built inactive; the tests then expect FindObjectOfType to find them only
        // when the ring opens them.
        Child(popups, "FreeZemulaks", false).AddComponent<FreeZemulaksPopup>();
        Child(popups, "ToBeContinued", false).AddComponent<ToBeContinuedPopup>();
        return root;
    }

    static void BuildRing(GameObject screen)
    {
        var ring = screen.AddComponent<LevelSelectScreen>();
        // Starts hidden; the test on winning a planet's last level expects the ring to show it.
        Child(screen, "Canvas/Lock_Unlock", false);
        Set(ring, "ChooseDestinationText", Child(screen, "Canvas/PlanetSelect/ChooseDestination").AddComponent<TextMeshProUGUI>());
        // The camera starts at z -10, the same as the zoom-out point, looking toward the front
        // planet at z -3.
        Child(screen, "Scene/CameraHolder").transform.position = new Vector3(0, 0, -10);
        Child(screen, "Scene/CameraHolder/GyroscopeRotationPoint/Camera/Fade");
        Child(screen, "Scene/ZoomOutPoint").transform.position = new Vector3(0, 0, -10);
        Child(screen, "Scene/ZoomInPoint").transform.position = new Vector3(0, 0, -5);
        // One name text and one level text per planet, in planet order, wired into the screen's
        // private arrays.
        var names = new TextMeshPro[5];
        var levels = new TextMeshPro[5];
        for (int i = 0; i < 5; i++)
        {
            // Planet i comes to the front (z -3) when the ring is turned to its snap angle, -72 degrees a planet.
            GameObject planet = Child(screen, "Scene/RotationPoint/Planet_" + (i + 1));
            // Planet i sits at (0, 0, -3) rotated 72 * i degrees about x. Planet 2 (i = 1) is at
            // +72 degrees, so turning the ring to 288 (that is, -72) brings it back to (0, 0, -3)
            // in front of the camera.
            planet.transform.localPosition = Quaternion.Euler(72 * i, 0, 0) * new Vector3(0, 0, -3);
            // Gives the planet a collider that touches on the ring can hit.
            Child(planet, "Planet").AddComponent<SphereCollider>();
            Child(planet, "Planet/LevelCanvas/Planet_" + (i + 1));
            names[i] = Child(planet, "PlanetDescription/Name").AddComponent<TextMeshPro>();
            levels[i] = Child(planet, "PlanetDescription/Levels").AddComponent<TextMeshPro>();
            Child(planet, "PlanetDescription/Range").AddComponent<TextMeshPro>();
            Child(planet, "PlanetDescription/LockIcon");
            // Highlights start off; the turning test expects only the front planet's highlight to
            // be on.
            Child(planet, "PlanetHighlight", false);
        }
        Set(ring, "PlanetNameText", names);
        Set(ring, "Level", levels);
    }

    static void BuildSurfaceScreen(GameObject screen, GameObject package)
    {
        var surface = screen.AddComponent<PlanetSurfaceScreen>();
        Child(screen, "Camera/Fade");
        Child(screen, "Camera").AddComponent<PlanetSpinCameraController>();
        GameObject shadow = Child(screen, "FugitoidShipShadow");
        var ship = Child(screen, "ShipFugitoid/Model").AddComponent<MapSpaceShip>();
        Set(ship, "Shadow", Child(shadow, "Blob").transform);
        Child(screen, "FugitoidShipMapLocator").AddComponent<ParticleSystem>();
        // Indexed by planet: planet 1 gets -20 and -5, the drag limits the scrolling test expects.
        Set(surface, "MinSurfaceMovementClamp", new[] { -20, -40, -60, -80, -100 });
        Set(surface, "MaxSurfaceMovementClamp", new[] { -5, 5, 15, 25, 35 });
        // Index 0 marks a played level and index 1 a locked one; the tests check the sprite names.
        Set(surface, "LevelSprites", new[] { new Sprite { name = "Played" }, new Sprite { name = "Locked" } });
        Set(surface, "SelectionParticle", Child(package, "SelectionParticle", false));
        // The ship's offset and turn at a level; the last-level test expects the 90 degree y
        // rotation on the ship.
        Set(surface, "SpaceShipPosition", new Vector3(0, 1, 0));
        Set(surface, "SpaceShipShadowPosition", new Vector3(0, 0.1f, 0));
        Set(surface, "SpaceShipRotation", new Vector3(0, 90, 0));
    }

    // ---- a surface package: LevelCanvas/<level>/WorldLevelButton with the icon (child 0, "Image"), the played mark
    // (child 1) and the boss lock mark (child 2); the given level sits at the screen centre, the others 6 units apart.
    // The canvas holds all the planet's levels, so it has no child for a level past them.

    static GameObject SurfacePackage(int first, int last, int levelAtCentre)
    {
        // Tests find the instance as "Surface(Clone)" under the surface screen, so the root name
        // must stay "Surface".
        var root = new GameObject("Surface");
        GameObject canvas = Child(root, "LevelCanvas");
        canvas.holdsAllChildren = true;
        for (int n = first; n <= last; n++)
        {
            GameObject level = Child(canvas, n.ToString());
            level.AddComponent<RectTransform>();
            // x is 6 * (n - levelAtCentre). With levelAtCentre 3, level 3 is at x 0, level 4 at 6
            // and level 1 at -12.
            level.transform.position = new Vector3(6 * (n - levelAtCentre), SurfaceCameraY + 7, 0);
            GameObject button = Child(level, "WorldLevelButton");
            button.AddComponent<Button>().enabled = false;
            // Child order matters: tests read the icon as child 0, the played mark as child 1 and
            // the boss lock as child 2.
            Child(button, "Image").AddComponent<Image>();
            Child(button, "Played", false);
            Child(button, "BossLock", false);
        }
        Child(root, "TouchableButtons");
        return root;
    }

    /// <summary>
    /// Walks the slash path through the direct children, reusing one of the same name and creating
    /// any that are missing. Only the last object's active state is set, and it is set even when
    /// that object already existed.
    /// </summary>
    protected static GameObject Child(GameObject parent, string path, bool active = true)
    {
        Transform t = parent.transform;
        foreach (string part in path.Split('/'))
        {
            Transform next = t.Cast<Transform>().FirstOrDefault(c => c.name == part);
            if (next == null)
            {
                var go = new GameObject(part);
                go.transform.SetParent(t, false);
                next = go.transform;
            }
            t = next;
        }
        t.gameObject.SetActive(active);
        return t.gameObject;
    }

    /// <summary>
    /// The path is relative to the screen's own transform.
    /// </summary>
    protected static Transform Under(Component screen, string path) => screen.transform.Find(path);

    protected static int Count(string text) => UnityEngine.Debug.Lines.Count(l => l.Contains(text));
}


public class LevelSelectTests : MapTest
{
    /// <summary>
    /// Taps in the lower band turn the ring forward (to planet 2, angle 288). Taps in the upper
    /// band turn it back, wrapping from planet 1 to planet 5 at 72.
    /// </summary>
    static readonly Vector2 UpperBand = new Vector2(100, 500), LowerBand = new Vector2(100, 200);

    GameObject Planet(int n, string part = null) => Under(Ring, "Scene/RotationPoint/Planet_" + n + (part == null ? "" : "/" + part)).gameObject;

    // The ring's turn, in the snap angles the screen keeps per planet.
    void AssertRingAt(float x, float y = 0, float z = 0)
    {
        // Comparing by Quaternion.Angle within 0.1 degree lets 288 and -72 match the same turn.
        Quaternion actual = Under(Ring, "Scene/RotationPoint").localRotation;
        Assert.True(Quaternion.Angle(Quaternion.Euler(x, y, z), actual) < 0.1f, "ring at " + actual.eulerAngles);
    }

    [Fact]
    public void TappingTheFrontPlanetFliesToItsSurface()
    {
        BootWithMapContent();
        GoTo("LevelSelect");
        // Planet 1 is the front planet after boot, so a tap at the centre hits it.
        Tap(Centre);
        EngineLoop.RunSeconds(2f);

        Assert.Equal(1, Screens.CurrentPlanet);
        Assert.True(Surface.gameObject.activeInHierarchy);
        Assert.False(Ring.gameObject.activeInHierarchy);
        Assert.True(Logged("RemotePackageManager: load 'VaranonSurface'"));
        Assert.True(UiEvent("Varanon", "Choose Destination Screen"));
        Assert.True(Save.TutorialPlanetSelect);
    }

    [Fact]
    public void PlanetsUnlockAtLevels13_37_61_And73()
    {
        BootWithMapContent();
        GoTo("LevelSelect");
        // Each pair gives a highest unlocked level and how many planets should be open: 12 opens
        // only planet 1, while 13 opens planet 2. For highest 37 and open 3, planets 4 and 5 must
        // show their lock icon.
        foreach ((int highest, int open) in new[] { (12, 1), (13, 2), (37, 3), (61, 4), (73, 5) })
        {
            Save.HighestUnlockedLevel = highest;
            // No frames run between entering and asserting, so the lock icons are expected to
            // update as the screen is entered.
            Screens.GoToScreen("LevelSelect");
            for (int n = 1; n <= 5; n++)
                Assert.True(n > open == Planet(n, "PlanetDescription/LockIcon").activeSelf, "highest " + highest + ", planet " + n);
        }
    }

    [Fact]
    public void TapsAndDragsTurnTheRingOnePlanetAndSnapIt()
    {
        BootWithMapContent();
        GoTo("LevelSelect");

        // A tap in the lower band turns the ring forward to planet 2, which is locked and cannot be opened.
        Tap(LowerBand);
        EngineLoop.RunSeconds(1f);
        AssertRingAt(288);
        // The new front planet is expected at scale 2, with only its description and highlight
        // showing.
        Assert.Equal(2f, Planet(2).transform.localScale.x, 3);
        Assert.True(Planet(2, "PlanetDescription").activeSelf && Planet(2, "PlanetHighlight").activeSelf);
        Assert.False(Planet(1, "PlanetDescription").activeSelf || Planet(1, "PlanetHighlight").activeSelf);
        EngineLoop.RunSeconds(1f);
        // The lock sound and the voice line are expected only after the extra second.
        Assert.True(Played("sfx_build_lock") && Played("vo_fugitoid_level_select_1"));
        Tap(Centre);
        EngineLoop.RunSeconds(1f);
        Assert.True(Ring.gameObject.activeInHierarchy);
        // A tap on the locked front planet keeps the ring up and opens no level select.
        Assert.False(Logged("ShowLevelSelect"));

        // A drag of more than 100 px upwards turns it back; taps in the top or bottom eighth of the screen do nothing.
        Drag(new Vector2(100, 300), new Vector2(100, 450));
        EngineLoop.RunSeconds(1f);
        AssertRingAt(0);
        Tap(new Vector2(100, 700));
        Tap(new Vector2(100, 40));
        EngineLoop.RunSeconds(1f);
        AssertRingAt(0);

        // Backwards from planet 1 wraps round to planet 5.
        Tap(UpperBand);
        EngineLoop.RunSeconds(1f);
        AssertRingAt(72);
        Assert.True(Planet(5, "PlanetDescription").activeSelf);
    }

    [Fact]
    public void WinningAPlanetsLastLevelRevealsTheNextPlanetOnce()
    {
        BootWithMapContent();
        // Level 12 is planet 1's last, and highest 13 is the first level of planet 2. The longer
        // settle gives the reveal time to finish.
        Save.HighestUnlockedLevel = 13;
        Screens.LastLevelSelected = 12;
        GoTo("LevelSelect", 4f);

        Assert.False(Planet(2, "PlanetDescription/LockIcon").activeSelf);
        AssertRingAt(288);
        Assert.True(Under(Ring, "Canvas/Lock_Unlock").gameObject.activeSelf);
        Assert.True(Played("sfx_location_unlock") && Played("vo_fugitoid_level_select_1"));
        // The reveal is expected to move the last selected level on to 13.
        Assert.Equal(13, Screens.LastLevelSelected);

        Screens.GoToScreen("LevelSelect");
        EngineLoop.RunSeconds(3f);
        // Entering the ring again must not play the unlock sound a second time.
        Assert.Equal(1, Count("play 'sfx_location_unlock'"));
    }

    [Fact]
    public void AfterTheLastLevelTheToBeContinuedPopupShowsOnce()
    {
        BootWithMapContent();
        // 97 is past every level the ring's unlock table reaches.
        Save.HighestUnlockedLevel = 97;
        Save.NewLevelUnlocked = true;
        GoTo("LevelSelect");

        ToBeContinuedPopup popup = Object.FindObjectOfType<ToBeContinuedPopup>();
        Assert.NotNull(popup);
        // Showing the popup is expected to clear the new-level flag, which is why re-entering
        // shows no popup.
        Assert.False(Save.NewLevelUnlocked);
        popup.CloseButtonClicked();
        EngineLoop.RunSeconds(0.5f);
        Screens.GoToScreen("LevelSelect");
        EngineLoop.RunSeconds(0.5f);
        Assert.Null(Object.FindObjectOfType<ToBeContinuedPopup>());
    }

    [Fact]
    public void FreeCurrencyIsOfferedOnEntryAndHoldsTheRingUntilCollected()
    {
        BootWithMapContent();
        Save.FreeZemulaks = 50;
        GoTo("LevelSelect", 3f);

        FreeZemulaksPopup popup = Object.FindObjectOfType<FreeZemulaksPopup>();
        Assert.NotNull(popup);
        // While the popup is open, a tap on the front planet is expected to do nothing and the
        // greeting line is held back.
        Tap(Centre);
        EngineLoop.RunSeconds(1f);
        Assert.False(Logged("ShowLevelSelect"));
        Assert.False(Played("vo_fugitoid_level_select_0"));

        popup.CollectClicked();
        EngineLoop.RunSeconds(0.5f);
        // Collecting is expected to raise the currency balance, close the popup and then play the
        // held greeting.
        Assert.Equal(300, Save.Zemulaks);
        Assert.Null(Object.FindObjectOfType<FreeZemulaksPopup>());
        Assert.True(Played("vo_fugitoid_level_select_0"));
    }

    [Fact]
    public void EscapeAsksToLeaveAndTheMenuButtonOpensTheMenu()
    {
        BootWithMapContent();
        GoTo("LevelSelect");
        // Both objects are expected under the ScreenManager, found once before they change state.
        GameObject confirm = Screens.transform.Find("ConfirmBackExit").gameObject, menu = Screens.transform.Find("MainMenu").gameObject;

        Press(KeyCode.Escape);
        EngineLoop.RunSeconds(0.5f);
        Assert.True(confirm.activeSelf);
        Screens.ClosePopup();
        EngineLoop.RunSeconds(0.5f);
        Assert.False(confirm.activeSelf);

        Ring.ShowMainMenu();
        EngineLoop.RunSeconds(0.5f);
        Assert.True(menu.activeSelf);
        Assert.True(UiEvent("Options", "Choose Destination Screen"));
        // With the menu open, Escape must not open the leave confirmation.
        Press(KeyCode.Escape);
        EngineLoop.RunSeconds(0.5f);
        Assert.False(confirm.activeSelf);
    }
}

public class PlanetSurfaceTests : MapTest
{
    /// <summary>
    /// Levels are looked up in the instantiated surface package, by their number.
    /// </summary>
    Transform Level(int n) => Under(Surface, "Surface(Clone)/LevelCanvas/" + n);
    Transform Button(int n) => Level(n).Find("WorldLevelButton");
    Transform Camera => Under(Surface, "Camera");

    [Fact]
    public void TappingAnUnlockedLevelPicksItAndGoesToTurtleSelect()
    {
        BootWithMapContent(surfaceLevelAtCentre: 3);
        Save.HighestUnlockedLevel = 5;
        GoTo("PlanetSurface");
        // Level 3 is at the centre and unlocked because 3 is at most 5, so the tap picks it.
        Tap(Centre);

        Assert.Equal(3, Screens.LastLevelSelected);
        Assert.True(Save.TutorialLevelSelect);
        Assert.True(UiEvent("Level 3", "Varanon"));
        Assert.True(Played("sfx_level_select"));
        Assert.Equal(1f, Button(3).localScale.x, 3);
        // Loading the level's package may take a few frames, so this polls for up to 3 s.
        Assert.True(EngineLoop.RunUntil(() => Logged("RemotePackageManager: load 'Level_3'"), 3f));
    }

    [Fact]
    public void PressingALevelThenDraggingAwayAndBackPicksNothing()
    {
        BootWithMapContent(surfaceLevelAtCentre: 3);
        Save.HighestUnlockedLevel = 5;
        GoTo("PlanetSurface");

        // The finger moves 200 px away without lifting, then comes back to the same point before
        // release. A press that moved away must not count as a tap even when it ends where it
        // began.
        Drag(Centre, new Vector2(840, 360), release: false);
        Input.SetTouches(new Touch { position = Centre, phase = TouchPhase.Moved });
        EngineLoop.RunFrame();
        Release(Centre);

        // Level 1 is the value left from boot, so nothing was picked.
        Assert.Equal(1, Screens.LastLevelSelected);
        Assert.False(Played("sfx_level_select"));
        Assert.Equal(1f, Button(3).localScale.x, 3);
    }

    [Fact]
    public void APlanetsLastLevelCanBeTappedAndTheShipTakesTheSerializedRotation()
    {
        // Level 12 is both the centred and the highest unlocked level, where the ship waits.
        BootWithMapContent(surfaceLevelAtCentre: 12);
        Save.HighestUnlockedLevel = 12;
        GoTo("PlanetSurface");

        Transform ship = Level(12).Find("ShipFugitoid");
        Assert.True(ship.gameObject.activeInHierarchy);
        Assert.Equal(90f, ship.localEulerAngles.y, 1);
        Tap(Centre);
        Assert.Equal(12, Screens.LastLevelSelected);
    }

    [Fact]
    public void ALockedLevelFlashesWhenTappedAndNothingIsPicked()
    {
        BootWithMapContent(surfaceLevelAtCentre: 4);
        Save.HighestUnlockedLevel = 2;
        GoTo("PlanetSurface");
        Image icon = Button(4).Find("Image").GetComponent<Image>();

        Input.SetTouches(new Touch { position = Centre, phase = TouchPhase.Began });
        // Two frames after the press, the locked icon is expected to have faded.
        EngineLoop.RunFrames(2);
        Assert.True(icon.color.a < 1f);
        Release(Centre);
        // A second tap elsewhere ends the press; after a second the icon must be fully opaque
        // again.
        Tap(new Vector2(100, 100));
        EngineLoop.RunSeconds(1f);

        Assert.True(Played("sfx_lock_click"));
        Assert.Equal(1f, icon.color.a, 3);
        Assert.Equal(1, Screens.LastLevelSelected);
        Assert.False(Logged("LoadTurtleSelect"));
    }

    [Fact]
    public void LevelButtonsShowWhatIsPlayedAndWhatIsLockedAndTheShipWaitsAtTheHighestLevel()
    {
        BootWithMapContent();
        Save.HighestUnlockedLevel = 25;
        // Planet 2 holds levels 13 to 36; with highest 25, levels up to 25 count as played and
        // those after it as locked.
        Screens.CurrentPlanet = 2;
        GoTo("PlanetSurface");

        foreach (int n in new[] { 13, 23, 25 })
            Assert.True(Button(n).GetChild(0).GetComponent<Image>().sprite.name == "Played" && Button(n).GetChild(1).gameObject.activeSelf, "level " + n);
        foreach (int n in new[] { 26, 35 })
            Assert.True(Button(n).GetChild(0).GetComponent<Image>().sprite.name == "Locked" && !Button(n).GetChild(1).gameObject.activeSelf, "level " + n);
        // The boss levels keep their own icon: the beaten one (24) without a lock mark, the one ahead (36) with it.
        Assert.True(Button(24).GetChild(0).GetComponent<Image>().sprite == null && !Button(24).GetChild(2).gameObject.activeSelf);
        Assert.True(Button(36).GetChild(0).GetComponent<Image>().sprite == null && Button(36).GetChild(2).gameObject.activeSelf);

        Transform ship = Under(Surface, "Surface(Clone)/LevelCanvas/25/ShipFugitoid");
        Assert.True(ship.gameObject.activeInHierarchy && Level(25).Find("FugitoidShipShadow").gameObject.activeSelf);
        float bob = ship.Find("Model").localPosition.z;
        // The ship's model is expected to sit slightly above its rest position, within 0.0125.
        Assert.True(bob > 0 && bob <= 0.0125f, "the ship bobs: " + bob);
        Assert.True(Played("sfx_zombie_surface") && Played("sfx_ship_hover_loop"));
    }

    [Fact]
    public void DraggingScrollsTheMapWithinThePlanetsClamps()
    {
        BootWithMapContent();
        GoTo("PlanetSurface");
        Assert.Equal(-13.26f, Camera.localPosition.z, 2);

        // Planet 1 clamps the camera to -20..-5 while dragging and to -16..-9 once let go.
        Drag(new Vector2(640, 600), new Vector2(640, 100), release: false);
        Assert.Equal(-5f, Camera.localPosition.z, 2);
        Release(new Vector2(640, 100));
        EngineLoop.RunSeconds(2f);
        Assert.Equal(-9f, Camera.localPosition.z, 2);
        // The opposite drag stops at the -20 limit and then eases back to -16.
        Drag(new Vector2(640, 100), new Vector2(640, 700), release: false);
        Assert.Equal(-20f, Camera.localPosition.z, 2);
        Release(new Vector2(640, 700));
        EngineLoop.RunSeconds(2f);
        Assert.Equal(-16f, Camera.localPosition.z, 2);

        // Moves under 20 px, and any drag while a popup is open, leave it where it is.
        Drag(new Vector2(640, 300), new Vector2(640, 315));
        EngineLoop.RunSeconds(1f);
        Assert.Equal(-16f, Camera.localPosition.z, 2);
        // With the menu popup open, even a long drag leaves the camera where it was.
        Surface.ShowMainMenu();
        EngineLoop.RunSeconds(0.5f);
        Drag(new Vector2(640, 600), new Vector2(640, 100));
        EngineLoop.RunSeconds(1f);
        Assert.Equal(-16f, Camera.localPosition.z, 2);
    }

    [Fact]
    public void TheShipFliesToANewlyUnlockedLevelWhileInputIsHeld()
    {
        BootWithMapContent(surfaceLevelAtCentre: 3);
        Save.HighestUnlockedLevel = 4;
        Save.NewLevelUnlocked = true;
        // Level 4 is newly unlocked after level 3, so the screen flies the ship from 3 to 4 and
        // holds input while it flies.
        Screens.LastLevelSelected = 3;
        GoTo("PlanetSurface", 0.5f);

        Assert.True(Save.IsButtonPressed());
        // Escape and the drag must both be ignored while input is held: the surface stays up and
        // the camera does not move.
        Press(KeyCode.Escape);
        Drag(new Vector2(640, 600), new Vector2(640, 100));
        Assert.True(Surface.gameObject.activeInHierarchy);
        Assert.Equal(-13.26f, Camera.localPosition.z, 2);

        EngineLoop.RunSeconds(2f);
        Transform ship = Under(Surface, "Surface(Clone)/LevelCanvas/4/ShipFugitoid");
        Assert.True(ship.gameObject.activeInHierarchy);
        Assert.True(Played("sfx_ship_thrust"));
        // After the flight, the flag is cleared, level 4 is selected, input is free again and the
        // locator at level 4 is emitting.
        Assert.False(Save.NewLevelUnlocked);
        Assert.Equal(4, Screens.LastLevelSelected);
        Assert.False(Save.IsButtonPressed());
        Assert.True(Under(Surface, "Surface(Clone)/LevelCanvas/4/FugitoidShipMapLocator").GetComponent<ParticleSystem>().enableEmission);
    }

    [Fact]
    public void AfterWinningAPlanetsLastLevelItsSurfaceLeavesInputFreeAndEscapeGoesBack()
    {
        BootWithMapContent(surfaceLevelAtCentre: 12);
        Save.HighestUnlockedLevel = 13;
        Save.NewLevelUnlocked = true;
        Screens.LastLevelSelected = 12;
        GoTo("PlanetSurface");

        // No level 13 on this surface, so the ship has nowhere to fly.
        Assert.False(Save.IsButtonPressed());
        Press(KeyCode.Escape);
        EngineLoop.RunSeconds(1f);
        Assert.True(Ring.gameObject.activeInHierarchy);
    }

    [Fact]
    public void EscapeGoesBackToTheRingUnlessAPopupIsOpen()
    {
        BootWithMapContent();
        GoTo("PlanetSurface");

        Surface.ShowMainMenu();
        EngineLoop.RunSeconds(0.5f);
        // With the menu open, Escape must leave the surface showing.
        Press(KeyCode.Escape);
        Assert.True(Surface.gameObject.activeInHierarchy);
        Screens.ClosePopup();
        EngineLoop.RunSeconds(0.5f);

        Press(KeyCode.Escape);
        EngineLoop.RunSeconds(1f);
        Assert.False(Surface.gameObject.activeInHierarchy);
        Assert.True(Ring.gameObject.activeInHierarchy);
        Assert.True(UiEvent("Back", "Varanon"));
        Assert.True(Played("sfx_planet_zoom_out"));
        // After going back, the ship is expected under the screen itself again, not under a level.
        Assert.Equal(Surface.transform, Under(Surface, "ShipFugitoid").parent);
    }
}

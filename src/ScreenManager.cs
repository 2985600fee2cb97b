/*
 * Keeps one screen and one popup active at a time, and runs the scene and asset-bundle loading
 * behind each switch. It is a singleton that survives scene loads. Screens and popups are
 * GameObjects found by child name, either under this object in Awake or inside bundles that the
 * loader coroutines instantiate; GoToScreen and ShowPopup2 track the active pair in currentScreen
 * and currentPopup. When a target screen's objects are not loaded, GoToScreen hands off to
 * LoadMainMenu, LoadTurtleSelect or LoadGameplay. Each of these fades to black, shows the loading
 * screen, passes through scene index 3, releases memory, loads the next scene and bundles, swaps
 * the audio controller and music, then fades back. Level, turtle, hack, planet and per-match
 * values are kept here between screens for other components to read and write.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using ProductConfiguration;

public class ScreenManager : BaseManager
{
    /// <summary>
    /// Set in Awake to this object; OnApplicationPause and outside callers reach the manager
    /// through it, so it is null until Awake has run.
    /// </summary>
    public static ScreenManager Instance;

    /// <summary>
    /// Fields found in Awake under this object sit in the persistent hierarchy and keep their
    /// references across scene loads; fields filled by the loader coroutines point into bundles and
    /// are nulled by UnloadMemory.
    /// </summary>
    private GameObject ConfirmBackExitPopup;
    private GameObject StartScreen;
    private GameObject LevelSelectScreen;
    private GameObject TurtleSelectScreen;
    private GameObject GameplayScreen;
    private GameObject ResultsScreen;
    private GameObject LoadingScreen;
    private GameObject CutsceneScreen;
    private GameObject PlanetSurfaceScreen;
    private GameObject ModifierSelectScreen;

    private GameObject DownloadScreen;
    private GameObject UpdateScreen;

    private GameObject MainMenuPopup;
    private GameObject IAPPopup;
    private GameObject MusicPopup;
    private GameObject CreditsPopup;
    private GameObject PausePopup;
    private GameObject ConfirmExitPopup;
    private GameObject RevivePopup;
    private GameObject CheatsPopup;
    private GameObject PrivacyPopup;
    private GameObject EULAPopup;
    private GameObject AgeGatePopup;
    private GameObject HelpDeskPopup;
    private GameObject FreeZemulaksPopup;
    private GameObject PendingPopup;

    private GameObject NoWifiPopup;
    private GameObject ConfirmPopup;
    private GameObject EquipPopup;
    private GameObject TutorialPopup;


    private GameObject ContextualTipPopup;
    private GameObject VSScreenTipPopup;
    private GameObject IAPNotificationPopup;
    private GameObject ToBeContinuedPopup;

    /// <summary>
    /// Material of the full-screen fade quad under ScreenFadeCamera; each fade in this class tweens
    /// its color between transparent black (alpha 0) and opaque black (alpha 1) over 0.25 s.
    /// </summary>
    private Material transitionMaterial;

    //current values
    private GameObject currentScreen;

    /// <summary>
    /// Choices accepted by SetCurrentIAPMenuType.
    /// </summary>
    public enum IAPType
    {
        Zemulaks,
        Irrillium,
        Both
    }
    private IAPType currentIAPMenuType = IAPType.Zemulaks;
    /// <summary>
    /// GoToScreen, ShowPopup2 and ClosePopup2 dereference this without a null check, so it must be
    /// set before they run. Start sets it to MainMenuPopup. UnloadMemory nulls it; LoadMainMenu and
    /// LoadTurtleSelect then restore MainMenuPopup, while LoadGameplay sets PausePopup.
    /// </summary>
    private GameObject currentPopup;
    /// <summary>
    /// Set through CurrentLevel by LoadTurtleSelect from the Level_ bundle; its LevelNumber picks
    /// the music band, its Environment the gameplay scene and bundle, and its BossTile the loading
    /// screen image.
    /// </summary>
    private LevelData currentLevel;
    private int currentTurtle = 0;
    private SystemHack currentHack;
    private bool gameplayResult;

    /// <summary>
    /// Instance of the environment bundle created by LoadGameplay.
    /// </summary>
    private GameObject currentEnvironment;
    /// <summary>
    /// Filled by LoadTurtleSelect; it has one slot per entry of the level's Enemies list, but only
    /// the first four slots are loaded separately.
    /// </summary>
    private Enemy[] currentEnemies;

    /// <summary>
    /// currentScore and the values down to superKOBonus are plain storage behind public properties;
    /// this class neither reads nor changes them except through those accessors.
    /// </summary>
    private int currentScore = 0;
    private float healthBonus;                  //used to display how much HP your guy had left
    private float healthLeft;                   //used for the results screen and for calculating the health bonus
    private int timeBonus;
    private int currentWinStreak = 0;
    private bool superKOBonus = false;

    //screen the player came from
    private bool didComeFromGameplay;

    //last screen used for fading
    private string lastScreen;

    /// <summary>
    /// Handed, together with lastScreen, to CutsceneScreen.Init whenever the Cutscene screen opens.
    /// </summary>
    private GameObject cutscene;

    /// <summary>
    /// True from the end of ShowPopup2 until ClosePopup2 or CloseRevivePopup clears it; GoToScreen
    /// also clears it when it hands LevelSelect or PlanetSurface to LoadMainMenu. Exposed through
    /// getPopupActive.
    /// </summary>
    private bool popupActive;

    private string currentTutorial;

    /// <summary>
    /// Seeded from the highest unlocked level in Start; it builds the Level_ bundle name in
    /// LoadTurtleSelect and picks the music in RevivePlayer.
    /// </summary>
    private int lastLevelSelected;

    /// <summary>
    /// Expected to be 1 to 5; it selects the planet's audio controller bundle and is passed to
    /// PlanetSurfaceScreen.Init.
    /// </summary>
    private int currentPlanet;

    private string AgeGatedOption;

    private int currentRetry = 0;
    private int currentEnemiesDefeated = 0;
    private int specialPowersActivated = 0;
    private int longCombosChained;
    private int numOfDizzyCombos;
    /// <summary>
    /// Passed as-is to ConfirmPopup.Init when the Confirm popup opens.
    /// </summary>
    private string currentUpgradeCost;

    private int currentContextualTutorial;
    private int currentVsScreenTip;

    /// <summary>
    /// Passed to IAPPopup.Init each time the IAP popup is shown.
    /// </summary>
    private bool notEnoughZemulaks = false;

    /// <summary>
    /// Handoff slot between the asynchronous bundle loads and the loader coroutines.
    /// GetLoadedBundleObject fills it, the coroutines poll every 0.1 s until it is non-null, and
    /// then they set it back to null. Each load must start with it null; otherwise the next wait
    /// loop would exit at once, holding the previous bundle's object.
    /// </summary>
    private GameObject bundleObject;

    /// <summary>
    /// While set, closing the current popup (other than NoWifi) returns to MainMenuPopup.
    /// ShowPopup2 sets it for IAP opened over an active main menu, and for AgeGate, EULA, Music,
    /// Credits, and Privacy shown outside the start screen.
    /// </summary>
    private bool mainMenuOption = false;
    /// <summary>
    /// True while the last popup requested was IAP. A NoWifi request leaves it unchanged, so
    /// ClosePopup2 can route back from NoWifi to the IAP popup.
    /// </summary>
    private bool isIAPPopup = false;

    // Use this for initialization
    void Awake()
    {
        // DontDestroyOnLoad keeps this object and all its children alive across the non-additive
        // LoadLevelAsync calls in the loaders. Those children include the popups, the loading
        // screen, the fade camera and any audio controller parented here. Bundles instantiated
        // with a null parent are root objects of the loaded scene and are destroyed by the next
        // scene load.
        DontDestroyOnLoad(gameObject);

        Instance = this;

        Application.targetFrameRate = 30;

        //This sets the game to never sleep / lock.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // Each named child must exist under this object; Find returns null for a missing one, and
        // reading .gameObject from that null throws here in Awake.
        LoadingScreen = base.transform.Find("Loading").gameObject;
        IAPPopup = base.transform.Find("IAP").gameObject;
        PendingPopup = base.transform.Find("Pending").gameObject;

        MainMenuPopup = base.transform.Find("MainMenu").gameObject;

        MusicPopup = base.transform.Find("Music").gameObject;

        CreditsPopup = base.transform.Find("Credits").gameObject;

        IAPNotificationPopup = base.transform.Find("IAPNotification").gameObject;

        CheatsPopup = base.transform.Find("Cheats").gameObject;

        PrivacyPopup = base.transform.Find("Privacy").gameObject;

        EULAPopup = base.transform.Find("EULA").gameObject;

        AgeGatePopup = base.transform.Find("AgeGate").gameObject;

        HelpDeskPopup = base.transform.Find("HelpDesk").gameObject;

        ContextualTipPopup = base.transform.Find("ContextualTip").gameObject;

        // GameObject.Find searches the whole scene and only returns active objects, so Start,
        // Downloader and Updater must be active when Awake runs. Downloader and Updater are hidden
        // just below, and GoToScreen shows them later.
        StartScreen = GameObject.Find("Start");
        DownloadScreen = GameObject.Find("Downloader");
        UpdateScreen = GameObject.Find("Updater");

        NoWifiPopup = base.transform.Find("NoWifi").gameObject;
        ConfirmBackExitPopup = base.transform.Find("ConfirmBackExit").gameObject;

        // Renderer.material gives this renderer its own material instance, so the fade tweens
        // change only the fade quad.
        transitionMaterial = base.transform.Find("ScreenFadeCamera/ScreenFade").gameObject.GetComponent<Renderer>().material;

        DownloadScreen.gameObject.SetActive(false);
        UpdateScreen.gameObject.SetActive(false);
    }

    /// <summary>
    /// Drops the references to bundle objects, which the previous scene load destroys, together
    /// with the current screen and popup. It then asks SaveController to unload its resources and
    /// runs Resources.UnloadUnusedAssets and GC.Collect. Clearing the fields first lets assets that
    /// were reachable only through them be released. With fromGameplay true it also forgets the
    /// level, hack, enemies and environment; false keeps currentLevel, which LoadGameplay reads
    /// after calling this.
    /// </summary>
    private void UnloadMemory(bool fromGameplay)
    {
        bundleObject = null;
        StartScreen = null;
        LevelSelectScreen = null;
        TurtleSelectScreen = null;
        GameplayScreen = null;
        ResultsScreen = null;
        PlanetSurfaceScreen = null;
        PausePopup = null;
        RevivePopup = null;
        FreeZemulaksPopup = null;
        CutsceneScreen = null;

        currentScreen = null;
        currentPopup = null;

        ConfirmPopup = null;
        EquipPopup = null;

        VSScreenTipPopup = null;
        ConfirmExitPopup = null;
        ToBeContinuedPopup = null;

        if (fromGameplay)
        {
            currentLevel = null;
            currentHack = null;
            currentEnemies = null;
            currentEnvironment = null;
        }

        SaveController.Instance.UnloadResources();

        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Loads scene 1 with the level-select audio controller and the Gameplay bundle, then shows the
    /// screen named by screen. The steps run in this order: fade out, show the loading screen, fade
    /// in, unload remote packages, pass through scene 3, UnloadMemory, load scene 1, swap the audio
    /// controller, instantiate the bundle, find its screens and popups, pick the screen, then fade
    /// around hiding the loading screen.
    /// </summary>
    private IEnumerator LoadMainMenu(string screen)
    {
        // Fade to opaque black; the 0.25 s wait matches the tween length, so the next step runs
        // behind a fully black view.
        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 1f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        LoadingScreen.GetComponent<LoadingScreen>().Init(false, null);
        LoadingScreen.gameObject.SetActive(true);

        SaveController.Instance.CheckForRussian(LoadingScreen);

        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 0f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        RemotePackageManager.Unload(true, string.Empty);

        // Loading scene index 3 before the target scene splits the switch into two steps, so
        // UnloadMemory runs after the old scene's objects are gone and before the new scene's are
        // created.
        AsyncOperation async = Application.LoadLevelAsync(3);
        yield return async;

        bundleObject = null;
        currentEnvironment = null;
        currentScreen = null;
        currentPopup = null;

        UnloadMemory(false);

        async = Application.LoadLevelAsync(1);
        yield return async;

        // The current AudioController is parented under this persistent object and so survives
        // scene loads; it is destroyed explicitly before the new one is instantiated under
        // transform.
        if (SingletonMonoBehaviour<AudioController>.Instance != null)
        {
            Destroy(SingletonMonoBehaviour<AudioController>.Instance.gameObject);
        }

        RemotePackageManager.Load("AudioController_LevelSelect").GetAndInstantiate(transform, this.GetLoadedBundleObject);

        // No timeout: if the bundle never calls back, the coroutine keeps polling and the loading
        // screen stays up.
        while (bundleObject == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        RemotePackageManager.Unload(false, string.Empty);

        // Volumes are applied only after the new controller exists, using the saved Music, SFX and
        // VO levels.
        AudioController.SetCategoryVolume("Music", SaveController.Instance.GetMusicLevel());
        AudioController.SetCategoryVolume("SFX", SaveController.Instance.GetSFXLevel());
        AudioController.SetCategoryVolume("VO", SaveController.Instance.GetVOLevel());

        // Cleared so the next wait loop waits for the Gameplay bundle, not the audio controller
        // object.
        bundleObject = null;

        // Instantiated with no parent, so the menu bundle belongs to scene 1 and goes away with
        // the next scene load; screens and popups are then found inside it by path.
        RemotePackageManager.Load("Gameplay").GetAndInstantiate(null, this.GetLoadedBundleObject);

        while (bundleObject == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        RemotePackageManager.Unload(false, string.Empty);

        Transform menu = bundleObject.transform;

        Transform screens = menu.Find("Screens");

        LevelSelectScreen = screens.Find("LevelSelect").gameObject;
        CutsceneScreen = screens.Find("Cutscene").gameObject;
        PlanetSurfaceScreen = screens.Find("PlanetSurface").gameObject;

        SaveController.Instance.CheckForRussian(LevelSelectScreen);
        SaveController.Instance.CheckForRussian(CutsceneScreen);

        Transform popupHolder = menu.Find("Popups");
        FreeZemulaksPopup = popupHolder.Find("FreeZemulaks").gameObject;
        ToBeContinuedPopup = popupHolder.Find("ToBeContinued").gameObject;

        SaveController.Instance.CheckForRussian(FreeZemulaksPopup);
        SaveController.Instance.CheckForRussian(ToBeContinuedPopup);

        switch (screen)
        {
            case "Start":
                currentScreen = StartScreen;
                break;

            // PlanetSurface and LevelSelect stop the music over 1 s, start the level-select loop,
            // and clear didComeFromGameplay only after LevelSelectScreen.Init has read it.
            case "PlanetSurface":
                AudioController.StopMusic(1.0f);
                AudioController.PlayMusic("music_level_select_screen_loop");
                currentScreen = PlanetSurfaceScreen;
                currentScreen.SetActive(true);
                currentScreen.GetComponent<PlanetSurfaceScreen>().Init(currentPlanet);
                didComeFromGameplay = false;
                break;

            case "LevelSelect":
                AudioController.StopMusic(1.0f);
                AudioController.PlayMusic("music_level_select_screen_loop");
                currentScreen = LevelSelectScreen;
                currentScreen.SetActive(true);
                currentScreen.transform.GetComponent<LevelSelectScreen>().Init(didComeFromGameplay);
                didComeFromGameplay = false;
                break;

            // The cutscene screen receives the return screen and cutscene object previously stored
            // through LastScreen and Cutscene.
            case "Cutscene":
                currentScreen = CutsceneScreen;
                currentScreen.transform.GetComponent<CutsceneScreen>().Init(lastScreen, cutscene);
                break;
        }

        currentScreen.gameObject.SetActive(true);

        // UnloadMemory nulled currentPopup, so the main menu popup becomes the default that later
        // GoToScreen and ShowPopup2 calls read.
        if (currentPopup == null)
        {
            currentPopup = MainMenuPopup;
        }

        // The second fade pair hides the loading screen while the view is black, so the new screen
        // appears only as the view fades back in.
        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 1f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        LoadingScreen.gameObject.SetActive(false);

        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 0f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        GetComponent<FPSCounter>().CheckFrameRate();
    }

    /// <summary>
    /// Callback given to RemotePackageManager's Get and GetAndInstantiate; it only stores the
    /// delivered object for the polling loops.
    /// </summary>
    private void GetLoadedBundleObject(GameObject g)
    {
        bundleObject = g;
    }

    /// <summary>
    /// Loads scene 2 for the selected level. It brings in the planet's audio controller, the Level_
    /// bundle, the enemy prefabs and the TurtleSelect bundle, then picks music by level number and
    /// opens TurtleSelectScreen. LastLevelSelected and currentPlanet must be set before
    /// GoToScreen("TurtleSelect") reaches this.
    /// </summary>
    private IEnumerator LoadTurtleSelect()
    {
        Debug.Log("LoadTurtleSelect");

        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 1f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        LoadingScreen.GetComponent<LoadingScreen>().Init(false, null);
        LoadingScreen.gameObject.SetActive(true);

        SaveController.Instance.CheckForRussian(LoadingScreen);

        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 0f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        AsyncOperation async = Application.LoadLevelAsync(3);
        yield return async;

        // Gameplay-side and planet-surface packages are unloaded by name (with true) before
        // UnloadMemory and the next scene load.
        RemotePackageManager.Unload(true, "Gameplay");
        RemotePackageManager.Unload(true, "VaranonSurface");
        RemotePackageManager.Unload(true, "ZombieSurface");
        RemotePackageManager.Unload(true, "MoonOfThalosSurface");
        RemotePackageManager.Unload(true, "TriceratonSurface");
        RemotePackageManager.Unload(true, "ZavooriSurface");

        UnloadMemory(false);

        async = Application.LoadLevelAsync(2);
        yield return async;

        bundleObject = null;

        if (SingletonMonoBehaviour<AudioController>.Instance != null)
        {
            Destroy(SingletonMonoBehaviour<AudioController>.Instance.gameObject);
        }

        // Planets 1 to 5 each map to an audio controller bundle, the same mapping LoadGameplay
        // uses; for example, planet 3 loads AudioController_MoonOfThalos.
        string audioControllerString = string.Empty;
        switch (currentPlanet)
        {
            case 1:
                audioControllerString = "AudioController_Varanon";
                break;
            case 2:
                audioControllerString = "AudioController_ZombieShip";
                break;
            case 3:
                audioControllerString = "AudioController_MoonOfThalos";
                break;
            case 4:
                audioControllerString = "AudioController_TriceratonDestroyer";
                break;
            case 5:
                audioControllerString = "AudioController_Zavoori";
                break;
        }

        RemotePackageManager.Load(audioControllerString).GetAndInstantiate(transform, this.GetLoadedBundleObject);

        while (bundleObject == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        RemotePackageManager.Unload(false, string.Empty);

        AudioController.SetCategoryVolume("Music", SaveController.Instance.GetMusicLevel());
        AudioController.SetCategoryVolume("SFX", SaveController.Instance.GetSFXLevel());
        AudioController.SetCategoryVolume("VO", SaveController.Instance.GetVOLevel());

        bundleObject = null;

        #region Load Level

        // The bundle name is built from the level number: LastLevelSelected 14 loads Level_14, and
        // its LevelData becomes currentLevel through CurrentLevel.
        RemotePackageManager.Load("Level_" + LastLevelSelected).GetAndInstantiate(null, this.GetLoadedBundleObject);

        while (bundleObject == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        CurrentLevel = bundleObject.GetComponent<LevelData>();

        RemotePackageManager.Unload(false, string.Empty);

        bundleObject = null;

        Resources.UnloadUnusedAssets();
        GC.Collect();

        #endregion

        #region Load Enemies

        Debug.Log("Starting enemies");
        // Only indexes 0 to 3 are fetched separately; every later index reuses slot 0. With 6
        // enemies, slots 0 to 3 each load their own prefab, and slots 4 and 5 refer to the same
        // Enemy as slot 0. An empty Enemies list gives an empty array and no loads.
        currentEnemies = new Enemy[currentLevel.Enemies.Length];

        for (int i = 0; i < currentEnemies.Length; i++)
        {
            if (i < 4)
            {
                // Uses Get, not GetAndInstantiate, and keeps the Enemy component of the object
                // handed back; the enemy's bundle name is the entry's ToString.
                RemotePackageManager.Load(currentLevel.Enemies[i].ToString()).Get<GameObject>(this.GetLoadedBundleObject);

                while (bundleObject == null)
                {
                    yield return new WaitForSeconds(0.1f);
                }

                currentEnemies[i] = bundleObject.GetComponent<Enemy>();

                RemotePackageManager.Unload(false, string.Empty);

                bundleObject = null;

                Resources.UnloadUnusedAssets();
                GC.Collect();
            }
            else
            {
                currentEnemies[i] = currentEnemies[0];
            }
        }

        #endregion

        #region Load Turtle Select

        Debug.Log("Starting turtle select");

        // The TurtleSelect bundle supplies TurtleSelectScreen and the Confirm, Equip, Tip and
        // Tutorial popups that ShowPopup2 opens on this screen.
        RemotePackageManager.Load("TurtleSelect").GetAndInstantiate(null, GetLoadedBundleObject);

        while (bundleObject == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        RemotePackageManager.Unload(false, string.Empty);

        Resources.UnloadUnusedAssets();
        GC.Collect();

        Debug.Log("After turtle select loaded");
        SaveController.Instance.CheckForRussian(bundleObject);

        Transform menu = bundleObject.transform;

        Transform screens = menu.Find("Screens");

        TurtleSelectScreen = screens.Find("TurtleSelect").gameObject;

        Transform popupHolder = menu.Find("Popups");
        ConfirmPopup = popupHolder.Find("Confirm").gameObject;
        EquipPopup = popupHolder.Find("Equip").gameObject;

        VSScreenTipPopup = popupHolder.Find("Tip").gameObject;
        TutorialPopup = popupHolder.Find("Tutorial").gameObject;
        #endregion

        AudioController.StopMusic(1.0f);

        // Music ladder by LevelNumber: start with music1h, and every lower band that still matches
        // replaces it, so the last passing check wins. Level 30 passes <85 through <37 and ends on
        // music1c, while level 90 passes none and keeps music1h. Level 24 reaches music1b, then
        // the mini-boss check switches to music1j; level 12 reaches music1a, then the super-boss
        // check switches to music1i. GoToScreen and LoadGameplay repeat this same ladder.
        AudioObject audio = AudioController.PlayMusic("tmntsh_music1h");

        if (currentLevel.LevelNumber < 85)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1g");
        }

        if (currentLevel.LevelNumber < 73)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1f");
        }

        if (currentLevel.LevelNumber < 61)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1e");
        }

        if (currentLevel.LevelNumber < 49)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1d");
        }

        if (currentLevel.LevelNumber < 37)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1c");
        }

        if (currentLevel.LevelNumber < 25)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1b");
        }

        if (currentLevel.LevelNumber < 13)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1a");
        }

        #region MINI BOSS MUSIC

        if (currentLevel.LevelNumber == 24 || currentLevel.LevelNumber == 36 || currentLevel.LevelNumber == 48 || currentLevel.LevelNumber == 60 || currentLevel.LevelNumber == 72)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1j");
        }

        #endregion

        #region SUPER BOSS MUSIC

        if (currentLevel.LevelNumber == 12 || currentLevel.LevelNumber == 84 || currentLevel.LevelNumber == 96)
        {
            AudioController.StopMusic();
            audio = AudioController.PlayMusic("tmntsh_music1i");
        }

        #endregion

        // The object returned by PlayMusic is reparented under the AudioController instance, which
        // sits under this persistent object; the null check skips this when nothing was returned.
        if (audio != null)
        {
            audio.transform.parent = SingletonMonoBehaviour<AudioController>.Instance.transform;
        }

        currentScreen = TurtleSelectScreen;
        currentScreen.SetActive(true);

        currentScreen.transform.GetComponent<TurtleSelectScreen>().Init(currentLevel);

        if (currentPopup == null)
        {
            currentPopup = MainMenuPopup;
        }

        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 1f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        LoadingScreen.gameObject.SetActive(false);

        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 0f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        GetComponent<FPSCounter>().CheckFrameRate();

        SaveController.Instance.CheckForRussian(currentScreen);
        SaveController.Instance.CheckForRussian(currentPopup);
    }

    // Use this for initialization
    void Start()
    {
        // Seeds the selected level with the highest unlocked one and derives the starting planet
        // from it. Below 13 gives planet 1, below 37 planet 2, below 61 planet 3, below 73 planet
        // 4, and anything else planet 5. For example, HighestUnlockedLevel 40 gives planet 3. The
        // start screen and main menu popup then become the current pair that GoToScreen and
        // ShowPopup2 rely on.
        Instance.LastLevelSelected = SaveController.Instance.HighestUnlockedLevel;

        if (SaveController.Instance.HighestUnlockedLevel < 13)
        {
            currentPlanet = 1;
        }
        else if (SaveController.Instance.HighestUnlockedLevel < 37)
        {
            currentPlanet = 2;
        }
        else if (SaveController.Instance.HighestUnlockedLevel < 61)
        {
            currentPlanet = 3;
        }
        else if (SaveController.Instance.HighestUnlockedLevel < 73)
        {
            currentPlanet = 4;
        }
        else
        {
            currentPlanet = 5;
        }

        currentScreen = StartScreen;
        currentPopup = MainMenuPopup;

        SaveController.Instance.CheckForRussian(currentScreen);
        SaveController.Instance.CheckForRussian(currentPopup);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Acts only when the current popup is inactive or is PausePopup; otherwise the call does
    /// nothing. A screen whose objects are loaded is shown at once, and one that is not is handed
    /// to a loader coroutine. Results, ModifierSelect, Downloader and Updater have no loader
    /// branch, so their objects must already exist; the first two come from LoadGameplay.
    /// </summary>
    public void GoToScreen(string s)
    {
        if (!currentPopup.activeSelf || (currentPopup == PausePopup))
        {
            // Results opens over the current screen, which stays active beneath it.
            if (s != "Results")
            {
                currentScreen.SetActive(false);
            }

            if (s != "NoWifi")
            {
                SaveController.Instance.StopCheckingForInternet();
            }

            switch (s)
            {
                // Start is only reassigned here; the block after the switch activates it.
                case "Start":
                    currentScreen = StartScreen;
    
                    GetComponent<FPSCounter>().CheckFrameRate();
    
                    break;

                case "Downloader":
                    currentScreen = DownloadScreen;
                    currentScreen.SetActive(true);
                    currentScreen.transform.GetComponent<DownloadScreen>().Init();

                    break;

                case "Updater":
                    currentScreen = UpdateScreen;
                    currentScreen.SetActive(true);
                    currentScreen.transform.GetComponent<UpdateScreen>().Init();

                    break;

                case "LevelSelect":
                    // LevelSelectScreen is non-null only while the menu bundle from LoadMainMenu
                    // is loaded; otherwise currentScreen is cleared, LoadMainMenu builds the
                    // screen, and popupActive is reset.
                    if (LevelSelectScreen != null)
                    {
                        AudioController.StopMusic(1.0f);
                        AudioController.PlayMusic("music_level_select_screen_loop");
                        currentScreen = LevelSelectScreen;
                        currentScreen.SetActive(true);
                        currentScreen.transform.GetComponent<LevelSelectScreen>().Init(didComeFromGameplay);
                        didComeFromGameplay = false;

                        GetComponent<FPSCounter>().CheckFrameRate();
                    }
                    else
                    {
                        currentScreen = null;
                        StartCoroutine(LoadMainMenu("LevelSelect"));
                        popupActive = false;
                    }
                    break;

                case "TurtleSelect":
                    // TurtleSelectScreen is non-null while the TurtleSelect bundle is loaded, and
                    // returning to it reuses the screen with the same music ladder; otherwise
                    // LoadTurtleSelect builds everything.
                    if (TurtleSelectScreen != null)
                    {
                        AudioController.StopMusic(1.0f);

                        AudioObject audio = AudioController.PlayMusic("tmntsh_music1h");

                        if (currentLevel.LevelNumber < 85)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1g");
                        }

                        if (currentLevel.LevelNumber < 73)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1f");
                        }

                        if (currentLevel.LevelNumber < 61)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1e");
                        }

                        if (currentLevel.LevelNumber < 49)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1d");
                        }

                        if (currentLevel.LevelNumber < 37)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1c");
                        }

                        if (currentLevel.LevelNumber < 25)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1b");
                        }

                        if (currentLevel.LevelNumber < 13)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1a");
                        }

                        #region MINI BOSS MUSIC

                        if (currentLevel.LevelNumber == 24 || currentLevel.LevelNumber == 36 || currentLevel.LevelNumber == 48 || currentLevel.LevelNumber == 60 || currentLevel.LevelNumber == 72)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1j");
                        }

                        #endregion

                        #region SUPER BOSS MUSIC

                        if (currentLevel.LevelNumber == 12 || currentLevel.LevelNumber == 84 || currentLevel.LevelNumber == 96)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1i");
                        }

                        #endregion

                        if (audio != null)
                        {
                            audio.transform.parent = SingletonMonoBehaviour<AudioController>.Instance.transform;
                        }

                        currentScreen = TurtleSelectScreen;
                        currentScreen.SetActive(true);
                        currentScreen.transform.GetComponent<TurtleSelectScreen>().Init(currentLevel);

                        GetComponent<FPSCounter>().CheckFrameRate();
                    }
                    else
                    {
                        currentScreen = null;
                        StartCoroutine(LoadTurtleSelect());
                    }
                    break;

                // Boost falls through to Gameplay. With GameplayScreen loaded, this picks the
                // level's music, reapplies the saved Music volume and re-initialises
                // GameplayManager with the current turtle, level and hack; otherwise LoadGameplay
                // does all of this after loading the environment.
                case "Boost":
                case "Gameplay":
                    if (GameplayScreen != null)
                    {
                        AudioObject audio = AudioController.PlayMusic("tmntsh_music1h");

                        if (currentLevel.LevelNumber < 85)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1g");
                        }

                        if (currentLevel.LevelNumber < 73)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1f");
                        }

                        if (currentLevel.LevelNumber < 61)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1e");
                        }

                        if (currentLevel.LevelNumber < 49)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1d");
                        }

                        if (currentLevel.LevelNumber < 37)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1c");
                        }

                        if (currentLevel.LevelNumber < 25)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1b");
                        }

                        if (currentLevel.LevelNumber < 13)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1a");
                        }

                        #region MINI BOSS MUSIC

                        if (currentLevel.LevelNumber == 24 || currentLevel.LevelNumber == 36 || currentLevel.LevelNumber == 48 || currentLevel.LevelNumber == 60 || currentLevel.LevelNumber == 72)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1j");
                        }

                        #endregion

                        #region SUPER BOSS MUSIC

                        if (currentLevel.LevelNumber == 12 || currentLevel.LevelNumber == 84 || currentLevel.LevelNumber == 96)
                        {
                            AudioController.StopMusic();
                            audio = AudioController.PlayMusic("tmntsh_music1i");
                        }

                        #endregion

                        if (audio != null)
                        {
                            audio.transform.parent = SingletonMonoBehaviour<AudioController>.Instance.transform;
                        }

                        AudioController.SetCategoryVolume("Music", SaveController.Instance.GetMusicLevel());

                        currentScreen = GameplayScreen;
                        currentScreen.SetActive(true);
                        currentScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().Init(currentTurtle, currentLevel, currentHack);

                        GetComponent<FPSCounter>().CheckFrameRate();
                    }
                    else
                    {
                        currentScreen = null;
                        StartCoroutine(LoadGameplay());
                    }
                    break;

                // ResultsScreen comes from LoadGameplay's bundle; Init gets the outcome stored by
                // SetGameplayResult.
                case "Results":
                    Debug.Log("RESULTS SCREEN ACTIVE");
                    currentScreen = ResultsScreen;
                    currentScreen.SetActive(true);
                    currentScreen.transform.GetComponent<ResultsScreen>().Init(gameplayResult, currentTurtle, currentLevel);

                    GetComponent<FPSCounter>().CheckFrameRate();

                    break;

                case "ModifierSelect":
                    currentScreen = ModifierSelectScreen;
                    currentScreen.SetActive(true);
                    currentScreen.transform.GetComponent<ModifierSelectScreen>().Init();
                    break;

                case "PlanetSurface":
                    // PlanetSurfaceScreen comes from the same menu bundle as LevelSelectScreen, so
                    // the LevelSelectScreen null check decides whether LoadMainMenu is needed.
                    if (LevelSelectScreen != null)
                    {
                        AudioController.StopMusic(1.0f);
                        AudioController.PlayMusic("music_level_select_screen_loop");
                        currentScreen = PlanetSurfaceScreen;
                        currentScreen.SetActive(true);
                        currentScreen.GetComponent<PlanetSurfaceScreen>().Init(currentPlanet);
                        didComeFromGameplay = false;

                        GetComponent<FPSCounter>().CheckFrameRate();
                    }
                    else
                    {
                        currentScreen = null;
                        StartCoroutine(LoadMainMenu("PlanetSurface"));
                        popupActive = false;
                    }
                    break;

                case "Cutscene":
                    // This branch does not activate CutsceneScreen; the block after the switch
                    // does.
                    if (CutsceneScreen != null)
                    {
                        currentScreen = CutsceneScreen;
                        currentScreen.transform.GetComponent<CutsceneScreen>().Init(lastScreen, cutscene);

                        GetComponent<FPSCounter>().CheckFrameRate();
                    }
                    else
                    {
                        currentScreen = null;
                        StartCoroutine(LoadMainMenu("Cutscene"));
                    }
                    break;
            }

            // Final activation and localization for whichever screen was chosen. It is skipped
            // when a loader coroutine has taken over, which clears currentScreen before it starts.
            if (currentScreen != null)
            {
                Debug.Log(currentScreen);
                currentScreen.SetActive(true);
                SaveController.Instance.CheckForRussian(currentScreen);
            }
        }
    }

    /// <summary>
    /// Builds the match. It shows the loading screen with the level's first boss tile, passes
    /// through scene 3 and unloads the TurtleSelect package. It then loads the environment scene
    /// and bundle, swaps the audio controller if needed, instantiates GameplayItems, finds the
    /// gameplay screens and popups and starts GameplayManager. currentLevel, currentTurtle and
    /// currentHack must be set before it runs.
    /// </summary>
    private IEnumerator LoadGameplay()
    {
        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 1f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        // BossTile needs at least one entry; index 0 is passed to the loading screen.
        LoadingScreen.GetComponent<LoadingScreen>().Init(true, currentLevel.BossTile[0]);
        LoadingScreen.gameObject.SetActive(true);

        SaveController.Instance.CheckForRussian(LoadingScreen);

        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 0f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        #region Load Environment
        AsyncOperation async = Application.LoadLevelAsync(3);
        yield return async;

        RemotePackageManager.Unload(true, "TurtleSelect");

        bundleObject = null;

        UnloadMemory(false);

        // The scene index is the Environment enum value plus 4, so a value of 2 loads scene 6; the
        // same enum's ToString names the environment bundle loaded below.
        async = Application.LoadLevelAsync((int)currentLevel.Environment + 4);
        yield return async;

        yield return new WaitForSeconds(1.0f);

        // A second UnloadMemory runs once the environment scene has loaded; passing false keeps
        // currentLevel, which the remaining steps read.
        UnloadMemory(false);

        Debug.Log("Loading environment");
        RemotePackageManager.Load(currentLevel.Environment.ToString()).GetAndInstantiate(null, this.GetLoadedBundleObject);

        while (bundleObject == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        // Kept as currentEnvironment, and bundleObject is reset so the next wait loop waits for
        // its own object.
        currentEnvironment = bundleObject;

        bundleObject = null;

        Debug.Log("MY CURRENT SCREEN IS: " + currentScreen);

        // The audio controller is replaced only when the current one has a Cutscene_Music
        // category; otherwise the controller and music from LoadTurtleSelect carry on into
        // gameplay.
        if (AudioController.GetCategory("Cutscene_Music") != null)
        {
            if (SingletonMonoBehaviour<AudioController>.Instance != null)
            {
                Destroy(SingletonMonoBehaviour<AudioController>.Instance.gameObject);
            }

            string audioControllerString = string.Empty;
            switch (currentPlanet)
            {
                case 1:
                    audioControllerString = "AudioController_Varanon";
                    break;
                case 2:
                    audioControllerString = "AudioController_ZombieShip";
                    break;
                case 3:
                    audioControllerString = "AudioController_MoonOfThalos";
                    break;
                case 4:
                    audioControllerString = "AudioController_TriceratonDestroyer";
                    break;
                case 5:
                    audioControllerString = "AudioController_Zavoori";
                    break;
            }


            RemotePackageManager.Load(audioControllerString).GetAndInstantiate(transform, this.GetLoadedBundleObject);

            while (bundleObject == null)
            {
                yield return new WaitForSeconds(0.1f);
            }

            RemotePackageManager.Unload(false, string.Empty);

            AudioController.SetCategoryVolume("Music", SaveController.Instance.GetMusicLevel());
            AudioController.SetCategoryVolume("SFX", SaveController.Instance.GetSFXLevel());
            AudioController.SetCategoryVolume("VO", SaveController.Instance.GetVOLevel());

            bundleObject = null;

            AudioObject audio = AudioController.PlayMusic("tmntsh_music1h");

            if (currentLevel.LevelNumber < 85)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1g");
            }

            if (currentLevel.LevelNumber < 73)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1f");
            }

            if (currentLevel.LevelNumber < 61)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1e");
            }

            if (currentLevel.LevelNumber < 49)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1d");
            }

            if (currentLevel.LevelNumber < 37)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1c");
            }

            if (currentLevel.LevelNumber < 25)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1b");
            }

            if (currentLevel.LevelNumber < 13)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1a");
            }

            #region MINI BOSS MUSIC

            if (currentLevel.LevelNumber == 24 || currentLevel.LevelNumber == 36 || currentLevel.LevelNumber == 48 || currentLevel.LevelNumber == 60 || currentLevel.LevelNumber == 72)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1j");
            }

            #endregion

            #region SUPER BOSS MUSIC

            if (currentLevel.LevelNumber == 12 || currentLevel.LevelNumber == 84 || currentLevel.LevelNumber == 96)
            {
                AudioController.StopMusic();
                audio = AudioController.PlayMusic("tmntsh_music1i");
            }

            #endregion

            if (audio != null)
            {
                audio.transform.parent = SingletonMonoBehaviour<AudioController>.Instance.transform;
            }
        }

        yield return new WaitForSeconds(1.0f);

        Resources.UnloadUnusedAssets();
        GC.Collect();
        #endregion

        //any other item that is needed for gameplay such as bottle
        #region GameplayItems
        yield return new WaitForSeconds(1.0f);

        Debug.Log("Loading GameplayItems");
        // The GameplayItems bundle holds the Screens and Popups trees read below; like the other
        // scene-bound bundles, it is instantiated without a parent.
        RemotePackageManager.Load("GameplayItems").GetAndInstantiate(null, this.GetLoadedBundleObject);

        while (bundleObject == null)
        {
            yield return new WaitForSeconds(0.1f);
        }

        Resources.UnloadUnusedAssets();
        GC.Collect();

        Debug.Log("Finished Loading Gameplay");
        #endregion

        SaveController.Instance.CheckForRussian(bundleObject);

        Transform screens = bundleObject.transform.Find("Screens");
        GameplayScreen = screens.Find("Gameplay").gameObject;
        ResultsScreen = screens.Find("Results").gameObject;
        ModifierSelectScreen = screens.Find("ModifierSelect").gameObject;

        Transform popupHolder = bundleObject.transform.Find("Popups");
        PausePopup = popupHolder.Find("Pause").gameObject;
        RevivePopup = popupHolder.Find("Revive").gameObject;
        ConfirmExitPopup = popupHolder.Find("ConfirmExit").gameObject;

        // Gameplay becomes the current screen and Pause the current popup, so GoToScreen, which
        // accepts an active PausePopup, can still change screens while the game is paused.
        currentScreen = GameplayScreen;
        currentPopup = PausePopup;

        currentScreen.SetActive(true);
        currentScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().Init(currentTurtle, currentLevel, currentHack);

        bundleObject = null;

        Resources.UnloadUnusedAssets();
        GC.Collect();

        GetComponent<FPSCounter>().CheckFrameRate();

        SaveController.Instance.CheckForRussian(currentScreen);
        SaveController.Instance.CheckForRussian(currentPopup);
    }

    /// <summary>
    /// Confirming the age gate only calls SaveController.ShowFAQ.
    /// </summary>
    public void ConfirmAgeGatePopup()
    {
        SaveController.Instance.ShowFAQ();
    }

    public void SetAgeGateOption(string Option)
    {
        AgeGatedOption = Option;
    }

    /// <summary>
    /// Set by LoadTurtleSelect from the loaded Level_ bundle; GoToScreen and the loaders read
    /// LevelNumber, Environment and BossTile from it.
    /// </summary>
    public LevelData CurrentLevel
    {
        get
        {
            return currentLevel;
        }
        set
        {
            currentLevel = value;
        }
    }

    /// <summary>
    /// The index is handed to GameplayManager, ResultsScreen and RevivePopup when they are
    /// initialised.
    /// </summary>
    public void SetCurrentTurtle(int turtle)
    {
        currentTurtle = turtle;
    }

    public int GetCurrentTurtle()
    {
        return currentTurtle;
    }

    public void SetCurrentGear(UnityEngine.Object obj)
    {
    }

    /// <summary>
    /// Passed unchanged to GameplayManager.Init in GoToScreen and LoadGameplay.
    /// </summary>
    public SystemHack CurrentHack
    {
        get
        {
            return currentHack;
        }
        set
        {
            currentHack = value;
        }
    }

    /// <summary>
    /// Stored for ResultsScreen.Init, which runs when GoToScreen opens Results.
    /// </summary>
    public void SetGameplayResult(bool won)
    {
        gameplayResult = won;
    }

    /// <summary>
    /// Starts ShowPopup2 and returns at once. The popup appears only after the delay there, so
    /// currentPopup and popupActive still hold the old state when this call returns.
    /// </summary>
    public void ShowPopup(string s)
    {
        StartCoroutine(ShowPopup2(s));
    }

    /// <summary>
    /// Hides the current popup, chooses and initialises the new one from s, activates it and sets
    /// popupActive. Pause waits 0.001 s and every other popup 0.1 s before any state changes.
    /// </summary>
    public IEnumerator ShowPopup2(string s)
    {
        if (s != "Pause")
        {
            yield return new WaitForSeconds(0.1f);
        }
        else
        {
            yield return new WaitForSeconds(0.001f);
        }

        // IAP opened while the main menu popup is up records that closing it should return to the
        // main menu.
        if (currentPopup == MainMenuPopup && popupActive && s == "IAP")
        {
            mainMenuOption = true;
        }

        // NoWifi leaves isIAPPopup as it was, so a NoWifi popup raised over IAP still knows to
        // return to IAP.
        if (s == "IAP")
        {
            isIAPPopup = true;
        }
        else if (s != "NoWifi")
        {
            isIAPPopup = false;
        }

        // Revive and IAP stay active under the next popup, and any other current popup is hidden.
        // So a NoWifi popup over IAP appears on top of the still-visible IAP popup.
        if ((currentPopup != RevivePopup) && (currentPopup != IAPPopup))
        {
            currentPopup.SetActive(false);
        }

        if (s != "NoWifi")
        {
            SaveController.Instance.StopCheckingForInternet();
        }

        // An unknown s, or GameCenter, leaves currentPopup unchanged, so the popup hidden above is
        // activated again at the end. GameCenter therefore opens through SaveController and then
        // shows the previous popup again.
        switch (s)
        {
            case "MainMenu":
                currentPopup = MainMenuPopup;
                break;
            case "IAP":
                // IAP, Privacy and EULA are activated before their Init; the other initialised
                // popups run Init while still inactive and are activated after the switch.
                currentPopup = IAPPopup;

                currentPopup.SetActive(true);
                currentPopup.GetComponent<IAPPopup>().Init(NotEnoughZemulaks);
                break;
            case "GameCenter":
                SaveController.Instance.OpenGameCenter();
                break;
            case "Music":
                currentPopup = MusicPopup;
                break;
            case "Credits":
                currentPopup = CreditsPopup;
                break;
            case "Pause":
                currentPopup = PausePopup;
                break;
            case "Revive":
                currentPopup = RevivePopup;
                currentPopup.GetComponent<RevivePopup>().Init(currentTurtle);
                break;
            case "ConfirmExit":
                currentPopup = ConfirmExitPopup;
                break;
            case "ConfirmBack":
                currentPopup = ConfirmBackExitPopup;
                break;
            case "Cheats":
                currentPopup = CheatsPopup;
                break;
            case "Privacy":
                currentPopup = PrivacyPopup;

                currentPopup.gameObject.SetActive(true);
                currentPopup.GetComponent<PrivacyPopup>().Init();
                break;
            case "EULA":
                currentPopup = EULAPopup;

                currentPopup.gameObject.SetActive(true);
                currentPopup.GetComponent<EULAPopup>().Init();
                break;
            case "AgeGate":
                currentPopup = AgeGatePopup;
                currentPopup.GetComponent<AgeGatePopup>().Init();
                break;
            case "HelpDesk":
                currentPopup = HelpDeskPopup;
                break;
            case "FreeZemulaks":
                Debug.Log("CALLING THE POPUP IN SCREENMANAGER!!!");
                currentPopup = FreeZemulaksPopup;
                currentPopup.GetComponent<FreeZemulaksPopup>().Init();
                break;
            case "Pending":
                currentPopup = PendingPopup;
                break;
            case "NoWifi":
                currentPopup = NoWifiPopup;

                // NoWifiPopup.Init gets true only when the start screen is current.
                if (currentScreen == StartScreen)
                {
                    currentPopup.GetComponent<NoWifiPopup>().Init(true);
                }
                else
                {
                    currentPopup.GetComponent<NoWifiPopup>().Init(false);
                }
                break;
            case "Confirm":
                currentPopup = ConfirmPopup;
                currentPopup.GetComponent<ConfirmPopup>().Init(CurrentUpgradeCost);
                break;
            case "Equip":
                currentPopup = EquipPopup;
                // Equip reaches into TurtleSelectScreen for the GearSelectScreen on its
                // UpgradeScreen child, so it needs the TurtleSelect bundle loaded.
                currentPopup.GetComponent<EquipPopup>().Init(TurtleSelectScreen.transform.Find("UpgradeScreen").GetComponent<GearSelectScreen>());
                break;
            case "Contextual":
                currentPopup = ContextualTipPopup;
                currentPopup.GetComponent<ContextualPopup>().Init(currentContextualTutorial);
                break;
            case "VsTips":
                currentPopup = VSScreenTipPopup;
                currentPopup.GetComponent<TurtleSelectTipPopup>().Init(currentVsScreenTip);
                break;
            case "Tutorial":
                currentPopup = TutorialPopup;
                currentPopup.GetComponent<TutorialPopup>().Init(currentTutorial);
                break;
            case "IAPNotification":
                currentPopup = IAPNotificationPopup;
                break;
            case "ToBeContinued":
                currentPopup = ToBeContinuedPopup;
                break;
        }

        if (currentPopup == AgeGatePopup || currentPopup == EULAPopup || (currentPopup == PrivacyPopup && currentScreen != StartScreen) || (currentPopup == MusicPopup || currentPopup == CreditsPopup))
        {
            mainMenuOption = true;
        }

        currentPopup.SetActive(true);
        SaveController.Instance.CheckForRussian(currentPopup);
        popupActive = true;
    }

    /// <summary>
    /// Unity calls this with true on pause and false on resume. The SaveController check for free
    /// Zemulaks runs in both cases. The FreeZemulaks popup is shown only on resume, and only when
    /// FreeZemulaks is above 0 and level select or planet surface is the current screen.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        #region Free Zemulaks N Stuff
        SaveController.Instance.CheckForFreeZemulaksFromResume();

        if (!pauseStatus)
        {
            if (SaveController.Instance.FreeZemulaks > 0)
            {
                if (currentScreen != null)
                {
                    if (currentScreen == LevelSelectScreen || currentScreen == PlanetSurfaceScreen)
                    {
                        ScreenManager.Instance.ShowPopup("FreeZemulaks");
                    }
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// Starts the delayed close in ClosePopup2. Then, while currentPopup still names the popup
    /// being closed, it consumes mainMenuOption: unless that popup is NoWifi, the flag is cleared
    /// and the main menu is requested (also after 0.1 s) if it was not the one closing. A NoWifi
    /// close leaves the flag set for ClosePopup2 to route back to IAP.
    /// </summary>
    public void ClosePopup()
    {
        StartCoroutine(ClosePopup2());

        if (mainMenuOption && currentPopup != NoWifiPopup)
        {
            mainMenuOption = false;

            if (currentPopup != MainMenuPopup)
            {
                ShowPopup("MainMenu");
            }
        }
    }

    public IEnumerator ClosePopup2()
    {
        yield return new WaitForSeconds(0.1f);

        // Closing Pause, Revive or the contextual tip unpauses gameplay, but only when a gameplay
        // screen is loaded.
        if (currentPopup == PausePopup || currentPopup == RevivePopup || currentPopup == ContextualTipPopup)
        {
            if (GameplayScreen != null)
            {
                GameplayScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().TogglePause(false);
            }
        }

        // Closing FreeZemulaks over level select lets that screen run its fade-in.
        if (currentPopup == FreeZemulaksPopup)
        {
            if (currentScreen == LevelSelectScreen)
            {
                LevelSelectScreen.GetComponent<LevelSelectScreen>().DoFadeIn();
            }
        }

        currentPopup.SetActive(false);

        // Closing NoWifi makes the still-visible IAP popup current again when a main-menu IAP flow
        // is pending or the last request was IAP, and popupActive then stays true. In the second
        // case isIAPPopup is reset and SaveController's button-pressed state is cleared. Closing
        // any other popup clears popupActive.
        if (currentPopup == NoWifiPopup && mainMenuOption)
        {
            currentPopup = IAPPopup;
        }
        else if (currentPopup == NoWifiPopup && isIAPPopup)
        {
            isIAPPopup = false;
            currentPopup = IAPPopup;
            SaveController.Instance.SetIsButtonPressed(false);
        }
        else
        {
            popupActive = false;
        }
    }

    /// <summary>
    /// Closes the revive popup at once, without ClosePopup2's delay. It unpauses gameplay, hides
    /// the popup, and clears popupActive unless a main-menu return is pending. GameplayScreen must
    /// be loaded.
    /// </summary>
    public void CloseRevivePopup()
    {
        currentPopup = RevivePopup;

        if (currentPopup == PausePopup || currentPopup == RevivePopup)
        {
            GameplayScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().TogglePause(false);
        }

        currentPopup.SetActive(false);

        if (!mainMenuOption)
        {
            popupActive = false;
        }
    }

    public void SetCurrentIAPMenuType(ScreenManager.IAPType type)
    {
        currentIAPMenuType = type;
    }

    /// <summary>
    /// Hides the gameplay screen without changing currentScreen.
    /// </summary>
    public void DisableGameplay()
    {
        GameplayScreen.SetActive(false);
    }

    /// <summary>
    /// Reports the revive to GameplayManager, unpauses and restarts the level music. The band
    /// ladder matches the one used when loading gameplay, but it reads lastLevelSelected instead of
    /// currentLevel.LevelNumber and does not reparent the music object.
    /// </summary>
    public void RevivePlayer()
    {
        GameplayScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().PlayerRevived();
        GameplayScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().TogglePause(false);

        AudioController.PlayMusic("tmntsh_music1h");

        if (lastLevelSelected < 85)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1g");
        }

        if (lastLevelSelected < 73)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1f");
        }

        if (lastLevelSelected < 61)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1e");
        }

        if (lastLevelSelected < 49)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1d");
        }

        if (lastLevelSelected < 37)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1c");
        }

        if (lastLevelSelected < 25)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1b");
        }

        if (lastLevelSelected < 13)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1a");
        }

        #region MINI BOSS MUSIC

        if (lastLevelSelected == 24 || lastLevelSelected == 36 || lastLevelSelected == 48 || lastLevelSelected == 60 || lastLevelSelected == 72)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1j");
        }

        #endregion

        #region SUPER BOSS MUSIC

        if (lastLevelSelected == 12 || lastLevelSelected == 84 || lastLevelSelected == 96)
        {
            AudioController.StopMusic();
            AudioController.PlayMusic("tmntsh_music1i");
        }

        #endregion
    }

    /// <summary>
    /// Counterpart of RevivePlayer: it reports that there was no revive and unpauses, leaving the
    /// music as it is.
    /// </summary>
    public void DoNotRevivePlayer()
    {
        GameplayScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().PlayerNotRevived();
        GameplayScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().TogglePause(false);
    }

    public float HealthLeft
    {
        get
        {
            return healthLeft;
        }
        set
        {
            healthLeft = value;
        }
    }

    public float HealthBonus
    {
        get
        {
            return healthBonus;
        }
        set
        {
            healthBonus = value;
        }
    }

    public int TimeBonus
    {
        get
        {
            return timeBonus;
        }
        set
        {
            timeBonus = value;
        }
    }

    public int CurrentWinStreak
    {
        get
        {
            return currentWinStreak;
        }
        set
        {
            currentWinStreak = value;
        }
    }

    public bool SuperKOBonus
    {
        get
        {
            return superKOBonus;
        }
        set
        {
            superKOBonus = value;
        }
    }

    public int CurrentScore
    {
        get
        {
            return currentScore;
        }
        set
        {
            currentScore = value;
        }
    }

    /// <summary>
    /// Starts FinishClosingLoadingScreen, which hides the loading screen behind a fade and starts
    /// the gameplay countdown.
    /// </summary>
    public void HandleLoadingScreenClosed()
    {
        StartCoroutine(FinishClosingLoadingScreen());
    }

    /// <summary>
    /// Hides the loading screen and starts GameplayManager.FinishCountdown while the view is fully
    /// black, then fades back in; this needs GameplayScreen and currentLevel from LoadGameplay.
    /// </summary>
    private IEnumerator FinishClosingLoadingScreen()
    {
        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 1f), 0.25f);
        yield return new WaitForSeconds(0.25f);

        LoadingScreen.SetActive(false);

        PlayerFinishedLoadingScreen();

        DOTween.To(() => this.transitionMaterial.color, x => this.transitionMaterial.color = x, new Color(0f, 0f, 0f, 0f), 0.25f);
        yield return new WaitForSeconds(0.25f);
    }

    /// <summary>
    /// Only false does anything: it calls LoadFinished on the loading screen component. True is
    /// ignored, and the screen's visibility is not changed here.
    /// </summary>
    public void ActivateLoadingScreen(bool b)
    {
        if (!b)
        {
            LoadingScreen.GetComponent<LoadingScreen>().LoadFinished();
        }
    }

    /// <summary>
    /// Passed, together with Cutscene, to CutsceneScreen.Init whenever the cutscene screen opens.
    /// </summary>
    public string LastScreen
    {
        get
        {
            return lastScreen;
        }
        set
        {
            lastScreen = value;
        }
    }

    public GameObject Cutscene
    {
        get
        {
            return cutscene;
        }
        set
        {
            cutscene = value;
        }
    }

    public bool getPopupActive()
    {
        return popupActive;
    }

    /// <summary>
    /// Passed to TutorialPopup.Init when the Tutorial popup opens.
    /// </summary>
    public string CurrentTutorial
    {
        get
        {
            return currentTutorial;
        }
        set
        {
            currentTutorial = value;
        }
    }

    /// <summary>
    /// Read by LevelSelectScreen.Init when level select opens, then reset to false by GoToScreen or
    /// LoadMainMenu.
    /// </summary>
    public bool DidComeFromGameplay
    {
        get
        {
            return didComeFromGameplay;
        }
        set
        {
            didComeFromGameplay = value;
        }
    }

    /// <summary>
    /// Seeded in Start; it names the Level_ bundle that LoadTurtleSelect loads and picks
    /// RevivePlayer's music band.
    /// </summary>
    public int LastLevelSelected
    {
        get
        {
            return lastLevelSelected;
        }
        set
        {
            lastLevelSelected = value;
        }
    }

    /// <summary>
    /// The countdown coroutine runs on this persistent object and gets the current level number;
    /// GameplayScreen and currentLevel must be loaded.
    /// </summary>
    public void PlayerFinishedLoadingScreen()
    {
        StartCoroutine(GameplayScreen.transform.Find("GameplayManager").GetComponent<GameplayManager>().FinishCountdown(currentLevel.LevelNumber));
    }

    public bool IsLoadingActive()
    {
        return LoadingScreen.activeSelf;
    }

    /// <summary>
    /// Values 1 to 5 map to audio controller bundles in LoadTurtleSelect and LoadGameplay;
    /// PlanetSurfaceScreen.Init also receives it.
    /// </summary>
    public int CurrentPlanet
    {
        get
        {
            return currentPlanet;
        }
        set
        {
            currentPlanet = value;
        }
    }

    /// <summary>
    /// This and the stat counters below are plain storage; this class only touches them through
    /// these accessors.
    /// </summary>
    public int CurrentRetry
    {
        get
        {
            return currentRetry;
        }
        set
        {
            currentRetry = value;
        }
    }

    public int CurrentEnemiesDefeated
    {
        get
        {
            return currentEnemiesDefeated;
        }
        set
        {
            currentEnemiesDefeated = value;
        }
    }

    public int SpecialPowersActivated
    {
        get
        {
            return specialPowersActivated;
        }
        set
        {
            specialPowersActivated = value;
        }
    }

    public int LongCombosChained
    {
        get
        {
            return longCombosChained;
        }
        set
        {
            longCombosChained = value;
        }
    }

    public int NumOfDizzyCombos
    {
        get
        {
            return numOfDizzyCombos;
        }
        set
        {
            numOfDizzyCombos = value;
        }
    }

    public string CurrentUpgradeCost
    {
        get
        {
            return currentUpgradeCost;
        }
        set
        {
            currentUpgradeCost = value;
        }
    }

    /// <summary>
    /// Passed to ContextualPopup.Init when the Contextual popup opens.
    /// </summary>
    public int CurrentContextualTutorial
    {
        get
        {
            return currentContextualTutorial;
        }
        set
        {
            currentContextualTutorial = value;
        }
    }

    /// <summary>
    /// Passed to TurtleSelectTipPopup.Init when the VsTips popup opens.
    /// </summary>
    public int CurrentVsScreenTip
    {
        get
        {
            return currentVsScreenTip;
        }
        set
        {
            currentVsScreenTip = value;
        }
    }

    public bool NotEnoughZemulaks
    {
        get
        {
            return notEnoughZemulaks;
        }
        set
        {
            notEnoughZemulaks = value;
        }
    }

    /// <summary>
    /// Returns the field itself rather than a copy of the array, so callers can change its entries;
    /// slots past index 3 share slot 0's Enemy.
    /// </summary>
    public Enemy[] CurrentEnemies
    {
        get
        {
            return currentEnemies;
        }
    }

    /// <summary>
    /// True only when a popup is current and it is the IAP popup; whether that popup is active is
    /// not checked.
    /// </summary>
    public bool IsCurrentPopupIAP()
    {
        if (currentPopup != null && currentPopup == IAPPopup)
        {
            return true;
        }

        return false;
    }
}

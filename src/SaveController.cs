/*
 * Keeps the player's progress, currency, tutorial flags, gear levels and audio settings in one
 * JSON save file under the persistent data path, and holds each value in a field so reads need no
 * disk access. On start it writes a default file if none exists, loads every value, picks a
 * localization table, starts the support, analytics and billing SDKs and sends startup segment
 * events. Most setters update their field, reread the whole file, change one key and write the
 * whole file back, so keys they do not touch are kept. It also grants return-visit currency,
 * schedules local notifications, gates voice-over by priority and times out internet checks from
 * Update.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using TMPro;
using Helpshift;
using System.Globalization;

/// <summary>
/// One live instance is published through Instance in Awake. Other classes, and this class's own
/// notification code, reach it that way, so the component must be awake before anything reads
/// Instance.
/// </summary>
public class SaveController : MonoBehaviour
{

    public static SaveController Instance;

    /// <summary>
    /// Cleared in Start when the save says the first cutscene has already played, so FirstCutscene
    /// returns null from then on.
    /// </summary>
    [SerializeField]
    private GameObject firstCutScene = null;

    /// <summary>
    /// LoadLanguageData keeps this font only when the chosen language is Russian, and
    /// CheckForRussian assigns it to text components.
    /// </summary>
    [SerializeField]
    private TMPro.TextMeshProFont russianFont = null;

    /// <summary>
    /// LoadLanguageData keeps this font only for the listed non-English, non-Russian languages, and
    /// CheckForRussian assigns it to text components.
    /// </summary>
    [SerializeField]
    private TMPro.TextMeshProFont nonEnglishFont = null;

    /// <summary>
    /// Holds only the chosen language's object from the LanguageData resource. GetLocalizedText
    /// indexes it, so it must be loaded before any localized text is requested.
    /// </summary>
    private JObject currentLanguage;
    private string savePath;
    private float voLevel;
    private float sfxLevel;
    private float musicLevel;
    /// <summary>
    /// These public tuning values are not read anywhere in this class.
    /// </summary>
    public float PlanetSelectTime = 10.0f;
    public float LevelSelectTime = 10.0f;
    public int LevelsPlayedWithoutUpgrading = 10;
    public int NumberOfLosses = 10;
    public int LevelsPlayedWithoutDizzyComboing = 10;
    public float NoMatchTime = 10.0f;
    public int LevelsPlayedWithoutStoppingBoardAttack = 10;
    public int NumberOfSpecialTilesNotUsed = 5;
    /// <summary>
    /// Number of purchases recorded by addIAPPurchased. Start uses it to choose startup segment
    /// events.
    /// </summary>
    private int iapsPurchased;
    /// <summary>
    /// Running sum of the amounts passed to addIAPPurchased. ShowFAQ and OpenChat use it to choose
    /// support tags.
    /// </summary>
    private int iapAmountPurchased;
    /// <summary>
    /// Result of the most recent CheckForFreeZemulaks, reset to 0 at the start of every check.
    /// Nothing here adds it to the Zemulaks balance; it is only exposed through FreeZemulaks.
    /// </summary>
    private int freeZemulaks = 0;

    /// <summary>
    /// Sets how many level score keys and replay slots the default save gets, and the value
    /// UnlockAllLevels writes.
    /// </summary>
    private int totalLevelCount = 96;

    private string lastSelectedTurtle;
    private int highestUnlockedLevel;
    /// <summary>
    /// Four ints per turtle name. From the reward cases and startup event names, index 0 is shield,
    /// 1 is punch and 2 is kick; index 3 is stored but never counted in the startup checks.
    /// </summary>
    private Dictionary<string, int[]> gearLevels;
    /// <summary>
    /// Index 0 is the daily grant; indexes 1, 2 and 3 are the grants for absences of at least 6, 13
    /// and 29 days.
    /// </summary>
    private int[] zemulaksTimeAmounts = { 50, 100, 200, 500 };
    /// <summary>
    /// Indexed by planet number minus one, so planets 1 to 5 map onto these five costs.
    /// </summary>
    private int[] reviveCost = { 85, 350, 800, 1250, 5500 };
    /// <summary>
    /// One row per currency pack. Column 0 is the amount text parsed by MadePurchase; column 1 is
    /// the display price, which SetGooglePrices overwrites with store prices.
    /// </summary>
    private string[,] zemulakPurchaseData = { { "4,000", "$1.99" }, { "10,000", "$2.99" }, { "25,000", "$6.99" } };
    /// <summary>
    /// Same rows as zemulakPurchaseData, but column 1 holds a plain decimal price written with
    /// invariant culture.
    /// </summary>
    private string[,] zemulakPurchaseDataUnformatted = { { "4,000", "1.99" }, { "10,000", "2.99" }, { "25,000", "6.99" } };
    private int irrillium;
    private int zemulaks;
    private string language;
    private bool playFirstCutscene;
    private bool showBossCounterText;
    private bool playerInvincible;
    private string currencyCode;
    private string countryCode;
    /// <summary>
    /// Set by CheckNextLevelUnlock and cleared only through the NewLevelUnlocked setter.
    /// </summary>
    private bool newLevelUnlocked;
    private string currentLanguageString;
    private HelpshiftSdk help;
    /// <summary>
    /// Shared by the CheckInternet coroutine, which raises and clears it, and by Update, which runs
    /// the timeout while it is set.
    /// </summary>
    bool checkingForInternet;
    float timeOutTimer = 0;
    /// <summary>
    /// Seconds Update lets a ping run before it gives up and shows the no-connection popup.
    /// </summary>
    float timeOutMaxTime = 5.0f;
    /// <summary>
    /// Kept only in memory, so each launch starts with it true.
    /// </summary>
    bool newTiles = true;

    public event Action UpdatedIrrillium;
    public event Action UpdatedZemulaks;

    private bool tutorialPlanetSelect;
    private bool tutorialLevelSelect;
    private bool tutorialUpgradeButton;
    private bool tutorialUpgradeScreen;
    private bool tutorialElementUsage;
    private bool tutorialDizzyCombo;
    private bool tutorialMatch;
    private bool tutorialCaptainVreen;
    private bool tutorialZombieHorde;
    private bool tutorialCaptainZombie;
    private bool tutorialSalCommander;
    private bool tutorialKingIceDragon;
    private bool tutorialMozar;
    private bool tutorialArmaggon;
    private bool tutorialDregg;
    private bool tutorialBoardInteract;
    private bool tutorialLeoSpecial;
    private bool tutorialMikeySpecial;
    private bool tutorialRaphSpecial;
    private bool tutorialDonSpecial;

    private int tutorialCurrentLevelsWithoutUpgrade;
    private int tutorialNumberOfLosses;
    private int tutorialCurrentLevelsWithoutDizzying;
    private bool tutorialDidLoseLastBossLevel;
    private int tutorialCurrentLevelsWithoutStoppingBoardAttack;
    private int tutorialSpecialTilesNotUsed;
    private int tutorialLeoSpecialTilesNotUsed;
    private int tutorialRaphSpecialTilesNotUsed;
    private int tutorialDonSpecialTilesNotUsed;
    private int tutorialMikeySpecialTilesNotUsed;
    private int tutorialDidNotMatchElement;
    /// <summary>
    /// Replay counts for every level, read from inside the tutorial object of the save file.
    /// </summary>
    private JArray currentLevelReplays;
    private bool tutorialDidPurchaseZemulaks;

    private bool finishedDownload;

    /// <summary>
    /// Metadata passed to the support SDK. It is filled by LoadLanguageData, ShowFAQ and OpenChat.
    /// Dictionary.Add throws on a key that already exists, so each of those paths starts from a
    /// cleared map, or runs only once per Start.
    /// </summary>
    private Dictionary<string, object> configMap = new Dictionary<string, object>();
    /// <summary>
    /// Priority of the voice line now playing. PlayVoiceOver refuses lower priorities until
    /// WaitForPriority sets this back to 0.
    /// </summary>
    private int currentPriority;

    /// <summary>
    /// Reported by IsButtonPressed. PressButton raises it for a short window, and
    /// SetIsButtonPressed can hold it.
    /// </summary>
    private bool pressingAButton;
    /// <summary>
    /// While true, the PressButton coroutine leaves pressingAButton raised when its wait ends.
    /// </summary>
    private bool buttonLocked;
    /// <summary>
    /// Kept only in memory, so the streak starts at 0 on each launch.
    /// </summary>
    private int loseStreak;
    private string currentTurtle;


    void Awake()
    {
        // Runs before any Start, so other components can reach the instance in their own Start.
        Instance = this;
    }


    /// <summary>
    /// Runs the whole load sequence: fonts, SDK setup, creating a default save when needed,
    /// language, settings, segment events, gear, free currency, notifications, writing the time
    /// stamps, and the store price query. ResetSaveData calls it again, so every step here must
    /// tolerate running twice.
    /// </summary>
    void Start()
    {
        // Runs before LoadLanguageData, so language is still null when it is logged and both font
        // fields are still assigned. The font choice comes from the system language, not from the
        // language field.
        CheckForRussian(this.gameObject);

        // Passed to queryInventory at the end of Start. SetGooglePrices then maps returned items
        // 0, 1 and 2 onto the three rows of zemulakPurchaseData by position.
        string[] googlePackageNames = new string[] {
            "com.brimevex.puzzlefighter.coinpack2",
            "com.brimevex.puzzlefighter.coinpack3",
            "com.brimevex.puzzlefighter.coinpack4"
        };

        //Helpshift setup
        help = HelpshiftSdk.getInstance();
        help.install(
                  "YOUR_HELPSHIFT_API_KEY",
                  "support.example",
                  "YOUR_HELPSHIFT_APP_ID");

        Upsight.init(
            "YOUR_UPSIGHT_APP_TOKEN",
            "YOUR_UPSIGHT_APP_SECRET",
            null);

        GoogleIAB.init("YOUR_GOOGLE_PLAY_PUBLIC_KEY");

        // Limits input to a single touch for the whole app.
        Input.multiTouchEnabled = false;

        Upsight.registerForPushNotifications();
        Upsight.requestAppOpen();

        // ResetSaveData removes both handlers before it calls Start again, so these subscriptions
        // are not doubled.
        UpsightManager.unlockedRewardEvent += UnlockedReward;
        UpsightManager.makePurchaseEvent += MadePurchase;

        MATBinding.Init("YOUR_MAT_ADVERTISER_ID", "YOUR_MAT_CONVERSION_KEY");
        MATBinding.SetPackageName("com.brimevex.puzzlefighter.googleplay");

        // The analytics SDK is started here; the SendDeltaDNAEvent methods below trigger events on
        // this same instance.
        DeltaDNA.SDK.Instance.StartSDK(
            "YOUR_DELTADNA_ENVIRONMENT_KEY",
            "http://collect.analytics.example/collect/api",
            "http://engage.analytics.example",
            DeltaDNA.SDK.AUTO_GENERATED_USER_ID);

        MATBinding.SetDelegate(true);
        MATBinding. MeasureSession();

        // Every later read and write goes through this path, which CheckForFreeZemulaksFromResume
        // also recomputes.
        savePath = Application.persistentDataPath + "/Save.txt";
        // A default file is written only when none exists, so an existing save is never replaced
        // here.
        if (File.Exists(savePath) == false)
        {
            // The default save as JSON text. Top-level keys hold settings, progress, currency,
            // time stamps and the four gear arrays. The tutorial object is left open so that the
            // per-level score keys and allLevelReplays can be added inside it.
            string output = "{ \"settings\": {\"music\": 0.5, \"sfx\": 0.75, \"vo\": 1}, " +
                                                            "\"finishDownload\": false, " +
                                                            "\"playFirstCutscene\": true, " +
                                                            "\"level\": 1, " +
                                                            "\"lastTime\": " + DateTime.Now.ToBinary().ToString() + ", " +
                                                            "\"dailyTime\": " + DateTime.Now.ToBinary().ToString() + ", " +
                                                            "\"irrillium\": 0, " +
                                                            "\"zemulaks\": 250, " +
                                                            "\"lastSelectedTurtle\": \"Leonardo\", " +
                                                            "\"iapsPurchased\": 0, " +
                                                            "\"iapAmountPurchased\": 0, " +
                                                            "\"Leonardo\": [0,0,0,0], " +
                                                            "\"Raphael\": [0,0,0,0], " +
                                                            "\"Donatello\": [0,0,0,0], " +
                                                            "\"Michelangelo\": [0,0,0,0], " +
                                                            "\"tutorial\": " +
                                                                    "{" +
                                                                        "\"planetSelect\": false, " +
                                                                        "\"levelSelect\": false, " +
                                                                        "\"upgradeButton\": false, " +
                                                                        "\"upgradeScreen\": false, " +
                                                                        "\"elementUsage\": false, " +
                                                                        "\"dizzyCombo\": false, " +
                                                                        "\"match\": false, " +
                                                                        "\"captainVreen\": false, " +
                                                                        "\"zombieHorde\": false, " +
                                                                        "\"captainZombie\": false, " +
                                                                        "\"salCommander\": false, " +
                                                                        "\"kingIceDragon\": false, " +
                                                                        "\"mozar\": false, " +
                                                                        "\"armaggon\": false, " +
                                                                        "\"dregg\": false, " +
                                                                        "\"boardInteract\": false, " +
                                                                        "\"leoSpecial\": false, " +
                                                                        "\"mikeySpecial\": false, " +
                                                                        "\"raphSpecial\": false, " +
                                                                        "\"donSpecial\": false, " +
                                                                        "\"currentLevelsWithoutUpgrade\": 0, " +
                                                                        "\"numberOfLosses\": 0, " +
                                                                        "\"currentLevelsWithoutDizzying\": 0, " +
                                                                        "\"didLoseLastBossLevel\": false, " +
                                                                        "\"currentLevelsWithoutStoppingBoardAttack\": 0, " +
                                                                        "\"leoSpecialTilesNotUsed\": 0, " +
                                                                        "\"raphSpecialTilesNotUsed\": 0, " +
                                                                        "\"donSpecialTilesNotUsed\": 0, " +
                                                                        "\"mikeySpecialTilesNotUsed\": 0, " +
                                                                        "\"tutorialDidNotMatchElement\": 0, " +
                                                                        "\"specialTilesNotUsed\": 0, " +
                                                                        "\"didPurchaseZemulaks\": false, ";
            // Writes level1 to level95, each followed by a comma. With totalLevelCount at 96 the
            // loop runs for i from 1 to 95, and level96 is added separately below.
            for (int i = 1; i < totalLevelCount; i++)
            {
                output += " \"level" + i + "\": 0,";
            }

            // The last level key is followed by allLevelReplays, so the JSON has no dangling
            // comma.
            output += " \"level96\": 0, " +
                    "\"allLevelReplays\": ";

            // One zero replay count per level, 96 in all. JArray.ToString yields valid JSON that
            // can be spliced into the text.
            JArray replayArray = new JArray();
            for (int i = 0; i < totalLevelCount; i++) {
                replayArray.Add(0);
            }

            output += replayArray.ToString();
            // The first brace closes the tutorial object and the second closes the root.
            output += "}}";

            File.WriteAllText(savePath, output); 
        }

        // The file is read after it may have been created, so a first launch goes through the same
        // load path as later launches.
        JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));

        Debug.Log("\n\n\n\n\n\n\n\n\n\n\nBEFORE LOAD LANGUAGE DATA");
        // Must come before UpdateLocalNotifications, whose messages are built with
        // GetLocalizedText.
        LoadLanguageData();

        //Getting audio settings
        JObject isolatedAudio = JObject.Parse(isolatedObject["settings"].ToString());
        // Values were stored as JSON numbers, and float.Parse reads their text.
        musicLevel = float.Parse(isolatedAudio["music"].ToString());
        sfxLevel = float.Parse(isolatedAudio["sfx"].ToString());
        voLevel = float.Parse(isolatedAudio["vo"].ToString());

        //Last selected turtle
        lastSelectedTurtle = isolatedObject["lastSelectedTurtle"].ToString();

        //Highest unlocked level
		highestUnlockedLevel = int.Parse(isolatedObject["level"].ToString());

		// Sends one startup request for the player's progress bracket. The checks run from the top
		// and the first match wins. For example, 50 sends lvl49to59, 96 sends lvl85to96 because
		// only values above 96 count as all complete, and 1 to 5 send nothing.
		if (highestUnlockedLevel > totalLevelCount) {
			Upsight.sendContentRequest("app_start_allcomplete", false, true, null);
		} else if (highestUnlockedLevel > 84) {
			Upsight.sendContentRequest("app_start_lvl85to96", false, true, null);
		} else if (highestUnlockedLevel > 71) {
			Upsight.sendContentRequest("app_start_lvl72to84", false, true, null);
		} else if (highestUnlockedLevel > 59) {
			Upsight.sendContentRequest("app_start_lvl60to71", false, true, null);
		} else if (highestUnlockedLevel > 48) {
			Upsight.sendContentRequest("app_start_lvl49to59", false, true, null);
		} else if (highestUnlockedLevel > 35) {
			Upsight.sendContentRequest("app_start_lvl36to48", false, true, null);
		} else if (highestUnlockedLevel > 23) {
			Upsight.sendContentRequest("app_start_lvl24to35", false, true, null);
		} else if (highestUnlockedLevel > 11) {
			Upsight.sendContentRequest("app_start_lvl12to23", false, true, null);
		} else if (highestUnlockedLevel > 5) {
			Upsight.sendContentRequest("app_start_lvl6to11", false, true, null);
		}
        //Get IAPs Purchased before
        iapsPurchased = int.Parse(isolatedObject["iapsPurchased"].ToString());
        iapAmountPurchased = int.Parse(isolatedObject["iapAmountPurchased"].ToString());

		// Sends either noIAP or yesIAP_any, then at most one count bucket. For example, 3
		// purchases send yesIAP_any and yesIAP_3to4, and 0 sends only noIAP.
		if (iapsPurchased == 0) {
			Upsight.sendContentRequest("app_start_noIAP", false, true, null);
		} else {
			Upsight.sendContentRequest("app_start_yesIAP_any", false, true, null);
		}
		if (iapsPurchased == 1) {
			Upsight.sendContentRequest("app_start_yesIAP_1", false, true, null);
		}
		if (iapsPurchased == 2) {
			Upsight.sendContentRequest("app_start_yesIAP_2", false, true, null);
		}
		if (iapsPurchased == 3 || iapsPurchased == 4) {
			Upsight.sendContentRequest("app_start_yesIAP_3to4", false, true, null);
		}
		if (iapsPurchased > 4) {
			Upsight.sendContentRequest("app_start_yesIAP_5ormore", false, true, null);
		}

        //Irrillum and Zemulaks
        irrillium = int.Parse(isolatedObject["irrillium"].ToString());
        zemulaks = int.Parse(isolatedObject["zemulaks"].ToString());

		// bool.Parse accepts the True and False text that JSON booleans produce, whatever the
		// case.
		finishedDownload = bool.Parse(isolatedObject["finishDownload"].ToString());

        playFirstCutscene = bool.Parse(isolatedObject["playFirstCutscene"].ToString());

        // Once the cutscene has played, the field is dropped so FirstCutscene returns null.
        if(playFirstCutscene == false)
        {
            firstCutScene = null;
        }

        // Every key read here must exist in the save file. A missing key gives a null token, and
        // calling ToString on it throws and stops Start.
        tutorialPlanetSelect        = bool.Parse(isolatedObject["tutorial"]["planetSelect"].ToString());
        tutorialLevelSelect         = bool.Parse(isolatedObject["tutorial"]["levelSelect"].ToString());
        tutorialUpgradeButton       = bool.Parse(isolatedObject["tutorial"]["upgradeButton"].ToString());
        tutorialUpgradeScreen       = bool.Parse(isolatedObject["tutorial"]["upgradeScreen"].ToString());
        tutorialElementUsage        = bool.Parse(isolatedObject["tutorial"]["elementUsage"].ToString());
        tutorialDizzyCombo          = bool.Parse(isolatedObject["tutorial"]["dizzyCombo"].ToString());
        tutorialMatch               = bool.Parse(isolatedObject["tutorial"]["match"].ToString());
        tutorialCaptainVreen        = bool.Parse(isolatedObject["tutorial"]["captainVreen"].ToString());
        tutorialZombieHorde         = bool.Parse(isolatedObject["tutorial"]["zombieHorde"].ToString());
        tutorialCaptainZombie       = bool.Parse(isolatedObject["tutorial"]["captainZombie"].ToString());
        tutorialSalCommander        = bool.Parse(isolatedObject["tutorial"]["salCommander"].ToString());
        tutorialKingIceDragon       = bool.Parse(isolatedObject["tutorial"]["kingIceDragon"].ToString());
        tutorialMozar               = bool.Parse(isolatedObject["tutorial"]["mozar"].ToString());
        tutorialArmaggon            = bool.Parse(isolatedObject["tutorial"]["armaggon"].ToString());
        tutorialDregg               = bool.Parse(isolatedObject["tutorial"]["dregg"].ToString());
        tutorialBoardInteract       = bool.Parse(isolatedObject["tutorial"]["boardInteract"].ToString());
        tutorialLeoSpecial          = bool.Parse(isolatedObject["tutorial"]["leoSpecial"].ToString());
        tutorialMikeySpecial        = bool.Parse(isolatedObject["tutorial"]["mikeySpecial"].ToString());
        tutorialRaphSpecial         = bool.Parse(isolatedObject["tutorial"]["raphSpecial"].ToString());
        tutorialDonSpecial          = bool.Parse(isolatedObject["tutorial"]["donSpecial"].ToString());

        tutorialCurrentLevelsWithoutUpgrade                 = int.Parse(isolatedObject["tutorial"]["currentLevelsWithoutUpgrade"].ToString());
        tutorialNumberOfLosses                              = int.Parse(isolatedObject["tutorial"]["numberOfLosses"].ToString());
        tutorialCurrentLevelsWithoutDizzying                = int.Parse(isolatedObject["tutorial"]["currentLevelsWithoutDizzying"].ToString());
        tutorialDidLoseLastBossLevel                        = bool.Parse(isolatedObject["tutorial"]["didLoseLastBossLevel"].ToString());
        tutorialCurrentLevelsWithoutStoppingBoardAttack     = int.Parse(isolatedObject["tutorial"]["currentLevelsWithoutStoppingBoardAttack"].ToString());
        tutorialLeoSpecialTilesNotUsed                      = int.Parse(isolatedObject["tutorial"]["leoSpecialTilesNotUsed"].ToString());
        tutorialRaphSpecialTilesNotUsed                     = int.Parse(isolatedObject["tutorial"]["raphSpecialTilesNotUsed"].ToString());
        tutorialDonSpecialTilesNotUsed                      = int.Parse(isolatedObject["tutorial"]["donSpecialTilesNotUsed"].ToString());
        tutorialMikeySpecialTilesNotUsed                    = int.Parse(isolatedObject["tutorial"]["mikeySpecialTilesNotUsed"].ToString());
        tutorialDidNotMatchElement                          = int.Parse(isolatedObject["tutorial"]["tutorialDidNotMatchElement"].ToString());
        tutorialSpecialTilesNotUsed                         = int.Parse(isolatedObject["tutorial"]["specialTilesNotUsed"].ToString());
        tutorialDidPurchaseZemulaks                         = bool.Parse(isolatedObject["tutorial"]["didPurchaseZemulaks"].ToString());

        // Replay counts live inside the tutorial object, next to the per-level score keys.
        currentLevelReplays = JArray.Parse(isolatedObject["tutorial"]["allLevelReplays"].ToString());

        //Character gear levels
        gearLevels = new Dictionary<string, int[]>();

        // Rows follow the order Leonardo, Raphael, Donatello, Michelangelo; columns are gear slots
        // 0 to 2. It is only used for the startup upgrade events below.
        int[,] upgradeCount = new int[4, 3];

        // Each turtle's array must hold at least four entries, because indexes 0 to 3 are read.
        JArray isolatedGearLevels = JArray.Parse(isolatedObject["Leonardo"].ToString());
        int[] gearLevelArray = new int[] {   int.Parse(isolatedGearLevels[0].ToString()),
                                            int.Parse(isolatedGearLevels[1].ToString()),
                                            int.Parse(isolatedGearLevels[2].ToString()),
                                            int.Parse(isolatedGearLevels[3].ToString())};
        // gearLevels is rebuilt as a new dictionary just above, so these Adds do not throw when
        // Start runs again.
        gearLevels.Add("Leonardo", gearLevelArray);
        upgradeCount[0, 0] = int.Parse(isolatedGearLevels[0].ToString());
        upgradeCount[0, 1] = int.Parse(isolatedGearLevels[1].ToString());
        upgradeCount[0, 2] = int.Parse(isolatedGearLevels[2].ToString());

        isolatedGearLevels = JArray.Parse(isolatedObject["Raphael"].ToString());
        gearLevelArray = new int[] {    int.Parse(isolatedGearLevels[0].ToString()),
                                        int.Parse(isolatedGearLevels[1].ToString()),
                                        int.Parse(isolatedGearLevels[2].ToString()),
                                        int.Parse(isolatedGearLevels[3].ToString())};
        gearLevels.Add("Raphael", gearLevelArray);
        upgradeCount[1, 0] = int.Parse(isolatedGearLevels[0].ToString());
        upgradeCount[1, 1] = int.Parse(isolatedGearLevels[1].ToString());
        upgradeCount[1, 2] = int.Parse(isolatedGearLevels[2].ToString());

        isolatedGearLevels = JArray.Parse(isolatedObject["Donatello"].ToString());
        gearLevelArray = new int[] {    int.Parse(isolatedGearLevels[0].ToString()),
                                        int.Parse(isolatedGearLevels[1].ToString()),
                                        int.Parse(isolatedGearLevels[2].ToString()),
                                        int.Parse(isolatedGearLevels[3].ToString())};
        gearLevels.Add("Donatello", gearLevelArray);
        upgradeCount[2, 0] = int.Parse(isolatedGearLevels[0].ToString());
        upgradeCount[2, 1] = int.Parse(isolatedGearLevels[1].ToString());
        upgradeCount[2, 2] = int.Parse(isolatedGearLevels[2].ToString());

        isolatedGearLevels = JArray.Parse(isolatedObject["Michelangelo"].ToString());
        gearLevelArray = new int[] {    int.Parse(isolatedGearLevels[0].ToString()),
                                        int.Parse(isolatedGearLevels[1].ToString()),
                                        int.Parse(isolatedGearLevels[2].ToString()),
                                        int.Parse(isolatedGearLevels[3].ToString())};
        gearLevels.Add("Michelangelo", gearLevelArray);
        upgradeCount[3, 0] = int.Parse(isolatedGearLevels[0].ToString());
        upgradeCount[3, 1] = int.Parse(isolatedGearLevels[1].ToString());
        upgradeCount[3, 2] = int.Parse(isolatedGearLevels[2].ToString());

		// Sends none when no turtle has upgraded any of the three counted slots. Each check below
		// also fires for its own slot, so a player whose only upgrade is one kick gets notshield
		// and notpunch but neither none nor notkick.
		if ( (upgradeCount[0, 0] + upgradeCount[1, 0] + upgradeCount[2, 0] + upgradeCount[3, 0] +
			  upgradeCount[0, 1] + upgradeCount[1, 1] + upgradeCount[2, 1] + upgradeCount[3, 1] +
			  upgradeCount[0, 2] + upgradeCount[1, 2] + upgradeCount[2, 2] + upgradeCount[3, 2]) == 0) {
			Upsight.sendContentRequest("app_start_upgrades_none", false, true, null);
		}
		if (upgradeCount[0, 0] + upgradeCount[1, 0] + upgradeCount[2, 0] + upgradeCount[3, 0] == 0) {
			Upsight.sendContentRequest("app_start_upgrades_notshield", false, true, null);
		}
		if (upgradeCount[0, 1] + upgradeCount[1, 1] + upgradeCount[2, 1] + upgradeCount[3, 1] == 0) {
			Upsight.sendContentRequest("app_start_upgrades_notpunch", false, true, null);
		}
		if (upgradeCount[0, 2] + upgradeCount[1, 2] + upgradeCount[2, 2] + upgradeCount[3, 2] == 0) {
			Upsight.sendContentRequest("app_start_upgrades_notkick", false, true, null);
		}

        //Set the audio levels
        AudioController.SetCategoryVolume("Music", musicLevel);
        AudioController.SetCategoryVolume("SFX", sfxLevel);
        AudioController.SetCategoryVolume("VO", voLevel);

        // Times are stored as DateTime.ToBinary longs, and FromBinary restores both the value and
        // its Kind.
        DateTime lastTimePlayed = DateTime.FromBinary(long.Parse(isolatedObject["lastTime"].ToString()));
        DateTime dailyTimePlayed = DateTime.FromBinary(long.Parse(isolatedObject["dailyTime"].ToString()));

        //Check for any free Zemulaks
        CheckForFreeZemulaks(lastTimePlayed, ref dailyTimePlayed);

        //Check for local notifications
        UpdateLocalNotifications(dailyTimePlayed);

        //Save the new time played
        isolatedObject["lastTime"] = DateTime.Now.ToBinary().ToString();
        isolatedObject["dailyTime"] = dailyTimePlayed.ToBinary().ToString();

        // The whole object is written back, so all loaded keys are kept alongside the new stamps.
        File.WriteAllText(savePath, isolatedObject.ToString());

        Upsight.sendContentRequest("app_start", false, true , null);


        // Started by name; it waits a fixed time for the inventory query started just above.
        GoogleIAB.queryInventory( googlePackageNames );

        StartCoroutine("SetGooglePrices");

    }

    /// <summary>
    /// Repeats the time-stamp part of Start for a resumed session: grant check, notifications and
    /// new stamps. It does nothing when the save file does not exist.
    /// </summary>
    public void CheckForFreeZemulaksFromResume()
    {
        // The path is rebuilt here because the method may be called before Start has set savePath.
        if (File.Exists(Application.persistentDataPath + "/Save.txt"))
        {
            Debug.Log("CheckForFreeZemulaksFromResume");
            savePath = Application.persistentDataPath + "/Save.txt";
            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            DateTime lastTimePlayed = DateTime.FromBinary(long.Parse(isolatedObject["lastTime"].ToString()));
            DateTime dailyTimePlayed = DateTime.FromBinary(long.Parse(isolatedObject["dailyTime"].ToString()));
            CheckForFreeZemulaks(lastTimePlayed, ref dailyTimePlayed);
            UpdateLocalNotifications(dailyTimePlayed);
            isolatedObject["lastTime"] = DateTime.Now.ToBinary().ToString();
            isolatedObject["dailyTime"] = dailyTimePlayed.ToBinary().ToString();
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

	void OnApplicationFocus(bool hasFocus) {
		// The engine passes true when focus is gained; only that is a resume.
		if (!hasFocus) {
			return;
		}
		Upsight.requestAppOpen();
        Upsight.sendContentRequest("app_resume", false, true, null);
	}

    // ====================================================================== //
    // IAP-Getters and Setters
    // ====================================================================== //
    public void addIAPPurchased(int amount)
    {
        // Counts one purchase and adds the amount to the running sum, keeping both the fields and
        // the file in step.
        JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));

        iapsPurchased = iapsPurchased + 1;
        iapAmountPurchased = iapAmountPurchased + amount;
        isolatedObject["iapsPurchased"] = iapsPurchased;
        isolatedObject["iapAmountPurchased"] = iapAmountPurchased;

        File.WriteAllText(savePath, isolatedObject.ToString());
    }

    // ====================================================================== //
    // Googles IAP functions
    // ====================================================================== //
    private void serviceNotReadyHandler(string error) {
        // Only logs the failure; the error text is not used.
        Debug.Log("Service is not ready");
    }

    private void serviceReadyHandler() {
        Debug.Log("Service is ready");
    }

    /// <summary>
    /// Waits three seconds for the inventory query, then copies store prices into the price tables.
    /// If fewer than three items have arrived, the default prices stay.
    /// </summary>
    public IEnumerator SetGooglePrices(){
        Debug.Log("Waiting 3 seconds!!!");
        yield return new WaitForSeconds(3);
        Debug.Log("Number of items: " + GoogleIABEventListener.AvailableItems.Count);
        // More than 2 means at least the three items indexed below are present.
        if( GoogleIABEventListener.AvailableItems != null && GoogleIABEventListener.AvailableItems.Count > 2 ){
            zemulakPurchaseData[0, 1] = GoogleIABEventListener.AvailableItems[0].price;
            zemulakPurchaseData[1, 1] = GoogleIABEventListener.AvailableItems[1].price;
            zemulakPurchaseData[2, 1] = GoogleIABEventListener.AvailableItems[2].price;

            // Micro-units are divided by a million, so 1990000 becomes 1.99. Invariant culture
            // keeps the decimal point whatever the device locale.
            zemulakPurchaseDataUnformatted[0, 1] = (GoogleIABEventListener.AvailableItems[0].priceAmountMicros / 1000000.0).ToString(CultureInfo.InvariantCulture);
            zemulakPurchaseDataUnformatted[1, 1] = (GoogleIABEventListener.AvailableItems[1].priceAmountMicros / 1000000.0).ToString(CultureInfo.InvariantCulture);
            zemulakPurchaseDataUnformatted[2, 1] = (GoogleIABEventListener.AvailableItems[2].priceAmountMicros / 1000000.0).ToString(CultureInfo.InvariantCulture);

            Debug.Log("MY PRICES ARE: " + GoogleIABEventListener.AvailableItems[0].price + " " + GoogleIABEventListener.AvailableItems[1].price + " " + GoogleIABEventListener.AvailableItems[2].price);
            // Both codes are taken from the first item only.
            currencyCode = GoogleIABEventListener.AvailableItems[0].priceCurrencyCode;
            countryCode = GoogleIABEventListener.AvailableItems[0].priceCurrencyCode;
        }
    }

    // ====================================================================== //
    // Special tile count for tutorial getters and setters
    // ====================================================================== //

    public void addSpecialUnused()
    {
        // Works on the file alone. The tutorialSpecialTilesNotUsed field is not changed, so the
        // TutorialSpecialTilesNotUsed getter keeps its old value until the next Start.
        JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
        isolatedObject["tutorial"]["specialTilesNotUsed"] = int.Parse(isolatedObject["tutorial"]["specialTilesNotUsed"].ToString()) + 1;
        File.WriteAllText(savePath, isolatedObject.ToString());
    }

    /// <summary>
    /// Reads the count from the file, not from the field, so it sees increments made by
    /// addSpecialUnused.
    /// </summary>
    public int getSpecialUnused()
    {
        JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
        return int.Parse(isolatedObject["tutorial"]["specialTilesNotUsed"].ToString());
    }

    /// <summary>
    /// Stores a score for the level last selected, under the levelN key inside the tutorial object.
    /// </summary>
    public void setNewHighScore(int highscore)
    {
        JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));

        string level = "level" + ScreenManager.Instance.LastLevelSelected;

        // Only raises the stored score: with 1200 stored, 900 leaves 1200. The file is rewritten
        // in either case. A level number with no key gives a null token and throws.
        if (int.Parse(isolatedObject["tutorial"][level].ToString()) < highscore)
        {
            isolatedObject["tutorial"][level] = highscore;
        }

        File.WriteAllText(savePath, isolatedObject.ToString());
    }

    /// <summary>
    /// Reads the same levelN key that setNewHighScore writes, for the level last selected.
    /// </summary>
    public int getHighScore()
    {
        JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));

        string level = "level" + ScreenManager.Instance.LastLevelSelected;

        return int.Parse(isolatedObject["tutorial"][level].ToString());
    }


    // ====================================================================== //
    // Load language data
    // ====================================================================== //
    private void LoadLanguageData()
    {
        JObject languageData = null;

        // The LanguageData text resource must exist and hold one object per language key.
        TextAsset languageDataFromFile = (TextAsset)Resources.Load("LanguageData", typeof(TextAsset));
        languageData = JObject.Parse(languageDataFromFile.text);

        //Setting the correct language
        language = "english";

        // Logs the hours component of the local UTC offset, the same value the Spanish case tests.
        Debug.Log("UTC offset: " + TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).Hours );

        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                language = "french";
                // This Add runs once per Start. ResetSaveData clears the map before it calls Start
                // again, so the key is not added twice.
                configMap.Add("enableContactUs", "never");
                //Disable Helpshift Contact Us
                HelpshiftConfig.Instance.ContactUs = 1;
                break;
            
            case SystemLanguage.Italian:
                language = "italian";
                configMap.Add("enableContactUs", "never");
                //Disable Helpshift Contact Us
                HelpshiftConfig.Instance.ContactUs = 1;
                break;
            
            case SystemLanguage.Spanish:
                // Picks la_spanish when the whole-hour UTC offset lies from -3 to -8. For example,
                // -5 gives la_spanish, while -2, +1 or -9 give spanish. Half-hour zones use only
                // their hours part, so -3:30 counts as -3.
                if (TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).Hours < -2 && TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).Hours > -9 )
                {
                    language = "la_spanish";
                }
                else
                {
                    language = "spanish";
                }
                configMap.Add("enableContactUs", "never");
                //Disable Helpshift Contact Us
                HelpshiftConfig.Instance.ContactUs = 1;
                break;
            
            case SystemLanguage.Russian:
                language = "russian";
                configMap.Add("enableContactUs", "never");
                //Disable Helpshift Contact Us
                HelpshiftConfig.Instance.ContactUs = 1;
                break;
            
            case SystemLanguage.German:
                language = "german";
                configMap.Add("enableContactUs", "never");
                //Disable Helpshift Contact Us
                HelpshiftConfig.Instance.ContactUs = 1;
                break;
            
            case SystemLanguage.Dutch:
                language = "dutch";
                configMap.Add("enableContactUs", "never");
                //Disable Helpshift Contact Us
                HelpshiftConfig.Instance.ContactUs = 1;
                break;
            
            case SystemLanguage.Portuguese:
                language = "portuguese";
                configMap.Add("enableContactUs", "never");
                //Disable Helpshift Contact Us
                HelpshiftConfig.Instance.ContactUs = 1;
                break;
        }
        // CurrentLanguageString exposes this choice.
        currentLanguageString = language;

        // Keeps at most one special font. Russian keeps russianFont, the other listed languages
        // keep nonEnglishFont, and English keeps neither.
        if( language == "russian" || language == "english" ){
            nonEnglishFont = null;
        }
        if( language != "russian" ){
            russianFont = null;
        }

        // The resource must hold an object under the chosen key, or indexing returns null and
        // ToString throws.
        currentLanguage = JObject.Parse(languageData[language].ToString());
        Debug.Log("\n\n\n\n\n\n\n\n\n\n\nFINISHED LOAD LOCALIZATION");
    }


    // ====================================================================== //
    // Check for daily and 6, 13 and 29 day return zemulaks
    // ====================================================================== //
    private void CheckForFreeZemulaks(DateTime lastTime, ref DateTime dailyTime)
    {
        //Check lastTime first
        freeZemulaks = 0;
        // TimeSpan.Days truncates to whole days, so 5 days and 23 hours counts as 5 and earns no
        // absence grant.
        int daysDifference = (DateTime.Now - lastTime).Days;

        // For example, 14 days away gives 200, 30 days gives 500 and 6 days gives 100.
        if (daysDifference >= 29)
        {
            freeZemulaks = zemulaksTimeAmounts[3];
        }
        else if (daysDifference >= 13)
        {
            freeZemulaks = zemulaksTimeAmounts[2];
        }
        else if (daysDifference >= 6)
        {
            freeZemulaks = zemulaksTimeAmounts[1];
        }

        //Check dailyTime later on
        daysDifference = (DateTime.Now - dailyTime).Days;

        // For example, 3 days since lastTime and 2 since dailyTime gives 50 and moves dailyTime to
        // now. When an absence tier applied, dailyTime is left where it was.
        if (daysDifference >= 1 && freeZemulaks == 0)
        {
            freeZemulaks = zemulaksTimeAmounts[0];
            dailyTime = DateTime.Now;
        }
    }

    /// <summary>
    /// Schedules five notifications, each with a fixed ID and a message built from two localized
    /// parts. It relies on LoadLanguageData having run, because GetLocalizedText indexes the loaded
    /// table.
    /// </summary>
    private void UpdateLocalNotifications(DateTime dailyTime)
    {
        //Daily reward
        ELANNotification notification = new ELANNotification();
        notification.message = SaveController.Instance.GetLocalizedText("local_notification_daily_1")
            + SaveController.Instance.GetLocalizedText("local_notification_daily_2");
        // The same value is used as both the first delay and the repeat interval.
        notification.delay = 86430;
        notification.title = "TMNT: Battle Match";
        notification.repetition = 86430;
        notification.ID = 1;
        notification.send();

        //6 day reward
        notification = new ELANNotification();
        notification.message = SaveController.Instance.GetLocalizedText("local_notification_inactive_1")
            + SaveController.Instance.GetLocalizedText("local_notification_inactive_2");
        // The inactive reminders all share one message and one repeat interval and differ only in
        // first delay and ID.
        notification.delay = 518430;
        notification.title = "TMNT: Battle Match";
        notification.repetition = 259230;
        notification.ID = 20;
        notification.send();

        //13 day reward
        notification = new ELANNotification();
        notification.message = SaveController.Instance.GetLocalizedText("local_notification_inactive_1")
            + SaveController.Instance.GetLocalizedText("local_notification_inactive_2");
        notification.delay = 1123230;
        notification.title = "TMNT: Battle Match";
        notification.repetition = 259230;
        notification.ID = 300;
        notification.send();

        //29 day reward
        notification = new ELANNotification();
        notification.message = SaveController.Instance.GetLocalizedText("local_notification_inactive_1")
            + SaveController.Instance.GetLocalizedText("local_notification_inactive_2");
        notification.delay = 2505630;
        notification.title = "TMNT: Battle Match";
        notification.repetition = 259230;
        notification.ID = 4000;
        notification.send();

        // This last notification uses the inactive message with the daily notification's first
        // delay.
        notification = new ELANNotification();
        notification.message = SaveController.Instance.GetLocalizedText("local_notification_inactive_1")
            + SaveController.Instance.GetLocalizedText("local_notification_inactive_2");
        notification.delay = 86430;
        notification.title = "TMNT: Battle Match";
        notification.repetition = 259230;
        notification.ID = 50000;
        notification.send();

    }

    /// <summary>
    /// Acts as the watchdog for CheckInternet. While the check runs it adds frame time, and at five
    /// seconds it stops the coroutine, resets the timer and shows the NoWifi popup. If the ping
    /// finishes first, CheckInternet clears the flag and no popup appears.
    /// </summary>
    void Update()
    {

        if (checkingForInternet)
        {
            timeOutTimer += Time.deltaTime;

            if (timeOutTimer >= timeOutMaxTime)
            {
                checkingForInternet = false;
                // Stopped by name, which works because CheckForInternet started it by name.
                StopCoroutine("CheckInternet");
                timeOutTimer = 0;
                ScreenManager.Instance.ShowPopup("NoWifi");
            }
        }


    }

    public int getHelpNotificationCount()
    {
        // Asks the support SDK for its pending notification count.
        return HelpshiftSdk.getInstance().getNotificationCount(false);
    }

    /// <summary>
    /// Falls back to the key itself, so a missing key such as abc is shown as abc. It depends on
    /// currentLanguage having been loaded.
    /// </summary>
    public string GetLocalizedText(string s)
    {

        if (currentLanguage[s] != null)
        {
            return currentLanguage[s].ToString();
        }

        return s;

    }

    /// <summary>
    /// Only starts the internet check, which shows a popup if no reply arrives in time.
    /// </summary>
    public void OpenGameCenter()
    {
        Instance.CheckForInternet();
    }

    /// <summary>
    /// Stores the three volumes in the fields and in the settings object of the file.
    /// AudioController volumes are not touched here.
    /// </summary>
    public void SaveSettings(float music, float sfx, float vo)
    {

        musicLevel = music;
        sfxLevel = sfx;
        voLevel = vo;

        JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
        // The settings object is parsed separately, changed, and put back whole under the settings
        // key.
        JObject isolatedAudio = JObject.Parse(isolatedObject["settings"].ToString());
        isolatedAudio["music"] = musicLevel;
        isolatedAudio["sfx"] = sfxLevel;
        isolatedAudio["vo"] = voLevel;
        isolatedObject["settings"] = isolatedAudio;
        File.WriteAllText(savePath, isolatedObject.ToString());
    }

    /// <summary>
    /// Rebuilds the metadata from scratch, so the Adds below cannot hit existing keys. Tags are
    /// chosen by the purchase sum: 150 gives Whale, 15 gives 10, 3 gives Spender and 0 gives
    /// NoMoneySpent.
    /// </summary>
    public void ShowFAQ(){
        configMap.Clear();
        // Language is english for every system language outside the switch in LoadLanguageData, so
        // only the listed languages take this branch.
        if (Instance.Language != "english")
        {
            configMap.Add("enableContactUs", "never");
            // Disable Helpshift Contact Us
            HelpshiftConfig.Instance.ContactUs = 1;
        }
        configMap.Add("Current Level", Instance.highestUnlockedLevel);
        configMap.Add("Current Zemulaks", Instance.zemulaks);
        
        if (iapAmountPurchased >= 100 ){
            configMap.Add("hs-tags", new string[] { "Whale" });
        }
        else if( iapAmountPurchased >= 10 ){
            configMap.Add("hs-tags", new string[] { "10" });
        }
        else if( iapAmountPurchased >= 1 ){
            configMap.Add("hs-tags", new string[] { "Spender" });
        }
        else {
            configMap.Add("hs-tags", new string[] { "NoMoneySpent" });
        }
        Debug.Log(string.Format("OPENING HELPSHIFT"));
        
        // The same map is sent as metadata and used to open the FAQ view.
        help.updateMetaData(configMap);
        help.showFAQsWithMeta(configMap);
    }

    /// <summary>
    /// Builds the same metadata and tags as ShowFAQ, then opens a conversation. Unlike ShowFAQ, it
    /// does not change the ContactUs setting.
    /// </summary>
    public void OpenChat()
    {
        configMap.Clear();
        if (Instance.Language != "english")
        {
            configMap.Add("enableContactUs", "never");
        }
        configMap.Add("Current Level", Instance.highestUnlockedLevel);
        configMap.Add("Current Zemulaks", Instance.zemulaks);
        if (iapAmountPurchased >= 100 )
        {
            configMap.Add("hs-tags", new string[] { "Whale" });
        }
        else if ( iapAmountPurchased >= 10 )
        {
            configMap.Add("hs-tags", new string[] { "10" });
        }
        else if ( iapAmountPurchased >= 1 )
        {
            configMap.Add("hs-tags", new string[] { "Spender" });
        }
        else
        {
            configMap.Add("hs-tags", new string[] { "NoMoneySpent" });
        }
        help.updateMetaData(configMap);
        help.showConversationWithMeta(configMap);
    }

    public void RateApp()
    {
        string appReviewUrl = string.Empty;
        help.showAlertToRateAppWithURL(appReviewUrl);
    }

    public float GetMusicLevel()
    {
        return musicLevel;
    }

    public float GetSFXLevel()
    {
        return sfxLevel;
    }

    public float GetVOLevel()
    {
        return voLevel;
    }

    public string GetLastSelectedTurtle()
    {
        return lastSelectedTurtle;
    }

    /// <summary>
    /// Persists the last selected turtle under a top-level key, where Start reads it on the next
    /// launch.
    /// </summary>
    public void SetLastSelectedTurtle(string s)
    {
        lastSelectedTurtle = s;

        JObject isolatedObject = JObject.Parse( File.ReadAllText( savePath ) );
        isolatedObject["lastSelectedTurtle"] = lastSelectedTurtle;
        File.WriteAllText(savePath, isolatedObject.ToString());
    }

    /// <summary>
    /// Only flips the in-memory flag; nothing is saved.
    /// </summary>
    public void toogleNewTiles()
    {
        newTiles = !newTiles;
    }

    public bool getNewTiles()
    {
        return newTiles;
    }

    /// <summary>
    /// Backs the top-level level key, which is the progress frontier and not a per-level score.
    /// </summary>
    public int HighestUnlockedLevel
    {
        get { return highestUnlockedLevel; }
        set
        {
            highestUnlockedLevel = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["level"] = highestUnlockedLevel;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    /// <summary>
    /// Advances progress only when the level just played is the frontier. For example, with 7
    /// unlocked, finishing 7 moves to 8 and raises the flag, while finishing 5 changes nothing.
    /// </summary>
    public void CheckNextLevelUnlock()
    {
        if (ScreenManager.Instance.CurrentLevel.LevelNumber == highestUnlockedLevel)
        {
            HighestUnlockedLevel++;

            // After levels 12, 36, 60 and 72 the frontier still advances, but newLevelUnlocked is
            // not raised.
            if (ScreenManager.Instance.CurrentLevel.LevelNumber != 12 && ScreenManager.Instance.CurrentLevel.LevelNumber != 36 && ScreenManager.Instance.CurrentLevel.LevelNumber != 60 && ScreenManager.Instance.CurrentLevel.LevelNumber != 72)
            {
                newLevelUnlocked = true;
            }
        }
    }

    /// <summary>
    /// Returns the stored array itself, so changes a caller makes reach gearLevels without being
    /// saved. An unknown turtle name throws KeyNotFoundException.
    /// </summary>
    public int[] GetGearLevels(string turtle)
    {
        return gearLevels[turtle];
    }

    /// <summary>
    /// Raises one slot by one with no upper bound, then copies that slot into the turtle's array in
    /// the file. The index must be 0 to 3.
    /// </summary>
    public void UpgradeGearLevels(string turtle, int index)
    {
        gearLevels[turtle][index]++;

        JObject isolatedObject = JObject.Parse( File.ReadAllText( savePath ) );
        JArray isolatedGearLevels = JArray.Parse(isolatedObject[turtle].ToString());
        isolatedGearLevels[index] = gearLevels[turtle][index];
        isolatedObject[turtle] = isolatedGearLevels;
        File.WriteAllText(savePath, isolatedObject.ToString());
    }

    public int Irrillium
    {
        get
        { 
            return irrillium; 
        }
        // Writes the file before raising UpdatedIrrillium, so listeners see the new value both in
        // memory and on disk.
        set
        {
            irrillium = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["irrillium"] = irrillium;
            File.WriteAllText(savePath, isolatedObject.ToString());

            if (UpdatedIrrillium != null)
            {
                UpdatedIrrillium();
            }
        }
    }

    public int Zemulaks
    {
        get
        { 
            return zemulaks; 
        }
        // Same order as Irrillium. A compound Zemulaks += n is one get and one set, so it causes
        // one file write and one event.
        set
        {
            zemulaks = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["zemulaks"] = zemulaks;
            File.WriteAllText(savePath, isolatedObject.ToString());

            if (UpdatedZemulaks != null)
            {
                UpdatedZemulaks();
            }
        }
    }

    public int ReviveCost
    {
        get
        {
            // For example, planet 1 costs 85 and planet 3 costs 800. A planet outside 1 to 5
            // indexes outside the array and throws.
            return reviveCost[ScreenManager.Instance.CurrentPlanet - 1];
        }
    }

    /// <summary>
    /// Drops every UpdatedZemulaks listener; UpdatedIrrillium listeners stay.
    /// </summary>
    public void UnloadResources()
    {
        // Remove event listeners
        UpdatedZemulaks = null;
    }

    public void UnlockAllLevels()
    {
        // Writes 96 through the setter, so it is saved. Start files that value under lvl85to96,
        // not all complete.
        HighestUnlockedLevel = totalLevelCount;
        ScreenManager.Instance.ClosePopup();
    }

    /// <summary>
    /// Overwrites the save with defaults and runs Start again. The layout matches Start's default
    /// file, except that music is 0.35 instead of 0.5 and finishDownload is true. Because the file
    /// now exists, Start skips creation and reloads every field from it.
    /// </summary>
    public void ResetSaveData()
    {
        // Save game data
        string newSaveData =    "{ \"settings\": {\"music\": 0.35, \"sfx\": 0.75, \"vo\": 1}, " +
                                                            "\"finishDownload\": true, " +
                                                            "\"playFirstCutscene\": true, " +
                                                            "\"level\": 1, " +
                                                            "\"lastTime\": " + DateTime.Now.ToBinary().ToString() + ", " +
                                                            "\"dailyTime\": " + DateTime.Now.ToBinary().ToString() + ", " +
                                                            "\"irrillium\": 0, " +
                                                            "\"zemulaks\": 250, " +
                                                            "\"lastSelectedTurtle\": \"Leonardo\", " +
                                                            "\"iapsPurchased\": 0, " +
                                                            "\"iapAmountPurchased\": 0, " +
                                                            "\"Leonardo\": [0,0,0,0], " +
                                                            "\"Raphael\": [0,0,0,0], " +
                                                            "\"Donatello\": [0,0,0,0], " +
                                                            "\"Michelangelo\": [0,0,0,0], " +
                                                            "\"tutorial\": " +
                                                                    "{" +
                                                                        "\"planetSelect\": false, " +
                                                                        "\"levelSelect\": false, " +
                                                                        "\"upgradeButton\": false, " +
                                                                        "\"upgradeScreen\": false, " +
                                                                        "\"elementUsage\": false, " +
                                                                        "\"dizzyCombo\": false, " +
                                                                        "\"match\": false, " +
                                                                        "\"captainVreen\": false, " +
                                                                        "\"zombieHorde\": false, " +
                                                                        "\"captainZombie\": false, " +
                                                                        "\"salCommander\": false, " +
                                                                        "\"kingIceDragon\": false, " +
                                                                        "\"mozar\": false, " +
                                                                        "\"armaggon\": false, " +
                                                                        "\"dregg\": false, " +
                                                                        "\"boardInteract\": false, " +
                                                                        "\"leoSpecial\": false, " +
                                                                        "\"mikeySpecial\": false, " +
                                                                        "\"raphSpecial\": false, " +
                                                                        "\"donSpecial\": false, " +
                                                                        "\"currentLevelsWithoutUpgrade\": 0, " +
                                                                        "\"numberOfLosses\": 0, " +
                                                                        "\"currentLevelsWithoutDizzying\": 0, " +
                                                                        "\"didLoseLastBossLevel\": false, " +
                                                                        "\"currentLevelsWithoutStoppingBoardAttack\": 0, " +
                                                                        "\"leoSpecialTilesNotUsed\": 0, " +
                                                                        "\"raphSpecialTilesNotUsed\": 0, " +
                                                                        "\"donSpecialTilesNotUsed\": 0, " +
                                                                        "\"mikeySpecialTilesNotUsed\": 0, " +
                                                                        "\"tutorialDidNotMatchElement\": 0, " +
                                                                        "\"specialTilesNotUsed\": 0, " +
                                                                        "\"didPurchaseZemulaks\": false, ";
        // Same level-key loop as in Start: level1 to level95 here, level96 below.
        for (int i = 1; i < totalLevelCount; i++)
        {
            newSaveData += " \"level" + i + "\": 0,";
        }

        newSaveData += " \"level96\": 0, " +
                    "\"allLevelReplays\": ";

        JArray replayArray = new JArray();
        for (int i = 0; i < totalLevelCount; i++) {
            replayArray.Add(0);
        }

        newSaveData += replayArray.ToString();
        newSaveData += "}}";

        // Written before Start runs, so Start loads the new defaults.
        File.WriteAllText(savePath, newSaveData);

        // Start runs again below: its event subscriptions and config map entries are dropped first, so none is doubled.
        UpsightManager.unlockedRewardEvent -= UnlockedReward;
        UpsightManager.makePurchaseEvent -= MadePurchase;
        configMap.Clear();
        Start();
    }

    /// <summary>
    /// Returns the live table, so values read before SetGooglePrices finishes are the defaults.
    /// </summary>
    public string[,] GetZemulakPrices()
    {
        return zemulakPurchaseData;
    }

    /// <summary>
    /// Also live; column 1 becomes store prices only after SetGooglePrices succeeds.
    /// </summary>
    public string[,] GetZemulakPricesUnformatted()
    {
        return zemulakPurchaseDataUnformatted;
    }

    public string Language
    {
        get { return language; }
    }

    public bool PlayFirstCutscene
    {
        get { return playFirstCutscene; }
        // Saves the flag only. firstCutScene itself is cleared only in Start, on the next launch
        // or reset.
        set
        {
            playFirstCutscene = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["playFirstCutscene"] = playFirstCutscene;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool FinishedDownload
    {
        get { return finishedDownload; }
        // Saved under finishDownload, the key Start reads back.
        set
        {
            finishedDownload = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["finishDownload"] = finishedDownload;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public GameObject FirstCutscene
    {
        get { return firstCutScene; }
    }

    public bool ShowBossCounterText
    {
        // Kept only in memory and never saved.
        get { return showBossCounterText; }
        set { showBossCounterText = value; }
    }

    public bool PlayerInvincible
    {
        // Kept only in memory and never saved.
        get { return playerInvincible; }
        set { playerInvincible = value; }
    }


    public bool TutorialPlanetSelect
    {
        get { return tutorialPlanetSelect; }
        // Every tutorial setter below follows this pattern: set the field, reread the file, change
        // the matching key inside the tutorial object and write the whole file back.
        set
        {
            tutorialPlanetSelect = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["planetSelect"] = tutorialPlanetSelect;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialLevelSelect
    {
        get { return tutorialLevelSelect; }
        set
        {
            tutorialLevelSelect = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["levelSelect"] = tutorialLevelSelect;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialUpgradeButton
    {
        get { return tutorialUpgradeButton; }
        set
        {
            tutorialUpgradeButton = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["upgradeButton"] = tutorialUpgradeButton;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialUpgradeScreen
    {
        get { return tutorialUpgradeScreen; }
        set
        {
            tutorialUpgradeScreen = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["upgradeScreen"] = tutorialUpgradeScreen;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialElementUsage
    {
        get { return tutorialElementUsage; }
        set
        {
            tutorialElementUsage = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["elementUsage"] = tutorialElementUsage;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialDizzyCombo
    {
        get { return tutorialDizzyCombo; }
        set
        {
            tutorialDizzyCombo = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["dizzyCombo"] = tutorialDizzyCombo;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialMatch
    {
        get { return tutorialMatch; }
        set
        {
            tutorialMatch = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["match"] = tutorialMatch;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialCaptainVreen
    {
        get { return tutorialCaptainVreen; }
        set
        {
            tutorialCaptainVreen = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["captainVreen"] = tutorialCaptainVreen;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialZombieHorde
    {
        get { return tutorialZombieHorde; }
        set
        {
            tutorialZombieHorde = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["zombieHorde"] = tutorialZombieHorde;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialCaptainZombie
    {
        get { return tutorialCaptainZombie; }
        set
        {
            tutorialCaptainZombie = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["captainZombie"] = tutorialCaptainZombie;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialSalCommander
    {
        get { return tutorialSalCommander; }
        set
        {
            tutorialSalCommander = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["salCommander"] = tutorialSalCommander;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialKingIceDragon
    {
        get { return tutorialKingIceDragon; }
        set
        {
            tutorialKingIceDragon = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["kingIceDragon"] = tutorialKingIceDragon;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialMozar
    {
        get { return tutorialMozar; }
        set
        {
            tutorialMozar = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["mozar"] = tutorialMozar;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialArmaggon
    {
        get { return tutorialArmaggon; }
        set
        {
            tutorialArmaggon = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["armaggon"] = tutorialArmaggon;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialDregg
    {
        get { return tutorialDregg; }
        set
        {
            tutorialDregg = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["dregg"] = tutorialDregg;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialBoardInteract
    {
        get { return tutorialBoardInteract; }
        set
        {
            tutorialBoardInteract = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["boardInteract"] = tutorialBoardInteract;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialLeoSpecial
    {
        get { return tutorialLeoSpecial; }
        set
        {
            tutorialLeoSpecial = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["leoSpecial"] = tutorialLeoSpecial;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialMikeySpecial
    {
        get { return tutorialMikeySpecial; }
        set
        {
            tutorialMikeySpecial = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["mikeySpecial"] = tutorialMikeySpecial;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialRaphSpecial
    {
        get { return tutorialRaphSpecial; }
        set
        {
            tutorialRaphSpecial = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["raphSpecial"] = tutorialRaphSpecial;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialDonSpecial
    {
        get { return tutorialDonSpecial; }
        set
        {
            tutorialDonSpecial = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["donSpecial"] = tutorialDonSpecial;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialCurrentLevelsWithoutUpgrade
    {
        get { return tutorialCurrentLevelsWithoutUpgrade; }
        // No range check. The value is stored as given, and Start reads it back with int.Parse.
        set
        {
            tutorialCurrentLevelsWithoutUpgrade = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["currentLevelsWithoutUpgrade"] = tutorialCurrentLevelsWithoutUpgrade;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialNumberOfLosses
    {
        get { return tutorialNumberOfLosses; }
        set
        {
            tutorialNumberOfLosses = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["numberOfLosses"] = tutorialNumberOfLosses;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialCurrentLevelsWithoutDizzying
    {
        get { return tutorialCurrentLevelsWithoutDizzying; }
        set
        {
            tutorialCurrentLevelsWithoutDizzying = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["currentLevelsWithoutDizzying"] = tutorialCurrentLevelsWithoutDizzying;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public bool TutorialDidLoseLastBossLevel
    {
        get { return tutorialDidLoseLastBossLevel; }
        set
        {
            tutorialDidLoseLastBossLevel = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["didLoseLastBossLevel"] = tutorialDidLoseLastBossLevel;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialCurrentLevelsWithoutStoppingBoardAttack
    {
        get { return tutorialCurrentLevelsWithoutStoppingBoardAttack; }
        set
        {
            tutorialCurrentLevelsWithoutStoppingBoardAttack = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["currentLevelsWithoutStoppingBoardAttack"] = tutorialCurrentLevelsWithoutStoppingBoardAttack;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialSpecialTilesNotUsed
    {
        get { return tutorialSpecialTilesNotUsed; }
        set
        {
            tutorialSpecialTilesNotUsed = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["specialTilesNotUsed"] = tutorialSpecialTilesNotUsed;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialLeoSpecialTilesNotUsed
    {
        get { return tutorialLeoSpecialTilesNotUsed; }
        set
        {
            tutorialLeoSpecialTilesNotUsed = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["leoSpecialTilesNotUsed"] = tutorialLeoSpecialTilesNotUsed;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialRaphSpecialTilesNotUsed
    {
        get { return tutorialRaphSpecialTilesNotUsed; }
        set
        {
            tutorialRaphSpecialTilesNotUsed = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["raphSpecialTilesNotUsed"] = tutorialRaphSpecialTilesNotUsed;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialDonSpecialTilesNotUsed
    {
        get { return tutorialDonSpecialTilesNotUsed; }
        set
        {
            tutorialDonSpecialTilesNotUsed = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["donSpecialTilesNotUsed"] = tutorialDonSpecialTilesNotUsed;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialMikeySpecialTilesNotUsed
    {
        get { return tutorialMikeySpecialTilesNotUsed; }
        set
        {
            tutorialMikeySpecialTilesNotUsed = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["mikeySpecialTilesNotUsed"] = tutorialMikeySpecialTilesNotUsed;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public int TutorialDidNotMatchElement
    {
        get { return tutorialDidNotMatchElement; }
        // The stored key keeps the tutorial prefix, matching the key in the default file and the
        // one Start reads.
        set
        {
            tutorialDidNotMatchElement = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["tutorialDidNotMatchElement"] = tutorialDidNotMatchElement;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    /// <summary>
    /// Plays a voice line when a random roll passes chance and the priority is at least the current
    /// one. The new priority then holds for duration seconds.
    /// </summary>
    public void PlayVoiceOver(string triggerName, int chance = 100, int priority = 0, float duration = 0)
    {
        // The integer overload excludes the upper bound, so rolls run from 0 to 100: 101 values.
        int rand = UnityEngine.Random.Range(0, 101);

        // Chance 100 always passes, chance 50 passes on 51 of the 101 values, and chance 0 passes
        // only on a roll of 0. An equal priority can replace the line that is playing.
        if (rand <= chance && priority >= currentPriority)
        {
            currentPriority = priority;

            // Stops any line in the VO category first, so only one line sounds at a time.
            AudioController.StopCategory("VO", 0f);
            // The clip name is vo_ plus the lowercased trigger, so Hit plays vo_hit.
            AudioController.Play("vo_" + triggerName.ToLower());

            // Restarts the priority timer, so the newest line's duration decides when the gate
            // reopens.
            StopCoroutine("WaitForPriority");
            StartCoroutine("WaitForPriority", duration);
        }
    }

    public IEnumerator WaitForPriority(float duration)
    {
        yield return new WaitForSeconds(duration);
        // Reopens the gate for every priority once the line's time has passed.
        currentPriority = 0;
    }

    public void SetVOPriority(int priority)
    {
        // Sets the gate directly without starting a timer, so it holds until a later PlayVoiceOver
        // timer or call resets it.
        currentPriority = priority;
    }

    public int FreeZemulaks
    {
        get { return freeZemulaks; }
        set { freeZemulaks = value; }
    }

    public void MaxStats()
    {
        // Sets every slot of every turtle to 4 in memory only. The file is not written, so the
        // next Start reloads the saved levels.
        foreach(KeyValuePair<string, int[]> entry in gearLevels)
        { 
            // Only array elements change, not the dictionary, so the foreach enumeration stays
            // valid.
            for(int a = 0; a < gearLevels[entry.Key].Length; a++)
            {
                gearLevels[entry.Key][a] = 4;
            }
        }
}

    /// <summary>
    /// Handles rewards from the Upsight SDK. Currency goes through the Zemulaks setter. Each
    /// upgrade reward raises the same slot by one for all four turtles, in memory and in the file.
    /// A reward name not listed leaves everything unchanged, though the file is still rewritten.
    /// </summary>
    private void UnlockedReward(UpsightReward reward)
    {
        //Award the reward
        JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));

        int i = 0;
        string tempName = "Leonardo";
        // Leonardo's array is parsed up front and used by every upgrade case; the other turtles
        // are parsed inside each case.
        JArray gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());

        switch (reward.name)
        {
            case "single_currency":
                Zemulaks += reward.quantity;
                // The setter has already written the file, but this object was read before that.
                // Setting the key here keeps the final write below from restoring the old balance.
                isolatedObject["zemulaks"] = zemulaks;
                break;
            case "upgrade_shield":
                // Slot 0 is the shield slot. For example, if Leonardo's shield is at 2, it becomes
                // 3 both in gearLevels and in the file.
                i = 0;
                tempName = "Leonardo";
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Raphael";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Donatello";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Michelangelo";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;
                break;
            case "upgrade_punch":
                // Slot 1 is the punch slot, raised for all four turtles.
                i = 1;
                tempName = "Leonardo";
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Raphael";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Donatello";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Michelangelo";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;
                break;
            case "upgrade_kick":
                // Slot 2 is the kick slot, raised for all four turtles.
                i = 2;
                tempName = "Leonardo";
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Raphael";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Donatello";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;

                tempName = "Michelangelo";
                gearUpgrades = JArray.Parse(isolatedObject[tempName].ToString());
                gearLevels[tempName][i]++;
                gearUpgrades[i] = gearLevels[tempName][i];
                isolatedObject[tempName] = gearUpgrades;
                break;
        }
        File.WriteAllText(savePath, isolatedObject.ToString());
    }

    /// <summary>
    /// Credits currency for a purchase reported by the Upsight SDK. Both suffixed variants of a
    /// product map to the same row, and unknown product IDs add nothing.
    /// </summary>
    private void MadePurchase(UpsightPurchase purchase)
    {
        switch (purchase.productIdentifier)
        {
            case "com.brimevex.puzzlefighter.coinpack1.D1":
                // AllowThousands accepts the comma group separator, so 4,000 parses as 4000.
                Zemulaks += int.Parse(zemulakPurchaseData[0, 0], NumberStyles.AllowThousands);
                break;

            case "com.brimevex.puzzlefighter.coinpack1.D2":
                Zemulaks += int.Parse(zemulakPurchaseData[0, 0], NumberStyles.AllowThousands);
                break;

            case "com.brimevex.puzzlefighter.coinpack2.D1":
                Zemulaks += int.Parse(zemulakPurchaseData[1, 0], NumberStyles.AllowThousands);
                break;

            case "com.brimevex.puzzlefighter.coinpack2.D2":
                Zemulaks += int.Parse(zemulakPurchaseData[1, 0], NumberStyles.AllowThousands);
                break;

            case "com.brimevex.puzzlefighter.coinpack3.D1":
                Zemulaks += int.Parse(zemulakPurchaseData[2, 0], NumberStyles.AllowThousands);
                break;

            case "com.brimevex.puzzlefighter.coinpack3.D2":
                Zemulaks += int.Parse(zemulakPurchaseData[2, 0], NumberStyles.AllowThousands);
                break;

            case "com.brimevex.puzzlefighter.coinpack4.D1":
                Zemulaks += int.Parse(zemulakPurchaseData[2, 0], NumberStyles.AllowThousands);
                break;

            case "com.brimevex.puzzlefighter.coinpack4.D2":
                Zemulaks += int.Parse(zemulakPurchaseData[2, 0], NumberStyles.AllowThousands);
                break;
        }
    }

    // ====================================================================== //
    // Check Internet
    // ====================================================================== //
    public void CheckForInternet()
    {
        // Started by name so that Update can stop it by name when the timeout expires.
        StartCoroutine("CheckInternet");
    }

    IEnumerator CheckInternet()
    {
        // Arms the Update watchdog and restarts its timer, so each check gets the full timeout.
        checkingForInternet = true;
        timeOutTimer = 0;

        Ping ping = new Ping("8.8.8.8");

        // Any completed ping ends the wait, whatever its result; only the timeout in Update leads
        // to the popup.
        while (!ping.isDone)
        {
            yield return null;
        }

        checkingForInternet = false;
    }

    /// <summary>
    /// Sends one uiInteraction event to the analytics SDK started in Start, with the five values as
    /// parameters.
    /// </summary>
    public void SendDeltaDNAEventUIInteraction(int userLevel, string uiName, string uiLocation, string uiAction, float timeSpentOnScreen)
    {
        DeltaDNA.EventBuilder builder = new DeltaDNA.EventBuilder()
            .AddParam("userLevel", userLevel)
            .AddParam("UIName", uiName)
            .AddParam("UILocation", uiLocation)
            .AddParam("UIAction", uiAction)
            .AddParam("timeSpentOnScreen", timeSpentOnScreen);

        DeltaDNA.SDK.Instance.TriggerEvent("uiInteraction", builder);
    }

    public void SendDeltaDNAEventOptions(string option, string action)
    {
        // Sends an options event with the option and action names.
        DeltaDNA.EventBuilder builder = new DeltaDNA.EventBuilder()
            .AddParam("option", option)
            .AddParam("action", action);

        DeltaDNA.SDK.Instance.TriggerEvent("options", builder);
    }

    public void SendDeltaDNAEventGameCenterConnect()
    {
        // Sends gameCenterConnect with no parameters.
        DeltaDNA.EventBuilder builder = new DeltaDNA.EventBuilder();

        DeltaDNA.SDK.Instance.TriggerEvent("gameCenterConnect", builder);
    }

    public void SendDeltaDNAEventMatchStarted(int userLevel, string matchID, string turtleName, string turtleStrength, string opponentName, string opponentWeakness)
    {
        // Sends matchStarted with the level, match ID and both fighters' details.
        DeltaDNA.EventBuilder builder = new DeltaDNA.EventBuilder()
            .AddParam("userLevel", userLevel)
            .AddParam("matchID", matchID)
            .AddParam("turtleName", turtleName)
            .AddParam("turtleStrength", turtleStrength)
            .AddParam("opponentName", opponentName)
            .AddParam("opponentWeakness", opponentWeakness);

        DeltaDNA.SDK.Instance.TriggerEvent("matchStarted", builder);
    }

    public void SendDeltaDNAEventMatchSummary(int userLevel, string matchID, string turtleName, string turtleStrength, string opponentName, string opponentWeakness, string matchResult, float timeSpentInLevel, int levelReplays, int opponentsDefeated, int specialPowerActivated, int longComboEnabled, int enemyDizzyEnabled)
    {
        // Sends matchSummary with the matchStarted fields plus the result, time in level, replays
        // and combat counts.
        DeltaDNA.EventBuilder builder = new DeltaDNA.EventBuilder()
            .AddParam("userLevel", userLevel)
            .AddParam("matchID", matchID)
            .AddParam("turtleName", turtleName)
            .AddParam("turtleStrength", turtleStrength)
            .AddParam("opponentName", opponentName)
            .AddParam("opponentWeakness", opponentWeakness)
            .AddParam("matchResult", matchResult)
            .AddParam("timeSpentInLevel", timeSpentInLevel)
            .AddParam("levelReplays", levelReplays)
            .AddParam("opponentsDefeated", opponentsDefeated)
            .AddParam("specialPowerActivated", specialPowerActivated)
            .AddParam("longComboEnabled", longComboEnabled)
            .AddParam("enemyDizzyEnabled", enemyDizzyEnabled);

        DeltaDNA.SDK.Instance.TriggerEvent("matchSummary", builder);
    }

    public string GetCurrencyCode()
    {
        // Null until SetGooglePrices has received at least three items.
        return currencyCode;
    }

    public string GetCountryCode()
    {
        // Null until SetGooglePrices has received at least three items.
        return countryCode;
    }

    public bool NewLevelUnlocked
    {
        // This class only ever sets it to true; the public setter is the way to clear it.
        get { return newLevelUnlocked; }
        set { newLevelUnlocked = value; }
    }

    public string CurrentLanguageString
    {
        get { return currentLanguageString; }
    }

    public JArray CurrentLevelReplays
    {
        // Returns the live array, so changes made to it stay in memory until the array is assigned
        // back through the setter.
        get { return currentLevelReplays; }
        set {
            currentLevelReplays = value;

            // Saved inside the tutorial object, where Start reads it.
            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["allLevelReplays"] = currentLevelReplays;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }

    public void StartPressButton()
    {
        // Started by name so that StopPressButton can stop it by name.
        StartCoroutine("PressButton");
    }

    public void StopPressButton()
    {
        // Stops the timer without clearing pressingAButton, so the flag keeps whatever value it
        // had.
        StopCoroutine("PressButton");
    }

    /// <summary>
    /// Raises the pressed flag for 0.4 seconds, then lowers it unless SetIsButtonPressed has locked
    /// it in the meantime.
    /// </summary>
    public IEnumerator PressButton()
    {
        pressingAButton = true;
        yield return new WaitForSeconds(0.4f);
        if (buttonLocked == false)
        {
            pressingAButton = false;
            Debug.Log("IT IS GETTING TURNED TO FALSE!!!!! " + Time.time);
        }
    }

    public bool IsButtonPressed()
    {
        return pressingAButton;
    }

    /// <summary>
    /// Restyles every TextMeshPro component under parent, inactive ones included. Russian devices
    /// get russianFont, and other non-English devices get nonEnglishFont with lineSpacing -50. Both
    /// use normal style, and English text is left alone.
    /// </summary>
    public void CheckForRussian(GameObject parent){

        Debug.Log(language);
        if(Application.systemLanguage == SystemLanguage.Russian){
            Debug.Log("Russian?");
            //Changing TextMeshPro and TextMeshProUGUI
            TextMeshProUGUI[] childTMPUGUI = parent.GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach(TextMeshProUGUI child in childTMPUGUI){
                Debug.Log("tmpugui: " + child);
                child.font = russianFont;
                child.fontStyle = FontStyles.Normal;
            }
            TextMeshPro[] childTMP = parent.GetComponentsInChildren<TextMeshPro>(true);
            foreach(TextMeshPro child in childTMP){
                Debug.Log("tmp: " + child);
                child.font = russianFont;
                child.fontStyle = FontStyles.Normal;
            }

        }
        else if(Application.systemLanguage != SystemLanguage.English){
            Debug.Log("Non English");
            TextMeshProUGUI[] childTMPUGUI = parent.GetComponentsInChildren<TextMeshProUGUI>(true);
            foreach(TextMeshProUGUI child in childTMPUGUI){
                Debug.Log("tmpugui: " + child);
                child.font = nonEnglishFont;
                child.fontStyle = FontStyles.Normal;
                child.lineSpacing = -50.0f;
            }
            TextMeshPro[] childTMP = parent.GetComponentsInChildren<TextMeshPro>(true);
            foreach(TextMeshPro child in childTMP){
                Debug.Log("tmp: " + child);
                child.font = nonEnglishFont;
                child.fontStyle = FontStyles.Normal;
                child.lineSpacing = -50.0f;
            }
        }
    }


    /// <summary>
    /// Kept only in memory, separate from the saved lastSelectedTurtle.
    /// </summary>
    public string GetCurrentTurtle()
    {
        return currentTurtle;
    }

    public void SetCurrentTurtle(string newTurtle)
    {
        currentTurtle = newTurtle;
    }

    public string[] BundleNames{
        // Returns the array itself, not a copy.
        get{ return bundleNames; }
    }

    /// <summary>
    /// Read-only; addIAPPurchased is the only place the count changes.
    /// </summary>
    public int IapsPurchased {
        get{ return iapsPurchased; }
    }

    public bool TutorialDidPurchaseZemulaks
    {
        get { return tutorialDidPurchaseZemulaks; }
        // Saved inside the tutorial object under didPurchaseZemulaks.
        set
        {
            tutorialDidPurchaseZemulaks = value;

            JObject isolatedObject = JObject.Parse(File.ReadAllText(savePath));
            isolatedObject["tutorial"]["didPurchaseZemulaks"] = tutorialDidPurchaseZemulaks;
            File.WriteAllText(savePath, isolatedObject.ToString());
        }
    }


    /// <summary>
    /// Field initializers run before Awake, so BundleNames is filled even though the array is
    /// declared near the end of the class.
    /// </summary>
    string[] bundleNames = {
        "AlienC_Shot",
        "Blocker_AlienC", "Blocker_IceDragon", "Blocker_Triceraton", "Blocker_Vreen", "Blocker_Zombie",
        "BlockerBreak_AlienC", "BlockerBreak_IceDragon", "BlockerBreak_Triceraton", "BlockerBreak_Vreen", "BlockerBreak_Zombie",
        "BoardHit_AlienC", "BoardHit_IceDragon", "BoardHit_Triceraton", "BoardHit_Vreen", "BoardHit_Zombie",
        "CaptainZombieParticle", "GameplayItems", "Gameplay",
        "Level_10", "Level_11", "Level_12", "Level_13", "Level_14", "Level_15", "Level_16", "Level_17", "Level_18", "Level_19",
        "Level_1", "Level_20", "Level_21", "Level_22", "Level_23", "Level_24", "Level_25", "Level_26", "Level_27", "Level_28",
        "Level_29", "Level_2", "Level_30", "Level_31", "Level_32", "Level_33", "Level_34", "Level_35", "Level_36", "Level_37",
        "Level_38", "Level_39", "Level_3", "Level_40", "Level_41", "Level_42", "Level_43", "Level_44", "Level_45", "Level_46",
        "Level_47", "Level_48", "Level_49", "Level_4", "Level_50", "Level_51", "Level_52", "Level_53", "Level_54", "Level_55",
        "Level_56", "Level_57", "Level_58", "Level_59", "Level_5", "Level_60", "Level_61", "Level_62", "Level_63", "Level_64",
        "Level_65", "Level_66", "Level_67", "Level_68", "Level_69", "Level_6", "Level_70", "Level_71", "Level_72", "Level_73",
        "Level_74", "Level_75", "Level_76", "Level_77", "Level_78", "Level_79", "Level_7", "Level_80", "Level_81", "Level_82",
        "Level_83", "Level_84", "Level_85", "Level_86", "Level_87", "Level_88", "Level_89", "Level_8", "Level_90", "Level_91",
        "Level_92", "Level_93", "Level_94", "Level_95", "Level_96", "Level_9",
        "MoonOfThalos_Alt", "MoonOfThalos_IceKing", "MoonOfThalos", "Sal", "TriceratonDestroyer", "TurtleSelect",
        "Varanon", "Zavoori", "ZombieCaptainHit", "ZombieShip_Horde", "VaranonSurface", "ZombieSurface", "MoonOfThalosSurface", "TriceratonSurface", "ZavooriSurface",
        "Boss_Vreen", "Easy_Varanon", "Med_Varanon", "Strong_Varanon", "Boss_Captain_Zombie", "Easy_Zombie", "Horde_Zombie", "Med_Zombie", "Strong_Zombie", "Boss_King", "Boss_Sal_Commander", "Easy_Dragon", "Medium_Dragon", "Strong_Dragon",
        "Boss_Mozar", "Easy_Triceraton", "Medium_Triceraton", "Strong_Triceraton", "Boss_Armaggon", "Boss_Dreggs", "Easy_Robug", "Medium_Robug", "Strong_Robug",
        "AudioController_LevelSelect", "AudioController_MoonOfThalos", "AudioController_ZombieShip", "AudioController_Varanon", "AudioController_Zavoori", "AudioController_TriceratonDestroyer" };

    public void AddLossStreak()
    {
        loseStreak++;
    }

    public void ResetLossStreak()
    {
        loseStreak = 0;
    }

    public int GetLossStreak()
    {
        return loseStreak;
    }

    /// <summary>
    /// true holds the pressed flag and blocks PressButton from clearing it. false clears both flags
    /// at once.
    /// </summary>
    public void SetIsButtonPressed(bool state)
    {
        buttonLocked = state;
        pressingAButton = state;
        if (buttonLocked == false)
        {
            Debug.Log("IT IS GETTING TURNED TO FALSE!!!!! " + Time.time);
        }
        
    }

    public void StopCheckingForInternet()
    {
        // Disarms the timeout without stopping CheckInternet; the coroutine clears the flag itself
        // when its ping completes.
        checkingForInternet = false;
    }
}

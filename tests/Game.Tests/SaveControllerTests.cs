/*
 * Tests for the save controller: they check what it writes to and reads back from Save.txt, how it
 * picks a language from the SYSTEM_LANGUAGE variable and the time zone, and how it swaps fonts and
 * voice lines for that language. They also cover free currency by days away, scheduled
 * notifications, voice-over priority and button debouncing. StartSave starts a controller by
 * itself, and BootFirstScene starts the whole first scene. EditSave changes the saved JSON on disk
 * so that the next start or resume reads the edited copy. Each case that starts the game again
 * first calls EngineLoop.Reset, so no controller is left over from the previous start.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SaveControllerTests : GameTest
{
    // The save controller as the first scene holds it, started by one frame.
    static SaveController StartSave()
    {
        // The object stays inactive while the component is added, so both font fields are set
        // before activation starts the component.
        var go = new GameObject("SaveController");
        go.SetActive(false);
        SaveController save = go.AddComponent<SaveController>();
        Set(save, "russianFont", new TextMeshProFont { name = "RussianFont" });
        Set(save, "nonEnglishFont", new TextMeshProFont { name = "NonEnglishFont" });
        go.SetActive(true);
        // One frame lets the started component run its first update, which reads or writes the
        // save.
        EngineLoop.RunFrame();
        return save;
    }

    /// <summary>
    /// Reads the current save text, lets the caller change the parsed JSON, and writes it back to
    /// Save.txt in SaveFolder; it needs a save already written, so callers start the controller
    /// first.
    /// </summary>
    void EditSave(Action<JObject> edit)
    {
        JObject save = JObject.Parse(SaveText);
        edit(save);
        File.WriteAllText(Path.Combine(SaveFolder, "Save.txt"), save.ToString());
    }

    /// <summary>
    /// Gives a timestamp as the string form of DateTime.ToBinary, like the save's time fields; the
    /// extra minute puts it just past the whole-day mark, so DaysAgo(2) is 2 days and 1 minute
    /// before now.
    /// </summary>
    static string DaysAgo(double days) => DateTime.Now.AddDays(-days).AddMinutes(-1).ToBinary().ToString();

    /// <summary>
    /// Reverses DaysAgo: it parses the saved string back to a long and then to a DateTime.
    /// </summary>
    static DateTime SavedTime(JObject save, string key) => DateTime.FromBinary(long.Parse(save[key].ToString()));

    // The device's time zone, as the game reads it through TimeZone.CurrentTimeZone (cached by the framework).
    static void SetDeviceTimeZone(string id)
    {
        // TZ selects the zone; both caches must be cleared, or CurrentTimeZone keeps returning the
        // zone it read first.
        Environment.SetEnvironmentVariable("TZ", id);
        TimeZoneInfo.ClearCachedData();
        // Sets the private static field behind TimeZone.CurrentTimeZone to null through
        // reflection, so the next read builds the zone again from TZ.
        typeof(TimeZone).GetField("currentTimeZone", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    [Fact]
    public void SaveControllerWritesTheDefaultSaveAndASecondStartReadsTheSettersBack()
    {
        // The first boot finds no save, so it writes the defaults checked below.
        BootFirstScene();
        SaveController save = SaveController.Instance;
        JObject written = JObject.Parse(SaveText);
        Assert.Equal(250, (int)written["zemulaks"]);
        Assert.Equal(1, (int)written["level"]);
        // The tutorial block holds one replay counter per level, 96 in the default save.
        Assert.Equal(96, ((JArray)written["tutorial"]["allLevelReplays"]).Count);
        Assert.Equal(250, save.Zemulaks);
        Assert.Equal(0.5f, save.GetMusicLevel());

        save.Zemulaks = 1234;
        save.Irrillium = 7;
        save.HighestUnlockedLevel = 14;
        // Two upgrades of the gear at index 2 give Raphael level 2 there, as checked after the
        // restart.
        save.UpgradeGearLevels("Raphael", 2);
        save.UpgradeGearLevels("Raphael", 2);
        save.SaveSettings(0.1f, 0.2f, 0.3f);
        save.SetLastSelectedTurtle("Donatello");
        save.setNewHighScore(900);
        // A lower score does not replace the higher one, so 900 is the score read back.
        save.setNewHighScore(400);
        save.PlayFirstCutscene = false;
        save.FinishedDownload = true;
        // The getter returns a JArray; changing an entry alone is not stored, so the array is
        // assigned back through the setter.
        JArray replays = save.CurrentLevelReplays;
        replays[0] = 3;
        save.CurrentLevelReplays = replays;

        // Reset and a second boot make a new controller that can only get these values by reading
        // the file.
        EngineLoop.Reset();
        BootFirstScene();
        save = SaveController.Instance;
        Assert.Equal(1234, save.Zemulaks);
        Assert.Equal(7, save.Irrillium);
        Assert.Equal(14, save.HighestUnlockedLevel);
        // The screen manager works out the current planet from the saved highest level, 2 for
        // level 14.
        Assert.Equal(2, ScreenManager.Instance.CurrentPlanet);
        Assert.Equal(new[] { 0, 0, 2, 0 }, save.GetGearLevels("Raphael"));
        Assert.Equal(new[] { 0, 0, 0, 0 }, save.GetGearLevels("Leonardo"));
        Assert.Equal((0.1f, 0.2f, 0.3f), (save.GetMusicLevel(), save.GetSFXLevel(), save.GetVOLevel()));
        Assert.Equal("Donatello", save.GetLastSelectedTurtle());
        Assert.False(save.PlayFirstCutscene);
        Assert.True(save.FinishedDownload);
        Assert.Equal(3, (int)save.CurrentLevelReplays[0]);
        // High scores are kept per level, so the level the score was set for is selected before it
        // is read.
        ScreenManager.Instance.LastLevelSelected = 1;
        Assert.Equal(900, save.getHighScore());
    }

    [Fact]
    public void SaveControllerReadsTheDeviceLanguageAndAMissingKeyAsTheKey()
    {
        // Starting from 0 shows that English leaves the Helpshift setting alone, while French sets
        // it to 1.
        Helpshift.HelpshiftConfig.Instance.ContactUs = 0;
        SaveController save = StartSave();
        Assert.Equal("english", save.Language);
        Assert.Equal(0, Helpshift.HelpshiftConfig.Instance.ContactUs);
        Assert.Equal("Loading", save.GetLocalizedText("loading"));
        // A key absent from the table comes back unchanged instead of empty or null.
        Assert.Equal("no_such_key", save.GetLocalizedText("no_such_key"));

        EngineLoop.Reset();
        // The device language comes from the SYSTEM_LANGUAGE variable, and the controller stores
        // it in lower case.
        Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", "French");
        save = StartSave();
        Assert.Equal("french", save.Language);
        // The French table holds no texts here, so every key reads as itself.
        Assert.Equal("loading", save.GetLocalizedText("loading"));
        Assert.Equal(1, Helpshift.HelpshiftConfig.Instance.ContactUs);
    }

    [Fact]
    public void SaveControllerSplitsSpanishByTheUtcOffset()
    {
        // The current zone is kept so the finally block can restore it for the tests that follow.
        string zone = Environment.GetEnvironmentVariable("TZ");
        Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", "Spanish");
        try
        {
            // Offsets from -3 to -8 hours read Latin American Spanish; the rest, Spain included, Spanish.
            foreach (var (id, language) in new[] { ("America/Sao_Paulo", "la_spanish"), ("Europe/Madrid", "spanish") })
            {
                EngineLoop.Reset();
                SetDeviceTimeZone(id);
                // The zone id sits in both tuples, so a failure shows which zone gave the wrong
                // language.
                Assert.Equal((id, language), (id, StartSave().Language));
            }
        }
        finally { SetDeviceTimeZone(zone); }
    }

    [Fact]
    public void SaveControllerSwapsTheFontsOfEveryScreenForRussianAndOtherLanguages()
    {
        // Each row gives the device language, the font name expected on the title text and its
        // line spacing; English leaves the font null and the spacing at 0, and only the
        // non-English font also changes the spacing.
        foreach (var (device, font, spacing) in new[] { ("English", null, 0f), ("Russian", "RussianFont", 0f), ("German", "NonEnglishFont", -50f) })
        {
            EngineLoop.Reset();
            Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", device);
            BootFirstScene(1f);
            // The title screen's texts, swapped by the screen manager as it shows the screen.
            TextMeshProUGUI privacy = GameObject.Find("Start/Canvas/Privacy").GetComponent<TextMeshProUGUI>();
            // The language sits in both tuples, so a failure names the row that went wrong.
            Assert.Equal((device, font, spacing), (device, privacy.font?.name, privacy.lineSpacing));
        }
    }

    [Fact]
    public void SaveControllerPlaysCutsceneVoicesUnderTheChosenLanguage()
    {
        // French is set before the controller starts, because the language is read when the
        // controller starts.
        Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", "French");
        StartSave();
        // The line's part after the speaker prefix, "cutscene_line_1", is the voice clip name the
        // language prefix is added to.
        GameObject cutscene = CutscenePrefab("Cutscene_Test", new[] { "leo:cutscene_line_1" });
        var screen = new GameObject("Cutscene");
        new GameObject("List").transform.SetParent(screen.transform.Find("CCBox"), false);

        screen.AddComponent<CutsceneScreen>().Init("Start", cutscene);
        EngineLoop.RunSeconds(1f);

        // The language name is put in front of the clip name, so "cutscene_line_1" plays as
        // "frenchcutscene_line_1".
        Assert.True(Logged("play 'frenchcutscene_line_1'"));
    }

    [Fact]
    public void SaveControllerGrantsFreeZemulaksByDaysAwayAndOnceADay()
    {
        // The first start writes the save that EditSave then changes.
        StartSave();
        // (days since last played, days since the daily grant, amount offered)
        foreach (var (away, daily, amount) in new[] { (29, 29, 500), (13, 13, 200), (6, 6, 100), (5, 1, 50), (5, 0, 0) })
        {
            EngineLoop.Reset();
            EditSave(s => { s["lastTime"] = DaysAgo(away); s["dailyTime"] = DaysAgo(daily); });
            // The inputs sit in both tuples, so a failure shows which row failed.
            Assert.Equal((away, daily, amount), (away, daily, StartSave().FreeZemulaks));
            JObject saved = JObject.Parse(SaveText);
            // The last-played time is set to now on every start, whatever was offered.
            Assert.True(DateTime.Now - SavedTime(saved, "lastTime") < TimeSpan.FromMinutes(1));
            // Only the daily grant restarts the daily clock.
            Assert.Equal(amount == 50, DateTime.Now - SavedTime(saved, "dailyTime") < TimeSpan.FromMinutes(1));
        }
    }

    [Fact]
    public void SaveControllerOffersFreeZemulaksOnResumeOnTheMapScreensAndCollectingCreditsThemOnce()
    {
        BootFirstScene();
        ScreenManager screens = ScreenManager.Instance;
        // What the menu package holds: the planet surface screen and the free currency popup.
        var surface = new GameObject("PlanetSurface");
        var popup = new GameObject("FreeZemulaks");
        popup.SetActive(false);
        popup.AddComponent<FreeZemulaksPopup>();
        // The screen manager's private fields get the two objects, so the resume check can find
        // the map screen and the popup.
        Set(screens, "PlanetSurfaceScreen", surface);
        Set(screens, "FreeZemulaksPopup", popup);
        // Pauses, moves one saved time back while the game is paused, then resumes and waits half
        // a second; with a null key the times stay as the last resume wrote them.
        void Resume(string key, double days)
        {
            EngineLoop.SendApplicationPause(true);
            if (key != null) EditSave(s => s[key] = DaysAgo(days)); // the time away
            EngineLoop.SendApplicationPause(false);
            EngineLoop.RunSeconds(0.5f);
        }

        // The daily grant is worked out on resume even over the title screen, but the popup only
        // opens over a map screen.
        Resume("dailyTime", 2);
        Assert.Equal(50, SaveController.Instance.FreeZemulaks);
        Assert.False(popup.activeSelf); // not over the title screen

        // Makes the planet surface the current screen, so the next resume counts as on a map
        // screen.
        Set(screens, "currentScreen", surface);
        Resume("dailyTime", 2);
        Assert.True(popup.activeSelf);
        Assert.Equal("50", popup.transform.Find("Canvas/Amount").GetComponent<TextMeshProUGUI>().text);

        // Two clicks credit the grant once: 250 plus 50 gives 300, and the amount offered drops to
        // 0.
        popup.GetComponent<FreeZemulaksPopup>().CollectClicked();
        popup.GetComponent<FreeZemulaksPopup>().CollectClicked();
        EngineLoop.RunSeconds(0.5f);
        Assert.False(popup.activeSelf);
        Assert.Equal(300, SaveController.Instance.Zemulaks);
        // The credit is written straight to the save file as well.
        Assert.Equal(300, (int)JObject.Parse(SaveText)["zemulaks"]);
        Assert.Equal(0, SaveController.Instance.FreeZemulaks);

        // The resume writes both times back: the daily grant is paid once a day, days away once.
        Resume(null, 0);
        Assert.Equal(0, SaveController.Instance.FreeZemulaks);
        // Eight days away falls in the 100 band, like the 6 days of the start test.
        Resume("lastTime", 8);
        Assert.Equal(100, SaveController.Instance.FreeZemulaks);
        Resume(null, 0);
        Assert.Equal(0, SaveController.Instance.FreeZemulaks);
    }

    [Fact]
    public void SaveControllerResetStartsAgainWithoutDoublingTheEventsOrTheConfigMap()
    {
        // German is used so the reset also runs the language setup for a language other than
        // English.
        Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", "German");
        SaveController save = StartSave();
        save.Zemulaks = 1000;
        // Reset goes back to the default 250.
        save.ResetSaveData();
        Assert.Equal(250, save.Zemulaks);
        UpsightManager.RaiseMakePurchaseEvent(new UpsightPurchase { productIdentifier = "com.brimevex.puzzlefighter.coinpack1.D1" });
        // One purchase event adds 4000 only once, so the purchase handler is hooked up once after
        // the reset and not again.
        Assert.Equal(250 + 4000, save.Zemulaks);
    }

    [Fact]
    public void SaveControllerKeepsTheCentsOfTheStorePrices()
    {
        // Each item's price string is the dollar amount from the micros, for example 1990000
        // micros gives "$1.99".
        foreach (long micros in new long[] { 1990000, 2990000, 6990000 })
            GoogleIABEventListener.AvailableItems.Add(new GoogleSkuInfo { price = "$" + micros / 1e6, priceAmountMicros = micros, priceCurrencyCode = "USD" });
        try
        {
            SaveController save = StartSave();
            // The wait gives the controller time to read the store items before the prices are
            // asked for.
            EngineLoop.RunSeconds(3.5f);
            string[,] prices = save.GetZemulakPricesUnformatted();
            // Column 1 of each row holds the price, and the cents must survive, for example 1.99
            // and not 1 or 2.
            Assert.Equal(new[] { "1.99", "2.99", "6.99" }, new[] { prices[0, 1], prices[1, 1], prices[2, 1] });
        }
        finally { GoogleIABEventListener.AvailableItems.Clear(); }
    }

    [Fact]
    public void SaveControllerSchedulesFiveNotificationsOnStartAndOnResume()
    {
        StartSave();
        string[] expected =
        {
            "ELAN: notification 1 'TMNT: Battle Match' in 86430 s, every 86430 s: Your daily Zemulaks are waiting!",
            "ELAN: notification 20 'TMNT: Battle Match' in 518430 s, every 259230 s: The turtles need you! Come back and fight.",
            "ELAN: notification 300 'TMNT: Battle Match' in 1123230 s, every 259230 s: The turtles need you! Come back and fight.",
            "ELAN: notification 4000 'TMNT: Battle Match' in 2505630 s, every 259230 s: The turtles need you! Come back and fight.",
            "ELAN: notification 50000 'TMNT: Battle Match' in 86430 s, every 259230 s: The turtles need you! Come back and fight.",
        };
        // Only lines with the ELAN prefix are compared; they must be these five, in this order.
        Assert.Equal(expected, UnityEngine.Debug.Lines.Where(l => l.StartsWith("ELAN:")));

        // The log is cleared so the resume check must write all five again and not add to the
        // earlier lines.
        UnityEngine.Debug.Lines.Clear();
        SaveController.Instance.CheckForFreeZemulaksFromResume();
        Assert.Equal(expected, UnityEngine.Debug.Lines.Where(l => l.StartsWith("ELAN:")));
    }

    [Fact]
    public void SaveControllerLetsALowerPriorityVoiceWaitUntilThePriorityEnds()
    {
        SaveController save = StartSave();
        // The arguments are the clip name, 100, a priority and a duration in seconds; the clip
        // plays with the "vo_" prefix.
        save.PlayVoiceOver("fugitoid_a", 100, 5, 2f);
        Assert.True(AudioController.IsPlaying("vo_fugitoid_a"));
        // Priority 1 below the playing 5 is dropped, not queued, so it never appears in the log.
        save.PlayVoiceOver("fugitoid_b", 100, 1, 1f);
        Assert.False(Logged("play 'vo_fugitoid_b'"));
        save.PlayVoiceOver("fugitoid_c", 100, 5, 2f); // the same priority interrupts
        Assert.True(AudioController.IsPlaying("vo_fugitoid_c"));
        // An equal priority stops the clip that was playing and starts the new one.
        Assert.False(AudioController.IsPlaying("vo_fugitoid_a"));

        // 1.5 s after c started its 2-second window, b is still refused, so c's start restarted
        // the window.
        EngineLoop.RunSeconds(1.5f);
        save.PlayVoiceOver("fugitoid_b", 100, 1, 1f);
        Assert.False(Logged("play 'vo_fugitoid_b'")); // c restarted the wait
        // At 2.5 s the window has ended, so the lower priority plays.
        EngineLoop.RunSeconds(1f);
        save.PlayVoiceOver("fugitoid_b", 100, 1, 1f);
        Assert.True(AudioController.IsPlaying("vo_fugitoid_b"));
    }

    [Fact]
    public void SaveControllerDebouncesEveryButtonForAPressAndHoldsTheMapLock()
    {
        StartSave();
        // ButtonController components listen to the pressed state kept by the save controller.
        var manager = new GameObject("ButtonManager").AddComponent<ButtonManager>();
        var button = new GameObject("Button");
        button.AddComponent<Button>();
        button.AddComponent<ButtonController>();
        EngineLoop.RunFrame();
        Assert.True(button.GetComponent<Button>().enabled);

        // After 0.3 s the press window is still open and every button is off.
        manager.PressButton();
        EngineLoop.RunSeconds(0.3f);
        Assert.True(SaveController.Instance.IsButtonPressed());
        Assert.False(button.GetComponent<Button>().enabled);
        // The second press at 0.3 s restarts the window: at 0.6 s the buttons are still off, and
        // they only come back at 0.8 s, half a second after the second press.
        manager.PressButton(); // a second press restarts the window
        EngineLoop.RunSeconds(0.3f);
        Assert.False(button.GetComponent<Button>().enabled);
        EngineLoop.RunSeconds(0.2f);
        Assert.False(SaveController.Instance.IsButtonPressed());
        Assert.True(button.GetComponent<Button>().enabled);

        // The map screens' lock outlasts a press until it is released.
        SaveController.Instance.SetIsButtonPressed(true);
        manager.PressButton();
        EngineLoop.RunSeconds(1f);
        Assert.False(button.GetComponent<Button>().enabled);
        SaveController.Instance.SetIsButtonPressed(false);
        EngineLoop.RunFrame();
        Assert.True(button.GetComponent<Button>().enabled);
    }
}

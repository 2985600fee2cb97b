/*
 * Checks how the game's service hooks behave: what the analytics session is started with, which
 * content requests it logs for a player's level, purchases and gear upgrades, the events and
 * help-desk calls it makes, and how rewards and purchases from the service raise its numbers. Each
 * test boots the first scene and then reads the results from three places: the recorded analytics
 * events, the debug log and the save file. EditSave changes the save on disk, and the change only
 * takes effect after EngineLoop.Reset and a fresh boot.
 */
using System.IO;
using System.Linq;
using DeltaDNA;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class ServicesTests : GameTest
{
    /// <summary>
    /// Keeps the debug lines that log a content request and takes the text between the first pair
    /// of single quotes, so "Upsight: content request 'app_start'" splits into three parts and part
    /// 1, "app_start", is returned.
    /// </summary>
    static string[] ContentRequests() =>
        UnityEngine.Debug.Lines.Where(l => l.StartsWith("Upsight: content request")).Select(l => l.Split('\'')[1]).ToArray();

    /// <summary>
    /// Rewrites Save.txt from the current save text after applying the edit; the running game does
    /// not see the change until it boots again.
    /// </summary>
    void EditSave(System.Action<JObject> edit)
    {
        JObject save = JObject.Parse(SaveText);
        edit(save);
        File.WriteAllText(Path.Combine(SaveFolder, "Save.txt"), save.ToString());
    }

    [Fact]
    public void ServicesStartWithTheAnalyticsSessionAndNameTheirRequestsFromANewSave()
    {
        BootFirstScene();
        // The session start must be the first recorded event, ahead of any content request.
        RecordedEvent session = SDK.RecordedEvents.First();
        Assert.Equal("StartSDK", session.Name);
        Assert.Equal("http://collect.analytics.example/collect/api", session.Parameters["collectURL"]);
        Assert.Equal("http://engage.analytics.example", session.Parameters["engageURL"]);

        // A new player: the save starts at level 1 with no purchases and no upgrades, and the requests say so.
        JObject save = JObject.Parse(SaveText);
        Assert.Equal((1, 0, 250), ((int)save["level"], (int)save["iapsPurchased"], (int)save["zemulaks"]));
        // The requests are in the order they were sent, and "app_start" comes after every segment
        // request.
        Assert.Equal(new[] { "app_start_noIAP", "app_start_upgrades_none", "app_start_upgrades_notshield",
                             "app_start_upgrades_notpunch", "app_start_upgrades_notkick", "app_start" }, ContentRequests());
        Assert.Equal(250, SaveController.Instance.Zemulaks);
        Assert.Equal(new[] { 0, 0, 0, 0 }, SaveController.Instance.GetGearLevels("Leonardo"));
        Assert.False(Logged("Exception"));

        // Regaining focus adds one "app_resume" request to the end of the log.
        EngineLoop.SendApplicationFocus(true);
        Assert.Equal("app_resume", ContentRequests().Last());
    }

    [Fact]
    public void ServicesSegmentTheStartByLevelPurchasesAndUpgrades()
    {
        BootFirstScene(1f);
        foreach (var (level, purchases, expected) in new[]
        {
            (50, 3, new[] { "app_start_lvl49to59", "app_start_yesIAP_any", "app_start_yesIAP_3to4", "app_start_upgrades_notpunch", "app_start_upgrades_notkick", "app_start" }),
            (97, 5, new[] { "app_start_allcomplete", "app_start_yesIAP_any", "app_start_yesIAP_5ormore", "app_start_upgrades_notpunch", "app_start_upgrades_notkick", "app_start" }),
        })
        {
            // Setting one hero's first gear slot to 1 is why "upgrades_none" and
            // "upgrades_notshield" are missing from both expected lists, while "notpunch" and
            // "notkick" remain.
            EditSave(s => { s["level"] = level; s["iapsPurchased"] = purchases; s["Donatello"] = new JArray(1, 0, 0, 0); });
            // The reset and fresh boot make the game read the edited save and log a new set of
            // start requests.
            EngineLoop.Reset();
            BootFirstScene(1f);
            Assert.Equal(expected, ContentRequests());
        }
    }

    [Fact]
    public void ServicesSendTheOptionsAndMatchStartedEventsWithTheirParameters()
    {
        BootFirstScene(1f);
        SaveController save = SaveController.Instance;
        save.SendDeltaDNAEventOptions("Music", "Open");
        save.SendDeltaDNAEventMatchStarted(12, "m1", "Leonardo", "Fire", "Easy_Varanon", "Water");

        // Only the last two events are compared, so events sent earlier during boot do not affect
        // the check.
        string[] sent = SDK.RecordedEvents.Skip(SDK.RecordedEvents.Count - 2).Select(e => e.ToString()).ToArray();
        Assert.Equal(new[]
        {
            "options {option: Music, action: Open}",
            "matchStarted {userLevel: 12, matchID: m1, turtleName: Leonardo, turtleStrength: Fire, opponentName: Easy_Varanon, opponentWeakness: Water}",
        }, sent);
    }

    [Fact]
    public void ServicesOpenTheHelpDeskWithLevelCurrencyAndSpenderTag()
    {
        BootFirstScene(1f);
        SaveController save = SaveController.Instance;
        ScreenManager.Instance.ConfirmAgeGatePopup();
        Assert.True(Logged("Helpshift: show FAQs {Current Level: 1, Current Zemulaks: 250, hs-tags: [NoMoneySpent]}"));

        // The amounts add up, so the running totals are 1, 10 and 100, and they give the tags
        // "Spender", "10" and "Whale" in that order.
        foreach (var (amount, tag) in new[] { (1, "Spender"), (9, "10"), (90, "Whale") })
        {
            save.addIAPPurchased(amount);
            save.OpenChat();
            Assert.True(Logged("Helpshift: show conversation {Current Level: 1, Current Zemulaks: 250, hs-tags: [" + tag + "]}"), tag);
        }
        // Three purchases totalling 1 + 9 + 90 = 100 must be written to the save.
        Assert.Equal((3, 100), ((int)JObject.Parse(SaveText)["iapsPurchased"], (int)JObject.Parse(SaveText)["iapAmountPurchased"]));

        EngineLoop.Reset();
        // After a reboot in German the FAQ call gains "enableContactUs: never", and it still
        // carries the "Whale" tag taken from the saved total.
        System.Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", "German");
        BootFirstScene(1f);
        ScreenManager.Instance.ConfirmAgeGatePopup();
        Assert.True(Logged("Helpshift: show FAQs {enableContactUs: never, Current Level: 1, Current Zemulaks: 250, hs-tags: [Whale]}"));
    }

    [Fact]
    public void ServicesCreditWhatARaisedServerRewardOrPurchaseSays()
    {
        BootFirstScene(1f);
        SaveController save = SaveController.Instance;
        // Before any reward, Raphael's slot 2 reaches 2 and Michelangelo's slot 1 reaches 1.
        save.UpgradeGearLevels("Raphael", 2);
        save.UpgradeGearLevels("Raphael", 2);
        save.UpgradeGearLevels("Michelangelo", 1);

        UpsightManager.RaiseMakePurchaseEvent(new UpsightPurchase { productIdentifier = "com.brimevex.puzzlefighter.coinpack1.D1" });
        UpsightManager.RaiseMakePurchaseEvent(new UpsightPurchase { productIdentifier = "com.brimevex.puzzlefighter.coinpack4.D2" });
        UpsightManager.RaiseMakePurchaseEvent(new UpsightPurchase { productIdentifier = "com.brimevex.puzzlefighter.unknown" });
        // "upgrade_punch" raises slot 1 for all four heroes, so Michelangelo ends with 2 and each
        // of the others with 1, as the asserts after the reboot show.
        UpsightManager.RaiseUnlockedRewardEvent(new UpsightReward { name = "upgrade_punch", quantity = 1 });
        UpsightManager.RaiseUnlockedRewardEvent(new UpsightReward { name = "single_currency", quantity = 100 });
        // The two coin packs add 29000 between them, the unrecognised identifier adds nothing, and
        // the currency reward adds its 100.
        Assert.Equal(250 + 4000 + 25000 + 100, save.Zemulaks);

        // Rebooting proves that the currency and gear levels were written to the save and not only
        // kept in memory.
        EngineLoop.Reset();
        BootFirstScene(1f);
        save = SaveController.Instance;
        Assert.Equal(250 + 4000 + 25000 + 100, save.Zemulaks);
        Assert.Equal(new[] { 0, 1, 0, 0 }, save.GetGearLevels("Leonardo"));
        Assert.Equal(new[] { 0, 1, 2, 0 }, save.GetGearLevels("Raphael"));
        Assert.Equal(new[] { 0, 1, 0, 0 }, save.GetGearLevels("Donatello"));
        Assert.Equal(new[] { 0, 2, 0, 0 }, save.GetGearLevels("Michelangelo"));
    }
}

/*
 * Drives the title screen, the downloader, the updater, the internet check, the frame-rate quality
 * check, the cached privacy page and the remote package placeholders through the game's simulated
 * engine loop. TitleTest holds the shared helpers. ContentServer serves a folder over HTTP on a
 * free loopback port and points the NET_HOST environment variable at it. Private ScreenManager
 * fields are read by reflection to find which screen is showing. Boot sets the save flags that
 * later presses depend on. The game reads its network, language and bundled-asset locations from
 * environment variables, so the tests switch between online, offline and unanswered cases by
 * setting NET_HOST, SYSTEM_LANGUAGE and STREAMING_ASSETS_PATH and then advancing simulated time
 * with EngineLoop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>The title screen, the downloader, the updater, the internet check, frame-rate quality, pages and package scripts.</summary>
public abstract class TitleTest : GameTest
{
    // "This network": the machine refuses to send there, so no ping leaves it and none is answered.
    protected const string Unanswered = "0.0.0.1:9";

    /// <summary>A content server on a free local port serving the files under root; NET_HOST points at it.</summary>
    internal sealed class ContentServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public ContentServer(string root)
        {
            // Binding port 0 makes the operating system choose an unused port. The probe is then
            // stopped so that the HttpListener can claim that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // HttpListener prefixes must end with a slash, otherwise adding the prefix throws.
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Environment.SetEnvironmentVariable("NET_HOST", "127.0.0.1:" + port);
            // Serves requests one after another on a background task until the listener stops.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    // GetContextAsync throws once Dispose closes the listener, and that exception
                    // is what ends the loop.
                    try { c = await listener.GetContextAsync(); } catch (Exception) { return; }
                    // The leading slash is trimmed because Path.Combine would otherwise treat the
                    // path as rooted and drop root; "/pages/privacy.html" becomes
                    // root/pages/privacy.html.
                    string file = Path.Combine(root, c.Request.Url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file)) c.Response.OutputStream.Write(File.ReadAllBytes(file));
                    else c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
            // Moves NET_HOST away from this server's port, so any request made after disposal no
            // longer reaches it.
            Environment.SetEnvironmentVariable("NET_HOST", "127.0.0.1:9");
        }
    }

    /// <summary>
    /// Serves the "cdn" folder copied beside the test binaries.
    /// </summary>
    internal static ContentServer Cdn() => new ContentServer(Path.Combine(AppContext.BaseDirectory, "cdn"));

    /// <summary>
    /// Reads a private instance field from the ScreenManager singleton; GetField returns null for a
    /// wrong name, so a typo fails with a NullReferenceException.
    /// </summary>
    protected static object ScreenManagerField(string name) =>
        typeof(ScreenManager).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ScreenManager.Instance);

    /// <summary>
    /// Null when the current screen is unset or is not a GameObject.
    /// </summary>
    protected static string CurrentScreen => (ScreenManagerField("currentScreen") as GameObject)?.name;
    protected static GameObject Title => (GameObject)ScreenManagerField("StartScreen");
    protected static GameObject Downloader => (GameObject)ScreenManagerField("DownloadScreen");
    protected static GameObject Updater => (GameObject)ScreenManagerField("UpdateScreen");
    protected static GameObject Popup(string child) => ScreenManager.Instance.transform.Find(child).gameObject;
    protected static string Text(GameObject root, string path) => root.transform.Find(path).GetComponent<TextMeshProUGUI>().text;
    protected static bool Shown(GameObject root, string path) => root.transform.Find(path).gameObject.activeSelf;

    /// <summary>
    /// Matches only "uiInteraction" events whose UIName and UIAction parameters both equal the
    /// given strings.
    /// </summary>
    protected static bool Recorded(string uiName, string action) => DeltaDNA.SDK.RecordedEvents.Any(e =>
        e.Name == "uiInteraction" && (string)e.Parameters["UIName"] == uiName && (string)e.Parameters["UIAction"] == action);

    /// <summary>Boots the first scene; the downloader's message box starts hidden, as in the scene.</summary>
    protected static void Boot(bool firstCutscene = true, bool finishedDownload = false)
    {
        BootFirstScene(3f);
        // These flags are set after boot, so they affect later presses of Play and not the boot
        // itself.
        SaveController.Instance.PlayFirstCutscene = firstCutscene;
        SaveController.Instance.FinishedDownload = finishedDownload;
        Downloader.transform.Find("Canvas/DownloadMessageContainer").gameObject.SetActive(false);
    }

    protected static void Press(string press) => FirstScene.Press(press);

    protected static void PressEscape()
    {
        // The key-down is only seen during a frame, so one frame is run straight away.
        Input.SetKeyDown(KeyCode.Escape);
        EngineLoop.RunFrame();
    }
}

public class TitleScreenTests : TitleTest
{
    [Fact]
    public void IntroPlaysItsSequenceAndPicksTheLogosByTheDeviceLanguage()
    {
        // With the device language set to German, the intro picks the "5" variants of both logo
        // sprites.
        Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", "German");
        BootFirstScene(0.5f);
        Transform start = GameObject.Find("Start").transform;
        Transform next = start.Find("Canvas/NextButton");

        Assert.True(Logged("play 'sfx_start_crash'"));
        Assert.True(AudioController.IsPlaying("music_splash_screen_loop"));
        Assert.Equal(0f, start.Find("Splash_SpaceBG").GetComponent<SpriteRenderer>().color.a);
        Assert.False(next.GetComponent<Animator>().enabled);
        Assert.True(next.localScale.x > 1f);
        Assert.Equal("BattleSprites5", start.Find("Canvas/Logo_Battle").GetComponent<Image>().sprite.name);
        Assert.Equal("MoreNickSprites5", start.Find("Canvas/MoreNick/MoreNickMover/Image").GetComponent<Image>().sprite.name);
        // The voice line has not played yet; it starts within the next simulated second.
        Assert.False(Logged("vo_fugitoid_startscreen"));

        EngineLoop.RunSeconds(1f);
        Assert.True(Logged("play 'vo_fugitoid_startscreen'"));
        Assert.True(Logged("Login failed"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PlayWithAllContentLoadedGoesToLevelSelectOrTheFirstCutscene(bool firstCutscene)
    {
        Boot(firstCutscene, finishedDownload: true);
        // Loading every bundle and running three frames means Play finds all content already
        // present.
        foreach (string package in SaveController.Instance.BundleNames) RemotePackageManager.Load(package);
        EngineLoop.RunFrames(3);

        Press("StartScreen.PlayButtonClicked");
        EngineLoop.RunSeconds(0.4f);

        Assert.True(Popup("Loading").activeSelf);
        Assert.False(Updater.activeSelf || Downloader.activeSelf);
        // LastScreen is "Start" only on the way to the first cutscene, and null when going to
        // level select.
        Assert.Equal(firstCutscene ? "Start" : null, ScreenManager.Instance.LastScreen);
        EngineLoop.RunSeconds(2f);
        Assert.Equal(!firstCutscene, AudioController.IsPlaying("music_level_select_screen_loop"));
    }

    [Fact]
    public void PrivacyOpensThePrivacyPopup()
    {
        Boot();
        Press("StartScreen.PrivacyClicked");
        EngineLoop.RunSeconds(0.2f);

        Assert.True(Recorded("Privacy Policy", "Tap"));
        Assert.True(Popup("Privacy").activeSelf);
        Assert.True(ScreenManager.Instance.getPopupActive());
    }

    [Fact]
    public void CrossPromotionRequestsItsPlacementAndShowsNoWifiWhenThePingDoesNotAnswer()
    {
        Boot();
        // The ping is sent after the press, so it goes to the unanswered host.
        Environment.SetEnvironmentVariable("NET_HOST", Unanswered);
        Press("StartScreen.MoreNickClicked");

        Assert.True(Recorded("More Nick", "Tap"));
        Assert.True(Logged("Upsight: content request 'more_nick_click'"));
        // The NoWifi popup appears between 4.5 and 5.5 seconds after the press, which is when the
        // ping gives up.
        EngineLoop.RunSeconds(4.5f);
        Assert.False(Popup("NoWifi").activeSelf);
        EngineLoop.RunSeconds(1f);
        Assert.True(Popup("NoWifi").activeSelf);
        Assert.False(Shown(Popup("NoWifi"), "Canvas/Background"));
    }

    [Fact]
    public void EscapeOpensTheConfirmBackPopupOnlyWhenNoPopupIsActive()
    {
        Boot();
        Press("StartScreen.PrivacyClicked");
        EngineLoop.RunSeconds(0.2f);

        // An open popup takes Escape first, so only the second press reaches the title and asks to
        // confirm leaving.
        PressEscape(); // the privacy popup takes it and closes
        EngineLoop.RunSeconds(0.5f);
        Assert.False(Popup("Privacy").activeSelf);
        Assert.False(Popup("ConfirmBackExit").activeSelf);

        PressEscape();
        EngineLoop.RunSeconds(0.2f);
        Assert.True(Popup("ConfirmBackExit").activeSelf);
    }
}

public class DownloadScreenTests : TitleTest
{
    static string Percentage => Text(Downloader, "Canvas/Percentage");
    static GameObject Message => Downloader.transform.Find("Canvas/DownloadMessageContainer").gameObject;

    [Fact]
    public void PlayOnAFirstRunDownloadsBothPackagesWithTheBarAtFiftyPercentAPackage()
    {
        Boot();
        using var server = Cdn();
        Press("StartScreen.PlayButtonClicked");
        Assert.Equal("Downloader", CurrentScreen);

        var shown = new List<string>();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            // Records a percentage only when it differs from the last one seen, so repeated frames
            // add nothing.
            if (shown.LastOrDefault() != Percentage) shown.Add(Percentage);
            return Percentage == "100%";
        }, 15f));

        // Every step in order: a package's progress stops at 49 % above its start, then the bar snaps to 50 % a package.
        Assert.Equal(Enumerable.Range(0, 101).Select(n => n + "%"), shown);
        Assert.Equal(1f, Downloader.transform.Find("Canvas/LoadingBarFill").GetComponent<Image>().fillAmount);
        Assert.True(RemotePackageManager.IsLoaded("Master0") && RemotePackageManager.IsLoaded("Master1"));
        // A first-run download ends with the IAP notification shown.
        Assert.True(Popup("IAPNotification").activeSelf);
        Assert.False(Message.activeSelf);
    }

    [Fact]
    public void OfflineWithoutThePackagesShowsNoWifiAndItsRetryDownloads()
    {
        Boot();
        Press("StartScreen.PlayButtonClicked");
        EngineLoop.RunSeconds(0.5f);

        // With no server on the port, the request is refused at once instead of timing out.
        Assert.True(Logged("www.error: Connection refused"));
        Assert.True(Message.activeSelf);
        Assert.Equal("No internet connection.", Text(Message, "DownloadMessage"));
        Assert.True(Shown(Message, "OtherButtons") && !Shown(Message, "CancelButtons"));
        // The failed request stops the download before Master0 is loaded.
        Assert.False(Logged("load 'Master0'"));

        using var server = Cdn();
        // The retry hides the message and starts a new download against the server that is now
        // running.
        Downloader.GetComponent<DownloadScreen>().HandleGenericConfirmButton();
        Assert.False(Message.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => Percentage == "100%", 15f));
    }

    [Fact]
    public void OfflineWithThePackagesAlreadyDownloadedGoesOn()
    {
        Boot();
        // Both packages already loaded means the downloader reaches 100% without any server.
        RemotePackageManager.Load("Master0");
        RemotePackageManager.Load("Master1");
        EngineLoop.RunFrames(3);

        Press("StartScreen.PlayButtonClicked");
        Assert.True(EngineLoop.RunUntil(() => Percentage == "100%", 5f));
        Assert.False(Message.activeSelf);
    }

    [Fact]
    public void CancelAsksFirstNoResumesAndYesCancelsAndReturnsToTheTitle()
    {
        Boot(firstCutscene: false);
        using var server = Cdn();
        Press("StartScreen.PlayButtonClicked");
        DownloadScreen downloader = Downloader.GetComponent<DownloadScreen>();

        downloader.HandleCancelButton();
        Assert.True(Message.activeSelf);
        Assert.Equal("Cancel the download?", Text(Message, "DownloadMessage"));
        Assert.True(Shown(Message, "CancelButtons") && !Shown(Message, "OtherButtons"));
        // Escape closes the question as "no", and the download keeps going to 50%.
        PressEscape(); // Back says no
        Assert.False(Message.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => Percentage == "50%", 10f));

        downloader.HandleCancelButton();
        // Confirming the cancel removes the cancel button, and the next confirm returns to the
        // title without loading Master1.
        downloader.HandleCancelConfirmButton();
        Assert.Equal("Please relaunch the app", Text(Message, "DownloadMessage"));
        Assert.False(Shown(Downloader, "Canvas/CancelButton"));
        downloader.HandleGenericConfirmButton();
        EngineLoop.RunSeconds(2f);

        Assert.Equal("Start", CurrentScreen);
        Assert.True(Title.activeSelf);
        Assert.False(Downloader.activeSelf);
        Assert.False(RemotePackageManager.IsLoaded("Master1"));
    }

    [Fact]
    public void PeriodicCheckShowsTheNoWifiMessageWhenTheServerGoesAwayAndItsRetryDownloadsAgain()
    {
        Boot();
        var server = Cdn();
        Press("StartScreen.PlayButtonClicked");
        float started = Time.time;
        Assert.True(EngineLoop.RunUntil(() => Percentage == "50%", 15f));
        // Master1 has not been stored yet, so the periodic check notices that the server is gone.
        server.Dispose(); // while Master1, not stored yet, downloads

        Assert.True(EngineLoop.RunUntil(() => Message.activeSelf, 6f));
        // The message comes more than five seconds after the start, which matches the periodic
        // check's interval.
        Assert.True(Time.time - started > 5f);
        Assert.Equal("No internet connection.", Text(Message, "DownloadMessage"));

        using var back = Cdn();
        Downloader.GetComponent<DownloadScreen>().HandleGenericConfirmButton();
        // The retry starts over from 0%, not from 50%.
        Assert.Equal("0%", Percentage);
        Assert.True(EngineLoop.RunUntil(() => Percentage == "100%", 15f));
    }

    [Fact]
    public void AFailedDownloadShowsTheNoWifiMessageAndItsRetryDownloads()
    {
        Boot();
        using var server = Cdn();
        Press("StartScreen.PlayButtonClicked");
        Assert.True(EngineLoop.RunUntil(() => Logged("load 'Master0'"), 5f));
        RemotePackageManager.FailDownload("Master0");
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Message.activeSelf);
        Assert.Equal("No internet connection.", Text(Message, "DownloadMessage"));

        Downloader.GetComponent<DownloadScreen>().HandleGenericConfirmButton();
        Assert.True(EngineLoop.RunUntil(() => Percentage == "100%", 15f));
    }

    [Fact]
    public void RetryAfterThePeriodicCheckLeavesOneDownloadRunning()
    {
        Boot();
        var server = Cdn();
        Press("StartScreen.PlayButtonClicked");
        Assert.True(EngineLoop.RunUntil(() => Percentage == "10%", 5f));
        server.Dispose();
        Assert.True(EngineLoop.RunUntil(() => Message.activeSelf, 6f));

        // One frame first, so the retry lands while the old download is still waiting on its poll.
        EngineLoop.RunFrames(1); // the retry comes while the old download's 0.2 s poll still waits
        using var back = Cdn();
        // Clearing the log makes the count below include only loads started by the retry.
        UnityEngine.Debug.Lines.Clear();
        Downloader.GetComponent<DownloadScreen>().HandleGenericConfirmButton();
        var shown = new List<string>();
        EngineLoop.RunUntil(() =>
        {
            if (shown.LastOrDefault() != Percentage) shown.Add(Percentage);
            return false;
        }, 15f);
        // A clean run from 0 to 100 with a single Master1 load shows that the old download did not
        // carry on beside the new one.
        Assert.Equal(Enumerable.Range(0, 101).Select(n => n + "%"), shown);
        Assert.Single(UnityEngine.Debug.Lines, l => l.Contains("load 'Master1'"));
    }

    [Fact]
    public void ThePeriodicCheckLeavesAShownMessageAndStoredPackagesAlone()
    {
        Boot();
        var server = Cdn();
        Press("StartScreen.PlayButtonClicked");
        Assert.True(EngineLoop.RunUntil(() => Logged("load 'Master0'"), 5f));
        Downloader.GetComponent<DownloadScreen>().HandleCancelButton();
        server.Dispose();
        // The check neither replaces the cancel question nor changes its buttons.
        EngineLoop.RunSeconds(6f);
        Assert.Equal("Cancel the download?", Text(Message, "DownloadMessage"));
        Assert.True(Shown(Message, "CancelButtons"));

        EngineLoop.Reset();
        Boot();
        server = Cdn();
        Press("StartScreen.PlayButtonClicked");
        // Once both packages are stored, losing the server later shows no message.
        Assert.True(EngineLoop.RunUntil(() => Percentage == "100%", 15f)); // the first run's notice keeps the downloader up
        server.Dispose();
        EngineLoop.RunSeconds(6f);
        Assert.False(Message.activeSelf);
    }
}

public class UpdateScreenTests : TitleTest
{
    [Fact]
    public void AnsweredPingGoesStraightToTheDownloader()
    {
        // finishedDownload makes Play go through the updater's ping instead of straight to the
        // download.
        Boot(finishedDownload: true);
        Press("StartScreen.PlayButtonClicked");

        Assert.Equal("Downloader", CurrentScreen);
        Assert.False(Updater.activeSelf);
        // An answered ping never reaches the timeout.
        Assert.False(Logged("Timeout"));
    }

    [Fact]
    public void UnansweredPingTimesOutAfterFiveSecondsThenGoesToTheDownloader()
    {
        Boot(finishedDownload: true);
        Environment.SetEnvironmentVariable("NET_HOST", Unanswered);
        Press("StartScreen.PlayButtonClicked");
        Assert.True(Recorded("Start Button", "Tap"));
        Assert.False(Title.activeSelf);
        Assert.True(Updater.activeSelf);

        // At 4.8 seconds the updater is still verifying, and by 5.2 seconds it has timed out and
        // moved on.
        EngineLoop.RunSeconds(4.8f);
        Assert.Equal("Updater", CurrentScreen);
        Assert.Equal("Verifying connection", Text(Updater, "Canvas/PleaseMessage"));
        EngineLoop.RunSeconds(0.4f);
        Assert.True(Logged("Timeout"));
        Assert.Equal("Downloader", CurrentScreen);
    }

    [Fact]
    public void YesGoesToTheDownloaderAndNoSkipsToLevelSelect()
    {
        Boot(firstCutscene: false, finishedDownload: true);
        Environment.SetEnvironmentVariable("NET_HOST", Unanswered);
        Press("StartScreen.PlayButtonClicked");
        Updater.GetComponent<UpdateScreen>().HandleYesClicked();
        Assert.Equal("Downloader", CurrentScreen);

        // Returns to the updater directly so the No button can be tried in the same test.
        ScreenManager.Instance.GoToScreen("Updater");
        Updater.GetComponent<UpdateScreen>().HandleNoClicked();
        EngineLoop.RunSeconds(0.4f);
        Assert.True(Popup("Loading").activeSelf);
        EngineLoop.RunSeconds(2f);
        Assert.True(AudioController.IsPlaying("music_level_select_screen_loop"));
    }
}

public class TitleInternetCheckTests : TitleTest
{
    [Fact]
    public void GameCenterLeavesTheNoWifiPopupClosedWhenThePingAnswers()
    {
        Boot();
        ScreenManager.Instance.ShowPopup("GameCenter");

        // 5.8 seconds is past the five-second ping timeout, so an answered ping keeps NoWifi
        // closed.
        EngineLoop.RunSeconds(5.8f);
        Assert.False(Popup("NoWifi").activeSelf);
    }
}

public class FrameRateTests : TitleTest
{
    [Theory]
    [InlineData(30f, false, false, 1280)]
    [InlineData(22f, true, false, 1280)]
    [InlineData(15f, true, true, 1280)]
    [InlineData(10f, true, true, 960)]
    public void CheckTurnsOffHighThenMediumAndLowersTheResolutionOnceByTheMeasuredRate(float fps, bool highOff, bool mediumOff, int width)
    {
        // The resolution is reset here and again in finally, so each case starts at, and leaves,
        // 1280 wide.
        Screen.SetResolution(1280, 720, true);
        try
        {
            var high = new GameObject("Glow") { tag = "High" };
            var medium = new GameObject("Dust") { tag = "Medium" };
            // Objects tagged "High" and "Medium" stand for the effects that the check turns off.
            FPSCounter counter = new GameObject("ScreenManager").AddComponent<FPSCounter>();
            // A fixed frame time makes the measured rate equal fps; for example 1 / 15 gives 15
            // frames a second.
            EngineLoop.FrameTime = 1f / fps;

            counter.CheckFrameRate();
            EngineLoop.RunSeconds(0.9f);
            // Nothing changes within the first 0.9 seconds after the first check.
            Assert.True(high.activeSelf && medium.activeSelf);
            EngineLoop.RunSeconds(1f);
            counter.CheckFrameRate();
            EngineLoop.RunSeconds(2f);

            Assert.Equal(highOff, !high.activeSelf);
            Assert.Equal(mediumOff, !medium.activeSelf);
            // Two checks at 10 fps still give 960, which is 1280 × 0.75 applied once; applying it
            // twice would give 720.
            Assert.Equal(width, Screen.width);
        }
        finally { Screen.SetResolution(1280, 720, true); }
    }
}

public class PageTests : TitleTest, IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, so runs cannot see each other's pages.
    /// </summary>
    readonly string bundled = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    sealed class PageListener : MonoBehaviour
    {
        /// <summary>
        /// Updates collects each success flag passed to OnPageUpdated, in call order.
        /// </summary>
        public readonly List<bool> Updates = new List<bool>();
        void OnPageUpdated(bool success) => Updates.Add(success);
    }

    string LocalPage => File.ReadAllText(Path.Combine(SaveFolder, "privacy.html"));

    PageListener BootWithBundledPage()
    {
        Directory.CreateDirectory(bundled);
        // The bundled copy reads "bundled", so the tests can tell it apart from a copy fetched
        // from the server.
        File.WriteAllText(Path.Combine(bundled, "privacy.html"), "bundled");
        Environment.SetEnvironmentVariable("STREAMING_ASSETS_PATH", bundled);
        Boot();
        return Popup("Privacy").AddComponent<PageListener>();
    }

    void OpenPrivacy()
    {
        Press("StartScreen.PrivacyClicked");
        EngineLoop.RunSeconds(0.5f);
    }

    [Fact]
    public void FirstUseCopiesTheBundledPageThenRefreshesItFromTheServer()
    {
        PageListener listener = BootWithBundledPage();
        string site = Path.Combine(bundled, "site");
        Directory.CreateDirectory(Path.Combine(site, "pages"));
        // The page is looked for under "pages" on the content server.
        File.WriteAllText(Path.Combine(site, "pages", "privacy.html"), "fresh");
        using var server = new ContentServer(site);

        OpenPrivacy();

        Assert.True(Logged("privacy.html retrieved."));
        Assert.Equal("fresh", LocalPage);
        // Exactly one update is reported, and it is a success.
        Assert.Equal(new[] { true }, listener.Updates);
    }

    [Fact]
    public void WithoutAnAnswerTheBundledCopyStaysAndFailureIsReported()
    {
        PageListener listener = BootWithBundledPage();
        OpenPrivacy();
        Assert.Equal("bundled", LocalPage);
        Assert.Equal(new[] { false }, listener.Updates);

        // Second use: the local copy exists, so only the refresh runs; an empty page does not replace it.
        string site = Path.Combine(bundled, "site");
        Directory.CreateDirectory(Path.Combine(site, "pages"));
        // The server now answers with an empty page, and the bundled file is changed to "bundled
        // again".
        File.WriteAllText(Path.Combine(site, "pages", "privacy.html"), "");
        File.WriteAllText(Path.Combine(bundled, "privacy.html"), "bundled again");
        using var server = new ContentServer(site);
        ScreenManager.Instance.ClosePopup();
        EngineLoop.RunSeconds(0.5f);
        OpenPrivacy();

        // The local copy is still "bundled": the changed bundled file is not copied on second use,
        // and the empty fetch is reported as a failure without replacing the page.
        Assert.Equal("bundled", LocalPage);
        Assert.Equal(new[] { false, false }, listener.Updates);
    }

    /// <summary>
    /// Because the class lists IDisposable again, the interface maps to this method; it removes the
    /// folder, ignoring IOException, and then runs the base cleanup.
    /// </summary>
    public new void Dispose()
    {
        Environment.SetEnvironmentVariable("STREAMING_ASSETS_PATH", null);
        try { Directory.Delete(bundled, true); } catch (IOException) { }
        base.Dispose();
    }
}

public class RemotePackageTests : TitleTest
{
    [Fact]
    public void LoadedPackageTakesThePlaceholdersNameAndPlace()
    {
        var scene = new GameObject("Scene");
        var placeholder = new GameObject("Menu");
        placeholder.transform.SetParent(scene.transform, false);
        placeholder.transform.localPosition = new Vector3(1, 2, 3);
        // Only this placeholder names a package; the "Nothing" one has none and must be left
        // untouched.
        placeholder.AddComponent<RemotePackage>().package = "Gameplay";
        var empty = new GameObject("Nothing");
        empty.AddComponent<RemotePackage>();

        // Four frames are enough for the package to load and replace its placeholder.
        EngineLoop.RunFrames(4);

        Assert.Equal(1, scene.transform.childCount);
        Transform loaded = scene.transform.GetChild(0);
        Assert.Equal("Menu", loaded.name);
        Assert.NotSame(placeholder.transform, loaded);
        // Unity's overloaded == reports a destroyed object as null, which shows the placeholder
        // was destroyed.
        Assert.True(placeholder == null);
        Assert.Equal(new Vector3(1, 2, 3), loaded.localPosition);
        // A single load line shows that the placeholder without a package did not start a load.
        Assert.Single(Debug.Lines, l => l.Contains("load '"));
        Assert.True(empty != null);
    }

    [Fact]
    public void ListPackageContentsLogsEveryAsset()
    {
        new GameObject("Lister").AddComponent<ListPackageContents>().package = "Gameplay";
        EngineLoop.RunFrames(4);
        // Each asset in the package is logged with its name and type.
        Assert.True(Logged("Found asset: 'Gameplay' of type: GameObject"));
    }
}

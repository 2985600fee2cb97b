/*
 * Boots the first scene and drives its popups the way callers, scene buttons and keys do, then
 * checks which popups are active, the screen manager's popup flag, localized labels, log lines and
 * recorded analytics events. PopupTest supplies the shared helpers: Show and Close go through
 * ScreenManager and then run the engine long enough for the delayed change to land, and PressKey
 * holds a key down for a single frame. Each test inherits GameTest's reset loop, fixed seed and
 * own save folder, so counts of recorded events start from that test alone.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

/// <summary>
/// The popups of the first scene (the start builds them under the screen manager), opened and closed through the
/// ScreenManager as their callers and scene buttons do. (The popups that content packages hold are opened by the
/// select, map and save tests through the screens that open them.)
/// </summary>
public abstract class PopupTest : GameTest
{
    /// <summary>
    /// Both read the singleton at each use, so they only make sense after BootFirstScene has built
    /// the scene in the current test.
    /// </summary>
    protected static ScreenManager Screens => ScreenManager.Instance;
    protected static SaveController Save => SaveController.Instance;

    /// <summary>A popup that lives under the screen manager in the first scene.</summary>
    protected static GameObject Popup(string name) => Screens.transform.Find(name).gameObject;

    /// <summary>Asks for a popup as its callers do and lets the screen manager's 0.1 s delay pass.</summary>
    protected static void Show(string popup)
    {
        Screens.ShowPopup(popup);
        // 0.2 s is twice the screen manager's 0.1 s delay, so the popup is surely open when the
        // caller asserts.
        EngineLoop.RunSeconds(0.2f);
    }

    /// <summary>A scene close button wired straight to the screen manager.</summary>
    protected static void Close()
    {
        // The close goes straight to ScreenManager.ClosePopup, so whatever popup it restores (the
        // main menu or the store) comes from the screen manager, not the popup.
        Screens.ClosePopup();
        EngineLoop.RunSeconds(0.2f);
    }

    /// <summary>
    /// One frame is run so the key-down is seen by exactly one Update; callers that expect a popup
    /// to close then wait further.
    /// </summary>
    protected static void PressKey(KeyCode key)
    {
        Input.SetKeyDown(key);
        EngineLoop.RunFrame();
    }

    protected static string Label(Component popup, string path) => popup.transform.Find(path).GetComponent<TextMeshProUGUI>().text;

    /// <summary>
    /// Expected text comes from SaveController's own lookup, so asserts follow the current language
    /// (GameTest clears SYSTEM_LANGUAGE) rather than fixed strings.
    /// </summary>
    protected static string Localized(string key) => Save.GetLocalizedText(key);

    /// <summary>
    /// object.Equals compares the UIName parameter by value whatever its static type.
    /// </summary>
    protected static int Recorded(string uiName) =>
        DeltaDNA.SDK.RecordedEvents.Count(e => e.Name == "uiInteraction" && Equals(e.Parameters["UIName"], uiName));
}

public class PopupTests : PopupTest
{
    [Fact]
    public void APopupOpensOverTheTitleAndItsCloseButtonHidesIt()
    {
        BootFirstScene();
        PrivacyPopup privacy = Popup("Privacy").GetComponent<PrivacyPopup>();

        Show("Privacy");
        Assert.True(privacy.gameObject.activeSelf);
        Assert.True(Screens.getPopupActive());
        // The logged page name is the only sign in the test that the popup began fetching its
        // page.
        Assert.True(Logged("privacy.html")); // its page is being fetched

        privacy.CloseButtonClicked();
        EngineLoop.RunSeconds(0.2f);
        Assert.False(privacy.gameObject.activeSelf);
        Assert.False(Screens.getPopupActive());
        Assert.Equal(1, Recorded("Close"));
        // Privacy over the title is not a main-menu option: no menu comes back in its place.
        Assert.False(Popup("MainMenu").activeSelf);
    }

    [Fact]
    public void MainMenuOptionsReturnToTheMainMenuAndOtherPopupsDoNot()
    {
        BootFirstScene();
        // Each round reopens the main menu first, since a main-menu option hides the menu and
        // closing the option brings it back.
        foreach (string option in new[] { "EULA", "IAP" })
        {
            Show("MainMenu");
            Show(option);
            Assert.False(Popup("MainMenu").activeSelf);
            Assert.True(Popup(option).activeSelf);

            Close();
            Assert.False(Popup(option).activeSelf);
            Assert.True(Popup("MainMenu").activeSelf, option + " did not return to the main menu");
            Assert.True(Screens.getPopupActive());
        }

        // Cheats opened with no menu beneath it: closing leaves no popup and the flag cleared.
        Show("Cheats");
        Close();
        Assert.False(Popup("Cheats").activeSelf);
        Assert.False(Popup("MainMenu").activeSelf);
        Assert.False(Screens.getPopupActive());
    }

    [Fact]
    public void AScreenChangeIsIgnoredWhileAPopupIsOpen()
    {
        BootFirstScene();
        Show("HelpDesk");
        // While HelpDesk is open the request is dropped, so the start screen stays; after Close
        // the same request goes through within one frame.
        Screens.GoToScreen("Downloader");
        EngineLoop.RunFrame();
        Assert.NotNull(Object.FindObjectOfType<StartScreen>());
        Assert.Null(Object.FindObjectOfType<DownloadScreen>());

        Close();
        Screens.GoToScreen("Downloader");
        EngineLoop.RunFrame();
        Assert.Null(Object.FindObjectOfType<StartScreen>());
        Assert.NotNull(Object.FindObjectOfType<DownloadScreen>());
    }

    [Fact]
    public void TheNoWifiPopupCoversTheStoreAndClosingItHandsBackToTheStore()
    {
        BootFirstScene();
        Show("IAP");
        Show("NoWifi");
        NoWifiPopup noWifi = Popup("NoWifi").GetComponent<NoWifiPopup>();
        Assert.True(noWifi.gameObject.activeSelf);
        Assert.True(Popup("IAP").activeSelf);
        Assert.Equal(Localized("no_wifi_body"), Label(noWifi, "Canvas/Body"));
        Assert.False(noWifi.transform.Find("Canvas/Background").gameObject.activeSelf); // over the title: no dimming

        // Escape closes only the top popup: the store stays current underneath, and a second
        // Escape closes it too.
        PressKey(KeyCode.Escape);
        EngineLoop.RunSeconds(0.2f);
        Assert.False(noWifi.gameObject.activeSelf);
        Assert.True(Popup("IAP").activeSelf);
        Assert.True(Screens.IsCurrentPopupIAP());
        Assert.True(Screens.getPopupActive());
        Assert.False(Save.IsButtonPressed());

        PressKey(KeyCode.Escape);
        EngineLoop.RunSeconds(0.2f);
        Assert.False(Popup("IAP").activeSelf);
        Assert.False(Screens.getPopupActive());
    }

    [Fact]
    public void AContextualTipShowsItsTextAndClosesWithEscape()
    {
        BootFirstScene();
        ContextualPopup tip = Popup("ContextualTip").GetComponent<ContextualPopup>();
        // The tip index picks its text; 1 gives the upgrade-screen header and instruction checked
        // below.
        Screens.CurrentContextualTutorial = 1;
        Show("Contextual");
        Assert.True(tip.gameObject.activeSelf);
        Assert.Equal(Localized("tutorial_upgrade_screen_header"), Label(tip, "Canvas/Title"));
        Assert.Equal(Localized("tutorial_upgrade_screen"), Label(tip, "Canvas/Instruction"));

        PressKey(KeyCode.Escape);
        EngineLoop.RunSeconds(0.2f);
        Assert.False(tip.gameObject.activeSelf);
        Assert.False(Screens.getPopupActive());
    }
}

public class PopupAgeGateTests : PopupTest
{
    /// <summary>
    /// Set by OpenFromTheMenu and read by RightAnswer and the asserts.
    /// </summary>
    AgeGatePopup gate;

    void OpenFromTheMenu()
    {
        Show("MainMenu");
        Show("AgeGate");
        gate = Popup("AgeGate").GetComponent<AgeGatePopup>();
        Assert.True(gate.gameObject.activeSelf);
    }

    /// <summary>The product the question asks for ("a x b = ?").</summary>
    int RightAnswer()
    {
        // Keeps the space-separated tokens that start with a digit: "3 x 4 = ?" gives 3 and 4, so
        // the answer is 12.
        int[] factors = Label(gate, "Canvas/CurrentQuestion").Split(' ').Where(p => char.IsDigit(p[0])).Select(int.Parse).ToArray();
        return factors[0] * factors[1];
    }

    /// <summary>Types the number one digit a frame, as the keys reach the gate.</summary>
    static void Type(int answer)
    {
        // 12 becomes Alpha1 then Alpha2, each in its own frame.
        foreach (char digit in answer.ToString())
            PressKey(KeyCode.Alpha0 + (digit - '0'));
    }

    [Fact]
    public void TheRightAnswerOpensTheFaqAndTheMenuComesBack()
    {
        BootFirstScene();
        OpenFromTheMenu();

        Type(RightAnswer());
        EngineLoop.RunSeconds(0.5f);
        Assert.True(Logged("Helpshift: show FAQs"));
        Assert.Equal(1, Recorded("Correct Answer"));
        Assert.False(gate.gameObject.activeSelf);
        Assert.True(Popup("MainMenu").activeSelf);
    }

    [Fact]
    public void AWrongAnswerAsksAgainAndTheThirdClosesTheGate()
    {
        BootFirstScene();
        OpenFromTheMenu();

        for (int tries = 1; tries <= 3; tries++)
        {
            Assert.True(gate.gameObject.activeSelf);
            // One above the product is always wrong; after each wrong try the typed answer is
            // cleared, and only the third try closes the gate.
            Type(RightAnswer() + 1);
            EngineLoop.RunSeconds(0.7f);
            Assert.Equal("", Label(gate, "Canvas/CurrentAnswerText"));
        }
        Assert.Equal(2, Recorded("Wrong Answer Retry"));
        Assert.Equal(1, Recorded("Wrong Answer Close"));
        Assert.False(gate.gameObject.activeSelf);
        Assert.True(Popup("MainMenu").activeSelf);
        Assert.False(Logged("Helpshift: show FAQs"));

        // Opened again, the gate gives three fresh tries.
        Show("AgeGate");
        // One wrong answer now keeps the gate open and counts a retry (2 becomes 3), so the try
        // count starts over on each opening.
        Type(RightAnswer() + 1);
        EngineLoop.RunSeconds(0.7f);
        Assert.True(gate.gameObject.activeSelf);
        Assert.Equal(3, Recorded("Wrong Answer Retry"));
    }
}

public class PopupStoreTests : PopupTest
{
    [Fact]
    public void TheStoreOpensShortOfZemulaksAndAPackPurchaseNeverCompletes()
    {
        BootFirstScene();
        // 50 is the baseline the failed purchase must leave untouched, in memory and in Save.txt.
        Save.Zemulaks = 50;
        // As a revive or an upgrade the player cannot pay for opens it.
        Screens.NotEnoughZemulaks = true;
        Show("IAP");
        IAPPopup store = Popup("IAP").GetComponent<IAPPopup>();
        Assert.True(store.gameObject.activeSelf);
        Assert.Equal(Localized("not_enough_zemulaks"), Label(store, "Canvas/Header"));
        // Row i of the table is pack i: column 0 its amount, column 1 its price, matched against
        // the Pack0 to Pack2 labels.
        string[,] prices = Save.GetZemulakPrices();
        for (int i = 0; i < 3; i++)
            Assert.Equal((prices[i, 0], prices[i, 1]), (Label(store, "Canvas/Pack" + i + "/Amount"), Label(store, "Canvas/Pack" + i + "/Price")));

        // Five seconds gives the purchase time to finish if it were going to; the store stays open
        // and the balance stays 50.
        store.BuyPackClicked(1);
        EngineLoop.RunSeconds(5f);
        Assert.Equal(50, Save.Zemulaks);
        Assert.Contains("\"zemulaks\": 50", SaveText);
        Assert.True(store.gameObject.activeSelf);

        store.CloseButtonClicked();
        EngineLoop.RunSeconds(0.2f);
        Assert.False(store.gameObject.activeSelf);
        Assert.False(Screens.getPopupActive());
    }
}

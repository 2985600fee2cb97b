/*
 * Runs the title screen: after a short delay, a coroutine plays the intro effects, starts music
 * and a looping pulse on the play button, and swaps the logo sprites to match the device language.
 * It then plays a voice-over and signs in to the platform's social service. Update counts the time
 * spent on screen, which every tap handler sends with its analytics event. Tapping play routes to
 * level select, the first cutscene, the downloader or the updater, then hides this screen.
 */
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;

public class StartScreen : BaseScreen
{

    private bool buildNotesSeen;
    /// <summary>
    /// Assigned partway through WaitToDoStart, so it stays null until that coroutine gets past its
    /// first two waits.
    /// </summary>
    private Tweener playButtonPulse;

    [SerializeField]
    private TextMeshProUGUI Privacy;
    /// <summary>
    /// Each sprite array is indexed by language: 0 French, 1 Italian, 2 and 3 Spanish, 4 Russian, 5
    /// German, 6 Dutch, 7 Portuguese, so every array needs at least eight entries.
    /// </summary>
    [SerializeField]
    private Sprite[] MoreNickSprites;
    [SerializeField]
    private Sprite[] BattleSprites;
    [SerializeField]
    private Sprite[] TurtleSprites;
    [SerializeField]
    private Sprite[] MatchSprites;

    protected override void Start ()
    {
        base.Start();
        StartCoroutine(WaitToDoStart());
    }

    private IEnumerator WaitToDoStart()
    {
        yield return new WaitForSeconds(0.1f);
        // Child animators are frozen while the background fade and explosion start, then resumed
        // after the next wait, so the animations begin in step with the crash sound.
        foreach (Animator anim in transform.GetComponentsInChildren<Animator>())
        {
           anim.enabled = false;
        }
        SpriteRenderer fade = transform.Find("Splash_SpaceBG").GetComponent<SpriteRenderer>();
        // Tweens the splash background colour to transparent black over a quarter second.
        DOTween.To(() => fade.color, x => fade.color = x, new Color(0, 0, 0, 0), 0.25f);

        transform.Find("BrickExplosion").GetComponent<ParticleSystem>().Play();
        yield return new WaitForSeconds(0.1f);
        foreach (Animator anim in transform.GetComponentsInChildren<Animator>())
        {
            anim.enabled = true;
        }
        AudioController.Play("sfx_start_crash");

        Privacy.text = SaveController.Instance.GetLocalizedText("privacy_policy");
        AudioController.PlayMusic("music_splash_screen_loop");
        Transform playButton = transform.Find("Canvas/NextButton");
        // The button's Animator stays off until PlayButtonPressed turns it back on.
        playButton.GetComponent<Animator>().enabled = false;

        // Loops of -1 repeat forever, pulsing scale between 1 and 1.1 every half second.
        // It runs while the screen is hidden, so it can pulse again when the screen comes back,
        // and is killed when the screen is destroyed.
        playButtonPulse = playButton.DOScale(new Vector3(1.1f, 1.1f, 1.1f), 0.5f).SetLoops(-1, LoopType.Yoyo);

        Image moreNick = transform.Find("Canvas/MoreNick/MoreNickMover/Image").GetComponent<Image>();
        Image battle = transform.Find("Canvas/Logo_Battle").GetComponent<Image>();
        Image turtles = transform.Find("Canvas/Logo_Turtles").GetComponent<Image>();
        Image match = transform.Find("Canvas/Logo_Match").GetComponent<Image>();

        // Languages not listed here keep whatever sprites the images already have.
        switch (Application.systemLanguage)
        {
            case SystemLanguage.French:
                moreNick.sprite = MoreNickSprites[0];
                battle.sprite = BattleSprites[0];
                turtles.sprite = TurtleSprites[0];
                match.sprite = MatchSprites[0];
                break;
            case SystemLanguage.Italian:
                moreNick.sprite = MoreNickSprites[1];
                battle.sprite = BattleSprites[1];
                turtles.sprite = TurtleSprites[1];
                match.sprite = MatchSprites[1];
                break;
            case SystemLanguage.Spanish:
                // Only the hour part of the local UTC offset counts: offsets from -3 through -8
                // pick index 2. For example, UTC-5 uses the index 2 sprites and UTC+1 falls to
                // index 3.
                int offset = System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).Hours;
                if (offset < -2 && offset > -9)
                {
                    moreNick.sprite = MoreNickSprites[2];
                    battle.sprite = BattleSprites[2];
                    turtles.sprite = TurtleSprites[2];
                    match.sprite = MatchSprites[2];
                } else {
                    moreNick.sprite = MoreNickSprites[3];
                    battle.sprite = BattleSprites[3];
                    turtles.sprite = TurtleSprites[3];
                    match.sprite = MatchSprites[3];
                }
                break;
            case SystemLanguage.Russian:
                moreNick.sprite = MoreNickSprites[4];
                battle.sprite = BattleSprites[4];
                turtles.sprite = TurtleSprites[4];
                match.sprite = MatchSprites[4];
                break;
            case SystemLanguage.German:
                moreNick.sprite = MoreNickSprites[5];
                battle.sprite = BattleSprites[5];
                turtles.sprite = TurtleSprites[5];
                match.sprite = MatchSprites[5];
                break;
            case SystemLanguage.Dutch:
                moreNick.sprite = MoreNickSprites[6];
                battle.sprite = BattleSprites[6];
                turtles.sprite = TurtleSprites[6];
                match.sprite = MatchSprites[6];
                break;
            case SystemLanguage.Portuguese:
                moreNick.sprite = MoreNickSprites[7];
                battle.sprite = BattleSprites[7];
                turtles.sprite = TurtleSprites[7];
                match.sprite = MatchSprites[7];
                break;
        }

        yield return new WaitForSeconds (1.0f);
        SaveController.Instance.PlayVoiceOver("fugitoid_startscreen", 100, 5, 3);
        AudioController.Play("sfx_start_swoosh");

        // Sign-in is requested only when the local user is not yet authenticated; the callback
        // just logs the result.
        if (!Social.localUser.authenticated)
        {
            Social.localUser.Authenticate(
                (bool success) =>
                {
                    if(success == true)
                    {
                        Debug.Log("Logged in");
                    }
                    else {
                        Debug.Log("Login failed");
                    }
                }
            );
        }
    }

    private void OnDestroy()
    {
        playButtonPulse.Kill();
    }

    private void Update()
    {
        // Accumulated every frame and reported by each analytics event below as the time spent on
        // this screen.
        timeSpentOnScreen += Time.deltaTime;

        // Escape, the Android back button, opens the exit confirmation only when no popup is
        // already open, so repeated presses don't stack popups.
        if ((Input.GetKeyDown (KeyCode.Escape)) && !ScreenManager.Instance.getPopupActive ()) {

			ScreenManager.Instance.ShowPopup ("ConfirmBack");

		}

    }

    public void PlayButtonClicked()
	{
        SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Start Button", "Title Screen", "Tap", timeSpentOnScreen);

        // Stopping all audio first cuts the splash music and the voice-over before the end and
        // button sounds play.
        AudioController.StopAll();
        AudioController.Play("sfx_splash_screen_end");
        AudioController.Play("sfx_start_button");
        buildNotesSeen = true;

        // With every bundle loaded, the player goes to level select, or to the first cutscene when
        // that flag is set; otherwise to the downloader if the download never finished, else to
        // the updater.
        if (CheckForLoadedPackages())
        {
            if (!SaveController.Instance.PlayFirstCutscene)
            {
                ScreenManager.Instance.GoToScreen("LevelSelect");
            }
            else {
                // These are set before GoToScreen so they already hold these values when the
                // cutscene screen opens.
                ScreenManager.Instance.LastScreen = "Start";
                ScreenManager.Instance.Cutscene = SaveController.Instance.FirstCutscene;
                ScreenManager.Instance.GoToScreen("Cutscene");
            }
        }
        else {
            if (!SaveController.Instance.FinishedDownload)
            {
                ScreenManager.Instance.GoToScreen("Downloader");
            }
            else
            {
                ScreenManager.Instance.GoToScreen("Updater");
            }
        }
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Returns false at the first bundle name that isn't loaded; an empty name list returns true.
    /// </summary>
    bool CheckForLoadedPackages()
    {
        foreach (string name in SaveController.Instance.BundleNames)
        {
            if (!RemotePackageManager.IsLoaded(name)) return false;
        }
        return true;
    }

    /// <summary>
    /// Sends a Pressed event, separate from the Tap event of PlayButtonClicked. It then re-enables
    /// the button Animator disabled at startup and plays a particle burst.
    /// </summary>
    public void PlayButtonPressed()
    {
        SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Start Button", "Title Screen", "Pressed", timeSpentOnScreen);

        Transform playButton = transform.Find("Canvas/NextButton");
        playButton.GetComponent<Animator>().enabled = true;

        transform.Find("ButtonPress").GetComponent<ParticleSystem>().Play();

    }

    public void PrivacyClicked()
    {
        SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Privacy Policy", "Title Screen", "Tap", timeSpentOnScreen);

        ScreenManager.Instance.ShowPopup("Privacy");
    }

    public void MoreNickClicked()
    {
        SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "More Nick", "Title Screen", "Tap", timeSpentOnScreen);

        Upsight.sendContentRequest("more_nick_click", true, true, null);
        SaveController.Instance.CheckForInternet();
    }
}

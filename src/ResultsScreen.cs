/*
 * Shows the outcome of a fight and drives what the player sees next. Init picks the branch: a win
 * starts the ShowWinScreenEffects coroutine, which lays out the win panel, computes the final
 * score and earned currency from the stored bonuses, and tallies each bonus row by setting timer,
 * currentScore, countUpScore and the count flags that Update reads every frame to interpolate the
 * labels; a loss fades in the lose layout through FinishLoseScreen. SkipWinScreenAnimations stops
 * that coroutine and snaps to the same end state, crediting the currency in its place. The
 * leaderboard methods load scores through the Social API, build a padded row list and scroll it to
 * the player's row, while UpdatedList and OnDrag bend the visible rows into a drum. Button
 * handlers send analytics events, update the loss streak or retry count, and switch screens.
 */
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class ResultsScreen : BaseScreen
{
  [SerializeField]
  private Sprite[] bgSprites;
  [SerializeField]
  private GameObject LeaderboardItemPrefab;
  [SerializeField]
  private TextMeshProUGUI HealthBonus;
  [SerializeField]
  private TextMeshProUGUI SuperKOBonus;
  [SerializeField]
  private TextMeshProUGUI TimeBonus;
  [SerializeField]
  private TextMeshProUGUI WinStreakBonus;
  [SerializeField]
  private TextMeshProUGUI BountyBonusText;
  [SerializeField]
  private Sprite[] LoseSprites;
  [SerializeField]
  private Sprite[] LeaderboardBG;
  private ParticleSystem.Particle[] particles = new ParticleSystem.Particle[1000];
  /// <summary>
  /// Seconds elapsed in the current count-up, reset to 0 before each tally. Both count branches in
  /// Update add deltaTime to it, so while both flags are set it grows twice per frame.
  /// </summary>
  private float timer;
  /// <summary>
  /// Span in seconds of a full count-up; Update divides timer by it to get the lerp factor, which
  /// Mathf.Lerp clamps at 1.
  /// </summary>
  private float maxTime = 2f;
  private string[] bestRanks = new string[100];
  private string[] bestUsers = new string[100];
  private string[] bestScores = new string[100];
  private GameObject WinScreenCanvas;
  private GameObject LoseScreenCanvas;
  private GameObject WinScreen;
  private GameObject LoseScreen;
  private TextMeshProUGUI WinScoreText;
  private TextMeshProUGUI ZemulaksText;
  private TextMeshProUGUI CurrentBonusText;
  private TextMeshProUGUI CurrentZemulaksText;
  private bool didOpenGamecenter;
  private bool countScore;
  private bool countZemulaks;
  /// <summary>
  /// Amount a tally adds on top of currentScore; for the bounty row it is summed one enemy at a
  /// time.
  /// </summary>
  private int countUpScore;
  /// <summary>
  /// Start value of the score tally, read back from the score label before each row so the rows add
  /// onto one another.
  /// </summary>
  private int currentScore;
  private int countUpZemulaks;
  private int currentZemulaks;
  private int currentBonusCountUpScore;
  private int currentBonusCurrentScore;
  private int currentBonusCountUpZemulaks;
  private int currentBonusCurrentZemulaks;
  private bool buttonLocked;
  private GameObject cutscene;
  /// <summary>
  /// Base score plus all four score bonuses, set in ShowWinScreenEffects before the skip button is
  /// shown, so SkipWinScreenAnimations has it to display.
  /// </summary>
  private int finalScore;
  private int currentScoreIndex;
  private GameObject currentScoreParticle;
  private GameObject currentZemulakParticle;
  private Transform scoreParticleTarget;
  private Transform zemulakParticleTarget;
  private int bonusScore;
  private int bonusZemulaks;
  private int particleCount;
  /// <summary>
  /// Per-enemy defeat score and currency as text, filled in Init and parsed back during the bounty
  /// tally.
  /// </summary>
  private string[] individualScoreBonus;
  private string[] individualZemulakBonus;
  /// <summary>
  /// Bounty face per counted enemy; a null entry leaves that face slot's sprite as it was.
  /// </summary>
  private Sprite[] enemyBountySprites;
  private GameObject SkipButton;
  private bool lerpListPosition;
  private float listStartY;
  /// <summary>
  /// Content rect of the leaderboard list; its anchored Y is the scroll offset the drum layout
  /// works from.
  /// </summary>
  private RectTransform leaderBoardList;
  private int maxListSize;
  /// <summary>
  /// Real leaderboard rows only, not counting the four spacer rows around them.
  /// </summary>
  private int leaderBoardItemCount;
  private bool didDrag;
  private float startHitPosition;
  private float currentHitPosition;
  /// <summary>
  /// Set by Init; selects the win or lose path for Escape, analytics events and the loss streak.
  /// </summary>
  private bool wonGame;
  private static Dictionary<string, int> zd;

  protected override void Start()
  {
    base.Start();
    this.HealthBonus.text = SaveController.Instance.GetLocalizedText("health_bonus");
    this.SuperKOBonus.text = SaveController.Instance.GetLocalizedText("ko_bonus");
    this.TimeBonus.text = SaveController.Instance.GetLocalizedText("time_bonus");
    this.WinStreakBonus.text = SaveController.Instance.GetLocalizedText("winning_streak_bonus");
    this.BountyBonusText.text = SaveController.Instance.GetLocalizedText("bounty");
    this.transform.Find("Canvas/Results_Win/Leaderboard/GameCenterLogin/Text").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("login_gamecenter");
    // The integer overload of Random.Range excludes its upper bound, so one of four lose texts, 0
    // to 3, is picked.
    this.transform.Find("Canvas/Results_Lose/Header").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("lose_text_" + UnityEngine.Random.Range(0, 4));
    // Tally particles are found as child 0 under these targets; Update and SkipWinScreenAnimations
    // both rely on that child.
    this.scoreParticleTarget = this.transform.Find("ScoreWinParticles/Target");
    this.zemulakParticleTarget = this.transform.Find("ZemulakWinParticles/Target");
  }

  private void Update()
  {
    // Escape is ignored while the IAP popup is current. During a win tally it skips the animation;
    // otherwise it acts like the level select button, on both the win and the lose screen.
    if (UnityEngine.Input.GetKeyDown(KeyCode.Escape) && !ScreenManager.Instance.IsCurrentPopupIAP())
    {
      if (this.SkipButton.activeSelf && this.wonGame)
        this.SkipWinScreenAnimations();
      else
        this.LevelSelectButtonSelected();
    }
    // Accumulated time is passed to the analytics events sent by the button handlers.
    this.timeSpentOnScreen += UnityEngine.Time.deltaTime;
    if (this.countScore)
    {
      this.timer += UnityEngine.Time.deltaTime;
      // The lerp factor is clamped at 1, so once timer passes maxTime the label keeps the final
      // value; "#,##0" groups thousands, e.g. 12345 shows as "12,345", which the coroutine later
      // parses back with NumberStyles.AllowThousands.
      this.WinScoreText.text = UnityEngine.Mathf.Lerp(this.currentScore, this.currentScore + this.countUpScore, this.timer / this.maxTime).ToString("#,##0");
      // CurrentBonusText is null during the base-score tally, so only the total counts then; for
      // bonus rows the row label counts from 0 up to the bonus.
      if (this.CurrentBonusText != null)
        this.CurrentBonusText.text = UnityEngine.Mathf.Lerp(0.0f, this.countUpScore, this.timer / this.maxTime).ToString("#,##0");
      // The base-score tally starts from currentScore 0, so particles play only while a bonus is
      // being added onto an existing score.
      if (!this.scoreParticleTarget.GetChild(0).particleSystem.isPlaying && this.currentScore != 0)
        this.scoreParticleTarget.GetChild(0).particleSystem.Play();
      // In this method only the score tally ends itself; the currency tally stays at its clamped
      // end value until the coroutine clears countZemulaks.
      if (this.timer >= this.maxTime)
      {
        if (this.scoreParticleTarget.GetChild(0).particleSystem.isPlaying)
          this.scoreParticleTarget.GetChild(0).particleSystem.Stop();
        this.countScore = false;
        AudioController.Stop("sfx_score_tally");
      }
    }
    if (this.countZemulaks)
    {
      this.timer += UnityEngine.Time.deltaTime;
      this.ZemulaksText.text = UnityEngine.Mathf.Lerp(this.currentZemulaks, this.currentZemulaks + this.countUpZemulaks, this.timer / this.maxTime).ToString("#,##0");
      if (this.CurrentZemulaksText != null)
        this.CurrentZemulaksText.text = UnityEngine.Mathf.Lerp(0.0f, this.countUpZemulaks, this.timer / this.maxTime).ToString("#,##0");
    }
    // Outside a win tally (the skip button shows while one runs) the label shows the stored
    // currency total; during it the count-up above owns the label.
    if (!this.SkipButton.activeSelf)
      this.ZemulaksText.text = SaveController.Instance.Zemulaks.ToString();
  }

  /// <summary>
  /// Leaves the results screen. A loss adds to the loss streak and a win resets it, each with its
  /// own analytics label. A win whose level has an end cutscene goes to the Cutscene screen with
  /// that cutscene and Results recorded as the last screen; every other case returns to
  /// PlanetSurface.
  /// </summary>
  public void LevelSelectButtonSelected()
  {
    // Retry count starts over because the player is leaving the level instead of retrying it.
    ScreenManager.Instance.CurrentRetry = 0;
    this.WinScreenCanvas.SetActive(false);
    this.LoseScreenCanvas.SetActive(false);
    if (!this.wonGame)
    {
      SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Level Select", "Results Lose", "Tap", this.timeSpentOnScreen);
      SaveController.Instance.AddLossStreak();
    }
    else
    {
      SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Level Select", "Results Win", "Tap", this.timeSpentOnScreen);
      SaveController.Instance.ResetLossStreak();
    }
    if (this.cutscene == null || !this.wonGame)
      ScreenManager.Instance.GoToScreen("PlanetSurface");
    else
    {
      ScreenManager.Instance.LastScreen = "Results";
      ScreenManager.Instance.Cutscene = this.cutscene;
      ScreenManager.Instance.GoToScreen("Cutscene");
    }
  }

  /// <summary>
  /// Only plays the press particle; navigation happens in LevelSelectButtonSelected.
  /// </summary>
  public void LevelSelectButtonPressed() => this.transform.Find("ButtonPress").particleSystem.Play();

  /// <summary>
  /// Replays the level through the Gameplay screen. A loss bumps CurrentRetry, which Init uses to
  /// choose a retry placement for the next loss.
  /// </summary>
  public void RestartButtonSelected()
  {
    if (!this.wonGame)
    {
      SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Restart", "Results Lose", "Tap", this.timeSpentOnScreen);
      ++ScreenManager.Instance.CurrentRetry;
      SaveController.Instance.AddLossStreak();
    }
    else
    {
      SaveController.Instance.ResetLossStreak();
      SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Restart", "Results Win", "Tap", this.timeSpentOnScreen);
      // Replays are counted only for levels below the highest unlocked one; the replay array is
      // zero-based while level numbers start at 1, so level 5 uses entry 4.
      if (ScreenManager.Instance.LastLevelSelected < SaveController.Instance.HighestUnlockedLevel)
      {
        JArray currentLevelReplays = SaveController.Instance.CurrentLevelReplays;
        // The entry is read as text and parsed because JArray holds JTokens; the whole array is
        // then assigned back through the property.
        currentLevelReplays[ScreenManager.Instance.LastLevelSelected - 1] = int.Parse(currentLevelReplays[ScreenManager.Instance.LastLevelSelected - 1].ToString()) + 1;
        SaveController.Instance.CurrentLevelReplays = currentLevelReplays;
      }
    }
    AudioController.StopMusic(1f);
    ScreenManager.Instance.GoToScreen("Gameplay");
  }

  public void ModiferButtonSelected() => ScreenManager.Instance.GoToScreen("ModifierSelect");

  /// <summary>
  /// Sets the screen up for one fight result. The turtle is looked up by characterIndex in the
  /// FightManager's turtle data and supplies the voice-over name and lose sprite.
  /// </summary>
  public void Init(bool won, int characterIndex, LevelData data)
  {
    Turtle turtle = UnityEngine.Object.FindObjectOfType<FightManager>().GetAllTurtleData()[characterIndex];
    this.timeSpentOnScreen = 0.0f;
    this.wonGame = won;
    this.cutscene = data.EndCutscene;
    AudioController.PlayMusic("music_result_screen_loop");
    // Transform lookups run on the first call only; later calls reuse the cached objects.
    if (this.WinScreenCanvas == null)
    {
      this.WinScreenCanvas = this.transform.Find("Canvas/Results_Win").gameObject;
      this.LoseScreenCanvas = this.transform.Find("Canvas/Results_Lose").gameObject;
      this.WinScreen = this.transform.Find("Results_Win").gameObject;
      this.LoseScreen = this.transform.Find("Results_Lose").gameObject;
      this.WinScoreText = this.transform.Find("Canvas/Results_Win/TopObjects/Score").GetComponent<TextMeshProUGUI>();
      this.ZemulaksText = this.transform.Find("Canvas/Results_Win/TopObjects/TotalZemulacks/Text").GetComponent<TextMeshProUGUI>();
      this.ZemulaksText.text = SaveController.Instance.Zemulaks.ToString();
      this.SkipButton = this.WinScreenCanvas.transform.Find("SkipButton").gameObject;
    }
    // Hidden here so Escape goes to level select until the win coroutine shows the button.
    this.SkipButton.SetActive(false);
    if (won)
    {
      ScreenManager.Instance.CurrentRetry = 0;
      // Levels 72 and 96 play no win voice-over.
      if (ScreenManager.Instance.LastLevelSelected != 72 && ScreenManager.Instance.LastLevelSelected != 96)
        SaveController.Instance.PlayVoiceOver(turtle.TurtleName + "_win", 100, 3, 2);
      // The placement name ends with the planet number, e.g. planet 3 gives game_win_world3.
      string worldPlacement = "game_win_world" + ScreenManager.Instance.CurrentPlanet;
      Upsight.sendContentRequest(worldPlacement, false, true, null);
      SaveController.Instance.TutorialDidLoseLastBossLevel = false;
      this.transform.Find("Camera").GetChild(0).gameObject.SetActive(false);
      ScreenManager.Instance.DisableGameplay();
      this.bonusScore = 0;
      this.bonusZemulaks = 0;
      // More than four enemies collapses to one, so only the first enemy's bounty counts; four or
      // fewer count each enemy, matching the four face slots in the bounty row.
      int length = data.Enemies.Length;
      if (length > 4)
        length = 1;
      this.individualScoreBonus = new string[length];
      this.individualZemulakBonus = new string[length];
      this.enemyBountySprites = new Sprite[length];
      // CurrentEnemies is read by the same index, so it needs at least that many entries.
      for (int index = 0; index < length; ++index)
      {
        this.bonusScore += ScreenManager.Instance.CurrentEnemies[index].DefeatScore;
        this.bonusZemulaks += ScreenManager.Instance.CurrentEnemies[index].DefeatZemulaks;
        this.individualScoreBonus[index] = ScreenManager.Instance.CurrentEnemies[index].DefeatScore.ToString();
        this.individualZemulakBonus[index] = ScreenManager.Instance.CurrentEnemies[index].DefeatZemulaks.ToString();
        this.enemyBountySprites[index] = ScreenManager.Instance.CurrentEnemies[index].BountyImage;
      }
      // Started by name so SkipWinScreenAnimations can stop it by the same name. The coroutine
      // runs at once up to its first wait, so its layout reset, which turns Results_Win off,
      // happens before the next line turns it back on.
      this.StartCoroutine("ShowWinScreenEffects");
      this.WinScreenCanvas.SetActive(true);
      this.WinScreen.SetActive(true);
      this.LoseScreenCanvas.SetActive(false);
      this.LoseScreen.SetActive(false);
      this.ZemulaksText.text = SaveController.Instance.Zemulaks.ToString();
      SaveController.Instance.CheckNextLevelUnlock();
    }
    else
    {
      string worldPlacement = "game_fail_world" + ScreenManager.Instance.CurrentPlanet;
      string levelPlacement = "game_fail_level" + ScreenManager.Instance.CurrentLevel.LevelNumber;
      string retryPlacement = "game_fail_retry_" + ScreenManager.Instance.CurrentRetry;
      Upsight.sendContentRequest("game_fail", false, true, null);
      Upsight.sendContentRequest(worldPlacement, false, true, null);
      Upsight.sendContentRequest(levelPlacement, false, true, null);
      // Retry placements are requested only for retries 1 through 4.
      if (ScreenManager.Instance.CurrentRetry > 0 && ScreenManager.Instance.CurrentRetry < 5)
        Upsight.sendContentRequest(retryPlacement, false, true, null);
      if (data.BossLevel)
        SaveController.Instance.TutorialDidLoseLastBossLevel = true;
      else
        SaveController.Instance.TutorialDidLoseLastBossLevel = false;
      // Counted on every loss, boss level or not.
      ++SaveController.Instance.TutorialNumberOfLosses;
      this.transform.Find("Camera").GetChild(0).gameObject.SetActive(true);
      // Background and details start transparent and fade in over 0.25 s each, the details after a
      // 0.25 s delay; the turtle starts 7 units lower so FinishLoseScreen can raise it into place.
      this.LoseScreen.transform.Find("BG").GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.0f);
      this.LoseScreen.transform.Find("Results_Loose_Details").GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0.0f);
      this.LoseScreen.transform.Find("Turtle").localPosition = this.LoseScreen.transform.Find("Turtle").localPosition - new Vector3(0.0f, 7f, 0.0f);
      this.LoseScreen.transform.Find("Turtle").GetChild(0).gameObject.SetActive(false);
      this.LoseScreen.SetActive(true);
      DOTween.To(() => this.LoseScreen.transform.Find("BG").GetComponent<SpriteRenderer>().color, x => this.LoseScreen.transform.Find("BG").GetComponent<SpriteRenderer>().color = x, new Color(1f, 1f, 1f, 1f), 0.25f);
      DOTween.To(() => this.LoseScreen.transform.Find("Results_Loose_Details").GetComponent<SpriteRenderer>().color, x => this.LoseScreen.transform.Find("Results_Loose_Details").GetComponent<SpriteRenderer>().color = x, new Color(1f, 1f, 1f, 1f), 0.25f).SetDelay<TweenerCore<Color, Color, ColorOptions>>(0.25f);
      AudioController.StopMusic(0.5f);
      this.WinScreen.SetActive(false);
      this.WinScreenCanvas.SetActive(false);
      this.LoseScreenCanvas.SetActive(false);
      // Buttons start 100 units down; FinishLoseScreen later tweens them to the origin.
      this.LoseScreenCanvas.transform.Find("ButtonHolder").localPosition = new Vector3(0.0f, -100f, 0.0f);
      this.StartCoroutine(this.FinishLoseScreen(turtle));
    }
  }

  /// <summary>
  /// Runs the lose sequence over about one second: after 0.5 s the header slides from x -600 to -30
  /// and the turtle, its sprite chosen by name, rises to y -0.86; after another 0.5 s the turtle's
  /// child turns on and the buttons move into place.
  /// </summary>
  private IEnumerator FinishLoseScreen(Turtle currentTurtle)
  {
    // Levels 84, 48, 72 and 96 play no loss voice-over.
    if (ScreenManager.Instance.LastLevelSelected != 84 && ScreenManager.Instance.LastLevelSelected != 48 && ScreenManager.Instance.LastLevelSelected != 72 && ScreenManager.Instance.LastLevelSelected != 96)
      SaveController.Instance.PlayVoiceOver(currentTurtle.TurtleName + "_loss", 100, 3, 2);
    yield return new WaitForSeconds(0.5f);
    this.LoseScreenCanvas.transform.Find("Header").localPosition = new Vector3(-600f, 322f, 0f);
    this.LoseScreenCanvas.transform.Find("Header").DOLocalMoveX(-30f, 0.25f).SetEase<Tweener>(Ease.InElastic);
    // The four names in the switch map to indexes 0 to 3 of LoseSprites; any other name keeps
    // index 0.
    int finalIndex = 0;
    switch (currentTurtle.TurtleName)
    {
      case "Leonardo":
        finalIndex = 0;
        break;
      case "Raphael":
        finalIndex = 1;
        break;
      case "Donatello":
        finalIndex = 2;
        break;
      case "Michelangelo":
        finalIndex = 3;
        break;
    }
    this.LoseScreen.transform.Find("Turtle").GetComponent<SpriteRenderer>().sprite = this.LoseSprites[finalIndex];
    this.LoseScreen.transform.Find("Turtle").DOLocalMoveY(-0.86f, 0.25f).SetEase<Tweener>(Ease.InElastic);
    this.LoseScreenCanvas.SetActive(true);
    ScreenManager.Instance.DisableGameplay();
    yield return new WaitForSeconds(0.5f);
    this.LoseScreen.transform.Find("Turtle").GetChild(0).gameObject.SetActive(true);
    this.LoseScreenCanvas.transform.Find("ButtonHolder").DOLocalMove(Vector3.zero, 0.5f).SetEase<Tweener>(Ease.InElastic);
  }

  /// <summary>
  /// Win sequence in three stages: put every win element at its start position, compute score, high
  /// score and earned currency, then animate the base score, each bonus row, the high score box and
  /// the buttons. Rows whose bonus text is "0" slide in without a tally.
  /// </summary>
  private IEnumerator ShowWinScreenEffects()
  {
    Transform resultsWin = this.transform.Find("Canvas").Find("Results_Win");
    Transform topObjects = resultsWin.Find("TopObjects");
    Transform leaderBoardTransform = resultsWin.Find("Leaderboard");
    Transform buttonHolder = resultsWin.Find("ButtonHolder");
    resultsWin.Find("BonusContainer_Main").gameObject.SetActive(false);
    topObjects.localPosition = new Vector3(700f, 0.0f, 0.0f);
    resultsWin.Find("Leaderboard/GameCenterLogin").gameObject.SetActive(false);
    leaderBoardTransform.Find("List").gameObject.SetActive(false);
    Transform leaderBoardObject = this.transform.Find("Canvas/Results_Win/Leaderboard");
    Transform content = leaderBoardObject.Find("List/Content");
    // Clears leaderboard rows left from an earlier result.
    for (int index = content.childCount - 1; index >= 0; --index)
      UnityEngine.Object.Destroy(content.GetChild(index).gameObject);
    buttonHolder.localScale = Vector3.zero;
    string[] bonusScoresText = new string[4];
    string[] bonusZemulaksText = new string[4];
    topObjects.Find("HighScore_Container").GetComponent<RectTransform>().anchoredPosition3D = new Vector2(475f, 455f);
    resultsWin.Find("BonusContainer_Main").transform.localPosition = new Vector3(0.0f, -70f, 0.0f);
    resultsWin.Find("Leaderboard").gameObject.SetActive(false);
    // This parent is Results_Win itself; Init turns it back on right after starting this
    // coroutine.
    leaderBoardTransform.parent.gameObject.SetActive(false);
    topObjects.Find("TotalZemulacks").transform.localPosition = new Vector3(0.0f, 220f, 0.0f);
    topObjects.Find("Score").transform.localPosition = new Vector3(0.0f, 330f, -8f);
    this.transform.Find("ZemulakWinParticles").localPosition = new Vector3(0.0f, 3.174f, -6f);
    this.transform.Find("ScoreWinParticles").localPosition = new Vector3(0.0f, 3.174f, -6f);
    this.transform.Find("ScoreWinParticles/Target").localPosition = new Vector3(0.0f, 1.306f, 0.0f);
    // Each row's bonus is formatted once here so the tally can parse it back and compare it to
    // "0".
    for (int index = 0; index < 4; ++index)
    {
      Transform container = resultsWin.Find("BonusContainer_0" + index);
      container.localPosition = new Vector3(container.localPosition.x, -600f, 0.0f);
      container.Find("Particle").gameObject.SetActive(false);
      TextMeshProUGUI scoreText = container.Find("Score").GetComponent<TextMeshProUGUI>();
      TextMeshProUGUI zemulakText = container.Find("Zemulak").GetComponent<TextMeshProUGUI>();
      scoreText.text = "0";
      zemulakText.text = "0";
      switch (index)
      {
        case 0:
          // Health bonus is worth 1000 score per unit, so 0.5 gives 500.
          bonusScoresText[index] = (ScreenManager.Instance.HealthBonus * 1000f).ToString("#,##0");
          bonusZemulaksText[index] = ScreenManager.Instance.HealthBonus.ToString("#,##0");
          continue;
        case 1:
          // Time bonus is worth 500 score per unit.
          bonusScoresText[index] = (ScreenManager.Instance.TimeBonus * 500).ToString("#,##0");
          bonusZemulaksText[index] = ScreenManager.Instance.TimeBonus.ToString("#,##0");
          continue;
        case 2:
          // Streak pays 100 score and 2 currency per win beyond the first, capped at 1500 and 30:
          // a streak of 4 gives 300 and 6, a streak of 20 gives 1500 and 30, and a streak of 1
          // gives 0, so that row skips its tally.
          bonusScoresText[index] = Mathf.Min((ScreenManager.Instance.CurrentWinStreak - 1) * 100, 1500).ToString("#,##0");
          bonusZemulaksText[index] = Mathf.Min((ScreenManager.Instance.CurrentWinStreak - 1) * 2, 30).ToString("#,##0");
          continue;
        case 3:
          bonusScoresText[index] = this.bonusScore.ToString("#,##0");
          bonusZemulaksText[index] = this.bonusZemulaks.ToString("#,##0");
          // Faces with a sprite are hidden and given it now; the tally reveals them later.
          for (int faceIndex = 0; faceIndex < this.enemyBountySprites.Length; ++faceIndex)
          {
            if (this.enemyBountySprites[faceIndex] != null)
            {
              container.Find("EnemyFaces").GetChild(faceIndex).gameObject.SetActive(false);
              container.Find("EnemyFaces").GetChild(faceIndex).GetComponent<Image>().sprite = this.enemyBountySprites[faceIndex];
            }
          }
          continue;
        default:
          continue;
      }
    }
    // Same parts as the row texts, summed before the cast: base 5000, health 0.5, time 3, streak 4
    // and bounty 200 give 5000 + 500 + 1500 + 300 + 200 = 7500.
    this.finalScore = (int) (ScreenManager.Instance.CurrentScore + ScreenManager.Instance.HealthBonus * 1000f + ScreenManager.Instance.TimeBonus * 500 + Mathf.Min((ScreenManager.Instance.CurrentWinStreak - 1) * 100, 1500) + this.bonusScore);
    // Shown only once finalScore is set, so a skip from here on has a score to display.
    this.SkipButton.SetActive(true);
    SaveController.Instance.setNewHighScore(this.finalScore);
    TextMeshProUGUI highScoreText = topObjects.Find("HighScore_Container/HighScoreNumber").GetComponent<TextMeshProUGUI>();
    int highScore = SaveController.Instance.getHighScore();
    highScoreText.text = highScore.ToString("#,##0");
    // Currency is credited once: at the end of this coroutine, or in SkipWinScreenAnimations,
    // which stops the coroutine before crediting.
    int earnedZemulaks = (int) (ScreenManager.Instance.HealthBonus + ScreenManager.Instance.TimeBonus + Mathf.Min((ScreenManager.Instance.CurrentWinStreak - 1) * 2, 30) + this.bonusZemulaks);
    Debug.Log("THIS IS MY FINAL SCORE: " + this.finalScore);
    topObjects.Find("Level").GetComponent<TextMeshProUGUI>().text = "Level " + ScreenManager.Instance.CurrentLevel.LevelNumber;
    this.WinScoreText.text = "0";
    float lerpTime = 0.25f;
    // Top objects slide in from x 700.
    topObjects.DOLocalMoveX(0.0f, lerpTime).SetEase<Tweener>(Ease.InElastic, 0.0f, 0.5f);
    // The base score counts up from 0 with no row label; after 0.25 s the label is set straight to
    // the full base score, ending that count early.
    this.currentScore = 0;
    this.countUpScore = ScreenManager.Instance.CurrentScore;
    this.timer = 0.0f;
    this.CurrentBonusText = null;
    this.countScore = true;
    yield return new WaitForSeconds(lerpTime);
    this.countScore = false;
    this.WinScoreText.text = ScreenManager.Instance.CurrentScore.ToString("#,##0");
    this.timer = 0.0f;
    yield return new WaitForSeconds(lerpTime);
    for (int i = 0; i < 4; ++i)
    {
      Transform cont = resultsWin.Find("BonusContainer_0" + i);
      // Rows land at y 105, 30, -45 and -120.
      cont.DOLocalMoveY(105 - 75 * i, lerpTime).SetEase<Tweener>(Ease.InElastic, 0.0f, 0.5f);
      TextMeshProUGUI scoreText = cont.Find("Score").GetComponent<TextMeshProUGUI>();
      TextMeshProUGUI zemulakText = cont.Find("Zemulak").GetComponent<TextMeshProUGUI>();
      AudioController.Play("sfx_results_swoosh");
      // A zero row stops its heart or clock animation and only waits out the slide.
      if (bonusScoresText[i] == "0")
      {
        if (i == 0)
          cont.Find("Results_HeartBeating").gameObject.SetActive(false);
        if (i == 1)
        {
          cont.Find("Clock_Hand_01").GetComponent<Animator>().enabled = false;
          cont.Find("Clock_Hand_00").GetComponent<Animator>().enabled = false;
        }
        yield return new WaitForSeconds(lerpTime);
      }
      else
      {
        yield return new WaitForSeconds(lerpTime);
        int forCount = 1;
        cont.Find("Particle").gameObject.SetActive(true);
        if (i == 0)
        {
          cont.Find("Results_HeartBeating").gameObject.SetActive(true);
          resultsWin.Find("BonusContainer_Main").gameObject.SetActive(true);
        }
        else if (i == 1)
        {
          cont.Find("Clock_Hand_01").GetComponent<Animator>().enabled = true;
          cont.Find("Clock_Hand_00").GetComponent<Animator>().enabled = true;
        }
        else if (i == 2 && ScreenManager.Instance.CurrentWinStreak > 1)
          cont.Find("Particle/Number").GetComponent<TextMeshProUGUI>().text = ScreenManager.Instance.CurrentWinStreak.ToString();
        else if (i == 3)
        {
          // The bounty row sums each enemy's values in turn but runs one tally, on the last enemy,
          // for the total; with no wait between enemies all faces appear together. Two enemies
          // worth 100 and 250 give one tally of 350.
          forCount = this.individualScoreBonus.Length;
          this.countUpScore = 0;
          this.countUpZemulaks = 0;
        }
        for (int index = 0; index < forCount; ++index)
        {
          if (i == 3)
            cont.Find("EnemyFaces").GetChild(index).gameObject.SetActive(true);
          // The start value is parsed from the label, so each row's tally continues from the total
          // the previous row reached.
          this.currentScore = int.Parse(this.WinScoreText.text, NumberStyles.AllowThousands);
          if (i != 3)
          {
            this.countUpScore = int.Parse(bonusScoresText[i], NumberStyles.AllowThousands);
            this.countUpZemulaks = int.Parse(bonusZemulaksText[i], NumberStyles.AllowThousands);
          }
          else
          {
            this.countUpScore += int.Parse(this.individualScoreBonus[index], NumberStyles.AllowThousands);
            this.countUpZemulaks += int.Parse(this.individualZemulakBonus[index], NumberStyles.AllowThousands);
          }
          // The currency label holds the tallied value here because Update rewrites it from the
          // save only while the skip button is hidden.
          this.currentZemulaks = int.Parse(this.ZemulaksText.text, NumberStyles.AllowThousands);
          this.CurrentBonusText = scoreText;
          this.CurrentZemulaksText = zemulakText;
          // Non-bounty rows always tally; the bounty row tallies only on its last enemy.
          if (i != 3 || i == 3 && index == forCount - 1)
          {
            this.currentBonusCountUpScore = this.countUpScore;
            this.currentBonusCurrentScore = int.Parse(this.CurrentBonusText.text, NumberStyles.AllowThousands);
            this.currentBonusCountUpZemulaks = this.countUpZemulaks;
            this.currentBonusCurrentZemulaks = int.Parse(this.CurrentZemulaksText.text, NumberStyles.AllowThousands);
            this.countScore = true;
            this.countZemulaks = true;
            AudioController.Play("sfx_score_tally");
            // Update advances timer twice per frame while both counts run, so the 2 s span
            // completes after 1 s, inside these 1.5 s of waits.
            yield return new WaitForSeconds(0.9f);
            // The bounty row is last, so its end sound closes the whole tally.
            if (i == 3 && index == forCount - 1)
            {
              AudioController.Stop("sfx_score_tally");
              AudioController.Play("sfx_score_tally_end");
            }
            yield return new WaitForSeconds(0.6f);
            // Cleared so the next row starts its lerp from 0.
            this.timer = 0.0f;
            this.countZemulaks = false;
            this.countScore = false;
          }
        }
      }
    }
    // A streak of exactly 6 and any longer streak play the same line with different first
    // arguments.
    if (ScreenManager.Instance.CurrentWinStreak == 6)
      SaveController.Instance.PlayVoiceOver("fugitoid_winstreak", 100, 5, 2);
    if (ScreenManager.Instance.CurrentWinStreak > 6)
      SaveController.Instance.PlayVoiceOver("fugitoid_winstreak", 20, 5, 2);
    // High score box slides from x 475 to 200.
    DOTween.To(() => topObjects.Find("HighScore_Container").GetComponent<RectTransform>().anchoredPosition, x => topObjects.Find("HighScore_Container").GetComponent<RectTransform>().anchoredPosition = x, new Vector2(200f, 455f), lerpTime).SetEase<TweenerCore<Vector2, Vector2, VectorOptions>>(Ease.InElastic, 0.0f, 0.5f);
    yield return new WaitForSeconds(lerpTime);
    buttonHolder.DOLocalMoveY(150f, 0.5f).SetEase<Tweener>(Ease.InElastic, 0.0f, lerpTime);
    buttonHolder.DOScale(Vector3.one, 0.5f).SetEase<Tweener>(Ease.InElastic, 0.0f, lerpTime);
    // Hiding the skip button hands the currency label back to Update, which then shows the saved
    // total including the credit below.
    this.SkipButton.SetActive(false);
    SaveController.Instance.Zemulaks += earnedZemulaks;
  }

  /// <summary>
  /// Handler for a score submission result: clears the list, logs the outcome, then shows the
  /// leaderboard after 8 s whatever the result.
  /// </summary>
  private void CheckSuccess(bool result)
  {
    Transform leaderBoard = this.transform.Find("Canvas/Results_Win/Leaderboard");
    Transform content = leaderBoard.Find("List/Content");
    for (int index = content.childCount - 1; index >= 0; --index)
      UnityEngine.Object.Destroy(content.GetChild(index).gameObject);
    if (result)
      Debug.Log("SCORE SUBMISSION SUCCESSFUL");
    else
      Debug.Log("SCORE SUBMISSION FAILED");
    this.StartCoroutine(this.WaitToShowLeaderboards());
  }

  /// <summary>
  /// Checks connectivity, sends a tap event and clears buttonLocked.
  /// </summary>
  public void HandleGamecenterLoginClicked()
  {
    SaveController.Instance.CheckForInternet();
    Debug.Log("HandleGamecenterLoginClicked");
    SaveController.Instance.SendDeltaDNAEventUIInteraction(ScreenManager.Instance.LastLevelSelected, "Gamecenter Login", "Results Win", "Tap", this.timeSpentOnScreen);
    Debug.Log("\n\n\n\n\n\nIt ended the code on the button");
    this.buttonLocked = false;
  }

  /// <summary>
  /// Pulses rank, name and score to 1.5 times their size and back, as two Yoyo loops go out and
  /// return, then starts the row's particles and sound; runs when the scroll tween reaches the
  /// player's row.
  /// </summary>
  private void ReachedUsersScore(Transform userScore)
  {
    userScore.Find("Rank").DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.25f).SetLoops<Tweener>(2, LoopType.Yoyo);
    userScore.Find("Username").DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.25f).SetLoops<Tweener>(2, LoopType.Yoyo);
    userScore.Find("Score").DOScale(new Vector3(1.5f, 1.5f, 1.5f), 0.25f).SetLoops<Tweener>(2, LoopType.Yoyo);
    userScore.Find("Particle System").gameObject.SetActive(true);
    AudioController.Play("sfx_leaderboard_particle");
  }

  /// <summary>
  /// Shows the UpgradePrefab placeholder while waiting 8 s, or 4 s in the short variant, before
  /// loading scores; ShowLeaderBoards hides it again.
  /// </summary>
  private IEnumerator WaitToShowLeaderboards()
  {
    this.transform.Find("Canvas/Results_Win/Leaderboard/List/UpgradePrefab").gameObject.SetActive(true);
    yield return new WaitForSeconds(8f);
    this.ShowLeaderBoards();
  }

  private IEnumerator WaitToShowLeaderboardsShort()
  {
    this.transform.Find("Canvas/Results_Win/Leaderboard/List/UpgradePrefab").gameObject.SetActive(true);
    yield return new WaitForSeconds(4f);
    this.ShowLeaderBoards();
  }

  /// <summary>
  /// Loads this level's board, then the users behind its scores, and fills the list with at most
  /// 100 rows around the player.
  /// </summary>
  private void ShowLeaderBoards()
  {
    Debug.Log("ShowLeaderBoards");
    ILeaderboard board = Social.CreateLeaderboard();
    // The level number is padded to two digits, so level 7 gives "07" in the id.
    board.id = "TMNT_Level" + ScreenManager.Instance.CurrentLevel.LevelNumber.ToString("00") + "_Leaderboard";
    board.LoadScores(result =>
    {
      Debug.Log("Received " + board.scores.Length + " scores");
      // IDs are collected in score order so each loaded user is paired with the score at the same
      // index.
      string[] userIDs = new string[board.scores.Length];
      for (int index = 0; index < board.scores.Length; ++index)
      {
        userIDs[index] = board.scores[index].userID;
        Debug.Log(board.scores[index]);
      }
      Social.LoadUsers(userIDs, uResult =>
      {
        Debug.Log("Loaded users");
        int myOwnRank = 0;
        // Finds the player's index by user name; if absent, index 0 is used, so the top score gets
        // the highlight.
        while (myOwnRank < uResult.Length && Social.localUser.userName != uResult[myOwnRank].userName)
          ++myOwnRank;
        if (myOwnRank >= uResult.Length)
          myOwnRank = 0;
        Debug.Log("MY OWN RANK IS: " + myOwnRank);
        // Window of up to 49 scores above and 50 below the player: with 300 scores and the player
        // at 120, minRank is 71 and maxRank 170.
        int minRank = Mathf.Max(myOwnRank - 49, 0);
        int maxRank = Mathf.Min(myOwnRank + 50, uResult.Length);
        Debug.Log("Min rank: " + minRank);
        Debug.Log("Max rank: " + maxRank);
        Transform leaderBoard = this.transform.Find("Canvas/Results_Win/Leaderboard");
        this.transform.Find("Canvas/Results_Win/Leaderboard/GameCenterLogin").gameObject.SetActive(false);
        leaderBoard.Find("List").gameObject.SetActive(true);
        leaderBoard.Find("List/UpgradePrefab").gameObject.SetActive(false);
        Transform content = leaderBoard.Find("List/Content");
        this.leaderBoardList = content.GetComponent<RectTransform>();
        // Rows run from minRank to the end of the loaded scores, at most 100.
        this.leaderBoardItemCount = Mathf.Min(uResult.Length - minRank, 100);
        Transform userScore = null;
        for (int index = content.childCount - 1; index >= 0; --index)
          UnityEngine.Object.Destroy(content.GetChild(index).gameObject);
        // Two spacer rows lead the list; their children are destroyed so they show nothing, and
        // since UpdatedList lays children out by index they push the real rows two slots down.
        for (int index = 0; index < 2; ++index)
        {
          GameObject item = UnityEngine.Object.Instantiate(this.LeaderboardItemPrefab);
          item.transform.SetParent(content);
          item.transform.localPosition = new Vector3(0.0f, -30 + index * -70, 0.0f);
          item.transform.localScale = new Vector3(1.15f, 1.35f, 1.25f);
          for (int childIndex = 0; childIndex < item.transform.childCount; ++childIndex)
            UnityEngine.Object.Destroy(item.transform.GetChild(childIndex).gameObject);
        }
        // Row index maps to minRank + index in both scores and users; in the 300-score example
        // rows cover 71 to 170 and the player's is the 50th.
        for (int index = 0; index < this.leaderBoardItemCount; ++index)
        {
          GameObject item = UnityEngine.Object.Instantiate(this.LeaderboardItemPrefab);
          item.transform.SetParent(content);
          item.transform.localPosition = new Vector3(0.0f, -30 + index * -70, 0.0f);
          item.transform.localScale = new Vector3(1.15f, 1.35f, 1.25f);
          item.transform.Find("Rank").GetComponent<TextMeshProUGUI>().text = board.scores[minRank + index].rank.ToString();
          item.transform.Find("Username").GetComponent<TextMeshProUGUI>().text = uResult[minRank + index].userName;
          item.transform.Find("Score").GetComponent<TextMeshProUGUI>().text = board.scores[minRank + index].value.ToString();
          item.transform.Find("Particle System").gameObject.SetActive(false);
          // The player's row uses the first background sprite at full opacity with a larger rank;
          // others use the second sprite at 0.686 alpha.
          if (minRank + index == myOwnRank)
          {
            userScore = item.transform;
            item.transform.Find("BG").GetComponent<Image>().sprite = this.LeaderboardBG[0];
            item.transform.Find("Score").GetComponent<TextMeshProUGUI>().color = new Color(1f, 1f, 1f, 1f);
            item.transform.Find("Rank").GetComponent<TextMeshProUGUI>().fontSize = 60f;
            item.transform.Find("BG").GetComponent<Image>().color = new Color(1f, 1f, 1f, 1f);
          }
          else
          {
            item.transform.Find("BG").GetComponent<Image>().sprite = this.LeaderboardBG[1];
            item.transform.Find("Score").GetComponent<TextMeshProUGUI>().color = new Color(1f, 0.353f, 0.0f, 0.686f);
            item.transform.Find("Rank").GetComponent<TextMeshProUGUI>().fontSize = 40f;
            item.transform.Find("Rank").GetComponent<TextMeshProUGUI>().color = new Color(item.transform.Find("Rank").GetComponent<TextMeshProUGUI>().color.r, item.transform.Find("Rank").GetComponent<TextMeshProUGUI>().color.g, item.transform.Find("Rank").GetComponent<TextMeshProUGUI>().color.b, 0.686f);
            item.transform.Find("Username").GetComponent<TextMeshProUGUI>().color = new Color(item.transform.Find("Username").GetComponent<TextMeshProUGUI>().color.r, item.transform.Find("Username").GetComponent<TextMeshProUGUI>().color.g, item.transform.Find("Username").GetComponent<TextMeshProUGUI>().color.b, 0.686f);
            item.transform.Find("BG").GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.686f);
          }
        }
        for (int index = 0; index < 2; ++index)
        {
          GameObject item = UnityEngine.Object.Instantiate(this.LeaderboardItemPrefab);
          item.transform.SetParent(content);
          // The trailing spacers follow the two leading ones and the real rows, in content order.
          item.transform.localPosition = new Vector3(0.0f, -30 + (this.leaderBoardItemCount + 2 + index) * -70, 0.0f);
          item.transform.localScale = new Vector3(1.15f, 1.35f, 1.25f);
          for (int childIndex = 0; childIndex < item.transform.childCount; ++childIndex)
            UnityEngine.Object.Destroy(item.transform.GetChild(childIndex).gameObject);
        }
        // Height covers the real rows and four spacers at 70 each plus a 30 margin: 100 rows give
        // 7310.
        this.maxListSize = (this.leaderBoardItemCount + 4) * 70 + 30;
        this.leaderBoardList.sizeDelta = new Vector2(this.leaderBoardList.sizeDelta.x, this.maxListSize);
        // The list pops in by scaling from zero over 0.5 s.
        this.leaderBoardList.localScale = Vector3.zero;
        this.leaderBoardList.DOScale(Vector3.one, 0.5f);
        // With no scores there is no row of the player's to scroll to or highlight.
        if (uResult.Length == 0)
          return;
        Debug.Log("maxListSize: " + this.maxListSize);
        Debug.Log("minRank: " + minRank);
        Debug.Log("maxRank: " + maxRank);
        Debug.Log("myOwnRank: " + myOwnRank);
        Debug.Log("(maxRank - minRank): " + (maxRank - minRank));
        Debug.Log("((myOwnRank + 3) - minRank): " + (myOwnRank + 3 - minRank));
        // These logged ratios use integer division; the tween below computes in floats.
        Debug.Log("(((myOwnRank + 3) - minRank) / (maxRank - minRank)): " + ((myOwnRank + 3 - minRank) / (maxRank - minRank)));
        Debug.Log("(1 - ((((myOwnRank + 3) - minRank) / (maxRank - minRank)) / maxListSize))): " + (1 - (myOwnRank + 3 - minRank) / (maxRank - minRank) / this.maxListSize));
        Debug.Log("Final: " + (((float) this.maxListSize - 27.79f) * (float) (1 - (myOwnRank + 3 - minRank) / (maxRank - minRank) / this.maxListSize) / (float) this.maxListSize));
        AudioController.Play("sfx_spinning_drum");
        // Target in ScrollRect's normalized space, where 1 is the top: with the example ranks,
        // (7310 - 27.79) * (1 - 49 / 99) / 7310 ≈ 0.503. maxRank always exceeds myOwnRank, which
        // is at least minRank, so the divisor is positive once the empty case has returned, and
        // userScore is set because the player's row always lies inside the window.
        DOTween.To(() => content.parent.GetComponent<ScrollRect>().verticalNormalizedPosition, x => content.parent.GetComponent<ScrollRect>().verticalNormalizedPosition = x, ((float) this.maxListSize - 27.79f) * (1f - (float) (myOwnRank - minRank) / (float) (maxRank - minRank)) / (float) this.maxListSize, 1f).OnComplete<TweenerCore<float, float, FloatOptions>>(() => this.ReachedUsersScore(userScore));
      });
    });
  }

  /// <summary>
  /// Tilts the Leaderboard under LeaderBoardCanvas 30 degrees down over 1 s with content child 6
  /// hidden; the paired coroutine restores the child and resets the rotation after that second.
  /// </summary>
  public void HandleLeaderBoardsRotateDownwards()
  {
    Debug.Log("\n\n\n\nIS IT TRYING TO DO THIS?");
    Transform leaderBoardObject = this.transform.Find("LeaderBoardCanvas/Leaderboard");
    leaderBoardObject.Find("List/Content").GetChild(6).active = false;
    leaderBoardObject.DORotate(new Vector3(-30f, 0.0f, 0.0f), 1f, true);
    this.StartCoroutine(this.FinishRotatingLeaderBoardsDownwards());
  }

  /// <summary>
  /// Resets to zero rotation once the 1 s tween has had time to run.
  /// </summary>
  private IEnumerator FinishRotatingLeaderBoardsDownwards()
  {
    Transform leaderBoardObject = this.transform.Find("LeaderBoardCanvas/Leaderboard");
    yield return new WaitForSeconds(1f);
    leaderBoardObject.Find("List/Content").GetChild(6).active = true;
    leaderBoardObject.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
  }

  /// <summary>
  /// Mirror of the downward tilt: content child 0 is hidden and the tilt is +30 degrees.
  /// </summary>
  public void HandleLeaderBoardsRotateUpwards()
  {
    Debug.Log("\n\n\n\nIS IT TRYING TO DO THIS?");
    Transform leaderBoardObject = this.transform.Find("LeaderBoardCanvas/Leaderboard");
    leaderBoardObject.Find("List/Content").GetChild(0).active = false;
    leaderBoardObject.DORotate(new Vector3(30f, 0.0f, 0.0f), 1f, true);
    this.StartCoroutine(this.FinishRotatingLeaderBoardsUpwards());
  }

  private IEnumerator FinishRotatingLeaderBoardsUpwards()
  {
    Transform leaderBoardObject = this.transform.Find("LeaderBoardCanvas/Leaderboard");
    yield return new WaitForSeconds(1f);
    leaderBoardObject.Find("List/Content").GetChild(0).active = true;
    leaderBoardObject.localEulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
  }

  /// <summary>
  /// Records where the drag began: the pointer Y and the list's local Y. The cast assumes the event
  /// carries pointer data.
  /// </summary>
  public void OnBeginDrag(UnityEngine.EventSystems.BaseEventData data)
  {
    this.lerpListPosition = false;
    this.startHitPosition = (data as UnityEngine.EventSystems.PointerEventData).position.y;
    this.listStartY = this.leaderBoardList.GetComponent<RectTransform>().localPosition.y;
  }

  /// <summary>
  /// Same drum layout as UpdatedList, but over leaderBoardItemCount children only; since two
  /// spacers lead the list, the last two real rows and the trailing spacers keep their positions
  /// here.
  /// </summary>
  public void OnDrag(UnityEngine.EventSystems.BaseEventData data)
  {
    Debug.Log(this.leaderBoardList.anchoredPosition.y);
    float visibleTop = this.leaderBoardList.anchoredPosition.y - 41f;
    float visibleBottom = Mathf.Abs(visibleTop) + 381f;
    float center = 150f + this.leaderBoardList.anchoredPosition.y;
    for (int index = 0; index < this.leaderBoardItemCount; ++index)
    {
      float itemY = 30 + index * 70;
      if (itemY > visibleTop && itemY < visibleBottom)
      {
        float offset = (itemY - center) / 75f;
        float curve = Mathf.Pow(Mathf.Abs(offset), 5.907f);
        if (float.IsNaN(curve))
          curve = 0.0f;
        if (offset < 0.0)
          curve *= -1f;
        this.leaderBoardList.GetChild(index).localPosition = new Vector3(0.0f, -30f + curve + index * -70, 0.0f);
        this.leaderBoardList.GetChild(index).localEulerAngles = new Vector3((center - itemY) / 1.667f, 0.0f, 0.0f);
        if (this.leaderBoardList.GetChild(index).localEulerAngles.y != 0.0)
          this.leaderBoardList.GetChild(index).gameObject.SetActive(false);
        else
          this.leaderBoardList.GetChild(index).gameObject.SetActive(true);
      }
      else
      {
        this.leaderBoardList.GetChild(index).localPosition = new Vector3(0.0f, -30 + index * -70, 0.0f);
        this.leaderBoardList.GetChild(index).localEulerAngles = Vector3.zero;
      }
    }
  }

  public void OnEndDrag(UnityEngine.EventSystems.BaseEventData data) => this.lerpListPosition = true;

  /// <summary>
  /// While this popup is current, Update ignores Escape.
  /// </summary>
  public void ShowIAPPopup()
  {
    ScreenManager.Instance.SetCurrentIAPMenuType(ScreenManager.IAPType.Zemulaks);
    ScreenManager.Instance.NotEnoughZemulaks = false;
    ScreenManager.Instance.ShowPopup("IAP");
  }

  /// <summary>
  /// Jumps the win sequence to its end state: stops the coroutine and tally, credits currency, puts
  /// rows, score and high score in final place with zero-length tweens, and lets only the buttons
  /// animate in.
  /// </summary>
  public void SkipWinScreenAnimations()
  {
    Debug.Log("SkipWinScreenAnimations");
    // Must use the name the coroutine was started with in Init, or it keeps running.
    this.StopCoroutine("ShowWinScreenEffects");
    AudioController.Stop("sfx_score_tally");
    this.countScore = false;
    this.countZemulaks = false;
    // Tally particles stop even if a row was mid-count.
    this.scoreParticleTarget.GetChild(0).particleSystem.Stop();
    this.SkipButton.SetActive(false);
    int earnedZemulaks = (int) (ScreenManager.Instance.HealthBonus + ScreenManager.Instance.TimeBonus + Mathf.Min((ScreenManager.Instance.CurrentWinStreak - 1) * 2, 30) + this.bonusZemulaks);
    SaveController.Instance.Zemulaks += earnedZemulaks;
    Transform resultsWin = this.transform.Find("Canvas").Find("Results_Win");
    Transform topObjects = resultsWin.Find("TopObjects");
    Transform buttonHolder = resultsWin.Find("ButtonHolder");
    string[] bonusScoresText = new string[4];
    string[] bonusZemulaksText = new string[4];
    for (int index = 0; index < 4; ++index)
    {
      Transform container = resultsWin.Find("BonusContainer_0" + index);
      container.localPosition = new Vector3(container.localPosition.x, -600f, 0.0f);
      // Only the streak row shows its particle, and only for a streak above 1.
      if (index == 2 && ScreenManager.Instance.CurrentWinStreak > 1)
        container.Find("Particle").gameObject.SetActive(true);
      else
        container.Find("Particle").gameObject.SetActive(false);
      switch (index)
      {
        case 0:
          bonusScoresText[index] = (ScreenManager.Instance.HealthBonus * 1000f).ToString("#,##0");
          bonusZemulaksText[index] = ScreenManager.Instance.HealthBonus.ToString("#,##0");
          break;
        case 1:
          bonusScoresText[index] = (ScreenManager.Instance.TimeBonus * 500).ToString("#,##0");
          bonusZemulaksText[index] = ScreenManager.Instance.TimeBonus.ToString("#,##0");
          break;
        case 2:
          bonusScoresText[index] = Mathf.Min((ScreenManager.Instance.CurrentWinStreak - 1) * 100, 1500).ToString("#,##0");
          bonusZemulaksText[index] = Mathf.Min((ScreenManager.Instance.CurrentWinStreak - 1) * 2, 30).ToString("#,##0");
          break;
        case 3:
          bonusScoresText[index] = this.bonusScore.ToString("#,##0");
          bonusZemulaksText[index] = this.bonusZemulaks.ToString("#,##0");
          // All four face slots are hidden first; slots with a sprite get it, and the first
          // forCount are shown again below.
          for (int faceIndex = 0; faceIndex < 4; ++faceIndex)
          {
            container.Find("EnemyFaces").GetChild(faceIndex).gameObject.SetActive(false);
            if (faceIndex < this.enemyBountySprites.Length && this.enemyBountySprites[faceIndex] != null)
              container.Find("EnemyFaces").GetChild(faceIndex).GetComponent<Image>().sprite = this.enemyBountySprites[faceIndex];
          }
          break;
      }
    }
    Debug.Log("SkipWinScreenAnimations: After setup");
    topObjects.Find("Level").GetComponent<TextMeshProUGUI>().text = "Level " + ScreenManager.Instance.CurrentLevel.LevelNumber;
    // finalScore was set by the coroutine before the skip button could appear.
    this.WinScoreText.text = this.finalScore.ToString("#,##0");
    SaveController.Instance.setNewHighScore(this.finalScore);
    TextMeshProUGUI highScoreText = topObjects.Find("HighScore_Container/HighScoreNumber").GetComponent<TextMeshProUGUI>();
    int highScore = SaveController.Instance.getHighScore();
    highScoreText.text = highScore.ToString("#,##0");
    // Zero-duration tweens move elements straight to their end positions.
    topObjects.DOLocalMoveX(0.0f, 0.0f).SetEase<Tweener>(Ease.InElastic, 0.0f, 0.5f);
    Debug.Log("SkipWinScreenAnimations: Before Bonuses");
    for (int index = 0; index < 4; ++index)
    {
      Transform cont = resultsWin.Find("BonusContainer_0" + index);
      cont.DOLocalMoveY(105 - 75 * index, 0.0f).SetEase<Tweener>(Ease.InElastic, 0.0f, 0.5f);
      TextMeshProUGUI scoreText = cont.Find("Score").GetComponent<TextMeshProUGUI>();
      TextMeshProUGUI zemulakText = cont.Find("Zemulak").GetComponent<TextMeshProUGUI>();
      int forCount = 1;
      if (index == 0)
        resultsWin.Find("BonusContainer_Main").gameObject.SetActive(true);
      else if (index == 2 && ScreenManager.Instance.CurrentWinStreak > 1)
        cont.Find("Particle/Number").GetComponent<TextMeshProUGUI>().text = ScreenManager.Instance.CurrentWinStreak.ToString();
      else if (index == 3)
        forCount = this.individualScoreBonus.Length;
      // Texts are rewritten once per face; the bounty row reveals one face per counted enemy.
      for (int faceIndex = 0; faceIndex < forCount; ++faceIndex)
      {
        if (index == 3)
          cont.Find("EnemyFaces").GetChild(faceIndex).gameObject.SetActive(true);
        scoreText.text = bonusScoresText[index];
        zemulakText.text = bonusZemulaksText[index];
      }
    }
    topObjects.Find("HighScore_Container").GetComponent<RectTransform>().anchoredPosition = new Vector2(200f, 455f);
    Debug.Log("SkipWinScreenAnimations: Before Leaderboard");
    Debug.Log("SkipWinScreenAnimations: Before Buttons");
    // Buttons still animate over 0.5 s.
    buttonHolder.DOLocalMoveY(150f, 0.5f).SetEase<Tweener>(Ease.InElastic, 0.0f, 0.0f);
    buttonHolder.DOScale(Vector3.one, 0.5f).SetEase<Tweener>(Ease.InElastic, 0.0f, 0.0f);
    Debug.Log("SkipWinScreenAnimations: Finished");
  }

  /// <summary>
  /// Lays the list out as a drum around a center 150 units below the content's scrolled top. Rows
  /// whose distance from the content top falls inside the visible band are bent and tilted; others
  /// lie flat. The rect is looked up here too in case this runs before ShowLeaderBoards.
  /// </summary>
  public void UpdatedList(Vector2 vect)
  {
    if (this.leaderBoardList == null)
    {
      Transform leaderBoard = this.transform.Find("Canvas/Results_Win/Leaderboard");
      Transform content = leaderBoard.Find("List/Content");
      this.leaderBoardList = content.GetComponent<RectTransform>();
    }
    // With anchored Y 0 the band runs from -41 to 422, so rows 0 to 5 (at 30 to 380) are bent and
    // row 6 at 450 lies flat. The loop covers the four spacers as well.
    float visibleTop = this.leaderBoardList.anchoredPosition.y - 41f;
    float visibleBottom = Mathf.Abs(visibleTop) + 381f;
    float center = 150f + this.leaderBoardList.anchoredPosition.y;
    for (int index = 0; index < this.leaderBoardItemCount + 4; ++index)
    {
      float itemY = 30 + index * 70;
      if (itemY > visibleTop && itemY < visibleBottom)
      {
        // Distance from center in units of 75, raised to the 5.907 power with its sign kept: a row
        // at 30 with center 150 has offset -1.6 and moves about 16 units toward the center, while
        // rows near the center barely move.
        float offset = (itemY - center) / 75f;
        float curve = Mathf.Pow(Mathf.Abs(offset), 5.907f);
        if (float.IsNaN(curve))
          curve = 0.0f;
        if (offset < 0.0)
          curve *= -1f;
        // Tilt is 0.6 degrees per unit from center, so 120 units gives 72 degrees.
        float angle = (center - itemY) / 1.667f;
        this.leaderBoardList.GetChild(index).localPosition = new Vector3(0.0f, -30f + curve + index * -70, 0.0f);
        this.leaderBoardList.GetChild(index).localEulerAngles = new Vector3(angle, 0.0f, 0.0f);
        // Unity reports an X rotation past ±90 degrees with Y and Z at 180, so a nonzero Y marks a
        // row turned past edge-on, and it is hidden. With center 150, a row at 330 (angle -108)
        // hides and one at 240 (angle -54) shows.
        if (this.leaderBoardList.GetChild(index).localEulerAngles.y != 0.0)
          this.leaderBoardList.GetChild(index).gameObject.SetActive(false);
        else
          this.leaderBoardList.GetChild(index).gameObject.SetActive(true);
      }
      else
      {
        // Rows outside the band return to their flat slot, 70 units apart starting at -30.
        this.leaderBoardList.GetChild(index).localPosition = new Vector3(0.0f, -30 + index * -70, 0.0f);
        this.leaderBoardList.GetChild(index).localEulerAngles = Vector3.zero;
      }
    }
  }
}

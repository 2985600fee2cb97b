/*
 * Animates a cutscene as a sequence of panels while voice clips play and, outside English, scrolls
 * localized subtitles in a ticker box that hops from panel to panel. Panel i is the first child of
 * this object's child i; Start poses every panel at its start values, then starts ShowPanel and
 * ShowCC side by side. ShowPanel tweens the current panel in, plays its clips, then raises
 * audioFinishedOnPanel and moves on. ShowCC calls WaitToShowCC for each line, waits on the flags
 * it sets and on the scrolling Update drives, and moves the box once ShowPanel raises
 * audioFinishedOnPanel. Init must run before Start, since Start uses the box it finds.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Cutscene : MonoBehaviour
{
    /// <summary>
    /// Declared here but not read by any of the code shown below.
    /// </summary>
    public enum TransformTweens { None, Move, Rotate, Scale }

    private CutsceneScreen cutsceneScreen;
    private ScrollRect subtitleList;

    /// <summary>
    /// One entry per panel, matched by index to this object's children, so there must be at least
    /// as many children as entries.
    /// </summary>
    [SerializeField]
    private Transition[] Transitions = null;
    [SerializeField]
    private float TimeBetweenPanels = 1;

    /// <summary>
    /// Normalized scroll position where the ticker starts for the newest line, so text already read
    /// stays off to the left.
    /// </summary>
    private float listStartPos;
    /// <summary>
    /// Set by WaitToShowCC once a line is appended; while true, Update advances the scroll.
    /// </summary>
    private bool startTickerMovement;
    private float tickerTimer;
    /// <summary>
    /// Handshake: WaitToShowCC sets it when a line is in place, and ShowCC waits on it before
    /// starting the next line, then clears it.
    /// </summary>
    private bool finishedUpdatingItems;
    /// <summary>
    /// Shared by ShowPanel, ShowCC and GoToNextPanel; ShowPanel and GoToNextPanel advance it, and
    /// ShowCC reads it each time it starts.
    /// </summary>
    private int currentPanelNum;
    /// <summary>
    /// Seconds the ticker takes to scroll from listStartPos to the end; WaitToShowCC recomputes it
    /// from each line's width.
    /// </summary>
    private float maxTickerTime = 5;
    /// <summary>
    /// True when all the text fits without scrolling, so ShowCC doesn't wait for the ticker to
    /// reach the end.
    /// </summary>
    private bool shortLine;
    /// <summary>
    /// Raised by ShowPanel when a panel's audio and pause are over; ShowCC waits for it before
    /// clearing the box, then lowers it.
    /// </summary>
    private bool audioFinishedOnPanel;

    [System.Serializable]
    struct Transition
    {
        /// <summary>
        /// The panel's local pose before its tween; ShowPanel always tweens rotation to zero and
        /// scale to one.
        /// </summary>
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public Vector3 StartRotation;
        public Vector3 StartScale;
        public Ease EaseType;
        public bool fadeIn;
        public float transitionTime;
        /// <summary>
        /// Each name is prefixed with the current language string to pick the clip, and used
        /// unprefixed as the localization key for its subtitle.
        /// </summary>
        public string[] soundEffectNames;
        /// <summary>
        /// Speaker per line; may be shorter than soundEffectNames, and lines past its end get no
        /// speaker label.
        /// </summary>
        public string[] soundEffectCharacterNames;
        /// <summary>
        /// Must have at least as many entries as soundEffectNames. Used as the clip's play delay
        /// and, halved, as the subtitle's delay.
        /// </summary>
        public float[] soundEffectDelays;
    }

    private IEnumerator Start()
    {
        Debug.Log(Screen.width / Screen.height);
        Debug.Log(Screen.width / Screen.height);
        // Box width grows 1000 units per unit of aspect ratio above .5625; e.g. a 1536x2048 screen
        // gives .75, so 500 + .1875 * 1000 = 687.5.
        float cutsceneBoxRatio = 500 + ((float)Screen.width / (float)Screen.height - .5625f) / 1 * 1000;
        //1080p is .5625
        for (int i = 0; i < Transitions.Length; i++)
        {
            Transform panel = transform.GetChild(i).GetChild(0);
            panel.localPosition = Transitions[i].StartPosition;
            panel.localEulerAngles = Transitions[i].StartRotation;
            panel.localScale = Transitions[i].StartScale;
            if (Transitions[i].fadeIn)
            {
                // Fading panels start fully transparent; ShowPanel tweens alpha back to 1.
                panel.GetComponent<Image>().color = new Color(1, 1, 1, 0);
            }
        }

        // The box (the ScrollRect's parent) is placed under the first panel so it rides along with
        // that panel's tweens; its local pose is set in the next lines.
        subtitleList.transform.parent.parent = transform.GetChild(0).GetChild(0);
        subtitleList.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(-250, 0);
        subtitleList.transform.parent.GetComponent<RectTransform>().localEulerAngles = Vector3.zero;
        subtitleList.transform.parent.GetComponent<RectTransform>().localScale = new Vector3(.6666666f, .6666666f, .6666666f);
        subtitleList.transform.parent.GetComponent<RectTransform>().sizeDelta = new Vector2(cutsceneBoxRatio, 50);

        // The scroll view is 20 narrower than its box so the text keeps a margin inside it.
        subtitleList.GetComponent<RectTransform>().sizeDelta = new Vector2(cutsceneBoxRatio - 20, 50);

        if (SaveController.Instance.Language == "english")
        {
            // English plays without subtitles: the box is hidden, ShowCC does nothing, and
            // ShowPanel ends the page instead.
            subtitleList.transform.parent.gameObject.SetActive(false);
        }

        // Panels hold their start pose for the first transition's time before anything moves.
        yield return new WaitForSeconds(Transitions[0].transitionTime);
        currentPanelNum = 0;

        StartCoroutine("ShowPanel");
        StartCoroutine("ShowCC");
    }

    private IEnumerator ShowPanel()
    {
        // The index is captured once, so later changes to currentPanelNum don't affect the panel
        // this run is animating.
        int i = currentPanelNum;
        Transform panel = transform.GetChild(i).GetChild(0);

        panel.DOLocalMove(Transitions[i].EndPosition, Transitions[i].transitionTime).SetEase(Transitions[i].EaseType);
        // FastBeyond360 makes the panel turn through the whole of its start rotation, even one
        // over 360 degrees, instead of the shortest way back to zero.
        panel.DOLocalRotate(Vector3.zero, Transitions[i].transitionTime, RotateMode.FastBeyond360).SetEase(Transitions[i].EaseType);
        panel.DOScale(Vector3.one, Transitions[i].transitionTime).SetEase(Transitions[i].EaseType);

        if (Transitions[i].fadeIn)
        {
            DOTween.To(() => panel.GetComponent<Image>().color,
                       x => panel.GetComponent<Image>().color = x,
                       new Color(1, 1, 1, 1), Transitions[i].transitionTime)
                   .SetEase(Transitions[i].EaseType);
        }

        // Clips play one after another: each is started with its delay, then the loop waits its
        // clip length before starting the next.
        for (int j = 0; j < Transitions[i].soundEffectNames.Length; j++)
        {
            AudioObject audioObject = AudioController.Play(SaveController.Instance.CurrentLanguageString + Transitions[i].soundEffectNames[j], 1f, Transitions[i].soundEffectDelays[j]);
            yield return new WaitForSeconds(audioObject.clipLength);
        }

        yield return new WaitForSeconds(Transitions[i].transitionTime + TimeBetweenPanels);
        // Signals ShowCC that this panel is done so it can clear and move the subtitle box.
        audioFinishedOnPanel = true;

        if (currentPanelNum + 1 < Transitions.Length)
        {
            currentPanelNum++;
            // The index is already advanced when the screen is told, and the next ShowPanel reads
            // it as it starts.
            cutsceneScreen.UpdatedPanel();
            StartCoroutine("ShowPanel");
            AudioController.Play("sfx_results_swoosh");
        }
        else if (SaveController.Instance.Language == "english")
        {
            // In other languages ShowCC ends the page instead, after the last subtitle box fades
            // out.
            cutsceneScreen.FinishedPage();
        }
    }

    private IEnumerator ShowCC()
    {
        if (SaveController.Instance.Language != "english")
        {
            // Read when this run starts; on later panels ShowPanel has already advanced the index,
            // because ShowCC restarts only after audioFinishedOnPanel.
            int i = currentPanelNum;
            for (int j = 0; j < Transitions[i].soundEffectNames.Length; j++)
            {
                // Each line's wait starts only after the previous line has shown and scrolled, so
                // its halved delay counts from then.
                StartCoroutine(WaitToShowCC(Transitions[i].soundEffectDelays[j], i, j));
                // Keeps waiting while WaitToShowCC hasn't placed the line yet, or while a long
                // line is still scrolling short of 99% of the way.
                while (subtitleList.horizontalNormalizedPosition < .99f && !shortLine || !finishedUpdatingItems)
                {
                    yield return new WaitForSeconds(.1f);
                }
                // Reset so the next line waits on its own WaitToShowCC and Update stops scrolling
                // until then.
                finishedUpdatingItems = false;
                startTickerMovement = false;
                tickerTimer = 0;
            }
            yield return new WaitForSeconds(.5f);
            while (!audioFinishedOnPanel)
            {
                yield return new WaitForSeconds(.1f);
            }
            // Lowered so the next panel's ShowCC waits for that panel's audio.
            audioFinishedOnPanel = false;
            //At the end of phrase, remove the text box
            DOTween.To(() => subtitleList.transform.parent.GetComponent<Image>().color,
                       x => subtitleList.transform.parent.GetComponent<Image>().color = x,
                       new Color(1, 1, 1, 0), .25f);
            DOTween.To(() => subtitleList.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().color,
                       x => subtitleList.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().color = x,
                       new Color(0, 0, 0, 0), .25f);
            // Lets the 0.25-second fades finish before the box moves or its text is cleared.
            yield return new WaitForSeconds(.25f);
            //Only move when the next text box top left is on the next panel
            if (i + 1 < Transitions.Length)
            {
                // The box keeps the width Start set; only its parent and local pose change.
                subtitleList.transform.parent.parent = transform.GetChild(i + 1).GetChild(0);
                subtitleList.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(-250, 0);
                subtitleList.transform.parent.GetComponent<RectTransform>().localEulerAngles = Vector3.zero;
                subtitleList.transform.parent.GetComponent<RectTransform>().localScale = new Vector3(.6666666f, .6666666f, .6666666f);
            }
            subtitleList.horizontalNormalizedPosition = 0;
            Transform text = subtitleList.transform.Find("Text");
            // Zero width makes the next line's previousSize 0, so its ticker starts from the left.
            text.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 100);
            text.GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;
            if (i + 1 < Transitions.Length)
            {
                StartCoroutine("ShowCC");
            }
            else
            {
                cutsceneScreen.FinishedPage();
            }
        }
     }

    /// <summary>
    /// Works like ShowCC over every panel in a single run, then ends the page without checking the
    /// language.
    /// </summary>
    private IEnumerator StartCC()
    {
        for (int i = 0; i < Transitions.Length; i++)
        {
            for (int j = 0; j < Transitions[i].soundEffectNames.Length; j++)
            {
                StartCoroutine(WaitToShowCC(Transitions[i].soundEffectDelays[j], i, j));
                while (subtitleList.horizontalNormalizedPosition < .99f && !shortLine || !finishedUpdatingItems)
                {
                    yield return new WaitForSeconds(.1f);
                }
                finishedUpdatingItems = false;
                startTickerMovement = false;
                tickerTimer = 0;
            }
            yield return new WaitForSeconds(.5f);
            while(!audioFinishedOnPanel)
            {
                yield return new WaitForSeconds(.1f);
            }
            audioFinishedOnPanel = false;
            //At the end of phrase, remove the text box
            DOTween.To(() => subtitleList.transform.parent.GetComponent<Image>().color, 
                       x => subtitleList.transform.parent.GetComponent<Image>().color = x, 
                       new Color(1, 1, 1, 0), .25f);
            DOTween.To(() => subtitleList.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().color, 
                       x => subtitleList.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().color = x, 
                       new Color(0, 0, 0, 0), .25f);
            yield return new WaitForSeconds(.25f);
            //Only move when the next text box top left is on the next panel
            if (i + 1 < Transitions.Length)
            {
                subtitleList.transform.parent.parent = transform.GetChild(i + 1).GetChild(0);
                subtitleList.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(-250, 0);
                subtitleList.transform.parent.GetComponent<RectTransform>().localEulerAngles = Vector3.zero;
                subtitleList.transform.parent.GetComponent<RectTransform>().localScale = new Vector3(.6666666f, .6666666f, .6666666f);
            }
            subtitleList.horizontalNormalizedPosition = 0;
            Transform text = subtitleList.transform.Find("Text");
            text.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 100);
            text.GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;
        }
        cutsceneScreen.FinishedPage();
    }

    private IEnumerator WaitToShowCC(float time, int i, int j)
    {
        // Half the configured delay, counted from when ShowCC starts this line.
        yield return new WaitForSeconds(time / 2);
        Transform text = subtitleList.transform.Find("Text");
        string newText = string.Empty;
        if (j < Transitions[i].soundEffectCharacterNames.Length)
        {
            // The speaker label is added only when the speaker changes, so consecutive lines by
            // one speaker show one label.
            if (j == 0 || Transitions[i].soundEffectCharacterNames[j] != Transitions[i].soundEffectCharacterNames[j - 1])
            {
                newText += SaveController.Instance.GetLocalizedText(Transitions[i].soundEffectCharacterNames[j]) + ": ";
            }
        }
        newText += SaveController.Instance.GetLocalizedText(Transitions[i].soundEffectNames[j]);
        float previousSize = text.GetComponent<RectTransform>().sizeDelta.x;
        DOTween.To(() => subtitleList.transform.parent.GetComponent<Image>().color,
                           x => subtitleList.transform.parent.GetComponent<Image>().color = x,
                           new Color(1, 1, 1, 1), .5f);
        DOTween.To(() => subtitleList.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().color,
                   x => subtitleList.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().color = x,
                   new Color(0, 0, 0, 1), .5f).SetDelay(.25f);
        // Width of the combined text's first line plus 300 of padding; the text is appended on one
        // line, so this is the scrollable width.
        float newWidth = text.GetComponent<TMPro.TextMeshProUGUI>().GetTextInfo(text.GetComponent<TMPro.TextMeshProUGUI>().text + newText).lineInfo[0].lineLength + 300;
        text.GetComponent<TMPro.TextMeshProUGUI>().text += newText + " ";
        // Only the new line's width sets how long it takes to read.
        float lineLength = text.GetComponent<TMPro.TextMeshProUGUI>().GetTextInfo(newText).lineInfo[0].lineLength;
        // Below 800 the whole text fits in view, so ShowCC moves on without waiting for the
        // scroll.
        if (newWidth < 800)
        {
            shortLine = true;
        }
        else
        {
            shortLine = false;
        }
        //.0067 for 150 wpm, .004 for nearly 250
        maxTickerTime = lineLength * .004f;
        Debug.Log(maxTickerTime);
        text.GetComponent<RectTransform>().sizeDelta = new Vector2(newWidth, 100);
        // Starts the ticker where the old text ended: e.g. previous width 900 (600 of text plus
        // 300) and new width 1500 give 600 / 1500 = 0.4.
        listStartPos = Mathf.Max(0, previousSize - 300) / newWidth;
        // Set last, after the width and start position, so ShowCC and Update see the finished
        // values.
        finishedUpdatingItems = true;
        startTickerMovement = true;
        tickerTimer = 0;
    }

    public void Init(CutsceneScreen cs)
    {
        listStartPos = 0;
        cutsceneScreen = cs;
        // The ScrollRect is the first child of the box the screen supplies; the box itself is
        // reached later as its parent.
        subtitleList = cs.GetCCBox().GetChild(0).GetComponent<ScrollRect>();
    }
    private void Update()
    {
        if( subtitleList != null && startTickerMovement)
        {
            tickerTimer += Time.deltaTime;
            // Lerp clamps t at 1, so the view stays at the end once maxTickerTime has passed.
            subtitleList.horizontalNormalizedPosition = Mathf.Lerp(listStartPos, 1, tickerTimer / maxTickerTime);
        }
    }

    /// <summary>
    /// Skips forward: stops both coroutines, clears the subtitles instantly, and restarts on the
    /// next panel. On the last panel there is no next one, so it does nothing and the cutscene
    /// ends on its own.
    /// </summary>
    public void GoToNextPanel()
    {
        if (currentPanelNum + 1 >= Transitions.Length)
        {
            return;
        }
        AudioController.Play("sfx_results_swoosh");
        // Also stops any pending WaitToShowCC, so no old line is appended after the reset; the
        // previous panel's tweens keep running.
        StopAllCoroutines();
        currentPanelNum++;
        audioFinishedOnPanel = true;
        // Zero-length tweens hide the box and text at once.
        DOTween.To(() => subtitleList.transform.parent.GetComponent<Image>().color,
                   x => subtitleList.transform.parent.GetComponent<Image>().color = x,
                   new Color(1, 1, 1, 0), 0);
        DOTween.To(() => subtitleList.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().color,
                   x => subtitleList.transform.GetChild(0).GetComponent<TMPro.TextMeshProUGUI>().color = x,
                   new Color(0, 0, 0, 0), 0);
        // The box moves onto the next panel, which the check above makes sure exists.
        if (currentPanelNum < Transitions.Length)
        {
            subtitleList.transform.parent.parent = transform.GetChild(currentPanelNum).GetChild(0);
            subtitleList.transform.parent.GetComponent<RectTransform>().anchoredPosition = new Vector2(-250, 0);
            subtitleList.transform.parent.GetComponent<RectTransform>().localEulerAngles = Vector3.zero;
            subtitleList.transform.parent.GetComponent<RectTransform>().localScale = new Vector3(.6666666f, .6666666f, .6666666f);
        }
        subtitleList.horizontalNormalizedPosition = 0;
        Transform text = subtitleList.transform.Find("Text");
        text.GetComponent<RectTransform>().sizeDelta = new Vector2(0, 100);
        text.GetComponent<TMPro.TextMeshProUGUI>().text = string.Empty;
        // Same reset ShowCC does between panels, so the restarted coroutines begin from a clean
        // state.
        finishedUpdatingItems = false;
        startTickerMovement = false;
        tickerTimer = 0;
        audioFinishedOnPanel = false;
        StartCoroutine("ShowPanel");
        StartCoroutine("ShowCC"); 
    }
}

/*
 * Shows a pulsing "updating" screen, pings a fixed address to check the connection, and moves to
 * the Downloader screen when the ping finishes or after five seconds. Init starts the check, and
 * Update counts time only while the coroutine has set startTimeout. Both the timeout and ping
 * completion clear that flag, so only one of them switches screens. The yes/no handlers send the
 * player to the downloader, level select or the first cutscene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using DG.Tweening;

public class UpdateScreen : MonoBehaviour
{
    private bool noInternet = false;
    private bool startTimeout = false;
    private float maxTimeOut = 5.0f;
    private float timeOutTimer = 0.0f;
    private Transform canvas;

    // Start is called before the first frame update
    void Start()
    {
        canvas = transform.Find("Canvas");
        TextMeshProUGUI header = canvas.Find("Header").GetComponent<TextMeshProUGUI>();
        canvas.Find("PleaseMessage").GetComponent<TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("verifying_connection");
        header.text = SaveController.Instance.GetLocalizedText("updating_game");
        // Fades the header's alpha to 0.2 over one second and back, looping forever (-1).
        DOTween.To(() => header.color, x => header.color = x, new Color(header.color.r, header.color.g, header.color.b, 0.2f), 1.0f).SetLoops(-1, LoopType.Yoyo);
        
    }

    public void Init()
    {
        // The coroutine is started by name so that Update can stop it by the same name on timeout.
        StartCoroutine("CheckForInternet");
    }

    private void Update()
    {
        if (startTimeout)
        {
            timeOutTimer += Time.deltaTime;
            // At 60 fps, about 300 frames of roughly 0.0167 seconds reach the five-second limit.
            if (timeOutTimer >= maxTimeOut)
            {
                timeOutTimer = 0.0f;
                noInternet = true;
                StopCoroutine("CheckForInternet");
                startTimeout = false;
                Debug.Log("Timeout");
                ScreenManager.Instance.GoToScreen("Downloader");
            }
        }
    }

    IEnumerator CheckForInternet()
    {
        timeOutTimer = 0.0f;
        startTimeout = true;
        noInternet = true;

        Ping ping = new Ping("8.8.8.8");

        while (!ping.isDone)
        {
            // Wait for Ping Communication finish
            yield return null;
        }

        ping.DestroyPing();

        noInternet = false;
        startTimeout = false;

        ScreenManager.Instance.GoToScreen("Downloader");
    }


    public void HandleYesClicked()
    {
        ScreenManager.Instance.GoToScreen("Downloader");
    }

    public void HandleNoClicked()
    {
        if (!SaveController.Instance.PlayFirstCutscene)
        {
            ScreenManager.Instance.GoToScreen("LevelSelect");
        }
        else
        {
            // The cutscene screen's source screen and clip are set before switching to it.
            ScreenManager.Instance.LastScreen = "Start";
            ScreenManager.Instance.Cutscene = SaveController.Instance.FirstCutscene;
            ScreenManager.Instance.GoToScreen("Cutscene");
        }
    }


}

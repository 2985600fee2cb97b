/*
 * Downloads the game's two remote packages, Master0 then Master1, shows progress on a bar and a
 * percentage, then opens level select or the first cutscene. Init starts StartDownload, which
 * first runs CheckForInternet and CheckForServer for each package; they and Update share the
 * startTimeout, timeOutTimer and noInternet flags, and Update cuts a stalled check off after
 * maxTimeOut. Update also rechecks the connection every five seconds through CheckInternetUpdate.
 * One message popup serves every error and the cancel prompt by switching between two button
 * groups, and currentError tells HandleGenericConfirmButton which way to go.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;

public class DownloadScreen : MonoBehaviour
{
    private TMPro.TextMeshProUGUI percentageText;
    private Image fillBar;
    private GameObject CancelButton;

    /// <summary>
    /// Set by OnDownloadProgress when a package reaches full progress; StartDownload polls it and
    /// clears it for the next package.
    /// </summary>
    private bool finishedDownload = false;
    /// <summary>
    /// Set by OnError; StartDownload polls it, clears it and shows the server popup.
    /// </summary>
    private bool downloadFailed = false;
    /// <summary>
    /// Number of packages completed; each is worth 50% of the bar and picks which package
    /// CheckInternetUpdate looks for.
    /// </summary>
    private int currentDownload = 0;
    private int bundleNum;
    /// <summary>
    /// Set to true as each check starts and cleared only on success or by a popup; while true,
    /// Update stops the periodic recheck.
    /// </summary>
    private bool noInternet = false;
    /// <summary>
    /// True while a check's request is in flight; waiters spin on it, and Update counts the timeout
    /// only while it is set.
    /// </summary>
    private bool startTimeout = false;

    private float timeOutTimer;
    private float maxTimeOut = 10;// 10 seconds

    private GameObject ErrorPopup;
    private int currentError = 0; //0 for canceling, 1 for no wifi on startup, 2 for no wifi on reload
    /// <summary>
    /// Decides whether the back key opens the cancel prompt or dismisses it.
    /// </summary>
    private bool canceling = false;

    /// <summary>
    /// Seconds since the last periodic recheck; Update resets it every five seconds.
    /// </summary>
    private float checkingInternetTimer;

    IEnumerator StartDownload()
    {
        percentageText = transform.Find("Canvas/Percentage").GetComponent<TMPro.TextMeshProUGUI>();
        fillBar = transform.Find("Canvas/LoadingBarFill").GetComponent<Image>();
        
        ErrorPopup = transform.Find("Canvas/DownloadMessageContainer").gameObject;

        percentageText.text = "0%";
        fillBar.fillAmount = 0;
        currentDownload = 0;
        checkingInternetTimer = 0;

        finishedDownload = false;
        downloadFailed = false;
        bundleNum = SaveController.Instance.BundleNames.Length;

        // Cleared first here and on both retry paths, so every attempt starts from unloaded
        // packages.
        RemotePackageManager.Unload(true, string.Empty);

        if (SaveController.Instance.PlayFirstCutscene)
        {
            ScreenManager.Instance.ShowPopup("IAPNotification");
        }

        Transform canvas = transform.Find("Canvas");
        TMPro.TextMeshProUGUI header = canvas.Find("Header").GetComponent<TMPro.TextMeshProUGUI>();
        //Localizations
        canvas.Find("PleaseMessage").GetComponent<TMPro.TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("do_not_turn_off");
        canvas.Find("CancelButton/Text").GetComponent<TMPro.TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("cancel");
        header.text = SaveController.Instance.GetLocalizedText("updating_game");

        Debug.Log(bundleNum);
        // Two passes: package "Master" + i for i = 0 and 1.
        for (int i = 0; i < 2; i++)
        {
            header.text = SaveController.Instance.GetLocalizedText("updating_game");

            // A coroutine runs up to its first yield before StartCoroutine returns, so
            // startTimeout is already true when the loop below checks it.
            StartCoroutine("CheckForInternet");

            while (startTimeout)
            {
                yield return null;
            }

            // A package already stored on the device lets the download go on without a connection.
            if (noInternet && !RemotePackageManager.CheckIfFileIsDownloaded("Master" + i))
            {
                ShowNoWifiPopup();
                yield break;
            }

            StartCoroutine("CheckForServer");

            while (startTimeout)
            {
                yield return null;
            }

            if (noInternet && !RemotePackageManager.CheckIfFileIsDownloaded("Master" + i))
            {
                ShowNoServerPopup();
                yield break;
            }
            RemotePackageManager.Load("Master" + i)
                            .OnDownloadProgress(OnDownloadProgress)
                            .OnError(OnError);
            // Polls until OnDownloadProgress reports p == 1, or OnError reports a failed download.
            while (!finishedDownload && !downloadFailed)
            {
                yield return new WaitForSeconds(.2f);
            }

            if (downloadFailed)
            {
                downloadFailed = false;
                ShowNoServerPopup();
                yield break;
            }

            finishedDownload = false;
            currentDownload++;
            // After the first package currentDownload is 1, so 50%; after the second, 100%.
            float currentPercentage = currentDownload * 50;
            percentageText.text = currentPercentage.ToString("0") + "%";
            fillBar.fillAmount = currentPercentage / 100f;
        }

        yield return new WaitForSeconds(.1f);

        // After both packages are in, the first-cutscene setting picks the next screen.
        if (!SaveController.Instance.PlayFirstCutscene)
        {
            ScreenManager.Instance.GoToScreen("LevelSelect");
        }
        else
        {
            ScreenManager.Instance.LastScreen = "Start";
            ScreenManager.Instance.Cutscene = SaveController.Instance.FirstCutscene;
            ScreenManager.Instance.GoToScreen("Cutscene");
        }
    }

    public void Init()
    {
        // Looked up once and kept, so Init can be called again for a retry.
        if (CancelButton == null)
        {
            CancelButton = transform.Find("Canvas/CancelButton").gameObject;
        }
        CancelButton.SetActive(true);
        SaveController.Instance.FinishedDownload = false;
        StartCoroutine("StartDownload");
    }

    private void Update()
    {
        // While noInternet is true a check is running or has failed, so no new periodic check
        // starts until it clears.
        if (!noInternet)
        {
            checkingInternetTimer += Time.deltaTime;
            if (checkingInternetTimer > 5)
            {
                StartCoroutine(CheckInternetUpdate());
                checkingInternetTimer = 0;
            }
        }
        //If back button
        if (Input.GetKeyDown(KeyCode.Escape) && !ScreenManager.Instance.getPopupActive())
        {
            if (!canceling)
                HandleCancelButton();
            else HandleCancelCancelButton();
        }
        if (startTimeout)
        {
            timeOutTimer += Time.deltaTime;
            // The timeout marks the connection as down and stops CheckForInternet and CheckForServer,
            // so a stalled check cannot set the shared flags later.
            if (timeOutTimer >= maxTimeOut)
            {
                timeOutTimer = 0;
                noInternet = true;
                StopCoroutine("CheckForInternet");
                StopCoroutine("CheckForServer");
                startTimeout = false;
                Debug.Log("Timeout");
            }
        }
    }

    private IEnumerator CheckInternetUpdate()
    {
        StartCoroutine("CheckForInternet");

        while (startTimeout)
        {
            yield return null;
        }

        // As in StartDownload, missing internet only matters while the current package isn't stored
        // locally, and the message box is left to any message it already shows.
        if (noInternet && !ErrorPopup.activeSelf && !RemotePackageManager.CheckIfFileIsDownloaded("Master" + Mathf.Min(currentDownload, 1)))
        {
            ShowNoServerPopup();
            yield break;
        }
        // Cleared, as ShowNoServerPopup does, so the periodic check in Update goes on.
        noInternet = false;
    }

    void OnDownloadProgress(float p, bool processing)
    {
        // Each package fills up to 49 of its 50 points, and StartDownload adds the rest: e.g. the
        // second package at p = 0.2 shows 50 + 9.8, "60%".
        float currentPercentage = currentDownload * 50 + p * 49f;
        percentageText.text = currentPercentage.ToString("0") + "%";
        fillBar.fillAmount = currentPercentage / 100f;

        if (p == 1)
        {
            // Only a report of exactly 1 marks the package as done.
            finishedDownload = true;
        }
    }

    void OnError()
    {
        Debug.LogError("SOMETHING HAPPENED WHILE DOWNLOADING BUNDLES");
        downloadFailed = true;
    }

    IEnumerator CheckForInternet()
    {
        // Restarts the clock Update uses to cut off a request that takes longer than maxTimeOut.
        timeOutTimer = 0;
        startTimeout = true;
        // Assumed down until the request succeeds, so an error or a timeout leaves noInternet
        // true.
        noInternet = true;
        WWW www = new WWW("http://cdn.example/game/1.0/android/manifest.txt");
        // Yielding a WWW resumes once the request finishes, successfully or not.
        yield return www;
        Debug.Log("www.error: " + www.error);
        if (www.error != null)
        {
            timeOutTimer = 0;
            startTimeout = false;
        }
        else
        {
            noInternet = false;
            startTimeout = false;
        }
        www.Dispose();
    }

    /// <summary>
    /// Requests the same manifest as CheckForInternet and uses the same flags, so StartDownload
    /// makes the request twice before each package.
    /// </summary>
    IEnumerator CheckForServer()
    {
        timeOutTimer = 0;
        startTimeout = true;
        noInternet = true;
        WWW www = new WWW("http://cdn.example/game/1.0/android/manifest.txt");
        yield return www;
        Debug.Log("www.error: " + www.error);
        if (www.error != null)
        {
            timeOutTimer = 0;
            startTimeout = false;
        }
        else
        {
            noInternet = false;
            startTimeout = false;
        }
        www.Dispose();
    }

    //Player hits cancel, shows a popup saying are you sure
    public void HandleCancelButton()
    {
        ErrorPopup.transform.Find("DownloadMessage").GetComponent<TMPro.TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("cancel_download");

        ErrorPopup.transform.Find("CancelButtons").gameObject.SetActive(true);
        ErrorPopup.transform.Find("OtherButtons").gameObject.SetActive(false);

        canceling = true;
        ErrorPopup.SetActive(true);
    }

    //Player hits yes, shows a popup asking to relaunch the app
    public void HandleCancelConfirmButton()
    {
        // Zero makes the popup's confirm button return to the Start screen.
        currentError = 0;

        ErrorPopup.transform.Find("DownloadMessage").GetComponent<TMPro.TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("relaunch_app");

        ErrorPopup.transform.Find("CancelButtons").gameObject.SetActive(false);
        ErrorPopup.transform.Find("OtherButtons").gameObject.SetActive(true);

        canceling = false;
        // Hidden after confirmation; the download itself keeps running until the popup's confirm
        // button is pressed.
        CancelButton.SetActive(false);
        ErrorPopup.SetActive(true);
    }

    //Player hits no, keeps going with the download
    public void HandleCancelCancelButton()
    {
        canceling = false;
        ErrorPopup.SetActive(false);
    }

    //Used for all generic popups. Will cancel background downloading
    public void HandleGenericConfirmButton()
    {
        // Any in-progress download, and the coroutine waiting on it, is cancelled before acting,
        // whichever popup was confirmed.
        RemotePackageManager.CancelDownload();
        StopCoroutine("StartDownload");
        switch (currentError)
        {
            //Go back when the player hits cancel and then hits yes
            case 0:
                // Hiding the popup resets nothing else here; StartDownload resets the progress
                // state on the next download.
                ErrorPopup.SetActive(false);
                //Start from the beginning, Start screen
                ScreenManager.Instance.GoToScreen("Start");
                break;

            //No wifi on startup
            case 1:
                // Both connection errors retry the same way, from the first package, since
                // StartDownload resets currentDownload.
                ErrorPopup.SetActive(false);
                RemotePackageManager.Unload(true, string.Empty);
                StartCoroutine("StartDownload");
                break;

            //No wifi on check
            case 2:
                ErrorPopup.SetActive(false);
                RemotePackageManager.Unload(true, string.Empty);
                StartCoroutine("StartDownload");
                break;
        }
    }

    //Shows Wifi error if you clear the Data at game start
    public void ShowNoWifiPopup()
    {
        // One makes the popup's confirm button restart the download from the first package.
        currentError = 1;
        ErrorPopup.transform.Find("DownloadMessage").GetComponent<TMPro.TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("no_wifi_body");
        ErrorPopup.transform.Find("CancelButtons").gameObject.SetActive(false);
        ErrorPopup.transform.Find("OtherButtons").gameObject.SetActive(true);
        ErrorPopup.SetActive(true);
        // Cleared so the popup can't show twice for the same failure and Update's periodic check
        // resumes.
        noInternet = false;
    }

    //Shows Wifi error when checking if there is wifi. PlayerPrefs was never cleared
    public void ShowNoServerPopup()
    {
        // Two leads to the same retry as one; this popup is reached from the server check, the
        // recheck and failed downloads.
        currentError = 2;
        ErrorPopup.transform.Find("DownloadMessage").GetComponent<TMPro.TextMeshProUGUI>().text = SaveController.Instance.GetLocalizedText("no_wifi_body");
        ErrorPopup.transform.Find("CancelButtons").gameObject.SetActive(false);
        ErrorPopup.transform.Find("OtherButtons").gameObject.SetActive(true);
        ErrorPopup.SetActive(true);
        noInternet = false;
    }
}

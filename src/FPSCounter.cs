/*
 * Averages frame rate over one interval after a request, then disables tagged objects to lower
 * quality. CheckFrameRate waits one second and sets the flag. Update sums samples until
 * updateInterval runs out, then acts on the average and stops measuring until the next request.
 */
using UnityEngine;
using System.Collections;

public class FPSCounter : MonoBehaviour
{

    /// <summary>
    /// Sampling window in seconds; at 30 fps the default 0.5 averages about 15 frames.
    /// </summary>
    public float updateInterval = 0.5F;
    /// <summary>
    /// Set after the resolution cut so later low readings do not shrink it again.
    /// </summary>
    public bool alreadyLow;

    private float accum = 0;
    private int frames = 0;
    private float timeleft;

    private bool checkFrameRate;

    // Use this for initialization
    void Start()
    {
        timeleft = updateInterval;
    }

    // Update is called once per frame
    void Update()
    {
        if (checkFrameRate)
        {
            timeleft -= Time.deltaTime;
            // Adds each frame's rate scaled by time scale: deltaTime 0.04 at timeScale 1 adds 25.
            accum += Time.timeScale / Time.deltaTime;
            ++frames;

            // Interval ended - lower quality if needed and reset
            if (timeleft <= 0.0)
            {
                float fps = accum / frames;
                // Harshest band first: under 12.5 disables High and Medium and cuts resolution;
                // under 20 disables both tags; under 25 only High; 25 or more changes nothing.
                if (fps < 12.5)
                {
                    Debug.Log("Under 12.5 frames");
                    GameObject[] highList = GameObject.FindGameObjectsWithTag("High");
                    GameObject[] mediumList = GameObject.FindGameObjectsWithTag("Medium");
                    foreach (GameObject go in highList)
                    {
                        go.SetActive(false);
                    }
                    foreach (GameObject go in mediumList)
                    {
                        go.SetActive(false);
                    }
                    if (!alreadyLow)
                    {
                        // Integer math to three quarters, so 1920x1080 becomes 1440x810.
                        Screen.SetResolution(Screen.width * 3 / 4, Screen.height * 3 / 4, true);
                        alreadyLow = true;
                    }
                }
                else if (fps < 20)
                {
                    Debug.Log("Under 20 frames");
                    GameObject[] highList = GameObject.FindGameObjectsWithTag("High");
                    GameObject[] mediumList = GameObject.FindGameObjectsWithTag("Medium");
                    foreach (GameObject go in highList)
                    {
                        go.SetActive(false);
                    }
                    foreach (GameObject go in mediumList)
                    {
                        go.SetActive(false);
                    }
                }
                else if (fps < 25)
                {
                    Debug.Log("Under 25 frames");
                    GameObject[] highList = GameObject.FindGameObjectsWithTag("High");
                    foreach (GameObject go in highList)
                    {
                        go.SetActive(false);
                    }
                }
                timeleft = updateInterval;
                accum = 0.0F;
                frames = 0;
                // Counters reset and measuring stops, so each check covers exactly one interval.
                checkFrameRate = false;

                Debug.Log("fps: " + fps);
            }
        }
    }

    public void CheckFrameRate()
    {
        // A second call during the wait starts another coroutine; both only set the same flag.
        StartCoroutine(WaitToCheckFrameRate());
    }

    IEnumerator WaitToCheckFrameRate()
    {
        Debug.Log("WaitToCheckFrameRate");
        yield return new WaitForSeconds(1f);
        Debug.Log("Checking Frame rate");
        checkFrameRate = true;
    }
}

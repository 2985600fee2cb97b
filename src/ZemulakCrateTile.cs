/*
 * Breaks a crate over BreakNumber hits, each hit hiding one lightning child and playing its burst;
 * after the final hit a coroutine waits 0.25 seconds, then Update adds ZemulakEarnAmount Zemulaks
 * to SaveController.Instance, spread across maxZemulakCountTime.
 */
using UnityEngine;
using System.Collections;

public class ZemulakCrateTile : MonoBehaviour
{
    SpriteRenderer spriteRenderer;

    public int BreakNumber = 3;
    private int currentBreakCount = 0;
    public int ZemulakEarnAmount = 3;
    bool countUpZemulaks = false;
    float timer;
    float maxZemulakCountTime = 0.5f;
    float nextZemulakTime;
    // Use this for initialization
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();

    }
    // Update is called once per frame
    void Update()
    {
        if (countUpZemulaks)
        {
            timer += Time.deltaTime;

            // At most one Zemulak per frame; with 3 and 0.5 seconds, they fall due at about 0.17,
            // 0.33 and 0.5 seconds.
            if (timer >= nextZemulakTime)
            {
                SaveController.Instance.Zemulaks++;
                nextZemulakTime += (maxZemulakCountTime / ZemulakEarnAmount);
            }

            if (timer >= maxZemulakCountTime)
            {
                countUpZemulaks = false;
            }
        }
    }

    /// <summary>
    /// Returns true only on the hit that reaches BreakNumber; child names come from the count, so
    /// the first hit uses suffix 0, and later calls return false.
    /// </summary>
    public bool UpdateCrateStatus()
    {
        if (currentBreakCount < BreakNumber)
        {
            transform.Find("CrateLightning_0" + currentBreakCount).gameObject.SetActive(false);
            transform.Find("CrateLightning_Burst_0" + currentBreakCount).GetComponent<ParticleSystem>().Play();
            currentBreakCount++;

            if (currentBreakCount >= BreakNumber)
            {
                StartCoroutine(CountUpZemulaks());
                return true;
            }
        }
        return false;
    }

    IEnumerator CountUpZemulaks()
    {
    
        yield return new WaitForSeconds(0.25f);
        countUpZemulaks = true;
        nextZemulakTime = maxZemulakCountTime / ZemulakEarnAmount;
    }
}

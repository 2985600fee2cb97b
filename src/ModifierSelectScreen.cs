/*
 * Builds a horizontal carousel of hack entries for the current level and lets the player swipe it
 * one 500-unit slot at a time. Init keeps only hacks whose names match a tile prefix in the level,
 * plus "Special" and optionally "Support", and adds one non-selectable padding entry at each end,
 * so child k shows currentHacks[k - 1]. The drag handlers move the list by one slot per drag,
 * wrapping from one end to the other, and enable only the centred entry's button. Picking an entry
 * stores the hack on ScreenManager and moves on to "Boost", or to "Gameplay" when no hack is
 * chosen. Init must run before any drag or selection, since it sets HackListHolder and the
 * positions.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class ModifierSelectScreen : BaseScreen
{
    [SerializeField] GameObject[] HackListPrefabs;
    [SerializeField] SystemHack[] SystemHacks;
    private SystemHack currentHack;
    [SerializeField] private ScrollRect list;
    Transform HackListHolder;
    /// <summary>
    /// Holder x position at drag start and at the latest drag event; their difference decides swipe
    /// direction.
    /// </summary>
    float startDeltaX, currentDeltaX;
    /// <summary>
    /// Holder x that centres the current entry; -500 centres the first real entry at slot 1.
    /// </summary>
    int currentXPos;
    /// <summary>
    /// Allows only one slot move per drag until OnDragEnd clears it.
    /// </summary>
    bool isLerping;
    int currentListIndex = 0;
    List<string> existingTiles;
    int lastListPosition, listLength;
    List<SystemHack> currentHacks;
    protected override void Start()
    {
        base.Start();
    }
    void Update()
    {
    }
    /// <summary>
    /// currentHack is stored even when null, and a null hack skips the Boost screen.
    /// </summary>
    public void GoToNextScreen()
    {
        ScreenManager.Instance.CurrentHack = currentHack;
        if (currentHack != null)
        {
            ScreenManager.Instance.GoToScreen("Boost");
        }
        else
        {
            ScreenManager.Instance.GoToScreen("Gameplay");
        }
    }

    public void SelectedHack(int index)
    {
        // Index comes from the listener added in Init, which matches the position in currentHacks.
        currentHack = currentHacks[index];
        GoToNextScreen();
    }

    public void OnBeginDrag(BaseEventData data)
    {
        startDeltaX = HackListHolder.transform.localPosition.x;
    }

    public void OnDrag(BaseEventData data)
    {
        currentDeltaX = HackListHolder.transform.localPosition.x;

        // A drag must move the holder more than 100 units before it counts as a swipe.
        if (!isLerping && Mathf.Abs(startDeltaX - currentDeltaX) > 100)
        {
            isLerping = true;
            // Free scrolling is turned off so the tween alone sets the position.
            list.horizontal = false;
            HackListHolder.transform.GetChild(currentListIndex + 1).GetComponent<Button>().enabled = false;
            int newPos = currentXPos;
            // Content moved right means going back one entry; moving past the first entry (above
            // -500) wraps to lastListPosition and the last hack.
            if (startDeltaX < currentDeltaX)
            {
                newPos += 500;
                currentListIndex--;
                if(newPos > -500)
                {
                    newPos = lastListPosition;
                    currentListIndex = currentHacks.Count - 1;
                }
            }
            else if (startDeltaX > currentDeltaX)
            {
                // Going forward past lastListPosition wraps to -500 and the first hack.
                newPos -= 500;
                currentListIndex++;
                if (newPos < lastListPosition)
                {
                    newPos = -500;
                    currentListIndex = 0;
                }
            }
            // The newly centred entry is only made clickable if its lock text is hidden.
            if (!HackListHolder.transform.GetChild(currentListIndex + 1).Find("LockText").gameObject.activeSelf)
            {
                HackListHolder.transform.GetChild(currentListIndex + 1).GetComponent<Button>().enabled = true;
            }
            HackListHolder.transform.DOLocalMoveX(newPos,0.1f).SetEase(Ease.OutQuad).OnComplete(()=>FinishedLerp(newPos));
        }
    }

    public void OnDragEnd(BaseEventData data)
    {
        // Snaps the holder to the last finished tween position and gives scrolling back to the
        // ScrollRect.
        HackListHolder.transform.localPosition = new Vector3(currentXPos, 0, 0);
        isLerping = false;
        list.horizontal = true;
    }

    private void FinishedLerp(int newPos)
    {
        currentXPos = newPos;
    }

    public void Init()
    {
        currentHack = null;
        existingTiles = new List<string>();
        currentHacks = new List<SystemHack>();
        // Each tile contributes the text before its first underscore, e.g. "Laser_01" adds
        // "Laser".
        for(int i = 0; i < ScreenManager.Instance.CurrentLevel.Tiles.Length; i++)
        {
            existingTiles.Add(ScreenManager.Instance.CurrentLevel.Tiles[i].TileName.Split('_')[0]);
        }
        existingTiles.Add("Special");
        if(ScreenManager.Instance.CurrentLevel.UsesSupportCharacters)
        {
            existingTiles.Add("Support");
        }
        currentXPos = -500;
        Transform ButtonHolder = transform.Find("Canvas").Find("ButtonHolder");
        HackListHolder = transform.Find("Canvas").Find("List").Find("Contents");
        for (int i = HackListHolder.childCount-1; i >= 0; i--)
        {
            Destroy(HackListHolder.GetChild(i).gameObject);
        }
        // Width leaves one 500-unit slot per hack plus the two padding slots.
        HackListHolder.GetComponent<RectTransform>().sizeDelta = new Vector2(500 * (SystemHacks.Length+2), 450);
        int addition = 0;
        // n = i - 1 clamped to the prefab range; with 4 prefabs, i 0 to 5 gives n 0,0,1,2,3,3, so
        // the ends repeat the first and last prefabs as padding.
        for (int i = 0; i < HackListPrefabs.Length + 2; i++)
        {
            int n = 0;
            n = i - 1;
            if (n == -1)
            {
                n++;
            }
            else if (n == HackListPrefabs.Length)
            {
                n--;
            }
            // Padding entries are always placed; real entries only when the level has a matching
            // tile.
            if (existingTiles.Contains(SystemHacks[n].Name) || i == 0 || i == HackListPrefabs.Length + 1)
            {
                GameObject newItem = Instantiate(HackListPrefabs[n]);
                newItem.transform.SetParent(HackListHolder);
                newItem.transform.localPosition = new Vector3(500 * addition, 0, 0);
                if(i != 0 && i != SystemHacks.Length+1)
                {
                    // Copied into a local so each listener keeps its own index instead of a shared
                    // loop variable.
                    int index = currentHacks.Count;
                    newItem.GetComponent<Button>().onClick.AddListener(() => SelectedHack(index));
                    currentHacks.Add(SystemHacks[n]);
                }
                // Only the first entry placed after the padding slot starts clickable, unless it
                // is locked (see below). OnDrag enables the entry that becomes centred.
                if(addition != 1 || i >= 4)
                {
                    newItem.GetComponent<Button>().enabled = false;
                }
                // The first loop indices stay unlocked; later ones show "???" and an unlock level
                // of i * 2, e.g. i = 5 reads "Unlocks at level 10".
                if (i < 4)
                {
                    newItem.transform.Find("LockText").gameObject.SetActive(false);
                }
                else
                {
                    newItem.transform.Find("BoostIcon").gameObject.SetActive(false);
                    newItem.transform.Find("HackName").GetComponent<TextMeshProUGUI>().text = "???";
                    newItem.transform.Find("HackDescription").GetComponent<TextMeshProUGUI>().text = "Unlocks at level "+(i * 2).ToString();
                    if (SystemHacks[n].Name != "Support")
                    {
                        newItem.transform.Find("ItemImage").gameObject.SetActive(false);
                    }
                    else
                    {
                        newItem.transform.Find("ItemImage1").gameObject.SetActive(false);
                        newItem.transform.Find("ItemImage2").gameObject.SetActive(false);
                        newItem.transform.Find("ItemImage3").gameObject.SetActive(false);
                    }
                }
                addition++;
            }
        }
        listLength = addition;
        // Centres the last real entry; e.g. 3 hacks plus 2 padding gives addition 5 and -1500,
        // which shows slot 3.
        lastListPosition = ((addition-2) * -500);
    }
}

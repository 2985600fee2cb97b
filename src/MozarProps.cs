using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Prop of the Unlock boss fight: the turtles other than the player wait in bubbles and are freed
/// one per unlock, in the order FightManager keeps its locked list (Leonardo, Raphael, Donatello,
/// Michelangelo).
/// </summary>
public class MozarProps : MonoBehaviour
{
    // Variables
    private List<GameObject> lockedTurtles = new List<GameObject>();

    /// <summary>
    /// turtleData is in the order 0 Leo, 1 Raph, 2 Don, 3 Mikey.
    /// </summary>
    public void Init(Turtle[] turtleData, Turtle player, FightManager fm)
    {
        lockedTurtles.Clear();
        for (int i = 0; i < turtleData.Length; i++)
        {
            if (turtleData[i].TurtleName != player.TurtleName)
            {
                GameObject t = Instantiate(turtleData[i].GameplayPrefab);
                // The escape animation reports this name to FightManager.FinishedUnlock through
                // AnimationEventHandler.FinishedBubbleEscape.
                t.name = turtleData[i].TurtleName;
                // A bubbled hero is only shown: untagged, so the fight's tag lookups (shield, hands,
                // weapons, armour) keep finding the fighting hero's parts.
                foreach (Transform part in t.GetComponentsInChildren<Transform>(true))
                {
                    part.tag = "Untagged";
                }
                t.transform.parent = transform.Find("Bubble" + (lockedTurtles.Count + 1));
                t.transform.localPosition = Vector3.zero;
                t.transform.localEulerAngles = Vector3.zero;
                lockedTurtles.Add(t);
            }
        }
    }

    /// <summary>
    /// Frees the first turtle still locked; its escape animation ends in FinishedBubbleEscape.
    /// </summary>
    public void UnlockTurtle()
    {
        if (lockedTurtles.Count > 0)
        {
            lockedTurtles[0].GetComponent<Animator>().SetBool("escape", true);
            lockedTurtles.RemoveAt(0);
        }
    }
}

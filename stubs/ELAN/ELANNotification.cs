// Stand-in for the ELAN local notifications plugin (ELANNotification): sending one logs it.
using UnityEngine;

public class ELANNotification
{
    public string title;
    public string message;
    public long delay;
    public long repetition;
    public int ID;

    public void send() => Debug.Log("ELAN: notification " + ID + " '" + title + "' in " + delay + " s, every " + repetition + " s: " + message);
}

using UnityEngine;

/// <summary>
/// Common base for the screens; timeSpentOnScreen is filled in by subclasses.
/// </summary>
public class BaseScreen : MonoBehaviour
{
    protected float timeSpentOnScreen;

    // Use this for initialization
    protected virtual void Start()
    {
    }
}

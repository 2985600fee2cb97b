/*
 * Holds gameOver and paused flags for subclasses; the virtual hooks set, clear or toggle them, and
 * Restart clears only paused, leaving gameOver as it was.
 */
using UnityEngine;

public class BaseManager : MonoBehaviour {

    protected bool gameOver = false;
    protected bool paused = false;

    // Use this for initialization
    void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public virtual void GameOver()
    {
        gameOver = true;
    }

    public virtual void Restart()
    {
        paused = false;
    }

    public virtual void PauseManager()
    {
        paused = !paused;
    }

    public virtual void PlayerRevived()
    {
        gameOver = false;
    }
}

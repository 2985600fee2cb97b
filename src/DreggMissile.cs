/*
 * Missile that homes on a target: Init stores it and a flight time and starts a DOTween move. Each
 * unpaused frame, Update kills that tween and restarts it toward the target's current position. On
 * completion it spawns an explosion that is destroyed after one second, then removes itself.
 */
using UnityEngine;
using DG.Tweening;

public class DreggMissile : MonoBehaviour{
    
    [SerializeField]
    private GameObject Explosion;
    private Transform player;

    private bool paused;

    private float timeLeft;

    void Start()
    {
    }

    void Update()
    {
        if (!paused)
        {
            transform.DOKill();
            // Shrinking the remaining time keeps the arrival time fixed even though the tween is
            // rebuilt every frame.
            timeLeft -= Time.deltaTime;
            transform.DOMove(player.position, timeLeft).OnComplete(BlowUpMissile).SetEase(Ease.Unset);
        }
    }

    public void Init(Transform target, float time)
    {
        player = target;
        timeLeft = time;
        transform.DOMove(target.position, time).OnComplete(BlowUpMissile).SetEase(Ease.Unset);
    }

    public void BlowUpMissile()
    {
        var ex = Instantiate(Explosion);
        ex.transform.position = transform.position;
        Destroy(ex, 1f);
        Destroy(gameObject);
    }

    public void Pause()
    {
        // Toggles both Update's retargeting and the running tween, so two calls resume.
        paused = !paused;
        transform.DOTogglePause();
    }
}

using DG.Tweening;
using UnityEngine;

public class DizzyEyeSpin : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        // Spins to -359 every second and loops forever. FastBeyond360 turns the whole way round
        // rather than the short way, and the default loop type restarts each cycle, so the turn
        // looks continuous.
        transform.DOLocalRotate(new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, -359), 1, RotateMode.FastBeyond360).SetLoops(-1).SetEase(Ease.Unset);
    }
    
    // Update is called once per frame
    void Update()
    {
    
    }
}

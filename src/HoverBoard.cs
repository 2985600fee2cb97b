/*
 * Bobs the object by chaining tweens: each moves local Y to a random height and back, then starts
 * the next. Pause and Play act on the current tween.
 */
using UnityEngine;
using DG.Tweening;

public class HoverBoard : MonoBehaviour {

	private Tweener tween;

	// Use this for initialization
	void Start () {
		tween = transform.DOLocalMoveY(Random.Range(0.1f, 0.5f), (float)Random.Range(2, 4), false).SetLoops(2, LoopType.Yoyo).OnComplete(LoopHover);
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void LoopHover() {
		tween = transform.DOLocalMoveY(Random.Range(0.1f, 0.5f), (float)Random.Range(2, 4), false).SetLoops(2, LoopType.Yoyo).OnComplete(LoopHover);
	}

	public void Pause() {
		tween.Pause();
	}

	public void Play() {
		tween.Play();
	}
}

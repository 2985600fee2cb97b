/*
 * Shrinks the map ship to quarter scale and loops it back and forth along local Z, while its
 * shadow pulses between 0.3 and 0.25 scale in time with it.
 */
using UnityEngine;
using DG.Tweening;

public class MapSpaceShip : MonoBehaviour {

	[SerializeField]
	private Transform Shadow;

	// Use this for initialization
	void Start () {
		transform.localScale = new Vector3(0.25f, 0.25f, 0.25f);
		transform.DOLocalMoveZ(transform.localPosition.z + 0.0125f, 1.0f, false).SetLoops(-1, LoopType.Yoyo);
		Shadow.transform.localScale = new Vector3(0.3f , 0.3f , 0.3f);
		Shadow.DOScale(new Vector3(0.25f , 0.25f , 0.25f), 1.0f).SetLoops(-1, LoopType.Yoyo);
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

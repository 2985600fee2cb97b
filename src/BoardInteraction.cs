using UnityEngine;

/// <summary>
/// Min and max bounds for the special attack effect count and for its wait time in seconds.
/// </summary>
public class BoardInteraction : MonoBehaviour {
	public int MinSpecialAttackEffect = 1;
	public int MaxSpecialAttackEffect = 2;

	public float MinBoardAttackSpecialWaitTime = 10.0f;
	public float MaxBoardAttackSpecialWaitTime = 15.0f;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

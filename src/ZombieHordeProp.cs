using UnityEngine;
using DG.Tweening;

/// <summary>
/// Holds a reference to a stop particle and has no behaviour of its own.
/// </summary>
public class ZombieHordeProp : MonoBehaviour {

	public GameObject StopParticle;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}

using UnityEngine;

/// <summary>
/// Inherits every stat and tile field from Turtle and adds no behaviour of its own.
/// </summary>
public class Raphael : Turtle {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

/*
 * Lists the four element kinds that Enemy weakness arrays use.
 */
using UnityEngine;

public class ElementTypes : MonoBehaviour {

	public enum Elements
	{
		Sword,
		Sai,
		Staff,
		Tonfa
	}

	void Start()
	{ }

	void Update()
	{ }
}

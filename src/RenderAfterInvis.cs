using UnityEngine;

/// <summary>
/// Sets this skinned mesh's material render queue from the inspector value, changing its draw
/// order.
/// </summary>
public class RenderAfterInvis : MonoBehaviour {
	/// <summary>
	/// Render queue value; higher values draw later, for example 3000 draws after 2000.
	/// </summary>
	public int level;
	// Use this for initialization
	void Start () {
		// Reading .material makes a per-object material copy, so only this renderer's order
		// changes.
		GetComponent<SkinnedMeshRenderer> ().material.renderQueue = level;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

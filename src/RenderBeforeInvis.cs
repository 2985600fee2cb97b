using UnityEngine;

/// <summary>
/// Forces a sprite or UI image into render queue 2000 so it draws before higher-queue objects.
/// </summary>
public class RenderBeforeInvis : MonoBehaviour {
	public bool spriteRenderer = false;
	// Use this for initialization
	void Start () {
		// The flag chooses which component to read; the chosen one must exist on this object or
		// Start throws.
		if(spriteRenderer)
		GetComponent<SpriteRenderer>().material.renderQueue = 2000;
		else
		GetComponent<UnityEngine.UI.Image>().material.renderQueue = 2000;
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

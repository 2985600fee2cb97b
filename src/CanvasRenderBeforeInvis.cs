using UnityEngine;
using UnityEngine.UI;

public class CanvasRenderBeforeInvis : MonoBehaviour {

	// Use this for initialization
	void Start () {
        foreach (Image image in transform.GetComponentsInChildren<Image>())
        {
            // Queue 2000 is the opaque range, so these draw before transparent objects.
            image.material.renderQueue = 2000;
        }   
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}

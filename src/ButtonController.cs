using UnityEngine;
using UnityEngine.UI;

public class ButtonController : MonoBehaviour {

	// Use this for initialization
	void Start () {

	}
	
	// Update is called once per frame
	void Update () {
        // Checked every frame, so the button unlocks as soon as the press ends.
        if(SaveController.Instance.IsButtonPressed())
            GetComponent<Button>().enabled = false;
        else
            GetComponent<Button>().enabled = true;
    }
}

/*
 * Awake stores this object in the static Instance; the methods reset a button's scale, play
 * interface sounds, and stop then start a press through SaveController.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonManager : MonoBehaviour {

    public static ButtonManager Instance;

    void Awake()
    {
        Instance = this;
    }

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}

    public void ButtonUp(Object obj)
    {
        if(obj != null)
        {
            // The cast throws an InvalidCastException if obj is some other Unity Object, such as a
            // component.
            GameObject b = (GameObject)obj;
            b.transform.localScale = Vector3.one;
        }
    }

    public void ButtonSelectSound()
    {
        AudioController.Play("sfx_interface_1");
    }

    public void ButtonDeselectSound()
    {
        AudioController.Play("sfx_interface_4");
    }

    public void PressButton()
    {
        SaveController.Instance.StopPressButton();
        SaveController.Instance.StartPressButton();
    }
}

/*
 * Only PlaySFX does anything, playing the Triceraton thruster sound effect.
 */
using UnityEngine;

public class TriceratonFighter : MonoBehaviour
{
    
    void Start ()
    {
		
	}
	
	void Update ()
    {
		
	}

    public void PlaySFX()
    {
        AudioController.Play("sfx_triceraton_thurster");
    }
}

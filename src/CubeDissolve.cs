/*
 * Plays a 1.5-second dissolve. DissolveCube boosts camera bloom and resets the shader's _Amount.
 * Update then ramps _Amount to 1, fades bloom from one second on, calls
 * GameplayManager.FinishedDissolve and deactivates the object.
 */
using UnityEngine;
using System.Collections;

public class CubeDissolve : MonoBehaviour {

	private float timer = 0;
	private float maxTime = 1.5f;
	bool start = false;
	bool fadeGlow = false;
	
	IEnumerator Start () {
	    yield return new WaitForSeconds(1F);
        
	}
	
	public void DissolveCube() {
		Camera.main.GetComponent<FastBloom>().intensity = 2.5f;
		
		renderer.material.SetFloat("_Amount", 0);
		
		fadeGlow = false;
		start = true;
	}
	
	void Update (){
		if (start == true) {
			timer += Time.deltaTime;
			
			renderer.material.SetFloat("_Amount", Mathf.Lerp(0, 1, timer / maxTime));
			
			// fadeGlow stops the half-second bloom tween from starting again on later frames.
			if (timer >= 1 && !fadeGlow) {
				fadeGlow = true;
				
				DG.Tweening.DOTween.To(x => Camera.main.GetComponent<FastBloom>().intensity = x, 2.5f, 0f, 0.5f);
			}
			
			if (timer >= maxTime) {
				// Resetting timer and start lets a later DissolveCube call replay the effect from
				// zero.
				timer = 0;
				start = false;
				GameObject.Find("Gameplay").transform.Find("GameplayManager").GetComponent<GameplayManager>().FinishedDissolve();
				this.gameObject.SetActive(false);
			}
		}
	}
}

using UnityEngine;
using TMPro;
using DG.Tweening;

/// <summary>
/// Counts down on screen once Init is called, spawns landing and blast effects, and passes its Damage to
/// the fight logic when destroyed.
/// </summary>
public class Grenade : MonoBehaviour {
	[SerializeField] float DetonationTime;
	[SerializeField] float Damage;
	[SerializeField] GameObject HitGroundParticle;
	[SerializeField] GameObject ExplodeParticle;

	FightManager fightManager;
	bool init = false;
	TextMeshProUGUI countDownText;

	// Start is called before the first frame update
	void Start () {
		
	}

	// Update is called once per frame
	void Update () {
		if (init) {
			DetonationTime -= Time.deltaTime;
			// The "##" format prints no digits for values that round to zero, so the label goes
			// blank in the last half second.
			countDownText.text = DetonationTime.ToString ("##");
		}
	}

	public void DestroyGrenade () {
		GameObject newParticle = Instantiate (ExplodeParticle);
		newParticle.transform.position = transform.position;
		// The blast effect removes itself after 2.3 seconds, so it outlives the grenade.
		Destroy (newParticle, 2.3f);

		// Damage is reported before the object is destroyed, while this component still holds its
		// reference.
		fightManager.GrenadeExploded (Damage);
		init = false;
		Destroy (gameObject);
	}

	public void Init (FightManager fm, TextMeshProUGUI countDown) {
		fightManager = fm;
		countDownText = countDown;
		init = true;
	}

	public void PlayGrenadeHitGroundParticle () {
		AudioController.Play ("sfx_grenade_landing");

		GameObject newParticle = Instantiate (HitGroundParticle);
		newParticle.transform.position = transform.position;
		Destroy (newParticle, 2f);
	}
}

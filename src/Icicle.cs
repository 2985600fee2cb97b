using UnityEngine;
using DG.Tweening;

/// <summary>
/// Each hit raises blend shape 0; when FallAmount reaches zero the icicle drops, damages, and
/// destroys itself.
/// </summary>
public class Icicle : MonoBehaviour {

	[SerializeField]
	private int id;
	[SerializeField]
	private float damage;
	[SerializeField]
	private int FallAmount;
	[SerializeField]
	private GameObject IcicleHitParticle;

	private FightManager fightManager;
	private SkinnedMeshRenderer smr;
	private int maxFallAmount;

	// Use this for initialization
	void Start () {
		smr = GetComponent<SkinnedMeshRenderer>();
		// Keeps the starting count so the blend shape can show the fraction already broken.
		maxFallAmount = FallAmount;
	}
	
	// Update is called once per frame
	void Update () {
	}

	public void BreakIcicle(FightManager fm, int amount) {
		DOTween.To(() => renderer.material.color, x => renderer.material.color = x, new Color(1.0f, 0.0f, 0.0f, 1.0f), 0.5f).SetLoops(2, LoopType.Yoyo);
		fightManager = fm;
		FallAmount-=amount;
		// Example: 3 of 4 left gives weight 100 - 75 = 25.
		smr.SetBlendShapeWeight(0, 100- (((float)FallAmount / (float)maxFallAmount) * 100));
		// Only the hit that brings the count to zero or below starts the drop; later hits during
		// the drop start no other.
		if(FallAmount <= 0 && FallAmount + amount > 0) {
			transform.DOMoveY(0.0f, 1.0f, false).SetEase(Ease.InExpo).OnComplete(FinishedIcicleDrop);
			if(id == 3) {
				fightManager.StartDoingIcicleSlowmo();
			}
		}
	}

	private void FinishedIcicleDrop() {
		// Overshoot becomes a positive excess; 4 remaining hit by 6 gives 2.
		FallAmount = Mathf.Abs(FallAmount);
		fightManager.DroppedIcicle(id, damage, FallAmount);
		GameObject iceParticle = Instantiate(IcicleHitParticle);
		iceParticle.transform.position = transform.position;
		Destroy(iceParticle, 1.0f);
		Destroy(gameObject);
	}
}

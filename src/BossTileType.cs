using UnityEngine;

/// <summary>
/// The kind of a boss level's boss pieces; it also carries the boss fight's own settings.
/// </summary>
public class BossTileType : TileType
{
	/// <summary>
	/// What matching the boss pieces does. NoDamage comes first, so a level without a boss (the
	/// default value) is neither OpenHelmet nor Escape.
	/// </summary>
	public enum BossType
	{
		NoDamage,
		Escape,
		Defuse,
		ChargeAttack,
		CloseDoor,
		Unlock,
		ShowWeakspot,
		OpenHelmet,
		BearHug,
		Missiles
	}

	public BossType BossFightType;

	// Seconds: the boss ability's countdown, weak-spot window or explosion delay.
	public float BossSpecialAbilityTime;

	public float BossSpecialAbilityDamage;

	// A fraction from 0 to 1, compared with Random.value.
	public float BossSpecialAbilityActivationPercentage;

	// Seconds that must pass between two boss specials.
	public float BossSpecialAbilityWaitTime;

	// The boss object the fight creates: a grenade, missile, door or similar.
	public GameObject BossProp;
}

/*
 * Inspector-filled data describing one enemy: type, gameplay prefab, score and Zemulak rewards,
 * bounty image and combat tuning. Power, AttackRate and SpecialTileSpawnPercentage start as
 * two-element arrays. Nothing here ties the lengths of the three weakness arrays together.
 */
using UnityEngine;

public class Enemy : MonoBehaviour{

	public enum EnemyType
	{
		Triceraton,
		IceDragon,
		Vreen,
		Zombie,
		AlienC,
		Dregg,
		SalCommander,
        Armaggon
	}

	public string EnemyName;
	public EnemyType Type;
	public GameObject GameplayPrefab;
	
	public float[] Power = new float[2];
	public float[] AttackRate = new float[2];
	public float Shield;
    public GameObject SpecialTile;
    public int SpecialTileSpawnInitiate;
    public int[] SpecialTileSpawnPercentage = new int[2];
	public ElementTypes.Elements[] WeaknessElement;
	public float[] ElementDamagePercentage;
	public float[] ElementSpecialPercentage;

    public int DefeatScore;

    public int DefeatZemulaks;
    public bool UseBoardInteraction;
    public Sprite BountyImage;

	void Start()
	{ }

	void Update()
	{ }
}

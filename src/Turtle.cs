/*
 * Inspector data for a playable turtle: name, prefab, current punch, kick, combo, weapon and
 * shield levels, weapon and special tiles, element visuals, icon and power tables.
 */
using UnityEngine;

public class Turtle : MonoBehaviour {

	public string TurtleName;
	public GameObject GameplayPrefab;

	public int currentPunchLevel;
	public int currentKickLevel;
	public int currentComboLevel;
	public int currentWeaponLevel;
	public Tile WeaponTile;
	public int currentShieldLevel;
	public Tile SpecialTile;

	public ElementTypes.Elements Element;
	public GameObject ElementParticle;
	public Sprite InGameIcon;

	/// <summary>
	/// Each power table starts with 100 entries.
	/// </summary>
	public float[] PunchPowerPerLevel	= new float[100];
	public float[] KickPowerPerLevel	= new float[100];
	public float[] ComboPowerPerLevel	= new float[100];
	public float[] WeaponPowerPerLevel	= new float[100];
	public float[] ShieldPerLevel 		= new float[100];
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

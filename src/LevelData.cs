/*
 * Inspector-set description of one level: its number, boss flag, enemies, tiles with spawn
 * percentages, support-character settings, board layout, zones and docking, environment, tile
 * entry sides, cutscenes and position overrides. It has no logic of its own.
 */
using UnityEngine;
using System.Xml.Serialization; 

public class LevelData : MonoBehaviour {
	//this is in charge of all data about the level.
	public int LevelNumber;
	
	public bool BossLevel;

	public Tile[] BossTile;

	public enum EnemyEnum{
		Boss_Vreen, Easy_Varanon, Med_Varanon, Strong_Varanon,
		Boss_Captain_Zombie,Easy_Zombie, Horde_Zombie, Med_Zombie, Strong_Zombie,
		Boss_King, Boss_Sal_Commander,
		Easy_Dragon, Medium_Dragon, Strong_Dragon,
		Boss_Mozar,
		Easy_Triceraton, Medium_Triceraton, Strong_Triceraton,
		Boss_Armaggon,
		Boss_Dreggs,
		Easy_Robug, Medium_Robug, Strong_Robug
	}
	public EnemyEnum[] Enemies = new EnemyEnum[1];

	public Tile[] Tiles = new Tile[1];
	/// <summary>
	/// Starts with one slot, like Enemies and Tiles; the inspector sets the real length.
	/// </summary>
	public float[] NewTileSpawnPercentage = new float[1];
	public float NewSupportCharactersSpawnPercentage = 0.0f;
	public bool UsesSupportCharacters = true;
	public BoardLayout boardLayout;

	public BoardZoneList boardZone;
	public BoardDocking boardDocking;
	public enum Environments{
		TriceratonDestroyer,
		MoonOfThalos,
		Varanon,
		Zavoori,
		ZombieShip_Horde,
		MoonOfThalos_IceKing,
		NULL
	}
	public Environments Environment;
	/// <summary>
	/// Flags for the sides new tiles enter from; all start false.
	/// </summary>
	public bool TilesFromTop = false;
	public bool TilesFromLeft = false;
	public bool TilesFromRight = false;
	public bool TilesFromBottom = false;

	public GameObject StartCutscene;
	public GameObject EndCutscene;

	public float maxPlayerPositionOverride;
	public float maxEnemyPositionOverride;

	public BoardInteraction boardInteraction;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

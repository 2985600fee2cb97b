using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization; 

/// <summary>
/// Board docking layout data; its parallel lists share one index per board space.
/// </summary>
public class BoardDocking : MonoBehaviour
{
	public enum BoardDockingType{
		Punch,
		Kick,
		Weapon,
		Support,
		Health,
		Block,
		Zemulaks,
		NULL
	}
	
	public List<bool> FilledSpace;
	public List<int> SpaceType;
	public List<BoardDockingType> boardDockingType;

	public List<float> BoardDockingScore;

	public List<GameObject> NextTiles;
	public List<int> NextTilesIndex;
	public List<bool> NextTilesIsCol;
	public List<int> NextTilesRowColIndex;
	//Background Scroll Layout
	public Vector2 scrollPos;
	public Vector2 scrollPos2;

 	//Docking Tiles
 	public List<int> SetDockIndicies;
	public List<string> SetDockMovingIndicies;
 	//This is used to map the values to the appropriate surrounding tiles for movement restriction on the moving tiles.
 		//Key : SetDockMovingIndicies index, Value : BoardIndex they are moving toward.
	public SerializableDictionaryOfIntString SetDockMovingIndiciesMap;
 	/// <summary>
 	/// Key is a string; value wraps a list of ints, because Unity cannot serialize nested generic
 	/// lists.
 	/// </summary>
 	public SerializableDictionaryOfStringListInt SetDockMovingPathCount;
}

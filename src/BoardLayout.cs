using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;

// Holds layout of a given board

public class BoardLayout : MonoBehaviour {

	/// <summary>
	/// Public fields are serialized by Unity, so the layout is saved with the object.
	/// </summary>
	public List<bool > FilledSpace;
	public List<int > SpaceType;
    public List<int > NextTiles;
    public Vector2 scrollPos;

}

/*
 * Holds the board zones and a CurrentZoneLayout number as component data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization; 

public class BoardZoneList : MonoBehaviour {
	public List<BoardZone> BoardZones;
	public int CurrentZoneLayout;
}

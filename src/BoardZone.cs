/*
 * Serializable data for one board zone: lists of fill flags, space types, zone kinds and
 * multipliers, filled-space indices, a show flag and a lifetime.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization; 

[System.Serializable]
public class BoardZone{
	public bool ShowZone;
	public List<bool> FilledSpace = new List<bool>();
	public List<int> SpaceType = new List<int>();
	public List<BoardZoneType> boardZoneType = new List<BoardZoneType>();
	public List<float> BoardZoneMultiplier = new List<float>();

	public List<int> FilledSpaceIndicies = new List<int>();

	public float LifeTime = 5.0f;

	public enum BoardZoneType{
		Damage,
		Health,
		Block,
		Zemulaks,
		Wild,
		NULL
	}
}

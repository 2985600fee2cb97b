using UnityEngine;

/// <summary>
/// One cell of a bonus zone on a ZoneBoard slot, added by MatchManager. Pieces matched on it
/// count with the zone's Multiplier when their kind fits ZoneType. MatchManager removes the cell
/// when the zone layout changes, so lifeTime is not kept.
/// </summary>
public class TileZone : MonoBehaviour
{
	public BoardZone.BoardZoneType ZoneType;

	public float Multiplier;

	public void UpdateTileZone(BoardZone.BoardZoneType type, float multiplier, float lifeTime)
	{
		ZoneType = type;
		Multiplier = multiplier;
	}
}

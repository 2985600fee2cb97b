using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A dock on a ZoneBoard slot, added by MatchManager. A piece of the dock's kind that lands on it
/// is taken in and pays Multiplier. A moving dock steps along its path of slots, one slot per
/// refill, and starts over at the end.
/// </summary>
public class TileDock : MonoBehaviour
{
	public BoardDocking.BoardDockingType DockType;

	public float Multiplier;

	// A permanent dock stays after taking a piece; the others are removed.
	public bool IsPermanent;

	// Empty for a static dock. The dock starts on the first slot.
	private List<Transform> path;

	private int pathIndex;

	public void UpdateTileDock(float score, bool isPermanent, List<Transform> pathSlots, BoardDocking.BoardDockingType type, Sprite tileImage)
	{
		Multiplier = score;
		IsPermanent = isPermanent;
		path = pathSlots;
		DockType = type;
		GetComponent<SpriteRenderer>().sprite = tileImage;
	}

	/// <summary>
	/// The colour the dock is drawn in, for the particle shown when it takes a piece.
	/// </summary>
	public Color GetColor()
	{
		return GetComponent<SpriteRenderer>().color;
	}

	public void MoveToNextPosition()
	{
		pathIndex = (pathIndex + 1) % path.Count;
		transform.parent = path[pathIndex];
		transform.localPosition = Vector3.zero;
	}
}

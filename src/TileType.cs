using UnityEngine;

/// <summary>
/// The kind of a board piece: one data object shared by every piece of that kind. Tile.TileType
/// holds a reference to it, SwapTile copies the reference, and kinds are compared by reference.
/// A special kind's power is what ActivateTilePower does. A power that has to wait runs the wait
/// on the pressed piece (Tile.StartWaitForSpecialAbility), which calls FinishedWaitingForPower
/// when the time is up.
/// </summary>
public class TileType
{
	// True while a power that waits is running; Tile.PoolingTile clears it too.
	public bool tileActivated;

	/// <summary>
	/// tile is the pressed special piece, selectedTile the piece the power acts on (null when the
	/// power fires on a press). Plain kinds have no power.
	/// </summary>
	public virtual void ActivateTilePower(Tile tile, MatchManager mm, Tile selectedTile)
	{
	}

	public virtual void FinishedWaitingForPower()
	{
	}
}

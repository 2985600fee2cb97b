using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Leo's special, fired on a press: the pieces of the board's most common kind change places
/// with the pieces next to the special and are highlighted; WaitTime seconds later the special
/// itself becomes a piece of that kind, in place, so they form one group.
/// </summary>
public class GravitronTileType : TileType
{
	public float WaitTime = 0.5f;

	private Tile activatedTile;
	private MatchManager matchManager;
	private int largestID;

	public override void ActivateTilePower(Tile tile, MatchManager mm, Tile selectedTile)
	{
		if (tileActivated)
		{
			return;
		}
		tileActivated = true;
		activatedTile = tile;
		matchManager = mm;

		largestID = mm.GetIndexOfLargestTileType();
		List<Tile> farTiles = mm.GetTilesByID(largestID);
		// Afterwards farTiles holds only the pieces of that kind the search did not reach, and
		// nearTiles the other pieces around the special, nearest first.
		List<Tile> nearTiles = mm.GetTilesToSwap(tile, largestID, farTiles);
		for (int i = 0; i < farTiles.Count && i < nearTiles.Count; i++)
		{
			Transform farSlot = farTiles[i].transform.parent;
			farTiles[i].transform.parent = nearTiles[i].transform.parent;
			farTiles[i].transform.localPosition = Vector3.zero;
			nearTiles[i].transform.parent = farSlot;
			nearTiles[i].transform.localPosition = Vector3.zero;
		}
		mm.UpdateAllTileNeighbors();

		foreach (Tile t in mm.GetTilesByID(largestID))
		{
			mm.HighlightTile(t);
		}
		tile.StartWaitForSpecialAbility(WaitTime);
	}

	public override void FinishedWaitingForPower()
	{
		// The new piece is a copy of one of that kind still on the board.
		List<Tile> tiles = matchManager.GetTilesByID(largestID);
		if (tiles.Count > 0)
		{
			matchManager.DestroySpecialTile(activatedTile, tiles[0].gameObject);
		}
		tileActivated = false;
	}
}

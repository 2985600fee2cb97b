using UnityEngine;

/// <summary>
/// Don's special, fired on a press: the first rows of the board turn into one random plain kind,
/// then the special is removed and its slot refilled.
/// </summary>
public class RowChangerTileType : TileType
{
	public GameObject ActivationParticle;

	public override void ActivateTilePower(Tile tile, MatchManager mm, Tile selectedTile)
	{
		mm.ActivateRowChanger(ActivationParticle);
		mm.DestroySpecialTile(tile);
	}
}

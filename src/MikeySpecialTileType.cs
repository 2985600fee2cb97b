using UnityEngine;

/// <summary>
/// Mikey's special, fired on a press: for ActivationTime seconds every piece but boss pieces and
/// blockers becomes one random kind out of Tiles. The pressed special keeps that kind afterwards.
/// </summary>
public class MikeySpecialTileType : TileType
{
	// Template pieces by id: Tiles[k] must be the piece whose id is k.
	public Tile[] Tiles;

	public int ActivationTime;

	public GameObject ActivationParticle;

	public override void ActivateTilePower(Tile tile, MatchManager mm, Tile selectedTile)
	{
		mm.ActivateMikeySpecial(Tiles, ActivationTime, tile, ActivationParticle);
	}
}

using UnityEngine;

/// <summary>
/// Raph's special. It starts a chain like a matchable piece, with all its neighbours highlighted;
/// dragging onto one of them fires it: every piece of that neighbour's kind joins the special in
/// one match.
/// </summary>
public class TurboBlasterTileType : TileType
{
	public GameObject ActivationParticle;

	public override void ActivateTilePower(Tile tile, MatchManager mm, Tile selectedTile)
	{
		mm.ActivateTurboBlasterTile(tile, selectedTile);
	}
}

/// <summary>
/// A scripted piece meant for a dock (BoardDocking.NextTiles); its TileName prefix "DockTile"
/// gives it id 17, which a Zemulaks dock takes.
/// </summary>
public class DockTile : Tile
{
}

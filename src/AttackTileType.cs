/// <summary>
/// The kind of a hero's weapon piece; AttackPower scales the damage of a support chain.
/// </summary>
public class AttackTileType : TileType
{
	public float AttackPower;
}

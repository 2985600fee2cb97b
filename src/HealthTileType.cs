/// <summary>
/// The kind of the health piece; each matched piece heals HealAmount percent of the shield.
/// </summary>
public class HealthTileType : TileType
{
	public float HealAmount;
}

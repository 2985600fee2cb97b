using UnityEngine;

/// <summary>
/// The support helper art on a support piece's "Helper" child, by turtle index (0 to 3): one
/// sprite per turtle in One, two in Two, three in Three.
/// </summary>
public class HelperTile : MonoBehaviour
{
	public Sprite[] One;

	public Sprite[] Two;

	public Sprite[] Three;
}

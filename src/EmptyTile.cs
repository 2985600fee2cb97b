using UnityEngine;
using DG.Tweening;

/// <summary>
/// The border art of a hole in the board. Its children (Top, Bottom, Left, Right and the four
/// corners) are the edge pieces MatchManager shows or hides.
/// </summary>
public class EmptyTile : MonoBehaviour
{
	// The short edge piece for a corner where two playable cells meet diagonally.
	public Sprite ShortPiece;

	/// <summary>
	/// Fades the shown edge pieces to half alpha while a big hit plays, as the pieces do.
	/// </summary>
	public void DeactivateForBigHit()
	{
		foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
		{
			DOTween.To(() => sr.color, x => sr.color = x, new Color(sr.color.r, sr.color.g, sr.color.b, 0.5f), 0.25f);
		}
	}

	public void FinishedBigHit()
	{
		foreach (SpriteRenderer sr in GetComponentsInChildren<SpriteRenderer>())
		{
			DOTween.To(() => sr.color, x => sr.color = x, new Color(sr.color.r, sr.color.g, sr.color.b, 1f), 0.5f);
		}
	}
}

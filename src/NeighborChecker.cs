using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// On each board slot, named "row_col" under its "Row_row" object. The neighbours are the other
/// slots of the board up to one row and one column away, diagonals included.
/// </summary>
public class NeighborChecker : MonoBehaviour
{
	public List<Transform> GetNeighbors()
	{
		List<Transform> neighbors = new List<Transform>();
		string[] rowCol = name.Split('_');
		int row = int.Parse(rowCol[0]);
		int col = int.Parse(rowCol[1]);
		Transform board = transform.parent.parent;
		for (int i = 0; i < board.childCount; i++)
		{
			Transform rowObject = board.GetChild(i);
			for (int j = 0; j < rowObject.childCount; j++)
			{
				Transform slot = rowObject.GetChild(j);
				if (slot != transform && slot.GetComponent<NeighborChecker>() != null)
				{
					string[] otherRowCol = slot.name.Split('_');
					if (Mathf.Abs(int.Parse(otherRowCol[0]) - row) <= 1 && Mathf.Abs(int.Parse(otherRowCol[1]) - col) <= 1)
					{
						neighbors.Add(slot);
					}
				}
			}
		}
		return neighbors;
	}
}

using UnityEngine;

/// <summary>
/// Makes every mesh here and below have bounds centered on the origin at five times the original
/// size.
/// </summary>
public class MeshBoundIncreaser : MonoBehaviour {

	// Use this for initialization
	void Start () {
		if (GetComponent<MeshFilter>() != null)
		{
			// Accessing .mesh makes a per-instance copy, so shared assets stay unchanged.
			Mesh mesh = GetComponent<MeshFilter>().mesh;
			// Centering on zero drops the original bounds center.
			mesh.bounds = new Bounds(Vector3.zero, mesh.bounds.size * 5);
		}
		
		if (transform.childCount > 0)
		{
			foreach (MeshFilter filter in GetComponentsInChildren<MeshFilter>())
			{
				// The own mesh filter is in this list too and was done above.
				if (filter.gameObject == gameObject) continue;
				Mesh mesh = filter.mesh;
				mesh.bounds = new Bounds(Vector3.zero, mesh.bounds.size * 5);
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}

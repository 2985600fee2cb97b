using UnityEngine;

// Sample script showing how to download a prefab from a remote source and instantiate it in the scene.

public class RemotePackage : MonoBehaviour
{
	bool loaded = false;

	/// <summary>
	/// Package's URL.
	/// </summary>

	[PackageSelector]
	public string package = string.Empty;

	/// <summary>
	/// Load the game screen from the server.
	/// </summary>

	public void Load ()
	{
		if (!string.IsNullOrEmpty(package) && !loaded)
		{
			// This is set before the request, so repeated calls from Start and OnEnable send only
			// one.
			loaded = true;
			RemotePackageManager.Load(package).GetAndInstantiate(transform.parent, OnLoad);
		}
	}

	void Start () { Load(); }
	void OnEnable () { Load(); }

	void OnLoad (GameObject go)
	{
		// The loaded object takes this object's name and local pose, then this object is
		// destroyed.
		go.name = name;
		go.transform.localPosition = transform.localPosition;
		go.transform.localRotation = transform.localRotation;
		Destroy(gameObject);
	}
}

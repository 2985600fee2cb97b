using System.Collections;
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// Lists the contents of an asset bundle or package to the console log.
/// Use this when you want to find out what are the contents of a package.
/// </summary>

public class ListPackageContents : MonoBehaviour
{
	[PackageSelector]
	public string package;

	void Start ()
	{
		// The callback receives every object in the package and logs each one's name and runtime
		// type.
		RemotePackageManager.Load(package).GetAll<Object>(delegate(IEnumerable<Object> objs)
		{
			foreach (Object obj in objs)
				Debug.Log("Found asset: '" + obj.name + "' of type: " + obj.GetType().Name);
		});
	}
}

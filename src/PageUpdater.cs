/*
 * Keeps a local copy of a page in persistent storage and refreshes it from a remote URL.
 * UpdatePage first seeds the copy from streaming assets if none exists, then downloads
 * remoteURL/pageName over it. The outcome goes upward as OnPageUpdated(bool), true only when a
 * non-empty download was written.
 */
using UnityEngine;
using System.IO;
using System;
using System.Collections;

public class PageUpdater : MonoBehaviour {

	public string pageName;
	public string remoteURL;
	
	private string localPath;

	public string LocalPath {
		get {
			// Built once on first use from pageName; changing pageName afterwards does not change
			// it.
			if (string.IsNullOrEmpty(localPath)) {
				localPath = Application.persistentDataPath + "/" + pageName;
			}
			
			return localPath;
		}
	}

	IEnumerator RefreshPage() {
		WWW request = new WWW(remoteURL + "/" + pageName);

		yield return request;

		if (!string.IsNullOrEmpty(request.error)){			
			Debug.Log("Error loading URL: " + request.error);
			PageUpdated(false);
		}
		else if (!string.IsNullOrEmpty(request.text)) {
			try {
				// An empty body reports failure and leaves the old copy in place.
				File.WriteAllBytes(LocalPath, request.bytes);
				PageUpdated(true);
			}
			catch(Exception ex) {
				Debug.Log(ex.ToString());
				PageUpdated(false);
			}
		}
		else {
			PageUpdated(false);
		}
		request.Dispose();
	}

	void CopyDefaultPage() {
		if(!File.Exists(LocalPath)) {
			string path = Application.streamingAssetsPath + "/" + pageName;			
			// The web loader needs a URL: a plain file path (no scheme) is read as a file:// URL.
			if (!path.Contains("://")) {
				path = "file://" + path;
			}
			StartCoroutine("GetFile", path);			
		} else {
			StartCoroutine("RefreshPage");
		}
	}

	IEnumerator GetFile(string path) {
		WWW www = new WWW(path);

		yield return www;

		if (!string.IsNullOrEmpty(www.error)){			
			Debug.Log("File " + path + " could not be retreieved!");
		} else {
			try {
				Debug.Log("File " + path + " retrieved.");
				File.WriteAllBytes(LocalPath, www.bytes);
				if(File.Exists(LocalPath)) {
					Debug.Log("File written to " + LocalPath);
				} else {
					Debug.Log("File could not be written to " + LocalPath + "!");
				}
			} catch(Exception ex) {
				Debug.Log(ex.ToString());
			}
		}
		www.Dispose();

		// The refresh runs whether or not the seed copy succeeded.
		StartCoroutine("RefreshPage");
	}
	
	public void PageUpdated(bool success) {
		// DontRequireReceiver keeps this silent when no parent handles the message.
		SendMessageUpwards("OnPageUpdated", success, SendMessageOptions.DontRequireReceiver);
	}
	
	public void UpdatePage() {
		CopyDefaultPage();
	}
}

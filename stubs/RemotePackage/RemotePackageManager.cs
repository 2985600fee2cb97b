// Stand-in for the remote content package library (RemotePackageManager, [PackageSelector], namespace UnityRemotePackage).
// Packages are art and absent: a download (a load that reports its progress, of a package not downloaded yet) runs its
// progress from 0 to 1 over downloadSeconds of game time; every other load reports 0.5 and then 1 over the next two
// frames. A loaded package is stored as downloaded, as an empty file under the persistent data path's RemotePackages
// folder, so later runs with the same folder find it there; it hands over a blank GameObject named after it (or a copy
// of the content the host provided). Nothing fails unless the host fails a pending download (FailDownload).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityRemotePackage;
using Object = UnityEngine.Object;

/// <summary>Marks a string field that names a package.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class PackageSelectorAttribute : Attribute { }

public static class RemotePackageManager
{
    static readonly HashSet<string> loaded = new HashSet<string>();
    static readonly List<PackageRequest> pending = new List<PackageRequest>();
    static readonly Dictionary<string, GameObject> provided = new Dictionary<string, GameObject>();
    static RemotePackageRunner runner;

    /// <summary>Seconds of game time a download takes.</summary>
    public static float downloadSeconds = 6f;

    // A reset of the engine forgets every package and request.
    static RemotePackageManager()
    {
        EngineLoop.ResetDone += () =>
        {
            runner = null;
            provided.Clear();
            pending.Clear();
            loaded.Clear();
        };
    }

    /// <summary>Host API: the content a package holds, built by the host. It is kept as an asset (inactive, kept over scene
    /// loads); GetAndInstantiate then hands over an active copy of it in place of a blank object.</summary>
    public static void Provide(string packageName, GameObject content)
    {
        content.SetActive(false);
        Object.DontDestroyOnLoad(content);
        provided[packageName] = content;
    }

    internal static GameObject Provided(string packageName) => provided.TryGetValue(packageName, out GameObject go) && go ? go : null;

    public static PackageRequest Load(string packageName)
    {
        if (runner == null)
        {
            var go = new GameObject("[RemotePackageManager]");
            Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<RemotePackageRunner>();
        }
        Debug.Log("RemotePackageManager: load '" + packageName + "'");
        var request = new PackageRequest(packageName);
        pending.Add(request);
        return request;
    }

    /// <summary>Forgets the named package, or every package when the name is empty.</summary>
    public static void Unload(bool unloadAllLoadedObjects, string packageName)
    {
        if (string.IsNullOrEmpty(packageName)) loaded.Clear(); else loaded.Remove(packageName);
        Debug.Log("RemotePackageManager: unload " + (string.IsNullOrEmpty(packageName) ? "all packages" : "'" + packageName + "'") +
                  (unloadAllLoadedObjects ? " with their objects" : ""));
    }

    public static bool IsLoaded(string packageName) { return loaded.Contains(packageName); }

    public static bool CheckIfFileIsDownloaded(string packageName) { return File.Exists(StoredPath(packageName)); }

    static string StoredPath(string packageName) => Path.Combine(Application.persistentDataPath, "RemotePackages", packageName);

    /// <summary>Host API: the pending loads of the named package fail; their error callbacks run.</summary>
    public static void FailDownload(string packageName)
    {
        foreach (PackageRequest r in pending.FindAll(r => r.packageName == packageName)) { pending.Remove(r); r.Fail(); }
    }

    /// <summary>Drops every request that has not finished.</summary>
    public static void CancelDownload()
    {
        Debug.Log("RemotePackageManager: cancel download (" + pending.Count + " pending)");
        pending.Clear();
    }

    internal static void Update()
    {
        foreach (PackageRequest r in pending.ToArray())
        {
            if (!pending.Contains(r)) continue;
            if (r.Step())
            {
                pending.Remove(r);
                Directory.CreateDirectory(Path.GetDirectoryName(StoredPath(r.packageName)));
                File.WriteAllBytes(StoredPath(r.packageName), new byte[0]);
                loaded.Add(r.packageName);
                r.Deliver();
            }
        }
    }
}

namespace UnityRemotePackage
{
    /// <summary>A package being loaded; the callbacks given to it run once it is loaded.</summary>
    public class PackageRequest
    {
        internal readonly string packageName;
        readonly float started = Time.time;
        int frames;
        bool download;
        readonly List<Action<float, bool>> progress = new List<Action<float, bool>>();
        readonly List<Action> onLoaded = new List<Action>();
        readonly List<Action> onError = new List<Action>();

        internal PackageRequest(string packageName) { this.packageName = packageName; }

        GameObject Blank()
        {
            Debug.Log("RemotePackageManager: package '" + packageName + "' is absent; a blank object stands in");
            return new GameObject(packageName);
        }

        /// <summary>Puts a blank copy of the package's object under the parent (or at the root) and hands it over.</summary>
        public PackageRequest GetAndInstantiate(Transform parent, Action<GameObject> callback)
        {
            onLoaded.Add(() =>
            {
                GameObject content = RemotePackageManager.Provided(packageName);
                GameObject go = content != null ? Object.Instantiate(content) : Blank();
                if (parent != null) go.transform.SetParent(parent, false);
                go.SetActive(true);
                callback(go);
            });
            return this;
        }

        /// <summary>Hands over the package's object itself (the provided content, not a copy), an asset that outlives scene loads.</summary>
        public PackageRequest Get<T>(Action<T> callback) where T : Object
        {
            onLoaded.Add(() =>
            {
                GameObject go = RemotePackageManager.Provided(packageName) ?? Blank();
                Object.DontDestroyOnLoad(go);
                callback(go as T);
            });
            return this;
        }

        public PackageRequest GetAll<T>(Action<IEnumerable<T>> callback) where T : Object
        {
            onLoaded.Add(() =>
            {
                GameObject go = Blank();
                Object.DontDestroyOnLoad(go);
                callback(go is T t ? new[] { t } : new T[0]);
            });
            return this;
        }

        public PackageRequest OnDownloadProgress(Action<float, bool> callback) { progress.Add(callback); return this; }

        /// <summary>An absent package loads as a blank one; only the host's FailDownload runs these.</summary>
        public PackageRequest OnError(Action callback) { onError.Add(callback); return this; }

        // One step a frame; true when the package is loaded.
        internal bool Step()
        {
            if (++frames == 1) download = progress.Count > 0 && !RemotePackageManager.CheckIfFileIsDownloaded(packageName);
            float p = download ? Mathf.Min(1f, (Time.time - started) / RemotePackageManager.downloadSeconds) : frames >= 2 ? 1f : 0.5f;
            foreach (Action<float, bool> cb in progress) Call(() => cb(p, false));
            return p == 1f;
        }

        internal void Deliver()
        {
            Debug.Log("RemotePackageManager: '" + packageName + "' loaded");
            foreach (Action a in onLoaded) Call(a);
        }

        internal void Fail()
        {
            Debug.Log("RemotePackageManager: '" + packageName + "' failed");
            foreach (Action a in onError) Call(a);
        }

        static void Call(Action a)
        {
            try { a(); } catch (Exception e) { Debug.LogException(e); }
        }
    }

    internal sealed class RemotePackageRunner : MonoBehaviour
    {
        void Update() => RemotePackageManager.Update();
    }
}

// Stand-in for the audio toolkit (AudioController, AudioObject, AudioCategory, SingletonMonoBehaviour<T>): a silent device.
// It keeps category volumes and what is playing, logs each play and stop, and plays no sound. The clips are absent, so a
// sound lasts no time: it counts as playing until the device's next frame. Music plays until stopped. The category of a
// sound is read from its name, as the game names them: "vo_..." is "VO", music is "Music", everything else is "SFX".
using System.Collections.Generic;
using UnityEngine;

/// <summary>The one component of type T in the scene.</summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null) instance = FindObjectOfType<T>();
            return instance;
        }
    }
}

public class AudioCategory
{
    public float Volume = 1f;
}

/// <summary>One sound being played (silently).</summary>
public class AudioObject : MonoBehaviour
{
    public string audioID;
    public string category;
    public float pitch = 1f;
    public float clipLength;
    internal bool isMusic, paused;
    internal float endTime;
    internal int startFrame;

    public void FadeIn(float fadeInTime) => Debug.Log("AudioController: fade in '" + audioID + "' over " + fadeInTime + " s");
}

public class AudioController : SingletonMonoBehaviour<AudioController>
{
    readonly Dictionary<string, AudioCategory> categories = new Dictionary<string, AudioCategory>();
    readonly List<AudioObject> playing = new List<AudioObject>();
    AudioObject music;

    static AudioController Device
    {
        get
        {
            AudioController d = Instance;
            if (d != null) return d;
            // The game keeps its controllers under its persistent screen manager, so the device outlives scene loads too.
            var go = new GameObject("AudioController");
            DontDestroyOnLoad(go);
            return go.AddComponent<AudioController>();
        }
    }

    void Update()
    {
        foreach (AudioObject a in playing.ToArray())
            if (!a.isMusic && !a.paused && Time.frameCount > a.startFrame && Time.time >= a.endTime) End(a, null);
    }

    AudioObject Begin(string audioID, string category, float volume, float delay, bool isMusic)
    {
        var a = new GameObject(audioID).AddComponent<AudioObject>();
        a.transform.SetParent(transform, false);
        a.audioID = audioID;
        a.category = category;
        a.isMusic = isMusic;
        a.startFrame = Time.frameCount;
        a.endTime = Time.time + delay + a.clipLength;
        playing.Add(a);
        Debug.Log("AudioController: play '" + audioID + "' (" + category + ", volume " + volume * GetCategoryVolume(category) +
                  (delay > 0 ? ", delay " + delay + " s" : "") + ")");
        return a;
    }

    void End(AudioObject a, string why)
    {
        playing.Remove(a);
        if (music == a) music = null;
        if (why != null) Debug.Log("AudioController: stop '" + a.audioID + "'" + why);
        if (a) Destroy(a.gameObject);
    }

    static string CategoryOf(string audioID) => audioID.StartsWith("vo_") ? "VO" : "SFX";

    public static AudioObject Play(string audioID) => Play(audioID, 1f, 0f);
    public static AudioObject Play(string audioID, float volume, float delay) => Device.Begin(audioID, CategoryOf(audioID), volume, delay, false);

    /// <summary>Plays a music track in place of the current one.</summary>
    public static AudioObject PlayMusic(string audioID)
    {
        AudioController d = Device;
        if (d.music != null) d.End(d.music, "");
        return d.music = d.Begin(audioID, "Music", 1f, 0f, true);
    }

    public static bool IsPlaying(string audioID) => Device.playing.Exists(a => a.audioID == audioID);

    public static void Stop(string audioID)
    {
        AudioController d = Device;
        foreach (AudioObject a in d.playing.FindAll(a => a.audioID == audioID)) d.End(a, "");
    }

    public static void StopMusic(float fadeOut = 0f)
    {
        AudioController d = Device;
        if (d.music != null) d.End(d.music, fadeOut > 0 ? " (fade out " + fadeOut + " s)" : "");
    }

    public static void StopCategory(string categoryName, float fadeOut = 0f)
    {
        AudioController d = Device;
        Debug.Log("AudioController: stop category '" + categoryName + "'");
        foreach (AudioObject a in d.playing.FindAll(a => a.category == categoryName)) d.End(a, "");
    }

    public static void StopAll()
    {
        AudioController d = Device;
        Debug.Log("AudioController: stop all");
        foreach (AudioObject a in d.playing.ToArray()) d.End(a, "");
    }

    public static void PauseAll(float fadeOut)
    {
        Debug.Log("AudioController: pause all");
        foreach (AudioObject a in Device.playing) a.paused = true;
    }

    public static void UnpauseAll(float fadeIn)
    {
        Debug.Log("AudioController: unpause all");
        foreach (AudioObject a in Device.playing) a.paused = false;
    }

    public static void SetCategoryVolume(string name, float volume)
    {
        AudioController d = Device;
        if (!d.categories.TryGetValue(name, out AudioCategory c)) d.categories[name] = c = new AudioCategory();
        c.Volume = volume;
        Debug.Log("AudioController: category '" + name + "' volume " + volume);
    }

    public static float GetCategoryVolume(string name) => Device.categories.TryGetValue(name, out AudioCategory c) ? c.Volume : 1f;

    /// <summary>The category, or null when this controller has none of that name.</summary>
    public static AudioCategory GetCategory(string name) => Device.categories.TryGetValue(name, out AudioCategory c) ? c : null;
}

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

/// <summary>
/// The base of every test: the engine's state is shared, so each test starts from a reset frame loop, a fixed random
/// seed and a save folder of its own; tests run one at a time.
/// </summary>
[Collection("engine")]
public abstract class GameTest : IDisposable
{
    protected readonly string SaveFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        EngineLoop.Reset();
        UnityEngine.Random.InitState(7);
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", SaveFolder);
        Environment.SetEnvironmentVariable("SYSTEM_LANGUAGE", null);
        Environment.SetEnvironmentVariable("NET_HOST", "127.0.0.1:9");
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        try { Directory.Delete(SaveFolder, true); } catch (IOException) { }
    }

    protected string SaveText => File.ReadAllText(Path.Combine(SaveFolder, "Save.txt"));

    /// <summary>Builds the first scene as the start does and runs it for the given seconds.</summary>
    protected static void BootFirstScene(float seconds = 5f)
    {
        FirstScene.Build();
        EngineLoop.RunSeconds(seconds);
    }

    protected static bool Logged(string text) => UnityEngine.Debug.Lines.Any(l => l.Contains(text));

    protected static void Set(object target, string field, object value) => FirstScene.SetField(target, field, value);

    /// <summary>The object at the path under parent, made on the way where missing.</summary>
    protected static GameObject Node(GameObject parent, string path, bool active = true)
    {
        Transform t = parent.transform;
        foreach (string name in path.Split('/'))
        {
            Transform child = Enumerable.Range(0, t.childCount).Select(t.GetChild).FirstOrDefault(c => c.name == name);
            if (child == null)
            {
                child = new GameObject(name).transform;
                child.SetParent(t, false);
            }
            t = child;
        }
        t.gameObject.SetActive(active);
        return t.gameObject;
    }

    /// <summary>A cutscene prefab, kept outside the scene under an inactive holder as assets are: per panel its voice
    /// lines, each "speaker:line"; a panel fades and slides in over 0.5 s, then holds 1 s.</summary>
    protected static GameObject CutscenePrefab(string name, params string[][] panels)
    {
        var holder = new GameObject("Assets");
        holder.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(holder);
        var prefab = new GameObject(name);
        prefab.transform.SetParent(holder.transform, false);
        Cutscene cutscene = prefab.AddComponent<Cutscene>();
        Type transition = typeof(Cutscene).GetNestedType("Transition", BindingFlags.NonPublic);
        Array transitions = Array.CreateInstance(transition, panels.Length);
        for (int i = 0; i < panels.Length; i++)
        {
            Node(prefab, "Page" + i + "/Panel").AddComponent<UnityEngine.UI.Image>();
            object t = Activator.CreateInstance(transition);
            void Field(string field, object value) => transition.GetField(field).SetValue(t, value);
            Field("StartPosition", new Vector3(300, 0, 0));
            Field("StartScale", Vector3.one);
            Field("fadeIn", true);
            Field("transitionTime", 0.5f);
            Field("soundEffectCharacterNames", panels[i].Select(l => l.Split(':')[0]).ToArray());
            Field("soundEffectNames", panels[i].Select(l => l.Split(':')[1]).ToArray());
            Field("soundEffectDelays", new float[panels[i].Length]);
            transitions.SetValue(t, i);
        }
        Set(cutscene, "Transitions", transitions);
        Set(cutscene, "TimeBetweenPanels", 1f);
        return prefab;
    }
}

using System;
using System.IO;
using System.Linq;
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
}

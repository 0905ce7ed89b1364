using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty world and its own save folder.</summary>
public abstract class GameTest : IDisposable {
    protected readonly string dataPath;

    protected GameTest() {
        dataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dataPath);
        Environment.SetEnvironmentVariable("GAME_DATA_PATH", dataPath);
        Engine.Reset();
        GameManager.isShuttingDown = false;   // a new run of the program starts with its statics fresh
        InventoryManager.ResetMaps();         // the item maps hold the last run's assets (and their prefabs)
        InventoryManager.ResetEquippableWeapons();
        typeof(WaveSpawnerData).GetField("_waveSpawnerData", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);   // the wave data hold the last run's enemy prefabs
        foreach (System.Reflection.FieldInfo f in typeof(Layers).GetFields()) f.SetValue(null, Activator.CreateInstance(f.FieldType));   // layers 0 until read
    }

    public void Dispose() {
        Engine.Reset();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }
}

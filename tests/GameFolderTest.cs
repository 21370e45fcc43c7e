using System;
using System.IO;
using UnityEngine;
using Xunit;

// The host's state is static (Application, Input, the Harmony patches), so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays in a game folder of its own, and the game quits when the test ends.
/// </summary>
public abstract class GameFolderTest : IDisposable
{
    protected readonly string GameRoot = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

    protected GameFolderTest()
    {
        Application.dataPath = Path.Combine(GameRoot, "REPO_Data");
    }

    protected void WriteConfig(string guid, string setting)
    {
        Directory.CreateDirectory(Path.Combine(GameRoot, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(GameRoot, "BepInEx", "config", guid + ".cfg"), "[General]\n" + setting + "\n");
    }

    public void Dispose()
    {
        Application.Quit();
        if (Directory.Exists(GameRoot))
            Directory.Delete(GameRoot, true);
    }
}

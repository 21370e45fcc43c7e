/*
 * Checks the translation patcher's life cycle inside a test game folder. On start it copies
 * Game.tsv, HUD.tsv and Menu.tsv from the mod's folder into the game's Localizations folder, and
 * on quit it deletes them. The tests cover overwriting an older copy, a missing source, an install
 * that throws, the process-exit handler after quit, and the DeleteProtocol config switch.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TranslationPatcherTests : GameFolderTest
{
    private static readonly string[] Files = { "Game.tsv", "HUD.tsv", "Menu.tsv" };
    /// <summary>
    /// The source files sit beside the plugin assembly.
    /// </summary>
    private static readonly string ModFolder = Path.GetDirectoryName(typeof(RPKP_Translation_Patcher).Assembly.Location);

    private string Installed(string fileName) =>
        Path.Combine(GameRoot, "REPO_Data", "StreamingAssets", "Localizations", fileName);

    /// <summary>
    /// Adding the component runs the install, and each call makes a new plugin instance.
    /// </summary>
    private static RPKP_Translation_Patcher Start() => new GameObject().AddComponent<RPKP_Translation_Patcher>();

    [Fact]
    public void StartInstallsTheThreeFilesIntoANewFolder()
    {
        Start();

        foreach (string fileName in Files)
            Assert.Equal(File.ReadAllText(Path.Combine(ModFolder, fileName)), File.ReadAllText(Installed(fileName)));
    }

    [Fact]
    public void StartOverwritesAnOlderCopyAndSkipsAMissingSourceFile()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Installed("Game.tsv")));
        File.WriteAllText(Installed("Game.tsv"), "old");
        string hudSource = Path.Combine(ModFolder, "HUD.tsv");
        // Moves the HUD source aside so its copy is skipped; the finally block restores it even if
        // Start throws, so later tests still find it.
        File.Move(hudSource, hudSource + ".away");
        try
        {
            Start();
        }
        finally
        {
            File.Move(hudSource + ".away", hudSource);
        }

        Assert.Equal(File.ReadAllText(Path.Combine(ModFolder, "Game.tsv")), File.ReadAllText(Installed("Game.tsv")));
        // A missing source is skipped without stopping the rest, so Menu.tsv still installs.
        Assert.False(File.Exists(Installed("HUD.tsv")));
        Assert.True(File.Exists(Installed("Menu.tsv")));
    }

    [Fact]
    public void QuitRemovesTheFilesAndProcessExitDoesNothingMore()
    {
        RPKP_Translation_Patcher plugin = Start();
        Application.Quit();

        foreach (string fileName in Files)
            Assert.False(File.Exists(Installed(fileName)));

        File.WriteAllText(Installed("Game.tsv"), "kept");
        // Quit has already cleaned up, so the process-exit handler must not delete again, and a
        // file written since then survives.
        typeof(RPKP_Translation_Patcher).GetMethod("OnProcessExit", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(plugin, new object[] { null, EventArgs.Empty });
        Assert.True(File.Exists(Installed("Game.tsv")));
    }

    [Fact]
    public void QuitRemovesNothingWhenTheInstallThrew()
    {
        // A folder where HUD.tsv should go makes the copy throw after Game.tsv is installed.
        Directory.CreateDirectory(Installed("HUD.tsv"));
        // The failed copy leaves the plugin with nothing to remove on quit.
        Start();
        Application.Quit();

        Assert.True(File.Exists(Installed("Game.tsv")));
    }

    [Fact]
    public void DeleteProtocolFalseInTheConfigFileKeepsTheFiles()
    {
        Start();
        Application.Quit();
        string configPath = Path.Combine(GameRoot, "BepInEx", "config", "lanmetro.rpkp_translation_patcher.cfg");
        string config = File.ReadAllText(configPath);
        // The first start writes the config with deletion on by default.
        Assert.Contains("DeleteProtocol = True", config);

        // A lowercase false still turns deletion off for the next run.
        File.WriteAllText(configPath, config.Replace("DeleteProtocol = True", "DeleteProtocol = false"));
        Start();
        Application.Quit();

        foreach (string fileName in Files)
            Assert.True(File.Exists(Installed(fileName)));
    }
}

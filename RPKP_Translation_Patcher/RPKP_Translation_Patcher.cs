/*
 * Copies three TSV localization files from the plugin's own folder into the game's
 * StreamingAssets/Localizations folder at startup, and can delete them again when the game shuts
 * down. Awake binds a config flag and then runs the copy. The session counts as installed whenever
 * the copy returns without throwing, even if it logged a problem and copied nothing. Both the
 * Unity quit callback and the process-exit event lead into one cleanup method, which runs its
 * deletion at most once.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

/// <summary>
/// BepInEx loads this plugin under the given GUID, name and version, and calls Awake when the
/// plugin starts.
/// </summary>
[BepInPlugin("lanmetro.rpkp_translation_patcher", "RPKP_Translation_Patcher", "6.0.0")]
public class RPKP_Translation_Patcher : BaseUnityPlugin
{
    /// <summary>
    /// Defaults to true, which deletes the copied files on exit. When it is false, the files stay
    /// in the game folder after the game closes.
    /// </summary>
    private ConfigEntry<bool> cfg_DeleteProtocol;

    /// <summary>
    /// Each name is looked up in the plugin folder and in the destination folder, so the source and
    /// destination files always share the same name.
    /// </summary>
    private static readonly string[] TargetFiles =
    {
        "Game.tsv",
        "HUD.tsv",
        "Menu.tsv"
    };

    private bool _installedThisSession;
    private bool _cleanedUp;

    private void Awake()
    {
        cfg_DeleteProtocol = Config.Bind(
            "General",
            "DeleteProtocol",
            true,
            "true: 게임을 종료하면 설치한 번역 파일을 제거합니다.\n" +
            "false: 게임을 종료해도 번역 파일을 남깁니다. 이러면 스팀에서 게임을 실행해도 대부분이 한글로 나옵니다."
        );

        try
        {
            CopyLocalizationFiles();
            _installedThisSession = true;

            // The exit hook is added only after the copy succeeds. If the copy throws, no exit
            // hook is added.
            AppDomain.CurrentDomain.ProcessExit += OnProcessExit;
        }
        catch (Exception ex)
        {
            Logger.LogError($"RPKP_Translation_Patcher Error: {ex}");
        }
    }

    private void OnApplicationQuit()
    {
        Logger.LogInfo("[RPKP] OnApplicationQuit 감지됨.");
        CleanupOnExit();
    }

    private void OnProcessExit(object sender, EventArgs e)
    {
        Logger.LogInfo("[RPKP] AppDomain.ProcessExit 감지됨.");
        CleanupOnExit();
    }

    private void CleanupOnExit()
    {
        // Both exit paths may fire in one run. The first call does the work and later calls return
        // here.
        if (_cleanedUp || !_installedThisSession)
            return;

        // The flag is set before the config check, so a later call skips even the keep-files
        // message.
        _cleanedUp = true;

        if (!cfg_DeleteProtocol.Value)
        {
            Logger.LogInfo("DeleteProtocol이 false이므로 번역 파일을 남겨둡니다.");
            return;
        }

        try
        {
            DeleteLocalizationFiles();
        }
        catch (Exception ex)
        {
            Logger.LogError($"RPKP_Translation_Patcher 종료 정리 중 오류: {ex}");
        }
    }

    private void CopyLocalizationFiles()
    {
        string modAssemblyPath = Assembly.GetExecutingAssembly().Location;

        if (string.IsNullOrEmpty(modAssemblyPath))
        {
            Logger.LogError("어셈블리 위치를 가져올 수 없습니다.");
            return;
        }

        string modFolderPath = Path.GetDirectoryName(modAssemblyPath);
        if (string.IsNullOrEmpty(modFolderPath))
        {
            Logger.LogError("어셈블리 디렉토리를 가져올 수 없습니다.");
            return;
        }

        string dataPath = Application.dataPath;
        if (string.IsNullOrEmpty(dataPath))
        {
            Logger.LogError("Application.dataPath 가 비어 있습니다.");
            return;
        }

        // For example, if dataPath is X/REPO_Data, the root is X and the destination becomes
        // X/REPO_Data/StreamingAssets/Localizations.
        string gameRootPath = Path.GetDirectoryName(dataPath);
        if (string.IsNullOrEmpty(gameRootPath))
        {
            Logger.LogError("게임 루트를 찾을 수 없습니다.");
            return;
        }

        string destFolder = Path.Combine(
            gameRootPath,
            "REPO_Data",
            "StreamingAssets",
            "Localizations"
        );

        Directory.CreateDirectory(destFolder);

        foreach (string fileName in TargetFiles)
        {
            string sourcePath = Path.Combine(modFolderPath, fileName);
            string destPath = Path.Combine(destFolder, fileName);

            if (!File.Exists(sourcePath))
            {
                Logger.LogWarning("파일을 찾지 못했습니다: " + fileName);
                continue;
            }

            // Passing true overwrites any file already in the destination with the same name.
            File.Copy(sourcePath, destPath, true);
            Logger.LogInfo("설치 완료: " + fileName);
        }
    }

    private void DeleteLocalizationFiles()
    {
        string dataPath = Application.dataPath;
        if (string.IsNullOrEmpty(dataPath))
        {
            Logger.LogError("Application.dataPath 가 비어 있습니다.");
            return;
        }

        string gameRootPath = Path.GetDirectoryName(dataPath);
        if (string.IsNullOrEmpty(gameRootPath))
        {
            Logger.LogError("게임 루트를 찾을 수 없습니다.");
            return;
        }

        string destFolder = Path.Combine(
            gameRootPath,
            "REPO_Data",
            "StreamingAssets",
            "Localizations"
        );

        // The code deletes any file with a listed name, whether or not this session copied it. If
        // File.Delete throws, the loop stops there and CleanupOnExit logs the error.
        foreach (string fileName in TargetFiles)
        {
            string destPath = Path.Combine(destFolder, fileName);

            if (!File.Exists(destPath))
            {
                Logger.LogInfo("제거할 파일이 없습니다: " + fileName);
                continue;
            }

            File.Delete(destPath);
            Logger.LogInfo("제거 완료: " + fileName);
        }
    }
}

// The start: does the engine's part for a run of the game and no more. It sets the engine stand-in up (a data folder
// under the temp folder, a fixed frame time), builds in code what the first scene holds (FirstScene.cs), steps the
// frame loop, starts the game as the title's new-game button would and prints what the game's code did (GameRun.cs).
// Nothing here stands in for a class of the game.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    /// <summary>The scene the run starts in: the objects FirstScene.Build creates.</summary>
    public const string FirstSceneName = "Game";

    static int Main(string[] args)
    {
        // The data folder outlives the run, so a second run finds the save slot the first made.
        string dataFolder = Environment.GetEnvironmentVariable("HOST_DATA_PATH")
            ?? Path.Combine(Path.GetTempPath(), "assembly-csharp-host");
        SetUpEngine(dataFolder);
        Console.WriteLine($"Data folder: {dataFolder}");

        SceneManager.RegisterScene(FirstSceneName, FirstScene.Build);
        SceneManager.RegisterScene(FirstScene.TitleSceneName, FirstScene.BuildTitle);
        SceneManager.LoadScene(FirstSceneName);
        return GameRun.Play();
    }

    /// <summary>
    /// The player's folders and clock. The game keeps its save slots in the user's documents folder
    /// (SaveData.CommonPath: Documents/Saved Games/...), so the run gets a home folder of its own inside the data folder.
    /// </summary>
    static void SetUpEngine(string dataFolder)
    {
        string home = Path.Combine(dataFolder, "home");
        Directory.CreateDirectory(Path.Combine(home, "Documents"));
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));

        Application.persistentDataPath = Path.Combine(dataFolder, "persistent");
        EngineLoop.FrameTime = 1f / 60f;
        Time.fixedDeltaTime = 0.02f;
    }
}

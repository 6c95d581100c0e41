using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts a scene through the start's builders, as a fresh run of the game would, and plays commands on it.
public static class Play
{
    /// <summary>
    /// The GameData and tutorial statics are set before Player.Start so the scene's builders read
    /// this test's values, not the last test's.
    /// </summary>
    public static void Start(int scene, string level = "HillVillage", GameData.DifficultyEnum difficulty = GameData.DifficultyEnum.Easy, int seed = 0)
    {
        GameData.LevelFile = level;
        GameData.Difficulty = difficulty;
        TutorialManager.InTutorial = false;
        TutorialManager.CurrentPage = 0;
        // a fresh run holds no prefabs of an earlier run: the ambient loops SoundEmitter keeps by name would be destroyed ones
        ((System.Collections.IDictionary)typeof(SoundEmitter).GetField("ambientDictionary_", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        Player.Start(scene, seed);
        // Cleared after the start so every test picks its own tools, whatever the scene set up.
        GameData.Instance.ClearTools();
        GameData.Instance.ClearSuggestion();
    }

    /// <summary>
    /// Lines run in order and their outputs are joined. With no lines the result is "".
    /// </summary>
    public static string Do(params string[] lines)
    {
        string output = "";
        foreach (string line in lines)
        {
            output += Player.Execute(line);
        }
        return output;
    }

    // the player's tap where the object stands
    public static string TapOn(Component target)
    {
        // Invariant keeps "." as the decimal separator in any culture, so 1.5 is sent as "1.5" and
        // never "1,5".
        return Do(FormattableString.Invariant($"tap {target.transform.position.x} {target.transform.position.y}"));
    }

    // the Debug.Log lines printed while running the commands
    public static List<string> Logged(params string[] lines)
    {
        List<string> logged = new List<string>();
        // The same delegate instance is needed to unsubscribe. The finally removes it even when a
        // command throws, so later tests don't write into this list.
        Action<string> listen = logged.Add;
        Debug.Logged += listen;
        try
        {
            Do(lines);
        }
        finally
        {
            Debug.Logged -= listen;
        }
        return logged;
    }

    // the scene index now loaded
    public static int Scene
    {
        get { return SceneManager.GetActiveScene().buildIndex; }
    }

    static string originalDataPath_;
    static string copy_;

    // a copy of the data folder for tests that save; RestoreData points back at the project's data
    public static string CopyData()
    {
        // Taken only on the first copy, so after several CopyData calls RestoreData still returns
        // to the project's path rather than to an earlier temp copy.
        if (originalDataPath_ == null)
        {
            originalDataPath_ = Application.dataPath;
        }
        string source = Path.Combine(Application.dataPath, "Resources");
        // A fresh folder per call. "N" formats the Guid as 32 hex digits without hyphens.
        string target = Path.Combine(Path.GetTempPath(), "volcano-" + Guid.NewGuid().ToString("N"), "Assets");
        foreach (string file in Directory.GetFiles(source, "*.json", SearchOption.AllDirectories))
        {
            // Only the .json files are copied, keeping their subfolders under Resources.
            string copy = Path.Combine(target, "Resources", Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        Application.dataPath = target;
        // The parent of Assets is the whole temp folder, which RestoreData deletes.
        copy_ = Path.GetDirectoryName(target);
        return target;
    }

    public static void RestoreData()
    {
        if (originalDataPath_ != null)
        {
            Application.dataPath = originalDataPath_;
        }
        if (copy_ != null && Directory.Exists(copy_))
        {
            Directory.Delete(copy_, true);
        }
        // Reset so a second RestoreData has nothing left to delete.
        copy_ = null;
    }
}

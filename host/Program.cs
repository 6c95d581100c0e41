using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: does what Unity does for the game's scripts. It builds a scene, runs the frames and passes
// the player's commands, one a line: wait, click, drag, tap, key, look, quit.
public static class Program
{
    public static int Main(string[] args)
    {
        Player.Start(args.Length > 0 ? int.Parse(args[0]) : 0, args.Length > 1 ? int.Parse(args[1]) : 0);
        string line;
        while (!Application.isQuitRequested && (line = Console.ReadLine()) != null)
        {
            string output = Player.Execute(line);
            if (output == null)
            {
                break;
            }
            Console.Write(output);
        }
        return 0;
    }
}

// The player's side: each command does what a player does in Unity, then lets the frames run.
public static class Player
{
    public static void Start(int scene, int seed)
    {
        Engine.Reset();
        UnityEngine.Random.InitState(seed);
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Engine.Frame();
    }

    // Runs one command; returns what it prints, or null on quit.
    public static string Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return "";
        }
        switch (words[0])
        {
            case "wait":
                Engine.Run(Number(words[1]));
                return "";
            case "click":
                return Click(line.Trim().Substring(6));
            case "drag":
                return Drag(words[1], Number(words[2]), Number(words[3]));
            case "tap":
                Tap(new Vector3(Number(words[1]), Number(words[2])));
                return "";
            case "key":
                Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
                Engine.Frame();
                return "";
            case "look":
                return Look();
            case "quit":
                return null;
        }
        return "unknown command: " + words[0] + "\n";
    }

    static float Number(string word)
    {
        return float.Parse(word, CultureInfo.InvariantCulture);
    }

    static string Click(string name)
    {
        foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            if (button.name == name && button.gameObject.activeInHierarchy)
            {
                Engine.Frame(button.Click);
                Engine.Frame();
                return "";
            }
        }
        return "no button " + name + "\n";
    }

    static Vector3 ScreenPoint(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    static void Tap(Vector3 world)
    {
        Input.SetMousePosition(ScreenPoint(world));
        Input.PressMouse(0);
        Engine.Frame();
        Input.ReleaseMouse(0);
        Engine.Frame();
    }

    // takes the tool from its toolkit slot, moves to the world point and lets go
    static string Drag(string toolKey, float x, float y)
    {
        ToolkitScript toolkit = UnityEngine.Object.FindObjectOfType<ToolkitScript>();
        ToolkitScript.ToolParam slot = toolkit ? toolkit.ToolList.Find(t => t.ReleaseEvent == toolKey) : null;
        if (slot == null || !slot.DragAndDrop.gameObject.activeInHierarchy)
        {
            return "no tool " + toolKey + " in the toolkit\n";
        }
        Vector3 slotPoint = toolkit.CameraUI.WorldToScreenPoint(slot.DragAndDrop.transform.position);
        Input.SetMousePosition(slotPoint);
        Input.PressMouse(0);
        Engine.Frame(() => ExecuteEvents.PointerDown(slot.DragAndDrop.gameObject, slotPoint));
        Input.SetMousePosition(ScreenPoint(new Vector3(x, y)));
        Engine.Frame();
        Input.ReleaseMouse(0);
        Engine.Frame();
        return "";
    }

    // what the screen shows: every active Text, then the level's figures
    public static string Look()
    {
        StringBuilder sb = new StringBuilder();
        sb.Append("scene ").Append(SceneManager.GetActiveScene().buildIndex).Append('\n');
        foreach (Text text in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
            {
                sb.Append(text.name).Append(": ").Append(text.text.Replace("\n", " | ")).Append('\n');
            }
        }
        MainLevelScript level = MainLevelScript.Instance;
        if (level)
        {
            EndGameData data = EndGameData.Instance;
            sb.Append("state: ").Append(level.CurrentState)
                .Append(", time left: ").Append(DisasterController.Instance.CurrentTimeLeft.ToString("0", CultureInfo.InvariantCulture))
                .Append(", budget: ").Append(level.Budget)
                .Append(", population: ").Append(level.CurrentPopulation)
                .Append(", saved: ").Append(data.SavedVillagers)
                .Append(", dead: ").Append(level.LocalPopulation + level.FakePopulation - level.CurrentPopulation - data.SavedVillagers)
                .Append(", tools: ").Append(string.Join(" ", GameData.Instance.ToolStrings.FindAll(GameData.Instance.ToolExist)))
                .Append('\n');
        }
        return sb.ToString();
    }
}

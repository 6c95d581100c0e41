using System;
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// The start: does what Unity does for the game's scripts. It builds a scene, runs the frames and passes
// the player's commands, one a line: wait, click, drag, swipe, tap, type, key, look, quit.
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
            case "swipe":
                Swipe(ScreenPoint(new Vector3(Number(words[1]), Number(words[2]))), ScreenPoint(new Vector3(Number(words[3]), Number(words[4]))));
                return "";
            case "tap":
                Tap(new Vector3(Number(words[1]), Number(words[2])));
                return "";
            case "type":
                return Type(words[1], string.Join(" ", words, 2, words.Length - 2));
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

    // the first active UI element of that type and name
    static T Named<T>(string name) where T : Component
    {
        foreach (T element in UnityEngine.Object.FindObjectsOfType<T>())
        {
            if (element.name == name && element.gameObject.activeInHierarchy)
            {
                return element;
            }
        }
        return null;
    }

    static string Click(string name)
    {
        Button button = Named<Button>(name);
        if (button == null)
        {
            return "no button " + name + "\n";
        }
        Engine.Frame(button.Click);
        Engine.Frame();
        return "";
    }

    static Vector3 ScreenPoint(Vector3 world)
    {
        return Camera.main.WorldToScreenPoint(world);
    }

    // the UI element of type T under a screen point, as the EventSystem's raycast finds it: the last laid out of those
    // whose rect (its size in pixels, centred where its canvas's camera shows it) holds the point
    static T Under<T>(Vector3 screen) where T : class
    {
        T found = null;
        foreach (RectTransform rect in UnityEngine.Object.FindObjectsOfType<RectTransform>())
        {
            T target = rect.GetComponent<T>();
            if (target == null || (target is Behaviour behaviour && !behaviour.isActiveAndEnabled))
            {
                continue;
            }
            Transform t = rect;
            while (t != null && !t.GetComponent<Canvas>())
            {
                t = t.parent;
            }
            Camera cam = t != null ? t.GetComponent<Canvas>().worldCamera : null;
            Vector3 centre = cam ? cam.WorldToScreenPoint(rect.position) : rect.position + new Vector3(Screen.width / 2.0f, Screen.height / 2.0f);
            if (Mathf.Abs(screen.x - centre.x) <= rect.sizeDelta.x / 2.0f && Mathf.Abs(screen.y - centre.y) <= rect.sizeDelta.y / 2.0f)
            {
                found = target;
            }
        }
        return found;
    }

    // the pointer pressed at a screen point: the UI element under it gets the pointer-down
    static void Press(Vector3 screen)
    {
        IPointerDownHandler handler = Under<IPointerDownHandler>(screen);
        Input.SetMousePosition(screen);
        Input.PressMouse(0);
        Engine.Frame(() => ExecuteEvents.PointerDown((handler as Component)?.gameObject, screen));
    }

    static void Tap(Vector3 world)
    {
        Vector3 screen = ScreenPoint(world);
        Button button = Under<Button>(screen);
        Press(screen);
        Input.ReleaseMouse(0);
        Engine.Frame(button != null ? button.Click : null);
    }

    // presses at one screen point, moves the held pointer to another over a few frames and lets go
    static void Swipe(Vector3 from, Vector3 to, int frames = 4)
    {
        Press(from);
        for (int i = 1; i <= frames; ++i)
        {
            Input.SetMousePosition(Vector3.Lerp(from, to, (float)i / frames));
            Engine.Frame();
        }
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
        Swipe(toolkit.CameraUI.WorldToScreenPoint(slot.DragAndDrop.transform.position), ScreenPoint(new Vector3(x, y)), 1);
        return "";
    }

    // types the text into the InputField of that name
    static string Type(string name, string text)
    {
        InputField field = Named<InputField>(name);
        if (field == null)
        {
            return "no field " + name + "\n";
        }
        field.text = text;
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
        sb.Append("buttons:");
        foreach (Button button in UnityEngine.Object.FindObjectsOfType<Button>())
        {
            if (button.interactable && button.isActiveAndEnabled)
            {
                sb.Append(' ').Append(button.name);
            }
        }
        sb.Append('\n');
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

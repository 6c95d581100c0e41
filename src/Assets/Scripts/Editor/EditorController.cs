/*
 * Keeps the level filename and difficulty behind a static Instance and saves or loads the
 * path-node, prefab and disaster editors together under that filename. A load runs once at Start.
 */
using UnityEngine;

public class EditorController : MonoBehaviour
{
    public static EditorController Instance;
    public GameData.DifficultyEnum Difficulty;
    public string Filename = "TestLevel";

    private void Awake()
    {
        // Other scripts reach this controller through Instance; if there are several controllers,
        // the last one to run Awake replaces the earlier ones.
        Instance = this;
    }
    
    private void Start()
    {
        Load();
    }

    public void Save()
    {
        PathNodeEditorScript.Instance.Save(Filename);
        PrefabEditorScript.Instance.Save(Filename);
        DisasterEditor.Instance.Save(Filename);
    }

    public void Load()
    {
        PathNodeEditorScript.Instance.Load(Filename);
        PrefabEditorScript.Instance.Load(Filename);
        DisasterEditor.Instance.Load(Filename);
    }
}

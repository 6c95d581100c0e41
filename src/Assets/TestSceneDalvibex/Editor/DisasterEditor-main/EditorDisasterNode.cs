using UnityEngine;

//Level editor: a mudflow node, joined by the EditorMudflowSequence paths
public class EditorDisasterNode : MonoBehaviour
{
    public int ID;
}

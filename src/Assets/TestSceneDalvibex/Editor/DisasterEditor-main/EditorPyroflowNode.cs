using UnityEngine;

//Level editor: a pyroclastic flow node, joined by the EditorPyroflowSequence paths
public class EditorPyroflowNode : MonoBehaviour
{
    public int ID;
}

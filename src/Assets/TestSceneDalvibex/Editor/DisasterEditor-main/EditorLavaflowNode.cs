using UnityEngine;

//Level editor: a lava flow node, joined by the EditorLavaflowSequence paths
public class EditorLavaflowNode : MonoBehaviour
{
    public int ID;
}

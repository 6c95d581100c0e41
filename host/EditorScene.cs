using UnityEngine;

// Scene: Editor
public static class EditorScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Title);
    }
}

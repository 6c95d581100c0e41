using UnityEngine;

// Scene: Title
public static class TitleScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Title);
    }
}

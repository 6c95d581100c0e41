using UnityEngine;

// Scene: Level
public static class LevelScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Title);
    }
}

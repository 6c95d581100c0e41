using UnityEngine;

// Scene: Map
public static class MapScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Title);
    }
}

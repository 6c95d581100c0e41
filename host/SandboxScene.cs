using UnityEngine;

// Scene: Sandbox
public static class SandboxScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Title);
    }
}

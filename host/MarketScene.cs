using UnityEngine;

// Scene: Market
public static class MarketScene
{
    public static void Build()
    {
        Kit.BeginScene(GameManager.GameState.Title);
    }
}

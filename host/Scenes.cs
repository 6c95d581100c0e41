using UnityEngine;
using UnityEngine.SceneManagement;

// The build settings: each scene index with the builder that lays it out as its Unity scene holds it.
public static class Scenes
{
    public static void Register()
    {
        SceneManager.RegisterScene(0, "Title", TitleScene.Build);
        SceneManager.RegisterScene(1, "Map", MapScene.Build);
        SceneManager.RegisterScene(2, "Market", MarketScene.Build);
        SceneManager.RegisterScene(3, "Level", LevelScene.Build);
        SceneManager.RegisterScene(4, "Editor", EditorScene.Build);
        SceneManager.RegisterScene(5, "Sandbox", SandboxScene.Build);
    }
}

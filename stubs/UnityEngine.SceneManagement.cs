// Stand-in for Unity's scene loading, part of the Unity stand-in in UnityEngine.cs.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    // The example builds each loaded scene's objects here.
    public static Action<string> sceneLoaded;

    public static void LoadScene(string sceneName)
    {
        // Loads at once here; Unity completes LoadScene in the next frame.
        foreach (var g in Object.scene.Where(g => !g.kept).ToArray()) Object.Destroy(g);
        sceneLoaded?.Invoke(sceneName);
    }
}

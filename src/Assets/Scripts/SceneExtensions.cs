using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Access to a loaded scene's panel objects (MenuManager's window stack works on whole scenes).
/// </summary>
public static class SceneExtensions
{
    /// <summary>
    /// The first component T on the scene's root objects or their children, inactive ones included; null if none.
    /// </summary>
    public static T GetMonoBehaviour<T>(this Scene scene) where T : MonoBehaviour
    {
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            T component = root.GetComponentInChildren<T>(true);
            if (component != null)
            {
                return component;
            }
        }

        return null;
    }

    /// <summary>
    /// Activates or deactivates every root object of the scene.
    /// </summary>
    public static void SetActive(this Scene scene, bool active)
    {
        foreach (GameObject root in scene.GetRootGameObjects())
        {
            root.SetActive(active);
        }
    }
}

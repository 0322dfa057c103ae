/*
 * Keeps one shared Static object with the current scene's two managers, and offers the device id
 * and scene loading through Unity's SystemInfo and Application.
 */
using UnityEngine;

public class Static : MonoBehaviour
{
    public static Static instance;

    // The current scene's managers.
    public MonoBehaviour sManager;
    public MonoBehaviour uManager;

    public static string GetUniqueID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    public void LoadScene(SceneParam param)
    {
        Application.LoadLevel(param.sceneName);
    }
}

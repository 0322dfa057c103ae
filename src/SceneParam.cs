/// <summary>
/// Carries the scene name that Static.LoadScene passes to Application.LoadLevel.
/// </summary>
public class SceneParam
{
    public string sceneName;
}

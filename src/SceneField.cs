using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Holds a scene reference as a string name for the scene-loading calls. It converts implicitly to
/// that name.
/// </summary>
[System.Serializable]
public class SceneField
{
    [SerializeField]
    private Object m_SceneAsset;

    [SerializeField]
    private string m_SceneName = "";
    public string SceneName
    {
        get { return m_SceneName; }
    }

    // makes it work with the existing Unity methods (LoadLevel/LoadScene)
    public static implicit operator string(SceneField sceneField)
    {
        return sceneField.SceneName;
    }
}

/*
 * Loads the SceneField's named scene through its implicit string conversion.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneMenuManager : MonoBehaviour
{
    public SceneField m_desiredScene;

    public void GoToScene()
    {
        SceneManager.LoadScene(m_desiredScene);
    }
}

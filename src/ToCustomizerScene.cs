/*
 * Button handler that loads the scene set in m_customizerScene, replacing every open scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ToCustomizerScene : MonoBehaviour
{
    [SerializeField] private SceneField m_customizerScene;
    public void GoToCustomizerScene()
	{
		SceneManager.LoadScene(m_customizerScene, LoadSceneMode.Single);

    }
}

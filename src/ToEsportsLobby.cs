using UnityEngine;
using UnityEngine.SceneManagement;
using PlayFab;
using Photon.Pun;
using Photon.Realtime;

public class ToEsportsLobby : MonoBehaviour
{
	[SerializeField] private SceneField m_lobbyScene;

	/// <summary>
	/// Send player to Esports Lobby
	/// </summary>
	public void GoToLobbyScene()
	{
		// Replaces all loaded scenes with the lobby scene.
		SceneManager.LoadScene(m_lobbyScene, LoadSceneMode.Single);
	}
}

using UnityEngine;
using TMPro;

/**
  * Handles a user's experience in the lobby by allowing 
  * them to control which panels are active in the menu.
*/
public class LobbyPanelHandler : MonoBehaviour
{
    public GameObject joinPanelHolder;
    public GameObject gameplayHolder;
    public GameObject lobbyHolder;
    public GameObject esportsLobby;
    public GameObject spectatorHolder;

    /// <summary>
    /// Turns off the join-game panel, the spectator panel and the
    /// esports lobby, and displays the gameplay and lobby holders.
    /// </summary>
    public void SetInLobbyPanelActive()
	{
        // Both panel methods set all five holders, so the result does not depend on which panels
        // were shown before.
        joinPanelHolder.SetActive(false);
        gameplayHolder.SetActive(true);
        lobbyHolder.SetActive(true);
        spectatorHolder.SetActive(false);
        esportsLobby.SetActive(false);
    }

    /// <summary>
    /// Switches the esports lobby to inactive, and 
    /// the spectator lobby to active. 
    /// </summary>
    public void SetSpectatorPanelActive()
    {
        joinPanelHolder.SetActive(false);
        gameplayHolder.SetActive(false);
        lobbyHolder.SetActive(true);
        spectatorHolder.SetActive(true);
        esportsLobby.SetActive(false);
    }
}

/*
 * Each frame while in a room, it counts players whose custom property "remaining" is true and
 * writes that count to whichever of the two text fields are assigned. GetRemainingPlayers returns
 * the last count computed.
 */
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PlayersRemainingDisplay : MonoBehaviour
{
    public TMP_Text playersRemainingGameplayText;
    public TMP_Text playersRemainingSpectatorText;

    /// <summary>
    /// Stays -1 until the first frame spent in a room, and keeps the last count after leaving.
    /// </summary>
    int remainingPlayers = -1;

    void Update()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null)
        {
            Dictionary<int, Player> players = PhotonNetwork.CurrentRoom.Players;

            // Reset every frame so that only current room members are counted.
            remainingPlayers = 0;
            foreach (KeyValuePair<int, Player> player in players)
            {
                object playerRemainingStatus;

                // Players without the property count as not remaining.
                if (player.Value.CustomProperties.TryGetValue("remaining", out playerRemainingStatus))
                {
                    if ((bool)playerRemainingStatus)
                    {
                        remainingPlayers++;
                    }
                }
            }

            if (playersRemainingGameplayText)
            {
                playersRemainingGameplayText.SetText(remainingPlayers.ToString());
            }

            if (playersRemainingSpectatorText)
            {
                playersRemainingSpectatorText.SetText(remainingPlayers.ToString());
            }
        }

        
    }

    /// <summary>
    /// Returns the number of remaining players in the round.
    /// </summary>
    public int GetRemainingPlayers()
    {
        return remainingPlayers;
    }
}

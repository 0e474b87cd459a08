using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using System.Collections;
using TMPro;
using System;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/**
 * Lets a player into the lobby and into rooms, sets up and resets the match, 
 * and returns to the login screen if necessary.
 */
public class Launcher : MonoBehaviourPunCallbacks
{
    public CloudRegion cloudRegion;
    public GameObject rotCamera;
    /// <summary>
    /// Overwritten by Submit and QuickplaySubmit before connecting, so this default is only used
    /// when Connect runs without either of them.
    /// </summary>
    string _gameVersion = "1.0";

    public GameObject testPlayer;
    public bool testPlay;
    /// <summary>
    /// Room capacity sent to Photon is maxPlayersPerRoom + maxSpectatorsPerRoom cast to byte, so
    /// with the defaults 8 + 1 gives 9; the sum must stay within 0 to 255.
    /// </summary>
    public int maxPlayersPerRoom = 8;
    public int maxSpectatorsPerRoom = 1;
    public bool joinAsSpectator;
    int totalPlayers;
    int totalSpectators;

    public TMP_InputField classIDField;
    public TMP_Text joinErrorMessage;

    public enum CloudRegion
    {
        USEast,
        USWest,
        Europe,
        CanadaEast
    }
    /// <summary>
    /// Keys must cover every CloudRegion value; a missing entry leaves the fixed region in the
    /// Photon settings unchanged.
    /// </summary>
    public Dictionary<CloudRegion, string> cloudRegionTokens = new Dictionary<CloudRegion, string>()
    {
        {CloudRegion.USEast, "us"},
        {CloudRegion.USWest, "usw"},
        {CloudRegion.Europe, "eu"},
        {CloudRegion.CanadaEast, "cae"}
    };

    /// <summary>
    /// Sets the local counts for players/spectators to zero,
    /// turns off the joinAsSpectator mode,
    /// syncs the scene across all PhotonNetworking clients,
    /// and sets the CloudRegion to use when connecting.
    /// </summary>
    void Awake()
    {
        totalPlayers = 0;
        totalSpectators = 0;
        joinAsSpectator = false;
        PhotonNetwork.AutomaticallySyncScene = true;

        // TryGetValue overwrites this initial value on both hit and miss, so "us" is never what
        // gets applied.
        string cloudRegionToken = "us";
        if(cloudRegionTokens.TryGetValue(cloudRegion, out cloudRegionToken))
        {
            // Writes into the loaded PhotonServerSettings asset, so the region takes effect on the
            // next ConnectUsingSettings call.
            Resources.Load<ServerSettings>("PhotonServerSettings").AppSettings.FixedRegion = cloudRegionToken;
        }
    }

    /// <summary>
    /// Checks to see whether the user intends to join as a spectator or as a player.
    /// If connected to the PhotonNetwork, sets the custom properties for their local player,
    /// then joins a random, available room with the chosen type (player/spectator).
    /// (If that room doesn't exist, "OnJoinRandomFailed" is called to create the room)
    /// 
    /// If NOT connected to the PhotonNetwork, logs into network and again determines whether
    /// the user intends to join as a player or spectator, then joins/creates a room with their
    /// chosen type.
    /// </summary>
    public void Connect()
    {
        if (PhotonNetwork.IsConnected)
        {
            //join as spectator to the spectator slot
            if (joinAsSpectator)
            {
                // CountPeopleInRoom reads "IsSpectator" from every player, so the flag must be set
                // before joining or this client is counted as neither kind.
                Hashtable spectateProperty = new Hashtable() {
                    {"IsSpectator", true},
                    {"DisplayName", PersistentData.localPlayerData.username},
                };
                PhotonNetwork.LocalPlayer.SetCustomProperties(spectateProperty);

                // The key spelling must match the lobby property names declared in
                // OnJoinRandomFailed exactly, or random matchmaking never finds an existing room.
                Hashtable spectateRoomSelect = new Hashtable() { { "spectator_slots_availabile", true } };
                // The expected max players must equal the MaxPlayers used when creating rooms,
                // otherwise rooms made by other clients do not match.
                PhotonNetwork.JoinRandomRoom(spectateRoomSelect, (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom));
            }
            //join as player to the player slot
            else
            {
                Hashtable spectateProperty = new Hashtable() {
                    {"IsSpectator", false},
                    { "DisplayName", PersistentData.localPlayerData.username},
                };
                PhotonNetwork.LocalPlayer.SetCustomProperties(spectateProperty);

                Hashtable spectateRoomSelect = new Hashtable() { { "player_slots_availabile", true } };
                PhotonNetwork.JoinRandomRoom(spectateRoomSelect, (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom));
            }
        }
        else
        {
            // Only the not-yet-connected path sets the app version; clients with different
            // versions never see each other's rooms, which is how class codes separate matches.
            Resources.Load<ServerSettings>("PhotonServerSettings").AppSettings.AppVersion = _gameVersion;
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    /// <summary>
    /// Checks to see whether the user intends to join as a spectator or as a player.
    /// Sets the custom properties for their local player, then joins a random, 
    /// available room with the chosen type (player/spectator).
    /// (If that room doesn't exist, "OnJoinRandomFailed" is called to create the room)
    /// </summary>
    public override void OnConnectedToMaster()
    {
        Debug.Log("OnConnectedToMaster() was called by PUN");

        // Same join logic as the connected branch of Connect; both must be kept in step when the
        // property names or capacity change.
        if (joinAsSpectator)
        {   //join as spectator to the spectator slot
            Hashtable spectateProperty = new Hashtable() {
                    {"IsSpectator", true},
                    {"DisplayName", PersistentData.localPlayerData.username},
                };
            PhotonNetwork.LocalPlayer.SetCustomProperties(spectateProperty);

            Hashtable spectateRoomSelect = new Hashtable() { { "spectator_slots_availabile", true } };
            PhotonNetwork.JoinRandomRoom(spectateRoomSelect, (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom));
        }
        else
        {   //join as player
            Hashtable spectateProperty = new Hashtable() {
                    {"IsSpectator", false},
                    { "DisplayName", PersistentData.localPlayerData.username},
                };
            PhotonNetwork.LocalPlayer.SetCustomProperties(spectateProperty);

            Hashtable spectateRoomSelect = new Hashtable() { { "player_slots_availabile", true } };
            PhotonNetwork.JoinRandomRoom(spectateRoomSelect, (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom));
        }
    }

    /// <summary>
    /// Logs when a user is disconnected from the PhotonNetwork.
    /// </summary>
    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.LogWarningFormat("OnDisconnected() was called by PUN with reason {0}", cause);
    }

    /// <summary>
    /// If no open rooms of the desired type are present, this function is called to create
    /// a new room. It sets the custom properties of the room (it has player and spectator 
    /// slots still available), the maximum players and spectators allowed in the room, the 
    /// custom properties for players/variables for the rooms, and joins that room through
    /// PhotonNetwork.
    /// </summary>
    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        Debug.Log("OnJoinRandomFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom");
        RoomOptions opt = new RoomOptions();
        // Only properties listed here are visible to JoinRandomRoom filters; leaving a key out
        // makes matchmaking ignore it.
        opt.CustomRoomPropertiesForLobby = new string[] { "player_slots_availabile", "spectator_slots_availabile" };
        // A new room starts with both kinds of slot open, and the master client then corrects the
        // flags through UpdateRoomSlotProperties.
        opt.CustomRoomProperties = new Hashtable() { { "player_slots_availabile", true }, { "spectator_slots_availabile", true } };
        opt.MaxPlayers = (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom);
        // A null name makes Photon generate a unique room name.
        PhotonNetwork.CreateRoom(null, opt, null);
    }

    /// <summary>
    /// Prints where the client is, and when joining a room, creates either a test player,
    /// a networked player, or waits to spectate, depending on test mode and whether
    /// the user joins as a spectator.
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("Region: " + PhotonNetwork.CloudRegion);
        Debug.Log("OnJoinedRoom() called by PUN. Now this client is in a room.");

        if (testPlay && testPlayer != null)
        {
            // Test mode spawns a local-only object, so no networked player exists and
            // CountPeopleInRoom is skipped.
            Instantiate(testPlayer, new Vector3(0f, 200f, 0), Quaternion.identity);
            if (rotCamera) rotCamera.GetComponent<Rotate>().canRot = false;
        }
        else
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Debug.Log("isMaster");
            }
            if (!joinAsSpectator)
            {
                PhotonNetwork.Instantiate("player", new Vector3(0f, 200f, 0), Quaternion.identity);
                // Players send 7 updates per second and spectators 10; each value is set only when
                // this client joins a room.
                PhotonNetwork.SendRate = 7;

                if (rotCamera)
                {
                    rotCamera.GetComponent<Rotate>().canRot = false;
                }
            }
            else
            {
                //wait until players are loaded before spectating one
                StartCoroutine(SpectatePlayersAfterTheyLoad());
                PhotonNetwork.SendRate = 10;
            }
            //update the local and remote variables for room capacity
            CountPeopleInRoom();
        }
    }

    /// <summary>
    /// When someone joins the room, update the local and remote variables for room capacity.
    /// </summary>
    public override void OnPlayerEnteredRoom(Player other)
    {
        CountPeopleInRoom();
    }

    /// <summary>
    /// When someone leaves the room, update the local and remote variables for room capacity.
    /// </summary>
    public override void OnPlayerLeftRoom(Player other)
    {
        CountPeopleInRoom();
    }

    /// <summary>
    /// Sorts through the players in the PhotonNetwork room and counts how many
    /// are players, and how many spectators are in the room.
    /// 
    /// If the client is the host, call "UpdateRoomSlotProperties()".
    /// </summary>
    void CountPeopleInRoom()
    {
        // Counts are rebuilt from scratch on every join and leave. A player without the
        // "IsSpectator" property is counted in neither total.
        totalPlayers = 0;
        totalSpectators = 0;
        foreach (KeyValuePair<int, Player> player in PhotonNetwork.CurrentRoom.Players)
        {
            object isPlayerSpectator;
            if (player.Value.CustomProperties.TryGetValue("IsSpectator", out isPlayerSpectator))
            {
                // Assumes "IsSpectator" always holds a bool; any other type throws an
                // InvalidCastException.
                if ((bool)isPlayerSpectator)
                {
                    totalSpectators++;
                }
                else
                {
                    totalPlayers++;
                }
            }
        }

        // Only the master client writes the room slot flags, so each update has a single writer.
        if (PhotonNetwork.IsMasterClient)
        {
            UpdateRoomSlotProperties();
        }
    }

    /// <summary>
    /// Sets the remote Custom Room Properties for whether player and 
    /// spectator slots are still available in the room.
    /// </summary>
    void UpdateRoomSlotProperties()
    {
        // With 8 players and maxPlayersPerRoom 8, the player flag becomes false and random player
        // joins skip this room until someone leaves.
        Hashtable rmProp = new Hashtable()
        {
            { "player_slots_availabile", totalPlayers < maxPlayersPerRoom },
            { "spectator_slots_availabile", totalSpectators < maxSpectatorsPerRoom }
        };

        PhotonNetwork.CurrentRoom.SetCustomProperties(rmProp);
    }

    public LobbyPanelHandler handler;
    public float matchStartTime = -1;

    /// <summary>
    /// Submits the connection to the launch screen, using the class ID
    /// as the game version. The game version must match for two clients to join together.
    /// 
    /// Shows an error message and does nothing else if the class ID is shorter than 7 characters.
    /// Optionally connects as a player or a spectator, depending on user's choice.
    /// </summary>
    /// <param name="joinAsSpectator">Whether the user wants to join as a spectator</param>
    public void Submit(bool joinAsSpectator)
    {
        ToggleJoinAsSpectator(joinAsSpectator);
        // The class code is upper-cased into the app version, so codes that differ only by case
        // share the same rooms.
        _gameVersion = "ESPORTS " + classIDField.text.ToUpper();

        // The length check is on the raw field text, so whitespace counts toward the seven
        // characters.
        if (classIDField.text.Length < 7)
        {
            joinErrorMessage.gameObject.SetActive(true);
            return;
        }
        else
        {
            joinErrorMessage.gameObject.SetActive(false);

            Resources.Load<ServerSettings>("PhotonServerSettings").AppSettings.AppVersion = _gameVersion;

            //Connect the launcher to the network
            Connect();
            //Load up the next screen (either the lobby or the spectator screen)
            if (joinAsSpectator)
            {
                // Spectators get the lobby and spectator holders, players get the lobby and
                // gameplay holders.
                handler.SetSpectatorPanelActive();
            }
            else
            {
                handler.SetInLobbyPanelActive();
            }
        }
    }

    /// <summary>
    /// Submits the connection to the launch screen, using a game version
    /// for a quickplay match. The game version must match for two clients to join together.
    /// </summary>
    public void QuickplaySubmit()
    {
        _gameVersion = "ESPORTS Random Match";
        joinErrorMessage.gameObject.SetActive(false);

        Resources.Load<ServerSettings>("PhotonServerSettings").AppSettings.AppVersion = _gameVersion;

        //Connect the launcher to the network
        Connect();
        //Load up the lobby screen

        handler.SetInLobbyPanelActive();

    }

    /// <summary>
    /// Gets the value of the timer on when the match will start.
    /// Returns -1 if the match has not been set to start,
    /// or the number of seconds until the match starts when a timer is active.
    /// </summary>
    public float GetMatchStartTime()
    {
        return matchStartTime;
    }

    /// <summary>
    /// Has the master client load the next scene, when called.
    /// </summary>
    public void StartMatch()
    {
        if(PhotonNetwork.IsMasterClient)
        {
            // With AutomaticallySyncScene enabled in Awake, the other clients in the room load
            // this scene too.
            PhotonNetwork.LoadLevel("GameIsland");
        }
    }

    /// <summary>
    /// Reset the start timer through PhotonDebugger and RPC,
    /// sets the matchStartTime to -1 locally and on the other clients.
    /// </summary>
    public void ResetMatchStartTime()
    {
        matchStartTime = -1;
        PhotonDebugger.IncrementNumberOfMessages("match start time");
        // Buffered for the others, so clients that join later also receive the -1 reset.
        photonView.RPC("SetMatchStartTime", RpcTarget.OthersBuffered, -1f);
    }

    /// <summary>
    /// Set that the user is connecting as a spectator to _joinAsSpectator.
    /// </summary>
    /// <param name="_joinAsSpectator"> Is the user joining as a spectator? </param>
    public void ToggleJoinAsSpectator(bool _joinAsSpectator)
    {
        joinAsSpectator = _joinAsSpectator;
    }

    /// <summary>
    /// Returns the total number of players in the PhotonNetwork room.
    /// </summary>
    public int GetTotalPlayers()
    {
        return totalPlayers;
    }

    /// <summary>
    /// Returns the total number of spectators in the PhotonNetwork room.
    /// </summary>
    public int GetTotalSpectators()
    {
        return totalSpectators;
    }

    /// <summary>
    /// Waits until the players have loaded.
    /// </summary>
    IEnumerator SpectatePlayersAfterTheyLoad()
    {
        GameObject[] players = null;
        // Polls once per frame until a tagged player appears; it never times out if no player
        // spawns.
        while ((players = GameObject.FindGameObjectsWithTag("Player")).Length == 0)
        {
            yield return null;
        }
    }

    /// <summary>
    /// Starts the coroutine to disconnect from the room and
    /// PhotonNetwork.
    /// </summary>
    public void ReturnToLobby()
    {
        StartCoroutine(TotalDisconnect());
    }

    /// <summary>
    /// Disconnects from the room.
    /// Disconnects from PhotonNetwork.
    /// Waits for PhotonNetwork to disconnect, then loads the first scene
    /// and returns the user to the log-in screen.
    /// </summary>
    IEnumerator TotalDisconnect()
    {
        if (PhotonNetwork.InRoom)
        {
            // Leaving the room starts first so the disconnect below also ends the room session.
            PhotonNetwork.LeaveRoom();
        }

        PhotonNetwork.Disconnect();
        // Scene 0 loads only after the client reports disconnected, so any reconnect starts from a
        // clean state.
        while (PhotonNetwork.IsConnected == true)
        {
            Debug.Log("waiting");
            yield return null;
        }

        SceneManager.LoadScene(0);
    }
}

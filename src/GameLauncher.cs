/*
 * Joins a Photon room as a racer or a spectator and tracks when the match starts. A UI submit sets
 * joinAsSpectator, stores the entered code (or a fixed quickplay name) as the server settings'
 * AppVersion, and calls Connect. If the client is not yet connected, Connect starts a connection
 * and leaves the join to OnConnectedToMaster; otherwise it joins at once. The join tags the local
 * player with its role and asks for a random room whose lobby-visible slot flag for that role is
 * true, creating a room when none matches. OnJoinedRoom then fires a delegate that spawns a racer
 * or starts spectating, the master client republishes the slot flags on every join or leave, and
 * RPCs carry the countdown and match start times.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameLauncher : MonoBehaviourPunCallbacks
{
    [Header("Launch Settings")]
    [SerializeField]
    private CloudRegion m_cloudRegion;
    /// <summary>
    /// The code from an input field, upper-cased and suffixed, or the quickplay name; it is written
    /// to AppVersion before connecting.
    /// </summary>
    private string _lobbyID;
    [SerializeField]
    private GameObject m_playerPrefab;
    /// <summary>
    /// When set and a prefab is assigned, OnJoinedRoom only creates a local, non-networked player
    /// and skips the role delegates, the counting and the voting GUI.
    /// </summary>
    public bool testPlay;

    private void OnEnable()
    {
        // The base call registers this object for PUN callbacks; without it OnConnectedToMaster,
        // OnJoinedRoom and the other overrides would not run.
        base.OnEnable();

        // Paired with the removals in OnDisable, so re-enabling the component does not add the
        // handlers a second time.
        OnJoinAsPlayer += SpawnLocalPlayer;
        OnJoinAsSpectator += StartSpectating;
    }

    private void OnDisable()
    {
        base.OnDisable();

        OnJoinAsPlayer -= SpawnLocalPlayer;
        OnJoinAsSpectator -= StartSpectating;
    }

    public enum CloudRegion
    {
        USEast,
        USWest,
        Europe,
        CanadaEast
    }

    /// <summary>
    /// A region missing from this map leaves FixedRegion unchanged in Awake.
    /// </summary>
    public Dictionary<CloudRegion, string> cloudRegionTokens = new Dictionary<CloudRegion, string>()
    {
        { CloudRegion.USEast, "us" },
        { CloudRegion.USWest, "usw" },
        { CloudRegion.Europe, "eu" },
        { CloudRegion.CanadaEast, "cae" }
    };

    #region DEBUG

    [Header("Debug")]
    [SerializeField]
    private DebugChannelSO m_debugChannel;

    #endregion

    /// <summary>
    /// Room capacity for both the join and the create is maxPlayersPerRoom + maxSpectatorsPerRoom
    /// (8 + 1 = 9 by default), cast to byte, so the sum has to stay at 255 or below.
    /// </summary>
    public int maxPlayersPerRoom = 8;
    public int maxSpectatorsPerRoom = 1;

    /// <summary>
    /// Read by Connect, OnConnectedToMaster and OnJoinedRoom, so it has to be set through
    /// ToggleJoinAsSpectator before connecting.
    /// </summary>
    public bool joinAsSpectator = false;
    public SpectatorController spectatorController;

    /// <summary>
    /// Rebuilt from zero by CountPeopleInRoom; a player with no IsSpectator property is left out of
    /// both counts.
    /// </summary>
    public int totalPlayers = 0;
    public int totalSpectators = 0;

    public TMP_InputField classIDField;
    public TMP_InputField spectateIDField;
    public TMP_Text joinErrorMessage;

    public CanvasManagerScript m_canvasManager;
    public TrackManagerScript manager;
    public RacerLobbyUI racerLobbyUI;

    [SerializeField]
    private CountdownDisplay m_countdownDisplay;
    /// <summary>
    /// -1 means no start is scheduled; any other value is a PhotonNetwork.Time value received
    /// through the RPCs.
    /// </summary>
    [SerializeField]
    private float matchStartTime = -1;
    public float MatchStartTime
    {
        get { return matchStartTime; }
    }

    #region Delegates

    public delegate void OnAppStartAction();
    public delegate void OnJoinAsPlayerAction();
    public delegate void OnJoinAsSpectatorAction();
    public delegate void OnLeaveLobbyAction();
    public delegate void OnJoinFailedAction();

    /// <summary>
    /// OnAppStart fires in Start, the two join delegates fire from OnJoinedRoom, and OnJoinFailed
    /// fires when a submitted code is empty.
    /// </summary>
    public OnAppStartAction OnAppStart;
    public OnJoinAsPlayerAction OnJoinAsPlayer;
    public OnJoinAsSpectatorAction OnJoinAsSpectator;
    public OnLeaveLobbyAction OnLeaveLobby;
    public OnJoinFailedAction OnJoinFailed;

    #endregion

    private void Awake()
    {
        // References assigned in the inspector are kept; the scene search only fills fields that
        // were left empty.
        if(m_canvasManager == null)
        {
            m_canvasManager = FindObjectOfType<CanvasManagerScript>();
        }

        if(m_countdownDisplay == null)
        {
            m_countdownDisplay = FindObjectOfType<CountdownDisplay>();
        }

        PhotonNetwork.AutomaticallySyncScene = true;
        // The out parameter of TryGetValue overwrites this initial value, so only a mapped region
        // reaches FixedRegion.
        string regionToken = "us";
        if (cloudRegionTokens.TryGetValue(m_cloudRegion, out regionToken))
        {
            // Editing the loaded PhotonServerSettings asset pins the region that the next
            // ConnectUsingSettings call uses.
            ServerSettings settings = Resources.Load("PhotonServerSettings", typeof(ServerSettings)) as ServerSettings;
            settings.AppSettings.FixedRegion = regionToken;
        }
    }

    private void Start()
    {
        if(OnAppStart != null)
        {
            OnAppStart.Invoke();
        }
    }

    public void Connect()
    {
        // Not connected yet: connect now and let OnConnectedToMaster do the join once the master
        // server is reached.
        if (PhotonNetwork.IsConnected == false)
        {
            if(m_debugChannel)
            {
                m_debugChannel.Raise(this, "Connection failed because Photon is not currently connected. Try again!", DebugChannelSO.Severity.Log);
            }

            PhotonNetwork.ConnectUsingSettings();
        }
        else
        {
            // #Critical we need at first to join a room
            // we're going to do that only when we are connected to the server
            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, "Attempting to join as user " + PersistentData.localPlayerData.username + " as a " + ((joinAsSpectator) ? "spectator" : "player"), DebugChannelSO.Severity.Log);
            }

            // IsSpectator is the key that CountPeopleInRoom reads to split the counts, and
            // "remaining" is its inverse: true for racers and false for spectators.
            Hashtable setJoinType = new Hashtable();
            if (joinAsSpectator)
            {
                setJoinType.Add("IsSpectator", joinAsSpectator);
                setJoinType.Add("DisplayName", PersistentData.localPlayerData.username);
            }
            else
            {
                setJoinType.Add("IsSpectator", joinAsSpectator);
                setJoinType.Add("DisplayName", PersistentData.localPlayerData.username);
            }
            setJoinType.Add("remaining", !joinAsSpectator);
            PhotonNetwork.LocalPlayer.SetCustomProperties(setJoinType);

            // Matchmaking filter: only rooms whose lobby-listed slot flag for this role is true
            // are candidates; when none qualify, PUN calls OnJoinRandomFailed.
            Hashtable roomParameters = new Hashtable();
            if (joinAsSpectator)
            {
                roomParameters.Add("spectator_slots_availabile", true);
            }
            else
            {
                roomParameters.Add("player_slots_availabile", true);
            }

            // The expected max players must equal the MaxPlayers set in OnJoinRandomFailed, or
            // rooms created by this code would not match the filter.
            PhotonNetwork.JoinRandomRoom(roomParameters, (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom));
        }
    }

    public override void OnConnectedToMaster()
    {
        // #Critical: The first we try to do is to join a potential existing room.
        // If there is, good, else, we'll be called back with OnJoinRandomFailed()
        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "OnConnectedToMaster() was called by PUN", DebugChannelSO.Severity.Log);
        }

        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Attempting to join as user " + PersistentData.localPlayerData.username + " as a " + ((joinAsSpectator) ? "spectator" : "player"), DebugChannelSO.Severity.Log);
        }

        // The same role tagging and filtered random join as Connect's connected branch, run here
        // because the connection has only just completed.
        Hashtable setJoinType = new Hashtable();
        if (joinAsSpectator)
        {
            setJoinType.Add("IsSpectator", joinAsSpectator);
            setJoinType.Add("DisplayName", PersistentData.localPlayerData.username);
        }
        else
        {
            setJoinType.Add("IsSpectator", joinAsSpectator);
            setJoinType.Add("DisplayName", PersistentData.localPlayerData.username);
        }
        setJoinType.Add("remaining", !joinAsSpectator);
        PhotonNetwork.LocalPlayer.SetCustomProperties(setJoinType);

        Hashtable roomParameters = new Hashtable();
        if(joinAsSpectator)
        {
            roomParameters.Add("spectator_slots_availabile", true);
        }
        else
        {
            roomParameters.Add("player_slots_availabile", true);
        }
        
        PhotonNetwork.JoinRandomRoom(roomParameters, (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom));
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "OnDisconnected() was called by PUN with reason" + cause, DebugChannelSO.Severity.Warning);
        }

        // Also written to the game error log, so the disconnect cause is kept even without a debug
        // channel.
        GameErrorLogger.WriteToLog($"[{GetType()}] OnDisconnected() was called by PUN with reason {cause}");
    }

    public override void OnJoinRandomFailed(short returnCode, string message)
    {
        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "OnJoinRandomFailed() was called by PUN. No random room available, so we create one.\nCalling: PhotonNetwork.CreateRoom", DebugChannelSO.Severity.Log);
        }

        // A new room starts with both flags true; the creator is the master client, so its recount
        // in OnJoinedRoom corrects them straight away.
        Hashtable roomParameters = new Hashtable();
        roomParameters.Add("player_slots_availabile", true);
        roomParameters.Add("spectator_slots_availabile", true);

        // Listing both keys in CustomRoomPropertiesForLobby is what lets the JoinRandomRoom filter
        // see these properties.
        RoomOptions roomOptions = new RoomOptions()
        {
            CustomRoomPropertiesForLobby = new string[] { "player_slots_availabile", "spectator_slots_availabile" },
            CustomRoomProperties = roomParameters,
            MaxPlayers = (byte)(maxPlayersPerRoom + maxSpectatorsPerRoom),
        };

        // A null name lets the server generate one, because rooms are found by filter rather than
        // by name.
        PhotonNetwork.CreateRoom(null, roomOptions, null);
    }

    public override void OnJoinedRoom()
    {
        // With playerJoin fixed at true, the comparison below picks the spectator branch exactly
        // when joinAsSpectator is true.
        bool playerJoin = true;
        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Region: " + PhotonNetwork.CloudRegion, DebugChannelSO.Severity.Log);
        }

        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Client has joined a lobby as a " + ((joinAsSpectator) ? "spectator" : "player"), DebugChannelSO.Severity.Log);
        }

        if (testPlay && m_playerPrefab != null)
        {
            // Object.Instantiate creates this player on this client only, 200 units above the
            // origin; the early return skips counting and the voting GUI.
            GameObject player = Instantiate(m_playerPrefab, new Vector3(0f, 200f, 0f), Quaternion.identity);
            if (player == null && m_debugChannel)
            {
                m_debugChannel.Raise(this, "Player failed to instantiate correctly.", DebugChannelSO.Severity.Log);
            }
            return;
        }

        if (joinAsSpectator == playerJoin)
        {
            if (OnJoinAsSpectator != null)
            {
                OnJoinAsSpectator.Invoke();
            }
        }
        else
        {
            if (OnJoinAsPlayer != null)
            {
                OnJoinAsPlayer.Invoke();
            }
        }

        // Runs after the role handler; on the master client it also republishes the slot flags.
        CountPeopleInRoom();

        // manager must be assigned here; the voting GUI opens for racers and spectators alike.
        manager.VotingGUIActive = true;
    }

    private void SpawnLocalPlayer()
    {
        // Reached through OnJoinAsPlayer. The spawn below is networked through
        // PhotonNetwork.Instantiate by prefab name, and every racer takes the rotation of
        // manager.trackStart.
        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Joined as a Racer!", DebugChannelSO.Severity.Log);

            if (PhotonNetwork.IsMasterClient)
            {
                m_debugChannel.Raise(this, "Player is Master Client", DebugChannelSO.Severity.Log);
            }
        }

        // The spawn point index is ActorNumber - 1, so actor 1 uses child 0. Actor numbers beyond
        // the number of racerSpots children wrap around to the first spots.
        PhotonNetwork.Instantiate(m_playerPrefab.name, manager.racerSpots.GetChild((PhotonNetwork.LocalPlayer.ActorNumber - 1) % manager.racerSpots.childCount).position, manager.trackStart.rotation, 0);
    }

    private void StartSpectating()
    {
        // With no spectator controller, joining as a spectator does nothing further.
        if(!spectatorController)
        {
            return;
        }

        // The controller is enabled before VerifyDefaults runs and stays enabled if that check
        // fails and the method returns.
        spectatorController.enabled = true;

        if(!spectatorController.VerifyDefaults())
        {
            return;
        }

        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Joined as a Spectator!", DebugChannelSO.Severity.Log);
        }

        // Targeting waits in a coroutine because a spectator can join before any racer has
        // spawned.
        StartCoroutine(SetSpectatorTarget());
    }

    private IEnumerator SetSpectatorTarget()
    {
        // Polls once per frame until at least one RacerCore exists; while there are no racers it
        // keeps waiting.
        while(FindObjectsOfType<RacerCore>().Length == 0)
        {
            yield return null;
        }

        // Checked again because the controller can be destroyed during the wait.
        if(spectatorController)
        {
            spectatorController.SpectateAnyPlayer();
        }
    }

    public override void OnPlayerEnteredRoom(Player other)
    {
        // Each join or leave triggers a full recount from the room's player list rather than an
        // increment.
        CountPeopleInRoom();
    }

    public override void OnPlayerLeftRoom(Player other)
    {
        CountPeopleInRoom();
    }

    private void CountPeopleInRoom()
    {
        totalPlayers = 0;
        totalSpectators = 0;

        object holdJoinType;
        foreach (System.Collections.Generic.KeyValuePair<int, Player> kvp in PhotonNetwork.CurrentRoom.Players)
        {
            if (kvp.Value.CustomProperties.TryGetValue("IsSpectator", out holdJoinType))
            {
                if ((bool)holdJoinType)
                {
                    totalSpectators++;
                }
                else
                {
                    totalPlayers++;
                }
            }
        }

        // Only the master client writes the room properties, so a single client owns the slot
        // flags.
        if (PhotonNetwork.IsMasterClient)
        {
            UpdateRoomSlotProperties();
        }
    }

    private void UpdateRoomSlotProperties()
    {
        Hashtable currentProperties = new Hashtable();
        // Example: with maxPlayersPerRoom at 8, 7 racers gives true and 8 gives false, which drops
        // the room from racer matchmaking while spectators can still match it through their own
        // flag.
        currentProperties.Add("player_slots_availabile", totalPlayers < maxPlayersPerRoom);
        currentProperties.Add("spectator_slots_availabile", totalSpectators < maxSpectatorsPerRoom);

        PhotonNetwork.CurrentRoom.SetCustomProperties(currentProperties);
        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Players count: " + totalPlayers, DebugChannelSO.Severity.Log);
            m_debugChannel.Raise(this, "Spectators count: " + totalSpectators, DebugChannelSO.Severity.Log);
            m_debugChannel.Raise(this, "Total in room: " + (totalSpectators + totalPlayers), DebugChannelSO.Severity.Log);
        }
    }

    /// <summary>
    /// UI entry for joining by code; the flag is set first because Connect and the join callbacks
    /// read it.
    /// </summary>
    public void Submit(bool joinAsSpectator)
    {
        ToggleJoinAsSpectator(joinAsSpectator);

        if (joinAsSpectator)
        {
            // Example: "ab12" becomes "AB12_Esports".
            _lobbyID = spectateIDField.text.ToUpper() + "_Esports";

            // Found here, when it is missing, so StartSpectating has a controller once the room is
            // joined.
            if (!spectatorController)
            {
                spectatorController = FindObjectOfType<SpectatorController>();
            }

            if (spectatorController && m_debugChannel)
            {
                m_debugChannel.Raise(this, "Spectating!", DebugChannelSO.Severity.Log);
            }
        }
        else
        {
            _lobbyID = classIDField.text.ToUpper() + "_Esports";
        }

        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Attempting to join lobby with ID " + _lobbyID, DebugChannelSO.Severity.Log);
        }

        // An empty code leaves only the "_Esports" suffix and fails. The class code becomes the app
        // version, which keeps each class in its own set of rooms.
        if (_lobbyID.Length > "_Esports".Length)
        {
            //Approved, so connect
            ServerSettings settings = Resources.Load("PhotonServerSettings", typeof(ServerSettings)) as ServerSettings;
            settings.AppSettings.AppVersion = _lobbyID;

            Connect();

            // Spectators get the in-lobby canvas turned on and racers get it turned off.
            if (joinAsSpectator)
            {
                m_canvasManager.SetInLobbyCanvasActive(true);
            }
            else
            {
                m_canvasManager.SetInLobbyCanvasActive(false);
            }
        }
        else
        {
            //Not allowed, so show an error
            if (OnJoinFailed != null)
            {
                OnJoinFailed.Invoke();
            }
        }
    }

    public void SubmitSpectate(TMP_InputField textField)
    {
        // Follows the same flow as Submit but always as a spectator, reading the code from the
        // field that the UI event passes in.
        ToggleJoinAsSpectator(true);

        if (joinAsSpectator)
        {
            _lobbyID = textField.text.ToUpper() + "_Esports";

            if (!spectatorController)
            {
                spectatorController = FindObjectOfType<SpectatorController>();
            }

            if (spectatorController && m_debugChannel)
            {
                m_debugChannel.Raise(this, "Spectating!", DebugChannelSO.Severity.Log);
            }
        }
        else
        {
            _lobbyID = textField.text.ToUpper() + "_Esports";
        }

        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Attempting to join lobby with ID " + _lobbyID, DebugChannelSO.Severity.Log);
        }

        if (_lobbyID.Length > "_Esports".Length)
        {
            //Approved, so connect
            ServerSettings settings = Resources.Load("PhotonServerSettings", typeof(ServerSettings)) as ServerSettings;
            settings.AppSettings.AppVersion = _lobbyID;

            Connect();

            if (joinAsSpectator)
            {
                m_canvasManager.SetInLobbyCanvasActive(true);
            }
            else
            {
                m_canvasManager.SetInLobbyCanvasActive(false);
            }
        }
        else
        {
            //Not allowed, so show an error
            if (OnJoinFailed != null)
            {
                OnJoinFailed.Invoke();
            }
        }
    }

    public void QuickplaySubmit()
    {
        // Every quickplay client writes the same AppVersion and so shares one matchmaking pool;
        // joinAsSpectator keeps its last value and decides the role.
        _lobbyID = "RKR Random Match";

        // Clears the join error text before connecting.
        joinErrorMessage.gameObject.SetActive(false);
        ServerSettings settings = Resources.Load("PhotonServerSettings", typeof(ServerSettings)) as ServerSettings;
        settings.AppSettings.AppVersion = _lobbyID;

        Connect();

        m_canvasManager.SetInLobbyCanvasActive(false);
    }

    public void StartMatch()
    {
        // Only the master client loads manager.selectedLevel.
        if (PhotonNetwork.IsMasterClient)
        {
            SceneManager.LoadScene(manager.selectedLevel);
        }
    }

    public void ResetMatchStartTime()
    {
        // Cleared locally at once, then SetMatchStartTime receives -1 on every client, late
        // joiners included, which cancels the lobby countdown.
        matchStartTime = -1f;
        PhotonDebugger.IncrementNumberOfMessages("Setting match start time");
        // Sent buffered so late joiners also receive the reset.
        photonView.RPC("SetMatchStartTime", RpcTarget.AllBuffered, (float)PhotonNetwork.Time, -1f, false);
    }

    #region RPC Calls

    [PunRPC]
    public void SetMatchStartTime(float sendTime, float startTime, bool addTime)
    {
        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Photon Time: " + PhotonNetwork.Time.ToString() + ", Start Time: " + startTime.ToString(), DebugChannelSO.Severity.Log);
        }

        // Stored before any branch runs, so even the error branch leaves the new value in place.
        matchStartTime = startTime;

        // Example: startTime -1 cancels whatever the other arguments are; with addTime false, a
        // sendTime of 100.0 and a startTime of 110.0 start the countdown; addTime true only logs.
        if (startTime == -1)
        {
            racerLobbyUI.Cancel();

            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, "Canceled lobby countdown", DebugChannelSO.Severity.Log);
            }
        }
        else if (addTime)
        {
            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, "Adding time to lobby countdown", DebugChannelSO.Severity.Log);
            }
        }
        else if (sendTime < startTime)
        {
            StartCoroutine(racerLobbyUI.CountdownToStart());

            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, "Start lobby countdown", DebugChannelSO.Severity.Log);
            }
        }
        else if (sendTime >= startTime)
        {
            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, "Failed to set new start time", DebugChannelSO.Severity.Error);
            }
        }
    }

    [PunRPC]
    public void BeginMatch(float beginTime)
    {
        // Stored even when beginTime has already passed, in which case nothing else happens.
        matchStartTime = beginTime;

        if (PhotonNetwork.Time < beginTime)
        {
            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, "Starting match start countdown", DebugChannelSO.Severity.Log);
            }

            // Closing and hiding the room stops new joins and takes it out of matchmaking once the
            // match countdown begins.
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;
            StartCoroutine(racerLobbyUI.BeginMatchCountdown());
        }
    }

    #endregion

    /// <summary>
    /// The only setter of the flag; the submit methods call it, and Connect, OnConnectedToMaster
    /// and OnJoinedRoom read the value.
    /// </summary>
    public void ToggleJoinAsSpectator(bool _joinAsSpectator) { joinAsSpectator = _joinAsSpectator; }
}

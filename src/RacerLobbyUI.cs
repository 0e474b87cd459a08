/*
 * Runs the pre-race lobby inside a Photon room. Each frame, Update checks master-client status and
 * GameLauncher's player count. The master client then uses Host to send a match start time to
 * every client through the buffered SetMatchStartTime RPC. The coroutines compare
 * GameLauncher.MatchStartTime with PhotonNetwork.Time, and any of them stops when
 * m_cancellingCountdown is set. CountdownToStart sets m_thirtySecondsPassed, which Host needs
 * before it will push a later start for a changed player count. When the room fills,
 * BeginMatchCountdown starts the match at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Pun;

public class RacerLobbyUI : MonoBehaviour
{
    [Header ("References")]
    public GameLauncher m_gameLauncher;
    public TrackManagerScript m_trackManager;
    [SerializeField] private LobbyCanvasHandler m_lobbyCanvasHandler;

    /// <summary>
    /// m_countingDown is true once this client treats a lobby countdown as running. On the master
    /// it blocks Update from re-sending the initial start time, and on other clients it arms the
    /// host-migration check.
    /// </summary>
    [Header("Lobby Info")]
    [SerializeField] [ReadOnly] private bool m_countingDown;
    /// <summary>
    /// Set by CountdownToStart once 30 seconds or fewer remain. Host(false) sends an extended time
    /// only after this is set.
    /// </summary>
    [SerializeField] [ReadOnly] private bool m_thirtySecondsPassed;
    /// <summary>
    /// Set when the room is full, so the full-room branch fires once and BeginMatchCountdown skips
    /// its timed wait.
    /// </summary>
    [SerializeField] [ReadOnly] private bool m_fullGame;
    /// <summary>
    /// Set to unscaledTime at Start, and to unscaledTime plus m_timeToWaitBeforeLoad when the match
    /// starts.
    /// </summary>
    [SerializeField] [ReadOnly] private float m_timeAtLoad;
    /// <summary>
    /// The player count the master last acted on. Any change, up or down, leads to Host(false).
    /// </summary>
    [SerializeField] [ReadOnly] private int m_lastPlayerCount;

    [Header("Lobby Text")]
    [SerializeField] private TMP_Text m_waitForPlayersTimer;
    [SerializeField] private TMP_Text m_waitForPlayersText;
    [SerializeField] private TMP_Text m_startMatchText;
    [SerializeField] private TMP_Text m_countdownTimer;
    [SerializeField] private TMP_Text m_racerCount;

    [Header("Settings")]
    [SerializeField] [Min(30f)] private float m_startWaitTime = 59f;
    /// <summary>
    /// When the count changes after the 30-second mark, the start is reset to now plus this many
    /// seconds.
    /// </summary>
    [SerializeField] [Min(15f)] private float m_extraPlayers = 30f;
    [SerializeField] private float m_timeToWaitBeforeLoad = 1f;
    /// <summary>
    /// Lead time added to PhotonNetwork.Time when BeginMatch is called.
    /// </summary>
    private float m_finalCountdownLength = 5f;
    
    [Header("Debug")]
    [SerializeField] private DebugChannelSO m_debugChannel;
    /// <summary>
    /// Master-client status as of the previous frame in a room, so Update can tell that this client
    /// has just become host.
    /// </summary>
    private bool m_wasHost;
    /// <summary>
    /// Shared stop flag for the countdown coroutines. CountdownToStart clears it when it exits on a
    /// cancel.
    /// </summary>
    private bool m_cancellingCountdown;

    // Start is called before the first frame update
    void Start()
    {
        // Records the local unscaled time at load.
        m_timeAtLoad = Time.unscaledTime;
        // Seeds m_wasHost so that a client which starts as master is not treated as a newly
        // migrated host.
        m_wasHost = PhotonNetwork.IsMasterClient;
        // Both references are looked up in the scene at runtime, replacing anything set in the
        // Inspector.
        m_gameLauncher = GameObject.FindObjectOfType<GameLauncher>();
        m_trackManager = GameObject.FindObjectOfType<TrackManagerScript>();
        // The waiting-text animation runs alongside Update and ends once the room is full.
        StartCoroutine(DotDotDot());
    }

    // Update is called once per frame
    void Update()
    {
        // Host migration: this client has become master while a countdown was already running.
        // Host(false) re-sends an extended start only if the 30-second mark has passed.
        if (PhotonNetwork.IsMasterClient && m_countingDown && !m_wasHost)
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, "Became host", DebugChannelSO.Severity.Log);
            Host(false);
            m_wasHost = true;
        }

        // Non-master clients are flagged as counting down. If one later becomes master, the branch
        // above handles it, and the initial-start branch below does not restart the lobby.
        if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient)
            m_countingDown = true;

        //If ONLY the host player is in the room, reset the lobby
        if (PhotonNetwork.IsMasterClient && m_gameLauncher.totalPlayers <= 1 && m_waitForPlayersTimer.gameObject.activeInHierarchy)
        {
            // The activeInHierarchy test makes this reset run only once, because the timer object
            // is hidden straight after.
            m_countingDown = false;
            // Sets the stop flag for a running CountdownToStart and clears GameLauncher's start
            // time.
            CancelAndReset();
            m_waitForPlayersTimer.gameObject.SetActive(false);
        }
        //If player count is >1 and the host player is in the room begin the lobby timer
        else if (PhotonNetwork.IsMasterClient && !m_countingDown)
        {
            // Example: a second player joins, so totalPlayers is 2. The countdown flag is set, 2
            // is remembered, and Host(true) schedules a start 59 seconds ahead.
            if (m_gameLauncher.totalPlayers > 1)
            {
                if (m_debugChannel)
                    m_debugChannel.Raise(this, "Starting lobby countdown", DebugChannelSO.Severity.Log);

                m_countingDown = true;
                m_lastPlayerCount = m_gameLauncher.totalPlayers;
                Host(true);
            }
        }
        //If new player joins after 30 seconds have passed, extend the timer
        else if (PhotonNetwork.IsMasterClient && m_countingDown && m_lastPlayerCount != m_gameLauncher.totalPlayers)
        {
            // For example, with 20 seconds left, one player joining or leaving moves the start to
            // now plus 30 seconds.
            m_lastPlayerCount = m_gameLauncher.totalPlayers;
            Host(false);
        }

        if (PhotonNetwork.InRoom)
        {
            //If the game is full, cancel the lobby start count and initiate countdown to start match
            if (m_gameLauncher.totalPlayers == m_gameLauncher.maxPlayersPerRoom && !m_fullGame)
            {
                // Stops any running CountdownToStart, so the full-room path takes over from the
                // timed lobby start.
                m_cancellingCountdown = true;
                m_fullGame = true;
                StartCoroutine(BeginMatchCountdown());
            }

            // Refreshed only while in a room. The migration check at the top of Update compares
            // against the value from the previous frame.
            m_wasHost = PhotonNetwork.IsMasterClient;
            // Example output: "Racers 3/8".
            m_racerCount.SetText("Racers " + m_gameLauncher.totalPlayers + "/" + m_gameLauncher.maxPlayersPerRoom);
        }
    }

    /// <summary>
    /// Arguments sent are the current room time, the target start time and a bool that is false for
    /// the first start and true for an extension. With initialStart false, nothing is sent before
    /// the 30-second mark.
    /// </summary>
    public void Host(bool initialStart)
    {
        // Counts the outgoing RPC in PhotonDebugger's message tally.
        PhotonDebugger.IncrementNumberOfMessages("Update match start time [RacerLobbyUI]");

        // PhotonNetwork.Time is a double shared across clients. It is cast to float to match
        // MatchStartTime.
        float currentRoomTime = (float)PhotonNetwork.Time;

        if (m_debugChannel)
            m_debugChannel.Raise(this, "Time at host start is " + currentRoomTime + " | " + PhotonNetwork.Time, DebugChannelSO.Severity.Log);

        //If this is the initial start, set Match Start time to the full start wait time
        if (initialStart)
        {
            m_thirtySecondsPassed = false;
            m_cancellingCountdown = false;
            // A fresh start also clears both flags. AllBuffered means players who join later
            // receive the buffered start time as well.
            m_gameLauncher.photonView.RPC("SetMatchStartTime", RpcTarget.AllBuffered, new object[] { currentRoomTime, currentRoomTime + m_startWaitTime, false });
        }
        //Otherwise, the lobby has started waiting for more players and new players need to be handled
        else
        {
            //Make sure that waiting has begun to add additional time
            if (m_thirtySecondsPassed)
                m_gameLauncher.photonView.RPC("SetMatchStartTime", RpcTarget.AllBuffered, new object[] { currentRoomTime, currentRoomTime + m_extraPlayers, true });
        }
    }

    /// <summary>
    /// Waits frame by frame until the client is in a room, then plays one two-second cycle of dots
    /// at a time. The full-room check runs only after each complete cycle.
    /// </summary>
    IEnumerator DotDotDot()
    {
        //Wait to join a room 
        while (!PhotonNetwork.InRoom)
            yield return null;

        //While matchmaking is within waiting period, cycle through "..." on the dot dot dot text
        while (m_gameLauncher.totalPlayers < m_gameLauncher.maxPlayersPerRoom)
        {
            // All four strings are the same length, so the closing bracket stays at the same
            // character position.
            m_waitForPlayersText.SetText("[ Waiting for more players    ]");
            yield return new WaitForSeconds(0.5f);
            m_waitForPlayersText.SetText("[ Waiting for more players.   ]");
            yield return new WaitForSeconds(0.5f);
            m_waitForPlayersText.SetText("[ Waiting for more players..  ]");
            yield return new WaitForSeconds(0.5f);
            m_waitForPlayersText.SetText("[ Waiting for more players... ]");
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Only sets the stop flag. Unlike CancelAndReset, it leaves GameLauncher's start time as it
    /// is.
    /// </summary>
    public void Cancel()
    {
        m_cancellingCountdown = true;
    }

    public void CancelAndReset()
    {
        m_cancellingCountdown = true;
        m_gameLauncher.ResetMatchStartTime();
    }

    /// <summary>
    /// First waits while the room time is past MatchStartTime, such as after a reset to -1, until a
    /// future start time arrives. It then counts down and calls BeginMatch unless it is cancelled.
    /// </summary>
    public IEnumerator CountdownToStart()
    {
        while ((float)PhotonNetwork.Time > m_gameLauncher.MatchStartTime)
            yield return null;

        m_waitForPlayersTimer.gameObject.SetActive(true);

        if (m_debugChannel)
            m_debugChannel.Raise(this, "Cancel Countdown: " + m_cancellingCountdown + ", GMST: " + m_gameLauncher.MatchStartTime + ", PNT: " + PhotonNetwork.Time, DebugChannelSO.Severity.Log);

        // The loop ends when it is cancelled, when the start time is reset to -1 or below, or when
        // the start time is reached.
        while (!m_cancellingCountdown && m_gameLauncher.MatchStartTime > -1f && (float)PhotonNetwork.Time < m_gameLauncher.MatchStartTime)
        {
            // Example: start 1059 and time 1029.5 leaves 29.5 seconds, which is 30 or less, so
            // late joiners can now extend the wait.
            if (m_gameLauncher.MatchStartTime - (float)PhotonNetwork.Time <= 30f)
                m_thirtySecondsPassed = true;

            // Shows whole remaining seconds, for example 45.2 as "0:45".
            m_waitForPlayersTimer.SetText("0:" + (m_gameLauncher.MatchStartTime - (float)PhotonNetwork.Time).ToString("00"));
            yield return null;
        }

        // The flag is cleared so that the next countdown is not cancelled immediately.
        if (m_cancellingCountdown)
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, "Countdown cancelled", DebugChannelSO.Severity.Log);

            m_cancellingCountdown = false;
            yield break;
        }

        m_waitForPlayersTimer.gameObject.SetActive(false);
        m_waitForPlayersText.gameObject.SetActive(false);
        m_startMatchText.gameObject.SetActive(true);

        // Example: room time 1059 gives a race start of 1064.
        m_gameLauncher.BeginMatch((float)PhotonNetwork.Time + m_finalCountdownLength);
    }

    /// <summary>
    /// When the room is not full, shows whole seconds left until MatchStartTime. A full room skips
    /// straight to switching the canvas and calling StartMatch.
    /// </summary>
    public IEnumerator BeginMatchCountdown()
    {
        m_countdownTimer.gameObject.SetActive(true);

        if (!m_fullGame)
        {
            while (!m_cancellingCountdown && m_gameLauncher.MatchStartTime > -1f && (float)PhotonNetwork.Time < m_gameLauncher.MatchStartTime)
            {
                // "F0" rounds to whole seconds, so 4.6 shows as "5".
                m_countdownTimer.SetText((m_gameLauncher.MatchStartTime - (float)PhotonNetwork.Time).ToString("F0"));
                yield return null;
            }
        }

        m_countdownTimer.gameObject.SetActive(false);
        m_timeAtLoad = Time.unscaledTime + m_timeToWaitBeforeLoad;

        // The lobby canvas is switched before GameLauncher.StartMatch is called.
        m_lobbyCanvasHandler.SetInLobbyCanvasActive();
        m_gameLauncher.StartMatch();
    }
}

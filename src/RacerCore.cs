/*
 * Ties one kart's feature components together and tracks its race progress: checkpoints passed,
 * laps, placement and finish. The local racer records progress through PassCheckpoint and CheckLap
 * and mirrors each step to other clients by RPC, where remote copies keep only counters. Until the
 * race is complete, Update ranks this racer against the others by laps, then checkpoints, then
 * distance to this racer's last checkpoint. Finishing runs FinishRace through the OnRaceCompleted
 * subscription. It disables the kart, records stats and tells other clients, so their local racer
 * raises its finished count.
 */
using UnityEngine;
using Photon.Pun;
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(RacerController))]
[RequireComponent(typeof(RacerItems))]
[RequireComponent(typeof(RacerMotor))]
[RequireComponent(typeof(RacerAnimator))]
[RequireComponent(typeof(SphereCollider))]
[RequireComponent(typeof(Rigidbody))]

public class RacerCore : MonoBehaviourPunCallbacks, IPunObservable, IHittable
{
    // Actions for UI and player checkpoint handling
    public delegate void OnFinalLapStartedAction();
    public delegate void OnLapCompleteAction(int _lapsCompleted);
    public delegate void OnPlacementChangedAction(int _newPlace);
    public delegate void OnPlacementFinalizedAction(int _place);
    public delegate void OnRaceCompletedAction();

    // Core Feature Components
    [Header("Core Feature Components")]
    [Tooltip("Manages inputs and state information for use in other kart components")]
    [ReadOnly] public RacerController Controller;

    [Tooltip("Manages item acquisition and use")]
    [ReadOnly] public RacerItems Items;

    [Tooltip("Controls kart movement and physics")]
    [ReadOnly] public RacerMotor Motor;

    [Tooltip("Updates and manages kart animations and particle FX")]
    [ReadOnly] public RacerAnimator Animator;

    // Non-Feature Core Components
    [Header("Other Core Components")]
    [Tooltip("Collider used for functional collisions, such as floors and walls")]
    [ReadOnly] public SphereCollider SphereCol;

    [Tooltip("Rigidbody used for force calculations")]
    [ReadOnly] public Rigidbody RigidBD;

    // Public output
    [Header("Interface Values")]
    [Tooltip("Whether or not the kart is ready to begin the race")]
    [ReadOnly] public bool Ready;
    [Tooltip("Whethor or not the kart can be a target of tracking items")]
    [ReadOnly] public bool canBeTarget;

    // Scene References (For Player Stats)
    [Header("Scene References")]
    [SerializeField]
    private SceneField m_lobbyScene;
    [SerializeField]
    private SceneField m_customizerScene;

    // Player Stats Manager
    [Header("Player Stats")]
    [SerializeField]
    private PlayerStats m_playerStats;

    // Debugging
    [Header("Debug")]
    [SerializeField]
    private DebugChannelSO m_debugChannel;

    // Race handling
    // Checkpoint behavior
    Checkpoint[] m_allTrackPieces = new Checkpoint[0];
    /// <summary>
    /// Holds only the local racer's passes within the current lap. CheckLap clears it at each lap.
    /// </summary>
    List<Checkpoint> m_passedTracks = new List<Checkpoint>();
    /// <summary>
    /// Stands in for m_passedTracks on remote copies. IncreaseCheckpoint adds one to it and
    /// IncreaseLap zeroes it.
    /// </summary>
    int m_remoteCheckpointsPassed;

    // Race Completion Handling
    Vector3 m_lastCheckpoint;
    bool m_raceComplete;
    /// <summary>
    /// Holds -1 until the first Update computes a placement.
    /// </summary>
    int m_positionInRace = -1;
    /// <summary>
    /// Number of other racers that finished first, raised by AddFinished. It pushes this racer's
    /// placement down by one per finisher.
    /// </summary>
    int m_racersCompleted;

    // Events
    public OnLapCompleteAction OnLapComplete;
    public OnFinalLapStartedAction OnFinalLapStarted;
    public OnRaceCompletedAction OnRaceCompleted;
    public OnPlacementChangedAction OnPlacementChanged;
    public OnPlacementFinalizedAction OnPlacementFinalized;

    /// <summary>
    /// Offline, every racer counts as local. Online, only the owner's copy does.
    /// </summary>
    public bool IsLocal
    {
        get
        {
            if (!PhotonNetwork.IsConnected)
                return true;

            if (photonView.IsMine)
                return true;

            return false;
        }
    }

    public bool CanBeTarget
    {
        get { return canBeTarget; }
        set { canBeTarget = value; }
    }

    public int CheckpointsInTrack
    {
        get { return m_allTrackPieces.Length; }
    }

    /// <summary>
    /// Remote copies report the RPC-driven counter, since they never receive checkpoint objects.
    /// </summary>
    public int CheckpointsPassed
    {
        get 
        { 
            if (!IsLocal)
                return m_remoteCheckpointsPassed;

            return m_passedTracks.Count;
        }
    }

    public int PositionInRace
    {
        get
        {
            return m_positionInRace;
        }
    }

    public int LapsCompleted
    {
        get; private set;
    }
    public bool RaceCompleted
    {
        get { return m_raceComplete; }
    }

    /// <summary>
    /// Scans the scene on each read and returns the first local racer found, or null if there is
    /// none. Offline, with several racers, that is whichever the scan returns first.
    /// </summary>
    public static RacerCore LocalRacer
    {
        get
        {
            RacerCore[] _allRacers = FindObjectsOfType<RacerCore>();

            foreach (RacerCore _checkRacer in _allRacers)
            {
                if (_checkRacer.IsLocal)
                    return _checkRacer;
            }
            return null;
        }
    }


    private void OnEnable()
    {
        base.OnEnable();
        OnRaceCompleted += FinishRace;
    }

    private void OnDisable()
    {
        base.OnDisable();
        OnRaceCompleted -= FinishRace;
    }

    private void OnValidate()
    {
        AssignDefaults();
    }


    private void Awake()
    {
        AssignDefaults();
    }

    void Start()
    {
        LapsCompleted = 0;

        Scene _current = SceneManager.GetActiveScene();

        // Outside the lobby and customizer scenes, Start gathers every checkpoint in the scene. In
        // those two scenes the array stays empty and CheckpointsInTrack stays 0.
        if (_current.name != m_lobbyScene.SceneName &&
            _current.name != m_customizerScene.SceneName)
            GetAllTrackPieces();

    }

    private void Update()
    {
        if (m_raceComplete)
            return;

        RacerCore[] _racers = FindObjectsOfType<RacerCore>();

        // Places start after the racers already finished, then move back one for each unfinished
        // racer ahead. With one finisher and two racers ahead, the result is 1 + 1 + 2 = 4.
        int _detectedPlacement = (1 + m_racersCompleted);

        float _distanceFromCheckpoint = Vector3.Distance(
            m_lastCheckpoint,transform.position);

        foreach (RacerCore _racer in _racers)
        {
            // Finished racers are skipped here because m_racersCompleted already counts them.
            if (_racer == this || _racer.RaceCompleted)
                continue;

            // Laps rank first; checkpoints only count between racers on the same lap.
            if ((_racer.CheckpointsPassed > CheckpointsPassed && _racer.LapsCompleted == LapsCompleted) ||
                _racer.LapsCompleted > LapsCompleted)
            {
                _detectedPlacement += 1;
            }
            else if (_racer.CheckpointsPassed == CheckpointsPassed && 
                _racer.LapsCompleted == LapsCompleted &&
                _distanceFromCheckpoint > 
                Vector3.Distance(m_lastCheckpoint, _racer.transform.position))
            {
                _detectedPlacement += 1;
            }
        }

        // The event fires only on a change, including the first computed value, since the field
        // starts at -1.
        if (m_positionInRace != _detectedPlacement)
            OnPlacementChanged?.Invoke(_detectedPlacement);

        m_positionInRace = _detectedPlacement;
    }

    /// <summary>
    /// Linear search by Photon view ID. It returns null when no racer in the scene matches.
    /// </summary>
    public static RacerCore GetRacerByID(int _id)
    {
        RacerCore[] _allRacers = FindObjectsOfType<RacerCore>();

        foreach (RacerCore _check in _allRacers)
        {
            if (_check.photonView.ViewID == _id)
                return _check;
        }

        return null;
    }


    void AssignDefaults()
    {
        Controller = GetComponent<RacerController>();
        Items = GetComponent<RacerItems>();
        Motor = GetComponent<RacerMotor>();
        Animator = GetComponent<RacerAnimator>();

        SphereCol = GetComponent<SphereCollider>();
        RigidBD = GetComponent<Rigidbody>();

    }

    void GetAllTrackPieces()
    {
        m_allTrackPieces = FindObjectsOfType<Checkpoint>();
        m_passedTracks = new List<Checkpoint>();
    }

    /// <summary>
    /// Returns false for a checkpoint already passed this lap, so re-entering a trigger counts
    /// once. The RPC is sent only when online and local, and before the pass is recorded.
    /// </summary>
    public bool PassCheckpoint(Checkpoint _checkpoint)
    {
        if (m_passedTracks.Contains(_checkpoint))
            return false;
        
        if (PhotonNetwork.IsConnected && IsLocal)
            photonView.RPC("IncreaseCheckpoint", RpcTarget.Others);

        m_passedTracks.Add(_checkpoint);
        m_lastCheckpoint = _checkpoint.transform.position;

        if (m_debugChannel)
            m_debugChannel.Raise(this, $"Passed checkpoint #{CheckpointsPassed}",
                DebugChannelSO.Severity.Log);

        return true;
    }

    /// <summary>
    /// A lap counts only once passes reach the checkpoint total. After the lap it fires
    /// OnLapComplete, then the final-lap and race-complete events when a TrackManagerScript is
    /// present. It returns true for every counted lap, even when that manager is absent.
    /// </summary>
    public bool CheckLap()
    {
        if (CheckpointsPassed < CheckpointsInTrack)
            return false;

        LapsCompleted += 1;

        if (m_debugChannel)
            m_debugChannel.Raise(this, 
                $"Racer has completed {LapsCompleted} laps.",
                DebugChannelSO.Severity.Log);

        // Cleared so the next lap needs every checkpoint again.
        m_passedTracks.Clear();

        if (PhotonNetwork.IsConnected && IsLocal)
            photonView.RPC("IncreaseLap", RpcTarget.Others);

        OnLapComplete?.Invoke(LapsCompleted);

        TrackManagerScript _trackManagerScript =
            FindObjectOfType<TrackManagerScript>();

        if (!_trackManagerScript)
            return true;

        // With LapsInRace 3, this fires right after the second lap is completed.
        if (_trackManagerScript.LapsInRace == (LapsCompleted + 1) &&
            OnFinalLapStarted != null)
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, $"Final Lap!",
                    DebugChannelSO.Severity.Log);

            OnFinalLapStarted.Invoke();
        }
           
        // Raising OnRaceCompleted runs FinishRace here and DisableKart on the controller through
        // their subscriptions.
        if (_trackManagerScript.LapsInRace <= LapsCompleted &&
            OnRaceCompleted != null)
        {
            OnRaceCompleted.Invoke();
        }

        return true;
    }

    /// <summary>
    /// Sets m_raceComplete after disabling the kart. This freezes placement, since Update returns
    /// early from then on.
    /// </summary>
    void FinishRace()
    {
        Controller.DisableKart();

        m_raceComplete = true;

        if (m_debugChannel)
            m_debugChannel.Raise(this, "Local racer has finished the race!",
                DebugChannelSO.Severity.Log);

        TimeDisplayHandler _timeHandler = FindObjectOfType<TimeDisplayHandler>();

        if (m_playerStats && _timeHandler)
        {
            m_playerStats.ComparePlayerTimes(
                SceneManager.GetActiveScene().name,
                _timeHandler.BestTime, 
                _timeHandler.FinalRaceTime);
        }

        if (PhotonNetwork.IsConnected)
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, 
                    $"Local racer finished in {m_positionInRace} place!",
                    DebugChannelSO.Severity.Log);

            // Update PlayFab records
            // Race completed this round
            PlayfabCloudScriptAPI.SetRaceComplete();

            // Check for a win
            switch (m_positionInRace)
            {
                case 1:
                    PlayfabCloudScriptAPI.SetRaceStats("1st Place Wins");
                    break;
                case 2:
                    PlayfabCloudScriptAPI.SetRaceStats("2nd Place Wins");
                    break;
                case 3:
                    PlayfabCloudScriptAPI.SetRaceStats("3rd Place Wins");
                    break;
            }

            // Online this passes the last computed place. Offline the event receives -1 instead.
            OnPlacementFinalized?.Invoke(m_positionInRace);

            // Each other client runs RacerComplete on its copy of this racer.
            photonView.RPC("RacerComplete", RpcTarget.Others, photonView.ViewID);
        }
        else
            OnPlacementFinalized?.Invoke(-1);
    }


    /// <summary>
    /// Runs on the local racer when another player finishes. It shifts later placements by one.
    /// </summary>
    public void AddFinished()
    {
        m_racersCompleted += 1;
    }


    /// <summary>
    /// The owner writes Ready and placement, and non-owners read them in the same order. This keeps
    /// remote copies' PositionInRace equal to the owner's own ranking.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {// We own this player: send the others our data
            if (photonView && photonView.IsMine)
            {
                stream.SendNext(Ready);
                stream.SendNext(m_positionInRace);
            }
            else
            {
                return;
            }
        }
        else
        {// Network player, receive data
            if (photonView && !photonView.IsMine)
            {
                Ready = (bool)stream.ReceiveNext();
                m_positionInRace = (int)stream.ReceiveNext();
            }
            else
            {
                return;
            }
        }
    }


    /// <summary>
    /// Runs on remote copies when the owner passes a checkpoint, keeping CheckpointsPassed
    /// comparable across clients.
    /// </summary>
    [PunRPC]
    private void IncreaseCheckpoint()
    {
        m_remoteCheckpointsPassed += 1;

        if (m_debugChannel)
            m_debugChannel.Raise(this, 
                $"Player {photonView.ViewID} has passed {m_remoteCheckpointsPassed} checkpoints.",
                DebugChannelSO.Severity.Log);
    }

    /// <summary>
    /// Mirrors CheckLap on remote copies. It adds a lap and restarts that copy's checkpoint count
    /// for the new lap.
    /// </summary>
    [PunRPC]
    private void IncreaseLap()
    {
        LapsCompleted += 1;
        m_remoteCheckpointsPassed = 0;

        if (m_debugChannel)
            m_debugChannel.Raise(this,
                $"Player {photonView.ViewID} has completed {LapsCompleted} laps.",
                DebugChannelSO.Severity.Log);
    }

    /// <summary>
    /// Marks the finisher's copy complete, so its own Update stops and other racers' rankings skip
    /// it.
    /// </summary>
    [PunRPC]
    public void RacerComplete(int _playerID)
    {
        // This copy is the racer that finished, and every finish message credits the local racer once.
        m_raceComplete = true;
        if (LocalRacer)
            LocalRacer.AddFinished();
    }
}

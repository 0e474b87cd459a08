//__________________________________________________________
//  RKR - Rainbow Kart Racing
//  TRACK MANAGER SCRIPT    
//  This script is a great script that not only handles the racetrack
//  and placement of the racer in the world, but also handles the world scene
//  changing via player-voting.
//__________________________________________________________

using System.Collections;
using System.Net.NetworkInformation;

using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using Photon.Pun;

using UnityEngine.SceneManagement;
using UnityEngine.Networking;

using TMPro;

using Cinemachine;


/// <summary>
/// This groups three ModularTrack references so they appear as one nested block in the inspector.
/// </summary>
[System.Serializable]
public class TrackQuadrant
{
    public ModularTrack start;
    public ModularTrack turn;
    public ModularTrack end;
}

/// <summary>
/// This class spawns the local racer when a scene starts and builds the list of votable track
/// scenes from build settings. It draws an IMGUI selection grid in the esports lobby and tallies
/// votes through a Photon RPC.
/// </summary>
[System.Serializable]
public class TrackManagerScript : MonoBehaviourPunCallbacks
{
    [Header("Racetrack Options")]
    [SerializeField][Range(1, 5)] private int m_laps = 3;

    [SerializeField] private Color m_trackPrimaryColor = new Color(0.3216002f, 0.5819195f, 0.9339623f);
    [SerializeField] private Color m_trackSecondaryColor = new Color(0.1603774f, 0.136926f, 0.136926f);

    [BoolToButton("", "")]
    [SerializeField] private bool m_uiSpace1;
    /// <summary>
    /// This is an inspector trigger: OnValidate acts when it turns true and then resets it.
    /// </summary>
    [BoolToButton("m_setAllTrackColors", "Set Track Colors")]
    [SerializeField] private bool m_setAllTrackColors;
    [BoolToButton("", "")]
    [SerializeField] private bool m_uiSpace2;

    public int LapsInRace { get { return m_laps; } }

    [Header("Defaults")]
	public Transform trackStart;
    public Transform racerSpots;

	[ReadOnly] public Texture sampleFile;
    /// <summary>
    /// The list is static, so every instance shares it. PopulateAvailableTracks rebuilds it only
    /// when enough scenes exist, and OnGUI and LoadRacetrack index into it using vote indices.
    /// </summary>
    [SerializeField] private static List<string> m_availableTrackNames;

    [Header("Scene References")]
    [SerializeField] private List<SceneField> m_excludedScenes = new List<SceneField>();

    /// <summary>
    /// Set by LoadRacetrack so that only its first call goes on to load a scene.
    /// </summary>
    [ReadOnly] public bool loadSceneCalled = false;
    [ReadOnly] public bool VotingGUIActive = false;

    [ReadOnly] public Vector2 scrollSpot;
    /// <summary>
    /// This is the number of columns in the voting selection grid.
    /// </summary>
    [ReadOnly] public int gridSpots = 4;
    [ReadOnly] public string selectedLevel = "";
    [ReadOnly] public GUISkin sampleSkin;
    /// <summary>
    /// Index i here matches index i in trackVotes and m_availableTrackNames, so the grid index
    /// OnGUI gets back can be used as a vote index and a scene name index.
    /// </summary>
    [ReadOnly] public GUIContent[] playableTracks;

    //Voting/Racetrack choosing mode
    [ReadOnly] public Vote leadingVote;
    [ReadOnly] public Vote[] trackVotes;

    /// <summary>
    /// A value of -1 means nothing is chosen yet; OnGUI switches branches once a grid click changes
    /// it.
    /// </summary>
    [ReadOnly] public int selectGridInt = 0;

    [ReadOnly] public CanvasManagerScript canvasManager;

    [Header("Debug")]
    [SerializeField] DebugChannelSO m_debugChannel;

    //__________________________________________________________
    //  Validate
    //__________________________________________________________

    #region Functionality
    private void OnValidate()
    {
        // OnValidate runs in the editor whenever inspector values change. The flag makes
        // recolouring happen once per click instead of on every edit.
        if (m_setAllTrackColors)
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, "Setting track colors", DebugChannelSO.Severity.Log);

            //Parent-child racetracks
            foreach (ModularTrack track in FindObjectsOfType<ModularTrack>())
            {
                ColorChanger colChanger = track.GetComponent<ColorChanger>();

                // A ColorChanger needs at least two colours: index 0 takes the primary colour and
                // index 1 the secondary, and then ConvertMaterials is called.
                if (colChanger && colChanger.objectColors.Length >= 2)
                {
                    colChanger.objectColors[0] = m_trackPrimaryColor;
                    colChanger.objectColors[1] = m_trackSecondaryColor;

                    colChanger.ConvertMaterials();
                }

                // GetComponentsInChildren also returns components on the track's own GameObject,
                // so the root ColorChanger is set again here with the same colours.
                ColorChanger[] allChildColChangers = track.GetComponentsInChildren<ColorChanger>();

                foreach (ColorChanger childColChanger in allChildColChangers)
                {
                    if (childColChanger && childColChanger.objectColors.Length >= 2)
                    {
                        childColChanger.objectColors[0] = m_trackPrimaryColor;
                        childColChanger.objectColors[1] = m_trackSecondaryColor;

                        childColChanger.ConvertMaterials();
                    }
                }
            }

            //Adaptive racetrack
            if (FindObjectOfType<AdaptiveTrack>())
            {
                // Only the first AdaptiveTrack found in the scene gets recoloured.
                ColorChanger adaptiveTrackColChanger = FindObjectOfType<AdaptiveTrack>().GetComponent<ColorChanger>();

                if (adaptiveTrackColChanger && adaptiveTrackColChanger.objectColors.Length >= 2)
                {
                    adaptiveTrackColChanger.objectColors[0] = m_trackPrimaryColor;
                    adaptiveTrackColChanger.objectColors[1] = m_trackSecondaryColor;

                    adaptiveTrackColChanger.ConvertMaterials();
                }
            }

            m_setAllTrackColors = false;
        }
    }
    #endregion


    //__________________________________________________________
    //__________________________________________________________
    //  Unity Calls
    //__________________________________________________________
    //__________________________________________________________

	// Use this for initialization
    #region Start/Update
	void Start ()
    {
        // The racer creator scene skips all track setup, including spawning.
        if (SceneManager.GetActiveScene().name.Contains("Custom Racer Creator"))
            return;

        SetDefaults();

        // Setting -1 before the tracks are built makes the voting grid start with no cell
        // selected.
        selectGridInt = -1;
        PopulateAvailableTracks();

        Vector3 playerStartPoint = new Vector3(trackStart.position.x, trackStart.position.y + 1.13f, trackStart.position.z - 2.0f);

        if (racerSpots)
        {
            // No racer is spawned in the lobby scene.
            if (SceneManager.GetActiveScene().name != "RKR - Esports Lobby")
            {
                if (PhotonNetwork.IsConnected)
                {
                    bool isSpectator = false;

                    object val;
                    // A spectator or racer path runs only when the local player's custom
                    // properties contain IsSpectator; without that property neither runs. The
                    // (bool) cast throws if the stored value is not a bool.
                    if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("IsSpectator", out val))
                    {
                        isSpectator = (bool)val;

                        canvasManager.RaceOrSpectateCanvas(isSpectator);

                        if (isSpectator)
                        {
                            Debug.Log((PhotonNetwork.LocalPlayer.ActorNumber - 1) + " - Player is Specator");

                            FindObjectOfType<SpectatorController>().SpectateAnyPlayer();
                        }
                        else
                        {
                            // Photon actor numbers start at 1, so the spot index wraps over the
                            // children of racerSpots. For example, actor 6 with 4 spots gives
                            // (6-1)%4 = 1, the second spot, which it shares with actor 2.
                            PhotonNetwork.Instantiate("New Racer", racerSpots.GetChild((PhotonNetwork.LocalPlayer.ActorNumber - 1) % racerSpots.childCount).position, trackStart.rotation);
                        }
                    }

                }
                else
                {

                    //Exclude the need to make animator reference for every racer
                    GameObject racer = (GameObject)Instantiate(Resources.Load("New Racer"), racerSpots.GetChild(0).position,
                                                 trackStart.rotation);
                }
            }
        }
    }

    /// <summary>
    /// This only fills references left empty in the inspector. If no StartFinish tag or "Racer
    /// Spots" object exists, the lookup returns null and reading .transform throws.
    /// </summary>
    void SetDefaults()
    {
        //Set up defaults
        if (!trackStart)
            trackStart = GameObject.FindGameObjectWithTag("StartFinish").transform;

        if (!racerSpots)
            racerSpots = GameObject.Find("Racer Spots").transform;

        //Set up GUI defaults
        if (!sampleFile)
            sampleFile = Resources.Load("Button Images/RKR Icon") as Texture;

        if (!sampleSkin)
            sampleSkin = Resources.Load("Button Images/TrackSelectSkin") as GUISkin;

        if (!canvasManager)
            canvasManager = GetComponentInChildren<CanvasManagerScript>();
    }

    void PopulateAvailableTracks()
    {
        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Getting scenes...", DebugChannelSO.Severity.Log);
            m_debugChannel.Raise(this, "There are currently " + SceneManager.sceneCountInBuildSettings + " scenes in the build.", DebugChannelSO.Severity.Log);
        }

        // Build indices 0 and 1 are never treated as tracks, so at least three scenes are needed.
        // Returning here leaves the static list and vote arrays as they were.
        if (SceneManager.sceneCountInBuildSettings <= 2)
        {
            //No custom scenes found
            if (m_debugChannel)
                m_debugChannel.Raise(this, "No custom scenes available!", DebugChannelSO.Severity.Log);

            return;
        }

        m_availableTrackNames = new List<string>();

        // Only build indices 2 and above are considered, matching the check above.
        for (int i = 2; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, "Checking scene index " + i, DebugChannelSO.Severity.Log);
                m_debugChannel.Raise(this, "Scene " + i + " is " + SceneUtility.GetScenePathByBuildIndex(i), DebugChannelSO.Severity.Log);
            }

            bool isExcluded = false;

            //Go through exclusion list and evaluate
            foreach (SceneField excluded in m_excludedScenes)
            {
                // This is a substring test on the whole path, so an entry also matches scenes
                // whose folder names contain it.
                if (SceneUtility.GetScenePathByBuildIndex(i).Contains(excluded.SceneName))
                {
                    isExcluded = true;

                    if (m_debugChannel)
                        m_debugChannel.Raise(this, "Scene excluded because the name contains " + (string)excluded + "!", DebugChannelSO.Severity.Log);

                    break;
                }
            }

            //Add scene if not excluded
            if (!isExcluded)
            {
                // For example, "Assets/Racetrack Scenes/Demo Tracks/Loop (Demo).unity" becomes
                // "Loop (Demo)". That string is the name SceneManager.LoadScene later receives.
                m_availableTrackNames.Add(SceneUtility.GetScenePathByBuildIndex(i).Replace("Assets/Racetrack Scenes/", "").Replace("Demo Tracks/", "").Replace(".unity", ""));
            }
        }

        // If every scene was excluded, the arrays and the leading vote are not rebuilt.
        if (m_availableTrackNames.Count < 1)
            return;

        playableTracks = new GUIContent[m_availableTrackNames.Count];
        trackVotes = new Vote[m_availableTrackNames.Count];


        for (int i = 0; i < m_availableTrackNames.Count; i++)
        {
            trackVotes[i] = new Vote(m_availableTrackNames[i], 0);
            // Removing "(Demo)" only changes the grid label; "Loop (Demo)" displays as "Loop ".
            playableTracks[i] = new GUIContent(m_availableTrackNames[i].Replace("(Demo)", ""), sampleFile);
        }

        // The first track leads until another track's tally beats it.
        leadingVote = trackVotes[0];
        selectedLevel = trackVotes[0].name;

        if(m_debugChannel)
            m_debugChannel.Raise(this, "Found " + m_availableTrackNames.Count + " levels.", DebugChannelSO.Severity.Log);

    }

    /// <summary>
    /// This applies the same index-2 rule but only logs each scene file name. It returns true when
    /// build settings hold three or more scenes; with five scenes it visits indices 2, 3 and 4.
    /// </summary>
    public static bool FindTracks()
    {
        Debug.Log("[TrackManagerScript] Scene Count Build Settings: " + SceneManager.sceneCountInBuildSettings);

        bool hasCollected = false;

        for (int i=2; i<SceneManager.sceneCountInBuildSettings; i++)
        {
            hasCollected = true;

            string[] eachScene = SceneUtility.GetScenePathByBuildIndex(i).Split('/');


            Debug.LogError("[TrackManagerScript] Found " + eachScene[eachScene.Length - 1].Replace(".unity", "").Replace("(Demo)", ""));
        }

        return hasCollected;
    }
    #endregion

    //__________________________________________________________
    //__________________________________________________________
    //  GUI Voting
    //__________________________________________________________
    //__________________________________________________________

    #region GUI Voting
    void OnGUI()
    {

        if (VotingGUIActive == false)
            return;

        if (SceneManager.GetActiveScene().name.Contains("RKR - Esports Lobby") == false)
            return;

        // Only the width of areaRect is used, to cap the grid's width.
        Rect areaRect = new Rect(Screen.width / 16f, Screen.height / 16f, Screen.width*(7.0f/8.0f), Screen.height*(7.0f/8.0f));
        // The area is inset by 1/32 of the screen on each side; at 1920x1080 it starts at (60,
        // 33.75) and is 1800 wide.
        GUILayout.BeginArea(new Rect(Screen.width / 32f, Screen.height / 32f, Screen.width*(15.0f/16.0f), Screen.height*(15.0f/16.0f)));


        scrollSpot = GUILayout.BeginScrollView(scrollSpot);

        GUILayout.BeginHorizontal();


        GUILayout.FlexibleSpace();

        GUILayout.BeginVertical();

        GUILayout.FlexibleSpace();

        if (selectGridInt == -1)
        {
            // While nothing is selected, SelectionGrid returns -1 until a cell is clicked, and
            // then returns that cell's index.
            selectGridInt = GUILayout.SelectionGrid(selectGridInt, playableTracks, gridSpots, sampleSkin.button, GUILayout.MaxWidth(areaRect.width));
        }
        else
        {
            // On the next GUI pass the chosen grid is redrawn with customStyles[3], so the skin
            // must have at least four custom styles.
            GUILayout.SelectionGrid(selectGridInt, playableTracks, gridSpots, sampleSkin.customStyles[3], GUILayout.MaxWidth(areaRect.width));

            if (PhotonNetwork.IsConnected)
            {
                // With AllBuffered, every client, including players who join later, runs CastVote
                // for this choice.
                photonView.RPC("CastVote", RpcTarget.AllBuffered, selectGridInt);
            }
            else
            {
                if (m_debugChannel)
                    m_debugChannel.Raise(this, m_availableTrackNames[selectGridInt] + " selected! Loading scene...", DebugChannelSO.Severity.Log);

                // Offline, the chosen scene loads straight away by name, without voting.
                SceneManager.LoadScene(m_availableTrackNames[selectGridInt]);
            }

            // Hiding the GUI here means each client sends only one vote.
            VotingGUIActive = false;
        }

        GUILayout.FlexibleSpace();

        GUILayout.EndVertical();

        GUILayout.FlexibleSpace();

        GUILayout.EndHorizontal();



        GUILayout.EndScrollView();

        GUILayout.EndArea();
    }

    /// <summary>
    /// WaitForSecondsRealtime waits two real seconds even when Time.timeScale is zero. The
    /// loadSceneCalled flag makes later calls stop at once.
    /// </summary>
    IEnumerator LoadRacetrack(int trackNum)
    {
        if (loadSceneCalled)
            yield break;

        loadSceneCalled = true;

        yield return new WaitForSecondsRealtime(2f);

        SceneManager.LoadScene(m_availableTrackNames[trackNum]);
    }

    [PunRPC]
    public void CastVote(int trackSceneNum)
    {
        // Indices from other clients are range-checked, and this check also covers the case where
        // the vote array was never built.
        if (trackVotes == null || trackSceneNum < 0 || trackSceneNum >= trackVotes.Length)
            return;

        trackVotes[trackSceneNum].AddVote(1);

        if (m_debugChannel)
            m_debugChannel.Raise(this, trackVotes[trackSceneNum].tally + " votes for " + trackVotes[trackSceneNum].name, DebugChannelSO.Severity.Log);

        for (int i = 0; i < trackVotes.Length; i++)
        {
            // A track only takes the lead with a strictly higher tally, so ties keep the current
            // leader. For example, with tallies [0,0,0], a vote for track 2 makes it lead at 1; a
            // later vote for track 1 ties at 1 and track 2 keeps the lead. Because Vote is a
            // class, leadingVote points at an array element, and its tally stays current.
            if (leadingVote.tally < trackVotes[i].tally)
                leadingVote = trackVotes[i];
        }

        selectedLevel = leadingVote.name;

        if (m_debugChannel)
            m_debugChannel.Raise(this, "Vote received for " + selectedLevel, DebugChannelSO.Severity.Log);
    }


    #endregion
}

[System.Serializable]
public class Vote
{
    public string name;
    public int tally;

    /// <summary>
    /// Holds a scene name and its running tally; AddVote adds the given value, which may be any
    /// integer.
    /// </summary>
    public Vote(string voteName, int voteTally)
    {
        name = voteName;
        tally = voteTally;
    }

    public void AddVote(int value)
    {
        tally += value;
    }
}

//Accepts a server certificate only when its chain verifies against the trusted roots
public class ForceAcceptAll : CertificateHandler
{

    /// <summary>
    /// Unity calls this for each UnityWebRequest that has this handler attached, and returning
    /// false makes the request fail.
    /// </summary>
    protected override bool ValidateCertificate(byte[] certificateData)
    {
        return new System.Security.Cryptography.X509Certificates.X509Certificate2(certificateData).Verify();
    }
}

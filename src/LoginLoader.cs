/*
 * Chooses which startup screen to show by checking this client's version against one fetched over
 * the web. Awake either refreshes stats for an already signed-in PlayFab session or runs
 * CheckGameVersion. CheckGameVersion downloads JSON into a GameVersion, compares it with
 * GameVersion.ClientVersion, and calls SetActiveCanvas to show either the login canvas or the
 * out-of-date canvas. Each outcome is also reported through the optional debug channel.
 */
using System.Threading.Tasks;
using UnityEngine;
using PlayFab;
using UnityEngine.Networking;

public class LoginLoader : MonoBehaviour
{
    [Header("Login Canvases")]
    [SerializeField] 
    private GameObject m_loadingCanvas = null;
    [SerializeField] 
    private GameObject m_loginCanvas = null;
    [SerializeField] 
    private GameObject m_oldVersionCanvas = null;
    
    [Header("Login Data")]
    [ReadOnly, SerializeField] 
    private PlayerStats m_playerStats = null;

    [Header("Debug")]
    [SerializeField]
    private DebugChannelSO m_debugChannel = null;

    private void Awake()
    {
        // A signed-in session skips the version check entirely and leaves the canvases as they
        // are.
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            // A PlayerStats reference set in the inspector is reused, and only a missing one is
            // looked up in the scene.
            if (!m_playerStats)
            {
                m_playerStats = FindObjectOfType<PlayerStats>();
            }
            m_playerStats.GetPlayerStats();
        }
        else
        {
            m_playerStats = FindObjectOfType<PlayerStats>();
            CheckGameVersion();
        }
    }

    /// <summary>
    /// Async void: exceptions, for example from int.Parse, are not returned to a caller. When
    /// _requireCert is false, ForceAcceptAll checks the certificate's chain.
    /// </summary>
    private async void CheckGameVersion(bool _requireCert = true)
    {
        using UnityWebRequest request = UnityWebRequest.Get($"https://studio.example/files/kart-racers-version.json");
        // The replacement certificate handler is attached only when the caller passes false; Awake
        // uses the default, so its request keeps Unity's default certificate validation.
        if (!_requireCert) request.certificateHandler = new ForceAcceptAll();
        // The request is started without being awaited, and the loop below yields repeatedly until
        // isDone, so Unity keeps running while the download is pending.
        request.SendWebRequest();

        while (!request.isDone)
            await Task.Yield();

        // A response that does not parse into a GameVersion takes the null branch, which still
        // shows the login canvas rather than blocking the user.
        GameVersion gameVersion = JsonUtility.FromJson<GameVersion>(request.downloadHandler.text);
        if (gameVersion == null)
        {
            // Every report is guarded, so a missing debug channel only skips the message and never
            // skips the canvas change.
            if (m_debugChannel)
            {
                m_debugChannel.Raise(
                    this,
                    new[]{
                        "Web request failed!",
                        "Unable to verify server version. Client may be out of date.",
                        "Please download the most recent build from https://downloads.example/fl/latest"
                    },
                    DebugChannelSO.Severity.Error
                );
            }
            SetActiveCanvas(m_loginCanvas);
            return;
        }
            
        // Any server version containing a dot is accepted without comparison, and the login canvas
        // is shown.
        if (gameVersion.version.Contains("."))
        {
            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, new[] { 
                    "Client version validated!",
                    "Server version still using old naming conventions.",
                }, DebugChannelSO.Severity.Log);
            }
            SetActiveCanvas(m_loginCanvas);
            return;
        }
        string serverVersion = gameVersion.version;
            
        string[] serverSplit = serverVersion.Split('_');
        string[] gameSplit = GameVersion.ClientVersion.Split('_');

        // Both values must split into exactly three underscore-separated parts; any other count
        // shows the out-of-date canvas.
        if (gameSplit.Length != 3 || serverSplit.Length != 3)
        {
            if (m_debugChannel)
            {
                m_debugChannel.Raise(
                    this,
                    new[]
                    {
                        "Client version failed to validate!",
                        "Client and Server versions do not use the same naming conventions."
                    },
                    DebugChannelSO.Severity.Log
                );
            }
            SetActiveCanvas(m_oldVersionCanvas);
            return;
        }
        
        //  check date components
        for (int i = 0; i < 3; ++i)
        {
            // Parts are compared left to right as integers, so the first differing part decides.
            // For example, server 3_2_1 against client 3_1_9 is equal at part 0, then 2 > 1 at
            // part 1 shows the out-of-date canvas.
            int serverPart = int.Parse(serverSplit[i]);
            int gamePart = int.Parse(gameSplit[i]);
            if (serverPart < gamePart)
            {
                // A newer client ends the comparison and counts as valid. Client 3_4_0 against
                // server 3_2_9 stops at 2 < 4, and the later 9 > 0 is never checked.
                break;
            }
            if (serverPart > gamePart)
            {
                if (m_debugChannel)
                {
                    m_debugChannel.Raise(
                        this,
                        new[]
                        {
                            "Client version failed to validate!",
                            "Please update to the latest version."
                        },
                        DebugChannelSO.Severity.Error
                    );
                }
                SetActiveCanvas(m_oldVersionCanvas);
                return;
            }
        }
        // Reached after an early break or when all three parts are equal.
        if (m_debugChannel)
        {
            m_debugChannel.Raise(
                this,
                new[]
                {
                    "Client version validated!",
                    $"Server version: {serverVersion} | Client version: {GameVersion.ClientVersion}"
                },
                DebugChannelSO.Severity.Log
            );
        }
        SetActiveCanvas(m_loginCanvas);
    }

    private void SetActiveCanvas(GameObject canvas)
    {
        // Only the canvas passed in stays active, and a canvas that is none of these three hides
        // all of them; all three fields must be assigned.
        m_loadingCanvas.SetActive(canvas == m_loadingCanvas);
        m_loginCanvas.SetActive(canvas == m_loginCanvas);
        m_oldVersionCanvas.SetActive(canvas == m_oldVersionCanvas);
    }

    public void GoToDownloadPage()
    {
        Application.OpenURL("https://www.studio.example/esports");
    }
}

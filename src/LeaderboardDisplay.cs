using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Spawns one LeaderboardButton per RacerCore in the scene and shows or hides them all together.
/// </summary>
public class LeaderboardDisplay : MonoBehaviour
{
    [Header("Spectator Info"), SerializeField] private SpectatorController m_spectatorController = null;
    [Header("Button Data"), SerializeField] private LeaderboardButton m_buttonPrefab = null;
    /// <summary>
    /// Unity does not serialize Dictionary, so this map lives only at runtime and starts empty
    /// every session.
    /// </summary>
    [SerializeField] private Dictionary<RacerCore, LeaderboardButton> m_racerButtons = new Dictionary<RacerCore, LeaderboardButton>();
    [SerializeField] private float m_buttonMoveTime = 0.2f;
    [SerializeField] private float m_buttonSpacing = 28f;
    [Header("Leaderboard Data"), SerializeField] private SceneField m_lobbyScene = null;
    [Header("Leaderboard Settings"), SerializeField] private List<Color> m_placeColors = new List<Color>();
    [SerializeField] private Vector2 m_screenOffset = new Vector2(0f, 140f);
    [Header("Debug"), SerializeField] private DebugChannelSO m_debugChannel = null;

    public SpectatorController SpectatorController { get => m_spectatorController; }
    public Color[] PlaceColors { get => m_placeColors.ToArray(); }
    public float ButtonMoveTime { get => m_buttonMoveTime; }
    public float ButtonSpacing { get => m_buttonSpacing; }
    public Vector3 ScreenOffset { get => m_screenOffset; }

    /// <summary>
    /// Reads visibility from the first child button, or from this object when there are none; the
    /// setter only toggles the buttons.
    /// </summary>
    public bool LeaderboardActive
    {
        get
        {
            if (transform.childCount > 0)
            {
                return transform.GetChild(0).gameObject.activeInHierarchy;
            }
            else
            {
                return gameObject.activeInHierarchy;
            }
        }
        set
        {
            foreach(var _button in m_racerButtons.Values)
            {
                _button.gameObject.SetActive(value);
            }
        }
    }

    private void Start()
    {
        // Buttons that already exist start hidden, but buttons created later in Update are not
        // hidden by this.
        LeaderboardActive = false;
    }

    private void Update()
    {
        // Skip if we don't have a button prefab reference.
        if (m_buttonPrefab == null)
        {
            return;
        }

        // Get all Karts and loop through them to check if we need to create a button for it.
        RacerCore[] t_kartRacers = FindObjectsOfType<RacerCore>();
        // A count mismatch triggers the scan, which first drops the entry and row of every racer
        // that is gone.
        if (t_kartRacers.Length != m_racerButtons.Count)
        {
            foreach (RacerCore _racer in new List<RacerCore>(m_racerButtons.Keys))
            {
                if (_racer) continue;
                if (m_racerButtons[_racer]) Destroy(m_racerButtons[_racer].gameObject);
                m_racerButtons.Remove(_racer);
            }

            foreach (RacerCore _racer in t_kartRacers)
            {
                // If we don't have a button for this racer, create one.
                if (!m_racerButtons.ContainsKey(_racer))
                {
                    CreateButtonForRacer(_racer);
                }
            }
        }
    }

    /// <summary>
    /// The start slot uses the current racer count, so a new row appears at the last place until
    /// placement events move it.
    /// </summary>
    private void CreateButtonForRacer(RacerCore _racer)
    {
        // Instantiate the button.
        var t_button = Instantiate(m_buttonPrefab.gameObject, transform).GetComponent<LeaderboardButton>();

        // Place it below the current racers.
        t_button.transform.position = new Vector3(ScreenOffset.x, 471 - ScreenOffset.y - (FindObjectsOfType<RacerCore>().Length * m_buttonSpacing));

        // Add it to our racers dictionary.
        m_racerButtons.Add(_racer, t_button);

        t_button.SetTarget(_racer);
    }

    private void OnEnable()
    {
    }
    private void OnDisable()
    {
    }
}

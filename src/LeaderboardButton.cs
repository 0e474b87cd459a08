using System.Collections;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

/// <summary>
/// Per-button state record for a leaderboard entry; nothing in these files constructs or reads it.
/// </summary>
public class ButtonInfo
{
    public TextMeshProUGUI name;
    public TextMeshProUGUI placeNumber;
    public Vector3 goalPosition;
    public RectTransform rectTransform;
    public RacerCore kart;
    public int position;
    public bool active;
    public bool moving;
    public bool completed;
    public ButtonInfo(TextMeshProUGUI name, TextMeshProUGUI placeNumber, Vector3 goalPosition, RectTransform rectTransform, RacerCore kart = null, int position = 0, bool active = false, bool moving = false, bool completed = false)
    {
        this.name = name;
        this.placeNumber = placeNumber;
        this.goalPosition = goalPosition;
        this.rectTransform = rectTransform;
        this.kart = kart;
        this.position = position;
        this.active = active;
        this.moving = moving;
        this.completed = completed;
    }
}

/// <summary>
/// One leaderboard row that follows a single racer's placement and lets a spectator switch the
/// camera to that racer.
/// </summary>
public class LeaderboardButton : MonoBehaviour
{
    [Header("Components"), SerializeField] private TextMeshProUGUI m_nameText = null;
    [SerializeField] private TextMeshProUGUI m_placeText = null;
    [Header("Target"), SerializeField] private RacerCore m_racer = null;
    [Header("Button Settings"), SerializeField, Min(0)] private float m_translateSpeed = 0f;
    [Header("Debug"), SerializeField] private DebugChannelSO m_debugChannel = null;

    private LeaderboardDisplay m_leaderboardDisplay = null;
    private SpectatorController m_spectatorController = null;
    private IEnumerator co_waitToDestroyIfNoTarget = null;
    private IEnumerator co_smoothMoveToPosition = null;

    /// <summary>
    /// The parent lookup runs in Start, so a button created under a LeaderboardDisplay must stay
    /// its direct child.
    /// </summary>
    private void Start()
    {
        // Get our reference to our parent leaderboard display.
        m_leaderboardDisplay = transform.parent.GetComponent<LeaderboardDisplay>();

        // If we don't have a parent (maybe it was destroyed, or we were just instantiated in another way),
        // destroy garbage objects like this and return.
        if (!m_leaderboardDisplay)
        {
            Destroy(gameObject);
            return;
        }

        // Kept in a field so HandleRacerFinish can stop this exact coroutine instance.
        co_waitToDestroyIfNoTarget = WaitToDestroyIfNoTarget();
        StartCoroutine(co_waitToDestroyIfNoTarget);
    }

    /// <summary>
    /// Gives SetTarget one real-time second to assign a racer, then removes the row once that racer
    /// object is destroyed.
    /// </summary>
    private IEnumerator WaitToDestroyIfNoTarget()
    {
        // Wait for one second for a target to be set.
        yield return new WaitForSecondsRealtime(1f);

        // While the target racer still exists, wait each frame.
        while (m_racer) yield return null;

        // When the target racer is gone, destroy this button.
        Destroy(gameObject);
    }

    /// <summary>
    /// Initializes the button for the current target.
    /// </summary>
    /// <param name="_racer">This button's target racer.</param>
    public void SetTarget(RacerCore _racer)
    {
        // Destroy this button if there isn't a valid target.
        if (_racer == null)
        {
            Destroy(gameObject);
            return;
        }

        // Set our target and subscribe to it's updates for changing placements and completion.
        m_racer = _racer;
        // OnDestroy removes these subscriptions if the button goes before the racer.
        m_racer.OnPlacementChanged += MoveToPlacement;
        m_racer.OnRaceCompleted += HandleRacerFinish;

        // Set the base target name.
        m_nameText.text = "Mystery Racer";

        // If we have a valid photon view on the target, we can attempt to get their custom name.
        if (m_racer.photonView)
        {
            // Get the 'display name'. If it doesn't exist (should NEVER happen), then skip it.
            m_racer.photonView.Owner.CustomProperties.TryGetValue("DisplayName", out var name);
            // TryGetValue leaves name null when the key is absent, so the placeholder name stays.
            if (name != null)
            {
                // Set the local text to the racer's display name.
                m_nameText.text = name as string;
            }
        }

        // Make sure that we're able to be clicked on, and set our button behaviors.
        Button t_button = GetComponent<Button>();
        // Adds a Button at runtime when the prefab lacks one, so clicks always reach ButtonClick.
        if (!t_button) t_button = gameObject.AddComponent<Button>();

        // Clearing first keeps a repeated SetTarget call from stacking several click handlers.
        t_button.onClick.RemoveAllListeners();
        t_button.onClick.AddListener(() => ButtonClick());

        // Find how many Kart Racer objects there are in the scene to base our placement location on.
        MoveToPlacement(FindObjectsOfType<RacerCore>().Length);
    }

    /// <summary>
    /// Looks up the spectator controller lazily on click, because it may only exist once the local
    /// player is spectating.
    /// </summary>
    private void ButtonClick()
    {
        // Skip if we don't have a spectator controller (maybe we switched in the middle of the race, or we're actually a racer).
        if (!m_spectatorController)
        {
            m_spectatorController = FindObjectOfType<SpectatorController>();

            // Return if we don't have a spectator controller still and print out the error.
            if (!m_spectatorController)
            {
                // Print an error if the debug channel is set in the inspector.
                if (m_debugChannel) m_debugChannel.Raise(this, "Clicked on a button, but can't find the spectator controller!", DebugChannelSO.Severity.Error);
                return;
            }
        }

        // Set the spectator controller's racer target to this button's racer.
        m_spectatorController.SetCurrentTarget(m_racer.transform, m_nameText.text);
    }

    /// <summary>
    /// Starts the slide before any placement event arrives, parking the row at the slot equal to
    /// the racer count, the last place.
    /// </summary>
    private void MoveToPlacement(int _place)
    {
        // Change the text of our place number to this place.
        m_placeText.text = _place.ToString();

        // If we're already in a smooth moving coroutine, stop it.
        if (co_smoothMoveToPosition != null)
        {
            // Only one slide may run at a time; otherwise two coroutines would fight over the
            // position.
            StopCoroutine(co_smoothMoveToPosition);
            co_smoothMoveToPosition = null;
        }

        // Start our coroutine.
        co_smoothMoveToPosition = SmoothMoveTowardPosition(_place);
        StartCoroutine(co_smoothMoveToPosition);
    }

    /// <summary>
    /// Slides the row toward the slot for the given place at m_translateSpeed units per second, one
    /// frame at a time.
    /// </summary>
    private IEnumerator SmoothMoveTowardPosition(int _place)
    {
        // Skip if we don't have a leaderboard displayer.
        if (!m_leaderboardDisplay) yield break;

        // Find our target position.
        var t_TargetPosition = new Vector3(m_leaderboardDisplay.ScreenOffset.x, 471 - m_leaderboardDisplay.ScreenOffset.y - (_place * m_leaderboardDisplay.ButtonSpacing));
        // Print message if the debug channel is set in the inspector.
        if (m_debugChannel) m_debugChannel.Raise(this, "Moving to " + _place + " at " + t_TargetPosition, DebugChannelSO.Severity.Log);

        // Keep moving until reaching the target position.
        while (transform.position != t_TargetPosition)
        {
            // Capping the step at speed times deltaTime lands exactly on the target, so the !=
            // test can end. Example: speed 200 and a 0.02 s frame give at most 4 units per frame.
            // A speed of 0 never arrives.
            var t_Displacement = Vector3.ClampMagnitude(t_TargetPosition - transform.position, m_translateSpeed * Time.deltaTime);

            // Translate works in local space by default, so this assumes the row's axes match
            // world axes, since the target is a world position.
            transform.Translate(t_Displacement);
            yield return null;
        }

        // We've completed our coroutine, so if something calls us again later we can start it again.
        co_smoothMoveToPosition = null;
    }

    /// <summary>
    /// Called when the target racer has finished the race.
    /// Removes the placement subscription and stops the grace period coroutine.
    /// </summary>
    private void HandleRacerFinish()
    {
        // Since the racer has completed, remove our event subscription to it.
        m_racer.OnPlacementChanged -= MoveToPlacement;

        // Since we have a target, we can stop this grace period.
        StopCoroutine(co_waitToDestroyIfNoTarget);
    }

    private void OnDestroy()
    {
        // Stop the racer calling into this row once it is gone.
        if (!m_racer) return;
        m_racer.OnPlacementChanged -= MoveToPlacement;
        m_racer.OnRaceCompleted -= HandleRacerFinish;
    }
}

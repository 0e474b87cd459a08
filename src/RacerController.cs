/*
 * Reads local axis and button input each frame, turns it into drift, fire, boost and charge states
 * for one kart, and reports changes through delegate events. Update runs only for the local racer,
 * in the order UpdateInputs, DeriveStates, HandleDriftAdjustments. Remote copies get XYInput and
 * the state flags from OnPhotonSerializeView instead. The state flags change only in the private
 * Start/End handlers, which OnEnable subscribes to the controller's own events, so invoking an
 * event both sets the flag and notifies any UI listener. Disabled gates DeriveStates and is
 * switched by race completion, forced moves and the countdown.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;
using UnityEngine.SceneManagement;

public class RacerController : RacerCoreFeature
{
    // Actions for the UI to connect to when creating new elements
    public delegate void OnBoostEndAction();
    public delegate void OnBoostStartAction();
    public delegate void OnChargeEndAction();
    public delegate void OnChargeStartAction();
    public delegate void OnDriftEndAction();
    /// <summary>
    /// _right is true when HorizontalInput was positive at the moment the drift began.
    /// </summary>
    public delegate void OnDriftStartAction(bool _right);
    public delegate void OnFireEndAction();
    public delegate void OnFireStartAction();
    /// <summary>
    /// _boost carries jump-and-fire held together when sent from UpdateInputs, but the Boosting
    /// state when sent from EnableKart.
    /// </summary>
    public delegate void OnInputUpdateAction(Vector2 _dir, bool _boost);
    public delegate void OnKartDisabledAction(float _duration);
    public delegate void OnKartEnabledAction();
    public delegate void OnResetAction();
    public delegate void OnEmoteAction(int _index);

    // Input holders
    [Header("Input Tracking")]
    [Tooltip("Holds the current horizontal/vertical inputs.")]
    [ReadOnly] public Vector2 XYInput;

    /// <summary>
    /// Unadjusted axis values from the last UpdateInputs. They are used to detect change for
    /// OnInputUpdate and are exposed through HorizontalInput and VerticalInput, so the drift
    /// rewrite of XYInput.x never feeds back into drift decisions.
    /// </summary>
    [Header("Persistent Values")]
    [Tooltip("Retains Raw inputs.")]
    [ReadOnly, SerializeField] Vector2 m_rawXYInput = Vector2.zero;

    [Tooltip("Distance from center that an input axis will consider to be zero.")]
    [Range(0, 1)] public float DeadzoneThreshold;

    [Tooltip("Length of time between a key press and release that constitutes a tap versus a hold.")]
    [Range(0, 0.5F)] public float TapThreshold;

    [Space, Tooltip("Holds the current Fire input.")]
    [ReadOnly, SerializeField] bool m_fireInput = false;
    /// <summary>
    /// Seconds Fire3 has been held after its first pressed frame. UpdateInputs adds Time.deltaTime
    /// and LateUpdate zeroes it once the button is up.
    /// </summary>
    float m_fireHeldTime = 0;

    [Tooltip("Holds the current Jump input.")]
    [ReadOnly, SerializeField] bool m_jumpInput = false;
    /// <summary>
    /// Same scheme as m_fireHeldTime, for the Jump axis.
    /// </summary>
    float m_jumpHeldTime = 0;

    // State Information
    [Header("Kart Control State")]
    [Tooltip("Keeps track of whether or not the player is disabled. While disabled, movement and charging behaviors are not executed.")]
    [ReadOnly] public bool Disabled;

    [Tooltip("Keeps track of whether or not the player is resetting their position. Kart is disabled during this movement.")]
    [ReadOnly] public bool Resetting;

    [Tooltip("Keeps track of whether or not the player is drifting. While drifting, a persistent rotation is applied and charge level is increased.")]
    [ReadOnly] public bool Drifting;
    /// <summary>
    /// Each started/ended pair marks the frame a state began or ended. DeriveStates clears all
    /// eight at the start of every run that is not skipped for being disabled.
    /// </summary>
    [ReadOnly, SerializeField] bool m_startedDrifting = false;
    [ReadOnly, SerializeField] bool m_endedDrifting = false;

    [Tooltip("Keeps track of whether or not the player is drifting to the left or right.")]
    [ReadOnly] public bool DriftRight;

    [Tooltip("Keeps track of whether or not the player is firing up an item.")]
    [ReadOnly] public bool Firing;
    [ReadOnly, SerializeField] bool m_startedFiring = false;
    [ReadOnly, SerializeField] bool m_endedFiring = false;

    [Tooltip("Keeps track of whether or not the player is boosting. While boosting, charging behaviors are disabled.")]
    [ReadOnly] public bool Boosting;
    [ReadOnly, SerializeField] bool m_startedBoosting = false;
    [ReadOnly, SerializeField] bool m_endedBoosting = false;

    [Tooltip("Keeps track of whether or not the player is charging. This only occurs while drifting and not holding down the Fire Input")]
    [ReadOnly] public bool Charging;
    [ReadOnly, SerializeField] bool m_startedCharging = false;
    [ReadOnly, SerializeField] bool m_endedCharging = false;

    /// <summary>
    /// Handed to OnKartDisabled listeners as the duration when DisableKart fires.
    /// </summary>
    [Tooltip("The remaining amount of time that the kart is disabled for.")]
    [ReadOnly, SerializeField]
    float m_disabledTime;

    // Event Reporting
    public OnKartDisabledAction OnKartDisabled;
    public OnKartEnabledAction OnKartEnabled;
    public OnResetAction OnReset;
    public OnDriftStartAction OnDriftStart;
    public OnDriftEndAction OnDriftEnd;
    public OnFireStartAction OnFireStart;
    public OnFireEndAction OnFireEnd;
    public OnBoostStartAction OnBoostStart;
    public OnBoostEndAction OnBoostEnd;
    public OnChargeStartAction OnChargeStart;
    public OnChargeEndAction OnChargeEnd;
    public OnEmoteAction OnEmote;
    public OnInputUpdateAction OnInputUpdate;

    // Coroutine holders
    IEnumerator co_chargeEnergy;
    IEnumerator co_disable;

    // Debuugging
    [Header("Debug")]
    [SerializeField]
    DebugChannelSO m_debugChannel;

    // Local Output
    public float HorizontalInput
    {
        get { return m_rawXYInput.x; }
    }
    public float VerticalInput
    {
        get { return m_rawXYInput.y; }
    }

    /// <summary>
    /// Self-subscriptions make each state event also set or clear its flag. Every handler added
    /// here is removed in OnDisable, so re-enabling does not stack duplicates.
    /// </summary>
    private void OnEnable()
    {
        base.OnEnable();
        OnBoostStart += StartBoost;
        OnBoostEnd += EndBoost;
        OnDriftStart += StartDrift;
        OnDriftEnd += EndDrift;
        OnFireStart += StartFire;
        OnFireEnd += EndFire;
        OnChargeStart += StartCharge;
        OnChargeEnd += EndCharge;
        // Race completion and the start of a forced move disable the kart; the end of a forced
        // move enables it. The countdown subscription is made only if a CountdownDisplay exists
        // when the component is enabled.
        Core.OnRaceCompleted += DisableKart;
        Core.Motor.OnForcedMoveStart += DisableKart;
        Core.Motor.OnForcedMoveEnd += EnableKart;

        CountdownDisplay _timer = FindObjectOfType<CountdownDisplay>();
        if (_timer)
        {
            _timer.OnCountdownEnd += EnableKart;
        }
    }

    private void OnDisable()
    {
        base.OnDisable();
        OnBoostStart -= StartBoost;
        OnBoostEnd -= EndBoost;
        OnDriftStart -= StartDrift;
        OnDriftEnd -= EndDrift;
        OnFireStart -= StartFire;
        OnFireEnd -= EndFire;
        Core.OnRaceCompleted -= DisableKart;
        Core.Motor.OnForcedMoveStart -= DisableKart;
        Core.Motor.OnForcedMoveEnd -= EnableKart;
        OnChargeStart -= StartCharge;
        OnChargeEnd -= EndCharge;

        CountdownDisplay _timer = FindObjectOfType<CountdownDisplay>();
        if (_timer)
        {
            _timer.OnCountdownEnd -= EnableKart;
        }
    }

    private void Start()
    {
        // In a countdown scene whose name lacks "Lobby", the local kart starts disabled and waits
        // for OnCountdownEnd, subscribed in OnEnable, to enable it.
        if (FindObjectOfType<CountdownDisplay>())
        {
            if (!SceneManager.GetActiveScene().name.Contains("Lobby")
                && Core.IsLocal)
            {
                DisableKart();
            }
        }
    }

    private void Update()
    {
        // Remote copies skip all input work. Their state comes from the network stream.
        if (!Core.IsLocal) { return; }


        UpdateInputs();
        DeriveStates();
        // Runs after DeriveStates so drift entry and exit read raw input. Only then is XYInput.x
        // rewritten for the motor and the network.
        HandleDriftAdjustments();
    }

    private void LateUpdate()
    {
        if (!Core.IsLocal) { return; }


        // Held times are zeroed here rather than on release in UpdateInputs, so a held time stays
        // readable for the rest of the release frame.
        if (!m_jumpInput && m_jumpHeldTime > 0)
            m_jumpHeldTime = 0;

        if (!m_fireInput && m_fireHeldTime > 0)
            m_fireHeldTime = 0;

    }

    void UpdateInputs()
    {
        bool _update = false;
        // Any change of these axis values between frames marks an update, not only a press or
        // release.
        Vector2 _newRawInput = new Vector2(
            Input.GetAxis("Horizontal"), 
            Input.GetAxis("Vertical"));

        if (_newRawInput != m_rawXYInput)
        {
            _update = true;
        }

        XYInput = m_rawXYInput = _newRawInput;

        // The first pressed frame only sets the flag and reports an update. Later frames add to
        // the held time, so the held time trails the real hold by one frame.
        if (Input.GetAxis("Jump") > 0)
        {
            if (!m_jumpInput)
            {
                _update = true;
                m_jumpInput = true;
            }
            else
                m_jumpHeldTime += Time.deltaTime;
        }
        else
        {
            if (m_jumpInput)
            {
                _update = true;
            }
            m_jumpInput = false;
        }

        if (Input.GetAxis("Fire3") > 0)
        {
            if (!m_fireInput)
            {
                _update = true;
                m_fireInput = true;
            }
            else
                m_fireHeldTime += Time.deltaTime;
        }
        else
        {
            if (m_fireInput)
            {
                _update = true;
            }
            m_fireInput = false;
        }

        // Checks keys "1" to "9" in order and emits only the lowest one pressed this frame. The
        // key "0" is not checked.
        for (int i = 1; i < 10; i++)
        {
            if (Input.GetKeyDown(i.ToString()))
            {
                OnEmote?.Invoke(i);
                break;
            }
        }

        if (Input.GetKeyDown(KeyCode.R))
        {
            OnReset?.Invoke();
        }

        // Emotes and reset above still fire while disabled. Only the input-update event is
        // suppressed.
        if (Disabled)
            _update = false;


        if (_update)
            OnInputUpdate?.Invoke(m_rawXYInput, m_jumpInput && m_fireInput);
    }


    #region Control State
    /// <summary>
    /// Clears Disabled without a guard and re-sends the current input with Boosting, so listeners
    /// resync after a pause. Repeated calls raise the events each time.
    /// </summary>
    public void EnableKart()
    {
        Disabled = false;

        OnKartEnabled?.Invoke();

        OnInputUpdate?.Invoke(m_rawXYInput, Boosting);

        if (m_debugChannel)
        {
            m_debugChannel.Raise(this, "Racer Enabled!",
                DebugChannelSO.Severity.Log);
        }
    }
    /// <summary>
    /// Does nothing when already disabled. Each active state is ended through its event, whose
    /// subscribed handler clears the flag, because DeriveStates returns early while disabled and
    /// would otherwise leave those flags set.
    /// </summary>
    public void DisableKart()
    {
        if (!Disabled)
        {
            Disabled = true;

            if (Drifting)
                OnDriftEnd?.Invoke();
            if (Boosting)
                OnBoostEnd?.Invoke();
            if (Firing)
                OnFireEnd?.Invoke();
            if (Charging)
                OnChargeEnd?.Invoke();

            OnKartDisabled?.Invoke(m_disabledTime);

            if (m_debugChannel)
            {
                m_debugChannel.Raise(this, "Kart Disabled!",
                    DebugChannelSO.Severity.Log);
            }
        }
    }
    #endregion


    #region Event Invokers
    // Boosting
    void StartBoost()
    {
        if (m_debugChannel)
            m_debugChannel.Raise(this, "Start Boost!",
                DebugChannelSO.Severity.Log);

        Boosting = true;
    }
    void EndBoost()
    {
        if (m_debugChannel)
            m_debugChannel.Raise(this, "End Boost!",
                DebugChannelSO.Severity.Log);

        Boosting = false;
    }

    // Drifting
    void StartDrift(bool _right)
    {
        if (m_debugChannel)
            m_debugChannel.Raise(this, "Start Drift to the " +
                (_right ? "Right" : "Left") + "!",
                DebugChannelSO.Severity.Log);

        Drifting = true;
        DriftRight = _right;
    }
    void EndDrift()
    {
        if (m_debugChannel)
            m_debugChannel.Raise(this, "End Drift!",
                DebugChannelSO.Severity.Log);

        Drifting = false;
    }

    /// <summary>
    /// Replaces the steering with a fixed lean toward the drift side plus a quarter of the player's
    /// input scaled by Handling. For example, drifting right with x = 0.4 and Handling 1 gives 0.5
    /// + 0.1 = 0.6. Drifting left with x = -1 and Handling 2 gives -0.5 - 0.5 = -1.0.
    /// </summary>
    void HandleDriftAdjustments()
    {
        if (Drifting)
        {
            float _directionReference = DriftRight ? 0.5F : -0.5F;
            float _xInputAdjustment = (XYInput.x / 4) * Core.Motor.Handling;

            XYInput.x = (_directionReference + _xInputAdjustment);
        }
    }

    // Firing
    void StartFire()
    {
        if (m_debugChannel)
            m_debugChannel.Raise(this, "Start Firing!",
                DebugChannelSO.Severity.Log);

        Firing = true;
    }
    void EndFire()
    {
        if (m_debugChannel)
            m_debugChannel.Raise(this, "End Firing!",
                DebugChannelSO.Severity.Log);

        Firing = false;
    }

    // Charging
    void StartCharge()
    {
        if (m_debugChannel)
            m_debugChannel.Raise(this, "Start Charging!",
                DebugChannelSO.Severity.Log);

        Charging = true;
    }
    void EndCharge()
    {
        if (m_debugChannel)
            m_debugChannel.Raise(this, "End Charging!",
                DebugChannelSO.Severity.Log);

        Charging = false;
    }
    #endregion


    #region State Derivation
    /// <summary>
    /// Checks each state's exit rule when it is active and its entry rule otherwise, in the order
    /// boost, drift, fire, charge. The handlers run synchronously, so later blocks read flags that
    /// earlier blocks changed in this same call.
    /// </summary>
    void DeriveStates()
    {
        bool _active = true;

        // Input is disabled, do not proceed
        if (Disabled)
            return;
       
        // Reset state checks
        m_startedBoosting = m_startedDrifting = m_startedFiring = m_startedCharging =
            m_endedBoosting = m_endedDrifting = m_endedFiring = m_endedCharging = false;


        // Entry needs charge above 0.2, but exit waits until charge reaches 0. A charge of 0.1
        // cannot start a boost, yet an ongoing boost continues through it.
        if (Boosting == _active)
        {
            // Left Boosting State
            if (!m_jumpInput || !m_fireInput
                || Core.Motor.AdjustedCharge <= 0)
            {
                m_endedBoosting = true;
                OnBoostEnd?.Invoke();
            }
        }
        else
        {
            // Entered Boosting State
            if (m_jumpInput && m_fireInput
                && Core.Motor.AdjustedCharge > 0.2)
            {
                m_startedBoosting = true;
                OnBoostStart?.Invoke();
            }
        }

        // Entry needs Jump without Fire, |HorizontalInput| > 0.2 and speed above a quarter of
        // MaxSpeed. Exit needs only Jump released or speed at or below that quarter. With MaxSpeed
        // 40 the kart must exceed 10 to start and drops out at 10 or less.
        if (Drifting == _active)
        {
            // Left Drifting State
            if (Drifting)
            {
                if (!m_jumpInput
                    || Core.RigidBD.velocity.magnitude <= Core.Motor.MaxSpeed / 4)
                {
                    m_endedDrifting = true;
                    OnDriftEnd?.Invoke();
                }
            }
        }
        else
        {
            // Entered Drifting State
            if (m_jumpInput && !m_fireInput
                && Mathf.Abs(HorizontalInput) > 0.2F)
            {
                if (Core.RigidBD.velocity.magnitude > Core.Motor.MaxSpeed / 4)
                {
                    m_startedDrifting = true;
                    OnDriftStart?.Invoke(HorizontalInput > 0);
                }
            }
        }

        // Reads Boosting as already updated above, so a boost starting this frame ends firing in
        // the same frame.
        if (Firing == _active)
        {
            // Left Firing State
            if (!m_fireInput || Boosting)
            {
                m_endedFiring = true;
                OnFireEnd?.Invoke();
            }
        }
        else
        {
            // Entered Firing State
            if (m_fireInput && !Boosting)
            {
                m_startedFiring = true;
                OnFireStart?.Invoke();
            }
        }

        // Charging holds only while drifting with Fire up and no boost. It follows this frame's
        // drift result, so ending a drift ends charging in the same call.
        if (Charging == _active)
        {
            // Left Charging State
            if (m_fireInput || Boosting || !Drifting)
            {
                m_endedCharging = true;
                OnChargeEnd?.Invoke();
            }
        }
        else
        {
            // Entered Charging State
            if (!m_fireInput && !Boosting && Drifting)
            {
                m_startedCharging = true;
                OnChargeStart?.Invoke();
            }
        }
    }
    #endregion

    /// <summary>
    /// The owner writes five values and non-owners read them in the same order. Changing either
    /// side alone misaligns the stream. The XYInput sent is the current field, which carries the
    /// drift rewrite whenever HandleDriftAdjustments has applied it.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {// We own this player: send the others our data
            if (photonView && photonView.IsMine)
            {
                stream.SendNext(XYInput);
                stream.SendNext(Drifting);
                stream.SendNext(DriftRight);
                stream.SendNext(Boosting);
                stream.SendNext(Charging);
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
                XYInput = (Vector2)stream.ReceiveNext();
                Drifting = (bool)stream.ReceiveNext();
                DriftRight = (bool)stream.ReceiveNext();
                Boosting = (bool)stream.ReceiveNext();
                Charging = (bool)stream.ReceiveNext();
            }
            else
            {
                return;
            }
        }
    }
}

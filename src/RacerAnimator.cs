/*
 * Drives how a racer looks and sounds. Each LateUpdate it eases the kart mesh toward the physics
 * body's rotation, lowers the mesh while drifting, scales engine volume and pitch with speed, and
 * feeds steering and grounded values to the player Animator. It subscribes to controller and motor
 * events in OnEnable and removes the same handlers in OnDisable, so drift, boost, input, emote and
 * hazard events reach the sound, particle and spin code. Thruster particle systems found by tag
 * under the object get their size, rate and colour from the input direction and boost flag. The
 * local racer sends inputs, spins, emotes and cosmetic choices to other clients through Photon
 * RPCs, and those RPCs run the same code on the remote copies. A shared m_spinning flag is set by
 * the spin coroutine and cleared by the even-out coroutine, and while it is set the per-frame
 * rotation smoothing and all thruster input updates are skipped.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class RacerAnimator : RacerCoreFeature
{
    public delegate void OnSpinEndAction();

    public delegate void OnSpinStartAction();

    /// <summary>
    /// Set when SpinOut begins and cleared only when EvenOut has brought the mesh back in line with
    /// the body. While it is true, UpdateKart leaves rotation to the coroutines and
    /// SetThrusterInputs ignores every call.
    /// </summary>
    private bool m_spinning;

    [Header("Kart Components")]
    [Tooltip("Mesh Root for smoothed kart rotation")]
    [SerializeField] private Transform m_kart;

    [SerializeField] private SkinnedMeshRenderer m_kartMeshRenderer;

    private Vector3 m_lastKartPosition;

    private Quaternion m_lastKartRotation;

    [Tooltip("The location that the player will snap to when instantiated")]
    [SerializeField] private Transform m_playerSocket;

    [Tooltip("Thrusters")]
    [SerializeField] private List<Transform> m_thrusters = new List<Transform>();

    [Tooltip("A reference to the transform that represents the steering wheel.")]
    [SerializeField] private Transform m_steeringWheel;

    [Header("Kart Animation")]
    [Tooltip("The Animator used for the kart.")]
    public Animator KartAnimator;

    [Tooltip(
        "A smoothing factor that controls how quickly the kart mesh can rotate to match the angle of the checker.")]
    [Range(0.1f, 10.0f)]
    public float KartRotationSpeed;

    [Tooltip("The current smoothed height value of the kart.")]
    [ReadOnly]
    public float SmoothKartHeight;

    [SerializeField] private float m_defaultHeight;

    [SerializeField] private float m_driftingHeight;

    [Tooltip(
        "The axis, local to the steering wheel, around which the steering wheel should turn when steering.")]
    [ReadOnly]
    public Vector3 SteeringWheelRotationAxis;

    [Tooltip("The maximum angle in degrees that the steering wheel can be turned away from its default position, when the Steering input is either 1 or -1.")]
    [Range(0f, 180f)] public float MaxSteeringWheelAngle = 90f;

    [Tooltip("The current smoothed rotation value of the steering wheel.")]
    [ReadOnly]
    public float SmoothSteeringAngle;

    [Tooltip("The damping for the appearance of steering compared to the input.  The higher the number the less damping.")]
    [Range(0f, 30f)] public float SteeringAnimationDamping = 10;

    [Header("Settings")]
    [SerializeField]
    [Range(0f, 50f)]
    private float m_fxParticleRate = 10;

    [SerializeField]
    [Range(0f, 50f)]
    private float m_fxParticleSize = 10;

    /// <summary>
    /// Read by UpdateEmissionColors by index. 0 is the start colour for non-Glow particles, 1 and 2
    /// are the ends of their lifetime gradient, and 3 is the Glow start colour, so at least four
    /// entries are needed.
    /// </summary>
    public Color[] NormalRocketFXColors = new Color[4];
    /// <summary>
    /// Same index layout as the normal colours. It is used while boosting, when the gradient's
    /// alpha also fades out.
    /// </summary>
    public Color[] BoostRocketFXColors = new Color[4];

    //SFX
    [Header("Kart SFX")]

    [SerializeField] private AudioSource AudioRacerMove;
    [SerializeField] private AudioSource AudioDriftStart;
    bool noDriftStartRepeat = false;
    [SerializeField] private AudioSource AudioChargeStart;
    /// <summary>
    /// Looped while charging. MatchChargePitch raises its pitch as the charge grows.
    /// </summary>
    [SerializeField] private AudioSource AudioCharge;
    [SerializeField] private AudioSource AudioChargeComplete;
    [SerializeField] private AudioSource AudioBoostStart;
    [SerializeField] private AudioSource AudioBoostContinue;

    //End SFX


    [Header("Player Components")]
    [Tooltip("The player prefab included by default")]
    [SerializeField] private Transform m_player;

    [SerializeField] private SkinnedMeshRenderer m_playerMeshRenderer;
    [SerializeField] private MeshFilter m_hairMeshFilter;
    [SerializeField] private MeshRenderer m_hairMeshRenderer;

    [Header("Player Animation")]
    [Tooltip("The Animator used for the player.")]
    public Animator PlayerAnimator;

    [Tooltip("Hash code of the Player Animator's Steering property")]
    [ReadOnly]
    public static readonly int KASteeringHash = Animator.StringToHash("Steering");

    [Tooltip("Hash code of the Player Animator's Steering property")]
    [ReadOnly]
    public static readonly int KAGroundedHash = Animator.StringToHash("Grounded");

    [Header("Player SFX")]
    public AudioSource PlayerAudio;
    /// <summary>
    /// Clip lists that PlayPlayerAudioFromList chooses from at random.
    /// </summary>
    public List<AudioClip> AwClips;

    public List<AudioClip> LaughClips;

    public List<AudioClip> SurpriseClips;

    public List<AudioClip> WailClips;

    public List<AudioClip> WheeClips;

    [Tooltip("A list of available emotes")]
    public List<AnimationClip> EmoteList = new List<AnimationClip>();

    [Header("Inverse Kinematics")]
    [Tooltip("Enables the use of Inverse Kinematics")]
    public bool EnableIK;

    [Tooltip("If IK is enabled, defines a location that the player's head will attempt to look at.")]
    public Transform IKLookTarget;

    [Tooltip("The percentage of weight given to the head's IK head versus baked animation poses")]
    [Range(0f, 1f)]public float LookTightness;

    [Tooltip("If IK is enabled, defines a location that the player's right hand will attempt to grip at.")]
    public Transform RHandIKTarget;

    [Tooltip("The percentage of weight given to the right hand's IK position versus baked animation position")]
    [Range(0f, 1f)] public float RHandPosTightness;
    [Tooltip("The percentage of weight given to the right hand's IK rotation versus baked animation rotation")]
    [Range(0f, 1f)] public float RHandRotTightness;

    [Tooltip("If IK is enabled, defines a location that the player's left hand will attempt to grip at.")]
    public Transform LHandIKTarget;

    [Tooltip("The percentage of weight given to the left hand's IK position versus baked animation position")]
    [Range(0f, 1f)] public float LHandPosTightness;

    [Tooltip("The percentage of weight given to the left hand's IK position versus baked animation position")]
    [Range(0f, 1f)] public float LHandRotTightness;

    [Header("Debug")]
    [SerializeField] private DebugChannelSO m_debugChannel;

    private IEnumerator co_boostBlur;

    /// <summary>
    /// Handle for the running charge pitch coroutine. StartDriftFX checks it so two loops never run
    /// at once, EndDriftFX uses it to stop the loop, and the coroutine clears it when it ends.
    /// </summary>
    private IEnumerator co_matchChargePitch;
    /// <summary>
    /// Non-null while a spin started by StartSpinOut is running, which makes further hazard hits
    /// ignored until the spin finishes.
    /// </summary>
    private IEnumerator co_spin;
    /// <summary>
    /// Handle for the ease-back coroutine. StartSpinOut uses it to stop an ease-back in progress,
    /// and ReturnToFrontRotation uses it to avoid starting a second one.
    /// </summary>
    private IEnumerator co_evenOut;

    /// <summary>
    /// Invoked only by StartSpinOut, so a spin received through ReportSpin does not raise it.
    /// </summary>
    public OnSpinStartAction OnSpinStart;
    /// <summary>
    /// Raised by ReturnToFrontRotation when the 1.5 second spin ends, before the mesh has eased
    /// back to the front.
    /// </summary>
    public OnSpinEndAction OnSpinEnd;

    public Transform Kart => m_kart;

    public Transform Player => m_player;

    private float HorizontalDir => m_inputDir.x;

    private float VerticalDir => m_inputDir.y;

    private Vector2 m_inputDir;

    /// <summary>
    /// Hooks this component into the controller and motor events. The handlers run whenever those
    /// events fire, until OnDisable removes them.
    /// </summary>
    private void OnEnable()
    {
        base.OnEnable();

        Core.Controller.OnDriftStart += StartDriftFX;
        Core.Controller.OnDriftEnd += EndDriftFX;
        Core.Controller.OnBoostStart += StartBoostFX;
        Core.Controller.OnBoostEnd += EndBoostFX;
        Core.Controller.OnInputUpdate += SetThrusterInputs;
        Core.Controller.OnEmote += PlayEmote;
        Core.Motor.OnHitHazard += StartSpinOut;
    }

    /// <summary>
    /// Removes exactly the handlers added in OnEnable. A disabled racer then gets no callbacks, and
    /// re-enabling it does not register the handlers twice.
    /// </summary>
    private void OnDisable()
    {
        base.OnDisable();

        Core.Controller.OnDriftStart -= StartDriftFX;
        Core.Controller.OnDriftEnd -= EndDriftFX;
        Core.Controller.OnBoostStart -= StartBoostFX;
        Core.Controller.OnBoostEnd -= EndBoostFX;
        Core.Controller.OnInputUpdate -= SetThrusterInputs;
        Core.Controller.OnEmote -= PlayEmote;
        Core.Motor.OnHitHazard -= StartSpinOut;
    }

    /// <summary>
    /// Captures the wheel's axis before anything has rotated it. Thrusters must be gathered before
    /// InitializeThrusters zeroes their input, and cosmetics are loaded last.
    /// </summary>
    private void Start()
    {
        SteeringWheelRotationAxis = m_steeringWheel.right;
        m_lastKartPosition = transform.localPosition;

        InitializeThrusters();
        SnapPlayerToSocket();

        LoadPlayerPreference();
    }

    /// <summary>
    /// Reparents the player only when its parent differs from the socket's parent, and then zeroes
    /// its local position while keeping its local rotation. A player that is already a sibling of
    /// the socket is left where it is.
    /// </summary>
    private void SnapPlayerToSocket()
    {
        if (!Player) return;

        if (!m_playerSocket) return;

        if (Player.parent != m_playerSocket.parent)
        {
            Player.parent = m_playerSocket;
            Player.localPosition = Vector3.zero;
        }
    }

    /// <summary>
    /// Runs after Update, so the mesh follows the body's position for this frame.
    /// UpdatePlayerAnimationData runs before the wheel update so the wheel uses this frame's
    /// smoothed steering value.
    /// </summary>
    private void LateUpdate()
    {
        UpdateKart();
        UpdateKartSFX();
        UpdatePlayerAnimationData();
        UpdateSteeringWheelRotation();
    }
    /// <summary>
    /// Restarts both charge sounds on every drift start. The direction argument is not used, and
    /// the pitch coroutine starts only if none is already running.
    /// </summary>
    private void StartDriftFX(bool _dir)
    {
        AudioChargeStart.Play();
        AudioCharge.Play();

        if (co_matchChargePitch == null)
        {
            co_matchChargePitch = MatchChargePitch();
            StartCoroutine(co_matchChargePitch);
        }
    }
    /// <summary>
    /// Stopping the coroutine here means the completion sound never plays for a drift that ends
    /// before the charge is full.
    /// </summary>
    private void EndDriftFX()
    {
        if (co_matchChargePitch != null)
        {
            StopCoroutine(co_matchChargePitch);
            co_matchChargePitch = null;
        }

        AudioCharge.Stop();
    }
    /// <summary>
    /// Pitch rises from 2 to 4 as the charge goes from 0 to 1, so a charge of 0.5 gives pitch 3.
    /// The loop ends when the charge reaches 1 or drifting stops, and the completion sound plays
    /// only if the charge is exactly 1.
    /// </summary>
    private IEnumerator MatchChargePitch()
    {
        while (Core.Motor.ChargePerc < 1 && Core.Controller.Drifting)
        {
            AudioCharge.pitch = 2 + Core.Motor.ChargePerc * 2;
            yield return null;
        }

        AudioCharge.Stop();
        if (Core.Motor.ChargePerc == 1)
            AudioChargeComplete.Play();
        // Clearing the handle lets the next drift start a new pitch loop.
        co_matchChargePitch = null;
    }

    private void StartBoostFX()
    {
        AudioBoostStart.Play();
        AudioBoostContinue.Play();
    }

    private void EndBoostFX()
    {
        AudioBoostContinue.Stop();
    }
    /// <summary>
    /// Rotation smoothing is skipped while spinning so it does not fight the spin coroutines.
    /// Height smoothing still runs during a spin.
    /// </summary>
    private void UpdateKart()
    {
        if (!m_spinning)
        {
            m_kart.rotation = Quaternion.Slerp(m_kart.rotation, transform.rotation, KartRotationSpeed * Time.deltaTime);

            m_lastKartRotation = m_kart.rotation;
        }

        SmoothKartHeight = Mathf.MoveTowards(SmoothKartHeight, Core.Controller.Drifting ? m_driftingHeight : m_defaultHeight, 5 * Time.deltaTime);

        m_kart.localPosition = Vector3.Lerp(Vector3.zero, -Vector3.up, SmoothKartHeight);
    }

    /// <summary>
    /// Volume is speed/100 clamped to 0..0.1, so speed 5 gives 0.05 and the cap is reached at speed
    /// 10. Pitch is 0.2 + speed*0.1 with no clamp, so speed 10 gives 1.2.
    /// </summary>
    private void UpdateKartSFX()
    {
        if (AudioRacerMove)
        {
            var volumeMod = 0.1f;
            var pitchMod = 0.2f;
            var velocity = Core.RigidBD.velocity.magnitude;
            AudioRacerMove.volume = Mathf.Clamp(velocity * volumeMod / 10, 0, 0.1f);
            AudioRacerMove.pitch = pitchMod + (velocity * pitchMod / (pitchMod * 10));
        }
    }

    /// <summary>
    /// Runs only while base layer 0 is in the "Idle" state, so steering and grounded values freeze
    /// during emotes. A disabled controller snaps the steering to 0 instead of easing it.
    /// </summary>
    private void UpdatePlayerAnimationData()
    {
        if (!PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            return;

        SmoothSteeringAngle = (Core.Controller.Disabled) ? 0 : Mathf.MoveTowards(SmoothSteeringAngle, Core.Controller.HorizontalInput,
            SteeringAnimationDamping * Time.deltaTime);
        PlayerAnimator.SetFloat(KASteeringHash, SmoothSteeringAngle);
        PlayerAnimator.SetBool(KAGroundedHash, Core.Motor.Grounded);
    }

    /// <summary>
    /// Unity calls this during an Animator IK pass. Every goal with an assigned target gets its
    /// configured weights, and a missing target gets zero weight so the baked pose is used.
    /// </summary>
    private void OnAnimatorIK()
    {
        if (!PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"))
            return;

        if (EnableIK)
        {
            //Head
            if (IKLookTarget != null)
            {
                PlayerAnimator.SetLookAtWeight(LookTightness);
                PlayerAnimator.SetLookAtPosition(IKLookTarget.position);
            }
            else
            {
                PlayerAnimator.SetLookAtWeight(0f);
            }

            //Right Hand
            if (RHandIKTarget != null)
            {
                PlayerAnimator.SetIKPositionWeight(AvatarIKGoal.RightHand, RHandPosTightness);
                PlayerAnimator.SetIKRotationWeight(AvatarIKGoal.RightHand, RHandRotTightness);
                PlayerAnimator.SetIKPosition(AvatarIKGoal.RightHand, RHandIKTarget.position);
                PlayerAnimator.SetIKRotation(AvatarIKGoal.RightHand, RHandIKTarget.rotation);
            }
            else
            {
                PlayerAnimator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0f);
                PlayerAnimator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
            }

            //Left Hand
            if (LHandIKTarget != null)
            {
                PlayerAnimator.SetIKPositionWeight(AvatarIKGoal.LeftHand, LHandPosTightness);
                PlayerAnimator.SetIKRotationWeight(AvatarIKGoal.LeftHand, LHandRotTightness);
                PlayerAnimator.SetIKPosition(AvatarIKGoal.LeftHand, LHandIKTarget.position);
                PlayerAnimator.SetIKRotation(AvatarIKGoal.LeftHand, LHandIKTarget.rotation);
            }
            else
            {
                PlayerAnimator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0f);
                PlayerAnimator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
            }
        }
        else
        {
            if (RHandIKTarget)
            {
                PlayerAnimator.SetIKPositionWeight(AvatarIKGoal.RightHand, 0f);
                PlayerAnimator.SetIKRotationWeight(AvatarIKGoal.RightHand, 0f);
            }

            if (LHandIKTarget)
            {
                PlayerAnimator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0f);
                PlayerAnimator.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0f);
            }

            if (IKLookTarget)
            {
                PlayerAnimator.SetLookAtWeight(0f);
            }
        }
    }

    /// <summary>
    /// The local rotation is rebuilt every frame. A fixed -45 degree tilt about Z is applied, then
    /// the steering turn about X inside that tilted frame, so the wheel's own animation is replaced
    /// each frame.
    /// </summary>
    private void UpdateSteeringWheelRotation()
    {
        m_steeringWheel.localRotation = Quaternion.Euler(0,0f,-45f) * Quaternion.Euler(-MaxSteeringWheelAngle * SmoothSteeringAngle, 0f, 0f);
    }

    /// <summary>
    /// The zero-input call turns off all thruster emission at start. On the local racer while
    /// connected, it also sends that zero state to the other clients.
    /// </summary>
    private void InitializeThrusters()
    {
        RecursivelyCheckForThrusters(transform);
        SetThrusterInputs(Vector2.zero, false);
    }

    /// <summary>
    /// Depth-first walk that recurses into a child before testing the child itself. The starting
    /// transform is never tested, only its descendants.
    /// </summary>
    private void RecursivelyCheckForThrusters(Transform parent)
    {
        foreach (Transform child in parent)
        {
            if (child.childCount > 0)
                RecursivelyCheckForThrusters(child);

            if (IsThruster(child))
                if (!m_thrusters.Contains(child))
                    m_thrusters.Add(child);
        }
    }
    private bool IsThruster(Transform _transform)
    {
        if (_transform.CompareTag("LeftThruster"))
            return true;
        if (_transform.CompareTag("RightThruster"))
            return true;
        if (_transform.CompareTag("ForwardThruster"))
            return true;
        if (_transform.CompareTag("BoostThruster"))
            return true;
        return false;
    }

    /// <summary>
    /// Forward thrusters scale with input y clamped to 0..1, so y = 0.5 at rate 10 gives 5 per
    /// second (2.5 for Glow), and reverse gives 0. Left thrusters fire when boosting or x &gt; 0,
    /// right thrusters when boosting or x &lt; 0, and boost thrusters only while boosting.
    /// Assigning through the module structs writes straight to each particle system.
    /// </summary>
    private void SetThrusterInputs(Vector2 _newInputDirs, bool _boosting)
    {
        if (m_spinning)
            return;
        // Only the local racer sends its input. On remote copies the RPC lands in SetRemoteFX,
        // which calls this method again.
        if (PhotonNetwork.IsConnected && Core.IsLocal)
        {
            photonView.RPC("SetRemoteFX", RpcTarget.Others, _newInputDirs, _boosting);
        }
        foreach (Transform thruster in m_thrusters)
        {
            Transform tsf = thruster;
            var particles = tsf.GetComponentsInChildren<ParticleSystem>();
            switch (tsf.tag)
            {
                case "ForwardThruster":
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleSystem ps = particles[i];
                        var main = ps.main;
                        float sizeMod = 1;
                        switch (ps.transform.name)
                        {
                            case "SmallSparks":
                                sizeMod = 3;
                                break;
                            case "LargeSparks":
                                sizeMod = 1;
                                break;
                            case "Glow":
                                sizeMod = 0.25f;
                                break;
                        }
                        main.startSize = m_fxParticleSize * sizeMod;
                        var emis = ps.emission;
                        emis.rateOverTime = m_fxParticleRate * (ps.transform.name == "Glow" ? 0.5f : 1) * Mathf.Clamp01(_newInputDirs.y);
                        var rate = emis.rateOverTime;
                        // Colours are changed only while a system is emitting, so a system that is
                        // switched off keeps its last colours.
                        if (rate.constant > 0)
                            UpdateEmissionColors(ps, _boosting);
                    }
                    break;
                case "LeftThruster":
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleSystem ps = particles[i];
                        var main = ps.main;
                        float sizeMod = 1;
                        switch (ps.transform.name)
                        {
                            case "SmallSparks":
                                sizeMod = 3;
                                break;
                            case "LargeSparks":
                                sizeMod = 1;
                                break;
                            case "Glow":
                                sizeMod = 0.25f;
                                break;
                        }
                        main.startSize = m_fxParticleSize * sizeMod;
                        var emis = ps.emission;
                        emis.rateOverTime = m_fxParticleRate * (ps.transform.name == "Glow" ? 0.5f : 1) * ((_boosting || _newInputDirs.x > 0) ? 1 : 0);
                        var rate = emis.rateOverTime;
                        if (rate.constant > 0)
                            UpdateEmissionColors(ps, _boosting);
                    }
                    break;
                case "RightThruster":
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleSystem ps = particles[i];
                        var main = ps.main;
                        float sizeMod = 1;
                        switch (ps.transform.name)
                        {
                            case "SmallSparks":
                                sizeMod = 3;
                                break;
                            case "LargeSparks":
                                sizeMod = 1;
                                break;
                            case "Glow":
                                sizeMod = 0.25f;
                                break;
                        }
                        main.startSize = m_fxParticleSize * sizeMod;
                        var emis = ps.emission;
                        emis.rateOverTime = m_fxParticleRate * (ps.transform.name == "Glow" ? 0.5f : 1) * ((_boosting || _newInputDirs.x < 0) ? 1 : 0);
                        var rate = emis.rateOverTime;
                        if (rate.constant > 0)
                            UpdateEmissionColors(ps, _boosting);
                    }
                    break;
                case "BoostThruster":
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleSystem ps = particles[i];
                        var main = ps.main;
                        float sizeMod = 1;
                        switch (ps.transform.name)
                        {
                            case "SmallSparks":
                                sizeMod = 3;
                                break;
                            case "LargeSparks":
                                sizeMod = 1;
                                break;
                            case "Glow":
                                sizeMod = 0.25f;
                                break;
                        }
                        main.startSize = m_fxParticleSize * sizeMod;
                        var emis = ps.emission;
                        emis.rateOverTime = _boosting ? m_fxParticleRate * (ps.transform.name == "Glow" ? 0.5f : 1) : 0;
                        var rate = emis.rateOverTime;
                        if (rate.constant > 0)
                            UpdateEmissionColors(ps, _boosting);
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Zeroes emission on every tagged thruster. SetThrusterInputs is ignored while spinning, so
    /// the thrusters stay dark until EvenOut clears the flag and a new input event arrives.
    /// </summary>
    private void DisableThrusterFX()
    {
        foreach (Transform thruster in m_thrusters)
        {
            Transform tsf = thruster;
            var particles = tsf.GetComponentsInChildren<ParticleSystem>();
            switch (tsf.tag)
            {
                case "ForwardThruster":
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleSystem ps = particles[i];
                        var emis = ps.emission;
                        emis.rateOverTime = 0;
                    }
                    break;
                case "LeftThruster":
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleSystem ps = particles[i];
                        var emis = ps.emission;
                        emis.rateOverTime = 0;
                    }
                    break;
                case "RightThruster":
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleSystem ps = particles[i];
                        var emis = ps.emission;
                        emis.rateOverTime = 0;
                    }
                    break;
                case "BoostThruster":
                    for (int i = 0; i < particles.Length; i++)
                    {
                        ParticleSystem ps = particles[i];
                        var emis = ps.emission;
                        emis.rateOverTime =  0;
                    }
                    break;
                default:
                    break;
            }
        }
    }

    /// <summary>
    /// Glow systems only get a start colour from index 3. Other systems get a start colour from
    /// index 0 and a new lifetime gradient from 1 to 2, which fades to transparent when boosting
    /// and stays opaque otherwise.
    /// </summary>
    private void UpdateEmissionColors(ParticleSystem system, bool _boosting)
    {
        ParticleSystem.MainModule main = system.main;
        if (system.transform.name == "Glow")
        {
            main.startColor = _boosting ? BoostRocketFXColors[3] : NormalRocketFXColors[3];
        }
        else
        {
            main.startColor = _boosting ? BoostRocketFXColors[0] : NormalRocketFXColors[0];

            ParticleSystem.ColorOverLifetimeModule col = system.colorOverLifetime;
            col.color = new Gradient
            {
                colorKeys = _boosting ? new[] { 
                    new GradientColorKey(BoostRocketFXColors[1], 0f), 
                    new GradientColorKey(BoostRocketFXColors[2], 1f) } 
                : new[] { 
                    new GradientColorKey(NormalRocketFXColors[1], 0f), 
                    new GradientColorKey(NormalRocketFXColors[2], 1f) },
                alphaKeys = _boosting ? new[] { 
                    new GradientAlphaKey(1f, 0f), 
                    new GradientAlphaKey(0f, 1f) } 
                : new[] { 
                    new GradientAlphaKey(1f, 0f), 
                    new GradientAlphaKey(1f, 1f) }
            };
        }
    }

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so any index from 0 to Count-1 can
    /// be picked. An empty list makes the index lookup throw.
    /// </summary>
    public void PlayPlayerAudioFromList(List<AudioClip> clips)
    {
        var rand = clips[Random.Range(0, clips.Count)];

        PlayPlayerAudio(rand);
    }

    /// <summary>
    /// Tells the other clients, raises OnSpinStart and darkens the thrusters. It also stops any
    /// ease-back still running from an earlier spin so that coroutine does not overwrite the new
    /// spin's rotation.
    /// </summary>
    private void StartSpinOut()
    {
        if (co_spin != null) return;
        if (PhotonNetwork.IsConnected && Core.IsLocal)
        {
            photonView.RPC("ReportSpin", RpcTarget.Others);
        }
        OnSpinStart?.Invoke();
        DisableThrusterFX();

        if (co_evenOut != null)
        {
            StopCoroutine(co_evenOut);
            co_evenOut = null;
        }

        co_spin = SpinOut();
        StartCoroutine(co_spin);
    }

    /// <summary>
    /// Sets the mesh's local yaw directly for 1.5 seconds at 360 degrees per second, starting at
    /// -90. That makes 540 degrees in total, so the spin ends near +90 before EvenOut turns the
    /// mesh back.
    /// </summary>
    private IEnumerator SpinOut()
    {
        var spinProgress = 0f;
        m_spinning = true;

        while (spinProgress < 1.5f)
        {
            float rot = 360 * spinProgress;
            m_kart.transform.localRotation = Quaternion.Euler(0, -90 + rot, 0);

            spinProgress += Time.deltaTime;
            yield return null;
        }

        co_spin = null;
        ReturnToFrontRotation();
    }

    /// <summary>
    /// OnSpinEnd fires even when an ease-back is already running. Only the coroutine start is
    /// guarded.
    /// </summary>
    private void ReturnToFrontRotation()
    {
        OnSpinEnd?.Invoke();

        if (co_evenOut != null) return;

        co_evenOut = EvenOut();
        StartCoroutine(co_evenOut);
    }

    /// <summary>
    /// Keeps easing until the mesh is within deltaTime degrees of the body, about 0.017 degrees at
    /// 60 fps. Only then is m_spinning cleared and normal smoothing and thruster updates resumed.
    /// </summary>
    private IEnumerator EvenOut()
    {
        while (Quaternion.Angle(m_kart.rotation, transform.rotation) > Time.deltaTime)
        {
            m_kart.rotation =
                Quaternion.Slerp(m_kart.rotation, transform.rotation, KartRotationSpeed * Time.deltaTime);
            yield return null;
        }

        m_spinning = false;
    }

    /// <summary>
    /// Loads cosmetics from PlayerPrefs for the racer this client owns, or for any racer when
    /// offline. Views owned by other connected clients return at once and wait for
    /// AssignRacerDefaults instead.
    /// </summary>
    private void LoadPlayerPreference()
    {
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected)
            return;

        Vector3 hairColorVector = new Vector3();
        Vector3 kartColorVector = new Vector3();
        
        if (m_hairMeshFilter)
        {
            var mesh = (Mesh) Resources.Load("Hair Models/" + PlayerPrefs.GetString("HairStyle"));
            m_hairMeshFilter.mesh = mesh;
            m_hairMeshFilter.mesh = (Mesh)Resources.Load("Hair Models/" + PlayerPrefs.GetString("HairStyle"));
            float r = PlayerPrefs.GetFloat("HairColorR");
            float g = PlayerPrefs.GetFloat("HairColorG");
            float b = PlayerPrefs.GetFloat("HairColorB");
            m_hairMeshRenderer.material.color = new Color(r, g, b);
            hairColorVector = new Vector3(r, g, b);
        }

        if (m_playerMeshRenderer)
        {
            m_playerMeshRenderer.material.mainTexture = (Texture2D) Resources.Load("Player Textures/" + PlayerPrefs.GetString("PlayerTexture"));
        }

        // materials[3] requires the kart renderer to have at least four materials. The same colour
        // goes to slots 0 and 3.
        if (m_kartMeshRenderer)
        {
            float r = PlayerPrefs.GetFloat("KartColorR");
            float g = PlayerPrefs.GetFloat("KartColorG");
            float b = PlayerPrefs.GetFloat("KartColorB");
            m_kartMeshRenderer.materials[0].mainTexture = (Texture2D)Resources.Load("Kart Textures/" + PlayerPrefs.GetString("KartTexture"));
            m_kartMeshRenderer.materials[0].color = new Color(r, g, b);
            m_kartMeshRenderer.materials[3].color = new Color(r, g, b);
            kartColorVector = new Vector3(r, g, b);
        }

        // Paths are sent with their folder prefixes because the receiving side passes them
        // straight to Resources.Load.
        var playerTexString = "Player Textures/" + PlayerPrefs.GetString("PlayerTexture");
        var hairStyleString = "Hair Models/" + PlayerPrefs.GetString("HairStyle");
        var kartTexString = "Kart Textures/" + PlayerPrefs.GetString("KartTexture");
        if (Core.IsLocal && PhotonNetwork.IsConnected)
        {
            // Sent with buffering, so clients that join later still get these cosmetics. The
            // colour vectors stay at zero when the matching renderer is not assigned.
            photonView.RPC("AssignRacerDefaults", RpcTarget.OthersBuffered, photonView.ViewID, playerTexString, hairStyleString, kartTexString,
                hairColorVector, kartColorVector);
        }
    }

    /// <summary>
    /// Runs from the local emote event and as an RPC. The owner forwards the selection before
    /// validating it, and only the owner checks the Idle state. Every caller then rejects
    /// selections outside 1..EmoteList.Count.
    /// </summary>
    [PunRPC]
    private void PlayEmote(int selection)
    {
        if (Core.photonView.IsMine)
        {
            Core.photonView.RPC("PlayEmote", RpcTarget.Others, selection);
            if (!PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle") || selection > EmoteList.Count)
                return;
        }
        if (selection < 1 || selection > EmoteList.Count)
            return;
        PlayerAnimator.Play(EmoteList[selection - 1].name.Replace("Emote", ""));
        PlayPlayerAudioFromList(Core.Animator.WheeClips);
    }

    /// <summary>
    /// Stops the current clip first so the new clip replaces it instead of being ignored while the
    /// old one plays.
    /// </summary>
    [PunRPC]
    public void PlayPlayerAudio(AudioClip clip)
    {
        PlayerAudio.Stop();
        PlayerAudio.clip = clip;
        PlayerAudio.Play();
    }

    /// <summary>
    /// Applies cosmetics received from the owner to a remote copy and ignores calls on the local
    /// racer. Each path is checked with Resources.Load before it is used. A missing player skin or
    /// hair mesh falls back to a random one from its folder, and a missing kart texture leaves the
    /// current texture unchanged.
    /// </summary>
    [PunRPC]
    public void AssignRacerDefaults(int _id, string _playerSkin, string _hairStyle, string _kartStyle, Vector3 _hairColors, Vector3 _kartColors)
    {
        if (Core.IsLocal) return;

        // Assign Player Skin
        if (m_playerMeshRenderer)
        {
            Texture2D playerTexture;
            if (Resources.Load(_playerSkin))
            {
                playerTexture = (Texture2D)Resources.Load(_playerSkin);
                if (m_debugChannel)
                    m_debugChannel.Raise(this, $"Received player skin {_playerSkin}");
            }
            else
            {
                var allTextures = Resources.LoadAll<Texture2D>("Player Textures");
                playerTexture = allTextures[Random.Range(0, allTextures.Length)];
                if (m_debugChannel)
                    m_debugChannel.Raise(this, new[] { $"Received player skin {_hairStyle} could not be found.", $"Selecting random player skin {playerTexture}" });
            }

            m_playerMeshRenderer.material.mainTexture = playerTexture;
            
            if (m_debugChannel) m_debugChannel.Raise(this, $"Loaded texture {playerTexture.name}");
        }

        // Assign Hair Skin
        if (m_hairMeshFilter)
        {
            Mesh mesh;
            Color colorConverted;
            if (Resources.Load(_hairStyle))
            {
                mesh = (Mesh)Resources.Load(_hairStyle);
                if (m_debugChannel)
                    m_debugChannel.Raise(this, $"Received hair mesh {_hairStyle} with color {_hairColors}");
            }
            else
            {
                var allMeshes = Resources.LoadAll<Mesh>("Hair Models");
                mesh = allMeshes[Random.Range(0, allMeshes.Length)];
                if (m_debugChannel)
                    m_debugChannel.Raise(this, new[] { $"Received hair mesh {_hairStyle} could not be found.", $"Selecting random hair mesh {mesh.name} with color {_hairColors}" });
            }
            
            m_hairMeshFilter.mesh = mesh;
            // The hair colour is applied to the MeshRenderer on the hair filter's own object.
            colorConverted = new Color(_hairColors.x, _hairColors.y, _hairColors.z);
            m_hairMeshFilter.GetComponent<MeshRenderer>().material.color = colorConverted;
            if (m_debugChannel)
                m_debugChannel.Raise(this, $"Loaded hair mesh {mesh.name} with color {colorConverted}");
        }

        // Assign Kart Color
        if (m_kartMeshRenderer)
        {
            Texture2D kartTexture = null;
            if (Resources.Load(_kartStyle))
            {
                kartTexture = (Texture2D)Resources.Load(_kartStyle);
                m_kartMeshRenderer.materials[0].mainTexture = kartTexture;
                if (m_debugChannel)
                    m_debugChannel.Raise(this, $"Received kart texture {kartTexture} with color {_kartColors}");
            }
            else
            {
                if (m_debugChannel)
                    m_debugChannel.Raise(this, $"Received hair mesh {kartTexture} could not be found.");
            }
            
            // Kart colours are applied whether or not the texture was found.
            var colorConverted = new Color(_kartColors.x, _kartColors.y, _kartColors.z);
            m_kartMeshRenderer.materials[0].color = colorConverted;
            m_kartMeshRenderer.materials[3].color = colorConverted;
            if (m_debugChannel)
                m_debugChannel.Raise(this, $"Loaded kart  {((kartTexture != null) ? $"texture {kartTexture.name}" : " no texture ")} with color {colorConverted}");
        }

        // Assign Default Boost Colors
        foreach (Transform thruster in m_thrusters)
        {
            foreach (ParticleSystem system in thruster.GetComponentsInChildren<ParticleSystem>())
            {
                UpdateEmissionColors(system, false);
            }
        }
    }

    /// <summary>
    /// Receives a remote racer's thruster input. SetThrusterInputs sends it on again only when
    /// Core.IsLocal is true for this copy.
    /// </summary>
    [PunRPC]
    private void SetRemoteFX(Vector2 _inputDirs, bool _boosting)
    {
        SetThrusterInputs(_inputDirs, _boosting);
    }

    /// <summary>
    /// Starts SpinOut directly. This skips the co_spin guard, OnSpinStart, DisableThrusterFX and
    /// stopping a running ease-back, though the spin still sets m_spinning and ends through
    /// ReturnToFrontRotation.
    /// </summary>
    [PunRPC]
    private void ReportSpin()
    {
        StartCoroutine(SpinOut());
    }
}

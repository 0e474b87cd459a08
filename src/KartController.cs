/*
 * Controls one kart in a multiplayer racing scene. Input methods set per-frame request flags,
 * Update turns them into speed, steering, drift and boost values, and FixedUpdate applies those as
 * forces to a separate sphere Rigidbody that the controller's transform follows each frame.
 * Downward raycasts align the kart to the track and walk a chain of linked track pieces to count
 * checkpoints and laps, which drive the lap timer, countdown, last-lap and finish coroutines. On
 * remote copies only floor snapping and network-received race progress run, because Start exits
 * before setup. Race standing is computed by comparing checkpoint counts and distances across all
 * karts, and is exchanged through Photon serialization and buffered RPCs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Cinemachine;
using DG.Tweening;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using Debug = UnityEngine.Debug;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class KartController : MonoBehaviourPunCallbacks, IPunObservable
{
    #region Movement Variables And Data Types
    [Header("Track Info")] 
    public List<Vector3> kartSpots;

    public List<Quaternion> kartRotations;
    /// <summary>
    /// Consumed on the first Update after setup to launch the countdown coroutine; it is set false
    /// at once, so the countdown starts only once.
    /// </summary>
    public bool startCounting = true;
    public bool startRace; //do we allow acceleration to trigger
    /// <summary>
    /// Starts at 1 and passes totalLaps by one when the race is done; the code treats lapCount &gt;
    /// totalLaps as the finished state everywhere.
    /// </summary>
    public int lapCount = 1;
    public int totalLaps = 3;
    public Transform lastTarget;
    public bool lapCompleted;
    /// <summary>
    /// Incremented for each linked track piece entered and on each lap crossing; compared between
    /// karts to rank them.
    /// </summary>
    public int currentCheckpoint;
    /// <summary>
    /// Distance from the kart to the closest point of the current checkpoint collider; among karts
    /// with the same checkpoint count, the smaller value ranks ahead.
    /// </summary>
    public float checkpointDistance;
    public bool complete;
    /// <summary>
    /// Number of racers that finished before this one; added to the base place so that unfinished
    /// karts rank after them.
    /// </summary>
    public int completeOffset;
    public int positionInRace;
    public float raceTime;
    public float lastTime;
    public float totalRaceTime;
    /// <summary>
    /// Static, so one best lap time is shared by every kart instance and kept across scene loads
    /// for the life of the process; zero means no best time yet.
    /// </summary>
    public static float bestTime;

    [Header("Track Components")] 
    public Collider checkpointCollider;

    public LayerMask trackMask;
    public LayerMask layerMask;

    public float startTimer = 3;
    
    public CameraControllerV2 cameraController;
    public SpectatorController spectatorController;
    public AudioManager audioManager;
    public AudioSource music;
    public AudioSource lapSounds;
    public AudioClip countNormal;
    public AudioClip countEnd;
    [Header("UI Components")] 
    public Transform countdownCanvas;

    public GameObject playAgainButton;
    public TextMeshProUGUI timer;
    public TimeDisplayHandler timeDisplay;
    public TextMeshProUGUI lapCountText;
    public TextMeshProUGUI positionDisplay;
    public ParticleSystem boostVisual;
    public Color[] turboColors;

    [Header("Kart Components")] 
    public Transform kartModel;

    public Transform kartNormal;
    public List<Transform> wheel;
    public Transform steeringWheel;
    public Transform tube1;
    public Transform tube2;
    [HeaderAttribute("Racer Defaults")]
    public float acceleration = 30;
    public float steering = 80;
    public float driftSteering = 80;
    public float gravity = 10;
    public Rigidbody rb;
    public Collider myCollider;
    public float lerpFloat = 0.2f;
    public SkinnedMeshRenderer playerKart;
    public AudioSource engineAudio;
    public AudioClip sparkActivate;
    public AudioClip rocketBoost;
    public Transform wheelParticles;
    public Transform flashParticles;
    public List<ParticleSystem> primaryParticles = new List<ParticleSystem>();
    public List<ParticleSystem> secondaryParticles = new List<ParticleSystem>();

    [Header("Character Components")] 
    public Animator anim;
    public MeshFilter hairStyle;
    public SkinnedMeshRenderer playerCharacter;
    public MeshRenderer playerHair;
    
    public PlayerStats playerStats;
    
    /// <summary>
    /// The four nullable requests are set by Accelerate, Steer(float) and Jump, read by the next
    /// Update and reset to null at its end, so a caller must repeat a request every frame to keep
    /// it held; null reads as false or zero.
    /// </summary>
    private bool? shouldAccelerate;
    
    private bool? shouldReverse;
    
    private float? horizontalMovement;
    
    private bool? shouldJump;
    
    /// <summary>
    /// Jump state from the previous Update, used to detect the press and release edges of the drift
    /// button.
    /// </summary>
    [ReadOnly]
    private bool wasJumpingLastFrame;

    /// <summary>
    /// Stays false on remote copies because Start exits early, which makes Update skip everything
    /// after floor snapping for them.
    /// </summary>
    [ReadOnly]
    private bool everythingIsSet;

    private void Awake()
    {
        isSpectated = false;
    }

    [ReadOnly] 
    public bool isSpectated;
    /// <summary>
    /// speed and rotate are one-frame targets; currentSpeed and currentRotate are the smoothed
    /// values that FixedUpdate actually applies.
    /// </summary>
    [ReadOnly]
    public float speed, currentSpeed;
    [ReadOnly]
    public float rotate, currentRotate;
    [Header("Runtime Values")]
    public float framerateOffset = 0.022f;
    
    [ReadOnly]
    public bool hasLanded;
    [ReadOnly]
    public float engineEffect;
    [ReadOnly]
    public bool drifting;
    /// <summary>
    /// driftDirection is -1, 0 or 1; driftMode is the charge tier, 0 to 3, reached in the current
    /// drift.
    /// </summary>
    [ReadOnly]
    public int driftDirection, driftMode;
    [ReadOnly]
    public float driftPower;
    /// <summary>
    /// Latches for the three charge tiers so that each tier's sound and flash fire once per drift;
    /// Boost clears them.
    /// </summary>
    [ReadOnly] 
    public bool first, second, third;
    [HideInInspector]
    public bool boostCalled;
    [ReadOnly]
    public bool nextLapCalled;
    /// <summary>
    /// False during a reset and while a boost's speed tween runs; Update only starts a reset when
    /// it is true.
    /// </summary>
    [ReadOnly]
    public bool canReset = true;
    [ReadOnly]
    public Color c;
    #endregion

    private IEnumerator Start()
    {
        // Remote copies leave at once, so only the owning or offline kart looks up scene objects.
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected)
            yield break;

        // Until every required scene object is found, SetEverything is tried again each frame.
        while (!SetEverything())
        {
            everythingIsSet = false;
            yield return null;
        }
        everythingIsSet = true;
    }

    private void Update()
    {
        // For a kart owned by another player the sphere is only kept on the floor; the rest of
        // Update does not run for it.
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected)
            SnapToFloor();

        if (!spectatorController)
            spectatorController = FindObjectOfType<SpectatorController>();
        // While the spectator view is active, local input and race handling are suspended
        // entirely.
        if (spectatorController && spectatorController.isActiveAndEnabled) return;

        if (!everythingIsSet) return;

        framerateOffset = Time.deltaTime / 0.022f;
        
        // Reset is refused while drifting and while canReset is false: during a reset, and while
        // a boost's speed tween runs.
        if (lastTarget && Input.GetKeyDown(KeyCode.R) && !drifting && canReset)
            StartCoroutine(ResetPosition());


        if (startCounting)
        {
            startCounting = false;
            StartCoroutine(StartRace());
        }

        // Lap text, timers and finish handling run only outside the listed lobby scenes; in those
        // scenes the kart drives freely.
        if (SceneManager.GetActiveScene().name != "PhotonTesting 1" && SceneManager.GetActiveScene().name != "RKR - Esports Lobby"
            && SceneManager.GetActiveScene().name != "Esports-Lobby")
        {
            lapCountText.SetText(LapCount(lapCount));
            // After the final lap the physics sphere and the first model child are hidden, and the
            // kart spins slowly in place at 0.1 degrees per frame.
            if (lapCount > totalLaps && playAgainButton)
            {
                if (!playAgainButton.activeInHierarchy)
                    playAgainButton.SetActive(true);

                rb.gameObject.SetActive(false);
                kartNormal.GetChild(0).gameObject.SetActive(false);
                transform.RotateAround(transform.position, transform.up, 0.1f);
            }

            // Returning here also blocks all driving input during the countdown and after
            // finishing.
            if (!startRace || lapCount > totalLaps) return;

            // Lap and total times accumulate only while the timer display is active; the
            // placeholder text is overwritten by the formatted lap time in the same frame.
            if (timer.gameObject.activeInHierarchy)
            {
                timer.SetText("0:00:00");
                totalRaceTime += Time.deltaTime;
                raceTime += Time.deltaTime;
            }

            timer.SetText(FormatTime("Current", raceTime));
        }

        //Kart Forwards & Backwards Controller

        transform.position = rb.transform.position;

        // The controller's transform follows the sphere Rigidbody. Reverse applies only when
        // acceleration is not also requested, at half strength, so an acceleration of 30 gives
        // -15.
        if ((shouldReverse ?? false) && !(shouldAccelerate ?? false))
        { 
            speed = -acceleration / 2;
        } 
        else if (shouldAccelerate ?? false)
        {
            speed = acceleration;
        }

        // The stick's sign becomes the direction and its magnitude the amount, so -0.5 becomes
        // Steer(-1, 0.5).
        float movement = horizontalMovement ?? 0f;
        if (movement != 0)
        {
            int direction = movement > 0f ? 1 : -1;
            float amount = Mathf.Abs(movement);
            Steer(direction, amount);
        }

        bool isJumping = shouldJump ?? false;
        // True on any change of the jump state, so it marks both press and release; the branches
        // below check the current state to tell them apart.
        bool justStartedJumping = isJumping != wasJumpingLastFrame;

        // A press starts a drift in the stick's direction. The drift is cancelled at once if the
        // stick is centred or the kart is nearly stopped (currentSpeed below 1).
        if (justStartedJumping && isJumping && !drifting)
        {
            drifting = true;
            hasLanded = false;

            foreach (ParticleSystem p in primaryParticles)
            {

                // Sparks start transparent; ColorDrift gives them a tier colour once charge
                // builds.
                ParticleSystem.MainModule main = p.main;
                main.startColor = Color.clear;
                p.Play();
            }

            kartModel.parent.DOComplete();
            //Call a complete on the DOTweening before you play another one.
            kartModel.parent.DOPunchPosition(transform.up * .2f, .3f * framerateOffset, 5, 1);

            //Direction
            driftDirection = movement > 0f ? 1 : (movement == 0f ? 0 : -1);

            if (movement == 0 || currentSpeed < 1) drifting = false;

            hasLanded = true;
        }

        if (drifting)
        {
            //Kart drifting
            float turnMomentum = driftDirection == 1 ? ExtensionMethods.Remap(movement, -1f, 1f, 0.5f, 2f) : ExtensionMethods.Remap(movement, -1f, 1f, 2f, 0.5f) ;
            // Both factors take the stick value against the span -1..1, with the end bounds
            // swapped for a left drift. Leaning into the drift therefore pairs with the larger
            // bound (2 for turning, 1.5 for charge), and leaning away pairs with the smaller one.
            float powerMomentum = driftDirection == 1 ? ExtensionMethods.Remap(movement, -1f, 1f, .85f, 1.5f) : ExtensionMethods.Remap(movement, -1f, 1f, 1.5f, .85f) ;

            Steer(driftDirection, turnMomentum);

            // Charge grows each frame by the momentum scaled to frame time. With momentum 1 at
            // 0.022 s frames it passes 40, the first tier, after about 40 frames.
            driftPower += powerMomentum * framerateOffset;

            ColorDrift();
        }

        // Releasing the button during a drift fires Boost, which ends the drift and spends the
        // charge.
        if (justStartedJumping && !isJumping && drifting)
            Boost();

        // speed and rotate are zeroed right after smoothing, so without fresh input each frame the
        // kart eases to a stop and straightens.
        currentSpeed = Mathf.SmoothStep(currentSpeed, speed, Time.deltaTime * 12f); speed = 0f;
        currentRotate = Mathf.Lerp(currentRotate, rotate, Time.deltaTime * 4f); rotate = 0f;

        //Kart Handling
        if (!drifting)
        {

            // Outside a drift the model leans up to 15 degrees toward the stick around its
            // 90-degree base yaw; full right gives 105.
            kartModel.localEulerAngles = Vector3.Lerp(kartModel.localEulerAngles, new Vector3(0, 90 + movement * 15, kartModel.localEulerAngles.z), 0.2f * framerateOffset);
        }
        else
        {
            //Drifting
            float driftDirectionCounterSteer = driftDirection == 1 ? ExtensionMethods.Remap(movement, -1f, 1f, .75f, 2f) : ExtensionMethods.Remap(movement, -1f, 1f, 2f, .75f);

            // The model's parent yaws toward the counter-steer factor × 15 × drift direction, so a
            // factor of 2 on a right drift aims at 30 degrees; Boost tweens this back to zero.
            kartModel.parent.localRotation = Quaternion.Euler(0, Mathf.LerpAngle(kartModel.parent.localEulerAngles.y, driftDirectionCounterSteer * 15 * driftDirection, 0.2f * framerateOffset), 0);
        }

        // Clearing the requests here is why input must be supplied again before each Update.
        shouldReverse = null;
        shouldAccelerate = null;
        horizontalMovement = null;
        shouldJump = null;
        
        wasJumpingLastFrame = isJumping;

        // Refreshed every frame for ranking and network sync.
        checkpointDistance = Vector3.Distance(checkpointCollider.ClosestPoint(transform.position), transform.position); 
    }

    void FixedUpdate()
    {
        // Only the owning client applies forces.
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected)
            return;

        if (!startRace || lapCount > totalLaps) return;

        //Rigidbody is always added force based on the direction of the model
        if (!drifting)
        {
            // Outside a drift the push follows the model's negative right axis, which turns with
            // the model's steering lean. In a drift it follows the controller's forward, so the
            // model can angle away from the direction of travel.
            rb.AddForce(-kartModel.transform.right * currentSpeed, ForceMode.Acceleration);
        }
        else
        {
            rb.AddForce(transform.forward * currentSpeed, ForceMode.Acceleration);
        }

        // Each physics step eases the heading toward the current yaw plus currentRotate.
        transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, new Vector3(0, (transform.eulerAngles.y + currentRotate), 0), Time.deltaTime * 5f);

        GetRays();

        HandleTrackNormals();

        // Adds the controller's yaw around kartNormal's local up after HandleTrackNormals has set
        // its up vector. Extra gravity along the kart's down axis is applied only when no track
        // surface lies within 1 unit below.
        kartNormal.Rotate(0, transform.eulerAngles.y, 0);
        
        //Add Gravity
        if (!Physics.Raycast(rb.transform.position, -kartNormal.up, 1f, trackMask))
            rb.AddForce(-kartNormal.up * gravity, ForceMode.Acceleration);
    }

    /// <summary>
    /// Registers a one-frame request: true accelerates, false reverses. When both arrive in the
    /// same frame, Update gives acceleration priority.
    /// </summary>
    public void Accelerate(bool forward)
    {
        if (forward)
        {
            shouldAccelerate = true;
        }
        else
        {
            shouldReverse = true;
        }
        
    }

    #region Track_Detection
    /// <summary>
    /// Looks up every scene dependency and returns false while a required one is missing, which
    /// makes Start retry next frame. The particle lists are filled and the best lap shown only on
    /// the successful pass, so retries do not duplicate them. playerStats is looked up but not
    /// required.
    /// </summary>
    private bool SetEverything()
    {
        if (CheckCharacterSave()) 
            LoadPlayerPreference();
        anim.SetBool("Grounded", true);
        engineEffect = 0;
        hasLanded = true;
        
        // The start/finish piece is the first checkpoint target, and the pivot collider of its
        // ModularTrack gives the first checkpoint distance.
        if (!lastTarget)
            lastTarget = GameObject.FindGameObjectWithTag("StartFinish").transform;
        if (!checkpointCollider)
            checkpointCollider = lastTarget.GetComponent<ModularTrack>().track.pivotObject.GetComponent<Collider>();

        if (!countdownCanvas)
            countdownCanvas = GameObject.FindGameObjectWithTag("CountdownCanvas").transform;

        if (!timeDisplay)
            timeDisplay = FindObjectOfType<TimeDisplayHandler>();

        if (!audioManager)
            audioManager = FindObjectOfType<AudioManager>();

        if (!cameraController)
            cameraController = FindObjectOfType<CameraControllerV2>();

        if (!playerStats)
            playerStats = FindObjectOfType<PlayerStats>();

        if (!lastTarget || !checkpointCollider || !countdownCanvas || !timeDisplay || !audioManager
            || !cameraController) return false;

        music = audioManager.musicSource;
        lapSounds = audioManager.lapSoundsSource;

        // Routes this kart's engine source into the shared audio manager.
        if ((bool)engineAudio)
            audioManager.engineSource = engineAudio;


        // Drift sparks are the children of the first two children of wheelParticles; ColorDrift
        // tints them.
        for (int i = 0; i < wheelParticles.GetChild(0).childCount; i++)
            primaryParticles.Add(wheelParticles.GetChild(0).GetChild(i).GetComponent<ParticleSystem>());

        for (int i = 0; i < wheelParticles.GetChild(1).childCount; i++)
            primaryParticles.Add(wheelParticles.GetChild(1).GetChild(i).GetComponent<ParticleSystem>());

        foreach (ParticleSystem p in flashParticles.GetComponentsInChildren<ParticleSystem>())
            secondaryParticles.Add(p);

        // Zero means no finished lap, so this only shows a stored best time on lap 1.
        HandleLapDisplay (0);

        return true;
    }

    /// <summary>
    /// One-frame request; a change from the previous frame's state starts or releases a drift.
    /// </summary>
    public void Jump()
    {
        shouldJump = true;
    }

    /// <summary>
    /// Stick value for this frame, expected in -1..1 because the drift ranges assume that span.
    /// </summary>
    public void Steer(float amount)
    {
        horizontalMovement = amount;
    }

    /// <summary>
    /// Character customisation loads only when all nine keys exist; if any key is missing, the
    /// prefab's default look stays.
    /// </summary>
    private bool CheckCharacterSave()
    {
        string[] playerPrefNames = new string[]
        {
            "HairStyle", 
            "HairColorR", "HairColorG", "HairColorB",
            "PlayerTexture", 
            "KartTexture",
            "KartColorR", "KartColorG", "KartColorB"
        };

        foreach (string pref in playerPrefNames)
        {
            if (!PlayerPrefs.HasKey(pref))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Applies the saved hair mesh, textures and colours from Resources. On a connected owner it
    /// then sends the same values to the other clients.
    /// </summary>
    private void LoadPlayerPreference()
    {
        if (photonView && !photonView.IsMine && PhotonNetwork.IsConnected)
            return;

        Mesh hairStyleTo = (Mesh) Resources.Load("Hair Models/" + PlayerPrefs.GetString("HairStyle"));
        if (hairStyle)
            hairStyle.mesh = hairStyleTo;

        
        hairStyle.mesh = (Mesh) Resources.Load("Hair Models/" + PlayerPrefs.GetString("HairStyle"));

        float hairColorR = PlayerPrefs.GetFloat("HairColorR");
        float hairColorG = PlayerPrefs.GetFloat("HairColorG");
        float hairColorB = PlayerPrefs.GetFloat("HairColorB");

        playerCharacter.material.mainTexture =  (Texture2D)Resources.Load("Player Textures/" + PlayerPrefs.GetString("PlayerTexture"));
        
        playerKart.material.mainTexture = (Texture2D) Resources.Load("Kart Textures/" + PlayerPrefs.GetString("KartTexture"));

        float kartColorR = PlayerPrefs.GetFloat("KartColorR");
        float kartColorG = PlayerPrefs.GetFloat("KartColorG");
        float kartColorB = PlayerPrefs.GetFloat("KartColorB");

        if (playerHair)
            playerHair.material.color = new Color(hairColorR, hairColorG, hairColorB);

        if (playerKart) 
            playerKart.material.color = new Color(kartColorR, kartColorG, kartColorB);

        Vector3 hairColorVector = new Vector3(hairColorR, hairColorG, hairColorB);
        Vector3 kartColorVector = new Vector3(kartColorR, kartColorG, kartColorB);
        string[] hairPlayerKartTextures =
        {
            "Hair Models/" + PlayerPrefs.GetString("HairStyle"),
            "Player Textures/" + PlayerPrefs.GetString("PlayerTexture"),
            "Kart Textures/" + PlayerPrefs.GetString("KartTexture")
        };

        if (photonView && photonView.IsMine && PhotonNetwork.IsConnected)
        {
            // Buffered, so players who join later still receive this kart's look. The path order
            // (hair, player texture, kart texture) must match the indices used in
            // AssignRacerDefaults.
            photonView.RPC("AssignRacerDefaults", RpcTarget.OthersBuffered, photonView.ViewID
            , hairColorVector
            , kartColorVector
            , hairPlayerKartTextures);
        }
    }

    /// <summary>
    /// Casts from one radius above the sphere's centre down along the kart's down axis, for up to
    /// three radii, and places the sphere one radius above the hit along world up.
    /// </summary>
    private void SnapToFloor()
    {
        float radius = rb.transform.GetComponent<SphereCollider>().radius;
        if (Physics.Raycast(rb.transform.position + Vector3.up * radius, -kartNormal.up, out RaycastHit hit, radius * 3, trackMask))
        {
            rb.transform.position = hit.point + Vector3.up * radius;
        }
    }

    /// <summary>
    /// Place is 1, plus the finished racers, plus each unfinished rival with more checkpoints or
    /// with equal checkpoints and a shorter distance. Example: one finisher, rival A one checkpoint
    /// ahead, rival B level but closer gives 1 + 1 + 1 + 1 = 4.
    /// </summary>
    private void CheckPositionInRace()
    {
        KartController[] allKarts = FindObjectsOfType<KartController>();
        int p = 1 + completeOffset;

        checkpointDistance = Vector3.Distance(checkpointCollider.ClosestPoint(transform.position), transform.position);

        // A finished kart keeps its last computed place, although its distance is still refreshed.
        if (complete) return;

        for (int i = 0; i < allKarts.Length; i++)
        {
            if (allKarts[i] == this || allKarts[i].complete) continue;

            if (currentCheckpoint < allKarts[i].currentCheckpoint) // If they're already greater than us in checkpoints done, then your p is higher
                p++;
            else if (currentCheckpoint == allKarts[i].currentCheckpoint) // They're at the same checkpoint
            {
                //if our distance from the checkpoint is longer than theirs, add
                if (checkpointDistance > allKarts[i].checkpointDistance)
                    p++;
            }
        }

        positionInRace = p;
    }

    /// <summary>
    /// Whole seconds give the minutes and seconds, and the fraction gives the milliseconds; 75.5
    /// gives "01:15:500" under the type and "Lap Time" heading.
    /// </summary>
    private string FormatTime(string type, float time)
    {
        int currentFormattedMinutes = (int)time / 60;
        int currentFormattedSeconds = (int) time % 60;
        int currentFormattedMilliseconds = (int) (time * 1000) % 1000;
        
        return type + " Lap Time:\n" +
                     string.Format("{0:00}:{1:00}:{2:000}",
                         currentFormattedMinutes, currentFormattedSeconds, currentFormattedMilliseconds);;
    }

    private string LapCount(int lap)
    {
        // Clamped so that the finished state shows "Lap 3/3" in a three-lap race rather than 4/3.
        if (lap > totalLaps) lap = totalLaps;
        return "Lap " + lap + "/" + totalLaps; ;
    }

    #endregion

    #region Drifting
    public void CallBlur()
    {
        StartCoroutine(BoostBlur());
    }

    public IEnumerator BoostBlur()
    {
        yield return null;
    }

    /// <summary>
    /// Ends a drift. If a charge tier was reached it starts a speed burst; otherwise it only clears
    /// the drift state.
    /// </summary>
    public void Boost()
    {
        if (driftMode > 0) canReset = false;
        drifting = false;
        boostCalled = true;

        if (driftPower > 130) driftPower = 130;
        if (driftMode > 0)
        {
            StartCoroutine(BoostBlur());

            const float baseBoosterPower = 2f;
            const float driftModeDivision = 3f;
            // The burst scales with acceleration and tier: with an acceleration of 30, tier 1
            // gives 30 × (2 + 1/3) = 70 and tier 3 gives 90.
            float boosterPower = acceleration * (baseBoosterPower + driftMode / driftModeDivision);

            float oldSpeed = currentSpeed;
            // The tween writes currentSpeed from the burst back to the pre-boost speed over 0.425
            // s per tier (1.275 s for tier 3 at offset 1), and allows resets again when it
            // finishes.
            float duration = 0.425f * driftMode * framerateOffset;
            DOVirtual.Float(boosterPower, oldSpeed, duration, Speed).OnComplete(() => canReset = true);

            tube1.GetComponentInChildren<ParticleSystem>().Play();
            tube2.GetComponentInChildren<ParticleSystem>().Play();
        }

        driftPower = 0;
        driftMode = 0;

        first = false;
        second = false;
        third = false;

        foreach (ParticleSystem p in primaryParticles)
        {
            ParticleSystem.MainModule main = p.main;
            main.startColor = Color.clear;
            p.Stop();
        }

        kartModel.parent.DOLocalRotate(Vector3.zero, 0.5f * framerateOffset).SetEase(Ease.OutBack);
    }


    /// <summary>
    /// Sets this frame's turn target; steering 80, direction -1 and amount 0.5 give -40, which
    /// Update smooths into currentRotate.
    /// </summary>
    public void Steer(int direction, float amount)
    {
        rotate = (drifting ? driftSteering : steering) * direction * amount;
    }

    /// <summary>
    /// Picks the spark colour from the charge: tier 1 between 40 and 84, tier 2 between 85 and 129,
    /// tier 3 above 130. Each tier fires its sound and flash once per drift, then both particle
    /// lists are tinted. Until the first tier, the colour stays clear.
    /// </summary>
    public void ColorDrift()
    {
        if (!first) c = Color.clear;

        const float minFirstDriftThreshold = 40f;
        const float minSecondDriftThreshold = 85f;
        const float maxThirdDriftThreshold = 130f;

        const float maxFirstDriftThreshold = 84f;
        const float maxSecondDriftThreshold = 129f;

        if (driftPower > minFirstDriftThreshold && driftPower < maxFirstDriftThreshold && !first)
        {
            first = true;
            c = turboColors[0];
            driftMode = 1;
            lapSounds.PlayOneShot(sparkActivate);
            
            PlayFlashParticle(c);
        }
        if (driftPower > minSecondDriftThreshold && driftPower < maxSecondDriftThreshold && !second)
        {
            second = true;
            c = turboColors[1];
            driftMode = 2;
            lapSounds.PlayOneShot(sparkActivate);
            PlayFlashParticle(c);
        }
        if (driftPower > maxThirdDriftThreshold && !third)
        {
            third = true;
            c = turboColors[2];
            driftMode = 3;
            lapSounds.PlayOneShot(sparkActivate);
            PlayFlashParticle(c);
        }

        foreach (ParticleSystem p in primaryParticles)
        {
            ParticleSystem.MainModule main = p.main;
            main.startColor = c;
        }
        foreach (ParticleSystem p in secondaryParticles)
        {
            ParticleSystem.MainModule main = p.main;
            main.startColor = c;
        }
    }

    /// <summary>
    /// Shakes the camera through the Cinemachine impulse source on the object named "CM vcam1" and
    /// bursts the flash particles in the tier colour.
    /// </summary>
    private void PlayFlashParticle(Color c)
    {
        GameObject mainCamera = GameObject.Find("CM vcam1");
        mainCamera.GetComponent<CinemachineImpulseSource>().GenerateImpulse();
        foreach (ParticleSystem p in secondaryParticles)
        {
            ParticleSystem.MainModule main = p.main;
            main.startColor = c;
            p.Play();
        }
    }

    #endregion

    #region Ground_Alignment
    //Kart Rotation, ground alignment
    private void GetRays()
    {
        // Draws the ground probes in the Scene view only; no physics is involved.
        Debug.DrawRay(transform.position, -kartNormal.up, Color.magenta);
        Debug.DrawRay(wheel[0].position, -kartNormal.up, Color.magenta);
        Debug.DrawRay(wheel[1].position, -kartNormal.up, Color.magenta);
        Debug.DrawRay(wheel[2].position, -kartNormal.up, Color.magenta);
        Debug.DrawRay(wheel[3].position, -kartNormal.up, Color.magenta);
    }
    /// <summary>
    /// Averages the track normals under the centre and the first two wheels, then eases
    /// kartNormal's up vector toward that average. When all hits land on the same object as the
    /// centre ray, it also advances checkpoints and laps along the linked track pieces.
    /// </summary>
    private void HandleTrackNormals()
    {
        List<RaycastHit> rays = new List<RaycastHit>();
        Transform lastHitObject = null;
        if (Physics.Raycast(transform.position, -kartNormal.up, out RaycastHit middleHit, Mathf.Infinity, trackMask))
        {
            rays.Add(middleHit);
            lastHitObject = middleHit.transform;
        }

        for (int i = 0; i < 2; i++)
        {
            if (Physics.Raycast(wheel[i].position, -kartNormal.up, out RaycastHit hit, Mathf.Infinity, trackMask))
            {
                rays.Add(hit);
            }
        }

        bool same = true;
        Vector3 normal = Vector3.zero;
        // same becomes false if any wheel hit a different object than the centre ray, so
        // checkpoint logic runs only while the kart sits wholly on one piece.
        for (int i = 0; i < rays.Count; i++)
        {
            if (lastHitObject != rays[i].transform)
            {
                same = false;
            }

            normal += rays[i].normal;
        }

        // With no hits the normal stays zero.
        if (rays.Count > 0)
            normal /= rays.Count;

        if (SceneManager.GetActiveScene().name != "PhotonTesting 1" && SceneManager.GetActiveScene().name != "RKR - Esports Lobby" && same && lastHitObject)
        {
            //Checking for lap condition
            if (lastHitObject.GetComponent<ModularTrack>() || lastHitObject.GetComponentInParent<ModularTrack>())
            {
                // Progress is checked only when the current target has a next link, or when the
                // kart is on a different piece than the target.
                if (lastTarget.GetComponent<ModularTrack>().endLink != null || lastHitObject.GetComponentInParent<ModularTrack>() != lastTarget.GetComponent<ModularTrack>())
                {

                    // Reaching a piece without a start link from a target without an end link
                    // counts as crossing the finish: the next target becomes that piece's end
                    // link, and NextLap runs.
                    if (lastTarget.GetComponent<ModularTrack>().endLink == null && lastHitObject.GetComponentInParent<ModularTrack>().startLink == null)
                    {
                        lastTarget = lastHitObject.GetComponentInParent<ModularTrack>().endLink.transform;
                        checkpointCollider = lastTarget.GetComponent<ModularTrack>().track.pivotObject.GetComponent<Collider>();

                        lapCompleted = true;
                        StartCoroutine(NextLap(lastHitObject.GetComponentInParent<ModularTrack>().transform));
                    }
                    else if (lastHitObject.GetComponent<ModularTrack>() && lastTarget.GetComponent<ModularTrack>().endLink == lastHitObject.GetComponent<ModularTrack>())
                    {
                        // Entering the piece linked as the target's end link moves the target one
                        // step and counts a checkpoint, so skipping onto an unlinked piece counts
                        // nothing.
                        lastTarget = lastHitObject;
                        checkpointCollider = lastTarget.GetComponent<ModularTrack>().track.pivotObject.GetComponent<Collider>();
                        currentCheckpoint++;
                    }
                    else if (lastTarget.GetComponent<ModularTrack>().endLink == lastHitObject.GetComponentInParent<ModularTrack>())
                    {
                        // The same step applies when the hit collider belongs to a child of the
                        // linked piece; the parent becomes the target.
                        lastTarget = lastHitObject.parent;
                        checkpointCollider = lastTarget.GetComponent<ModularTrack>().track.pivotObject.GetComponent<Collider>();
                        currentCheckpoint++;
                    }
                }
            }
        }

        // The alignment eases toward the averaged normal at a rate scaled by frame time.
        kartNormal.up = Vector3.Lerp(kartNormal.up, normal, lerpFloat * framerateOffset);
    }

    /// <summary>
    /// A nonzero time shows it as the last lap and updates the best time if it is faster. Zero only
    /// shows the stored best, and only on lap 1.
    /// </summary>
    private void HandleLapDisplay(float currentTime)
    {    
        if (currentTime != 0)
        {   
            lastTime = currentTime;
            
            timer.transform.GetChild(0).GetComponent<TextMeshProUGUI>().SetText(FormatTime("Last", currentTime));
            // The best time is replaced when none exists yet or the new lap is faster.
            if ((bestTime != 0 && bestTime > currentTime) || bestTime == 0)
            {
                timer.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(FormatTime("Best", currentTime));
                bestTime = currentTime;
            }
        }
        else if (bestTime != 0 && lapCount == 1)
        {
            timer.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().SetText(FormatTime("Best", bestTime));
        }
    }

    #endregion

    #region Spectator_Functions
    /// <summary>
    /// Returns the first kart not owned by this client as a spectator camera target, or null when
    /// offline or when no such kart exists.
    /// </summary>
    public static Transform GetNewCameraTargetTransform()
    {
        if (!PhotonNetwork.IsConnected) return null;
        KartController[] karts = FindObjectsOfType<KartController>();
        for (int i = 0; i < karts.Length; i++)
        {
            var pv = karts[i].gameObject.GetPhotonView();
            if (pv && !pv.IsMine)
                return karts[i].transform;
        }

        return null;
    }

    public void SetSpectating(bool set)
    {
        isSpectated = set;
    }

    public bool IsSpectating()
    {
        return isSpectated;
    }
    #endregion
    private void Speed(float x)
    {
        currentSpeed = x;
    }

    /// <summary>
    /// Destroys the parent hierarchy as well, so the whole kart rig goes with this component.
    /// </summary>
    private void OnDestroy()
    {
        Destroy(transform.parent.gameObject);
    }

    /// <summary>
    /// Shows countdown children 0 to 4 for 3, 1, 1 and 1 realtime seconds, beeping between them.
    /// startRace turns true when child 4 appears, about 6 s in; the lobby scenes start immediately.
    /// </summary>
    private IEnumerator StartRace()
    {
        // The same lobby scenes that Update keeps out of the lap and timer handling.
        if (SceneManager.GetActiveScene().name == "PhotonTesting 1" || SceneManager.GetActiveScene().name == "RKR - Esports Lobby")
        {
            startRace = true;
            yield break;
        }

        countdownCanvas.GetChild(0).gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(3f);

        lapSounds.Play();

        countdownCanvas.GetChild(0).gameObject.SetActive(false);
        countdownCanvas.GetChild(1).gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(1f);

        lapSounds.Play();
        countdownCanvas.GetChild(1).gameObject.SetActive(false);

        countdownCanvas.GetChild(2).gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(1f);

        lapSounds.Play();
        countdownCanvas.GetChild(2).gameObject.SetActive(false);

        countdownCanvas.GetChild(3).gameObject.SetActive(true);
        yield return new WaitForSecondsRealtime(1f);

        // The final beep switches lapSounds to the countEnd clip, and that clip stays assigned
        // afterwards.
        lapSounds.clip = countEnd;
        lapSounds.Play();
        countdownCanvas.GetChild(3).gameObject.SetActive(false);

        countdownCanvas.GetChild(4).gameObject.SetActive(true);
        startRace = true;
        yield return new WaitForSecondsRealtime(1f);

        countdownCanvas.GetChild(4).gameObject.SetActive(false);
        yield return null;
    }

    private IEnumerator NextLap(Transform target)
    {
        // Exits if a previous call is still waiting in the loop below for lapCompleted.
        if (nextLapCalled) yield break;

        // The lap crossing also counts as a checkpoint, so the ranking count keeps increasing
        // across laps.
        currentCheckpoint++;
        while (!lapCompleted)
        {
            nextLapCalled = true;
            yield return null;
        }

        nextLapCalled = false; ;
        lapCount++;
        lapCompleted = false;

        // The finish piece becomes the target, and the finished lap's time is displayed before
        // raceTime resets.
        lastTarget = target;
        checkpointCollider = lastTarget.GetComponent<ModularTrack>().track.pivotObject.GetComponent<Collider>();
        HandleLapDisplay(raceTime);

        // Entering the final lap starts the last-lap cue; passing it ends the race.
        if (lapCount == totalLaps)
        {
            StartCoroutine(LastLap());
        }
        if (lapCount == totalLaps + 1)
        {
            StartCoroutine(RaceComplete());
        }

        raceTime = 0;
        yield return null;
    }

    /// <summary>
    /// Plays four beeps 0.2 s apart, then raises the music pitch.
    /// </summary>
    private IEnumerator LastLap()
    {
        countdownCanvas.GetChild(5).gameObject.SetActive(true);
        lapSounds.PlayOneShot(countEnd);
        yield return new WaitForSecondsRealtime(0.2f);

        lapSounds.PlayOneShot(countEnd);
        yield return new WaitForSecondsRealtime(0.2f);

        lapSounds.PlayOneShot(countEnd);
        yield return new WaitForSecondsRealtime(0.2f);

        lapSounds.PlayOneShot(countEnd);
        countdownCanvas.GetChild(5).gameObject.SetActive(false);

        //Pitch shifting for the music to build tension 
        float lerp = 0f;
        float oldPitch = music.pitch;
        // lerp advances by deltaTime / 5, so the pitch reaches 1.1 after about 5 seconds of scaled
        // game time.
        while (lerp < 1)
        {
            const float duration = 5f;
            lerp += Time.deltaTime / duration;
            
            const float newPitch = 1.1f;
            music.pitch = Mathf.Lerp(oldPitch, newPitch, lerp);
            yield return null;
        }
    }

    /// <summary>
    /// Records times through playerStats. On a connected game it reports completion and a podium
    /// stat for places 1 to 3 and tells the other clients, then lowers the music to 0.9 over 3 s.
    /// </summary>
    private IEnumerator RaceComplete()
    {
        countdownCanvas.GetChild(5).GetComponent<TextMeshProUGUI>().SetText("Finish!");
        countdownCanvas.GetChild(5).gameObject.SetActive(true);
        
        lapSounds.pitch = .8f;
        lapSounds.PlayOneShot(countEnd);
        
        complete = true;
        playerStats.ComparePlayerTimes(SceneManager.GetActiveScene().name, bestTime, totalRaceTime);

        if (PhotonNetwork.IsConnected)
        {
            PlayfabCloudScriptAPI.SetRaceComplete();
            if (positionInRace < 4)
            {
                if (positionInRace == 1)
                {
                    PlayfabCloudScriptAPI.SetRaceStats("1st Place Wins");
                }
                else if (positionInRace == 2)
                {
                    PlayfabCloudScriptAPI.SetRaceStats("2nd Place Wins");
                }
                else if (positionInRace == 3)
                {
                    PlayfabCloudScriptAPI.SetRaceStats("3rd Place Wins");
                }
            }

            // Other clients' copies of this kart mark it complete and raise the offset of racers
            // still running.
            photonView.RPC("RacerComplete", RpcTarget.OthersBuffered, photonView.ViewID);
        }
        
        yield return new WaitForSecondsRealtime(0.2f);

        lapSounds.PlayOneShot(countEnd);

        //Pitch shifting for the music
        float lerp = 0f;
        float oldPitch = music.pitch;
        while (lerp < 1)
        {
            const float duration = 3f;
            lerp += Time.deltaTime / duration;
            music.pitch = Mathf.Lerp(oldPitch, .9f, lerp);
            yield return null;
        }

        yield return new WaitForSecondsRealtime(1f);

        countdownCanvas.GetChild(5).gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops the kart and places the sphere 1.13 above the last checkpoint, with that checkpoint's
    /// rotation. Acceleration is held at zero for 0.5 realtime seconds so held input cannot move
    /// the kart, then the saved value is restored.
    /// </summary>
    private IEnumerator ResetPosition()
    {
        canReset = false;
        float lastAcceleration = acceleration;

        rb.velocity = Vector3.zero;
        rb.angularVelocity = Vector3.zero;

        currentSpeed = 0;
        rotate = 0;
        currentRotate = 0;
        speed = 0;
        acceleration = 0;

        driftMode = 0;
        driftPower = 0;
        
        rb.transform.position = new Vector3(lastTarget.position.x, lastTarget.position.y + 1.13f, lastTarget.position.z);
        transform.rotation = lastTarget.rotation;

        yield return new WaitForSecondsRealtime(0.5f);
        
        acceleration = lastAcceleration;
        canReset = true;
        
        yield return null;
    }

    #region Multiplayer_Realtime_Sync_Events

    /// <summary>
    /// The owner sends position, checkpoint count, distance and completion in that order, and other
    /// clients read them back in the same order, so both lists must change together. The ranking is
    /// recomputed just before sending.
    /// </summary>
    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            CheckPositionInRace();
            if (photonView && photonView.IsMine)
            {
                stream.SendNext(positionInRace);
                stream.SendNext(currentCheckpoint);
                stream.SendNext(checkpointDistance);
                stream.SendNext(complete);
            }
        }
        else
        {
            if (photonView && !photonView.IsMine)
            {
                positionInRace = (int)stream.ReceiveNext();
                currentCheckpoint = (int)stream.ReceiveNext();
                checkpointDistance = (float) stream.ReceiveNext();
                complete = (bool) stream.ReceiveNext();
            }
        }
    }

    /// <summary>
    /// Applies a remote racer's look from the paths and colours sent by LoadPlayerPreference, on
    /// the instance whose view id matches.
    /// </summary>
    [PunRPC]
    public void AssignRacerDefaults(int id, Vector3 hairColors, Vector3 kartColors, string[] hairPlayerKart)
    {
        if (photonView.ViewID != id) return;

        hairStyle.mesh = (Mesh) Resources.Load(hairPlayerKart[0]);
        
        playerCharacter.material.mainTexture =  (Texture2D)Resources.Load(hairPlayerKart[1]);
        playerKart.material.mainTexture = (Texture2D) Resources.Load(hairPlayerKart[2]);

        playerHair.material.color = new Color(hairColors.x, hairColors.y, hairColors.z);
        playerKart.material.color = new Color(kartColors.x, kartColors.y, kartColors.z);
    }

    /// <summary>
    /// Runs on other clients for the finishing racer's instance: it is marked complete, and every
    /// racer not yet complete gets one more finisher ranked ahead of it.
    /// </summary>
    [PunRPC]
    public void RacerComplete(int playerID)
    {
        KartController[] racers = FindObjectsOfType<KartController>();
        if (photonView.ViewID == playerID)
        {
            complete = true;
            
            foreach (KartController r in racers)
            {
                if (!r.complete)
                    r.completeOffset++;
            }
        }
    }
    #endregion
}

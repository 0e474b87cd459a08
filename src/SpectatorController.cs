/*
 * Drives the main camera as a spectator that either flies freely or follows a racer. While
 * enabled, it turns off the Cinemachine brain so that it owns the camera transform, and OnDisable
 * hands control back. Each frame, Update first checks VerifyDefaults, which looks up and caches
 * missing references. It then reads input: Tab switches between free and follow, Left Control
 * switches physics-driven cinema flight inside free mode, and holding the right mouse button
 * steers by hand and drops the target. SetCurrentTarget picks the transform to watch, and
 * UpdateSpectatorName shows the watched racer's name.
 */
using UnityEngine;
using Cinemachine;
using Photon.Pun;
using TMPro;
using UnityEngine.UI;

public class SpectatorController : MonoBehaviour
{
    [Header("Spectator Target Data")]
    [ReadOnly]
    public Transform lookTarget;
    [ReadOnly]
    public RacerCore[] m_racers;
    [ReadOnly]
    public int currentSpectatingPlayerViewID;
    [ReadOnly]
    public string spectatingPlayerName;
    [ReadOnly]
    public TextMeshProUGUI usernameText;
    [ReadOnly]
    public Image usernameBoxBG;
    Transform lastTarget;

    [Header("Main Camera Data")]
    [ReadOnly]
    public Camera mainCamera;
    [ReadOnly]
    public CameraControllerV2 cameraController;
    [ReadOnly]
    public Rigidbody cinematicRB;
    [ReadOnly]
    public CinemachineBrain brain;

    [Header("Follow Camera Settings")]
    public Vector3 camFollowOffset;
    public float camFollowSpeed;
    public float followHeightOffset;
    public float minHeightFromTrack;
    [ReadOnly]
    public float distanceToTarget;


    [ReadOnly]
    public float boostTime = 1f;
    [Range(20f, 100f)]
    public float defaultFlySpeed = 50f;
    [Range(1f, 10f)]
    public float cinemaFlySpeed = 5f;
    [Range(1f, 5f)]
    public float shiftAccelFactor = 2f;
    public float maxSpeed = 500f;
    [Range(0.1f, 2f)]
    public float mouseSensitivity = 0.25f;
    [Header("Flying Camera Settings")]
    [ReadOnly]
    public GameObject modeDisplay;
    [ReadOnly]
    public Image displayImage;
    [ReadOnly]
    public TextMeshProUGUI displayText;
    [ReadOnly]
    public bool freeFlying;
    [ReadOnly]
    public bool cinemaMode;
    [ReadOnly]
    public Vector3 moveVelocity;

    [Header("UI Options")]
    public bool spectatorEnabled = false;
    public Color[] modeColors;
    public Color[] spectateColors;

    [Header("Debug")]
    [SerializeField]
    DebugChannelSO m_debugChannel = null;

    // Start is called before the first frame update
    void Start()
    {

    }

    private void OnEnable()
    {
        // SetDefaults runs only when every reference resolved, because it uses brain, cinematicRB,
        // displayImage and the username fields without checks. It also indexes modeColors[1] and
        // spectateColors[1].
        if (VerifyDefaults())
            SetDefaults();
    }

    /// <summary>
    /// Each missing reference is searched for once and then cached, and the method returns false at
    /// the first one it cannot find. usernameText and usernameBoxBG are never searched for, so they
    /// must be assigned in the Inspector. Update calls this every frame, so an unresolved reference
    /// keeps the whole spectator idle.
    /// </summary>
    public bool VerifyDefaults() //Makes it impossible for mode to toggle if not all the assets needed are assigned (returns false);
    {
        if (!mainCamera)
        {
            mainCamera = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            if (!mainCamera)
                return false;
        }
        if (!cameraController)
        {
            cameraController = mainCamera.GetComponent<CameraControllerV2>();
            if (!cameraController)
                return false;
        }
        if (!cinematicRB)
        {
            cinematicRB = mainCamera.GetComponent<Rigidbody>();
            if (!cinematicRB)
                return false;
        }
        if (!brain)
        {
            brain = FindObjectOfType<CinemachineBrain>();
            if (!brain)
                return false;
        }
        if (!modeDisplay)
        {
            modeDisplay = transform.Find("TopLeft").Find("ModeDisplay").gameObject;
            if (!modeDisplay)
                return false;
        }
        if (!displayText)
        {
            displayText = modeDisplay.GetComponentInChildren<TextMeshProUGUI>();
            if (!displayText)
                return false;
        }
        if (!displayImage)
        {
            displayImage = modeDisplay.GetComponent<Image>();
            if (!displayImage)
                return false;
        }
        if (!usernameBoxBG || !usernameText)
            return false;

        return true;
    }

    /// <summary>
    /// Colour indices used throughout: modeColors 0 is follow, 1 is free and 2 is cinema;
    /// spectateColors 0 means a name is shown and 1 means none. Making the rigidbody kinematic
    /// stops physics from moving the camera until cinema mode is entered.
    /// </summary>
    void SetDefaults() //On enabling the component, these are called to permit a smooth transition to the spectator mode
    {
        brain.enabled = false;
        cinematicRB.isKinematic = true;

        displayImage.color = modeColors[1];
        displayText.text = "Free Mode";
        usernameText.text = "";
        usernameBoxBG.color = spectateColors[1];


        freeFlying = true;
        spectatorEnabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        //Run function for inputs that should have the same inputs regardless of mode
        if (!VerifyDefaults() || !spectatorEnabled)
            return;

        // Tab switches modes before movement is handled, so the new mode's controls apply in the
        // same frame.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            ToggleFreeFlying();
        }
        //Change controls based on style
        if (freeFlying)
        {
            // Cinema mode can only be switched while free flying, because it is a variant of free
            // flight.
            if (Input.GetKeyDown(KeyCode.LeftControl))
            {
                ToggleCinemaMode();
            }
            HandleFreeFlight();
        }
        else if (Input.GetMouseButton(1)) //When toggled false and active on the selected person, the camera changes to a follow cam style
        {
            // Holding the right mouse button in follow mode forces free flight on and cinema off.
            // HandleCameraAngle, further down this frame, then clears lookTarget, so this follow
            // step is the last one.
            ToggleFreeFlying(true, true);
            HandleFollowCam();
        }
        else
        {
            HandleFollowCam();
        }

        // Rotation is handled after movement, so aiming uses the camera position already updated
        // this frame.
        HandleCameraAngle();
        HandleSpectatorDisplay();
    }

    /// <summary>
    /// Restores the camera for the other systems. The brain is re-enabled, the cinema-cam flag is
    /// set on the controller, and the rigidbody is made kinematic. The length checks keep the
    /// colour indices inside the arrays.
    /// </summary>
    private void OnDisable()
    {
        if (cameraController)
            cameraController.toggleCinemaCam = true;

        if (brain)
            brain.enabled = true;

        if (cinematicRB)
            cinematicRB.isKinematic = true;

        if (displayImage && modeColors.Length > 0)
            displayImage.color = modeColors[0];

        if (displayText)
            displayText.text = "Follow Mode";

        if (usernameBoxBG && spectateColors.Length > 1)
            usernameBoxBG.color = spectateColors[1];

        freeFlying = cinemaMode = false;
    }

    /// <summary>
    /// With forceOnOff false the mode flips; otherwise it is set to forceValue. For example,
    /// ToggleFreeFlying(true, true) always ends in free mode, whatever the current mode is.
    /// </summary>
    void ToggleFreeFlying(bool forceOnOff = false, bool forceValue = false)
    {
        freeFlying = (forceOnOff == false) ? !freeFlying : forceValue;

        if (freeFlying)
        {
            cinemaMode = false;
        }
        else
        {
            // A null target keeps any existing lookTarget. Because freeFlying is already false
            // here, SetCurrentTarget can restore lastTarget or pick the first racer found.
            SetCurrentTarget(null, "Mystery Racer");

            // If no target could be found, follow mode has nothing to follow, so the code falls
            // back to free flight.
            if (lookTarget)
            {
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                cinemaMode = false;
                // Follow mode moves the camera itself, so cinema mode's physics drift stops.
                cinematicRB.isKinematic = true;
                mainCamera.transform.rotation = lookTarget.rotation;
            }
            else
                freeFlying = true;
        }

        // The display is set after the possible fallback, so it shows the mode actually in effect.
        displayImage.color = (freeFlying) ? modeColors[1] : modeColors[0];
        displayText.text = (freeFlying) ? "Free Mode" : "Follow Mode";
    }

    void ToggleCinemaMode()
    {
        cinemaMode = !cinemaMode;
        // Turning cinema off shows the free-mode colour, since cinema only exists inside free
        // mode.
        displayImage.color = (cinemaMode) ? modeColors[2] : modeColors[1];
        displayText.text = (cinemaMode) ? "Cinema Mode" : "Free Mode";
    }

    /// <summary>
    /// The name is only refreshed on a change: it is looked up when a target exists but no name is
    /// shown, and cleared when the target is lost.
    /// </summary>
    void HandleSpectatorDisplay()
    {
        if (lookTarget)
        {
            if (spectatingPlayerName == "")
                UpdateSpectatorName();
        }
        else
        {
            if (spectatingPlayerName != "")
                UpdateSpectatorName("");
        }
    }

    void HandleCameraAngle()
    {
        // Right mouse is manual look. Mouse Y is scaled by -5 for pitch and Mouse X by 5 for yaw,
        // added to the current Euler angles. The cursor is locked while steering and freed on
        // release.
        if (Input.GetMouseButton(1)) //Manual control, releases the current target
        {
            if (lookTarget)
            {
                lookTarget = null;
            }

            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;

            Vector3 angles = new Vector3(Input.GetAxis("Mouse Y") * -5, Input.GetAxis("Mouse X") * 5, 0);
            Camera.main.transform.eulerAngles += angles;
        }
        else
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            if (lookTarget)
            {
                FreeLookFollow();
            }
        }
    }

    void FreeLookFollow()
    {
        // In cinema or follow mode the turn is smoothed; in plain free flight the camera snaps to
        // the target with LookAt.
        if (cinemaMode || !freeFlying)
        {
            Vector3 lookDirection;
            // Follow mode aims followHeightOffset above the target's position instead of at its
            // centre.
            if (!freeFlying) //For follow cam style so it is more smooth
                lookDirection = ((lookTarget.position + Vector3.up * followHeightOffset) - mainCamera.transform.position).normalized;
            else
                lookDirection = (lookTarget.position - mainCamera.transform.position).normalized;

            Quaternion currentSmoothedLookAngle = mainCamera.transform.rotation;
            Quaternion currentTargetLookAngle = Quaternion.LookRotation(lookDirection, Vector3.up);
            float lookRotationChange = Quaternion.Angle(currentSmoothedLookAngle, currentTargetLookAngle);

            // The slerp fraction is twice the frame time. At 60 fps that is about 0.033, so the
            // camera turns through roughly 3% of the remaining angle each frame, which eases out
            // as it nears the target direction.
            float lookRotationDamp = Time.deltaTime * 2f;
            Mathf.Clamp(lookRotationDamp, 0f, 1f);
            mainCamera.transform.rotation = Quaternion.Slerp(currentSmoothedLookAngle, currentTargetLookAngle, lookRotationDamp);
        }
        else
            mainCamera.transform.LookAt(lookTarget, Vector3.up);
    }

    /// <summary>
    /// Speed while Shift is held: in cinema mode it is cinemaFlySpeed * (1 + boostTime *
    /// shiftAccelFactor). With 5, 2 and boostTime 0.5 that gives 5 + 5 * 1 = 10, and a full boost
    /// gives 15. Outside cinema mode it is defaultFlySpeed * shiftAccelFactor, which is 50 * 2 =
    /// 100 with the defaults. Either result is capped in length at maxSpeed.
    /// </summary>
    void HandleFreeFlight()
    {
        Vector3 baseInput = GetBaseInput();

        if (Input.GetKey(KeyCode.LeftShift))
        {
            if (cinemaMode)
            {
                // boostTime ramps from 0 to 1 over one second of holding Shift. Its field default
                // is 1, so the first boost before any release starts at full strength.
                if (boostTime < 1)
                {
                    boostTime += Time.deltaTime;
                    boostTime = Mathf.Clamp(boostTime, 0, 1);
                }

                float boostMod = boostTime * shiftAccelFactor;
                baseInput *= cinemaFlySpeed + (cinemaFlySpeed * boostMod);
            }
            else
                baseInput *= defaultFlySpeed * shiftAccelFactor;

            // maxSpeed limits the boosted speed.
            baseInput = Vector3.ClampMagnitude(baseInput, maxSpeed);
        }
        else
        {
            // Releasing Shift resets the ramp, so the next boost starts from zero.
            boostTime = 0;

            if (cinemaMode)
                baseInput *= cinemaFlySpeed;
            else
                baseInput *= defaultFlySpeed;
        }

        // Turns the local key input into a world direction relative to the camera's orientation.
        Vector3 flyDir = InputToNormal(baseInput, mainCamera.transform);


        // Cinema mode applies the input as a force on a non-kinematic rigidbody, so the camera
        // keeps drifting with momentum after keys are released. moveVelocity records the resulting
        // velocity.
        if (cinemaMode)
        {
            cinematicRB.isKinematic = false;
            cinematicRB.AddForce(flyDir);
            moveVelocity = cinematicRB.velocity;
        }
        else
        {
            // When leaving cinema mode, the rigidbody is made kinematic once and the recorded
            // velocity is cleared. After that, movement sets the position directly.
            if (!cinematicRB.isKinematic)
            {
                cinematicRB.isKinematic = true;
                moveVelocity = Vector3.zero;
            }

            // Multiplying by the frame time makes the speed units per second, independent of frame
            // rate.
            flyDir *= Time.deltaTime;
            mainCamera.transform.position += flyDir;
        }

    }

    /// <summary>
    /// The follow point is the target position plus camFollowOffset along the target's own axes: x
    /// to its right, y up and z forward. For example, (0, 3, -8) places the camera 8 units behind
    /// the target and 3 above it.
    /// </summary>
    void HandleFollowCam()
    {
        if (lookTarget) //Follow mode -> restricts view to a higher point outside the car, showing more of the track
        {
            Vector3 camPos = mainCamera.transform.position;
            Vector3 camTargetPos = lookTarget.position;
            Vector3 camTargetOffset = lookTarget.forward * camFollowOffset.z;

            Vector3 camTargetRight = lookTarget.right * camFollowOffset.x;
            Vector3 camTargetUp = lookTarget.up * camFollowOffset.y;

            camTargetPos += camTargetOffset + camTargetRight + camTargetUp;

            // GetFloorPoint returns Vector3.up when no floor is found, so that value means "no
            // floor".
            Vector3 floorPoint = GetFloorPoint(camTargetPos);

            if (floorPoint != Vector3.up)
            {
                // When a floor is found, the follow point is moved toward minHeightFromTrack above
                // it by a frame-time fraction of the gap. This lets the height settle gradually
                // rather than jump.
                Vector3 min = floorPoint + Vector3.up * minHeightFromTrack;
                Vector3 offsetPos = min - camTargetPos;
                camTargetPos += offsetPos * Time.deltaTime;
            }

            distanceToTarget = (lookTarget.position - camPos).magnitude;

            // The lerp fraction grows with how far the camera lags relative to the offset length.
            // With an offset length of 8.5, a distance of 17, camFollowSpeed 2 and a frame time of
            // 0.02, the fraction is 0.02 * (2 * 2) = 0.08 of the gap this frame.
            float damp = Time.deltaTime * ((distanceToTarget / (camFollowOffset.magnitude)) * camFollowSpeed);
            Mathf.Clamp(damp, 0f, 1f);

            mainCamera.transform.position = Vector3.Lerp(camPos, camTargetPos, damp);
        }
    }

    /// <summary>
    /// Each axis is summed from its key pair, so opposite keys cancel: W and S together give z = 0.
    /// The result is not normalized, so a diagonal such as W plus D has length about 1.41.
    /// </summary>
    Vector3 GetBaseInput()
    {
        Vector3 velocity = new Vector3();

        // W = forward
        if (Input.GetKey(KeyCode.W))
        {
            velocity += new Vector3(0, 0, 1);
        }
        // S = backward
        if (Input.GetKey(KeyCode.S))
        {
            velocity += new Vector3(0, 0, -1);
        }
        // A = left
        if (Input.GetKey(KeyCode.A))
        {
            velocity += new Vector3(-1, 0, 0);
        }
        // D = right
        if (Input.GetKey(KeyCode.D))
        {
            velocity += new Vector3(1, 0, 0);
        }
        // Q = down
        if (Input.GetKey(KeyCode.Q))
        {
            velocity += new Vector3(0, -1, 0);
        }
        // E = up
        if (Input.GetKey(KeyCode.E))
        {
            velocity += new Vector3(0, 1, 0);
        }
        return velocity;
    }
    /// <summary>
    /// Each input component is applied along the matching local axis of the camera. Holding Space
    /// drops the pitch, so forward and back movement stays level while the camera looks up or down.
    /// </summary>
    Vector3 InputToNormal(Vector3 inputDir, Transform objectTransform)
    {
        Quaternion objectRotation = objectTransform.rotation;
        if (Input.GetKey(KeyCode.Space))
        {
            Vector3 objectEulers = objectRotation.eulerAngles;
            objectEulers.x = 0;
            objectRotation.eulerAngles = objectEulers;
        }


        float scaleFactor = inputDir.magnitude;

        Vector3 forwardForce = objectRotation * Vector3.forward * inputDir.z;
        Vector3 rightForce = (objectRotation * Vector3.right * inputDir.x);
        Vector3 upForce = (objectRotation * Vector3.up * inputDir.y);

        return forwardForce + rightForce + upForce;
    }

    /// <summary>
    /// The ray starts 3 units above the point and reaches minHeightFromTrack * 3 downward. With
    /// minHeightFromTrack 2, it spans from 3 above to 3 below the point. Only hits on a collider
    /// whose exact type is MeshCollider count as floor.
    /// </summary>
    Vector3 GetFloorPoint(Vector3 origin)
    {
        RaycastHit hit;
        Vector3 raycastOrigin = origin + Vector3.up * 3f;
        float raycastDistance = minHeightFromTrack * 3;

        if (Physics.Raycast(raycastOrigin, -Vector3.up, out hit, raycastDistance))
        {
            if (hit.collider.GetType() == typeof(MeshCollider))
            {
                return hit.point;
            }
        }
        return Vector3.up;
    }

    /// <summary>
    /// Watches the first RacerCore that FindObjectsOfType returns. If there is none, it falls back
    /// to SetCurrentTarget's own acquisition.
    /// </summary>
    public void SpectateAnyPlayer()
    {
        m_racers = FindObjectsOfType<RacerCore>();
        if (m_racers.Length > 0)
        {
            SetCurrentTarget(m_racers[0].transform);
        }
        else
            SetCurrentTarget();
    }
    /// <summary>
    /// A non-null target becomes both lookTarget and lastTarget, while a null one keeps the current
    /// lookTarget. If there is still no target, follow mode restores lastTarget; otherwise the
    /// first racer found supplies one. The loop then names the match: an explicit name wins, else
    /// the owner's DisplayName custom property, else "Mystery Racer".
    /// </summary>
    public void SetCurrentTarget(Transform target = null, string name = "Mystery Racer")
    {
        if (target)
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, "Setting target to " + target.name, DebugChannelSO.Severity.Log);

            lookTarget = target;
            lastTarget = lookTarget;
        }
        else
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, "Target given was null.", DebugChannelSO.Severity.Log);
        }
        
        if (!lookTarget)
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, "No Look Target assigned. Acquiring a new Target.", DebugChannelSO.Severity.Log);

            if (!freeFlying && lastTarget)
            {
                if (m_debugChannel)
                    m_debugChannel.Raise(this, "No Look Target assigned. Acquiring a new Target.", DebugChannelSO.Severity.Log);

                lookTarget = lastTarget;
            }
            else
            {
                m_racers = FindObjectsOfType<RacerCore>();

                if (m_racers.Length > 0)
                {
                    // Takes the first child three levels down from the racer's root. It is stored
                    // as lastTarget in every case but watched now only in follow mode.
                    lastTarget = m_racers[0].transform.GetChild(0).GetChild(0).GetChild(0);
                    if (!freeFlying)
                        lookTarget = lastTarget;
                }
            }
        }

        foreach (RacerCore racer in m_racers)
        {
            if (lookTarget.GetComponent<RacerCore>() == racer)
            {
                if (name != "Mystery Racer")
                {
                    UpdateSpectatorName(name);
                }
                else if (racer.photonView)
                {
                    // The view ID is kept so that a later call can clear it once this racer is no
                    // longer the one watched.
                    currentSpectatingPlayerViewID = racer.photonView.ViewID;

                    object outName;
                    racer.photonView.Owner.CustomProperties.TryGetValue("DisplayName", out outName);

                    if (outName != null)
                        UpdateSpectatorName(outName as string);
                    else
                        UpdateSpectatorName("Mystery Racer");
                }
            }
            else if (racer.photonView && currentSpectatingPlayerViewID == racer.photonView.ViewID)
            {
                // A racer no longer spectated clears its ID; the spectated one's stays.
                currentSpectatingPlayerViewID = 0;
            }
        }
    }

    /// <summary>
    /// A null enforcedName derives the name from lookTarget's RacerCore. It uses the owner's
    /// DisplayName when networked and connected, "Racer" when not, and an empty string when the
    /// target is not a racer. An empty name selects spectateColors[1]; any other name selects
    /// spectateColors[0].
    /// </summary>
    public void UpdateSpectatorName(string enforcedName = null) //Set Display to the name of the player if in their canon camera or a follow style
    {
        if (!usernameText || !usernameBoxBG)
            return;

        if (enforcedName != null)
        {
            spectatingPlayerName = enforcedName;
        }
        else
        {
            RacerCore racerCore = lookTarget.GetComponent<RacerCore>();

            if (racerCore)
            {
                if (racerCore.photonView && PhotonNetwork.IsConnected)
                {
                    object playerName;
                    racerCore.photonView.Owner.CustomProperties.TryGetValue("DisplayName", out playerName);
                    spectatingPlayerName = playerName as string;
                }
                else
                {
                    spectatingPlayerName = "Racer";
                }
            }
            else
            {
                spectatingPlayerName = "";
            }
        }

        usernameText.text = spectatingPlayerName;
        usernameBoxBG.color = (spectatingPlayerName != "") ? spectateColors[0] : spectateColors[1];
    }

}

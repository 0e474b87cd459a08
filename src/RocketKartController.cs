/*
 * Drives a kart from the mouse and Horizontal axis. Update turns left-button press and release
 * into a linear speed ramp toward maxVelocity or zero, then spins the wheel models in proportion
 * to speed. It then calls OtherNormalCalculator, which tilts the kart to the averaged track
 * normal, applies the accumulated heading, adds fall speed off the ground and moves the
 * CharacterController. Speed, heading, fall speed and the smoothed normal are kept in fields
 * between frames.
 */
using System.Collections.Generic;
using UnityEngine;

public class RocketKartController : MonoBehaviour
{
    [Header("Player Kart")]
    public Transform kartNormal;
    /// <summary>
    /// Only colliders on these layers count as track for the ground rays.
    /// </summary>
    public LayerMask trackMask;
    /// <summary>
    /// At least four transforms are needed, because the ray loops index 0 to 3.
    /// </summary>
    public Transform[] kartWheels;
    public CharacterController controller;
    
    [Header("Acceleration")]
    public float acceleration = 0.5f;
    /// <summary>
    /// Negative so that, once the button is released, the ramp formula lowers the speed.
    /// </summary>
    public float decceleration = -1f;
    /// <summary>
    /// The rate used by the current ramp, either acceleration or decceleration.
    /// </summary>
    public float currentAcceleration;
    
    [Header("Velocity")]
    public float maxVelocity = 3f;
    public Vector3 velocity;
    public float currentVelocity;
    /// <summary>
    /// Speed when the current ramp began, so a new press or release continues from the present
    /// speed.
    /// </summary>
    public float initialVelocity;
    public float goalVelocity;
    
    [Header("Time")]
    public float currentTime = 0f;
    
    [Header("Wheels & Turning")]
    public Transform[] frontWheels;
    [Header("Wheels & Turning")]
    public Transform[] backWheels;
    public float keySensitivity = 0.5f;
    public float turnValue;

    public bool accelerating = false;

    [Header("Bools")]
    public bool drifting = false;
    /// <summary>
    /// Length of the downward ray in HitTestWithRoad.
    /// </summary>
    public float distance = 2f;
    /// <summary>
    /// Fraction passed to Slerp in each HitTestWithRoad call.
    /// </summary>
    public float smoothRatio = 0.2f;

    [Header("Parameters")]
    public LayerMask layerMask;

    [Header("Model Parts")]
    public List<Transform> wheel;
    public Transform steeringWheel;
    public Rigidbody rBody;
    public Transform backLeft;
    public Transform backRight;
    public Transform frontLeft;
    public Transform frontRight;
    public RaycastHit lr;
    public RaycastHit rr;
    public RaycastHit lf;
    public RaycastHit rf;
    public Vector3 upDir;

    void Start()
    {
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            // Both press and release restart the ramp from the present speed. For example,
            // releasing at 1.2 with decceleration -1 gives v = 1.2 - t, which reaches 0 after 1.2
            // seconds.
            initialVelocity = currentVelocity;
            currentTime = 0f;
            accelerating = true;
            currentAcceleration = acceleration;
        }
        else if (Input.GetMouseButtonUp(0))
        {
            initialVelocity = currentVelocity;
            currentTime = 0f;
            accelerating = false;
            currentAcceleration = decceleration;
        }

        if (Input.GetMouseButton(0))
        {
            goalVelocity = maxVelocity;
        }
        else
        {
            goalVelocity = 0;
        }

        SpinWheels();

        // currentTime is advanced after use, so the first frame of a ramp keeps v0. Once a frame
        // overshoots, for example 2.99 to 3.02 against a goal of 3, the test fails on the next
        // frame and the speed snaps to the goal. Starting from rest with acceleration 0.5,
        // reaching 3 takes about 6 seconds.
        if ((currentVelocity < goalVelocity && accelerating == true) || (currentVelocity > goalVelocity && accelerating == false))
        {
            currentVelocity = initialVelocity + currentAcceleration * currentTime;
            currentTime += Time.deltaTime;
        }
        else
        {
            currentVelocity = goalVelocity;
        }

        OtherNormalCalculator();
    }
    
    void SpinWheels()
    {
        // The degrees turned each frame grow linearly with speed and frame time. Front and back
        // use different divisors, so they turn at different rates.
        frontWheels[0].transform.Rotate(new Vector3(180f * Time.deltaTime * currentVelocity / 0.42725664f,0,0));
        frontWheels[1].transform.Rotate(new Vector3(180f * Time.deltaTime * currentVelocity / 0.42725664f,0,0));
        backWheels[0].transform.Rotate(new Vector3(180f * Time.deltaTime * currentVelocity / 0.50265485f, 0, 0));
        backWheels[1].transform.Rotate(new Vector3(180f * Time.deltaTime * currentVelocity / 0.50265485f, 0, 0));
    }

    /// <summary>
    /// Averages the track normals under the kart centre (1 unit) and the four wheel points (3
    /// units) and applies the result to kartNormal.up. With no hits, the sum stays zero and the
    /// zero vector is assigned.
    /// </summary>
    void HandleTrackNormals()
    {
        //normal and raycast
        List<RaycastHit> hits = new List<RaycastHit>();
        //can add raycast here to stop the sink through
        if (Physics.Raycast(transform.position, -transform.up, out RaycastHit result1, 1f, trackMask))
        {
            hits.Add(result1);
        }
       
        for (int i = 0; i < 4; i++)
        {
            if (Physics.Raycast(kartWheels[i].position, -transform.up, out RaycastHit result2, 3f, trackMask))
            {
                hits.Add(result2);
            }
        }
        Vector3 avgNormal = Vector3.zero;

        for (int i = 0; i < hits.Count; i++)
        {
            avgNormal += hits[i].normal;
        }
        if (hits.Count > 0)
        {
            avgNormal = avgNormal / hits.Count;
        }
        kartNormal.up = avgNormal;
    }

    /// <summary>
    /// Holding both A and D cancels out to 0. One key alone gives ±keySensitivity.
    /// </summary>
    float KeyRotate()
    {
        float w = 0f;

        if (Input.GetKey(KeyCode.A))
        {
            w -= (1 * keySensitivity);
        }
        if (Input.GetKey(KeyCode.D))
        {
            w += (1 * keySensitivity);
        }
        return w;
    }

    /// <summary>
    /// Draws the same five downward directions the normal code casts along, each one unit long and
    /// visible only in the Scene view.
    /// </summary>
    void GetRays()
    {
        Debug.DrawRay(transform.position, -transform.up, Color.magenta);
        Debug.DrawRay(kartWheels[0].position, -transform.up, Color.magenta);
        Debug.DrawRay(kartWheels[1].position, -transform.up, Color.magenta);
        Debug.DrawRay(kartWheels[2].position, -transform.up, Color.magenta);
        Debug.DrawRay(kartWheels[3].position, -transform.up, Color.magenta);
    }

    /// <summary>
    /// Snaps the kart to the track point under an origin 0.2 units up. It then probes from one unit
    /// up and one unit ahead, and slerps toward facing that forward point with the ground normal as
    /// up.
    /// </summary>
    void HitTestWithRoad()
    {
        Vector3 horizontalMovement = transform.position + transform.TransformDirection(Vector3.up) * 0.2f;
        Vector3 verticalMovement = transform.TransformDirection(Vector3.down);

        Ray ray = new Ray(horizontalMovement, verticalMovement);

        Debug.DrawLine(ray.origin, ray.origin +  ray.direction * (distance), Color.red);
        if (Physics.Raycast(ray, out RaycastHit result, distance, trackMask))
        {
            transform.position = result.point;//we are rotating on the only point no position included so this is fine,this change ensures the kart is on the ground so ray cast dircetion is correct 
            Debug.DrawLine(result.point, result.point + result.normal, Color.green);
            Vector3 rotationVec = horizontalMovement - result.point;
            Vector3 normalVec = result.normal;

            Debug.DrawLine(result.point, result.point + rotationVec.normalized, Color.white);
            Quaternion lookRotation = new Quaternion();

            Vector3 rayVector = transform.position + transform.TransformDirection(new Vector3(0, 1, 1));
            Vector3 rayDir = transform.TransformDirection(Vector3.down);
            Ray curveRay = new Ray(rayVector, rayDir);
            float rayDist = 2f;
            
            Debug.DrawLine(curveRay.origin, curveRay.origin + curveRay.direction * rayDist, Color.cyan);

            if (Physics.Raycast(curveRay, out RaycastHit curveResult, rayDist, trackMask))
            {
                Debug.DrawLine(curveResult.point, curveResult.point + curveResult.normal * rayDist, Color.magenta);
                lookRotation.SetLookRotation(curveResult.point - transform.position, normalVec);
            }
            gameObject.transform.rotation = Quaternion.Slerp(gameObject.transform.rotation,lookRotation,smoothRatio);
        }
    }
    /// <summary>
    /// Smoothed ground normal carried between frames. It starts as world up.
    /// </summary>
    public Vector3 curNormal = Vector3.up;

    void OtherNormalCalculator()
    {
        List<RaycastHit> hits = new List<RaycastHit>();

        // Degrees turned this frame. For example, a full axis of 1 with sensitivity 0.5 at 60 fps
        // gives 0.5 × 100 / 60 ≈ 0.83 degrees. C# % keeps the sign, so curDir stays between -360
        // and 360.
        float turn = Input.GetAxis("Horizontal") * keySensitivity * 100f * Time.deltaTime;
        curDir = (curDir + turn) % 360;
        
        if (Physics.Raycast(transform.position, -transform.up, out RaycastHit result1, 3f, trackMask))
        {
            hits.Add(result1);
        }

        for (int i = 0; i < 4; i++)
        {
            if (Physics.Raycast(kartWheels[i].position, -transform.up, out RaycastHit result2, 3f, trackMask))
            {
                hits.Add(result2);
            }
        }

        Vector3 avgNormal = Vector3.zero;

        Vector3 verticalMove = Vector3.zero;

        for (int i = 0; i < hits.Count; i++)
        {
            avgNormal += hits[i].normal;
        }

        if (hits.Count > 0)
        {
                avgNormal = avgNormal / hits.Count; //mean normal of current contact points of kart
           
                // vertSpeed is zeroed whenever at least one ray hits. In the miss branch below it
                // therefore gets only one frame's worth, 9.8·dt, and it grows across frames only
                // when no ray hits at all.
                vertSpeed = 0;
            
                if (Physics.Raycast(transform.position, -transform.up, out RaycastHit result, Mathf.Infinity, trackMask))
                {
                Debug.DrawLine(transform.position, result.point);
                Debug.Log (Vector3.Distance(transform.position,result.point));
                }
                
            // The grounded test is a 1-unit ray from the controller's position, shorter than the
            // 3-unit normal rays.
            if (Physics.Raycast(controller.transform.position, -transform.up, 1f, trackMask))
            {
                vertSpeed = 0;
                Debug.Log("we good");
            }
            else
            {
                vertSpeed += 9.8f * Time.deltaTime;
            }        
        }
        else
        {
            // With no contacts the fall speed grows by 9.8 per second each second, for example
            // reaching about 4.9 after half a second.
            vertSpeed += 9.8f * Time.deltaTime;
        }
        // Lerp clamps t at 1, so at 60 fps or slower the normal snaps fully each frame, and at 120
        // fps it moves halfway. With no hits, avgNormal is zero and curNormal is pulled toward it.
        curNormal = Vector3.Lerp(curNormal, avgNormal, 60 * Time.deltaTime);
        Quaternion targetRotate1 = Quaternion.FromToRotation(Vector3.up, curNormal);

        // The heading yaw is applied in local space and then tilted onto the normal. The rotation
        // is rebuilt each frame, so any other rotation is overwritten.
        transform.rotation = targetRotate1 * Quaternion.Euler(0,curDir,0);

        // Forward motion follows the tilted heading, and falling is along the kart's own down
        // direction rather than world down.
        Vector3 horizontalMove = transform.forward * currentVelocity;
        verticalMove = -transform.up * vertSpeed;

        // Speed and fall speed are per second, so the move is scaled by the frame's time.
        controller.Move((horizontalMove + verticalMove) * Time.deltaTime);
    }

    /// <summary>
    /// Fall speed in units per second, kept between frames.
    /// </summary>
    public float vertSpeed;

    /// <summary>
    /// Accumulated heading in degrees about the tilted up axis.
    /// </summary>
    public float curDir = 0f;
    public Collider kartCol;
    public bool onGround;
}

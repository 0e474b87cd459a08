/*
 * Turns the object each frame by the X, Y and Z rates, in degrees per second.
 */
using UnityEngine;

public class Spin : MonoBehaviour
{
    public float XRotation, YRotation, ZRotation;
    [ReadOnly] public Vector3 currentRot = Vector3.zero;
    void Update()
    {
        currentRot = new Vector3(XRotation, YRotation, ZRotation) * Time.deltaTime;
        transform.Rotate(currentRot);
    }
}

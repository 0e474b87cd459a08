/*
 * Shows the local racer's speed as whole-number text and makes the display wobble once speed
 * passes 35. If no racer is assigned in the inspector, a coroutine polls RacerCore.LocalRacer each
 * frame until one appears.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SpeedDisplay : MonoBehaviour
{
    #region VARIABLES
    [Header("Local Player")]
    [SerializeField] private RacerCore m_localPlayer;

    [Header("Speed Display")]
    [SerializeField] private TextMeshProUGUI m_speedDisplay;
    #endregion

    #region UNITY
    // Start is called before the first frame update
    void Start()
    {
        if (!m_localPlayer)
        {
            StartCoroutine(TryGetPlayer());
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!m_localPlayer || !m_speedDisplay)
            return;

        // FloorToInt truncates, so a velocity magnitude of 42.7 shows as "42 MPH".
        m_speedDisplay.text = Mathf.FloorToInt(m_localPlayer.RigidBD.velocity.magnitude) + " MPH";

        float currentSpeed = m_localPlayer.RigidBD.velocity.magnitude;
        if (currentSpeed > 35)
        {
            // The tilt range widens with speed: at 45 it is Random.Range(-10, 10) / 5, so up to 2
            // degrees either way, rerolled every frame.
            transform.localRotation = Quaternion.identity * Quaternion.Euler(0, 0, Random.Range(35f - currentSpeed, -35 + currentSpeed) / 5f);
        }
        else
        {
            transform.localRotation = Quaternion.identity;
        }

    }
    #endregion
    #region COROUTINES
    IEnumerator TryGetPlayer()
    {
        // Stops polling as soon as LocalRacer returns a racer.
        while (!m_localPlayer)
        {
            m_localPlayer = RacerCore.LocalRacer;
            yield return null;
        }
    }
    #endregion
}

/*
 * Plays grind sparks and sound while the object overlaps track pieces. Trigger enter and exit keep
 * a count of overlapping TrackPiece colliders, starting the effects on the first overlap and
 * stopping them when the count returns to zero. While the effects are active, a coroutine measures
 * speed from movement between iterations. It uses that speed to scale children 3 and 4 and to
 * colour the sparks from a gradient. Emission rates are scaled by speed when the effects start,
 * and each loop over the particle systems leaves out the last one found.
 */
using System.Collections;
using UnityEngine;

public class GrindParticles : MonoBehaviour
{
    #region STATUS

    [Header("Active Status")]
    [SerializeField]
    [ReadOnly]
    private bool m_active;

    #endregion

    #region AUDIO

    [Header("Audio Sources")]
    [SerializeField]
    private AudioSource m_driftStartAudio;
    [SerializeField]
    private AudioSource m_driftAudio;
    /// <summary>
    /// Base emission rates, matched by index to the order of GetComponentsInChildren; StartGrindFX
    /// multiplies each by 1 + speed/100, so a rate of 10 at speed 50 becomes 15.
    /// </summary>
    float[] emissionRates = new float[] { 10, 10, 50, 3, 30, 32.5f, 10 };

    #endregion

    #region SPARK SPEED COLOR

    [Header("Color Gradient")]
    [SerializeField]
    private Gradient m_sparksGradient;

    #endregion

    private int numTouching;

    private void Start()
    {
        m_lastPos = transform.position;
        // The starting scales of children 3 and 4 are the reference that the speed-based scaling
        // multiplies.
        m_defaultScales = new Vector3[] { transform.GetChild(3).localScale, transform.GetChild(4).localScale };
        numTouching = 0;

        //Stop drifting particles
        ParticleSystem[] children = transform.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem child in children)
        {
            ParticleSystem.EmissionModule emissionData = child.emission;
            // Emission starts at zero, so nothing shows until the first track contact.
            emissionData.rateOverTime = 0;
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.tag == "TrackPiece")
        {
            numTouching++;
            // The m_active check stops a second overlapping piece from restarting the audio or the
            // coroutine.
            if (numTouching > 0 && m_active == false)
            {
                StartGrindFX();
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.tag == "TrackPiece")
        {
            numTouching--;
            // The effects stop only when the last overlapping piece is left.
            if (numTouching == 0 && m_active == true)
            {
                StopGrindFX();
            }
        }
    }

    /// <summary>
    /// Begins particle effects and sound
    /// </summary>
    private void StartGrindFX()
    {
        m_driftStartAudio.Play();
        m_driftAudio.Play();

        //Resume drifting particles
        ParticleSystem[] children = transform.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < children.Length - 1; i++)
        {
            ParticleSystem.EmissionModule emissionData = children[i].emission;
            // m_speed is still the value left from the last colour update, or 0 on the first
            // grind.
            emissionData.rateOverTime = emissionRates[i] * (1f + (m_speed / 100));
        }

        m_active = true;

        // Any earlier colour coroutine is stopped first, so only one updates at a time.
        if (co_updateColors != null)
        {
            StopCoroutine(co_updateColors);
        }
        co_updateColors = UpdateSparkColors();
        StartCoroutine(co_updateColors);
    }

    Vector3 m_lastPos;
    Vector3[] m_defaultScales;
    float m_speed;
    IEnumerator co_updateColors = null;

    private IEnumerator UpdateSparkColors()
    {
        m_lastPos = transform.position;
        while (m_active)
        {
            // Speed is the distance moved since the previous iteration divided by the fixed
            // timestep.
            m_speed = Vector3.Distance(m_lastPos, transform.position) / Time.fixedDeltaTime;
            
            // Example: at speed 20 the children keep their default scale, at 40 they are twice as
            // large, and at 0 they shrink to nothing.
            transform.GetChild(3).localScale = m_defaultScales[0] * m_speed/20;
            transform.GetChild(4).localScale = m_defaultScales[1] * m_speed/20;
            
            ParticleSystem[] children = GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < children.Length - 1; i++)
            {
                var emissionMain = children[i].main;
                // The gradient position is speed/100, so a speed of 50 picks the colour halfway
                // along.
                emissionMain.startColor = m_sparksGradient.Evaluate(m_speed / 100);
            }
            m_lastPos = transform.position;
            yield return null;
        }
    }

    /// <summary>
    /// Ends particle effects and sound
    /// </summary>
    private void StopGrindFX()
    {
        // Only the looping drift audio is stopped; setting m_active to false ends the colour
        // coroutine on its next iteration.
        m_driftAudio.Stop();

        //Stop drifting particles
        ParticleSystem[] children = transform.GetComponentsInChildren<ParticleSystem>();
        for (int i = 0; i < children.Length - 1; i++)
        {
            ParticleSystem.EmissionModule emissionData = children[i].emission;
            emissionData.rateOverTime = 0;
        }

        m_active = false;
    }
}

/*
 * Ramps the lens distortion intensity of a post-processing profile toward a boost value while the
 * local racer boosts, then back to a default value afterwards, and switches motion blur on or off
 * at -20. Start fills in the volume and profile. With no racer assigned, it polls for one before
 * subscribing to its controller's boost events. StartBoostBlur and EndBoostBlur each stop the
 * other's coroutine, so only one ramp writes the intensity at a time.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessHandler : MonoBehaviour
{
    [Header("Player")]
    [SerializeField]
    private RacerCore m_localPlayer;

    [Header("Post-Processing Components")]
    [SerializeField]
    private PostProcessVolume m_postVolume;
    [SerializeField]
    private PostProcessProfile m_postProfile;

    [Header("Post-Processing Settings")]
    [SerializeField, Range(-50f, 50f)]
    private float m_defaultValue;
    [SerializeField, Range(-50f, 50f)]
    private float m_boostValue = -45f;
    [SerializeField, Range(0.1f, 10f)]
    private float m_rateOfChange = 5f;

    /// <summary>
    /// Handle of the ramp toward the boost value; it stays set after that ramp finishes, so further
    /// boost-start events are ignored until EndBoostBlur clears it.
    /// </summary>
    private System.Collections.IEnumerator co_startBlur;
    private System.Collections.IEnumerator co_endBlur;

    private void OnValidate()
    {
        if (!m_postVolume)
            m_postVolume = GetComponent<PostProcessVolume>();

        if (m_postVolume)
            if (!m_postProfile)
                m_postProfile = m_postVolume.profile;
    }

    private void Start()
    {
        if (!m_postVolume)
            m_postVolume = GetComponent<PostProcessVolume>();

        if (m_postVolume)
            if (!m_postProfile)
                m_postProfile = m_postVolume.profile;

        // OnEnable runs before Start and skipped subscribing without a racer, so TryGetPlayer
        // subscribes once one is found.
        if (!m_localPlayer)
            StartCoroutine(TryGetPlayer());
    }

    private void OnEnable()
    {
        if (!m_localPlayer)
            return;

        m_localPlayer.Controller.OnBoostStart += StartBoostBlur;
        m_localPlayer.Controller.OnBoostEnd += EndBoostBlur;
    }

    private void OnDisable()
    {
        if (!m_localPlayer)
            return;

        m_localPlayer.Controller.OnBoostStart -= StartBoostBlur;
        m_localPlayer.Controller.OnBoostEnd -= EndBoostBlur;
    }

    /// <summary>
    /// Polls RacerCore.LocalRacer once per frame until it is set, then subscribes to the boost
    /// events.
    /// </summary>
    private System.Collections.IEnumerator TryGetPlayer()
    {
        while (!m_localPlayer)
        {
            m_localPlayer = RacerCore.LocalRacer;

            yield return null;
        }

        m_localPlayer.Controller.OnBoostStart += StartBoostBlur;
        m_localPlayer.Controller.OnBoostEnd += EndBoostBlur;
    }

    private void StartBoostBlur()
    {
        if (!m_postProfile)
            return;

        if (co_startBlur != null)
            return;

        if (co_endBlur != null)
            StopCoroutine(co_endBlur);
        co_endBlur = null;
        co_startBlur = ShiftBlurToBoost();
        StartCoroutine(co_startBlur);
    }

    private void EndBoostBlur()
    {
        if (!m_postProfile)
            return;

        if (co_startBlur != null)
            StopCoroutine(co_startBlur);
        co_startBlur = null;
        co_endBlur = ShiftBlurToDefault();
        StartCoroutine(co_endBlur);
    }

    private System.Collections.IEnumerator ShiftBlurToBoost()
    {
        LensDistortion lensDistortion = m_postProfile.GetSetting<LensDistortion>();
        float curValue = lensDistortion.intensity.value;

        // MoveTowards lands exactly on the target, so this exact comparison ends; at rate 5 and 60
        // fps each step is about 0.083, so 0 to -45 takes 9 seconds.
        while (lensDistortion.intensity.value != m_boostValue)
        {
            curValue = lensDistortion.intensity.value = Mathf.MoveTowards(curValue, m_boostValue, m_rateOfChange * Time.deltaTime);

            // Motion blur switches on at -20 or below, 4 seconds into a ramp from 0 at rate 5.
            if (curValue <= -20f)
            {
                if (!m_postProfile.GetSetting<MotionBlur>().enabled.value)
                    m_postProfile.GetSetting<MotionBlur>().enabled.value = true;
            }

            yield return null;
        }

        yield break;
    }

    private System.Collections.IEnumerator ShiftBlurToDefault()
    {
        LensDistortion lensDistortion = m_postProfile.GetSetting<LensDistortion>();

        while (lensDistortion.intensity.value != m_defaultValue)
        {
            lensDistortion.intensity.value = Mathf.MoveTowards(lensDistortion.intensity.value, m_defaultValue, m_rateOfChange * Time.deltaTime);

            // Motion blur turns off once the value climbs above -20, the same threshold the boost
            // ramp uses.
            if (lensDistortion.intensity.value > -20f)
            {
                if (m_postProfile.GetSetting<MotionBlur>().enabled.value)
                    m_postProfile.GetSetting<MotionBlur>().enabled.value = false;
            }

            yield return null;
        }

        yield break;
    }
}

/*
 * Shows a join error banner whenever the GameLauncher reports a failed join. FlashMessage is
 * subscribed to OnJoinFailed only while this component is enabled. The banner starts fully
 * transparent, snaps to full opacity on a failure, holds for 1.5 seconds, then fades linearly to
 * zero. A new failure stops any running flash and restarts it.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InputErrorMessage : MonoBehaviour
{
    [SerializeField]
    private Image m_background;
    [SerializeField]
    private TextMeshProUGUI m_text;

    [SerializeField]
    private GameLauncher m_gameLauncher;

    private void Awake()
    {
        // Overwrites any inspector value; this runs in Awake so the reference exists before
        // OnEnable subscribes.
        m_gameLauncher = FindObjectOfType<GameLauncher>();
    }

    private void OnEnable()
    {
        if(!m_gameLauncher)
        {
            return;
        }

        m_gameLauncher.OnJoinFailed += FlashMessage;
    }

    private void OnDisable()
    {
        if (!m_gameLauncher)
        {
            return;
        }

        m_gameLauncher.OnJoinFailed -= FlashMessage;
    }

    private void Start()
    {
        SetImageTextOpacity(0);
    }

    private void SetImageTextOpacity(float _perc)
    {
        if(m_background)
        {
            Color c = m_background.color;
            m_background.color = new Color(c.r, c.g, c.b, _perc);
        }

        if(m_text)
        {
            Color c = m_text.color;
            m_text.color = new Color(c.r, c.g, c.b, _perc);
        }
    }

    private IEnumerator co_flash = null;

    public void FlashMessage()
    {
        // Restarting rather than stacking keeps two flashes from fighting over the opacity.
        if(co_flash != null)
        {
            StopCoroutine(co_flash);
            co_flash = null;
        }

        co_flash = Flash();

        StartCoroutine(co_flash);
    }

    private IEnumerator Flash()
    {
        SetImageTextOpacity(1f);

        yield return new WaitForSecondsRealtime(1.5f);

        // Uses unscaled time, so the fade runs even at a time scale of 0; at t = 0.75 the opacity
        // is 0.5.
        for(float t = 1.5f; t > 0; t -= Time.unscaledDeltaTime)
        {
            SetImageTextOpacity(t / 1.5f);
            yield return null;
        }

        SetImageTextOpacity(0f);

        co_flash = null;
    }
}

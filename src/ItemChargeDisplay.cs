/*
 * Scales this bar horizontally to the local racer's item charge. It listens to the charge-update
 * event while enabled, or polls each frame from Start until a local racer exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ItemChargeDisplay : MonoBehaviour
{
    [Header("Player")]
    [SerializeField] RacerCore m_localPlayer = null;
    [Header("Testing")]
    [SerializeField][Range(0, 1)] float m_currentPercentage;
    private void OnValidate()
    {
        UpdateDisplay(m_currentPercentage);
    }
    void OnEnable()
    {
        if (!m_localPlayer)
            return;

        m_localPlayer.Items.OnItemChargeUpdate += UpdateDisplay;
    }

    void OnDisable()
    {
        if (!m_localPlayer)
            return;

        m_localPlayer.Items.OnItemChargeUpdate -= UpdateDisplay;
    }

    void Start()
    {
        if (m_localPlayer)
            return;

        StartCoroutine(TryGetPlayer());
    }

    IEnumerator TryGetPlayer()
    {
        while (!m_localPlayer)
        {
            m_localPlayer = RacerCore.LocalRacer;
            yield return null;
        }

        // Subscribing here covers a racer found after OnEnable returned early.
        m_localPlayer.Items.OnItemChargeUpdate += UpdateDisplay;
    }

    private void UpdateDisplay(float _perc)
    {
        // A charge of 0.5 gives half width. Y is kept and z is set to 1.
        transform.localScale = new Vector3(_perc, transform.localScale.y, 1f);
    }
}

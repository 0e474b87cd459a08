using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class ItemEquippedDisplay : MonoBehaviour
{
    // The equippment on the racer
    [Header("Player")]
    [SerializeField] RacerCore m_localPlayer = null;

    // The images that will displays placeholders and the current item
    [Header("UI References")]
    [SerializeField] Image m_itemImage = null;

    // Default sprite that shows when no item is equipped
    [Header("Default Sprite")]
    [SerializeField] private Sprite m_defaultSprite = null;
    [Header("Debug")]
    [SerializeField] private DebugChannelSO m_debugChannel;

    void OnEnable()
    {
        if (!m_localPlayer)
            return;

        if (m_debugChannel)
            m_debugChannel.Raise(this, "Subscribed to local player! Awaiting item display updates.", DebugChannelSO.Severity.Log);

        m_localPlayer.Items.OnItemDisplayUpdate += UpdateDisplay;
    }

    void OnDisable()
    {
        if (!m_localPlayer)
            return;

        if (m_debugChannel)
            m_debugChannel.Raise(this, "Unsubscribed from local player! No longer awaiting item display updates.", DebugChannelSO.Severity.Log);

        m_localPlayer.Items.OnItemDisplayUpdate -= UpdateDisplay;
    }

    void Start()
    {
        // Without an inspector-assigned image, uses this object's own Image, which is null if
        // there isn't one.
        if (!m_itemImage)
            m_itemImage = GetComponent<Image>();

        // Shows the default sprite before any item update arrives.
        UpdateDisplay(null);

        // An assigned player was already subscribed in OnEnable, so this returns to avoid a second
        // subscription.
        if (m_localPlayer)
            return;

        StartCoroutine(TryGetPlayer());
    }

    IEnumerator TryGetPlayer()
    {
        // Waits frame by frame for the local racer, which may be created after this widget.
        while (!m_localPlayer)
        {
            m_localPlayer = RacerCore.LocalRacer;
            yield return null;
        }

        if (m_debugChannel)
            m_debugChannel.Raise(this, "Subscribed to local player! Awaiting item display updates.", DebugChannelSO.Severity.Log);

        m_localPlayer.Items.OnItemDisplayUpdate += UpdateDisplay;
    }

    // Set the sprites visibility and sprite depending on if its an item or a blank spot
    private void UpdateDisplay(Sprite _sprite)
    {
        // Skips the update when there is no Image, so events arriving before or without one do
        // nothing.
        if (!m_itemImage)
            return;

        m_itemImage.sprite = _sprite == null ? m_defaultSprite : _sprite;
        if (m_debugChannel)
            m_debugChannel.Raise(this, "Item display set to " + m_itemImage.sprite, DebugChannelSO.Severity.Log);
    }
}

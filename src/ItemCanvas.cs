using UnityEngine;
using UnityEngine.UI;

// Simple item UI holder
public class ItemCanvas : MonoBehaviour
{
    // The image that will hold a representation of the item
    [SerializeField] private Sprite m_defaultSprite = null;
    [SerializeField] private Image m_itemHolder = null;

    public Image ItemHolder { get { return m_itemHolder; } }
    // Start is called before the first frame update
    void Start()
    {
        // Start resets the image, so a sprite set before the first frame is replaced by the
        // default.
        m_itemHolder.sprite = m_defaultSprite;
    }

    // Set the sprite for the image to display
    public void SetSprite(Sprite _sprite = default(Sprite))
    {
        // A null or omitted argument falls back to the default sprite.
        m_itemHolder.sprite = _sprite == null ? m_defaultSprite : _sprite;
    }
}

/*
 * Copies the SpriteRenderer's current sprite into the UI Image every frame, so sprite animation
 * shows on the Image.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingScreenAnimation : MonoBehaviour
{
    private Image img;
    private SpriteRenderer sprite;

    private void Start()
    {
        img = GetComponent<Image>();
        sprite = GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        img.sprite = sprite.sprite;
    }
}

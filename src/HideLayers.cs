/*
 * Ticking hideLayers in the inspector runs LockAndHide once, then the flag resets like a button.
 */
using UnityEngine;

public class HideLayers : MonoBehaviour
{
    [SerializeField]
    bool hideLayers = true;

    void OnValidate()
    {
        if (hideLayers)
        {
            LockAndHide();
            hideLayers = false;
        }
    }

    void LockAndHide()
    {
    }
}

using System.Collections;
using UnityEngine;

/// <summary>
/// Per-key input tracker. UpdateInputTime must run once per frame before JustPressed or
/// JustReleased are read, since both flags are cleared at its start.
/// </summary>
[System.Serializable]
public struct InputState
{
    // Serialized Parameters
    [SerializeField] KeyCode m_keyCode;
    [SerializeField, ReadOnly] bool m_pressedThisFrame;
    [SerializeField, ReadOnly] bool m_releasedThisFrame;
    [SerializeField, ReadOnly] float m_heldFor;

    // Instance of currently bound input.
    public KeyCode InputKey
    {
        get { return m_keyCode; }
    }

    // Running total of how long this input has been held for since this frame.
    public float HeldFor
    {
        get { return m_heldFor; }
    }

    // Whether or not the input is being pressed down.
    public bool IsDown
    {
        get { return Input.GetKey(m_keyCode); }
    }

    // Whether or not the input was pressed down this frame.
    public bool JustPressed
    {
        get { return m_pressedThisFrame; }
    }

    // Whether or not the input was released this frame.
    public bool JustReleased
    {
        get { return m_releasedThisFrame; }
    }

    // Sets default KeyCode for InputState.
    public InputState(KeyCode _code)
    {
        m_keyCode = _code;
        m_heldFor = 0;
        m_pressedThisFrame = false;
        m_releasedThisFrame = false;
    }

    // Called every frame to update the times a button has been held for.
    public void UpdateInputTime(float _dt)
    {
        m_pressedThisFrame = false;
        m_releasedThisFrame = false;

        if (IsDown)
        {
            // A zero held time marks the first down frame, so a zero or negative _dt would let the
            // pressed flag fire again on the next frame.
            if (m_heldFor == 0)
                // Set pressed check on the initial frame of input being held.
                m_pressedThisFrame = true;

            m_heldFor += _dt;
        }
        else
        {
            if (m_heldFor != 0)
            {
                // Set released check on the initial frame of input being released.
                m_releasedThisFrame = true;
            }

            m_heldFor = 0;
        }
    }

    /// <summary>
    /// Nothing starts this coroutine. On a struct, a started coroutine would only change its
    /// own copy of m_heldFor.
    /// </summary>
    IEnumerator DelayResetHeldTime()
    {
        yield return null;

        if (!IsDown)
        {
            m_heldFor = 0;
        }
    }
}

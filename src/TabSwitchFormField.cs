using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Moves keyboard focus to the next TMP_InputField in fields when Tab is pressed, wrapping from the
/// last field back to the first.
/// </summary>
public class TabSwitchFormField : MonoBehaviour
{
    private int currentFieldIndex = -1;

    // The fields between which we change the TAB
    public TMP_InputField[] fields;

    private void Start()
    {
        currentFieldIndex = -1;
    }


    /// <summary>
    /// Focus is read again every frame before Tab is handled, so a field clicked with the mouse
    /// becomes the start point for the next Tab. fields must be assigned; an empty array turns Tab
    /// handling off.
    /// </summary>
    private void Update()
    {
        if (fields.Length == 0)
        {
            return;
        }

        // Find which input field is focused
        //    and store its index in currentFieldIndex
        var noFieldFocused = true;
        for (var i = 0; i < fields.Length; i++)
        {
            if (!fields[i].isFocused)
                continue;

            // Stores the index of the focused input
            currentFieldIndex = i;
            noFieldFocused = false;
            break;
        }

        // If none of the fields is focused
        if (noFieldFocused)
        {
            // -1 means no field has focus, so the next Tab goes to field 0.
            currentFieldIndex = -1;
        }

        // If TAB is pressed
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            CycleInputFields();
        }
    }

    private void CycleInputFields()
    {
        // If none of the fields was focused, then assign focus to the first
        if (currentFieldIndex == -1)
        {
            FocusOnFieldAtIndex(0);
            return;
        }

        // Move current input field index with one step up
        currentFieldIndex++;

        // If index goes out of range, get back to the first one
        if (currentFieldIndex >= fields.Length)
        {
            currentFieldIndex = 0;
        }

        // Focus on the current fields (eg. when Tab is pressed)
        FocusOnFieldAtIndex(currentFieldIndex);
    }

    private void FocusOnFieldAtIndex(int index)
    {
        fields[index].Select();
        fields[index].ActivateInputField();
        currentFieldIndex = index;
    }
}

/*
 * Popup component: SetMessageText writes into its TextMeshPro field and does nothing when that
 * field is unassigned, and HidePopup deactivates the popup's own GameObject.
 */
using UnityEngine.UI;
using UnityEngine;
using TMPro;

public class Popup : MonoBehaviour
{
    public bool canReturn = true;
    public bool activePlayTest;
    public void SetMessageText(string text)
    {
        if(!messageMesh)
        {
            return;
        }
        messageMesh.SetText(text);
    }
    public TextMeshProUGUI messageMesh;
    public void HidePopup()
    {
        gameObject.SetActive(false);
    }
}

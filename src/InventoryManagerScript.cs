using UnityEngine;

/// <summary>
/// Holds the active item object; nothing in this class assigns it.
/// </summary>
public class InventoryManagerScript : MonoBehaviour
{
    public GameObject activeItem;
    
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Input.GetKeyDown(KeyCode.Space);
    }
}

using PlayFab;
using UnityEngine;

public class TurnOnPlayfab : MonoBehaviour
{
    private void Awake()
    {
        // Must run in Awake, before any PlayFab client call, and has to be replaced with a real
        // title ID.
        PlayFabSettings.TitleId = "YOUR_TITLE_ID";
    }
    // Update is called once per frame
    void Update()
    {
        
    }
}

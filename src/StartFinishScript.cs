/*
 * Trigger on the start/finish line that asks an entering racer to check its lap, except in scenes
 * whose name contains "Lobby".
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class StartFinishScript : MonoBehaviour
{

    private void OnTriggerEnter(Collider col)
    {
        if (SceneManager.GetActiveScene().name.Contains("Lobby"))
        {
            return;
        }
        else
        {
            RacerCore _racerCore = col.GetComponent<RacerCore>();
            if (_racerCore)
            {
                // Colliders without a RacerCore and non-local racers are ignored, so CheckLap runs
                // only on this client's own racer.
                if (_racerCore.IsLocal)
                {
                    _racerCore.CheckLap();
                }
            }
        }
    }
}

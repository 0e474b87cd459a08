using Photon.Pun;
using UnityEngine;

/// <summary>
/// Controls which GUI canvases are active at given moments.
/// </summary>
public class CanvasHandler : MonoBehaviour
{
    public enum CanvasType {
        Gameplay,
        Spectator,
        GameOver
    }
    public GameObject gameplayCanvas;
    public GameObject spectatorCanvas;
    public GameObject gameoverCanvas;

    // Start is called before the first frame update
    void Start() {
        bool isSpectator = false;
        // The flag comes from the local player's custom properties; offline or with no flag, the
        // player gets the gameplay canvas. The cast expects a stored bool.
        if(PhotonNetwork.IsConnected && PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("IsSpectator", out object flag)) {
            isSpectator = (bool)flag;
        }

        if (isSpectator) {
            SetCanvasAsActive(CanvasType.Spectator);
        } else {
            SetCanvasAsActive(CanvasType.Gameplay);
        }
    }

    /// <summary>
    /// Changes visibility on GUI canvases.
    /// </summary>
    public void SetCanvasAsActive(CanvasType type) {
        //Grabbing relevant canvas
        GameObject canv = GetCanvasObjectFromType(type);

        //Activating relevant one, deactivating others
        gameplayCanvas.SetActive(canv == gameplayCanvas);
        // Exactly one canvas is left active; the other two are hidden.
        spectatorCanvas.SetActive(canv == spectatorCanvas);
        gameoverCanvas.SetActive(canv == gameoverCanvas);
    }

    /// <summary>
    /// Retrieves a canvas GameObject based on it's type.
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    private GameObject GetCanvasObjectFromType(CanvasType type) {
        switch (type) {

            //Spectator
            case CanvasType.Spectator:
                return spectatorCanvas;

            //Gameover
            case CanvasType.GameOver:
                return gameoverCanvas;

            case CanvasType.Gameplay:
            // Any unlisted value falls back to the gameplay canvas.
            default:
                return gameplayCanvas;
        }
    }

}

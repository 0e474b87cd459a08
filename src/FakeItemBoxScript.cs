using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Decoy item box that hits the first racer to touch it, after a short arming delay.
/// </summary>
public class FakeItemBoxScript : MonoBehaviourPunCallbacks, ISpawnable
{
    [Header("Settings")]
    [SerializeField][Range(0, 1)] float m_timeToActivate = 0.5f;

    public RacerCore Owner { get; private set; }
    public bool CanTargetOwner { get; private set; }
    [SerializeField] private bool m_mineActive = false;

    // Start is called before the first frame update
    void Start()
    {
        m_mineActive = false;

        //Reposition mine onto track
        if (Physics.Raycast(transform.position, -transform.up, out RaycastHit hit)) {
            // Placed 1.5 units above the first surface below it; if the ray hits nothing, the
            // spawn position is kept.
            transform.position = hit.point + Vector3.up * 1.5f;
        }

        //Sets a fixed rotation on signs
        transform.rotation = Quaternion.Euler(0f,-35f,-45);

        StartCoroutine(DelayActivation());
    }

    //Rotates the sign and turns its icon away from the camera.
    private void Update() {
        transform.RotateAround(transform.position, Vector3.right, 30 * Time.deltaTime);
        // Aiming at the point mirrored from the camera through the icon makes the icon face away
        // from the camera.
        transform.GetChild(0).LookAt(2 * transform.GetChild(0).position - Camera.main.transform.position, Vector3.down);
    }

    /// <summary>
    /// On collision, notify the racer they've been hit.
    /// </summary>
    /// <param name="col"></param>
    private void OnTriggerEnter(Collider col) {
        if (!m_mineActive) {
            return;
        }

        RacerCore racerCore = col.GetComponent<RacerCore>();
        if(!racerCore) {
            return;
        }

        // Only the client that owns the racer reacts, so each hit is counted once across the
        // network.
        if(!racerCore.IsLocal) {
            return;
        }

        // The owner is skipped only when the owner is known and CanTargetOwner is false.
        if(Owner != null && racerCore == Owner && !CanTargetOwner) {
            return;
        }

        racerCore.Motor.Hit();
        Byebye();
    }

    /// <summary>
    /// The local value is set first; only the owning client forwards it to the others.
    /// </summary>
    public void SetOwnerID(int _id) {

        //Updating local
        Owner = RacerCore.GetRacerByID(_id);

        //Updating network
        if (PhotonNetwork.IsConnected && photonView && photonView.IsMine) {
            photonView.RPC("SetOwnerIDRemote", RpcTarget.Others, _id);
        }
    }

    public void SetCanTargetOwner(bool _can) {

        //Updating local
        CanTargetOwner = _can;

        //Updating network
        if (PhotonNetwork.IsConnected && photonView && photonView.IsMine) {
            photonView.RPC("SetCanTargetOwnerRemote", RpcTarget.Others, _can);
        }
    }

    /// <summary>
    /// Self-destructs, locally and for others.
    /// </summary>
    private void Byebye() {
        // Only the owner may destroy over the network; other clients ask by RPC, and offline it is
        // destroyed locally.
        if (PhotonNetwork.IsConnected && photonView) {

            if (photonView.IsMine) {
                PhotonNetwork.Destroy(gameObject);
            }
            else {
                photonView.RPC("ByebyeRemote", RpcTarget.Others);
            }
        }
        else {
            Destroy(gameObject);
        }
    }

    //Pause before player can hit it
     private IEnumerator DelayActivation() {
        yield return new WaitForSeconds(m_timeToActivate);
        m_mineActive = true;
    }

    # region Remote Calls

    /// <summary>
    /// Sent to every other client, but only the owner acts on it.
    /// </summary>
    [PunRPC]
    private void ByebyeRemote() {
        if (photonView.IsMine) {
            PhotonNetwork.Destroy(gameObject);
        }
    }

    [PunRPC]
    private void SetOwnerIDRemote(int _id) {
        Owner = RacerCore.GetRacerByID(_id);
    }

    [PunRPC]
    private void SetCanTargetOwnerRemote(bool _can) {
        CanTargetOwner = _can;
    }

    #endregion
}

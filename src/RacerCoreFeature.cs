/*
 * Base for kart feature components, giving each a Core reference to the sibling RacerCore; its
 * Photon serialization writes and reads nothing.
 */
using UnityEngine;
using Photon.Pun;

[RequireComponent(typeof(RacerCore))]
public class RacerCoreFeature : MonoBehaviourPunCallbacks, IPunObservable
{
    [HideInInspector] public RacerCore Core;


    private void OnValidate()
    {
        AssignDefaults();
    }


    private void AssignDefaults()
    {
        Core = GetComponent<RacerCore>();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        return;
    }
}

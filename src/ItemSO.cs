/*
 * Defines an item asset that either spawns a networked prefab at the racer or, when no prefab is
 * set, calls StartSupplementalCharge on the racer's Motor.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "RKR/Item")]
public class ItemSO : ScriptableObject
{
    [SerializeField] GameObject m_itemPrefab;
    [SerializeField] Sprite m_itemDisplaySprite;
    [SerializeField] bool m_canTargetOwner = true;

    public GameObject ItemPrefab { get { return m_itemPrefab; } }
    public Sprite ItemDisplaySprite { get { return m_itemDisplaySprite; } }
    public bool CanTargetOwner { get { return m_canTargetOwner; } }

    public void Activate(RacerCore _core)
    {
        // With no prefab assigned, the item acts on the racer itself and returns before any
        // network call.
        if (!m_itemPrefab)
        {
            _core.Motor.StartSupplementalCharge();
            return;
        }

        // PhotonNetwork.Instantiate finds the prefab by its name, placing it at the racer's
        // position with the kart's rotation.
        ISpawnable instance = Photon.Pun.PhotonNetwork.Instantiate(m_itemPrefab.name, _core.transform.position, _core.Animator.Kart.rotation).GetComponent<ISpawnable>();

        if (instance == null) return;

        // The owner's ViewID and the targeting flag are handed to the spawned object.
        instance.SetOwnerID(_core.photonView.ViewID);
        instance.SetCanTargetOwner(CanTargetOwner);
    }

    public enum NoteNames
    {
        Cnatural,
        Csharp
    }
}

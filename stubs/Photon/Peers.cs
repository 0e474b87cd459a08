// Stand-in for the other clients of a Photon room (no PUN type): peers made by the host's `peer` commands and by tests.
using System.Collections.Generic;
using System.Linq;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    /// <summary>
    /// Another client in this client's room, driven by the host or a test instead of by a game.
    /// A peer has no scene of its own: the one copy of each networked object in this process is
    /// this client's copy. So a peer's object is not mine here, its RPCs arrive here as from it,
    /// and its serialized view is read here; what this client sends a peer is recorded in
    /// Received, not run (its copy would be this very object, already updated by this client).
    /// </summary>
    public sealed class Peer
    {
        private readonly List<ReceivedRpc> m_received = new List<ReceivedRpc>();

        internal Peer(Player player, Room room)
        {
            Player = player;
            Room = room;
        }

        /// <summary>The room member: ActorNumber, NickName, CustomProperties (IsSpectator, DisplayName, remaining).</summary>
        public Player Player { get; }

        public string Name => Player.NickName;

        /// <summary>The room it joined, kept after it leaves.</summary>
        public Room Room { get; }

        public bool InRoom => Room.Players.ContainsValue(Player);

        /// <summary>The RPCs that reached this peer, buffered ones from before it joined first.</summary>
        public IReadOnlyList<ReceivedRpc> Received => m_received;

        /// <summary>The scene the peer has loaded by following the master's PhotonNetwork.LoadLevel; null before.</summary>
        public string LoadedScene => Room.SceneName;

        /// <summary>
        /// Joins this client's room as the next actor, with the custom properties GameLauncher sets
        /// (IsSpectator, DisplayName = name, remaining = not a spectator); this client gets OnPlayerEnteredRoom next frame.
        /// Throws when this client is in no room, or the room is closed or full.
        /// </summary>
        public static Peer Join(string name, bool spectator = false)
        {
            return PhotonNetwork.JoinPeer(name, spectator);
        }

        /// <summary>The peer of that name in this client's room, or null.</summary>
        public static Peer Find(string name)
        {
            return PhotonNetwork.Peers.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>
        /// PhotonNetwork.Instantiate as this peer: a networked object it owns (IsMine false here),
        /// cached in the room for later joiners.
        /// </summary>
        public GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation)
        {
            return PhotonNetwork.SpawnForPeer(this, prefabName, position, rotation);
        }

        /// <summary>
        /// view.RPC as this peer (PhotonMessageInfo.Sender is its Player): this client's copy runs it
        /// next frame when the target includes this client; other peers record it.
        /// </summary>
        public void RPC(PhotonView view, string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.SendPeerRpc(this, view, methodName, target, parameters);
        }

        /// <summary>Leaves the room: its objects are destroyed here and OnPlayerLeftRoom called, next frame.</summary>
        public void Leave()
        {
            if (InRoom) PhotonNetwork.LeavePeer(this);
        }

        internal void Receive(int viewId, string method, object[] args, Player sender)
        {
            m_received.Add(new ReceivedRpc(viewId, method, args, sender));
        }
    }

    /// <summary>One RPC as a peer received it.</summary>
    public sealed class ReceivedRpc
    {
        internal ReceivedRpc(int viewId, string method, object[] args, Player sender)
        {
            ViewID = viewId;
            Method = method;
            Args = args;
            Sender = sender;
        }

        public int ViewID { get; }
        public string Method { get; }
        public object[] Args { get; }
        public Player Sender { get; }
    }
}

// Stand-in for Photon Realtime (Photon.Realtime): players, rooms (kept in this process), room options, app settings and disconnect causes.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Photon.Realtime
{
    /// <summary>
    /// A client in (or about to join) a room, identified by its actor number (-1 outside a room).
    /// Every client in this process shares the one Player object of each member, so a property set
    /// here is at once what every client of the room sees.
    /// </summary>
    public class Player
    {
        internal Room m_room;
        internal int m_lastViewSubId;

        public Player(int actorNumber, string nickName)
        {
            ActorNumber = actorNumber;
            NickName = nickName;
        }

        public int ActorNumber { get; internal set; }

        public string NickName { get; }

        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Each key is set; a null value removes its key.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            Room.Merge(CustomProperties, propertiesToSet);
            return true;
        }

        /// <summary>The next view ID of this player's networked objects: actor number * 1000 + n.</summary>
        internal int NextViewId()
        {
            return ActorNumber * 1000 + ++m_lastViewSubId;
        }

        public override string ToString()
        {
            return "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
        }
    }

    /// <summary>
    /// A room on the (in-process) server. It lives in PhotonNetwork's room list while anyone is in
    /// it, and is seen only by clients connected with its app version and region.
    /// </summary>
    public class Room
    {
        internal readonly string AppVersion;
        internal readonly string Region;
        internal readonly string[] LobbyProperties;
        internal int LastActor;
        internal string SceneName;
        internal readonly List<Peer> Peers = new List<Peer>();
        internal readonly List<CachedEvent> Cache = new List<CachedEvent>();

        internal Room(string name, string appVersion, string region, RoomOptions options)
        {
            Name = name;
            AppVersion = appVersion;
            Region = region;
            options = options ?? new RoomOptions();
            MaxPlayers = options.MaxPlayers;
            LobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0];
            if (options.CustomRoomProperties != null) Merge(CustomProperties, options.CustomRoomProperties);
        }

        public string Name { get; }

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();

        /// <summary>0 means no limit.</summary>
        public byte MaxPlayers { get; }

        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>A closed room takes no new joiners.</summary>
        public bool IsOpen { get; set; } = true;

        /// <summary>A hidden room is left out of random matchmaking.</summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>The member with the lowest actor number.</summary>
        public Player MasterClient => Players.Count == 0 ? null : Players[Players.Keys.Min()];

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            Merge(CustomProperties, propertiesToSet);
            return true;
        }

        internal bool IsFull => MaxPlayers > 0 && Players.Count >= MaxPlayers;

        /// <summary>Whether JoinRandomRoom with these expectations may pick this room.</summary>
        internal bool MatchesRandom(string appVersion, string region, Hashtable expected, byte expectedMaxPlayers)
        {
            if (AppVersion != appVersion || Region != region || !IsOpen || !IsVisible || IsFull) return false;
            if (expectedMaxPlayers != 0 && MaxPlayers != expectedMaxPlayers) return false;
            if (expected == null) return true;
            // Only the lobby-listed properties are known to matchmaking.
            return expected.All(pair => pair.Key is string key && LobbyProperties.Contains(key) && Equals(CustomProperties[key], pair.Value));
        }

        /// <summary>Drops what a leaving player left in the room's cache (its objects and buffered RPCs).</summary>
        internal void RemoveCacheOf(Player player)
        {
            Cache.RemoveAll(e => e.Sender == player);
        }

        internal static void Merge(Hashtable target, Hashtable changes)
        {
            if (changes == null) return;
            foreach (KeyValuePair<object, object> pair in changes)
            {
                if (pair.Value == null) target.Remove(pair.Key);
                else target[pair.Key] = pair.Value;
            }
        }
    }

    /// <summary>
    /// One event the room keeps for later joiners: a networked instantiation (Method null) or a
    /// buffered RPC.
    /// </summary>
    internal sealed class CachedEvent
    {
        public Player Sender;
        public string Prefab;
        public Vector3 Position;
        public Quaternion Rotation;
        public int[] ViewIDs;
        public int ViewID;
        public string Method;
        public object[] Args;
    }

    public class RoomOptions
    {
        public byte MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby;
    }

    public class TypedLobby
    {
    }

    /// <summary>
    /// The connection settings kept in the PhotonServerSettings asset.
    /// </summary>
    public class AppSettings
    {
        public string AppVersion;
        public string FixedRegion;
    }

    public enum DisconnectCause
    {
        DisconnectByClientLogic,
    }
}

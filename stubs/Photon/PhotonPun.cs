// Stand-in for Photon PUN (Photon.Pun): PhotonNetwork as one client of a server kept in this process, PhotonView, the PUN behaviours, RPC and serialization types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    /// <summary>
    /// The network entry point, for the one client of this process (the peers are the other
    /// clients). The server is a list of rooms in memory. What the server answers reaches this
    /// client on the next frame: connecting, joining, leaving and disconnecting change the state
    /// then and call back every live MonoBehaviourPunCallbacks.
    /// </summary>
    public static class PhotonNetwork
    {
        private enum State { Disconnected, Connecting, ConnectedToMaster, Joining, Joined, Leaving, Disconnecting }

        internal static readonly List<MonoBehaviourPunCallbacks> CallbackTargets = new List<MonoBehaviourPunCallbacks>();

        /// <summary>The server's rooms, of every app version and region.</summary>
        internal static readonly List<Room> Rooms = new List<Room>();

        private static State s_state;
        private static Player s_localPlayer = new Player(-1, string.Empty);
        private static Room s_room;
        private static string s_appVersion;
        private static string s_region;
        private static int s_epoch;
        private static int s_sendLoop;
        private static float s_nextSend;

        /// <summary>The networked objects made here since joining, with their owners.</summary>
        private static readonly List<(GameObject root, Player owner)> s_spawned = new List<(GameObject, Player)>();

        /// <summary>Set while a peer's copy of a view writes its update, so IsMine answers as that peer.</summary>
        internal static Player s_actingAs;

        /// <summary>
        /// Clears every room, the connection, the peers and the settings below, for a fresh start
        /// (tests and the host, next to Engine.Reset).
        /// </summary>
        public static void Reset()
        {
            s_epoch++;
            s_sendLoop++;
            Rooms.Clear();
            CallbackTargets.Clear();
            s_state = State.Disconnected;
            s_localPlayer = new Player(-1, string.Empty);
            s_room = null;
            s_appVersion = null;
            s_region = null;
            s_actingAs = null;
            s_spawned.Clear();
            AutomaticallySyncScene = false;
            SendRate = 30;
        }

        public static bool IsConnected
        {
            get
            {
                LoadServerSettings();
                return s_state != State.Disconnected && s_state != State.Connecting;
            }
        }

        public static bool InRoom => s_state == State.Joined;

        public static bool IsMasterClient => InRoom && s_room.MasterClient == s_localPlayer;

        public static Room CurrentRoom => InRoom ? s_room : null;

        public static Player LocalPlayer => s_localPlayer;

        /// <summary>The other clients in the current room (none outside a room).</summary>
        public static IReadOnlyList<Peer> Peers => InRoom ? s_room.Peers : (IReadOnlyList<Peer>)new Peer[0];

        /// <summary>The region connected to: the settings' FixedRegion; null while not connected.</summary>
        public static string CloudRegion => IsConnected ? s_region : null;

        /// <summary>The app version connected with, from the settings; null while not connected.</summary>
        public static string GameVersion => IsConnected ? s_appVersion : null;

        /// <summary>
        /// The server clock in seconds: the game's unscaled time, the same for every client and room
        /// here; 0 while not connected.
        /// </summary>
        public static double Time => IsConnected ? (double)UnityEngine.Time.unscaledTime : 0.0;

        private static bool s_syncScene;

        public static bool AutomaticallySyncScene
        {
            get
            {
                return s_syncScene;
            }
            set
            {
                LoadServerSettings();
                s_syncScene = value;
            }
        }

        /// <summary>Packages sent per second (PUN's default 30).</summary>
        public static int SendRate { get; set; } = 30;

        /// <summary>OnPhotonSerializeView passes per second (PUN's default 10), never more often than SendRate.</summary>
        private const int SerializationRate = 10;

        /// <summary>
        /// The PhotonServerSettings asset from Resources. As PUN's setup does, one with default
        /// AppSettings is made (and registered) when the host registered none.
        /// </summary>
        private static ServerSettings LoadServerSettings()
        {
            ServerSettings settings = Resources.Load<ServerSettings>("PhotonServerSettings");
            if (settings == null)
            {
                settings = ScriptableObject.CreateInstance<ServerSettings>();
                settings.name = "PhotonServerSettings";
                Resources.Register("PhotonServerSettings", settings);
            }
            return settings;
        }

        // ---------------------------------------------------------------- connection and matchmaking

        public static bool ConnectUsingSettings()
        {
            ServerSettings settings = LoadServerSettings();
            if (s_state != State.Disconnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + s_state);
                return false;
            }
            s_appVersion = settings.AppSettings.AppVersion ?? string.Empty;
            s_region = settings.AppSettings.FixedRegion;
            s_state = State.Connecting;
            Later(() =>
            {
                if (s_state != State.Connecting) return;
                s_state = State.ConnectedToMaster;
                Callback(t => t.OnConnectedToMaster());
            });
            return true;
        }

        public static void Disconnect()
        {
            if (s_state == State.Disconnected || s_state == State.Disconnecting) return;
            if (s_state == State.Joined) LeaveCurrentRoom();
            s_state = State.Disconnecting;
            Later(() =>
            {
                if (s_state != State.Disconnecting) return;
                s_state = State.Disconnected;
                s_appVersion = null;
                s_region = null;
                Callback(t => t.OnDisconnected(DisconnectCause.DisconnectByClientLogic));
            });
        }

        private static bool ReadyForMatchmaking(string operation)
        {
            if (s_state == State.ConnectedToMaster) return true;
            Debug.LogError(operation + " failed. Client is not on the Master Server or not yet ready to call operations (state: " + s_state + "). Wait for callback: OnConnectedToMaster.");
            return false;
        }

        /// <summary>
        /// Joins the first open, visible, not full room of this app version and region whose
        /// lobby-listed properties equal the expected ones and whose MaxPlayers equals the expected
        /// count (0: any); else OnJoinRandomFailed.
        /// </summary>
        public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
        {
            if (!ReadyForMatchmaking("JoinRandomRoom")) return false;
            Hashtable expected = new Hashtable();
            Room.Merge(expected, expectedCustomRoomProperties);
            s_state = State.Joining;
            Later(() =>
            {
                if (s_state != State.Joining) return;
                Room room = Rooms.FirstOrDefault(r => r.MatchesRandom(s_appVersion, s_region, expected, expectedMaxPlayers));
                if (room == null)
                {
                    s_state = State.ConnectedToMaster;
                    Callback(t => t.OnJoinRandomFailed(32760, "No match found"));
                    return;
                }
                EnterRoom(room);
            });
            return true;
        }

        /// <summary>Creates and joins a room; a null name gets a unique one. This client is actor 1.</summary>
        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null, TypedLobby typedLobby = null)
        {
            if (!ReadyForMatchmaking("CreateRoom")) return false;
            string name = roomName ?? Guid.NewGuid().ToString();
            s_state = State.Joining;
            Later(() =>
            {
                if (s_state != State.Joining) return;
                if (Rooms.Any(r => r.AppVersion == s_appVersion && r.Region == s_region && r.Name == name))
                {
                    s_state = State.ConnectedToMaster;
                    Debug.LogWarning("CreateRoom failed (32766): A game with the specified id already exist: " + name);
                    return;
                }
                Room room = new Room(name, s_appVersion, s_region, roomOptions);
                Rooms.Add(room);
                EnterRoom(room);
            });
            return true;
        }

        /// <summary>
        /// Leaves the room at once (its networked objects are destroyed here); OnConnectedToMaster
        /// follows as the client is back on the master server.
        /// </summary>
        public static bool LeaveRoom(bool becomeInactive = true)
        {
            if (s_state != State.Joined)
            {
                Debug.LogWarning("PhotonNetwork.LeaveRoom() failed: this client is not in a room (state: " + s_state + ").");
                return false;
            }
            LeaveCurrentRoom();
            s_state = State.Leaving;
            Later(() =>
            {
                if (s_state != State.Leaving) return;
                s_state = State.ConnectedToMaster;
                Callback(t => t.OnConnectedToMaster());
            });
            return true;
        }

        /// <summary>Runs on the frame the server's answer arrives: this client is in the room.</summary>
        private static void EnterRoom(Room room)
        {
            room.LastActor++;
            s_localPlayer.ActorNumber = room.LastActor;
            s_localPlayer.m_lastViewSubId = 0;
            s_localPlayer.m_room = room;
            room.Players[s_localPlayer.ActorNumber] = s_localPlayer;
            s_room = room;
            s_state = State.Joined;
            StartSendLoop();
            // What the room cached before this client came (the others' objects and buffered RPCs) follows OnJoinedRoom.
            List<CachedEvent> cached = room.Cache.ToList();
            Callback(t => t.OnJoinedRoom());
            foreach (CachedEvent e in cached)
            {
                if (s_room != room) return;
                if (e.Method == null) Spawn(e.Sender, e.Prefab, e.Position, e.Rotation, e.ViewIDs);
                else Execute(FindView(e.ViewID), e.ViewID, e.Method, e.Args, e.Sender);
            }
        }

        /// <summary>The server forgets this client's part in the room; here its networked objects go.</summary>
        private static void LeaveCurrentRoom()
        {
            Room room = s_room;
            room.Players.Remove(s_localPlayer.ActorNumber);
            room.RemoveCacheOf(s_localPlayer);
            if (room.Players.Count == 0) Rooms.Remove(room);
            DestroySpawned(owner => true);
            s_localPlayer.ActorNumber = -1;
            s_localPlayer.m_room = null;
            s_room = null;
            s_sendLoop++;
        }

        /// <summary>
        /// Loads the scene for this client. When this client is the master and syncs scenes, the
        /// room records it and the peers follow (Peer.LoadedScene).
        /// </summary>
        public static void LoadLevel(string levelName)
        {
            if (AutomaticallySyncScene && IsMasterClient) s_room.SceneName = levelName;
            SceneManager.LoadScene(levelName);
        }

        // ---------------------------------------------------------------- networked objects

        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0)
        {
            if (!InRoom)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current state: " + s_state);
                return null;
            }
            return Spawn(s_localPlayer, prefabName, position, rotation, null);
        }

        /// <summary>
        /// Clones a Resources prefab as a networked object of owner: its views get their IDs and
        /// owner before Awake runs. A new object (viewIds null) is cached in the room for later joiners.
        /// </summary>
        internal static GameObject Spawn(Player owner, string prefabName, Vector3 position, Quaternion rotation, int[] viewIds)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder.");
                return null;
            }
            if (prefab.GetComponentsInChildren<PhotonView>(true).Length == 0)
            {
                Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Prefab must have a PhotonView component.");
                return null;
            }
            bool wasActive = prefab.activeSelf;
            prefab.SetActive(false);
            GameObject go;
            try
            {
                go = Object.Instantiate(prefab, position, rotation);
            }
            finally
            {
                prefab.SetActive(wasActive);
            }
            PhotonView[] views = go.GetComponentsInChildren<PhotonView>(true);
            int[] ids = viewIds ?? views.Select(v => owner.NextViewId()).ToArray();
            for (int i = 0; i < views.Length; i++)
            {
                views[i].ViewID = ids[i];
                views[i].m_owner = owner;
            }
            if (viewIds == null)
            {
                owner.m_room.Cache.Add(new CachedEvent { Sender = owner, Prefab = prefabName, Position = position, Rotation = rotation, ViewIDs = ids });
            }
            s_spawned.Add((go, owner));
            go.SetActive(wasActive);
            return go;
        }

        private static void DestroySpawned(Func<Player, bool> whose)
        {
            foreach ((GameObject root, Player owner) in s_spawned.Where(s => whose(s.owner)).ToList())
            {
                s_spawned.Remove((root, owner));
                if (root) Object.Destroy(root);
            }
            s_spawned.RemoveAll(s => !s.root);
        }

        /// <summary>
        /// Destroys a networked object for the room: only its owner (or the master, for a scene
        /// view) may. Outside a room it is destroyed here only.
        /// </summary>
        public static void Destroy(GameObject targetGo)
        {
            if (!targetGo) return;
            if (InRoom)
            {
                PhotonView view = targetGo.GetComponent<PhotonView>();
                if (view == null)
                {
                    Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
                    return;
                }
                if (!view.IsMine)
                {
                    Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + view);
                    return;
                }
                HashSet<int> ids = new HashSet<int>(targetGo.GetComponentsInChildren<PhotonView>(true).Select(v => v.ViewID));
                s_room.Cache.RemoveAll(e => e.Method == null ? e.ViewIDs.Any(ids.Contains) : ids.Contains(e.ViewID));
            }
            Object.Destroy(targetGo);
        }

        internal static PhotonView FindView(int viewId)
        {
            return Object.FindObjectsOfType<PhotonView>().FirstOrDefault(v => v.ViewID == viewId);
        }

        // ---------------------------------------------------------------- RPCs

        /// <summary>
        /// Sends an RPC as sender (this client or a peer). This client's copy runs it: at once when
        /// this client sent it, else on the next frame. Peers record it (Peer.Received). Buffered
        /// ones stay in the room for later joiners until their sender leaves.
        /// </summary>
        internal static void SendRpc(PhotonView view, string methodName, RpcTarget target, object[] parameters, Player sender)
        {
            if (!InRoom)
            {
                Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" is not sent.");
                return;
            }
            if (view.ViewID < 1)
            {
                Debug.LogError("Illegal view ID:" + view.ViewID + " method: " + methodName + " GO:" + view.gameObject.name);
            }
            object[] args = parameters ?? new object[0];
            int viewId = view.ViewID;
            Room room = s_room;
            if (target == RpcTarget.AllBuffered || target == RpcTarget.OthersBuffered)
            {
                room.Cache.Add(new CachedEvent { Sender = sender, ViewID = viewId, Method = methodName, Args = args });
            }
            foreach (Player receiver in room.Players.Values.ToList())
            {
                bool reaches;
                switch (target)
                {
                    case RpcTarget.Others:
                    case RpcTarget.OthersBuffered:
                        reaches = receiver != sender;
                        break;
                    default:
                        reaches = true;
                        break;
                }
                if (!reaches) continue;
                if (receiver != s_localPlayer)
                {
                    room.Peers.FirstOrDefault(p => p.Player == receiver)?.Receive(viewId, methodName, args, sender);
                }
                else if (sender == s_localPlayer)
                {
                    Execute(view, viewId, methodName, args, sender);
                }
                else
                {
                    Later(() =>
                    {
                        if (s_room == room) Execute(view, viewId, methodName, args, sender);
                    });
                }
            }
        }

        /// <summary>
        /// Calls the [PunRPC] methods named methodName, on the components of the view's GameObject,
        /// whose parameters match the arguments (a trailing PhotonMessageInfo is passed too).
        /// </summary>
        internal static void Execute(PhotonView view, int viewId, string methodName, object[] args, Player sender)
        {
            if (!view)
            {
                Debug.LogWarning("Received RPC \"" + methodName + "\" for viewID " + viewId + " but this PhotonView does not exist!");
                return;
            }
            PhotonMessageInfo info = default;
            string argTypes = string.Join(", ", args.Select(a => a == null ? "null" : a.GetType().Name));
            bool found = false;
            foreach (MonoBehaviour behaviour in view.GetComponents<MonoBehaviour>())
            {
                List<MethodInfo> named = RpcMethods(behaviour.GetType(), methodName);
                if (named.Count == 0) continue;
                found = true;
                MethodInfo method = named.FirstOrDefault(m => Matches(m, args));
                if (method == null)
                {
                    Debug.LogError("PhotonView with ID " + view.ViewID + " has no (non-static) method \"" + methodName + "\" that takes " + args.Length + " argument(s): " + argTypes);
                    continue;
                }
                object[] callArgs = method.GetParameters().Length == args.Length ? args : args.Concat(new object[] { info }).ToArray();
                try
                {
                    if (method.Invoke(behaviour, callArgs) is IEnumerator routine && behaviour.isActiveAndEnabled)
                    {
                        behaviour.StartCoroutine(routine);
                    }
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
            if (!found)
            {
                Debug.LogError("RPC method '" + methodName + "(" + argTypes + ")' not found on object with PhotonView " + view.ViewID + ". Implement as non-static. Apply [PunRPC]. Components on children are not found.");
            }
        }

        private static List<MethodInfo> RpcMethods(Type type, string name)
        {
            List<MethodInfo> found = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found.AddRange(t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == name && m.IsDefined(typeof(PunRPCAttribute), true)));
            }
            return found;
        }

        private static bool Matches(MethodInfo method, object[] args)
        {
            ParameterInfo[] ps = method.GetParameters();
            bool withInfo = ps.Length == args.Length + 1 && ps[args.Length].ParameterType == typeof(PhotonMessageInfo);
            if (ps.Length != args.Length && !withInfo) return false;
            for (int i = 0; i < args.Length; i++)
            {
                Type p = ps[i].ParameterType;
                if (args[i] == null ? p.IsValueType : !p.IsInstanceOfType(args[i])) return false;
            }
            return true;
        }

        // ---------------------------------------------------------------- serialization

        private static void StartSendLoop()
        {
            int loop = ++s_sendLoop;
            s_nextSend = 0f;
            Engine.NextFrame(() => SendTick(loop));
        }

        /// <summary>Each frame in a room: at the serialization rate, every observed view's update.</summary>
        private static void SendTick(int loop)
        {
            if (loop != s_sendLoop || !InRoom) return;
            Engine.NextFrame(() => SendTick(loop));
            float now = UnityEngine.Time.unscaledTime;
            if (now < s_nextSend) return;
            s_nextSend = now + 1f / Math.Max(1, Math.Min(SendRate, SerializationRate)) - 0.0001f;
            foreach (PhotonView view in Object.FindObjectsOfType<PhotonView>())
            {
                if (view.ObservedComponents == null || view.ObservedComponents.Count == 0) continue;
                Player owner = view.Owner;
                if (owner == null) continue;
                PhotonMessageInfo info = default;
                if (owner == s_localPlayer)
                {
                    // This client's update goes to the peers, which hold no copy of their own to apply it to.
                    Serialize(view, owner, info);
                    continue;
                }
                if (!s_room.Peers.Any(p => p.Player == owner)) continue;
                // A peer's update: the observed components write it as the peer (IsMine answering true), then read it back.
                object[] data = Serialize(view, owner, info);
                if (data.Length == 0) continue;
                PhotonStream reading = new PhotonStream(false, data);
                foreach (Component c in view.ObservedComponents.ToList())
                {
                    if (c && c is IPunObservable observable) Engine.Guard(() => observable.OnPhotonSerializeView(reading, info));
                }
            }
        }

        /// <summary>The observed components write their update as owner would.</summary>
        private static object[] Serialize(PhotonView view, Player owner, PhotonMessageInfo info)
        {
            PhotonStream writing = new PhotonStream(true, null);
            s_actingAs = owner;
            try
            {
                foreach (Component c in view.ObservedComponents.ToList())
                {
                    if (c && c is IPunObservable observable) Engine.Guard(() => observable.OnPhotonSerializeView(writing, info));
                }
            }
            finally
            {
                s_actingAs = null;
            }
            return writing.ToArray();
        }

        // ---------------------------------------------------------------- peers (the other clients)

        internal static Peer JoinPeer(string name, bool spectator)
        {
            if (!InRoom) throw new InvalidOperationException("A peer can only join the room this client is in, and this client is in none.");
            Room room = s_room;
            if (!room.IsOpen) throw new InvalidOperationException("The room is closed: " + name + " cannot join.");
            if (room.IsFull) throw new InvalidOperationException("The room is full: " + name + " cannot join.");
            Player player = new Player(++room.LastActor, name) { m_room = room };
            player.CustomProperties["IsSpectator"] = spectator;
            player.CustomProperties["DisplayName"] = name;
            player.CustomProperties["remaining"] = !spectator;
            room.Players[player.ActorNumber] = player;
            Peer peer = new Peer(player, room);
            room.Peers.Add(peer);
            foreach (CachedEvent e in room.Cache.Where(e => e.Method != null).ToList())
            {
                peer.Receive(e.ViewID, e.Method, e.Args, e.Sender);
            }
            Later(() =>
            {
                if (s_room == room && room.Players.ContainsValue(player)) Callback(t => t.OnPlayerEnteredRoom(player));
            });
            return peer;
        }

        internal static GameObject SpawnForPeer(Peer peer, string prefabName, Vector3 position, Quaternion rotation)
        {
            if (!InRoom || s_room != peer.Room) throw new InvalidOperationException(peer.Name + " is not in this client's room.");
            return Spawn(peer.Player, prefabName, position, rotation, null);
        }

        internal static void SendPeerRpc(Peer peer, PhotonView view, string methodName, RpcTarget target, object[] parameters)
        {
            if (!InRoom || s_room != peer.Room) throw new InvalidOperationException(peer.Name + " is not in this client's room.");
            if (!view) throw new ArgumentNullException(nameof(view));
            SendRpc(view, methodName, target, parameters, peer.Player);
        }

        internal static void LeavePeer(Peer peer)
        {
            Room room = peer.Room;
            Player player = peer.Player;
            room.Players.Remove(player.ActorNumber);
            room.Peers.Remove(peer);
            room.RemoveCacheOf(player);
            player.m_room = null;
            if (room.Players.Count == 0) Rooms.Remove(room);
            if (s_room != room) return;
            Later(() =>
            {
                if (s_room != room) return;
                DestroySpawned(owner => owner == player);
                Callback(t => t.OnPlayerLeftRoom(player));
            });
        }

        // ---------------------------------------------------------------- delivery

        /// <summary>Runs action at the start of the next frame, unless Reset came first.</summary>
        private static void Later(Action action)
        {
            int epoch = s_epoch;
            Engine.NextFrame(() =>
            {
                if (epoch == s_epoch) action();
            });
        }

        /// <summary>Calls every live (enabled, active) callback target.</summary>
        private static void Callback(Action<MonoBehaviourPunCallbacks> call)
        {
            foreach (MonoBehaviourPunCallbacks target in CallbackTargets.ToList())
            {
                if (target && target.isActiveAndEnabled && CallbackTargets.Contains(target)) Engine.Guard(() => call(target));
            }
        }
    }

    public enum RpcTarget
    {
        All,
        Others,
        AllBuffered,
        OthersBuffered,
    }

    /// <summary>Marks a method that can be called through PhotonView.RPC.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class PunRPCAttribute : Attribute
    {
    }

    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }

    /// <summary>
    /// The values of one serialization pass: written in order with SendNext, or read back in the
    /// same order with ReceiveNext.
    /// </summary>
    public class PhotonStream
    {
        private readonly List<object> data;
        private int readIndex;

        public PhotonStream(bool write, object[] incomingData)
        {
            IsWriting = write;
            data = incomingData == null ? new List<object>() : new List<object>(incomingData);
        }

        public bool IsWriting { get; }

        public void SendNext(object obj)
        {
            if (!IsWriting)
            {
                throw new InvalidOperationException("The stream is reading; it cannot be written to.");
            }

            data.Add(obj);
        }

        public object ReceiveNext()
        {
            if (IsWriting)
            {
                throw new InvalidOperationException("The stream is writing; it cannot be read from.");
            }

            return data[readIndex++];
        }

        public object[] ToArray()
        {
            return data.ToArray();
        }
    }

    /// <summary>Passed with a serialized update, and to an RPC method that takes it last.</summary>
    public readonly struct PhotonMessageInfo
    {
    }

    /// <summary>
    /// The networked identity of a GameObject. An object made by PhotonNetwork.Instantiate (or a
    /// peer) belongs to its creator; a scene object's view belongs to the room's master client.
    /// </summary>
    public class PhotonView : MonoBehaviour
    {
        /// <summary>The creator of an instantiated object; null for a scene view.</summary>
        internal Player m_owner;

        public int ViewID { get; set; }

        public Player Owner => m_owner ?? (PhotonNetwork.InRoom ? PhotonNetwork.CurrentRoom.MasterClient : null);

        /// <summary>A scene object's view, which the room owns.</summary>
        public bool IsRoomView => m_owner == null;

        /// <summary>Whether this client owns the view (in a room only).</summary>
        public bool IsMine
        {
            get
            {
                Player me = PhotonNetwork.s_actingAs ?? PhotonNetwork.LocalPlayer;
                return PhotonNetwork.InRoom && Owner != null && Owner == me;
            }
        }

        public List<Component> ObservedComponents = new List<Component>();

        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.SendRpc(this, methodName, target, parameters, PhotonNetwork.LocalPlayer);
        }

        /// <summary>
        /// The editor's pass gives a scene's views their IDs (1 up, in hierarchy order, skipping IDs
        /// already set), the same each time the scene loads. Prefabs keep 0 until instantiated.
        /// </summary>
        private void OnValidate()
        {
            if (ViewID != 0 || !gameObject.scene.IsValid()) return;
            List<PhotonView> views = gameObject.scene.GetRootGameObjects().SelectMany(r => r.GetComponentsInChildren<PhotonView>(true)).ToList();
            HashSet<int> used = new HashSet<int>(views.Select(v => v.ViewID));
            int next = 1;
            foreach (PhotonView view in views.Where(v => v.ViewID == 0))
            {
                while (used.Contains(next)) next++;
                view.ViewID = next;
                used.Add(next);
            }
        }

        public override string ToString()
        {
            return "View " + ViewID + " on " + (gameObject ? gameObject.name : "null") + " (" + (IsMine ? "mine" : Owner == null ? "scene" : "owner " + Owner) + ")";
        }
    }

    public static class PhotonViewExtensions
    {
        public static PhotonView GetPhotonView(this GameObject go)
        {
            return go.GetComponent<PhotonView>();
        }
    }

    public class MonoBehaviourPun : MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }

    /// <summary>
    /// A MonoBehaviourPun that receives PUN's callbacks while enabled.
    /// </summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviourPun
    {
        public virtual void OnEnable()
        {
            PhotonNetwork.CallbackTargets.Add(this);
        }

        public virtual void OnDisable()
        {
            PhotonNetwork.CallbackTargets.Remove(this);
        }

        public virtual void OnConnectedToMaster()
        {
        }

        public virtual void OnDisconnected(DisconnectCause cause)
        {
        }

        public virtual void OnJoinedRoom()
        {
        }

        public virtual void OnJoinRandomFailed(short returnCode, string message)
        {
        }

        public virtual void OnPlayerEnteredRoom(Player newPlayer)
        {
        }

        public virtual void OnPlayerLeftRoom(Player otherPlayer)
        {
        }
    }

    /// <summary>The PhotonServerSettings asset loaded from Resources.</summary>
    public class ServerSettings : ScriptableObject
    {
        public AppSettings AppSettings = new AppSettings();
    }
}

// The engine's part: project settings, the build list, Resources, the player loop's commands and the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Host
{
    public static class HostApp
    {
        public static DebugChannelSO DebugChannel;
        public static GameObject RecordRow;

        /// <summary>Set by a refusal (a `!` line): the command runs no frame.</summary>
        private static bool s_refused;

        /// <summary>When set (the program, not the tests), `wait` runs frames no faster than real time, as a player does.</summary>
        public static bool RealTime;

        /// <summary>The build list, in build index order: path and builder.</summary>
        public static readonly (string path, Action build)[] Scenes =
        {
            ("Assets/Scenes/Main Menu.unity", MainMenu.Build),
            ("Assets/Scenes/RKR - Esports Lobby.unity", Lobby.Build),
            ("Assets/Scenes/Custom Racer Creator.unity", Track.BuildCustomizer),
            ("Assets/Scenes/Loading Screen.unity", LoadingScreen.Build),
            ("Assets/Scenes/Esports Launcher.unity", OlderFlow.BuildLauncher),
            ("Assets/Scenes/GameIsland.unity", OlderFlow.BuildIsland),
            ("Assets/Racetrack Scenes/Canyon Loop.unity", Track.Build(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 80), new Vector3(60, 0, 80), new Vector3(60, 0, 0) }, 20f)),
            ("Assets/Racetrack Scenes/Harbor Circuit.unity", Track.Build(new[] { new Vector3(0, 0, 0), new Vector3(0, 0, 120), new Vector3(40, 0, 120), new Vector3(40, 0, 0) }, 20f)),
        };

        static HostApp()
        {
            // A WebGL build links the page's functions as "__Internal"; here they come from the stand-in library.
            System.Runtime.InteropServices.NativeLibrary.SetDllImportResolver(typeof(QueryParamsHandler).Assembly, (name, assembly, path) =>
                name == "__Internal" ? System.Runtime.InteropServices.NativeLibrary.Load(System.IO.Path.Combine(AppContext.BaseDirectory, "libinternal.so")) : IntPtr.Zero);
        }

        /// <summary>Sets the project up anew (layers, assets, scenes) and loads scene 0.</summary>
        public static void Boot()
        {
            Engine.Reset();
            Resources.Clear();
            ResetStatics();
            Application.Printer = (message, type) => Console.WriteLine(type == LogType.Log ? message : "[" + type + "] " + message);
            string[] layers = { "Track", "Environment", "Level Editor", "Player", "Wall" };
            for (int i = 0; i < layers.Length; i++) LayerMask.s_layerNames[8 + i] = layers[i];

            DebugChannel = ScriptableObject.CreateInstance<DebugChannelSO>();
            DebugChannel.name = "Debug Channel";
            Make.Set(DebugChannel, "m_enableDebugMessages", true);
            RecordRow = Engine.BuildPrefab(MainMenu.RecordRow);
            Racer.RegisterResources();
            Lobby.RegisterResources();
            OlderFlow.RegisterResources();

            foreach ((string path, Action build) in Scenes) Engine.RegisterScene(path, build);
            SceneManager.LoadScene(0);
            Engine.Step();
        }

        /// <summary>Statics the game keeps across scenes, cleared for a fresh start, as a new run of the player has them.</summary>
        private static void ResetStatics()
        {
            PlayerPrefs.Reload();
            PersistentData.localPlayerData = new PersistentData.PlayerData();
            PlayFab.PlayFabClientAPI.ForgetAllCredentials();
            Photon.Pun.PhotonNetwork.Reset();
        }

        /// <summary>Runs one command; returns false on quit.</summary>
        public static bool Execute(string line)
        {
            string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return true;
            string rest = words.Length > 1 ? words[1].Trim() : "";
            s_refused = false;
            switch (words[0])
            {
                case "scene":
                    if (SceneUtility.GetBuildIndexByScenePath(rest) < 0) Say("No scene named " + rest + " in the build.");
                    else SceneManager.LoadScene(rest);
                    break;
                case "click":
                    // By the object's name, or else by the text on the button (rows of one prefab share a name).
                    Button button = Find<Button>(rest) ?? UnityEngine.Object.FindObjectsOfType<Button>()
                        .FirstOrDefault(b => b.GetComponentsInChildren<TMP_Text>().Any(t => t.text == rest));
                    if (button == null) Say("No active button named " + rest + ".");
                    else button.onClick.Invoke();
                    break;
                case "type":
                    Type(rest);
                    break;
                case "slide":
                    Slide(rest);
                    break;
                case "key":
                case "hold":
                case "release":
                    if (!Enum.TryParse(rest, true, out KeyCode key) || !Enum.IsDefined(key)) Say("No key named " + rest + ".");
                    else if (words[0] == "key") Input.Tap(key);
                    else if (words[0] == "hold") Input.Press(key);
                    else Input.Release(key);
                    break;
                case "grid":
                    if (int.TryParse(rest, out int choice)) GUILayout.PendingChoice = choice;
                    else Say("grid takes an entry number.");
                    break;
                case "wait":
                    if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) Say("wait takes seconds.");
                    else if (!RealTime) Engine.Run(seconds);
                    else Wait(seconds);
                    return !Engine.QuitRequested;
                case "mouse":
                    string[] moves = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (moves.Length != 2 || !float.TryParse(moves[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float dx)
                        || !float.TryParse(moves[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float dy)) Say("mouse takes DX and DY.");
                    else Input.MoveMouse(dx, dy);
                    break;
                case "peer":
                    PeerCommand(rest);
                    break;
                case "show":
                    Console.Write(Show());
                    return true;
                case "quit":
                    Application.Quit();
                    return false;
                default:
                    Say("Unknown command: " + words[0]);
                    return true;
            }
            if (!s_refused) Engine.Step();
            return !Engine.QuitRequested;
        }

        private static void Wait(float seconds)
        {
            System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
            for (int frame = 1; frame <= Mathf.Max(1, Mathf.RoundToInt(seconds / Engine.FrameTime)) && !Engine.QuitRequested; frame++)
            {
                Engine.Step();
                int ahead = (int)(frame * Engine.FrameTime * 1000 - clock.ElapsedMilliseconds);
                if (ahead > 0) System.Threading.Thread.Sleep(ahead);
            }
        }

        /// <summary>`peer join NAME [spectator]`, `peer racer NAME`, `peer rpc NAME METHOD [ARGS]`, `peer leave NAME`: another client in the current room.</summary>
        private static void PeerCommand(string rest)
        {
            string[] words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            Photon.Pun.Peer peer = words.Length > 1 ? Photon.Pun.Peer.Find(words[1]) : null;
            if (words.Length < 2) Say("peer takes join, racer, rpc or leave and a name.");
            else if (!Photon.Pun.PhotonNetwork.InRoom) Say("Not in a room.");
            else if (words[0] == "join")
            {
                try { Photon.Pun.Peer.Join(words[1], words.Length > 2 && words[2] == "spectator"); }
                catch (InvalidOperationException e) { Say(e.Message); }
            }
            else if (peer == null) Say("No peer named " + words[1] + ".");
            else if (words[0] == "leave") peer.Leave();
            else if (words[0] == "racer")
            {
                TrackManagerScript manager = UnityEngine.Object.FindObjectOfType<TrackManagerScript>();
                if (manager == null) Say("No racer spot for " + peer.Name + " here.");
                else peer.Instantiate("New Racer", manager.racerSpots.GetChild((peer.Player.ActorNumber - 1) % manager.racerSpots.childCount).position, manager.trackStart.rotation);
            }
            else if (words[0] == "rpc" && words.Length > 2) PeerRpc(peer, words[2], words.Skip(3).ToArray());
            else Say("peer takes join, racer, rpc or leave.");
        }

        /// <summary>METHOD sent to all as the peer: on its own object that has that [PunRPC] method, else on the scene's view
        /// that has it, with the arguments parsed to the method's parameter types.</summary>
        private static void PeerRpc(Photon.Pun.Peer peer, string method, string[] args)
        {
            PhotonView[] views = UnityEngine.Object.FindObjectsOfType<PhotonView>();
            foreach (PhotonView view in views.Where(v => v.Owner == peer.Player).Concat(views.Where(v => v.IsRoomView)))
            {
                System.Reflection.MethodInfo rpc = view.GetComponents<MonoBehaviour>()
                    .Select(c => c.GetType().GetMethod(method, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    .FirstOrDefault(m => m != null && m.IsDefined(typeof(PunRPCAttribute), true));
                if (rpc == null) continue;
                System.Reflection.ParameterInfo[] parameters = rpc.GetParameters().Where(p => p.ParameterType != typeof(PhotonMessageInfo)).ToArray();
                if (parameters.Length != args.Length)
                {
                    Say(method + " takes " + parameters.Length + " arguments.");
                    return;
                }
                try
                {
                    object[] values = parameters.Select((p, i) => Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                    peer.RPC(view, method, RpcTarget.All, values);
                }
                catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
                {
                    Say(method + " takes " + string.Join(", ", parameters.Select(p => p.ParameterType.Name)) + ".");
                }
                return;
            }
            Say("No view of " + peer.Name + " or of the scene has an RPC named " + method + ".");
        }

        private static void Say(string message)
        {
            Console.WriteLine("! " + message);
            s_refused = true;
        }

        /// <summary>The first active object of that name holding a T.</summary>
        public static T Find<T>(string name) where T : Component
        {
            foreach (T c in UnityEngine.Object.FindObjectsOfType<T>())
            {
                if (c.name == name) return c;
            }
            return null;
        }

        private static void Type(string rest)
        {
            // Names may hold spaces: the longest leading run of words that names an active field is the name.
            string[] words = rest.Split(' ');
            string[] parts = { rest, "" };
            for (int n = words.Length; n > 0; n--)
            {
                string name = string.Join(" ", words.Take(n));
                if (Find<TMP_InputField>(name) != null || Find<InputField>(name) != null)
                {
                    parts = new[] { name, string.Join(" ", words.Skip(n)) };
                    break;
                }
            }
            string text = parts[1];
            TMP_InputField pro = Find<TMP_InputField>(parts[0]);
            InputField field = Find<InputField>(parts[0]);
            if (pro != null)
            {
                pro.Select();
                pro.ActivateInputField();
                pro.text = text;
            }
            else if (field != null)
            {
                field.Select();
                field.text = text;
            }
            else
            {
                Say("No active input field named " + parts[0] + ".");
            }
        }

        private static void Slide(string rest)
        {
            string[] parts = rest.Split(' ');
            Slider slider = Find<Slider>(string.Join(" ", parts.Take(parts.Length - 1)));
            if (slider == null || !float.TryParse(parts.Last(), NumberStyles.Float, CultureInfo.InvariantCulture, out float value)) Say("slide takes an active slider's name and a value.");
            else slider.value = value;
        }

        /// <summary>The active objects of every loaded scene with their texts, sprites and colours.</summary>
        public static string Show()
        {
            StringBuilder sb = new StringBuilder();
            List<Scene> scenes = Enumerable.Range(0, SceneManager.sceneCount).Select(SceneManager.GetSceneAt).ToList();
            if (PersistentRoot()) scenes.Add(PersistentRoot().scene);
            foreach (Scene scene in scenes)
            {
                sb.AppendLine("== " + scene.name);
                foreach (GameObject root in scene.GetRootGameObjects()) ShowObject(root, 1, sb);
            }
            foreach ((string[] entries, int selected) in GUILayout.DrawnGrids)
            {
                sb.AppendLine("grid: " + string.Join(" | ", entries.Select((e, n) => (n == selected ? "*" : "") + n + " " + e)));
            }
            return sb.ToString();
        }

        /// <summary>An object kept across scenes, whose scene is DontDestroyOnLoad.</summary>
        private static GameObject PersistentRoot()
        {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.root.gameObject)
                .FirstOrDefault(go => go.scene.name == "DontDestroyOnLoad");
        }

        /// <summary>An object's line when it or something below it shows a text, field, sprite or colour (roots always).</summary>
        private static void ShowObject(GameObject go, int depth, StringBuilder sb)
        {
            if (!go.activeInHierarchy) return;
            List<string> details = new List<string>();
            foreach (Component c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case TMP_Text t: details.Add("\"" + t.text + "\"" + Colour(t.color, Color.white)); break;
                    case TMP_InputField f: details.Add("[" + f.text + (f.isFocused ? "|" : "") + "]"); break;
                    case InputField f: details.Add("[" + f.text + "]" + Colour(f.colors.normalColor, Color.white)); break;
                    case Slider s: details.Add("slider " + s.value.ToString("0.##", CultureInfo.InvariantCulture)); break;
                    case Button _: details.Add("button"); break;
                    case Image im when im.sprite != null || im.color != Color.white: details.Add("image " + (im.sprite != null ? im.sprite.name : "") + Colour(im.color, Color.white)); break;
                    case SpriteRenderer r: details.Add("sprite " + (r.sprite != null ? r.sprite.name : "none") + Colour(r.color, Color.white)); break;
                }
            }
            StringBuilder children = new StringBuilder();
            foreach (Transform child in go.transform) ShowObject(child.gameObject, depth + 1, children);
            if (details.Count == 0 && children.Length == 0 && depth > 1) return;
            sb.Append(new string(' ', depth * 2)).Append(go.name);
            if (details.Count > 0) sb.Append(": ").Append(string.Join(", ", details));
            sb.AppendLine();
            sb.Append(children);
        }

        private static string Colour(Color c, Color usual)
        {
            return c == usual ? "" : " #" + ColorUtility.ToHtmlStringRGBA(c);
        }
    }
}

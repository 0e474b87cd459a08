// Scene 4 "Esports Launcher" and scene 5 "GameIsland": the older launcher, island and kart.
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using static Host.Make;

namespace Host
{
    public static partial class OlderFlow
    {
        public const int Track = 8, PlayerLayer = 11;

        /// <summary>The "player" prefab: the older racer.</summary>
        public static GameObject Player;
        private static Generator s_assets;

        /// <summary>The older flow's prefabs and assets under their Resources names.</summary>
        public static void RegisterResources()
        {
            Player = Engine.BuildPrefab(OldRacer);
            Resources.Register("player", Player);
            s_assets = new Generator();
            for (int n = 1; n <= 9; n++) s_assets.levels.Add(Engine.BuildPrefab(() => Level("Level " + n)));
            s_assets.wands.Add(Engine.BuildPrefab(() => Tagged(Obj("Wand", null), "Wand")));
            s_assets.hairStyles.Add(Engine.BuildPrefab(() => Obj("Hair Style", null, typeof(MeshFilter))));
            s_assets.hairColors.Add(new Material((Shader)null) { name = "Hair Colour" });
            s_assets.playerTextures.Add(new Texture2D(1, 1) { name = "Player Texture" });
            RegisterPathPrefabs();
        }

        /// <summary>A blank level: ground, a wand spot and an editor marker (the last two keep their layer and tag).</summary>
        private static GameObject Level(string name)
        {
            GameObject level = Obj(name, null);
            Obj("Ground", level.transform);
            Tagged(Obj("Wand Spot", level.transform), "Wand");
            Obj("Editor Marker", level.transform).layer = 10;
            return level;
        }

        private static GameObject Tagged(GameObject go, string tag)
        {
            go.tag = tag;
            return go;
        }

        public static void BuildLauncher()
        {
            Obj("Error Logger", null, typeof(ErrorLogger));
            GameObject rotCamera = Obj("Rotating Camera", null, typeof(Camera), typeof(Rotate));
            Launcher launcher = Obj("Launcher", null, typeof(PhotonView)).AddComponent<Launcher>();
            launcher.rotCamera = rotCamera;

            GameObject canvas = UI("Launcher Canvas", null, typeof(Canvas));
            LobbyPanelHandler panels = canvas.AddComponent<LobbyPanelHandler>();
            launcher.handler = panels;
            panels.esportsLobby = UI("Esports Lobby", canvas.transform);
            Text("Title", panels.esportsLobby.transform, "Esports Lobby");

            panels.joinPanelHolder = UI("Join Panel", canvas.transform);
            Transform join = panels.joinPanelHolder.transform;
            launcher.classIDField = Field("Class Code Field", join);
            launcher.joinErrorMessage = Text("Join Error", join, "A class code has 7 characters.");
            Inactive(launcher.joinErrorMessage.gameObject);
            Button("Join Button", join, "Join", () => launcher.Submit(false));
            Button("Spectate Button", join, "Spectate", () => launcher.Submit(true));
            Button("Quickplay Button", join, "Quickplay", launcher.QuickplaySubmit);

            panels.gameplayHolder = Inactive(UI("Gameplay Panel", canvas.transform));
            Text("Controls", panels.gameplayHolder.transform, "W/S drive, A/D steer, Space hop and drift, R reset");
            panels.lobbyHolder = Inactive(UI("Lobby Panel", canvas.transform));
            Button("Start Match Button", panels.lobbyHolder.transform, "Start Match", launcher.StartMatch);
            Button("Return To Lobby Button", panels.lobbyHolder.transform, "Leave", launcher.ReturnToLobby);
            panels.spectatorHolder = Inactive(UI("Spectator Panel", canvas.transform));
            Text("Spectating", panels.spectatorHolder.transform, "Waiting for racers...");

            // The racer spawns at (0, 200, 0): a lobby pad below it, and what the racer looks for.
            Piece("Lobby Pad", null, new Vector3(0f, 199f, 0f), 0f, 60f).tag = "StartFinish";
            RaceNeeds();
        }

        public static void BuildIsland()
        {
            Obj("Error Logger", null, typeof(ErrorLogger));
            GameObject island = Obj("Game Initializer", null, typeof(PhotonView));
            GameInitializer initializer = island.AddComponent<GameInitializer>();
            Generator assets = initializer.generator = new Generator();
            assets.levels.AddRange(s_assets.levels);
            assets.wands.AddRange(s_assets.wands);
            assets.hairStyles.AddRange(s_assets.hairStyles);
            assets.hairColors.AddRange(s_assets.hairColors);
            assets.playerTextures.AddRange(s_assets.playerTextures);

            // A ring of four pieces linked start to end; the start/finish piece begins the chain.
            Transform track = Obj("Race Track", null).transform;
            ModularTrack start = Piece("Start Finish", track, new Vector3(0f, 0f, -37f), 90f, 100f);
            start.tag = "StartFinish";
            ModularTrack east = Piece("Track East", track, new Vector3(37f, 0f, 0f), 0f, 48f);
            ModularTrack north = Piece("Track North", track, new Vector3(0f, 0f, 37f), 270f, 100f);
            ModularTrack west = Piece("Track West", track, new Vector3(-37f, 0f, 0f), 180f, 48f);
            ModularTrack[] ring = { start, east, north, west };
            for (int i = 0; i < ring.Length; i++)
            {
                ring[i].startLink = i > 0 ? ring[i - 1] : null;
                ring[i].endLink = i < ring.Length - 1 ? ring[i + 1] : null;
            }

            // The racer the launcher spawned goes with the launcher's scene; the island has one placed on its start piece.
            GameObject racer = Object.Instantiate(Player, new Vector3(-30f, 1f, -37f), Quaternion.Euler(0f, 90f, 0f));
            racer.name = "Racer";
            RaceNeeds();
            RocketKart();
        }

        /// <summary>A track piece on the Track layer, length along its forward; its pivot at the far end gets
        /// its checkpoint trigger from ModularTrack's Start, which runs in the editor.</summary>
        private static ModularTrack Piece(string name, Transform parent, Vector3 at, float yaw, float length)
        {
            GameObject piece = Obj(name, parent, typeof(BoxCollider));
            piece.layer = Track;
            piece.transform.position = at;
            piece.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
            piece.GetComponent<BoxCollider>().size = new Vector3(26f, 1f, length);
            GameObject pivot = Obj("Pivot", piece.transform);
            pivot.transform.localPosition = new Vector3(0f, 0.5f, length / 2f);
            ModularTrack mt = piece.AddComponent<ModularTrack>();
            mt.track = new TrackPiece { mainObject = piece.transform, pivotObject = pivot.transform };
            Engine.Send(mt, "Start");
            return mt;
        }

        /// <summary>What KartController's SetEverything and Update and CameraController look for in the scene.</summary>
        private static void RaceNeeds()
        {
            Audio();
            Obj("Player Stats", null, typeof(PlayerStats));

            GameObject hud = UI("Race Canvas", null, typeof(Canvas));
            TimeDisplayHandler times = UI("Time Display", hud.transform).AddComponent<TimeDisplayHandler>();
            Set(times, "racePlacement", Text("Race Placement", times.transform));
            GameObject countdown = UI("Countdown Canvas", hud.transform);
            countdown.tag = "CountdownCanvas";
            foreach (string step in new[] { "Ready?", "3", "2", "1", "GO!", "Final Lap!" }) Inactive(Text(step, countdown.transform, step).gameObject);
            ItemCanvas items = UI("Item Canvas", hud.transform).AddComponent<ItemCanvas>();
            Set(items, "m_defaultSprite", Sprite("No Item"));
            Set(items, "m_itemHolder", UI("Item Holder", items.transform, typeof(Image)).GetComponent<Image>());

            // The follow cameras, beside a spectator controller that stays off.
            GameObject rig = Obj("Camera Rig", null, typeof(SpectatorController));
            rig.GetComponent<SpectatorController>().enabled = false;
            Transform cameras = Obj("Cameras", rig.transform).transform;
            GameObject main = Obj("Main Camera", cameras, typeof(Camera), typeof(CameraControllerV2));
            main.tag = "MainCamera";
            CameraController follow = Obj("Kart Camera", cameras).AddComponent<CameraController>();
            follow.spectatorController = rig.GetComponent<SpectatorController>();
            follow.cinacam = Obj("CM vcam1", null, typeof(CinemachineVirtualCamera), typeof(CinemachineImpulseSource)).GetComponent<CinemachineVirtualCamera>();
            follow.toggleCinemaCam = true;
            Obj("Boost Visual", follow.transform, typeof(ParticleSystem));
        }

        /// <summary>The older racer: a container holding the kart and the sphere that carries it.</summary>
        private static GameObject OldRacer()
        {
            GameObject root = Obj("player", null);
            GameObject kartGo = Obj("Kart", root.transform, typeof(PhotonView), typeof(KartInput), typeof(KartController), typeof(Animator));
            kartGo.tag = "Player";
            kartGo.layer = PlayerLayer;
            KartController kart = kartGo.GetComponent<KartController>();
            kartGo.GetComponent<KartInput>().kart = kart;
            kartGo.GetComponent<PhotonView>().ObservedComponents.Add(kart);
            kart.anim = kartGo.GetComponent<Animator>();
            kart.trackMask = 1 << Track;
            kart.turboColors = new[] { Color.cyan, new Color(1f, 0.5f, 0f), Color.magenta };
            kart.countNormal = new AudioClip { name = "Count" };
            kart.countEnd = new AudioClip { name = "Count End" };
            kart.sparkActivate = new AudioClip { name = "Spark" };

            kart.kartNormal = Obj("Kart Normal", kartGo.transform).transform;
            Transform model = Obj("Model Parent", kart.kartNormal).transform;
            kart.kartModel = Obj("Kart Model", model, typeof(SkinnedMeshRenderer)).transform;
            kart.kartModel.localEulerAngles = new Vector3(0f, 90f, 0f);
            kart.playerKart = Skinned(kart.kartModel.gameObject, "Kart");
            kart.wheel = new List<Transform>();
            foreach ((string name, float x, float z) in new[] { ("Wheel FL", -0.6f, 0.5f), ("Wheel FR", -0.6f, -0.5f), ("Wheel BL", 0.6f, 0.5f), ("Wheel BR", 0.6f, -0.5f) })
            {
                Transform w = Obj(name, kart.kartModel).transform;
                w.localPosition = new Vector3(x, -0.3f, z);
                kart.wheel.Add(w);
            }
            kart.steeringWheel = Obj("Steering Wheel", kart.kartModel).transform;
            kart.tube1 = Obj("Tube 1", kart.kartModel).transform;
            kart.tube2 = Obj("Tube 2", kart.kartModel).transform;
            Obj("Flame", kart.tube1, typeof(ParticleSystem));
            Obj("Flame", kart.tube2, typeof(ParticleSystem));
            GameObject driver = Obj("Driver", kart.kartModel, typeof(SkinnedMeshRenderer));
            kart.playerCharacter = Skinned(driver, "Driver");
            GameObject hair = Obj("Hair", driver.transform, typeof(MeshFilter), typeof(MeshRenderer));
            kart.hairStyle = hair.GetComponent<MeshFilter>();
            kart.playerHair = hair.GetComponent<MeshRenderer>();
            kart.playerHair.sharedMaterial = new Material((Shader)null) { name = "Hair" };

            kart.wheelParticles = Obj("Wheel Particles", kartGo.transform).transform;
            foreach (string side in new[] { "Left Sparks", "Right Sparks" }) Obj("Sparks", Obj(side, kart.wheelParticles).transform, typeof(ParticleSystem));
            kart.flashParticles = Obj("Flash Particles", kartGo.transform, typeof(ParticleSystem)).transform;

            // The kart's own HUD: the timer's first child shows the last lap, and its child the best.
            GameObject hud = UI("Kart HUD", kartGo.transform, typeof(Canvas));
            kart.timer = Text("Timer", hud.transform, "0:00:00");
            Text("Best Lap", Text("Last Lap", kart.timer.transform).transform);
            kart.lapCountText = Text("Lap Count", hud.transform);
            kart.positionDisplay = Text("Position", hud.transform);
            kart.playAgainButton = Inactive(Button("Play Again Button", hud.transform, "Play Again", null).gameObject);

            // The items RacerScript switches on, each off until then.
            RacerScript racer = kartGo.AddComponent<RacerScript>();
            racer.kart = kart;
            GameObject rocket = Obj("Rocket", kartGo.transform, typeof(PhotonView), typeof(BoxCollider));
            rocket.GetComponent<BoxCollider>().isTrigger = true;
            racer.rocket = rocket.AddComponent<ForwardRocketScript>();
            Set(racer.rocket, "m_trackMask", (LayerMask)(1 << Track));
            Set(racer.rocket, "m_wallMask", (LayerMask)(1 << 12));
            racer.fakeItem = Obj("Fake Item Box", kartGo.transform).AddComponent<FakeItemBoxScript>();
            Obj("Icon", racer.fakeItem.transform);
            racer.boost = Obj("Boost", kartGo.transform).AddComponent<BoostRocketScript>();
            racer.boost.racer = racer;
            racer.boost.kart = kart;
            racer.rocket.enabled = racer.fakeItem.enabled = racer.boost.enabled = false;

            GameObject sphere = Obj("Sphere", root.transform, typeof(Rigidbody), typeof(SphereCollider));
            sphere.layer = PlayerLayer;
            kart.rb = sphere.GetComponent<Rigidbody>();
            kart.rb.useGravity = false;
            kart.rb.drag = 1.5f;
            kart.myCollider = sphere.GetComponent<SphereCollider>();
            return root;
        }

        private static SkinnedMeshRenderer Skinned(GameObject go, string material)
        {
            SkinnedMeshRenderer r = go.GetComponent<SkinnedMeshRenderer>();
            r.sharedMaterial = new Material((Shader)null) { name = material };
            return r;
        }

        /// <summary>The rocket kart on a pad of its own: a character controller, its body's normal and four wheels.</summary>
        private static void RocketKart()
        {
            GameObject pad = Obj("Rocket Kart Pad", null, typeof(BoxCollider));
            pad.layer = Track;
            pad.transform.position = new Vector3(0f, 0f, 200f);
            pad.GetComponent<BoxCollider>().size = new Vector3(200f, 1f, 200f);

            GameObject go = Obj("Rocket Kart", null, typeof(CharacterController));
            go.transform.position = new Vector3(0f, 0.5f, 150f);
            RocketKartController kart = go.AddComponent<RocketKartController>();
            kart.controller = go.GetComponent<CharacterController>();
            kart.controller.center = new Vector3(0f, 1f, 0f);
            kart.trackMask = 1 << Track;
            kart.kartNormal = Obj("Kart Normal", go.transform).transform;
            kart.kartWheels = new[] { ("Wheel FL", -0.6f, 0.7f), ("Wheel FR", 0.6f, 0.7f), ("Wheel BL", -0.6f, -0.7f), ("Wheel BR", 0.6f, -0.7f) }
                .Select(w => { Transform t = Obj(w.Item1, kart.kartNormal).transform; t.localPosition = new Vector3(w.Item2, 0.3f, w.Item3); return t; }).ToArray();
            kart.frontWheels = kart.kartWheels.Take(2).ToArray();
            kart.backWheels = kart.kartWheels.Skip(2).ToArray();
        }
    }
}

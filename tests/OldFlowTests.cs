/*
 * Exercises an older game path beside the esports lobby. It covers a launcher scene that joins
 * Photon rooms by class code, a generated island of levels, a physics kart driven by held keys,
 * editor-time track and path tools, and small helpers for input, motion, logging and network
 * debugging. Start boots the host and subscribes m_log to Unity's threaded log callback, so tests
 * can look for exceptions or exact messages formatted as severity, colon, text. Join drives the
 * launcher UI, and ToolScene registers a scene built in code and loads it. Answer turns PlayFab's
 * callback style into a return value by stepping the engine until either callback fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Host;
using PathCreation;
using PathCreation.Examples;
using Photon.Pun;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>The older flow: launcher, island, old kart, track and path tools, and the small helpers.</summary>
    public class OldFlowTests : HostRun
    {
        /// <summary>
        /// Fed by a log callback that Unity may call from any thread, and read by the tests between
        /// steps; each entry is the LogType, a colon and space, then the message.
        /// </summary>
        private readonly List<string> m_log = new List<string>();

        private void Start(string scene)
        {
            Boot();
            // Subscribing after Boot means messages logged during boot are not captured. A null
            // scene leaves whatever Boot loaded.
            Application.logMessageReceivedThreaded += (message, stack, type) => m_log.Add(type + ": " + message);
            if (scene != null) Do("scene " + scene);
        }

        /// <summary>Joins a room from the launcher with a class code, as a player or a spectator.</summary>
        private void Join(string code, bool spectator = false)
        {
            // Always loads the launcher scene first. The spectator flag only picks the button,
            // since both roles type into the same code field.
            Do("scene Esports Launcher", "type Class Code Field " + code, spectator ? "click Spectate Button" : "click Join Button", "wait 0.1");
        }

        /// <summary>A scene of the build list built by the test, as a track scene's builder would.</summary>
        private void ToolScene(Action<Transform> build)
        {
            // The builder runs when the scene loads and gets a fresh Track root. The
            // racetrack-folder path lets the scene be loaded by the name Tool Track.
            Start(null);
            Engine.RegisterScene("Assets/Racetrack Scenes/Tool Track.unity", () => build(Make.Obj("Track", null).transform));
            Do("scene Tool Track");
        }

        private static T[] All<T>() where T : Object { return Object.FindObjectsOfType<T>(); }

        /// <summary>
        /// The success callback stores the result and marks completion; the failure callback only
        /// marks completion. The engine is then stepped up to 10 times. A failure, or no reply
        /// within 10 steps, returns default, which is null for these result classes, so the
        /// caller's next member access throws.
        /// </summary>
        private static T Answer<T>(Action<Action<T>, Action<PlayFabError>> call)
        {
            T result = default;
            bool done = false;
            call(r => { result = r; done = true; }, e => done = true);
            for (int i = 0; i < 10 && !done; i++) Engine.Step();
            return result;
        }

        [Fact]
        public void J33_LauncherJoinsSpectatesStartsTheMatchAndLeaves()
        {
            Start(null);
            // This code is refused: the join error and join panel stay visible and nothing
            // connects.
            Join("ab 12");
            Assert.True(Active("Join Error") && Active("Join Panel"));
            Assert.False(PhotonNetwork.IsConnected);
            // The kart camera following by its own code waits while there is no kart.
            CameraController follow = HostApp.Find<CameraController>("Kart Camera");
            (follow.toggleCinemaCam, follow.enableFollow) = (false, true);
            // With following forced on and no kart present, a frame passes and no exception is
            // logged.
            Do("wait 0.1");
            Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));

            // A valid code gives the game version ESPORTS plus the code. The gameplay and lobby
            // panels show, exactly one kart is owned locally, the rotating camera stops, and the
            // send rate is 7.
            Join("abc1234");
            Assert.Equal("ESPORTS ABC1234", PhotonNetwork.GameVersion);
            Assert.True(PhotonNetwork.InRoom && Active("Gameplay Panel") && Active("Lobby Panel"));
            Assert.False(Active("Join Panel") || Active("Join Error") || Active("Esports Lobby") || Active("Spectator Panel"));
            Assert.Single(All<KartController>(), k => k.photonView.IsMine);
            Assert.False(HostApp.Find<Rotate>("Rotating Camera").canRot);
            Assert.Equal(7, PhotonNetwork.SendRate);
            Peer.Join("Ann");
            Do("wait 0.1");
            // GetTotalPlayers counts the local racer and the peer, giving 2.
            Assert.Equal(2, HostApp.Find<Launcher>("Launcher").GetTotalPlayers());

            // Leaving from here disconnects and loads Main Menu.
            Do("click Return To Lobby Button", "wait 0.2");
            Assert.False(PhotonNetwork.IsConnected);
            Assert.Equal("Main Menu", SceneManager.GetActiveScene().name);

            // Quickplay joins under the fixed random-match version and also opens the gameplay
            // panel.
            Do("scene Esports Launcher", "click Quickplay Button", "wait 0.1");
            Assert.Equal("ESPORTS Random Match", PhotonNetwork.GameVersion);
            Assert.True(PhotonNetwork.InRoom && Active("Gameplay Panel"));
            Do("click Return To Lobby Button", "wait 0.2");

            // As a spectator there is no kart, and the spectator panel shows instead of gameplay.
            // The launcher counts 1 spectator and 0 players, the send rate rises to 10, and
            // IsSpectator is set.
            Join("XYZ7890", spectator: true);
            Launcher launcher = HostApp.Find<Launcher>("Launcher");
            Assert.True(Active("Spectator Panel") && Active("Lobby Panel") && !Active("Gameplay Panel"));
            Assert.Empty(All<KartController>());
            Assert.Equal((1, 0, 10), (launcher.GetTotalSpectators(), launcher.GetTotalPlayers(), PhotonNetwork.SendRate));
            Assert.True((bool)PhotonNetwork.LocalPlayer.CustomProperties["IsSpectator"]);

            Peer ben = Peer.Join("Ben");
            // Start Match loads GameIsland both here and on the peer.
            Do("wait 0.1", "click Start Match Button", "wait 0.1");
            Assert.Equal("GameIsland", SceneManager.GetActiveScene().name);
            Assert.Equal("GameIsland", ben.LoadedScene);
        }

        [Fact]
        public void J34_IslandGeneratesNineLevelsFromItsSeedAndSendsTheSeed()
        {
            Start("GameIsland");
            // A local function, so each call reads the initializer's children as they are at that
            // moment; the generated levels are those direct children.
            string[] Levels() => HostApp.Find<GameInitializer>("Game Initializer").transform.Cast<Transform>().Select(t => t.name).ToArray();
            Transform island = HostApp.Find<GameInitializer>("Game Initializer").transform;
            string[] offline = Levels();
            // Nine distinct levels sit in a 3 by 3 grid 400 units apart, from -410 to 390 on both
            // x and z, under an island at (-10, 0, -10). The expected sequence runs x in the outer
            // loop and z in the inner one.
            Assert.Equal(9, offline.Distinct().Count());
            Assert.Equal(new Vector3(-10f, 0f, -10f), island.position);
            Assert.Equal(new[] { -410f, -10f, 390f }.SelectMany(x => new[] { -410f, -10f, 390f }.Select(z => new Vector3(x, 0f, z))),
                island.Cast<Transform>().Select(t => t.position));
            Transform level = island.GetChild(0);
            Assert.Equal((9, "Environment"), (level.gameObject.layer, level.tag));
            Assert.Equal((9, "Environment"), (level.Find("Ground").gameObject.layer, level.Find("Ground").tag));
            Assert.Equal((0, "Wand"), (level.Find("Wand Spot").gameObject.layer, level.Find("Wand Spot").tag));
            Assert.Equal((10, "Untagged"), (level.Find("Editor Marker").gameObject.layer, level.Find("Editor Marker").tag));

            // In a room the island is generated again from the seed kept from before: the same levels.
            Join("SEED123");
            // Starting the match reloads the island, which rebuilds from the kept seed and so
            // gives the same names in the same order.
            Do("click Start Match Button", "wait 0.1");
            Assert.Equal(offline, Levels());
            GameInitializer initializer = HostApp.Find<GameInitializer>("Game Initializer");
            Peer ann = Peer.Join("Ann");
            // SendRandomSeed with a peer present adds a second generation under the same
            // initializer, 9 plus 9 making 18 children, and stores 4242 for GetOldRandomSeed. A
            // peer that joins afterwards still receives SetRandomSeed with 4242, as does the
            // earlier one.
            initializer.SendRandomSeed(4242);
            Assert.Equal(18, Levels().Length);
            Assert.Equal(4242, GameInitializer.GetOldRandomSeed());
            Peer ben = Peer.Join("Ben");
            foreach (Peer peer in new[] { ann, ben }) Assert.Contains(peer.Received, r => r.Method == "SetRandomSeed" && (int)r.Args[0] == 4242);

            // Without a wand nothing is generated.
            GameObject bare = new GameObject("Bare Island");
            // The object stays inactive while the component and its generator are set up, so the
            // component's startup runs only at SetActive(true). The levels are copied but no wand
            // is given, so it logs the wand error and adds no children.
            bare.SetActive(false);
            GameInitializer lacking = bare.AddComponent<GameInitializer>();
            lacking.generator = new Generator();
            lacking.generator.levels.AddRange(initializer.generator.levels);
            bare.SetActive(true);
            Assert.Contains(m_log, l => l.StartsWith("Error: You need at least one (1) wand"));
            Assert.Equal(0, bare.transform.childCount);
        }

        [Fact]
        public void J35_OldKartRacesALapAndFinishes()
        {
            Start(null);
            // Registers an account so the statistics and user data read at the end have a player.
            // bestTime is static and is zeroed so a value left by another test cannot carry over.
            Answer<RegisterPlayFabUserResult>((ok, fail) => PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest
                { Username = "oldracer", Email = "old@racer.example", Password = "secret12" }, ok, fail));
            KartController.bestTime = 0f;
            Join("OLDKART");
            // Starting the match spawns a locally owned kart on the island. body is the
            // rigidbody's transform, which is what actually moves.
            Do("click Start Match Button", "wait 0.5");
            KartController kart = HostApp.Find<KartController>("Kart");
            Assert.True(kart.photonView.IsMine);
            Transform body = kart.rb.transform;
            Vector3 start = body.position;

            // The countdown holds the kart until GO.
            Assert.True(Active("Ready?") && !kart.startRace);
            // W is held from the start, yet after 3 seconds the body has not moved. After 5.6
            // seconds GO shows and startRace is set.
            Do("hold W", "wait 3");
            Assert.True(Active("3") && body.position == start);
            Do("wait 2.6");
            Assert.True(Active("GO!") && kart.startRace);

            // Driving: forward along the start piece, then left.
            Do("wait 1");
            // One second of driving moves x up by more than 3 while z drifts less than 0.5.
            // Holding A for half a second lowers the yaw by more than 10 degrees.
            Assert.True(body.position.x > start.x + 3f && Mathf.Abs(body.position.z - start.z) < 0.5f);
            float heading = kart.transform.eulerAngles.y;
            Do("hold A", "wait 0.5", "release A");
            Assert.True(kart.transform.eulerAngles.y < heading - 10f);

            // Reset: back above the last piece reached, and held still for half a second.
            Do("key R", "wait 0.1");
            // Reset places the body 1.13 above lastTarget and zeroes acceleration; half a second
            // later acceleration is back to 30.
            Assert.Equal(kart.lastTarget.position + Vector3.up * 1.13f, body.position);
            Assert.Equal(0f, kart.acceleration);
            Do("wait 0.5");
            Assert.Equal(30f, kart.acceleration);

            // A drift held long enough reaches a spark tier; letting go boosts past the normal speed.
            Do("hold A", "hold Space", "wait 1.5");
            // After 1.5 s of drift the mode is at least 2, and c equals turboColors at driftMode -
            // 1, so mode 2 uses index 1. Releasing ends the drift, resets the mode to 0 and leaves
            // currentSpeed above 50.
            Assert.True(kart.drifting && kart.driftMode >= 2 && kart.c == kart.turboColors[kart.driftMode - 1]);
            Do("release Space", "release A");
            Assert.True(!kart.drifting && kart.driftMode == 0 && kart.currentSpeed > 50f);
            Do("release W", "wait 1");
            // After a boost R resets again.
            Do("key R", "wait 0.1");
            Assert.Equal(kart.lastTarget.position + Vector3.up * 1.13f, body.position);
            Do("wait 0.5");

            // A lap by track pieces: each piece of the chain is a checkpoint, and back on the start piece the lap counts,
            // also where the rays meet a collider on a piece's child (a kerb); going back a piece counts nothing.
            foreach (string piece in new[] { "Track North", "Start Finish" })
            {
                GameObject kerb = new GameObject("Kerb", typeof(BoxCollider)) { layer = OlderFlow.Track };
                kerb.transform.SetParent(GameObject.Find(piece).transform, false);
                kerb.GetComponent<BoxCollider>().size = new Vector3(26f, 1.2f, 48f);
            }
            // With totalLaps at 1, the visits East, North, West, North end at checkpoint 3 with
            // lastTarget West, and the second North, a step back, changes nothing. Landing on
            // Start Finish then raises lapCount from 1 to 2, which finishes the race.
            kart.totalLaps = 1;
            foreach (string piece in new[] { "Track East", "Track North", "Track West", "Track North" })
            {
                // Velocity is cleared and the body placed 1 above each piece's origin, then a
                // tenth of a second passes while it sits there.
                kart.rb.velocity = Vector3.zero;
                body.position = GameObject.Find(piece).transform.position + Vector3.up;
                Do("wait 0.1");
            }
            Assert.Equal((3, 1, "Track West"), (kart.currentCheckpoint, kart.lapCount, kart.lastTarget.name));
            kart.rb.velocity = Vector3.zero;
            body.position = GameObject.Find("Start Finish").transform.position + Vector3.up;
            Do("wait 0.1");
            Assert.Equal(2, kart.lapCount);
            Assert.DoesNotContain(m_log, l => l.StartsWith("Exception"));
            // Finishing fills the last and best lap texts, shows the play again button, and puts
            // Finish! in the final lap label.
            Assert.StartsWith("Last Lap Time:", HostApp.Find<TMP_Text>("Last Lap").text);
            Assert.StartsWith("Best Lap Time:", HostApp.Find<TMP_Text>("Best Lap").text);
            Assert.True(kart.complete && Active("Play Again Button"));
            Assert.Equal("Finish!", HostApp.Find<TMP_Text>("Final Lap!").text);

            Do("wait 0.5");
            // Half a second later the account holds one race and one first-place win.
            // GameIsland_bestLapTime, parsed with the invariant culture, matches the static
            // bestTime to 3 places.
            Dictionary<string, int> stats = Answer<GetPlayerStatisticsResult>((ok, fail) => PlayFabClientAPI.GetPlayerStatistics(
                new GetPlayerStatisticsRequest(), ok, fail)).Statistics.ToDictionary(s => s.StatisticName, s => s.Value);
            Assert.Equal(1, stats["Total Races"]);
            Assert.Equal(1, stats["1st Place Wins"]);
            Dictionary<string, UserDataRecord> data = Answer<GetUserDataResult>((ok, fail) => PlayFabClientAPI.GetUserData(new GetUserDataRequest(), ok, fail)).Data;
            Assert.Equal(KartController.bestTime, float.Parse(data["GameIsland_bestLapTime"].Value, System.Globalization.CultureInfo.InvariantCulture), 3);
        }

        [Fact]
        public void J35_OldKartWaitsForItsSceneAndKeepsNoTimeInTheLobby()
        {
            // A kart whose scene has no follow camera yet waits for one, a frame at a time.
            Start("GameIsland");
            GameObject camera = HostApp.Find<CameraControllerV2>("Main Camera").gameObject;
            // The camera is disabled before a player is instantiated, so the new kart has to wait.
            // The Task's 20 second limit fails the test if that wait blocks the step instead of
            // yielding once per frame.
            camera.SetActive(false);
            KartController late = Object.Instantiate(OlderFlow.Player).GetComponentInChildren<KartController>();
            Assert.True(System.Threading.Tasks.Task.Run(() => Do("wait 0.1")).Wait(20000));
            // The lap text stays empty until the camera is back, then reads Lap 1/3.
            Assert.Equal("", late.lapCountText.text);
            camera.SetActive(true);
            Do("wait 0.1");
            Assert.Equal("Lap 1/3", late.lapCountText.text);

            // In the lobby scene the kart starts at once, and no lap time or lap count runs.
            Engine.RegisterScene("Assets/Test Scenes/RKR - Esports Lobby.unity", OlderFlow.BuildIsland);
            // The scene is loaded by build index as the last entry of the build list, built by the
            // same island builder. There the kart has startRace set at once, with raceTime 0 and
            // an empty lap text.
            SceneManager.LoadScene(SceneManager.sceneCountInBuildSettings - 1);
            Do("wait 0.5");
            KartController kart = HostApp.Find<KartController>("Kart");
            Assert.True(kart.startRace && kart.raceTime == 0f && kart.lapCountText.text == "");
        }

        [Fact]
        public void J35_RacerScriptItemsAndTheRocketKart()
        {
            Start("GameIsland");
            RacerScript racer = HostApp.Find<RacerScript>("Kart");
            // Items 0 and then 1 enable the rocket and the fake item together, but not the boost.
            racer.SetActiveItem(0);
            racer.SetActiveItem(1);
            Assert.True(racer.rocket.enabled && racer.fakeItem.enabled && !racer.boost.enabled);
            Vector3 from = racer.rocket.transform.position;
            Do("wait 0.5");
            // Within half a second the rocket covers more than 20 units, while the fake item
            // settles at height 2, that is 0.5 plus 1.5.
            Assert.True(Vector3.Distance(from, racer.rocket.transform.position) > 20f);
            Assert.Equal(0.5f + 1.5f, racer.fakeItem.transform.position.y, 3);
            // Item 2 raises acceleration to 220, and 3 seconds later the boost is off at 120. Item
            // -1 disables all three and leaves the rocket frozen where it was.
            racer.SetActiveItem(2);
            Do("wait 0.1");
            Assert.True(racer.boost.enabled && racer.kart.acceleration == 220f);
            Do("wait 3");
            Assert.True(!racer.boost.enabled && racer.kart.acceleration == 120f);
            racer.SetActiveItem(-1);
            Vector3 held = racer.rocket.transform.position;
            Do("wait 0.2");
            Assert.True(!racer.rocket.enabled && !racer.fakeItem.enabled && !racer.boost.enabled && racer.rocket.transform.position == held);
            // Turning the rocket back on and waiting 5 seconds destroys it; Unity's bool
            // conversion is false for a destroyed object.
            racer.SetActiveItem(0);
            Do("wait 5");
            Assert.False(racer.rocket);

            // The rocket kart drives forward while the mouse button is held and turns with Horizontal.
            RocketKartController rocketKart = HostApp.Find<RocketKartController>("Rocket Kart");
            Vector3 at = rocketKart.transform.position;
            Do("hold Mouse0", "wait 1");
            Assert.Equal(0.5f, rocketKart.currentVelocity, 1);
            // Speed is per second: ramping from 0 to 0.5 over one second covers a quarter unit.
            Assert.InRange(rocketKart.transform.position.z - at.z, 0.2f, 0.3f);
            // Turning with D while driving, then releasing both keys: 3 seconds later curDir is
            // above 10, velocity is 0, and the height is still 0.5.
            Do("hold D", "wait 0.5", "release Mouse0", "release D", "wait 3");
            Assert.True(rocketKart.curDir > 10f && rocketKart.currentVelocity == 0f);
            Assert.Equal(0.5f, rocketKart.transform.position.y, 3);
        }

        [Fact]
        public void J36_TrackToolsRunInTheEditorPass()
        {
            // Captured by the builder lambda and assigned only when the scene loads, so it has a
            // value only after ToolScene returns.
            TrackManagerScript manager = null;
            ToolScene(track =>
            {
                manager = Make.Inactive(Make.Obj("Track Manager", null)).AddComponent<TrackManagerScript>();
                for (int i = 1; i <= 2; i++)
                {
                    ModularTrack piece = Make.Obj("Piece " + i, track).AddComponent<ModularTrack>();
                    piece.track = new TrackPiece { mainObject = piece.transform, pivotObject = Make.Obj("Pivot", piece.transform).transform };
                    Make.Obj("Icon", piece.transform);
                }
                OlderFlow.AddTrackTools(track);
            });
            // The manager's private colours are read by reflection. Even with m_setAllTrackColors
            // off, both kerbs and the adaptive track get ColorChangerMat in every slot, with the
            // primary colour in slot 0 and the secondary in slot 1 through property blocks.
            Color primary = (Color)Make.Get(manager, "m_trackPrimaryColor"), secondary = (Color)Make.Get(manager, "m_trackSecondaryColor");
            Assert.False((bool)Make.Get(manager, "m_setAllTrackColors"));
            foreach (string name in new[] { "Piece 1/Kerb", "Piece 2/Kerb", "Adaptive Track" })
            {
                MeshRenderer r = GameObject.Find(name).GetComponent<MeshRenderer>();
                Assert.All(r.sharedMaterials, m => Assert.Equal("ColorChangerMat", m.name));
                Assert.Equal(new[] { primary, secondary }, new[] { 0, 1 }.Select(i => { MaterialPropertyBlock b = new MaterialPropertyBlock(); r.GetPropertyBlock(b, i); return b.GetColor("_Color"); }));
            }
            // A material slot added after the colours were taken gets its own colour on the next pass.
            MeshRenderer kerb = GameObject.Find("Piece 1/Kerb").GetComponent<MeshRenderer>();
            // Appending a blue Stripe material and sending OnValidate extends objectColors with
            // blue while keeping the first two colours.
            kerb.sharedMaterials = kerb.sharedMaterials.Append(new Material((Shader)null) { name = "Stripe", color = Color.blue }).ToArray();
            Engine.Send(kerb.GetComponent<ColorChanger>(), "OnValidate");
            Assert.Equal(new[] { primary, secondary, Color.blue }, kerb.GetComponent<ColorChanger>().objectColors);
            // Each pivot becomes a trigger Checkpoint scaled 26 by 1 by 1 and hidden in the
            // hierarchy, as is each icon, while the kerb stays visible.
            Transform pivot = GameObject.Find("Piece 1/Pivot").transform;
            Assert.True(pivot.GetComponent<BoxCollider>().isTrigger && pivot.GetComponent<Checkpoint>());
            Assert.Equal(new Vector3(26f, 1f, 1f), pivot.localScale);
            Assert.Equal(HideFlags.HideInHierarchy, pivot.hideFlags);
            Assert.Equal(HideFlags.HideInHierarchy, GameObject.Find("Piece 2/Icon").transform.hideFlags);
            Assert.Equal(HideFlags.None, GameObject.Find("Piece 2/Kerb").transform.hideFlags);

            // The import object is a trigger that collects red and yellow. Each part is turned 270
            // degrees on x, has a MeshCollider, uses the shared material and is hidden.
            Tinkercad import = HostApp.Find<Tinkercad>("Tinkercad Import");
            Assert.True(import.GetComponent<BoxCollider>().isTrigger);
            Assert.Equal(new[] { Color.red, Color.yellow }, import.totalColors);
            foreach (Transform part in import.transform)
            {
                Assert.Equal(new Vector3(270f, 0f, 0f), part.localEulerAngles);
                Assert.True(part.GetComponent<MeshCollider>() && part.GetComponent<MeshRenderer>().sharedMaterial.name == "ColorChangerMat");
                Assert.Equal(HideFlags.HideInHierarchy, part.hideFlags);
            }
            // The track tools' hider hides its children outside the launcher scenes.
            Assert.Equal(HideFlags.HideInHierarchy, import.transform.hideFlags);
        }

        [Fact]
        public void J37_PathFollowersPlacerAndSpawner()
        {
            // The generated loop is longer than 140 and starts at (-20, 1, -20).
            ToolScene(OlderFlow.AddPathTools);
            VertexPath loop = HostApp.Find<PathCreator>("Generated Path").path;
            Assert.True(loop.length > 140f);
            Assert.Equal(new Vector3(-20f, 1f, -20f), loop.GetPointAtDistance(0f));

            // A follower on the placer's open path, looping, goes one and a quarter lengths.
            PathCreator open = HostApp.Find<PathCreator>("Placed Path");
            float length = open.path.length;
            PathFollower follower = new GameObject("Follower").AddComponent<PathFollower>();
            (follower.pathCreator, follower.endOfPathInstruction, follower.speed) = (open, EndOfPathInstruction.Loop, length);
            // The speed equals the path length, so 1.25 seconds covers 1.25 lengths. Looping wraps
            // that to a quarter of the length from the start.
            Do("wait 1.25");
            Assert.Equal(open.path.GetPointAtDistance(0.25f * length), follower.transform.position);
            Assert.InRange(loop.GetClosestDistanceAlongPath(HostApp.Find<PathFollower>("Path Follower").transform.position), 6.2f, 6.5f);

            // The placer's copies, spacing apart from the start to below the length.
            Transform markers = GameObject.Find("Markers").transform;
            // One marker per unit of distance, rounded up: a path of length 10.3 gives 11 markers,
            // at distances 0 to 10.
            Assert.Equal(Mathf.CeilToInt(length), markers.childCount);
            for (int i = 0; i < markers.childCount; i++) Assert.Equal(open.path.GetPointAtDistance(i), markers.GetChild(i).position);

            // Each spawned follower subscribed to its own path: a new path moves it to the nearest point.
            PathFollower spawned = All<PathFollower>().First(f => f.name.StartsWith("Spawned Follower"));
            Assert.StartsWith("Spawned Path", spawned.pathCreator.name);
            Vector3 before = spawned.transform.position;
            // The array values only fix the count of three transforms. The points are placed at x
            // = 2, 0, -2, with the middle one at z = 2. Assigning a new bezierPath must move the
            // follower to the nearest point, within 0.5 of where it was.
            Transform[] reversed = new[] { 2f, 0f, -2f }.Select(x => new GameObject("Point").transform).ToArray();
            for (int i = 0; i < 3; i++) reversed[i].position = new Vector3(2f - 2f * i, 0f, i == 1 ? 2f : 0f);
            spawned.pathCreator.bezierPath = new BezierPath(reversed, false, PathSpace.xyz);
            Do("wait 0.02");
            Assert.True(Vector3.Distance(before, spawned.transform.position) < 0.5f);
        }

        [Fact]
        public void J38_PhotonDebuggerCountsMessagesPerSecond()
        {
            Start(null);
            // With both flags on, each named increment logs its name as an error at once, and once
            // per second the total is logged. Three named increments plus one unnamed give 4, and
            // the next second reports 0, so the count restarts each second.
            PhotonDebugger debugger = new GameObject("Debugger").AddComponent<PhotonDebugger>();
            (debugger.enableDebug, debugger.enableDebugName) = (true, true);
            Do("wait 0.1");
            for (int i = 0; i < 3; i++) PhotonDebugger.IncrementNumberOfMessages("seed");
            PhotonDebugger.IncrementNumberOfMessages();
            Do("wait 1");
            Assert.Equal(3, m_log.Count(l => l == "Error: seed"));
            Assert.Contains("Error: Messages sent this second: 4", m_log);
            Do("wait 1");
            Assert.Contains("Error: Messages sent this second: 0", m_log.Skip(m_log.IndexOf("Error: Messages sent this second: 4")));
        }

        [Fact]
        public void J38_InputStateTracksPressHoldAndRelease()
        {
            Start(null);
            // UpdateInputTime advances by the given delta. The first 0.1 while held sets
            // JustPressed; the second clears it and brings HeldFor to 0.2. After release, one
            // update sets JustReleased and zeroes HeldFor, and the next clears JustReleased.
            InputState space = new InputState(KeyCode.Space);
            Do("hold Space");
            space.UpdateInputTime(0.1f);
            Assert.True(space.JustPressed && space.IsDown);
            space.UpdateInputTime(0.1f);
            Assert.Equal((false, 0.2f), (space.JustPressed, space.HeldFor));
            Do("release Space");
            space.UpdateInputTime(0.1f);
            Assert.Equal((true, 0f), (space.JustReleased, space.HeldFor));
            space.UpdateInputTime(0.1f);
            Assert.False(space.JustReleased);
        }

        [Fact]
        public void J38_MotionHelpersTurnPulseAndFade()
        {
            Start(null);
            // After one second, rotate has turned 5 degrees about y and spin 30 about x. Pulse's
            // expected scale and z angle are computed from Time.time when the assertion runs.
            Rotate rotate = new GameObject("Rotate").AddComponent<Rotate>();
            Spin spin = new GameObject("Spin").AddComponent<Spin>();
            (spin.XRotation, spin.ZRotation) = (30f, 0f);
            Pulse pulse = new GameObject("Pulse").AddComponent<Pulse>();
            Make.Set(pulse, "m_pulseFactor", 0.2f);
            Make.Set(pulse, "m_pulseFrequency", 1f);
            Make.Set(pulse, "m_rotateFactor", 10f);
            Make.Set(pulse, "m_rotateFrequency", 2f);
            GameObject faded = Make.UI("Faded", null, typeof(Image));
            faded.SetActive(false);
            // Added while inactive, so image, fadeOutTime and waitTime are set before it starts.
            // At one second, half a second into a one-second fade, alpha is near 0.5. By 1.6 s it
            // is 0 and the object is deactivated.
            DisappearingImage fade = faded.AddComponent<DisappearingImage>();
            (fade.image, fade.fadeOutTime, fade.waitTime) = (faded.GetComponent<Image>(), 1f, 0.5f);
            faded.SetActive(true);

            Do("wait 1");
            Assert.Equal(5f, rotate.transform.eulerAngles.y, 1);
            Assert.Equal(30f, spin.transform.eulerAngles.x, 1);
            Assert.Equal(Vector3.one * (1f + (0.5f + Mathf.Sin(Time.time)) * 0.2f), pulse.transform.localScale);
            Assert.Equal((0.5f + Mathf.Sin(Time.time * 2f)) * 10f, pulse.transform.localEulerAngles.z, 2);
            Assert.InRange(fade.image.color.a, 0.4f, 0.6f);
            // With canRot false, the rotation stays at 5 degrees through the next 0.6 seconds.
            rotate.canRot = false;
            Do("wait 0.6");
            Assert.Equal(5f, rotate.transform.eulerAngles.y, 1);
            Assert.False(faded.activeSelf);
            Assert.Equal(0f, fade.image.color.a);
        }

        [Fact]
        public void J38_DebugChannelRaisesEachForm()
        {
            Start(null);
            // Nothing is logged until m_enableDebugMessages is set, so off never appears. A single
            // message ends with a newline and space, and each array item ends with a newline. A
            // source is bold and coloured with the channel colour in hex; an object source shows
            // its type name. OverrideRaise uses the colour it is given, and with no colour there
            // is no colour tag.
            DebugChannelSO channel = ScriptableObject.CreateInstance<DebugChannelSO>();
            channel.Raise("off");
            Make.Set(channel, "m_enableDebugMessages", true);
            Make.Set(channel, "m_channelDisplayColor", Color.red);
            channel.Raise("plain", DebugChannelSO.Severity.Warning);
            channel.Raise(new[] { "a", "b" }, DebugChannelSO.Severity.Error);
            channel.Raise("Source", "said");
            channel.Raise("Source", new[] { "c", "d" });
            channel.Raise(channel, "from object");
            channel.Raise(channel, new[] { "e" }, DebugChannelSO.Severity.Warning);
            DebugChannelSO.OverrideRaise("Over", "ride", Color.green, DebugChannelSO.Severity.Error);
            DebugChannelSO.OverrideRaise(channel, new[] { "f" });
            Assert.Equal(new[]
            {
                "Warning: plain\n ", "Error: a\nb\n", "Log: <b>[<color=#FF0000FF>Source</color>]</b> said\n ",
                "Log: <b>[<color=#FF0000FF>Source</color>]</b> c\nd\n", "Log: <b>[<color=#FF0000FF>DebugChannelSO</color>]</b> from object\n ",
                "Warning: <b>[<color=#FF0000FF>DebugChannelSO</color>]</b> e\n", "Error: <b>[<color=#00FF00FF>Over</color>]</b> ride\n ",
                "Log: <b>[DebugChannelSO]</b> f\n",
            }, m_log);
        }
    }
}

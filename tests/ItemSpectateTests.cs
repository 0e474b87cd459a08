using System.Collections.Generic;
using System.Linq;
using Host;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Tests
{
    public class ItemSpectateTests : HostRun
    {
        private static RacerCore Me => RacerCore.LocalRacer;

        /// <summary>Connected, in a room of its own as Ann, racer or spectator, as GameLauncher leaves a player.</summary>
        private void Online(bool spectator)
        {
            Boot();
            PhotonNetwork.ConnectUsingSettings();
            Do("wait 0.1");
            PhotonNetwork.CreateRoom("ITEMS_Esports");
            Do("wait 0.1");
            PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "IsSpectator", spectator }, { "DisplayName", "Ann" } });
        }

        /// <summary>The peer's racer at its spot, as its own TrackManagerScript makes it.</summary>
        private static RacerCore RacerOf(Peer peer)
        {
            Transform spot = GameObject.Find("Racer Spots").transform.GetChild(peer.Player.ActorNumber - 1);
            return peer.Instantiate("New Racer", spot.position, GameObject.FindGameObjectWithTag("StartFinish").transform.rotation).GetComponent<RacerCore>();
        }

        private void Place(Vector3 position)
        {
            Me.RigidBD.velocity = Vector3.zero;
            Me.transform.position = new Vector3(position.x, 0.6f, position.z);
            Do("wait 0.1");
        }

        private static ItemBoxScript Box(int piece, int across)
        {
            return GameObject.Find("Track Piece " + piece).GetComponentsInChildren<ItemBoxScript>()[across + 1];
        }

        private static ItemSO Held => (ItemSO)Make.Get(Me.Items, "m_currentItem");

        private static bool Spinning(RacerCore racer) { return (bool)Make.Get(racer.Animator, "m_spinning"); }

        private static bool Visible(ItemBoxScript box) { return box.GetComponent<MeshRenderer>().enabled && box.GetComponent<Collider>().enabled; }

        /// <summary>Rolls the one item given (drawn from among any empty entries) at a box, then fires it.</summary>
        private void RollAndFire(ItemSO item, ItemBoxScript box, params ItemSO[] empty)
        {
            Make.Set(Me.Items, "m_availableItems", empty.Append(item).ToArray());
            Place(box.transform.position);
            Do("wait 3.8");
            Assert.Equal(item, Held);
            Do("key LeftShift");
        }

        private static ForwardRocketScript Rocket => Object.FindObjectOfType<ForwardRocketScript>();

        private static int Explosions => Object.FindObjectsOfType<Explosion>().Length;

        [Fact]
        public void J29_BoxesRollItemsThatChargeFireDropAndSpin()
        {
            Online(false);
            Peer bob = Peer.Join("Bob");
            PhotonNetwork.LoadLevel("Canyon Loop");
            Do("wait 0.1");
            RacerCore bobRacer = RacerOf(bob);
            Do("wait 6.5");
            // The lap clock runs from GO, not from the track's load.
            Assert.StartsWith("Current Lap Time:\n00:00:", HostApp.Find<TMP_Text>("CurrentLapTime").text);
            Image equipped = HostApp.Find<Image>("Item Equipped");
            Transform bar = HostApp.Find<ItemChargeDisplay>("Item Charge Bar").transform;
            // A widget whose icon is a child Image given in the inspector.
            GameObject widget = Make.UI("Icon Widget", equipped.transform.parent);
            Image icon = Make.UI("Icon", widget.transform, typeof(Image)).GetComponent<Image>();
            Make.Set(widget.AddComponent<ItemEquippedDisplay>(), "m_itemImage", icon);

            // A box: the roll cycles through the items on show and fills the bar; the box hides for 10 s, and Bob hears of it.
            ItemBoxScript first = Box(1, -1);
            Place(first.transform.position);
            HashSet<Sprite> shown = new HashSet<Sprite>();
            for (int frame = 0; frame < 90; frame++)
            {
                Do("wait 0.016");
                shown.Add(equipped.sprite);
            }
            Assert.True(shown.SetEquals(Items.Available.Select(i => i.ItemDisplaySprite)));
            Assert.InRange(bar.localScale.x, 0.3f, 0.7f);
            Do("wait 2.2");
            Assert.Equal(1f, bar.localScale.x);
            Assert.Contains(Held, Items.Available);
            Assert.Equal(Held.ItemDisplaySprite, equipped.sprite);
            Assert.Equal(Held.ItemDisplaySprite, icon.sprite);
            Assert.False(Visible(first));
            Assert.Contains(bob.Received, r => r.Method == "ActivateItemBox" && r.ViewID == first.photonView.ViewID);

            // Firing uses it up. Elsewhere meanwhile, the supplemental charge fills the motor.
            Do("key LeftShift");
            Assert.Null(Held);
            Assert.Equal("No Item", equipped.sprite.name);
            float charge = Me.Motor.RawCharge.x;
            RollAndFire(Items.Available[0], Box(7, 0));
            Do("wait 1");
            Assert.True(Me.Motor.RawCharge.x > charge + 0.9f);
            Do("wait 0.9");
            Assert.False(Visible(first));
            Do("wait 0.6");
            Assert.True(Visible(first));

            // A rocket spares its owner at launch, runs along the track, turns at the far wall, and spins its owner out on the
            // way back: slowed, and told to Bob.
            RollAndFire(Items.Available[1], Box(10, -1));
            float launchedAt = Me.transform.position.z;
            Do("wait 0.3");
            Assert.False(Spinning(Me));
            Assert.True(Rocket.transform.position.z > launchedAt + 10f);
            Assert.Equal(1f, Rocket.transform.position.y, 2);
            Do("wait 1.7");
            Assert.True(Rocket.transform.forward.z < -0.9f);
            Do("wait 1.5");
            Assert.True(Spinning(Me));
            Assert.Equal((10f, 5f), (Me.Motor.Acceleration, Me.RigidBD.drag));
            Assert.Null(Rocket);
            Assert.Equal(1, Explosions);
            Assert.Contains(bob.Received, r => r.Method == "ReportSpin" && r.ViewID == Me.photonView.ViewID);

            // Speed and drag come back with the next roll, a rocket that, out of its way, explodes at the end of its life.
            RollAndFire(Items.Available[1], Box(10, 0));
            Assert.False(Spinning(Me));
            Assert.Equal((40f, 2f), (Me.Motor.Acceleration, Me.RigidBD.drag));
            Assert.Equal(0, Explosions);
            Place(new Vector3(56f, 0f, 20f));
            Do("wait 5");
            Assert.Null(Rocket);
            Assert.Equal(1, Explosions);
            Do("wait 2");
            Assert.Equal(0, Explosions);

            // Bob's fake box does nothing for 0.5 s, then spins out the next racer through it.
            bob.Instantiate("Fake Item Box", new Vector3(60f, 2f, 40f), Quaternion.identity);
            Do("wait 0.1");
            Place(new Vector3(60f, 0f, 40f));
            Assert.False(Spinning(Me));
            Place(new Vector3(60f, 0f, 46f));
            Do("wait 0.5");
            Place(new Vector3(60f, 0f, 40f));
            Assert.True(Spinning(Me));
            Assert.Contains(bob.Received, r => r.Method == "ByebyeRemote");

            // Bob's own spin shows on his racer here.
            Assert.False(Spinning(bobRacer));
            bob.RPC(bobRacer.photonView, "ReportSpin", RpcTarget.Others);
            Do("wait 0.5");
            Assert.True(Spinning(bobRacer));
            Assert.True(Quaternion.Angle(bobRacer.Animator.Kart.localRotation, Quaternion.identity) > 45f);

            // Empty entries in the list are drawn again, also when the draw is logged.
            Make.Set(Me.Items, "m_debugChannel", HostApp.DebugChannel);
            Random.InitState(3);
            RollAndFire(Items.Available[0], Box(13, 1), null, null, null);
        }

        [Fact]
        public void J28_HudWithItsRacerGivenShowsLapTimes()
        {
            Boot();
            Do("scene Canyon Loop", "wait 0.1");
            // The times as a scene holds them with the racer given in the inspector.
            TimeDisplayHandler times = HostApp.Find<TimeDisplayHandler>("Times");
            times.gameObject.SetActive(false);
            Make.Set(times, "m_localPlayer", Me);
            Object.Instantiate(times.gameObject, times.transform.parent).SetActive(true);
            Do("wait 6.5");
            foreach (Checkpoint c in Object.FindObjectsOfType<Checkpoint>()) Me.PassCheckpoint(c);
            Me.CheckLap();
            Do("wait 0.1");
            Assert.StartsWith("Last Lap Time:", HostApp.Find<TMP_Text>("LastLapTime").text);
        }

        [Fact]
        public void J31_SpectatorFollowsRacersByModeAndFromTheLeaderboard()
        {
            Online(true);
            Peer bob = Peer.Join("Bob"), cat = Peer.Join("Cat");
            PhotonNetwork.LoadLevel("Canyon Loop");
            RacerCore bobRacer = null, catRacer = null;
            // Their racers arrive with the track.
            Engine.NextFrame(() => { bobRacer = RacerOf(bob); catRacer = RacerOf(cat); });
            Do("wait 0.5");
            TMP_Text mode = HostApp.Find<TMP_Text>("Mode Text"), name = HostApp.Find<TMP_Text>("Username Text");
            Transform cam = Camera.main.transform;
            Assert.True(Active("Spectator Canvas") && !Active("Gameplay Canvas"));
            Assert.Equal(("Free Mode", "Bob"), (mode.text, name.text));
            Assert.Equal(bobRacer.photonView.ViewID, Object.FindObjectOfType<SpectatorController>().currentSpectatingPlayerViewID);
            Assert.True(Vector3.Angle(cam.forward, bobRacer.transform.position - cam.position) < 1f);

            // Follow mode trails Bob; the right mouse button takes the camera back into free flight and turns it.
            Do("key Tab", "wait 3");
            Assert.Equal("Follow Mode", mode.text);
            Assert.InRange(Vector3.Distance(cam.position, bobRacer.transform.position), 7f, 10f);
            float yaw = cam.eulerAngles.y;
            Do("hold Mouse1", "mouse 4 0");
            Assert.Equal("Free Mode", mode.text);
            Assert.Equal(20f, Mathf.DeltaAngle(yaw, cam.eulerAngles.y), 1);
            Do("release Mouse1");

            // Free flight: W forward at 50 a second, E up, twice as fast with LeftShift.
            Vector3 from = cam.position, forward = cam.forward;
            Do("hold W", "wait 0.5", "release W");
            Assert.InRange(Vector3.Dot(cam.position - from, forward), 20f, 30f);
            from = cam.position;
            Do("hold LeftShift", "hold E", "wait 0.5", "release E", "release LeftShift");
            Assert.InRange(Vector3.Dot(cam.position - from, cam.up), 40f, 60f);

            // Cinema mode flies by force and drifts on.
            Rigidbody body = cam.GetComponent<Rigidbody>();
            Do("key LeftControl", "hold W", "wait 0.5", "release W", "wait 0.1");
            Assert.Equal("Cinema Mode", mode.text);
            Assert.True(!body.isKinematic && body.velocity.magnitude > 1f);
            Do("key LeftControl");
            Assert.Equal("Free Mode", mode.text);
            Assert.True(body.isKinematic);
            // Tab from cinema mode to follow mode leaves physics too.
            Do("key LeftControl", "hold W", "wait 0.5", "release W", "key Tab");
            Assert.Equal("Follow Mode", mode.text);
            Assert.True(body.isKinematic);
            Do("key Tab");

            // A row per racer, moving to its place; a click follows that racer.
            LeaderboardButton[] rows = Object.FindObjectsOfType<LeaderboardButton>();
            LeaderboardButton Row(string racer) => rows.Single(r => r.GetComponentsInChildren<TMP_Text>()[0].text == racer);
            string Place(string racer) => Row(racer).GetComponentsInChildren<TMP_Text>()[1].text;
            Assert.Equal(2, rows.Length);
            cat.RPC(catRacer.photonView, "IncreaseCheckpoint", RpcTarget.Others);
            Do("wait 1");
            Assert.Equal(("1", "2"), (Place("Cat"), Place("Bob")));
            Assert.Equal(303f, Row("Cat").transform.position.y, 1);
            Assert.Equal(275f, Row("Bob").transform.position.y, 1);
            Row("Cat").GetComponent<Button>().onClick.Invoke();
            Do("wait 0.1");
            Assert.Equal("Cat", name.text);
            Assert.True(Vector3.Angle(cam.forward, catRacer.transform.position - cam.position) < 1f);

            // Bob finishes: his row stays put though he passes more checkpoints than Cat.
            bob.RPC(bobRacer.photonView, "RacerComplete", RpcTarget.Others, bobRacer.photonView.ViewID);
            bob.RPC(bobRacer.photonView, "IncreaseCheckpoint", RpcTarget.Others);
            bob.RPC(bobRacer.photonView, "IncreaseCheckpoint", RpcTarget.Others);
            Do("wait 1");
            Assert.Equal(("1", "2"), (Place("Cat"), Place("Bob")));
            Assert.Equal(275f, Row("Bob").transform.position.y, 1);
        }
    }
}

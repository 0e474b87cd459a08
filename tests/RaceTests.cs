/*
 * Runs the racing game through a host harness and checks the player-facing behaviour: spawning,
 * the countdown, driving, laps, the HUD, the camera, pausing and saved customisation. Each test
 * boots, loads a scene by command and then advances game time only through Do's waits, key presses
 * and clicks. After each step it checks scene objects, the local racer's state, HUD text, PlayFab
 * user data or PlayerPrefs. Race, Place, PassCheckpoints and CrossStartLine build on each other:
 * the last two move the racer with Place, and Place leans on the wait it runs for physics and
 * triggers to react.
 */
using System.Linq;
using Host;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

namespace Tests
{
    public class RaceTests : HostRun
    {
        /// <summary>
        /// Read on every use, so after a scene load it gives the racer of the new scene rather than
        /// one kept from before.
        /// </summary>
        private static RacerCore Racer => RacerCore.LocalRacer;

        /// <summary>
        /// GameObject.Find returns only active objects, so this is false both for a missing object
        /// and for a hidden one.
        /// </summary>
        private static bool Shown(string name) { return GameObject.Find(name) != null; }

        private static string Text(string name) { return HostApp.Find<TMP_Text>(name).text; }

        /// <summary>Loads a track offline and waits for GO.</summary>
        private void Race(string track = "Canyon Loop", bool toGo = true)
        {
            Boot();
            // The short wait gives the loaded scene a frame or so to start before anything is
            // checked.
            Do("scene " + track, "wait 0.1");
            // 6.5 seconds covers the countdown that J24 traces: Ready, then 3 at about 3.5 s, 2
            // and 1 a second apart, and GO at about 6.6 s after the load.
            if (toGo) Do("wait 6.5");
        }

        /// <summary>Puts the racer on a spot, stopped, facing the track's first side, and runs the physics over it.</summary>
        private void Place(Vector3 position)
        {
            // Clearing the velocity first keeps the racer from carrying its old speed into the new
            // spot; the 0.1 lift starts it just above the given point.
            Racer.RigidBD.velocity = Vector3.zero;
            Racer.transform.position = position + Vector3.up * 0.1f;
            // The wait lets physics and trigger callbacks run at the new position before the
            // caller checks anything.
            Do("wait 0.1");
        }

        private void PassCheckpoints()
        {
            // Each checkpoint is visited once, in whatever order Unity returns them.
            foreach (Checkpoint checkpoint in Object.FindObjectsOfType<Checkpoint>()) Place(checkpoint.transform.position);
        }

        private void CrossStartLine()
        {
            Place(GameObject.FindGameObjectWithTag("StartFinish").transform.position);
            // Moving to a fixed point off the line means the next call reaches the line again from
            // somewhere else.
            Place(new Vector3(0f, 0.5f, -2f));
        }

        [Fact]
        public void J23_OfflineRacerSpawnsAtTheFirstSpot()
        {
            Race(toGo: false);
            Assert.Single(Object.FindObjectsOfType<RacerCore>());
            Assert.True(Racer.IsLocal);
            Vector3 spot = GameObject.Find("Racer Spots").transform.GetChild(0).position;
            // Half a unit of slack allows for the racer settling after it spawns.
            Assert.True(Vector3.Distance(spot, Racer.transform.position) < 0.5f);
            // The racer must face the same way as the start/finish object, within one degree.
            Assert.True(Quaternion.Angle(GameObject.FindGameObjectWithTag("StartFinish").transform.rotation, Racer.transform.rotation) < 1f);
        }

        [Fact]
        public void J24_CountdownShowsInOrderAndReleasesTheKart()
        {
            Race(toGo: false);
            Do("wait 1");
            Assert.True(Shown("Ready Display") && Racer.Controller.Disabled);
            // W is held during the countdown, so the position check below shows the kart is held
            // still while the controls are disabled.
            Do("hold W", "wait 2.5");
            Assert.True(Shown("3 Display") && !Shown("Ready Display"));
            Do("wait 1");
            Assert.True(Shown("2 Display"));
            Do("wait 1");
            Assert.True(Shown("1 Display") && Racer.Controller.Disabled);
            Assert.True(Racer.transform.position.z < -1f);
            Do("wait 1");
            // Either object name is accepted for the GO banner.
            Assert.True(Shown("GO!") || Shown("GO! Display"));
            Assert.False(Racer.Controller.Disabled);
            Do("wait 1.5");
            Assert.False(Shown("GO! Display"));
            Assert.True(Racer.transform.position.z > 0f);
            Assert.StartsWith("Current Lap Time:\n00:02", Text("CurrentLapTime"));
        }

        [Fact]
        public void J25_DrivingSteeringDriftChargeBoostResetAndFall()
        {
            Race();
            Do("hold W", "wait 2");
            Vector3 start = Racer.transform.position;
            // After two seconds of throttle the kart must be more than 5 units forward and still
            // on the ground, riding between 0.3 and 0.8 high.
            Assert.True(start.z > 5f && Racer.Motor.Grounded);
            Assert.InRange(start.y, 0.3f, 0.8f);

            float yaw = Racer.transform.eulerAngles.y;
            Do("hold D", "wait 0.3");
            Assert.True(Racer.transform.eulerAngles.y > yaw + 5f);

            // Pressing Space while D is held starts a right drift that charges RawCharge.x above
            // 0.5 within 1.5 seconds.
            Do("hold Space", "wait 1.5");
            Assert.True(Racer.Controller.Drifting && Racer.Controller.DriftRight && Racer.Controller.Charging);
            Assert.True(Racer.Motor.RawCharge.x > 0.5f);
            Assert.True(Racer.Animator.PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Drift"));
            Do("release D", "release Space", "wait 0.2");
            Assert.False(Racer.Controller.Drifting);
            // The charge left after the drift is kept so the boost can be shown to use it up.
            float charge = Racer.Motor.RawCharge.x;

            Do("hold Space", "hold LeftShift", "wait 0.3");
            Assert.True(Racer.Controller.Boosting);
            Assert.True(Racer.Motor.RawCharge.x < charge);
            Do("release Space", "release LeftShift", "wait 0.1");
            Assert.False(Racer.Controller.Boosting);

            Vector3 valid = Racer.Motor.LastValidPosition;
            // W is released here, so the reset alone has to bring the kart back within 1.5 units
            // of its last valid position.
            Do("release W", "key R");
            Assert.True(Vector3.Distance(Racer.transform.position, valid) < 1.5f);

            // Read before the teleport, so the off-track spot never becomes the position the kart
            // returns to.
            Vector3 lastOnTrack = Racer.Motor.LastValidPosition;
            Racer.transform.position = new Vector3(-40f, 0.5f, 30f);
            Do("wait 2");
            Assert.False(Racer.Motor.Grounded);
            Assert.True(Racer.transform.position.y < 0f);
            // After about 4.5 seconds in all, the fall must end with the kart back within one unit
            // of its last position on the track.
            Do("wait 2.5");
            Assert.True(Vector3.Distance(Racer.transform.position, lastOnTrack) < 1f);

            Do("key Alpha1", "wait 0.1");
            Assert.True(Racer.Animator.PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Wave"));
            Do("wait 2.5");
            Assert.True(Racer.Animator.PlayerAnimator.GetCurrentAnimatorStateInfo(0).IsName("Idle"));

            // A spin that ends with the kart turned off north evens out and gives the kart back.
            Racer.transform.rotation = Quaternion.Euler(0f, 60f, 0f);
            // Hit starts the spin; after four seconds the animator's m_spinning member, read by
            // name, must be false again.
            Racer.Motor.Hit();
            Do("wait 4");
            Assert.False((bool)Make.Get(Racer.Animator, "m_spinning"));
        }

        [Fact]
        public void J26_LapsCountOnlyAfterEveryCheckpointAndTheFinishStoresBestTimes()
        {
            Boot();
            PlayFabSettings.TitleId = "YOUR_TITLE_ID";
            // No callbacks are given, so the registration result is not checked; the wait below
            // gives it time to finish before the data write.
            PlayFabClientAPI.RegisterPlayFabUser(new RegisterPlayFabUserRequest { Username = "racer1", Password = "secret1", RequireBothUsernameAndEmail = false }, null, null);
            // A kept best lap faster than any this race drives.
            Do("wait 0.1");
            PlayFabClientAPI.UpdateUserData(new UpdateUserDataRequest { Data = new System.Collections.Generic.Dictionary<string, string> { { "Canyon Loop_bestLapTime", "1.25" } } }, null, e => Assert.Fail(e.GenerateErrorReport()));
            // The 6.6-second wait matches Race's load plus countdown.
            Do("scene Canyon Loop", "wait 6.6");

            CrossStartLine();
            // Crossing the line at the start does not count a lap.
            Assert.Equal(0, Racer.LapsCompleted);
            PassCheckpoints();
            Assert.Equal(Object.FindObjectsOfType<Checkpoint>().Length, Racer.CheckpointsPassed);
            Do("wait 1");
            CrossStartLine();
            // A crossing after every checkpoint counts one lap, and the HUD shows Lap 2/3, so the
            // race is three laps long.
            Assert.Equal(1, Racer.LapsCompleted);
            Assert.Equal("Lap 2/3", Text("LapCount"));
            Assert.StartsWith("Last Lap Time:", Text("LastLapTime"));
            Assert.StartsWith("Best Lap Time:", Text("BestLapTime"));

            PassCheckpoints();
            CrossStartLine();
            Assert.True(Shown("Final Lap! Display"));
            Do("wait 3.1");
            // The final-lap banner is gone within 3.1 seconds.
            Assert.False(Shown("Final Lap! Display"));

            PassCheckpoints();
            CrossStartLine();
            Assert.True(Racer.RaceCompleted && Racer.Controller.Disabled);
            // At the finish the placement text ends in " s", and the lap timer is hidden.
            Assert.EndsWith(" s", Text("Placement Number"));
            Assert.True(Shown("You Finished In"));
            Assert.False(Shown("CurrentLapTime"));
            Assert.True(Shown("Race Again Button"));

            Do("wait 1");
            GetUserDataResult data = null;
            // The callback fills data, so the wait that follows must be long enough for the
            // response to arrive before data is read.
            PlayFabClientAPI.GetUserData(new GetUserDataRequest(), r => data = r, e => Assert.Fail(e.GenerateErrorReport()));
            Do("wait 0.1");
            // The stored 1.25 best lap stays as it was, while a best race time greater than zero
            // is written; it is parsed with the invariant culture.
            Assert.Equal("1.25", data.Data["Canyon Loop_bestLapTime"].Value);
            Assert.True(float.Parse(data.Data["Canyon Loop_bestRaceTime"].Value, System.Globalization.CultureInfo.InvariantCulture) > 0f);
        }

        [Fact]
        public void J28_HudShowsSpeedChargeAndBoostEffects()
        {
            Race();
            Assert.Equal("EMPTY", Text("Motor Charge Text"));
            Do("hold W", "wait 2");
            // The speed text is the velocity magnitude rounded down, with " MPH" added and no unit
            // conversion.
            Assert.Equal(Mathf.FloorToInt(Racer.RigidBD.velocity.magnitude) + " MPH", Text("Speed Text"));
            Assert.NotEqual("0 MPH", Text("Speed Text"));

            // A left drift held for two seconds builds charge, and the text then shows a
            // whole-number percentage instead of EMPTY.
            Do("hold A", "hold Space", "wait 2", "release A", "release Space", "wait 0.1");
            Assert.Matches("^[0-9]+%$", Text("Motor Charge Text"));

            // First throws if no child carries the BoostThruster tag.
            ParticleSystem boostThruster = Racer.GetComponentsInChildren<Transform>().First(t => t.CompareTag("BoostThruster")).GetComponentInChildren<ParticleSystem>();
            Do("hold Space", "hold LeftShift", "wait 0.3");
            Assert.True(boostThruster.emission.rateOverTime.constant > 0f);
            Assert.True(HostApp.Find<ParticleSystem>("Boost Visual").isPlaying);
            LensDistortion lens = HostApp.Find<PostProcessVolume>("Post Processing").profile.GetSetting<LensDistortion>();
            Assert.True(lens.intensity.value < 0f);
            // The distortion while boosting is kept so the test can show it moving back toward
            // zero once the boost is released.
            float boosted = lens.intensity.value;
            Do("release Space", "release LeftShift", "wait 0.5");
            Assert.False(HostApp.Find<ParticleSystem>("Boost Visual").isPlaying);
            Assert.True(lens.intensity.value > boosted);
            Do("wait 10");
            // After ten more seconds the distortion has settled at exactly zero.
            Assert.Equal(0f, lens.intensity.value);
        }

        [Fact]
        public void J30_CameraFollowsBehindTheRacer()
        {
            Race();
            // A camera placed with no rotation still turns to the racer.
            Camera.main.transform.rotation = Quaternion.identity;
            Do("hold W", "wait 3");
            Transform cam = Camera.main.transform;
            // The expected camera spot is 2 units above the racer and 10 behind it; the check
            // allows 3 units of distance and 30 degrees of heading.
            Vector3 behind = Racer.transform.position + Racer.transform.up * 2f - Racer.transform.forward * 10f;
            Assert.True(Vector3.Distance(cam.position, behind) < 3f);
            Assert.True(Vector3.Angle(cam.forward, Racer.transform.forward) < 30f);

            Do("hold D", "wait 0.9", "release D", "wait 2");
            // Steering right for 0.9 seconds turns the racer to within 45 degrees of +x, and the
            // camera must have turned to follow.
            Assert.True(Vector3.Angle(Racer.transform.forward, Vector3.right) < 45f);
            Assert.True(Vector3.Angle(cam.forward, Racer.transform.forward) < 30f);
        }

        [Fact]
        public void J32_EscapeOpensAndClosesThePauseMenu()
        {
            Race();
            Do("key Escape");
            Assert.True(Shown("Pause Menu") && HostApp.Find<PauseAndQuit>("Pause").paused);
            Do("key Escape");
            Assert.False(Shown("Pause Menu"));
            // Resume closes the menu just as a second Escape does.
            Do("key Escape", "click Resume Button");
            Assert.False(Shown("Pause Menu"));
            Do("key Escape", "click Quit Button");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void J15_SavedLookIsWornInTheNextRace()
        {
            Boot();
            Do("scene Custom Racer Creator", "wait 0.1", "click Hair Right Button", "click Kart Texture Right Button",
                "click Player Texture Left Button", "slide Hair Red Slider 0.8", "slide Kart Green Slider 0.6", "wait 0.1", "click Save Button");
            // Save writes each choice to PlayerPrefs by name; the hair colour channel is stored as
            // a float.
            Assert.Equal("Bob", PlayerPrefs.GetString("HairStyle"));
            Assert.Equal("Plain", PlayerPrefs.GetString("KartTexture"));
            Assert.Equal("Red Suit", PlayerPrefs.GetString("PlayerTexture"));
            Assert.Equal(0.8f, PlayerPrefs.GetFloat("HairColorR"));

            Do("scene Custom Racer Creator", "wait 0.1");
            RacerPreferences prefs = Object.FindObjectOfType<RacerPreferences>();
            // Reloading the creator brings the saved choices back as the indices 0, 1 and 2.
            Assert.Equal((0, 1, 2), (prefs.activeHair, prefs.activeKartText, prefs.activePlayerText));

            Do("scene Harbor Circuit", "wait 0.2");
            Assert.Equal("Bob", Racer.GetComponentInChildren<MeshFilter>().sharedMesh.name);
            // Only the red hair channel and the green kart channel were moved, so the other
            // channels stay at 1 in the race scene.
            Assert.Equal(new Color(0.8f, 1f, 1f), Racer.transform.Find("Kart/Kart Body/Player Socket/Player/Hair").GetComponent<MeshRenderer>().material.color);
            SkinnedMeshRenderer kart = Racer.transform.Find("Kart/Kart Body/Kart Mesh").GetComponent<SkinnedMeshRenderer>();
            Assert.Equal("Plain", kart.materials[0].mainTexture.name);
            // Material slot 3 of the kart mesh carries the kart colour, and slot 0 carries the
            // chosen texture.
            Assert.Equal(new Color(1f, 0.6f, 1f), kart.materials[3].color);
        }
    }
}

/*
 * Drives the local racer's race HUD: running lap time, last and best lap, lap counter, placement,
 * final race time and the race-again button. Timing begins when CountdownDisplay.OnCountdownEnd
 * calls StartTimer. Update then adds the same delta to thisLapTime and raceTime, taken from Photon
 * network time when connected and from Time.deltaTime otherwise. The local RacerCore's lap,
 * placement and race-complete events feed UpdateLap, UpdatePlacement and RaceOver. UpdateLap hands
 * the finished lap to HandleLapDisplay, which records last and best times and resets thisLapTime.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public class TimeDisplayHandler : MonoBehaviour
{
	#region VARIABLES
	public delegate void OnRaceStartedAction();
	public OnRaceStartedAction OnRaceStarted;

	[Header("Persistent Values")]
	[SerializeField] private float startTimer = 3f;
	/// <summary>
	/// Set only by StartTimer; until then Update advances no time.
	/// </summary>
	private bool m_started;
	/// <summary>
	/// While true, Update returns before touching any timer.
	/// </summary>
	private bool m_complete;
	private string m_sceneName;

	[Header("Local Player")]
	[SerializeField] private RacerCore m_localPlayer;
	/// <summary>
	/// True once the local player has been found; HandleLapDisplay records last and best laps only
	/// when it is true.
	/// </summary>
	private bool m_initialized;
	[Header("Track Manager")]
	[SerializeField] private TrackManagerScript m_trackManager;

	[Header("Race Again Button")]
	[SerializeField] private GameObject m_raceAgainButton;

	[Header("Text Displays")]
	[SerializeField] private TextMeshProUGUI currentLapTime;
	[SerializeField] private TextMeshProUGUI lastLapTime;
	[SerializeField] private TextMeshProUGUI bestLapTime;
	[SerializeField] private TextMeshProUGUI totalRaceTime;
	[SerializeField] private TextMeshProUGUI lapCount;
	[SerializeField] private TextMeshProUGUI racePlacement;

	[Header("Raw Race Data")]
	[SerializeField] private float raceStartTime;
	[SerializeField] private float raceTime;
	/// <summary>
	/// Network timestamp the race clock counts from. -1 means no network time was available in
	/// Start, and 0 comes from StartTimer while disconnected; Update replaces either value once
	/// network time appears.
	/// </summary>
	[SerializeField] private float photonStartTime;
	[SerializeField] private float thisLapTime;
	[SerializeField] private float lastTime;
	[SerializeField] private float bestTime;
	[SerializeField] private float raceCompleteTime;

	public float PhotonNetworkTime
	{
		get
		{
			if (!PhotonNetwork.IsConnected)
				return 0f;
			else
				return (float)PhotonNetwork.Time;
		}
	}

	public float RaceTimeElapsed
	{
		get
		{
			// When connected with a start stamp, elapsed time comes straight from the network
			// clock; otherwise it is the accumulated raceTime.
			if (!PhotonNetwork.IsConnected || photonStartTime == 0f)
				return raceTime;
			else
				return PhotonNetworkTime - photonStartTime;
		}
	}

	public float BestTime { get => bestTime; }

	public float FinalRaceTime { get => raceCompleteTime; }

	[Header("Customizable Options")]
	[SerializeField] private List<Color> placeColors;

	[Header("Debug")]
	[SerializeField] private bool m_enableTesting;
	[SerializeField] private DebugChannelSO m_debugChannel;

	private CountdownDisplay m_countdownDisplay;
	#endregion

	#region UNITY
	/// <summary>
	/// On the first enable m_countdownDisplay is still null, because Start assigns it later, so
	/// Start subscribes StartTimer itself. On later enables this subscribes again, matching the
	/// removals in OnDisable.
	/// </summary>
	void OnEnable()
	{
		if (m_localPlayer)
		{
			if (m_debugChannel)
				m_debugChannel.Raise(this, $"Subscribed to local player! Awaiting lap updates.");
			m_localPlayer.OnRaceCompleted += RaceOver;
			m_localPlayer.OnLapComplete += UpdateLap;
			m_localPlayer.OnPlacementChanged += UpdatePlacement;
		}

		if (m_countdownDisplay)
		{
			m_countdownDisplay.OnCountdownEnd += StartTimer;
		}
	}

	private void OnDisable()
	{
		if (m_localPlayer)
		{
			if (m_debugChannel)
				m_debugChannel.Raise(this, $"Unsubscribed from local player!");
			m_localPlayer.OnRaceCompleted -= RaceOver;
			m_localPlayer.OnLapComplete -= UpdateLap;
			m_localPlayer.OnPlacementChanged -= UpdatePlacement;
		}
		
		if (m_countdownDisplay)
		{
			m_countdownDisplay.OnCountdownEnd -= StartTimer;
		}


	}

	void Start()
	{
		// The cached name is what UpdateLap checks; Update reads the active scene name afresh each
		// frame.
		m_sceneName = SceneManager.GetActiveScene().name;
		m_trackManager = FindObjectOfType<TrackManagerScript>();
		m_countdownDisplay = FindObjectOfType<CountdownDisplay>();
		m_started = false;
		m_complete = false;

        // Placement is shown only when connected and the scene name contains neither "Lobby" nor
        // "Custom".
        if (PhotonNetwork.IsConnected)
        {
			if (m_sceneName.Contains("Lobby") || m_sceneName.Contains("Custom"))
			{
				racePlacement.gameObject.SetActive(false);
			}
            else
            {
				racePlacement.gameObject.SetActive(true);
			}
		}
        else
        {
			racePlacement.gameObject.SetActive(false);
		}

		raceTime = 0f;
		thisLapTime = 0f;
		raceStartTime = 0f;
		if (m_debugChannel)
			m_debugChannel.Raise(this, $"Local start time set to {raceStartTime}");
		// -1 marks that no network start stamp has been taken yet.
		photonStartTime = -1f;
        if (PhotonNetworkTime != 0f)
        {
			photonStartTime = PhotonNetworkTime;
			if (m_debugChannel)
				m_debugChannel.Raise(this, $"Photon start time set to {photonStartTime}");
		}



		if (!m_localPlayer)
		{
			// The coroutine yields at least once before subscribing, so m_initialized is still
			// false when UpdateLap(0) runs below.
			StartCoroutine(TryGetPlayer());
		}



		if (m_trackManager)
		{
			// Shows "Lap 1/N" and starts the flash. Because m_initialized is false here,
			// HandleLapDisplay records no lap and only zeroes thisLapTime.
			UpdateLap(0);
		}

		if (m_countdownDisplay)
		{
			m_countdownDisplay.OnCountdownEnd += StartTimer;
		}

		// A player given in the inspector was subscribed in OnEnable; it counts as found, as in TryGetPlayer.
		if (m_localPlayer)
			m_initialized = true;
	}

	// Update is called once per frame
	void Update()
	{
		if (m_enableTesting)
		{
			return;
		}
		
		if (m_complete)
		{
			return;
		}

		if (!m_started)
		{
			return;
		}

        if (PhotonNetwork.IsConnected)
        {
			// Connection arrived after the initial stamp was missed: back-date the stamp by the
			// time already counted. For example, network time 200 with raceTime 12 gives 188, so
			// timing continues without a jump.
			if (photonStartTime == -1f && PhotonNetworkTime != 0f)
			{
				photonStartTime = PhotonNetworkTime - raceTime;
				if (m_debugChannel)
					m_debugChannel.Raise(this, $"Photon connected! Updated the start time to be {photonStartTime}");
			}
		}

		// Timing runs only outside Testing, Lobby and Custom scenes, and only while currentLapTime
		// is visible. RaceOver hides it, which stops the clock after the race.
		if (!SceneManager.GetActiveScene().name.Contains("Testing"))
        {
            if (!SceneManager.GetActiveScene().name.Contains("Lobby") && !SceneManager.GetActiveScene().name.Contains("Custom"))
            {
                if (currentLapTime.gameObject.activeInHierarchy)
                {
                    float delta = 0f;

                    if (PhotonNetwork.IsConnected)
                    {
                        if (photonStartTime == 0f)
                        {
                            if (PhotonNetwork.Time != 0)
                            {
								photonStartTime = PhotonNetworkTime - raceTime;
							}
                        }

                        // raceTime is kept equal to network time minus the start stamp. With the
                        // start at 100, network time 105.2 and raceTime 5.0, delta is 0.2 and
                        // raceTime becomes 5.2.
                        delta = PhotonNetworkTime - (photonStartTime + raceTime);
					}
                    else
                    {
                        delta = Time.deltaTime;
                    }

					#region Update Lap Time
					// Both fields get the same delta; thisLapTime counts only from the last
					// HandleLapDisplay reset.
					thisLapTime += delta;
					raceTime += delta;
					#endregion

					currentLapTime.SetText(FormatTime("Current Lap Time:", thisLapTime));
				}
            }
        }

		
	}
	#endregion
	#region PUBLIC FUNCTIONS
	private void StartTimer()
	{
		// Triggered through OnCountdownEnd. While disconnected, PhotonNetworkTime is 0, so the
		// stamp becomes 0; Update's zero check replaces it if a connection appears later.
		m_started = true;
		// The network clock counts from the end of the countdown, not from the scene's start.
		photonStartTime = PhotonNetworkTime;
	}
	#endregion

	#region HELPER FUNCTIONS

	/// <summary>
	/// Displays proper formatted lap count.
	/// </summary>
	/// <param name="_currentLap"></param>
	/// <returns></returns>
	private string ConvertLapToString(int _currentLap)
	{
		// Without a track manager the total is unknown, so the text reads like "Lap 3/#".
		if (!m_trackManager)
		{
			if (m_debugChannel)
				m_debugChannel.Raise(this, $"Player has started lap #{_currentLap}. Updating UI to match.");
			return $"Lap {_currentLap}/#";
		}

		// Caps the displayed lap at the race length. In a 3-lap race, finishing lap 3 passes 4
		// here, and the text stays "Lap 3/3".
		if (_currentLap > m_trackManager.LapsInRace)
		{
			_currentLap = m_trackManager.LapsInRace;
			if (m_debugChannel)
				m_debugChannel.Raise(this, $"Player has completed lap #{_currentLap} out of {m_trackManager.LapsInRace}");
		}
		else
		{
			if (m_debugChannel)
				m_debugChannel.Raise(this, $"Player has started lap #{_currentLap} out of {m_trackManager.LapsInRace}");
		}

		string _lapInfo = $"Lap {_currentLap.ToString()}/{m_trackManager.LapsInRace.ToString()}";
		if (m_debugChannel)
			m_debugChannel.Raise(this, _lapInfo);
		return _lapInfo;
	}

	private string FormatTime(string timeStampText, float time)
	{
		int minutes = (int)time / 60;
		int seconds = (int)time % 60;
		// Casting to int truncates every part. For example, 75.4321 seconds gives minutes 1,
		// seconds 15 and milliseconds 432, formatted as "01:15:432".
		int milliseconds = (int)(time * 1000f) % 1000;

		string timeStampString = $"{timeStampText}\n{string.Format("{0:00}:{1:00}:{2:000}", minutes, seconds, milliseconds)}";

		return timeStampString;
	}
	#endregion


	#region COROUTINES
	IEnumerator TryGetPlayer()
	{
		while (!m_localPlayer)
		{
			m_localPlayer = RacerCore.LocalRacer;
			yield return null;
		}

		if (m_debugChannel)
			m_debugChannel.Raise(this, $"Subscribed to local player! Awaiting lap updates.");
		// These are the same three handlers OnEnable adds, so a player found late receives the
		// same events as one set in the inspector.
		m_localPlayer.OnRaceCompleted += RaceOver;
		m_localPlayer.OnLapComplete += UpdateLap;
		m_localPlayer.OnPlacementChanged += UpdatePlacement;

		// From now on, lap completions are written into last and best times.
		m_initialized = true;
	}

	IEnumerator FlashTimes()
	{
		// Alpha rises from 0.5 to 1 over about half a second. The last and best texts are changed
		// only while active.
		float t = 0.5f;
		while (t < 1f)
		{
			currentLapTime.color = new Color(currentLapTime.color.r, currentLapTime.color.g, currentLapTime.color.b, t);
			if (lastLapTime.gameObject.activeInHierarchy)
			lastLapTime.color = new Color(lastLapTime.color.r, lastLapTime.color.g, lastLapTime.color.b, t);
			if (bestLapTime.gameObject.activeInHierarchy)
			bestLapTime.color = new Color(bestLapTime.color.r, bestLapTime.color.g, bestLapTime.color.b, t);


			yield return null;
			t += Time.deltaTime;
		}

		currentLapTime.color = new Color(currentLapTime.color.r, currentLapTime.color.g, currentLapTime.color.b, 1f);
		if (lastLapTime.gameObject.activeInHierarchy)
		lastLapTime.color = new Color(lastLapTime.color.r, lastLapTime.color.g, lastLapTime.color.b, 1f);
		if (bestLapTime.gameObject.activeInHierarchy)
		bestLapTime.color = new Color(bestLapTime.color.r, bestLapTime.color.g, bestLapTime.color.b, 1f);


		// After holding full opacity for 2 seconds, alpha falls back to 0.5 over about half a
		// second and is then set to exactly 0.5.
		yield return new WaitForSeconds(2f);
		t = 1f;

		while (t > .5f)
		{
			currentLapTime.color = new Color(currentLapTime.color.r, currentLapTime.color.g, currentLapTime.color.b, t);
			if (lastLapTime.gameObject.activeInHierarchy)
			lastLapTime.color = new Color(lastLapTime.color.r, lastLapTime.color.g, lastLapTime.color.b, t);
			if (bestLapTime.gameObject.activeInHierarchy)
			bestLapTime.color = new Color(bestLapTime.color.r, bestLapTime.color.g, bestLapTime.color.b, t);

			yield return null;
			t -= Time.deltaTime;
		}

		currentLapTime.color = new Color(currentLapTime.color.r, currentLapTime.color.g, currentLapTime.color.b, .5f);
		if (lastLapTime.gameObject.activeInHierarchy)
		lastLapTime.color = new Color(lastLapTime.color.r, lastLapTime.color.g, lastLapTime.color.b, .5f);
		if (bestLapTime.gameObject.activeInHierarchy)
		bestLapTime.color = new Color(bestLapTime.color.r, bestLapTime.color.g, bestLapTime.color.b, .5f);
	}
	#endregion

	#region TIME FUNCTIONS
	private void UpdateLap(int _lapsCompleted)
    {
        // Uses the scene name cached in Start, so laps never update the HUD in Testing, Lobby or
        // Custom scenes.
        if (m_sceneName.Contains("Testing") || m_sceneName.Contains("Lobby") || m_sceneName.Contains("Custom"))
        {
            return;
        }
        
        if (m_debugChannel)
	        m_debugChannel.Raise(this, $"Updating lap display.");

        // _lapsCompleted counts finished laps, so the lap shown is the one now being driven.
        lapCount.SetText(ConvertLapToString(_lapsCompleted + 1));

        if (_lapsCompleted == 0)
        {
            StartCoroutine(FlashTimes());
        }

        // This must run before anything else reads thisLapTime, because it copies the finished lap
        // into last and best and then zeroes it.
        HandleLapDisplay(raceTime, m_initialized);
        if (m_localPlayer)
        {
            // Once the racer's completed laps reach the race length, raceTime is frozen into
            // raceCompleteTime and the race-again button is shown. The total time is displayed
            // only when more than one RacerCore exists in the scene.
            if (m_localPlayer.LapsCompleted >= m_trackManager.LapsInRace)
            {
                raceCompleteTime = raceTime;
                
				if (FindObjectsOfType<RacerCore>().Length > 1)
					totalRaceTime.SetText(FormatTime("Race Complete Time:", raceCompleteTime));
				
				if (!m_raceAgainButton.activeInHierarchy)
                {
                    m_raceAgainButton.SetActive(true);
                }
            }

            StartCoroutine(FlashTimes());
        }
    }

	private void UpdatePlacement(int _newPlace)
	{
		racePlacement.SetText(_newPlace.ToString());
		// Places are 1-based. With 3 colours, place 4 sets the text but keeps the previous colour.
		if (_newPlace <= placeColors.Count)
			racePlacement.color = placeColors[_newPlace - 1];
	}

    private void RaceOver()
    {
        // Hiding the current-lap text also stops Update's timing and HandleLapDisplay's text
        // reset, since both check that it is active.
        if (currentLapTime)
        {
            currentLapTime.gameObject.SetActive(false);
        }
    }


	private void HandleLapDisplay(float currentTime, bool _initialized = false)
    {
        if (_initialized)
        {
            lastTime = thisLapTime;
            lastLapTime.SetText(FormatTime("Last Lap Time:", lastTime));

            // The condition reads as (best set and slower than this lap) or no best yet. For
            // example, a best of 62.1 and a lap of 60.8 gives a new best of 60.8.
            if (bestTime != 0f && bestTime > thisLapTime || bestTime == 0f)
            {
                bestLapTime.SetText(FormatTime("Best Lap Time:", lastTime));
                bestTime = thisLapTime;
            }
        }
        else if (bestTime != 0f)
        {
            bestLapTime.SetText(FormatTime("Best Lap Time:", bestTime));
        }

        if (currentLapTime.gameObject.activeInHierarchy)
        {
            if (m_started)
            {
                currentLapTime.SetText("0:00:00");
            }
        }

        // Zeroing here starts the next lap's count; the checks above must read thisLapTime first.
        thisLapTime = 0f;
    }
	#endregion
}

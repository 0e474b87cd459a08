using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlayFab;
using PlayFab.ClientModels;
using TMPro;

/// <summary>
/// Shows this player's win and race counts from PlayFab statistics and compares a finished race's
/// lap and race times against stored per-track bests.
/// </summary>
public class PlayerStats : MonoBehaviour
{
    [SerializeField, Header("UI References")]
    TMP_Text m_firstPlaceWinsText;
    [SerializeField] TMP_Text m_secondPlaceWinsText;
    [SerializeField] TMP_Text m_thirdPlaceWinsText;
    [SerializeField] TMP_Text m_totalRacesText;
    [SerializeField, Header("Received Stats")] Vector2 m_playerTimes = Vector2.zero;
    [SerializeField] bool m_recievedTimes = false;
    [SerializeField, Header("Debug")]
    DebugChannelSO m_debugChannel = null;
    static string m_tempTrackName = "";

    int m_firstPlaceWins
    {
        set
        {
            if (m_firstPlaceWinsText)
                m_firstPlaceWinsText.SetText(value.ToString());

            if (m_debugChannel)
                m_debugChannel.Raise(this, "First Place Wins set to " + value, DebugChannelSO.Severity.Log);
        }
    }

    int m_secondPlaceWins
    {
        set
        {
            if (m_secondPlaceWinsText)
                m_secondPlaceWinsText.SetText(value.ToString());

            if (m_debugChannel)
                m_debugChannel.Raise(this, "Second Place Wins set to " + value, DebugChannelSO.Severity.Log);
        }
    }

    int m_thirdPlaceWins
    {
        set
        {
            if (m_thirdPlaceWinsText)
                m_thirdPlaceWinsText.SetText(value.ToString());

            if (m_debugChannel)
                m_debugChannel.Raise(this, "Third Place Wins set to " + value, DebugChannelSO.Severity.Log);
        }
    }

    int m_totalRaces
    {
        set
        {
            if (m_totalRacesText)
                m_totalRacesText.SetText(value.ToString());

            if (m_debugChannel)
                m_debugChannel.Raise(this, "Total Races set to " + value, DebugChannelSO.Severity.Log);
        }
    }

    /// <summary>
    /// Checks previous race times of player record to compare with current race.
    /// </summary>
    /// <param name="_trackName"></param>
    void CheckBestPlayerTimes(string _trackName)
    {
        // Reset before each request so the coroutine waits for this call's result rather than one
        // left over from an earlier call.
        m_recievedTimes = false;
        m_playerTimes = Vector2.zero;
        m_tempTrackName = "";
        m_tempTrackName = _trackName;

        // An empty track name can't form a data key, so the wait is released at once with both
        // times at zero.
        if (m_tempTrackName == "")
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, "Track name is Empty", DebugChannelSO.Severity.Log);

            m_recievedTimes = true;
            return;
        }

        var request = new GetUserDataRequest();

        // On error both times stay at zero and the wait is released, so the new times are sent.
        PlayFabClientAPI.GetUserData(request,
            GetPlayerTimes,
            error =>
            {
                Debug.Log("[" + typeof(PlayFabClientAPI) + "] Error on request: " + error.ErrorMessage);
                m_recievedTimes = true;
            }
        );
    }
    /// <summary>
    /// Function to get the player stats data from Playfab and then subsequently update the UI elements with the play statistics
    /// </summary>
    public void GetPlayerStats()
    {
        //  Gets requests playerdata(stats) that is saved in Playfab Databasery
        var request = new GetPlayerStatisticsRequest();

        PlayFabClientAPI.GetPlayerStatistics(request,
            UpdatePlayerStatSheet,
            error =>
            {
                //  If there is an error with the request, log the error
                Debug.LogError(error.GenerateErrorReport());
            });
    }
    /// <summary>
    /// This function gets the client's User data from Playfab;
    /// Gets the track name from the function that calls this and 
    /// compares the record times for both race and lap with both lap and race times.
    /// </summary>
    /// <param name="_result"></param>
    void GetPlayerTimes(GetUserDataResult _result)
    {
        // m_tempTrackName is static, so a later call from any instance can change which track this
        // result is read against.
        if (m_tempTrackName == "")
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, "Track name is Empty", DebugChannelSO.Severity.Log);

            m_recievedTimes = true;
            return;
        }

        float lap = 0, race = 0;
        string lapExtension = "_bestLapTime";
        string raceExtension = "_bestRaceTime";
        string lapResult = "";
        string raceResult = "";
        // Keys are the track name plus a suffix, e.g. track "Canyon" gives "Canyon_bestLapTime"
        // and "Canyon_bestRaceTime".
        string trackLapTime = m_tempTrackName + lapExtension;
        string trackRaceTime = m_tempTrackName + raceExtension;

        if (_result.Data.ContainsKey(trackLapTime))
        {
            lapResult = _result.Data[trackLapTime].Value;
            // A missing key or unparsable value leaves the time at 0, which the comparison reads
            // as no stored record.
            float.TryParse(lapResult, out lap);
        }
        if (_result.Data.ContainsKey(trackRaceTime))
        {
            raceResult = _result.Data[trackRaceTime].Value;
            float.TryParse(raceResult, out race);
        }

        m_playerTimes = new Vector2(lap, race);

        if (m_debugChannel)
            m_debugChannel.Raise(this, "Current Times { " + trackLapTime + ": " + lapResult + ", " + trackRaceTime + ": " + raceResult + " }", DebugChannelSO.Severity.Log);

        // Set last so the waiting coroutine only resumes once m_playerTimes holds this track's
        // values.
        m_recievedTimes = true;
    }
    /// <summary>
    /// Updates the UI for the playerstats to show on the Main Menu Screen
    /// </summary>
    /// <param name="_obj"></param>
    void UpdatePlayerStatSheet(GetPlayerStatisticsResult _obj)
    {
        //  For each value of Stat in Statistics
        foreach (StatisticValue stat in _obj.Statistics)
        {
            // Names must match the PlayFab statistic names exactly; any other statistic is ignored
            // and its text left unchanged.
            switch (stat.StatisticName)
            {
                //  1st Place Wins
                case ("1st Place Wins"):

                    m_firstPlaceWins = stat.Value;
                    break;

                //  2nd Place Wins
                case ("2nd Place Wins"):

                    m_secondPlaceWins = stat.Value;
                    break;

                //  3rd Place Wins
                case ("3rd Place Wins"):

                    m_thirdPlaceWins = stat.Value;
                    break;

                //  Total Races
                case ("Total Races"):

                    m_totalRaces = stat.Value;
                    break;

                default:
                    break;
            }
        }
    }

    public void ComparePlayerTimes(string _trackName, float _lapTime, float _raceTime)
    {
        StartCoroutine(WaitForTimeResults(_trackName, _lapTime, _raceTime));
    }

    /// <summary>
    /// Fetches the stored bests, keeps the lower time per field, then sends both to the cloud
    /// script.
    /// </summary>
    IEnumerator WaitForTimeResults(string _trackName, float _lapTime, float _raceTime)
    {
        CheckBestPlayerTimes(_trackName);

        // Polls every 0.1 s because the PlayFab callback arrives on a later frame.
        while (!m_recievedTimes)
            yield return new WaitForSeconds(0.1f);

        // Cleared so the next comparison starts out waiting.
        m_recievedTimes = false;

        Vector2 currentBestTime = m_playerTimes;
        m_playerTimes = Vector2.zero;

        // If the new lap time is greater or equal to the old time and the new time is not 0 and the old time is not 0
        if (_lapTime >= currentBestTime.x && _lapTime != 0 && currentBestTime.x != 0)
        {
            // set the new lap time to the old time
            if (m_debugChannel)
                m_debugChannel.Raise(this, _trackName + " Lap Time Unchanged", DebugChannelSO.Severity.Log);

            _lapTime = currentBestTime.x;
        }
        else
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, _trackName + " Lap Time Updated", DebugChannelSO.Severity.Log);
        }

        //  If the new race time is greater or equal to the old time and the new time is not 0 and the old time is not 0
        if (_raceTime >= currentBestTime.y && _raceTime != 0 && currentBestTime.y != 0)
        {
            // set the new race time to the old time
            if (m_debugChannel)
                m_debugChannel.Raise(this, _trackName + " Race Time Unchanged", DebugChannelSO.Severity.Log);

            _raceTime = currentBestTime.y;
        }
        else
        {
            if (m_debugChannel)
                m_debugChannel.Raise(this, _trackName + " Race Time Updated", DebugChannelSO.Severity.Log);
        }

        if (m_debugChannel)
            m_debugChannel.Raise(this, "New Times: " + _lapTime + ", " + _raceTime, DebugChannelSO.Severity.Log);

        // Setting the new best times to playfab;
        PlayfabCloudScriptAPI.UpdateBestTimes(_trackName, _lapTime, _raceTime);

        yield return null;
    }
}

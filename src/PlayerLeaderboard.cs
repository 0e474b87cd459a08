using PlayFab.ClientModels;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerLeaderboard : MonoBehaviour
{
    public TMP_Text rankList;
    public TMP_Text playerList;
    public TMP_Text statList;
    public TMP_Text statName;

    private string currentStatisticShown;
    private string currentStatisticFullShown;

    public Color activeLeaderboardColor;
    public Color inactiveLeaderboardColor;
    
    public Image allTimeButtonImage;
    public Image yearlyButtonImage;

    //Set "maximum results" in editor
    public int maxResults = 6;
    private string statisticPrefix = "";

    public void GetLeaderboardAroundPlayer(string statisticName)
    {
        //Exit when no statistic is chosen yet or the intended statistic is already present
        if (statisticName == null || statisticPrefix + statisticName == currentStatisticFullShown)
        {
            return;
        }

        //Set text field for statistic name
        currentStatisticShown = statisticName;
        currentStatisticFullShown = statisticPrefix + statisticName;
        statName.SetText(statisticName);
        if (statisticName == "1st Place Wins")
        {
            statName.SetText("1st Place Wins");
        }

        PlayFab.PlayFabClientAPI.GetLeaderboardAroundPlayer(
            new GetLeaderboardAroundPlayerRequest()
            {
                //Set search parameters and result amounts
                StatisticName = currentStatisticFullShown,
                MaxResultsCount = maxResults,
                ProfileConstraints = new PlayerProfileViewConstraints()
                {
                    ShowDisplayName = true,
                    ShowStatistics = true

                }
            },
            //Call UpdateLeaderboardAroundPlayer when info is retrieved
            UpdateLeaderboardAroundPlayer,

            //Log any errors to console when info could not be retrieved
            (error) => {
                Debug.LogError(error.GenerateErrorReport());
                currentStatisticFullShown = null;
            }
        );
    }

    private void UpdateLeaderboardAroundPlayer(GetLeaderboardAroundPlayerResult obj)
    {
        //Initialize variables
        List<PlayerLeaderboardEntry> players = obj.Leaderboard;
        string tempRankList = "";
        string tempPlayerList = "";
        string tempStatList = "";

        //Add displayname and statistic to string
        foreach (PlayerLeaderboardEntry p in players)
        {
            // PlayFab positions start at 0, so position 0 is displayed as rank 1.
            tempRankList += (p.Position + 1) + "\n";

            tempPlayerList += p.Profile.DisplayName + "\n";

            //'Statistics' is a list which could hold multiple statistics
            //Only readout specific statistic name
            foreach (var statistic in p.Profile.Statistics)
            {
                if (statistic.Name == currentStatisticFullShown)
                {
                    tempStatList += statistic.Value + "\n";
                    break;
                }
            }
        }

        //Set list text fields to contructed strings
        rankList.SetText(tempRankList);
        playerList.SetText(tempPlayerList);
        statList.SetText(tempStatList);
        
    }

    public void SwitchToYearly()
    {
        statisticPrefix = "Yearly ";
        allTimeButtonImage.color = inactiveLeaderboardColor;
        yearlyButtonImage.color = activeLeaderboardColor;
        // Before any statistic has been chosen this passes null, and no request is sent.
        GetLeaderboardAroundPlayer(currentStatisticShown);
    }

    public void SwitchToAllTime()
    {
        statisticPrefix = "";
        allTimeButtonImage.color = activeLeaderboardColor;
        yearlyButtonImage.color = inactiveLeaderboardColor;
        GetLeaderboardAroundPlayer(currentStatisticShown);
    }
}

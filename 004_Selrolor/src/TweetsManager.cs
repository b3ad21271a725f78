using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the tweets that fit the career stage just played (from the tweets static data) and shows them in the CareerTweetModal
/// </summary>
public class TweetsManager : Singleton<TweetsManager>
{
    public void DisplayTweetMessages()
    {
        CompetitionStateData competition = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
        Cyclist[] ranking = Singleton<StatisticsHelper>.Instance.TimeRanking;
        List<CareerTweetData> tweets = GameDataManager.Instance.TweetsStaticDataList;
        if (competition == null || ranking == null || ranking.Length == 0 || tweets == null)
        {
            return;
        }

        int playerBest = System.Array.FindIndex(ranking, c => c.IsPlayerCyclist);
        if (playerBest < 0)
        {
            return;
        }
        // the rival just ahead of the player's best rider, or just behind when the player won
        int closest = playerBest > 0 ? playerBest - 1 : System.Array.FindIndex(ranking, c => !c.IsPlayerCyclist);
        string closestEnemyTeam = closest >= 0 ? ranking[closest].Data.TeamData.Name : string.Empty;

        bool stageWon = playerBest == 0;
        bool almostWon = playerBest == 1;
        bool almostLost = stageWon && ranking.Length > 1 && !ranking[1].IsPlayerCyclist;
        EtapeObjectivesData objective = competition.GetLastPlayedStageObjective();
        bool objectiveReached = objective != null && objective.IsAchieved();

        EtapeData etape = competition.GetLastPlayedStageData();
        bool competitionFinished = etape != null && competition.EtapesDataList[competition.EtapesDataList.Count - 1] == etape;
        bool firstCompetition = competitionFinished && GameDataManager.Instance.CareerStateData.CompetitionStateDataList[0] == competition;
        bool fenvalinFinished = competitionFinished && competition.StaticData.Type == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
        bool vueltaFinished = competitionFinished && competition.StaticData.Type == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION;
        EtapeTerrainType terrain = etape != null ? etape.StaticData.TerrainType : EtapeTerrainType.ACCIDENTAL;

        List<CareerTweetData> firstTweets = new List<CareerTweetData>();
        List<CareerTweetData> secondTweets = new List<CareerTweetData>();
        foreach (CareerTweetData tweet in tweets)
        {
            if ((tweet.stageWonRequired && !stageWon) || (tweet.stageObjReachedRequired && !objectiveReached)
                || (tweet.stageAlmostLost && !almostLost) || (tweet.stageAlmostWon && !almostWon)
                || !Fits(tweet.firstCompetitionFinished, firstCompetition) || !Fits(tweet.fenvalinCompetitionFinished, fenvalinFinished)
                || !Fits(tweet.vueltaCompetitionFinished, vueltaFinished)
                || (tweet.stageTypeFinished == CareerTweetData.StageTypeFinished.MOUNTAIN && terrain != EtapeTerrainType.MOUNTAINOUS)
                || (tweet.stageTypeFinished == CareerTweetData.StageTypeFinished.FLAT && terrain != EtapeTerrainType.PLAINS))
            {
                continue;
            }
            (tweet.displayedAsSecondTweet ? secondTweets : firstTweets).Add(tweet);
        }

        if (firstTweets.Count == 0)
        {
            return;
        }
        CareerTweetData first = firstTweets[Random.Range(0, firstTweets.Count)];
        CareerTweetData second = secondTweets.Count > 0 ? secondTweets[Random.Range(0, secondTweets.Count)] : null;
        if (second != null && Random.Range(0, 100) >= second.probabilityOfDisplaying)
        {
            second = null;
        }

        string playerTeamName = GameDataManager.Instance.PlayerStateData.TeamDataList[0].Name;
        (ScreenManager.Instance as FENVALINScreenManager).CareerTweetModal.Setup(closestEnemyTeam, playerTeamName, competition.StaticData.Name, first, second);
    }

    private static bool Fits(CareerTweetData.CompetitionFinished condition, bool finished)
    {
        return condition == CareerTweetData.CompetitionFinished.NO_MATTER || (condition == CareerTweetData.CompetitionFinished.YES) == finished;
    }
}

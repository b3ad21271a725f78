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
        List<CareerTweetData> tweets = GameDataManager.Instance.TweetsStaticDataList;
        if (competition == null || tweets == null)
        {
            return;
        }

        EtapeObjectivesData objective = competition.GetLastPlayedStageObjective();
        bool objectiveReached = objective != null && objective.IsAchieved();
        EtapeData etape = competition.GetLastPlayedStageData();
        bool competitionFinished = etape != null && competition.EtapesDataList[competition.EtapesDataList.Count - 1] == etape;
        bool firstCompetition = competitionFinished && GameDataManager.Instance.CareerStateData.CompetitionStateDataList[0] == competition;
        bool fenvalinFinished = competitionFinished && competition.StaticData.Type == CompetitionType.TOUR_DE_FRANCE_RULES_COMPETITION;
        bool vueltaFinished = competitionFinished && competition.StaticData.Type == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION;

        List<CareerTweetData> firstTweets = new List<CareerTweetData>();
        List<CareerTweetData> secondTweets = new List<CareerTweetData>();
        foreach (CareerTweetData tweet in tweets)
        {
            if ((tweet.stageWonRequired && !competition.PlayerWonLastStage) || (tweet.stageObjReachedRequired && !objectiveReached)
                || (tweet.stageAlmostLost && !competition.PlayerAlmostLostLastStage) || (tweet.stageAlmostWon && !competition.PlayerAlmostWonLastStage)
                || !Fits(tweet.firstCompetitionFinished, firstCompetition) || !Fits(tweet.fenvalinCompetitionFinished, fenvalinFinished)
                || !Fits(tweet.vueltaCompetitionFinished, vueltaFinished)
                || (tweet.stageTypeFinished == CareerTweetData.StageTypeFinished.MOUNTAIN && competition.LastStageWasFlat)
                || (tweet.stageTypeFinished == CareerTweetData.StageTypeFinished.FLAT && !competition.LastStageWasFlat))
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

        string playerTeamName = GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamName;
        (ScreenManager.Instance as FENVALINScreenManager).CareerTweetModal.Setup(competition.ClosestEnemyTeam, playerTeamName, competition.StaticData.Name, first, second);
    }

    private static bool Fits(CareerTweetData.CompetitionFinished condition, bool finished)
    {
        return condition == CareerTweetData.CompetitionFinished.NO_MATTER || (condition == CareerTweetData.CompetitionFinished.YES) == finished;
    }
}

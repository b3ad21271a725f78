using TMPro;
using UnityEngine;

// The player's standing in a weekly event: his rank and score in each of its three rankings (yellow: time, green:
// sprint, polka: mountain), as the event's leaderboards last answered.
public class WeeklyEventMyRanksScreen : MonoBehaviour
{
    public TournamentType TournamentType;

    public TextMeshProUGUI YellowRankLabel;
    public TextMeshProUGUI GreenRankLabel;
    public TextMeshProUGUI PolkaRankLabel;
    public TextMeshProUGUI YellowScoreLabel;
    public TextMeshProUGUI GreenScoreLabel;
    public TextMeshProUGUI PolkaScoreLabel;

    // a reward tier's ranks: "3" for one place, "4-10" for several
    public static string GetRanksString(int highPos, int lowPos)
    {
        return highPos == lowPos ? highPos.ToString() : highPos + "-" + lowPos;
    }

    public void ForceRefresh()
    {
        MultiEventData data = Singleton<GameDataManager>.Instance.MultiplayerStateData.GetMultiEventData(TournamentType);
        if (data == null)
        {
            return;
        }

        YellowRankLabel.text = RankText(data.YellowRank);
        GreenRankLabel.text = RankText(data.GreenRank);
        PolkaRankLabel.text = RankText(data.PolkaRank);
        YellowScoreLabel.text = data.YellowScore.ToString();
        GreenScoreLabel.text = data.GreenScore.ToString();
        PolkaScoreLabel.text = data.PolkaScore.ToString();
    }

    // no rank yet (0) before the player's first score
    private static string RankText(int rank)
    {
        return rank > 0 ? rank.ToString() : "-";
    }
}

/*
 * Turns one row of tweet data, given as a dictionary of field names to values, into a typed record
 * of conditions and display settings, and builds the text shown for a tweet. The constructor
 * parses every field once, and the read-only properties expose the conditions. At display time the
 * three methods build the visible parts: an author picked at random from the row's list, a message
 * from a localized template filled with coloured team and competition tokens, and a hashtag line.
 * GetTweetAuthor and GetTweetMessage read the game-data and localization singletons when they are
 * called.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CareerTweetData
{
	#region FIELD KEYS
	private const string CAREER_ID_FIELD_NAME = "id";
	private const string STAGE_WON_CONDITION_ID_FIELD_NAME = "rule_first_on_stage";
	private const string STAGE_OBJ_WON_CONDITION_ID_FIELD_NAME = "rule_stage_obj_met";
	private const string STAGE_ALMOST_LOST_CONDITION_ID_FIELD_NAME = "rule_almost_lost";
	private const string STAGE_ALMOST_WON_CONDITION_ID_FIELD_NAME = "rule_almost_won";
	private const string FIRST_COMPETITION_END_CONDITION_ID_FIELD_NAME = "first_cmpt";
	private const string FENVALIN_COMPETITION_END_CONDITION_ID_FIELD_NAME = "cmpt_fenvalin";
	private const string VUELTA_COMPETITION_END_CONDITION_ID_FIELD_NAME = "cmpt_lf";
	private const string STAGE_TYPE_CONDITION_ID_FIELD_NAME = "stage_type";
	private const string DISPLAYED_AS_SECOND_TWEET_FIELD_NAME = "second_tweet";
	private const string PROBABILITY_OF_APPEARANCE_AS_SECOND_TWEET_FILED_NAME = "probability";
	private const string TEXT_LOC_ID_FIELD_NAME = "loc_text";
	private const string AUTHOR_LOC_ID_FIELD_NAME = "author";
	#endregion

	/// <summary>
	/// A flag field counts as true only when it parses to exactly 1, so "0" and "2" both give
	/// false. A missing key makes the dictionary indexer throw, and non-numeric text makes
	/// int.Parse throw. With a null entry, every property keeps its default value.
	/// </summary>
	public CareerTweetData(Dictionary<string, object> entry)
	{
		if (entry != null)
		{
			tweetId = int.Parse(entry[CAREER_ID_FIELD_NAME].ToString());
			// The author field is a comma-separated list with empty pieces dropped, so "a,,b"
			// yields two authors.
			availableAuthors = new List<string>(entry[AUTHOR_LOC_ID_FIELD_NAME].ToString().Split(new [] {','}, System.StringSplitOptions.RemoveEmptyEntries));
			messageLocId = entry[TEXT_LOC_ID_FIELD_NAME].ToString();
			stageWonRequired = int.Parse(entry[STAGE_WON_CONDITION_ID_FIELD_NAME].ToString()) == 1;
			stageObjReachedRequired = int.Parse(entry[STAGE_OBJ_WON_CONDITION_ID_FIELD_NAME].ToString()) == 1;
			stageAlmostLost = int.Parse(entry[STAGE_ALMOST_LOST_CONDITION_ID_FIELD_NAME].ToString()) == 1;
			stageAlmostWon = int.Parse(entry[STAGE_ALMOST_WON_CONDITION_ID_FIELD_NAME].ToString()) == 1;
			// Each enum field is cast straight from the parsed number: 0 means the condition is
			// ignored, 1 maps to YES and 2 to NO. A number outside these values still casts
			// without error.
			firstCompetitionFinished =
				(CompetitionFinished)int.Parse(entry[FIRST_COMPETITION_END_CONDITION_ID_FIELD_NAME].ToString());
			fenvalinCompetitionFinished =
				(CompetitionFinished)int.Parse(entry[FENVALIN_COMPETITION_END_CONDITION_ID_FIELD_NAME].ToString());
			vueltaCompetitionFinished =
				(CompetitionFinished)int.Parse(entry[VUELTA_COMPETITION_END_CONDITION_ID_FIELD_NAME].ToString());
			stageTypeFinished = (StageTypeFinished)int.Parse(entry[STAGE_TYPE_CONDITION_ID_FIELD_NAME].ToString());
			displayedAsSecondTweet = int.Parse(entry[DISPLAYED_AS_SECOND_TWEET_FIELD_NAME].ToString()) == 1;
			// This value is kept as the stored integer, and no range is enforced here.
			probabilityOfDisplaying = int.Parse(entry[PROBABILITY_OF_APPEARANCE_AS_SECOND_TWEET_FILED_NAME].ToString());
		}
	}

	public enum CompetitionFinished
	{
		NO_MATTER = 0,
		YES = 1,
		NO = 2
	}

	public enum StageTypeFinished
	{
		NO_MATTER = 0,
		MOUNTAIN = 1,
		FLAT = 2
	}

	public int tweetId { get; private set; }
	public string messageLocId { get; private set; }
	public bool stageWonRequired { get; private set; }
	public bool stageObjReachedRequired { get; private set; }
	public bool stageAlmostLost { get; private set; }
	public bool stageAlmostWon { get; private set; }
	public CompetitionFinished firstCompetitionFinished { get; private set; }
	public CompetitionFinished fenvalinCompetitionFinished { get; private set; }
	public CompetitionFinished vueltaCompetitionFinished { get; private set; }
	public StageTypeFinished stageTypeFinished { get; private set; }
	public bool displayedAsSecondTweet { get; private set; }
	public int probabilityOfDisplaying { get; private set; }
	List<string> availableAuthors { get; set; }

	public string GetFormatedHashtags(string tweetAuthor, string competitionName)
	{
		StringBuilder hashtagsStringBuilder = new StringBuilder();
		// Rich-text tags set the colour and size of the line. Spaces are removed so each name
		// reads as one hashtag; for example, "Blue Team" and "Grand Tour" give "#BlueTeam
		// #GrandTour".
		hashtagsStringBuilder.Append("<color=#00A0FF><size=30>");
		hashtagsStringBuilder.Append("#");
		hashtagsStringBuilder.Append(tweetAuthor.Replace(" ", string.Empty));
		hashtagsStringBuilder.Append(" #");
		hashtagsStringBuilder.Append(competitionName.Replace(" ", string.Empty));
		hashtagsStringBuilder.Append("</size></color>");

		return hashtagsStringBuilder.ToString();
	}

	public string GetTweetAuthor(string closestEnemyTeam)
	{
		// Random.Range with int arguments excludes the upper bound, so any index of the list can
		// be picked. An entry of "{1}" is replaced by the given enemy team, and "{2}" by the name
		// of a random gold-league cyclist available in the shop.
		string author = availableAuthors[Random.Range(0, availableAuthors.Count)];
		if (author == "{1}")
		{
			author = closestEnemyTeam;
		}
		else if (author == "{2}")
		{
			List<CyclistStaticData> gold = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.FindAll(cyclist => cyclist.AvailableInShop && cyclist.LeagueLevel == LeagueCategory.GOLD);
			author = gold[Random.Range(0, gold.Count)].Name;
		}

		return author;
	}

	public string GetTweetMessage(string playerTeamName, string closestEnemyTeam)
	{
		string message = Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(messageLocId);
		// Both team names become coloured @-mentions before formatting. The localized template
		// refers to them as {0} and {1}, and to the two fixed competition tags as {2} and {3}.
		playerTeamName = "<color=#58C1FF>@" + playerTeamName + "</color>";
		closestEnemyTeam = "<color=#58C1FF>@" + closestEnemyTeam + "</color>";
		const string firstCompetitionName = "<color=#58C1FF>#TourdeFrance</color>";
		const string vueltaCompetitionName = "<color=#58C1FF>#LaVuelta</color>";

		return string.Format(message, playerTeamName, closestEnemyTeam, firstCompetitionName, vueltaCompetitionName);
	}
}

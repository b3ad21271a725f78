using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Head-to-head in leagues: the rival to play and the running matches, the player's group, the best players and the
// leagues, and the rival/team texts the rows and popups share
public class HeadToHeadLeaguesScreen : AbstractScreen
{
	[SerializeField]
	private HeadToHeadLeaguesScreenPlay play;

	[SerializeField]
	private HeadToHeadLeaguesScreenRivals rivals;

	[SerializeField]
	private LeaguesScreenGroupRanking groupRanking;

	[SerializeField]
	private LeaguesScreenGlobalsRanking globalsRanking;

	[SerializeField]
	private LeaguesScreenLeaguesInfo leaguesInfo;

	// the matches are raced with the multiplayer modes' team; a new rival is looked for in the player's league
	public void Refresh()
	{
		MultiplayerStateData multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
		multiplayerData.SetSelectedTeam(multiplayerData.SelectedTeamNumber);
		play.Refresh(StartGame, null);
		rivals.Refresh(StartGame);
		BelviniaManager belvinia = Singleton<BelviniaManager>.Instance;
		groupRanking.Refresh(belvinia.GetPlayerLeagueGroupScores(), belvinia.GetPlayerLeague());
		globalsRanking.Refresh(belvinia.GetBestLeaguePlayersScores());
		leaguesInfo.Refresh(belvinia.GetPlayerLeague(), Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetLeagueScore());
		if (!play.IsRivalSelected())
		{
			Singleton<BelviniaManager>.Instance.SelectNewRival(play.OpponentChosen, GetPlayerLeagueStaticData().LeagueInternalName);
		}
	}

	private void StartGame(HeadToHeadRivalData rival)
	{
		Singleton<BelviniaManager>.Instance.SetCurrentHeadToHeadRival(rival);
		Singleton<BelviniaManager>.Instance.PlayRivalStarted(rival);
		MultiplayerStateData multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;
		multiplayerData.StartMultiplayerWithCorrectTeam(multiplayerData.SelectedTeamNumber, true, false);
		multiplayerData.IsPlayingDailyChallengeMode = false;
		multiplayerData.IsPlayingPackEvent = false;
		multiplayerData.IsPlayingHeadToHeadMode = true;
		multiplayerData.MultiplayerGameStarted = true;
		multiplayerData.Save(true);
		SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
	}

	public static void FacebookAvatarLoaded(Texture texture, Image avatar)
	{
		if (texture != null && avatar != null)
		{
			avatar.sprite = Sprite.Create(texture as Texture2D, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
		}
	}

	public static void SetParamsText(TextMeshProUGUI label, int teamRating, int bikeLevel, string leagueInternalName, int fans, bool inOneLine)
	{
		string separator = inOneLine ? "  " : "\n";
		FenvaLin.Localization.LocalizationManager localization = Singleton<FenvaLin.Localization.LocalizationManager>.Instance;
		label.text = teamRating + separator + bikeLevel + separator
			+ localization.GetLocalizedString(leagueInternalName) + separator
			+ fans + " " + localization.GetLocalizedString("ID_FANS").ToLower();
	}

	public static BelviniaLeagueStaticData GetPlayerLeagueStaticData()
	{
		string playerLeagueInternalName = Singleton<GameDataManager>.Instance.LeagueInfoList[0].Name;
		var playerLeagueConfig = Singleton<BelviniaManager>.Instance.GetPlayerLeague();
		if (playerLeagueConfig != null)
		{
			playerLeagueInternalName = playerLeagueConfig.Name;
		}
		return Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find(l => l.LeagueInternalName.Equals(playerLeagueInternalName));
	}
}

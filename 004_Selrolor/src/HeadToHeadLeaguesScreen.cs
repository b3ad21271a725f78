using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Head-to-head in leagues: the rival to play and the running matches, and the rival/team texts the rows and popups share
public class HeadToHeadLeaguesScreen : AbstractScreen
{
	[SerializeField]
	private HeadToHeadLeaguesScreenPlay play;

	[SerializeField]
	private HeadToHeadLeaguesScreenRivals rivals;

	public void Refresh()
	{
		play.Refresh(StartGame, null);
		rivals.Refresh(StartGame);
	}

	private void StartGame(HeadToHeadRivalData rival)
	{
		Singleton<BelviniaManager>.Instance.SetCurrentHeadToHeadRival(rival);
		Singleton<BelviniaManager>.Instance.PlayRivalStarted(rival);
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

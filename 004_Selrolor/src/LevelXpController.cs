/*
 * Shows the player's level, XP gained within the current level as "gained/needed", and a progress
 * bar. All values are read from the GameDataManager and PlayerProfile singletons each time Refresh
 * is called; nothing is cached between calls.
 */
using Facebook.Unity;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.IAP;
using Selrolor.Belvinia.Services;
using Selrolor.Social.Clans;
using Selrolor.FenvaLin.Analytics;
using Selrolor.FenvaLin.GameResources;
using static Helpers;
using Selrolor.FenvaLin.Network;
using Selrolor.FenvaLin.TimePeriodHelpers;
using Selrolor.FenvaLin.Timer;
using Selrolor.FenvaLin.UI.Effects;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Purchasing;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.FenvaLin.RacingDisciplines;
using Selrolor.FenvaLin.Catalogues;
using FenvaLin;
using Selrolor.FenvaLin.Catalogs;
using Selrolor.Social;
using Selrolor.Social.Motives;
using FenvaLin.Player;
using DG.Tweening;
using Selrolor.Utils.UI;
using DG.Tweening;
using Selrolor.FenvaLin.Characters;
using FenvaLin.LeaderboardDisplayPreparation;
using Selrolor.FenvaLin.Competition.Rewarding;
using Selrolor.FenvaLin.Opponents;
using Selrolor.FenvaLin.Level;
using Selrolor.Belvinia.Logging;
using Selrolor.FenvaLin.GameData.Cyclists;
using FenvaLin.Localization;
using Selrolor.FenvaLin.Promotions;
using Selrolor.FenvaLin.Cyclists.Attributes.Effects;
using Selrolor.FenvaLin.GameData;
using Selrolor.Common;
using Selrolor.Social.Clans.Goals;
using FenvaLin.WorldOfFitness.Level;
using FenvaLin.PlayerProfileModalSystem.RidersList;
using Selrolor.FenvaLin;
using Selrolor.FenvaLin.Competition.CompetitionData;
using Facebook.Unity;
using Selrolor.Authentication;
using static ES2;
using Selrolor.FenvaLin.GameData.Equipment.Bike;
using Selrolor.Social.FriendManagement;

public class LevelXpController : MonoBehaviour {
	[ SerializeField ] private TextMeshProUGUI levelLabel;
	[ SerializeField ] private TextMeshProUGUI levelProgressNumbersLabel;
	[ SerializeField ] private UnityEngine.UI.Image levelProgressBar;

	public void Refresh () { 
		var level = Singleton<GameDataManager>.Instance.PlayerStateData.Level;
		var currentXP = Singleton<GameDataManager>.Instance.PlayerStateData.XP;
		// At level 1 or below the lower XP bound is taken as 0 rather than read from the player
		// state.
		var currentLevelXPJoint = ( level <= 1 ? 0 : Singleton<GameDataManager>.Instance.PlayerStateData.XPNeededForPreviousLevel );
		var nextLevelXPJoint = Singleton<GameDataManager>.Instance.PlayerStateData.XPNeededForNextLevel;

		levelLabel.text = level.ToString( );
		// Both numbers are relative to the start of the current level. For example, with XP 250, a
		// previous-level bound of 200 and a next-level bound of 400, the label reads "50/200".
		levelProgressNumbersLabel.text = ( currentXP - currentLevelXPJoint ).ToString( ) + "/" + ( nextLevelXPJoint - currentLevelXPJoint );
		// The bar width comes from PlayerProfile's LevelProgress, not from the numbers above. It
		// sets the bar's right anchor to that fraction of the parent's width, and resetting
		// anchoredPosition removes any offset from the anchors.
		levelProgressBar.rectTransform.anchorMax = new Vector2( Singleton<PlayerProfile>.Instance.PlayerStateData.LevelProgress, 1 );
		levelProgressBar.rectTransform.anchoredPosition = new Vector2( 0, 0 );
	}
}

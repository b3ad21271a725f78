/*
 * Shows the play tab of a head-to-head screen: reward labels for the player's league, then a fake
 * "searching for opponent" animation until a real rival is shown. Start fills the soft, XP, fans
 * and up to three bike-part reward labels once. Update runs a loading phase each frame, spinning
 * icons and shuffling random names and stats. That phase ends only after at least
 * opponentLoadingMinTime seconds have passed and OpponentChosen has supplied a rival. SetOpponent
 * then draws the rival. Refresh must be called to hand in the start-game callback and tutorial
 * state that PlayTapped and the play-button lock rely on.
 */
using System;
using Selrolor.FenvaLin;
using Facebook.Unity;
using Selrolor.Belvinia.Entities;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Random = UnityEngine.Random;


public class HeadToHeadLeaguesScreenPlay : MonoBehaviour {
	[SerializeField] GameObject mainContainerParent = null;
	[SerializeField] GameObject tooManyRivalsInfoParent = null;

	[SerializeField] Sprite loaderSprite = null;
	[SerializeField] Sprite profileDefaultSprite = null;

	[SerializeField] Image loaderIcon = null;
	[SerializeField] Image avatarIcon = null;
	[SerializeField] Image flagIcon = null;
	[SerializeField] Image jerseyIcon = null;

	[SerializeField] TextMeshProUGUI nameLabel = null;
	[SerializeField] TextMeshProUGUI paramsLabel = null;

	[SerializeField] TextMeshProUGUI softReward = null;
	[SerializeField] TextMeshProUGUI xpReward = null;
	[SerializeField] TextMeshProUGUI fansReward = null;
	[SerializeField] TextMeshProUGUI bikePartsReward1 = null;
	[SerializeField] TextMeshProUGUI bikePartsReward2 = null;
	[SerializeField] TextMeshProUGUI bikePartsReward3 = null;
	[SerializeField] Image bikePartsRewardIcon1 = null;
	[SerializeField] Image bikePartsRewardIcon2 = null;
	[SerializeField] Image bikePartsRewardIcon3 = null;

	[SerializeField] Button playButton = null;

	/// <summary>
	/// Minimum number of seconds the loading animation stays up, even when a rival arrives sooner.
	/// </summary>
	float opponentLoadingMinTime = 4.0f;

	private Action<HeadToHeadRivalData> startGameCallback = null;

	/// <summary>
	/// Counts down from opponentLoadingMinTime in unscaled seconds; it may go negative, which only
	/// means the minimum time has passed.
	/// </summary>
	float opponentLoadingTimer = 0;
	/// <summary>
	/// Throttles how often the placeholder name and stats are reshuffled, to about every 0.1
	/// seconds.
	/// </summary>
	float opponentLoadingParamsUpdateTimer = 0;
	/// <summary>
	/// Set by OpponentChosen; the loading phase cannot end while this is false.
	/// </summary>
	bool opponentLoaded = false;
	/// <summary>
	/// Set only by SetOpponent when a non-null rival was drawn; once true, Update stops the loading
	/// phase.
	/// </summary>
	bool rivalSelectedAndLoaded = false;

	// data
	HeadToHeadRivalData selectedRival = null;

	TutorialData currentTutorialData = null;

	void Start() {
		// Restarts the minimum loading time each time this component starts.
		opponentLoadingTimer = opponentLoadingMinTime;

		rivalSelectedAndLoaded = false;

		// Falls back to the first configured league's name when BelviniaManager reports no player
		// league.
		string playerLeagueInternalName = Singleton<GameDataManager>.Instance.LeagueInfoList[0].Name;
		var playerLeagueConfig = Singleton<BelviniaManager>.Instance.GetPlayerLeague();
		if (playerLeagueConfig != null) {
			playerLeagueInternalName = playerLeagueConfig.Name;
		}

		var leagueStaticData = Singleton<GameDataManager>.Instance.LeagueStaticDataList.Find(l => l.LeagueInternalName.Equals(playerLeagueInternalName));
		if (leagueStaticData != null) {
			softReward.text = "+" + leagueStaticData.HeadToHeadMatchSoftReward + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_SHOP_SOFT_CURRENCY").ToLower();
			xpReward.text = "+" + leagueStaticData.HeadToHeadMatchXpReward + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_XP_POINTS").ToLower();
			fansReward.text = "+" + leagueStaticData.HeadToHeadMatchFansReward + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_FANS").ToLower();

			// Only the first three possible rewards are shown; SetupBikePartReward hides any slot
			// that gets null, so fewer than three rewards leaves slots hidden.
			var possibleRewards = BikeManager.GetAllPossibleRewards(Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RewardBikeConf, Singleton<GameDataManager>.Instance.HeadToHeadStaticData.RewardBikeCount);

			SetupBikePartReward(bikePartsReward1, bikePartsRewardIcon1, possibleRewards.Count > 0 ? possibleRewards[0] : null);
			SetupBikePartReward(bikePartsReward2, bikePartsRewardIcon2, possibleRewards.Count > 1 ? possibleRewards[1] : null);
			SetupBikePartReward(bikePartsReward3, bikePartsRewardIcon3, possibleRewards.Count > 2 ? possibleRewards[2] : null);
		}
	}

	void Update() {
		bool tooManyGames = Singleton<BelviniaManager>.Instance.ShouldBlockNewHeadToHeadRivals();

		// this probably shouldn't be here and not be in OnUpdate but it works and UIScreen is... uh yeah
		mainContainerParent.SetActive(!tooManyGames);
		tooManyRivalsInfoParent.SetActive(tooManyGames);

		// During a ONE_ON_ONE tutorial the play button is disabled at step 0 or below and at step
		// 10; with no tutorial data it is always enabled.
		bool blockPlay = currentTutorialData != null && currentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE && (currentTutorialData.CurrentStep <= 0 || currentTutorialData.CurrentStep == 10);

		playButton.enabled = !blockPlay;

		if (!rivalSelectedAndLoaded) {
			// Stays true while the minimum time remains or no rival has arrived. It is read before
			// the timer is decremented, so the frame on which the timer crosses zero still
			// animates.
			bool shouldCountdown = (opponentLoadingTimer > 0 || !opponentLoaded);
			// Unscaled time keeps the countdown and animation running even when Time.timeScale is
			// changed.
			opponentLoadingTimer -= Time.unscaledDeltaTime;

			opponentLoadingParamsUpdateTimer -= Time.unscaledDeltaTime;

			// While loading, flag and jersey show the loader sprite, and the avatar shows the
			// default profile picture.
			if (shouldCountdown) {
				flagIcon.sprite = loaderSprite;
				jerseyIcon.sprite = loaderSprite;
				avatarIcon.sprite = profileDefaultSprite;

				loaderIcon.transform.parent.gameObject.SetActive(true);
				// The loader turns at 200 degrees per second, and the flag and jersey at 100;
				// SetOpponent resets the flag and jersey rotation to zero.
				loaderIcon.transform.localEulerAngles += new Vector3(0, 0, Time.unscaledDeltaTime * 200f);
				flagIcon.transform.localEulerAngles += new Vector3(0, 0, Time.unscaledDeltaTime * 100f);
				jerseyIcon.transform.localEulerAngles += new Vector3(0, 0, Time.unscaledDeltaTime * 100f);

				if (opponentLoadingParamsUpdateTimer <= 0) {
					opponentLoadingParamsUpdateTimer = 0.1f;

					// Random.Range with ints excludes the upper bound, so any index from 0 to
					// Count - 1 can be picked.
					nameLabel.text = Singleton<GameDataManager>.Instance.TournamentsFakePlayerList[Random.Range(0, Singleton<GameDataManager>.Instance.TournamentsFakePlayerList.Count)].Name;
					// Placeholder stats: first value 10 to 98, second 5 to 49, a random league
					// name, and a count from 10000 to 99998.
					HeadToHeadLeaguesScreen.SetParamsText(paramsLabel, Random.Range(10, 99), Random.Range(5, 50), Singleton<GameDataManager>.Instance.LeagueInfoList[Random.Range(0, Singleton<GameDataManager>.Instance.LeagueInfoList.Count)].Name, Random.Range(10000, 99999), false);
				}
			} else {
				SetOpponent();
			}
		}
	}

	/// <summary>
	/// Stores the callback that PlayTapped invokes and the tutorial state that Update and
	/// PlayTapped check; it neither redraws nor resets the loading phase.
	/// </summary>
	public void Refresh(Action<HeadToHeadRivalData> _startGameCallback, TutorialData _tutorialData) {
		startGameCallback = _startGameCallback;
		currentTutorialData = _tutorialData;
	}

	/// <summary>
	/// Only records the rival; Update switches from the loading view once opponentLoadingMinTime
	/// has also run out.
	/// </summary>
	public void OpponentChosen(HeadToHeadRivalData rival) {
		opponentLoaded = true;

		selectedRival = rival;
	}

	/// <summary>
	/// Hides the loader and draws the rival's flag, jersey, name and stats. If no rival is set it
	/// logs an error and leaves rivalSelectedAndLoaded false, so Update reaches this path again on
	/// later frames.
	/// </summary>
	void SetOpponent() {
		if (selectedRival != null) {
			loaderIcon.transform.parent.gameObject.SetActive(false);

			flagIcon.transform.localEulerAngles = Vector3.zero;
			jerseyIcon.transform.localEulerAngles = Vector3.zero;

			// The avatar is loaded asynchronously and set in the callback; a rival without a
			// FacebookId keeps the default profile sprite from the loading phase.
			if (selectedRival.FacebookId != null) {
				Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(selectedRival.FacebookId, (texture) => {
					HeadToHeadLeaguesScreen.FacebookAvatarLoaded(texture, avatarIcon);
				});
			}

			SpriteLoader.LoadSprite(flagIcon, "flagssmall-gfx", selectedRival.Nationality, false, false);
			// A jersey value of 0 is mapped to the sprite name "23"; any other value is used as
			// its own string.
			SpriteLoader.LoadSprite(jerseyIcon, "teamjerseys-gfx", selectedRival.Jersey == 0 ? 23.ToString() : selectedRival.Jersey.ToString(), false, false);

			nameLabel.text = selectedRival.Name;
			HeadToHeadLeaguesScreen.SetParamsText(paramsLabel, selectedRival.TeamRating, selectedRival.BikeLevel, selectedRival.LeagueInternalName, selectedRival.FansCount, false);

			rivalSelectedAndLoaded = true;
		} else {
			Debug.LogError("HeadToHeadLeaguesScreenPlay::SetOpponent - rival is null");
		}
	}

	public bool IsRivalSelected() {
		return (selectedRival != null);
	}

	public string GetSelectedRivalProfileId() {
		return (selectedRival != null ? selectedRival.ProfileId : null);
	}

	public void ScoutTapped() {
		if (selectedRival != null) {
			ScreenManager.Instance.HeadToHeadScoutingModal.Setup(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeam, selectedRival);
		}
	}

	/// <summary>
	/// In a tutorial, step 1 or 11 is advanced first. The range check then runs on the possibly
	/// advanced step, and steps 6 to 33 return without starting the game.
	/// </summary>
	public void PlayTapped() {
		if (currentTutorialData != null) {
			if (currentTutorialData.CurrentStep == 1 || currentTutorialData.CurrentStep == 11) {
				currentTutorialData.NextStep();
			}

			if (currentTutorialData.CurrentStep > 5 && currentTutorialData.CurrentStep < 34) {
				return;
			}
		}

		startGameCallback(selectedRival);
	}

	/// <summary>
	/// Shows one bike-part reward slot, or hides both its label and icon when reward is null. The
	/// item type's enum name is used as the localization key.
	/// </summary>
	void SetupBikePartReward(TextMeshProUGUI label, Image image, BikePartItemReward reward) {
		if (reward != null) {
			label.gameObject.SetActive(true);
			image.gameObject.SetActive(true);

			label.text = "+" + reward.Quantity.ToString() + " " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString(reward.Item.Type.ToString()).ToLower();

			SpriteLoader.LoadSprite(image, reward.Item.BundleName, reward.Item.ImageName, false, false);
		} else {
			label.gameObject.SetActive(false);
			image.gameObject.SetActive(false);
		}
	}
}

/*
 * Manages the pack-event hub by choosing which sub-screen to show, the start screen or the rewards
 * screen, with the last-race results overlay on top, all driven by CurrentPackEventData in
 * MultiplayerStateData. Setup is the entry point and calls itself again through ForceSetupNewEvent
 * and through the rewards-claimed callback, so a finished event moves straight into the next one.
 * ForceSetupNewEvent refreshes and saves the player's event data, then either sets up again or
 * leaves for the main menu when no event is running. The two static helpers pick background and
 * topology sprites from the stage's subtype.
 */
using Selrolor;
using Selrolor.Services.Dto;
using Selrolor.Utils;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
	public class PackEventController : MonoBehaviour
	{
		/*
		 * screens
		 */
		[SerializeField]
		private PackEventResultsScreen resultsScreen;
		 
		[SerializeField]
		private PackEventStartScreen startScreen;
		
		[SerializeField]
		private PackEventRewardsScreen rewardsScreen;

		[SerializeField]
		private Image background;

		[SerializeField]
		private Image background2;

		[SerializeField]
		private Image topologyImage;



		/*
		 *sprites
		 */
		[SerializeField]
		private Sprite bgFlatSprite;

		[SerializeField]
		private Sprite bgBumpySprite;
		
		[SerializeField]
		private Sprite bgMountainousSprite;

		[SerializeField]
		private Sprite topologyFlatSprite;

		[SerializeField]
		private Sprite topologyBumpySprite;
		
		[SerializeField]
		private Sprite topologyMountainousSprite;

        /*
        * public methods
        */
		 
		public void Setup()
		{
			// The results overlay is shown only when the last race left team entries;
			// ContinueFromResultsTapped empties that list so the overlay stays hidden on the next
			// Setup.
			if (GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData != null &&
			    GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeams.Count > 0)
			{
				resultsScreen.gameObject.SetActive(true);
				resultsScreen.Setup();
			}
			else
			{
				resultsScreen.gameObject.SetActive(false);
			}
			
			if (GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData == null)
			{
				// When no event data exists, one is started here; if it is still null afterwards,
				// ForceSetupNewEvent takes over.
				GameDataManager.Instance.MultiplayerStateData.StartPackEvent();
			}
			
			PackEventData data = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData;
			if (data == null)
			{
				ForceSetupNewEvent();
				return;
			}
			
			// The rewards screen appears only when the event is outdated, its static data is
			// present, and it is ready to claim. If any of these is false, the start screen is
			// shown.
			bool isPlayersPackEventOutdated = GameDataManager.Instance.MultiplayerStateData.IsPlayerPackEventOutdated()
			                                  && data.StaticData != null;
			bool isOutdatedSeasonReadyToClaim =
				GameDataManager.Instance.MultiplayerStateData.IsPlayerPackEventOutdatedAndReadyToClaim();

			bool showRewardsScreen = isPlayersPackEventOutdated && isOutdatedSeasonReadyToClaim;

			// A claimable event with no won pack has nothing to hand out, so analytics are sent
			// and a new event is set up in place of the rewards screen.
			if (showRewardsScreen && CheckIfShouldSetupNewEvent())
			{
                if(data != null)
                    data.SendEventAnalytics(null);
                ForceSetupNewEvent();
                return;
			}

			startScreen.gameObject.SetActive(!showRewardsScreen);
			rewardsScreen.gameObject.SetActive(showRewardsScreen);

			if (data != null && data.StaticData != null)
            {
                LoadCorrectBackgroundImage(background, bgFlatSprite, bgBumpySprite, bgMountainousSprite, data.StaticData);
                LoadCorrectBackgroundImage(background2, bgFlatSprite, bgBumpySprite, bgMountainousSprite, data.StaticData);
                SetCorrectEtapeType(topologyImage, topologyFlatSprite, topologyBumpySprite, topologyMountainousSprite,
                    data.StaticData);
            }
            // The start screen receives ChangeToRewardScreen as its callback. The rewards screen's
            // callback runs Setup again whatever the claim result, and that also resets the
            // rewards screen's claim guard.
            startScreen.Setup(data, ChangeToRewardScreen);
            rewardsScreen.Setup(success => {
                Setup();
            }, data.GetWonPack(), data != null?data.StaticData:null);
			
		}
		 
		public void ChangeToStartScreen(bool toStartScreen = true)
		{
			startScreen.gameObject.SetActive(toStartScreen);
			rewardsScreen.gameObject.SetActive(!toStartScreen);
		}
		 
		public void ChangeToRewardScreen()
		{
			// If a won pack exists, the rewards screen is shown; otherwise the event is replaced
			// with a new one.
			if (!CheckIfShouldSetupNewEvent())
			{
				ChangeToStartScreen(false);
				return;
			}

			ForceSetupNewEvent();
		}

		private bool CheckIfShouldSetupNewEvent()
		{
			if (GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData == null ||
			    GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.GetWonPack() == null)
			{
				return true;
			}

			return false;
		}

		private void ForceSetupNewEvent()
		{
            // The order matters: the player's event data is updated, then the current event is
            // cleared and saved, so the next Setup starts from no current event and calls
            // StartPackEvent.
            GameDataManager.Instance.MultiplayerStateData.UpdatePlayerPackEventData();
            GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData = null;
            GameDataManager.Instance.MultiplayerStateData.Save(true);
		    
            if (!GameDataManager.Instance.MultiplayerStateData.IsPackEventOngoing())
            {
                SceneRedirector.LoadScene("MainMenu", "menu-scene");
            }
            else
            {
                Setup();
            }			 	
		}

		public void ContinueFromResultsTapped()
		{
			// Both lists are cleared, not only hidden, because Setup decides whether to show
			// results from LastRaceTeams. Requires CurrentPackEventData to be non-null.
			GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeams.Clear();
			GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeamsPositions.Clear();
			resultsScreen.gameObject.SetActive(false);
		}

		/// <summary>
		/// A null staticData leaves the image unchanged. An unknown etape id loads the default
		/// weekly-event background in place of a subtype sprite.
		/// </summary>
		public static void LoadCorrectBackgroundImage(Image bg, Sprite flat, Sprite bumpy, Sprite mountain, PackEventStaticData staticData)
		{
			if (staticData != null)
			{
				EtapeStaticData etapeStaticData = GameDataManager.Instance.CareerStaticData.FindEtapeStaticData(staticData.StageEtapeId);
				if (etapeStaticData != null)
				{
					// NORMAL_MOUNTAIN maps to mountain and NORMAL_BUMPY to bumpy; every other
					// subtype falls through to flat.
					bg.sprite = etapeStaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN
						? mountain
						: etapeStaticData.SubType == EtapeSubType.NORMAL_BUMPY ? bumpy : flat;
				}
				else
				{
					SpriteLoader.LoadSprite(bg, "weekly-event-bg-gfx", "weeklyEvent_bg");
				}
			}
		}

		/// <summary>
		/// staticData must be non-null, since it is read without a check; Setup calls this only
		/// after checking StaticData. When the etape is not found, the topology image is hidden.
		/// </summary>
		public static void SetCorrectEtapeType(Image image, Sprite flat, Sprite bumpy, Sprite mountain, PackEventStaticData staticData)
		{
			EtapeStaticData etapeStaticData = GameDataManager.Instance.CareerStaticData.FindEtapeStaticData(staticData.StageEtapeId);
			if (etapeStaticData != null)
			{
				image.gameObject.SetActive(true);
				image.sprite = etapeStaticData.SubType == EtapeSubType.NORMAL_MOUNTAIN
					? mountain
					: etapeStaticData.SubType == EtapeSubType.NORMAL_BUMPY ? bumpy : flat;
			}
			else
			{
				image.gameObject.SetActive(false);
			}
		}
		
	}
}

/*
 * Drives the start screen of a timed pack event. Awake instantiates the packs view once, and
 * Setup, which relies on that view, stores the event data and a callback, fills the labels, logo
 * and packs view, and resets to the default view. StartButtonTapped switches to team selection,
 * and BackButtonTapped switches back. LetsButtonTapped launches the event stage when the player
 * has enough tour tickets and opens the not-enough-stamina modal otherwise. Every frame the
 * countdown is checked, the time label is refreshed about once a second, and the rewards-screen
 * callback runs once the time left reaches zero.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
	public class PackEventStartScreen : MonoBehaviour {

		[SerializeField] private GameObject packsViewPrefab;
		[SerializeField] private Transform packsViewInstantiationParent;
		[SerializeField] private TextMeshProUGUI eventNameLabel;
		[SerializeField] private TextMeshProUGUI eventDescriptionLabel;
		[SerializeField] private TextMeshProUGUI timeLeftLabel;
		[SerializeField] private Image logo;
		[SerializeField] private GameObject defaultParent;
		[SerializeField] private GameObject startButton;

		private PackEventPacksView packView;

		[SerializeField] private GameObject teamSelectionParent;
		[SerializeField] private TeamController teamController;
		[SerializeField] private GameObject letsGoButton;
		
		private PackEventData packEventData;

		/// <summary>
		/// Seconds left, in unscaled time, until the next time-label refresh. Starting at 0 makes
		/// the first check refresh at once.
		/// </summary>
		private float updateTimer = 0;
		private Action changeToRewardsScreenDelegate;

		private void Awake() {
			GameObject packsViewGO = Instantiate<GameObject>(packsViewPrefab, packsViewInstantiationParent);
			packView = packsViewGO.GetComponent<PackEventPacksView>();
		}

		private void Update() {
			UpdateTimeLeft();
		}
		
		/// <summary>
		/// A null _packEventData only logs an error. The callback is still stored and the team
		/// selection hidden, so Update may still call the callback when time runs out.
		/// </summary>
		public void Setup(PackEventData _packEventData, Action _changeToRewardsScreenDelegate) {

			packEventData = _packEventData;
			changeToRewardsScreenDelegate = _changeToRewardsScreenDelegate;
			
			ShowTeamSelection(false);
			
			if(packEventData != null) {
				eventNameLabel.text = packEventData.StaticData.EventNameLocalized;
				eventDescriptionLabel.text = Singleton<global::FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_PACK_EVENT_DESCRIPTION");

				packView.Setup(packEventData.StaticData, packEventData.CurrentScore);
				
				startButton.SetActive(true);
				letsGoButton.SetActive(false);
				
				// A LogoName of "0" hides the logo; any other name is loaded from the
				// logos-default-gfx bundle.
				if(packEventData.StaticData.LogoName.Equals("0")) {
					logo.gameObject.SetActive(false);
				} else {
					logo.gameObject.SetActive(true);
					global::FenvaLin.ResourcesManagement.Loading.SpriteLoader.LoadSprite(logo, "logos-default-gfx", packEventData.StaticData.LogoName, false);
				}
				
				// Runs one countdown step now; it rewrites the label only if updateTimer has
				// already run out.
				UpdateTimeLeft();
			} else {
				Debug.LogError("PackEventStartScreen::Setup - packEventData is null!");
			}
		}

		private void UpdateTimeLeft() {
			updateTimer -= Time.unscaledDeltaTime;
			if(updateTimer <= 0) {
				// Adding 1 instead of setting it keeps refreshes about a second apart even when a
				// frame overshoots; for example, at -0.02 the next refresh comes 0.98 seconds
				// later.
				updateTimer += 1;
				TimeSpan timeLeft = GameDataManager.Instance.MultiplayerStateData.GetPackEventTimeLeft();
				if(timeLeft.TotalSeconds > 0d) {
					timeLeftLabel.text = Helpers.GetTimeLeftString(timeLeft);
				} else {
					// Once time is up, the callback fires on every tick, about once a second, for
					// as long as this component keeps updating.
					if(changeToRewardsScreenDelegate != null) {
						changeToRewardsScreenDelegate();
					}
				}
			}
		}

		/// <summary>
		/// The two views exclude each other: defaultParent, the packs view and the start button on
		/// one side, and the team selection and lets-go button on the other.
		/// </summary>
		private void ShowTeamSelection(bool show = true) {
			defaultParent.SetActive(!show);
			packView.gameObject.SetActive(!show);
			startButton.SetActive(!show);
			
			teamSelectionParent.SetActive(show);
			letsGoButton.SetActive(show);
		}

		public void StartButtonTapped() {
			// InitInside runs before the team list is shown. The preselected team comes from
			// MultiplayerStateData.SelectedTeamNumber.
			Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
			ShowTeamSelection();
			teamController.SetSelectedTeam(Singleton<GameDataManager>.Instance.MultiplayerStateData.SelectedTeamNumber);
		}
		
		public void LetsButtonTapped() {
			Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
			// Launching requires TourTickets to be at least GameplayPlaypassCost; for example, 3
			// tickets against a cost of 3 is enough.
			if (Singleton<GameDataManager>.Instance.PlayerStateData.TourTickets >= GameDataManager.Instance.HeadToHeadStaticData.GameplayPlaypassCost)
			{
				GameDataManager.Instance.MultiplayerStateData.LaunchPackEventStage(GameDataManager.Instance.MultiplayerStateData.SelectedTeamNumber);
				SceneRedirector.LoadScene("Gameplay", "gameplay-scene");
			}
			else
			{
				ScreenManager.Instance.NotEnoughStaminaModal.SetModalType();
				// The confirm callback is set to a no-op before the modal opens, which replaces
				// any callback an earlier caller left on it.
				ScreenManager.Instance.NotEnoughStaminaModal.confirmCallback = delegate
				{
				};
				ScreenManager.Instance.OpenInteractiveElement(ScreenManager.Instance.NotEnoughStaminaModal);
			}
		}

		public void BackButtonTapped() {
			ShowTeamSelection(false);
		}
	}
}

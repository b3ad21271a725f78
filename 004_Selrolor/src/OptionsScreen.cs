/*
 * Drives the options screen: sound, music and push-notification toggles, Facebook account attach
 * and logout, the profile ID label, and the entry point for renaming the team. Awake wires the
 * buttons and syncs each toggle's look with the current setting in SoundManager or
 * GameDataManager. TransitionIn and failed logins call updateLogged, which hides the loading
 * overlay and picks the logged-in or login panel. Both successful Facebook flows, and a failed
 * logout, end in ReloadGame, which reloads StartScene with the main screen as its redirect target.
 */
using System;
using Selrolor.Authentication;
using FenvaLin.Localization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Selrolor;
using FenvaLin.Account;
using FenvaLin.Player;
using UnityEngine.SceneManagement;

public class OptionsScreen : AbstractScreen
{
	public GameObject FBLoggedContainer;
	public GameObject FBLogInContainer;
	public Image AvatarImage;
	public TMPro.TextMeshProUGUI LabelName;
	public TMPro.TextMeshProUGUI LabelProfileId;
	public SliderButton ButtonMusic;
	public SliderButton ButtonNotifications;
	public SliderButton ButtonSFX;
	public Button ButtonLogin;
	public Button ButtonLogOut;

	[SerializeField]
	private TMPro.TextMeshProUGUI teamName;

	[SerializeField]
	private GameObject changeTeamNameButtonParent;

	[SerializeField]
	private GameObject changeTeamNameDisabledState;

	void Awake()
	{
		// Listeners added from script are cleared before new ones are added, so running Awake
		// again on the same buttons does not make one click toggle twice.
		ButtonSFX.button.onClick.RemoveAllListeners();
		ButtonNotifications.button.onClick.RemoveAllListeners();
		ButtonMusic.button.onClick.RemoveAllListeners();

		ButtonSFX.button.onClick.AddListener(() => ToggleSFX());
		ButtonNotifications.button.onClick.AddListener(() => ToggleNotifications());
		ButtonMusic.button.onClick.AddListener(() => ToggleMusic());

		// Reset comes before Enable or Disable, so each slider starts from a known state before it
		// is set to match the stored setting.
		ButtonSFX.Reset();
		ButtonNotifications.Reset();
		ButtonMusic.Reset();

		if(Singleton<SoundManager>.Instance.SoundOn)
			ButtonSFX.Enable();
		else
			ButtonSFX.Disable();

		if(Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn)
			ButtonNotifications.Enable();
		else
			ButtonNotifications.Disable();

		if(Singleton<SoundManager>.Instance.MusicOn)
			ButtonMusic.Enable();
		else
			ButtonMusic.Disable();

		// fb
		ButtonLogin.onClick.RemoveAllListeners();
		ButtonLogOut.onClick.RemoveAllListeners();

		ButtonLogin.onClick.AddListener(() => OnFacebookLogin());
		ButtonLogOut.onClick.AddListener(() => OnFacebookLogout());

	// The disabled-state overlay uses the same WasNameChanged check that ChangeTeamNameTapped
	// uses, so the greyed look matches whether a tap can still open the rename screen.
	changeTeamNameDisabledState.SetActive(PlayerProfile.Instance.WasNameChanged());
	teamName.text = PlayerProfile.Instance.UniqueTeamName;
	}

	void OnFacebookLogin()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
		// The overlay stays up until the game reloads on success, or until updateLogged hides it
		// on failure.
		screenManager.LoadingScreen.SetActive(true);
		AccountFlowManager.Instance.AttachFacebook(ScreenManager.Instance.LoadingScreen, () => {
			ReloadGame();
		}, (ex) => {
			var title = LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_HEADER");
			var description = LocalizationManager.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_DESCRIPTION");
			var confirmButtonText = LocalizationManager.Instance.GetLocalizedString("ID_BACK");
			var modal = ModalManager.Instance.GetModal<GenericInformationPopup>("ServerError");
			modal.Setup(title, description, confirmButtonText);
			modal.confirmCallback = null;
			modal.TransitionIn();
			// updateLogged hides the loading overlay and redraws the panels for whatever login
			// state is left after the failed attach.
			updateLogged();
			Debug.LogError("[OptionScreen] Can't check if FB account created: " + ex.Message);
		});
	}

	void OnFacebookLogout()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

		AccountFlowManager.Instance.LogoutFacebook(() => {
			// PlayerPrefs are wiped only on a successful logout; the failure callback reloads with
			// the stored prefs left as they are.
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();
			ReloadGame();
		}, ex => ReloadGame());
	}

	/// <summary>
	/// Clearing isDynamicDataLoaded and setting the redirect to MAIN before loading means
	/// StartScene begins again from a fresh load. LoadSceneMode.Single unloads every scene that is
	/// open, this one included.
	/// </summary>
	void ReloadGame() {
		Singleton<GameDataManager>.Instance.isDynamicDataLoaded = false;
		FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;

		SceneManager.LoadScene("StartScene", LoadSceneMode.Single);
	}

	public void OpenInfoModal(AbstractModalController modal)
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
		screenManager.OpenInteractiveElement(modal);
	}

	private void ToggleSFX()
	{
		// The new value is the negation of the stored flag, not the slider's look. The select
		// sound plays only after SoundOn is updated.
		bool turnSoundOn = !Singleton<SoundManager>.Instance.SoundOn;

		if(turnSoundOn)
			ButtonSFX.Enable();
		else
			ButtonSFX.Disable();

		Singleton<SoundManager>.Instance.SoundOn = turnSoundOn;
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
	}

	private void ToggleNotifications()
	{
		bool turnNotificationsOn = !Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn;

		if(turnNotificationsOn)
			ButtonNotifications.Enable();
		else
			ButtonNotifications.Disable();

		Singleton<GameDataManager>.Instance.PlayerStateData.PushNotificationsOn = turnNotificationsOn;
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
	}

	private void ToggleMusic()
	{
		Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
		// Unlike the other two toggles, this one plays the select sound before the music setting
		// changes.
		bool turnMusicOn = !Singleton<SoundManager>.Instance.MusicOn;

		if(turnMusicOn)
			ButtonMusic.Enable();
		else
			ButtonMusic.Disable();

		Singleton<SoundManager>.Instance.MusicOn = turnMusicOn;
	}

	public override void TransitionIn()
	{
		base.TransitionIn();
		updateLogged();
	}

	/// <summary>
	/// The profile ID label is written in both branches. If the picture is missing or is not a
	/// Texture2D, the avatar keeps its previous sprite while the name label is still updated.
	/// </summary>
	void updateLogged() {
		screenManager.LoadingScreen.SetActive(false);
		if (FacebookLogin.Instance.IsLoggedIn)
		{
			FBLoggedContainer.SetActive(true);
			FBLogInContainer.SetActive(false);

			Texture2D profilePicture = FacebookManager.Instance.GetProfilePicture() as Texture2D;
			if (profilePicture != null)
			{
				AvatarImage.sprite = Sprite.Create (profilePicture, new Rect (0, 0, profilePicture.width, profilePicture.height), new Vector2(profilePicture.width, profilePicture.height));
			}
			LabelName.text = FacebookManager.Instance.GetUserName();
		}
		else
		{
			FBLoggedContainer.SetActive(false);
			FBLogInContainer.SetActive(true);
		}

		LabelProfileId.text = "ID: " + PlayerProfile.Instance.GetProfile().Id;
	}

	public void ChangeTeamNameTapped()
	{
		// A team can be renamed only once; after WasNameChanged returns true, tapping does
		// nothing.
		if (!PlayerProfile.Instance.WasNameChanged())
			(ScreenManager.Instance as FENVALINScreenManager).GoToTeamNameChangeScreen();
	}
}

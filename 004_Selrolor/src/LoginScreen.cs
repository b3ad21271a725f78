/*
 * Drives the login scene: a team name is typed and checked for uniqueness on the server, Facebook
 * can optionally be attached, and the flow ends by reloading StartScene or running the bundle
 * loader. Awake routes BelviniaManager's error and connection callbacks to modals and prefills the
 * name field. ValidateTeamName uppercases the name, ignores unchanged text, resets visuals for an
 * empty name and otherwise sends an async check whose answer OnTeamNameValidated shows.
 * forceReloadAfterTypingTeamName carries state from the Facebook callback to GoToFacebookScreen.
 */
using UnityEngine;
using UnityEngine.UI;
using Selrolor.Belvinia.Entities;
using FenvaLin.Account;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.Player;
using FenvaLin.Localization;
using System;
using UnityEngine.SceneManagement;

public class LoginScreen : MonoBehaviour
{
    public GameObject TeamNameScreen;
    public GameObject FacebookScreen;
    public GameObject Loading;
    public GameObject MergePopup;
    public GameObject NoAccountPopup;
    public GameObject FacebookAnchor;
    public GameObject TypeNameLabel;
    public Button ConfirmButton;
    public GameObject GreenTick, RedTick;
    public InputField InputField;
    public Text InputFieldText;
    public Sprite ConfirmButtonGreen, ConfirmButtonGrey, InputFieldRed, InputFieldGreen, InputFieldWhite;
    public Color TeamNameCorrectColor, TeamNameWrongColor, TeamNameInitialColor;

    [SerializeField]
    protected BelviniaBundleBaseLoader Loader;

    /// <summary>
    /// Last name sent for validation; used to skip repeat checks and as the name saved to the
    /// profile.
    /// </summary>
    private string lastName;
    /// <summary>
    /// Set when Facebook is attached while no team name exists; GoToFacebookScreen then reloads
    /// instead of continuing.
    /// </summary>
    private bool forceReloadAfterTypingTeamName = false;

    private AbstractModalController _ServerErrorModal;
    /// <summary>
    /// Looked up lazily; stays null and is retried on later access while ModalManager has no
    /// instance.
    /// </summary>
    private AbstractModalController ServerErrorModal
    {
        get
        {
            if (_ServerErrorModal == null && ModalManager.Instance != null)
            {
                _ServerErrorModal = ModalManager.Instance.GetModal<AbstractModalController>("ServerErrorPopupModal");
            }
            return _ServerErrorModal;
        }
    }

    private AbstractModalController _NoInternetModal;
    /// <summary>
    /// Same lazy lookup as the server error modal.
    /// </summary>
    private AbstractModalController NoInternetModal
    {
        get
        {
            if (_NoInternetModal == null && ModalManager.Instance != null)
            {
                _NoInternetModal = ModalManager.Instance.GetModal<AbstractModalController>("NoInternetModal");
            }
            return _NoInternetModal;
        }
    }

    private void Awake()
    {
        RedTick.SetActive(false);
        TypeNameLabel.SetActive(true);
        HidePopups();
        // Plain assignment, so these handlers replace any earlier ones on the manager.
        Singleton<BelviniaManager>.Instance.OnServerErrorException = OnServerError;
        Singleton<BelviniaManager>.Instance.OnInternetConnectionLost = OnConnectionLost;
        Singleton<BelviniaManager>.Instance.OnInternetConnectionRestored = OnConnectionRestored;

        Singleton<SoundManager>.Instance.LoadSounds("MainMenu");

        // New profile: the suggested name is a localized prefix plus the profile Id from character
        // 8 on. lastName is still null here, so ValidateTeamName sees changed text and sends a
        // check.
        if (string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName))
        {
            Loading.SetActive(false);
            ConfirmButton.interactable = false;
            GreenTick.SetActive(false);
            InputField.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_NAME_PREFIX") + Singleton<PlayerProfile>.Instance.GetProfile().Id.Substring(8);
            ValidateTeamName();
        }
        else
        {
            InputField.interactable = true;
            InputField.text = Singleton<PlayerProfile>.Instance.UniqueTeamName;
            // An existing name is shown as available without a server query.
            OnTeamNameValidated(true);
        }
        // Records the current text so a later ValidateTeamName with the same text does nothing.
        lastName = InputField.text;
    }

    #region Internet control
    /// <summary>
    /// Only a GenericInformationPopup gets the extra "error: " text, and a null param clears that
    /// label.
    /// </summary>
    private void OnServerError(string param)
    {
        if (ServerErrorModal != null)
        {
            if (ServerErrorModal is GenericInformationPopup)
            {
                (ServerErrorModal as GenericInformationPopup).SetAdditionalTextLabel(param != null ? "error: " + param : string.Empty);
            }
            ServerErrorModal.gameObject.SetActive(true);
        }
    }

    private void OnConnectionLost()
    {
        if (NoInternetModal != null)
        {
            NoInternetModal.gameObject.SetActive(true);
        }
    }

    private void OnConnectionRestored()
    {
        if (NoInternetModal != null)
        {
            NoInternetModal.gameObject.SetActive(false);
        }
    }
    #endregion

    /// <summary>
    /// Callback of the uniqueness check; sets the button, ticks, field sprite and text color from
    /// one flag.
    /// </summary>
    private void OnTeamNameValidated(bool isAvailable)
    {
        Loading.SetActive(false);
        ConfirmButton.interactable = isAvailable;
        ConfirmButton.image.sprite = isAvailable ? ConfirmButtonGreen : ConfirmButtonGrey;
        GreenTick.SetActive(isAvailable);
        TypeNameLabel.SetActive(isAvailable);
        RedTick.SetActive(!isAvailable);
        InputField.image.sprite = isAvailable ? InputFieldGreen : InputFieldRed;
        InputFieldText.color = isAvailable ? TeamNameCorrectColor : TeamNameWrongColor;

    }
    public void OnFBConnectClick()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        Loading.SetActive(true);
        // The last argument is true when no team name exists yet. On success it defers the reload
        // if the team name screen is open and the name is unset, otherwise it reloads; on failure
        // it clears PlayerPrefs and shows a restart popup whose confirm reloads.
        Singleton<AccountFlowManager>.Instance.AttachFacebook(Loading, () => {
            //If we're on the Team Name Screen and the name is not set,
            // we have to reload the page after validating the Team Name.
            if (TeamNameScreen.activeInHierarchy && string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName))
            {
                forceReloadAfterTypingTeamName = true;
                Loading.SetActive(false);
            }
            else
            {
                ReloadGame();
            }
        }, ex => {
            Debug.LogError ("[LoginScreen] Can't check if account exists: " + ex);
            // restart the game
            PlayerPrefs.DeleteAll();
            PlayerPrefs.Save();

            var headerText = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_HEADER");
            var infoText = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SERVER_ERROR_POPUP_DESCRIPTION");
            var buttonText = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_RESTART");
            var popup = ModalManager.Instance.GetModal<GenericInformationPopup>("ServerErrorPopup");
            popup.Setup(headerText, infoText, buttonText);
            popup.confirmCallback = ReloadGame;
            popup.TransitionIn();
        }, string.IsNullOrEmpty(Singleton<PlayerProfile>.Instance.UniqueTeamName));
    }

    public void HidePopups()
    {
        MergePopup.SetActive(false);
        NoAccountPopup.SetActive(false);
        Loading.SetActive(false);
    }

    /// <summary>
    /// Uppercases first so the comparison with lastName, which is stored uppercased, ignores case
    /// changes.
    /// </summary>
    public void ValidateTeamName()
    {
        InputField.text = InputField.text.ToUpper();
        if (InputField.text != lastName)
        {
            lastName = InputField.text;
            ConfirmButton.interactable = false;
            // An empty name resets the neutral look without a server call and leaves confirm
            // disabled.
            if (string.IsNullOrEmpty(InputField.text))
            {
                ConfirmButton.image.sprite = ConfirmButtonGrey;
                Loading.SetActive(false);
                TypeNameLabel.SetActive(true);
                GreenTick.SetActive(false);
                RedTick.SetActive(false);
                InputField.image.sprite = InputFieldWhite;
                InputFieldText.color = TeamNameInitialColor;
                return;
            }
            // On error only the loader is hidden; the confirm button stays disabled until a later
            // check succeeds.
            Singleton<BelviniaManager>.Instance.IsProfileTeamNameUnique (lastName, OnTeamNameValidated, ex => {
                Loading.SetActive (false);
                Debug.LogError ("[LoginScreen] Can't validate username: " + ex.Message);
            });
            Loading.SetActive(true);
        }
    }

    public void GoToTeamNameScreen()
    {
        TeamNameScreen.SetActive(true);
        FacebookScreen.SetActive(false);
    }

    public void ContinueWithoutFacebookScreen()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        Loading.SetActive(true);
        // Reloads whether or not saving the name succeeded.
        Singleton<PlayerProfile>.Instance.SetUniqueTeamName(false, lastName, (bool success) => {
            ReloadGame();
        });
    }

    public void GoToFacebookScreen()
    {
        // Saves the name without a callback before choosing the next step: reload if forced,
        // continue if already logged in to Facebook, else show the Facebook screen.
        Singleton<PlayerProfile>.Instance.SetUniqueTeamName(false, lastName, null);
        // If we're not being forced to reload (aka. returning from TeamNameScreen)
        // just continue with the game flow
        if (forceReloadAfterTypingTeamName)
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            ReloadGame();
        }
        else if (Singleton<FacebookLogin>.Instance.IsLoggedIn)
        {
            OnContinueClick();
        } else
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            TeamNameScreen.SetActive(false);
            FacebookScreen.SetActive(true);
        }
    }

    public void OnContinueClick()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        RunLoader();
    }

    private void RunLoader()
    {
        if (Loader)
        {
            Loader.StartLoading();
        }
    }

    void Update()
    {
        // Escape returns to the team name screen from any other screen.
        if (Input.GetKeyDown(KeyCode.Escape) && !TeamNameScreen.activeInHierarchy)
        {
            Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
            GoToTeamNameScreen();
        }
        
        // Checked every frame, so the Facebook anchor disappears as soon as login completes.
        if (FacebookAnchor.activeInHierarchy && Singleton<FacebookLogin>.Instance.IsLoggedIn)
        {
            FacebookAnchor.SetActive(false);
        }
    }

    private void ReloadGame()
    {
        // Trigger a full scene load.
        // Tick off the flag saying that the dynamic data has already been loaded.
        Singleton<GameDataManager>.Instance.isDynamicDataLoaded = false;
        // The redirect target is set before the single-mode scene load replaces the current scene.
        FENVALINScreenManager.SCREEN_TO_REDIRECT = FENVALINScreenManager.ScreenToRedirectType.MAIN;
        SceneManager.LoadScene("StartScene", LoadSceneMode.Single);
    }
}

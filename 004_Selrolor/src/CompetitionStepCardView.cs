using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Collections.Generic;
using FenvaLin.Choreographer;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using FenvaLin.SpriteModification;
using FenvaLin.Player;
using FenvaLin.Localization;

/// <summary>
/// Card for one competition step: buildCard stores the step's data and loads its images, and
/// RefreshState redraws the lock state, the accepted league badges, the stars and the labels from
/// that data and the player profile.
/// </summary>
public class CompetitionStepCardView : MonoBehaviour
{
	public TextMeshProUGUI careerLabel;
	public TextMeshProUGUI competitionStepLabel;
	public TextMeshProUGUI warningLabel;
	public TextMeshProUGUI finishToUnlockLabel;

	public Button mainButton;

	public GameObject warningContainer;
	public GameObject lockPanel;
	public GameObject commingSoonPanel;
	public GameObject LetsGoParent;

	public GameObject bronzeAccepted;
	public GameObject silverAccepted;
	public GameObject goldAccepted;
	public Image Logo;
	public Image ImageCompetition;

	[SerializeField]
	private List<StarView> performanceStars;

    [SerializeField]
    private GameObject rewardsAwaitingButton;

    public Image LockImage;

    private RectTransform rectTransform;

    /// <summary>
    /// Null until buildCard runs, so RefreshState does nothing for a card that was enabled before
    /// it was built.
    /// </summary>
    private CompetitionStateData stateData;

    #region MONOBEHAVIOUR
    /// <summary>
    /// Redraws each time the card is re-enabled, so changes to the player profile made while it was
    /// hidden show up.
    /// </summary>
    void OnEnable()
	{
		RefreshState();
	}

	void OnDestroy ()
	{
		Logo = null;
		ImageCompetition = null;
	}
    #endregion

    void Init()
	{
		warningContainer.SetActive(false);
		commingSoonPanel.SetActive(false);
	}

	/// <summary>
	/// Loads the logo only when the step names one and hides the logo image otherwise; the box
	/// image always comes from the "careersteps-gfx" bundle. Ends with RefreshState so the new data
	/// is drawn at once.
	/// </summary>
	public void buildCard(CompetitionStateData _stateData)
	{
		stateData = _stateData;

		string logoImageName = stateData.StaticData.LogoImageName;
		if (logoImageName != null)
		{
			Logo.gameObject.SetActive(true);
			SpriteLoader.LoadSprite( Logo, stateData.StaticData.LogoImageAssetBundle, logoImageName, false, false);
		}
		else
		{
			Logo.gameObject.SetActive(false);
		}

		SpriteLoader.LoadSprite(ImageCompetition, "careersteps-gfx", stateData.StaticData.BoxImageName, false, false);

		RefreshState();
	}

	void RefreshState()
	{
        if (stateData == null)
            return;

		// Both are reset on every refresh; only the locked branch below can show the rewards
		// button again, so it never stays visible after the card becomes current.
		warningContainer.SetActive(false);
        rewardsAwaitingButton.SetActive(false);
        
        var progressData = Singleton<PlayerProfile>.Instance.PlayerProgress.GetLVL1ProgressData();
        if (stateData.StaticData.IsActive)
        {
			commingSoonPanel.SetActive(false);

            // Any step other than the season's current competition is drawn locked.
            if (Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId() != stateData.StaticData.CompetitionId)
            {
                var unlockingCompetitionData = Singleton<GameDataManager>.Instance.CareerStateData.FindCompetitionStaticData(Singleton<PlayerProfile>.Instance.GetSeasonCurrentCompetitionId());
            
                // Compares the step orders: with the current competition at Order 3 and this card
                // at Order 1, isInPast is true, so the card gets the "past" text and no lock icon.
                bool isInPast = unlockingCompetitionData.Order > stateData.StaticData.Order;

                finishToUnlockLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(isInPast? "ID_CAREER_STEP_LOCKED_BECAUSE_OF_SEASONS_PAST" : "ID_CAREER_STEP_LOCKED_BECAUSE_OF_SEASONS");
                LockImage.gameObject.SetActive(!isInPast);

                warningContainer.SetActive(false);
                lockPanel.SetActive(true);
				LetsGoParent.SetActive(false);

                // A locked card offers the rewards button only while its competition still has
                // unclaimed rewards.
                rewardsAwaitingButton.SetActive(progressData.HasAnythingNotClaimedForCompetition(stateData.StaticData.CompetitionId));
            }
            else
			{
				lockPanel.SetActive(false);
				LetsGoParent.SetActive(true);
            }
		}
		else
		{
			commingSoonPanel.SetActive(true);
			LetsGoParent.SetActive(false);
			lockPanel.SetActive(false);
        }

		// All badges are cleared first, so only the categories in AllowedRiders end up shown, and
		// an empty list shows none.
		bronzeAccepted.SetActive (false);
		silverAccepted.SetActive (false);
		goldAccepted.SetActive (false);

		for (int i = 0; i < stateData.StaticData.AllowedRiders.Count; i++) {
			switch (stateData.StaticData.AllowedRiders [i]) {
			// ANY, and any value not matched below, turns on all three badges.
			case LeagueCategory.ANY:
			default:
				bronzeAccepted.SetActive (true);
				silverAccepted.SetActive (true);
				goldAccepted.SetActive (true);
				break;
			case LeagueCategory.BRONZE:
				bronzeAccepted.SetActive (true);
				break;
			case LeagueCategory.SILVER:
				silverAccepted.SetActive (true);
				break;
			case LeagueCategory.GOLD:
				goldAccepted.SetActive (true);
				break;
			}
		}

		int competitionProgress = progressData.GetCompetitionProgressInt(stateData.StaticData.CompetitionId);

		// The stars are filled all together or not at all: a progress of 5 or more fills every
		// star, while 4 leaves all of them empty.
		for (int i = 0; i < performanceStars.Count; i++)
	   {
		   if (competitionProgress >= 5)
		   {
			   performanceStars[i].fill();
		   }
		   else
		   {
			   performanceStars[i].unfill();
		   }
	   }
		// The localized season string is expected to hold a "{0}" placeholder for the season
		// number; the result is upper-cased.
		careerLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_SEASON").Replace("{0}", Singleton<PlayerProfile>.Instance.GetSeasonNumber().ToString()).ToUpper();
		competitionStepLabel.text = stateData.StaticData.Name;
	}

    /// <summary>
    /// Runs the main button's click listeners, so claiming rewards does the same as tapping the
    /// card.
    /// </summary>
    public void ClaimRewardsButtonTapped()
    {
        if(mainButton != null && mainButton.onClick != null)
        {
            mainButton.onClick.Invoke();
        }
    }

    /// <summary>
    /// Returns the mean of the four world corners as the centre, and the corners' horizontal span
    /// divided by Screen.width. For example, corners at x 100 and 300 on a 1000-wide screen give
    /// 0.2.
    /// </summary>
    public Vector3 GetSlotPosition(out float widthOfRectangle)
    {
        Vector3[] v = new Vector3[4];

        // The RectTransform is looked up once and then cached.
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }

        rectTransform.GetWorldCorners(v);

        Vector3 center = Vector3.zero;
        float minX = float.MaxValue;
        float maxX = float.MinValue;

        for (int i = 0; i < v.Length; i++)
        {
            center += v[i];
            if (v[i].x < minX)
            {
                minX = v[i].x;
            }

            if (v[i].x > maxX)
            {
                maxX = v[i].x;
            }
        }

        widthOfRectangle = (maxX - minX) / Screen.width;
        return center / v.Length;
    }


}

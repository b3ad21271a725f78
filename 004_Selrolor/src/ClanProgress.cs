/*
 * Drives the clan goal panel: it finds the player's clan, loads that clan's goal state, and draws
 * the clan bar, the personal bar, the combined filler, the sprint countdown and the claim button.
 * OnEnable calls UpdateClanGoal, which uses the cached clan id or requests one. ClanIdFetched then
 * asks for clan info, which fills clanMembersProfiles, and ClanInfoGetCallback picks
 * currentClanGoal and calls Refresh. Refresh also runs straight after UpdateClanGoal starts, so
 * the panel is first drawn with whatever currentClanGoal holds then, and again once the data
 * arrives. The same component opens the member kick-out confirmation popup and reports the answer
 * back to the member list.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using FenvaLin.ResourcesManagement;
using FenvaLin.Player;
using Selrolor.Social.Clans;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using static Selrolor.Belvinia.Services.Registry;
using System;
using FenvaLin.Localization;
using DG.Tweening;
using Selrolor.Belvinia.Entities;
using Selrolor.FenvaLin;

public class ClanProgress : MonoBehaviour
{
    private bool isKickoutPopupOpen = false;
    /// <summary>
    /// Answer callback handed in by the member list when a kick is requested. It is attached with
    /// += and set to null after every confirm or cancel, so each popup answers one request.
    /// </summary>
    private Action<bool> _onKickoutPopupReaction;
    /// <summary>
    /// Set from outside this class; the confirm handler checks it for null before using it and
    /// answers false when no listener is attached.
    /// </summary>
    public static Action<string> AddPlayersIdToKickedList;

     [SerializeField] private ClanMemberListController memberList;


    /// <summary>
    /// Passed to ShopPackReward together with the generated soft currency amount when the claimable
    /// reward is built.
    /// </summary>
    private const int SOFT_CURRENCY_MULTIPLIER = 2;
    /// <summary>
    /// Sprite ids looked up in the "iap-packs-gfx" set, chosen by GetPackType in both the progress
    /// view and the reward view.
    /// </summary>
    private const string BRONZE_REWARD_PACK_ID = "ID_SMALL_SHOP_PACK";
    private const string SILVER_REWARD_PACK_ID = "ID_MEDIUM_SHOP_PACK";
    private const string GOLD_REWARD_PACK_ID = "ID_BIG_SHOP_PACK";

    /// <summary>
    /// End of the current sprint; Update counts down to it, and Refresh and SetupProgresses set it
    /// again from currentClanGoal.
    /// </summary>
    private DateTime timeNextPackFinish;

    /// <summary>
    /// Derived from the selected reward's pack name by GetPackType; it only picks the pack sprite.
    /// </summary>
    public enum ClubPackType
    {
        Gold,
        Silver,
        Bronze
    }

    [SerializeField]
    private RectTransform clanGoalBar;
    [SerializeField]
    private RectTransform personalGoalBar;

    [SerializeField]
    private TextMeshProUGUI NextChestEndsLabel;
    [SerializeField]
    private TextMeshProUGUI NextChestEndsCounter;

    [SerializeField]
    private TextMeshProUGUI clanGoalBarText;
    [SerializeField]
    private TextMeshProUGUI PersonalGoalBarText;

    [SerializeField]
    private Image progressPercentageFiller;
    [SerializeField]
    private Image packImage;

    [SerializeField]
    private Button packClaimButton;

    /// <summary>
    /// Null until clan info has loaded and again right after a claim. Every getter below returns a
    /// fallback while it is null.
    /// </summary>
    private ClanGoalData currentClanGoal;

    /// <summary>
    /// Seconds left until Update next rewrites the countdown text.
    /// </summary>
    private float timeUpdateTimer = 0.0f;

    /// <summary>
    /// Handed to GetClanInfo, which fills it with member profiles; cleared before each fetch so old
    /// members do not stay in it.
    /// </summary>
    private List<Profile> clanMembersProfiles = new List<Profile>(); 

    /// <summary>
    /// Built in SetupForReward and given to the inventory in ClaimReward, so the player receives
    /// the same pack contents the modal shows.
    /// </summary>
    private ShopPackReward rewardToClaim;


    private PackOpenModalController _PackOpenModal;
    /// <summary>
    /// Looked up lazily; if ModalManager is not ready it returns null and the lookup runs again on
    /// the next access.
    /// </summary>
    private PackOpenModalController PackOpenModal
    {
        get
        {
            if (_PackOpenModal == null && ModalManager.Instance != null)
            {
                _PackOpenModal = ModalManager.Instance.GetModal<PackOpenModalController>("PackOpenModal");

            }

            return _PackOpenModal;
        }
    }


    [SerializeField] private ClanKickOutConfirmationPopup kickOutPanel;
    private ClanMemberInfo _memberToKick;

    [SerializeField]
    private Button confirmKickoutButton;
    [SerializeField]
    private Button cancelKickoutButton;

    [SerializeField]
    private GameObject buttonActivePartsContainer;
    [SerializeField]
    private GameObject contributionContainer;
    [SerializeField]
    private GameObject cannontContributeContainer;


    /// <summary>
    /// Clamped copies of the bar values, with gained at least 0 and required at least 1, so
    /// CalculatePercentageFiller never divides by zero.
    /// </summary>
    private int _clanFansGained =0;
    private int _clanFansRequired =0;

    private int _personalFansGained = 0;
    private int _personalFansRequired = 0;

    /// <summary>
    /// Starts the async reload, then draws right away from the current state.
    /// </summary>
    private void OnEnable()
    {
        UpdateClanGoal();
        Refresh();
    }

    /// <summary>
    /// Picks the view: both goals reached and not yet claimed shows the claim reward, anything else
    /// shows progress bars. With a null goal, reached is false and joined-late is true, so it shows
    /// progress with the cannot-contribute message.
    /// </summary>
    private void Refresh()
    {
        bool isClubGoalReached = IsClanGoalReached();
        bool isPersonalGoalReached = IsPersonalGoalReached();
        bool isClaimed = IsRewardAlreadyClaimed();

        timeNextPackFinish = GetTimeNextPackFinishes();

        if (isClubGoalReached && isPersonalGoalReached)
        {
            if (!isClaimed)
            {
                SetupForReward();
            }
            else
            {
                SetupProgresses();
            }
        }
        else
        {
            SetupProgresses();
        }

        // A player who joined after the goal was set gets no fans counted toward it, so the goal
        // bars are swapped for a message.
        bool joinedAfterGoalDefined = DidJoinClanAfterGoalDefined();

        if(!joinedAfterGoalDefined)
        {
            ShowDisplayingGoalsSetup();
        }
        else
        {
            ShowDisplayingCantContributeMessageSetup();
        }

    }

    /// <summary>
    /// Rewrites the countdown twice a second instead of every frame.
    /// </summary>
    private void Update()
    {
        timeUpdateTimer -= Time.deltaTime;

        if (timeUpdateTimer <= 0)
        {
            // Adding the interval rather than setting it keeps the half-second rhythm even when a
            // frame overshoots.
            timeUpdateTimer += 0.5f;

            if (timeNextPackFinish > ServerTime.Now)
            {
                var age = timeNextPackFinish.Subtract(ServerTime.Now);
                // TotalHours is not wrapped at 24, so 26 hours 5 minutes 3 seconds shows as
                // "26:05:03".
                var hours = (int)age.TotalHours;
                var minutes = age.Minutes;
                var seconds = age.Seconds;

                NextChestEndsCounter.text = hours.ToString("00") + ":" + minutes.ToString("00")+":"+seconds.ToString("00");
            }
            else
            {
                NextChestEndsCounter.text = string.Empty;
            }
        }
    }

    /// <summary>
    /// When there is no goal, a time 15 minutes in the past is returned, which makes Update clear
    /// the countdown text.
    /// </summary>
    public DateTime GetTimeNextPackFinishes()
    {

        if (currentClanGoal != null)
        {
            return currentClanGoal.CurrentSprintEndTime;
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:GetTimeNextPackFinishes - current clan goal is null!");

            // return time that is 15 minutes earlier then current time, it will always result re-reading values from clan goal
            return ServerTime.Now - new TimeSpan(0, 15, 0);
        }
    }

    public bool IsClanGoalReached()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.IsGoalReached();
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:IsClanGoalReached - current clan goal is null!");
            return false;
        }
    }

    public bool IsPersonalGoalReached()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.IsPersonalGoalReached();
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:IsPersonalGoalReached - current clan goal is null!");
            return false;
        }
    }

    /// <summary>
    /// Returns true with no goal, so Refresh never offers a reward it cannot hand out.
    /// </summary>
    public bool IsRewardAlreadyClaimed()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.RewardClaimed;
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:IsRewardAlreadyClaimed - current clan goal is null!");
            return true;
        }
    }

    /// <summary>
    /// Returns true with no goal, so the cannot-contribute message is shown until data arrives.
    /// </summary>
    private bool DidJoinClanAfterGoalDefined()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.JoinedClanAfterGoalDefined;
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:DidJoinClanAfterGoalDefined - current clan goal is null!");
            return true;
        }
    }

    /// <summary>
    /// Non-reward view: shows the pack sprite, makes the claim button inert and removes its
    /// listeners, then redraws both bars and the combined filler.
    /// </summary>
    private void SetupProgresses()
    {
        switch (GetPackType())
        {
            case ClubPackType.Gold:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", GOLD_REWARD_PACK_ID);
                break;
            case ClubPackType.Silver:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", SILVER_REWARD_PACK_ID);
                break;
            case ClubPackType.Bronze:
            default:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", BRONZE_REWARD_PACK_ID);
                break;
        }

        timeNextPackFinish = GetTimeNextPackFinishes();

        packClaimButton.interactable = false;
        packClaimButton.onClick.RemoveAllListeners();

		SetupClanGoalProgress();
		SetupPersonalGoalProgress();
        CalculatePercentageFiller();
    }

    /// <summary>
    /// Example: 1500 gained of 1000 required is capped to 1000, the text reads "1000 / 1000" and
    /// the bar is full. With no goal both values are -1, so only the label is shown and the bar is
    /// empty.
    /// </summary>
    private void SetupClanGoalProgress()
    {
        int fansGained = GetClubFansGained();
        int fansRequired = GetClubFansRequired();

        _clanFansGained = Mathf.Max(0, fansGained);
        _clanFansRequired = Mathf.Max(1, fansRequired);

        // The capped value is used only for text and bar width; _clanFansGained above keeps the
        // uncapped amount for the combined filler.
        if(fansGained > fansRequired)
        {
            fansGained = fansRequired;
        }

        // The zero check guards the division when the stored goal is 0, and the result is clamped
        // to 0..1 for anchorMax.x.
        float progressPercentage = Mathf.Max(0, Mathf.Min(1, (float)fansGained / (fansRequired == 0 ? 1 : fansRequired)));

        if (fansGained < 0 || fansRequired < 0)
        {
            clanGoalBarText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLANS_PROGRESS_TOTAL_CLUB_GOAL");
            clanGoalBar.anchorMax = new Vector2(0, 1);
        }
        else
        {
            clanGoalBarText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLANS_PROGRESS_TOTAL_CLUB_GOAL") + " " + string.Format("{0} / {1}", ((fansGained).ToString()), fansRequired);
            clanGoalBar.anchorMax = new Vector2(progressPercentage, 1);
        }
    }

    /// <summary>
    /// -1 is a marker for no goal, which SetupClanGoalProgress checks to hide the numbers.
    /// </summary>
    private int GetClubFansGained()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.CurrentFansThisSprintWholeClan;
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:GetClubFansGained - current clan goal is null!");
            return -1;
        }
    }

    private int GetClubFansRequired()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.GoalFansToReachWholeClan;
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:GetClubFansRequired - current clan goal is null!");
            return -1;
        }
    }

    private void ShowDisplayingCantContributeMessageSetup()
    {
        contributionContainer.SetActive(false);
        cannontContributeContainer.SetActive(true);
    }


    private void ShowDisplayingGoalsSetup()
    {
        contributionContainer.SetActive(true);
        cannontContributeContainer.SetActive(false);
    }


    /// <summary>
    /// Same steps as the clan bar, using the personal values. Example: a personal goal of 0 with 5
    /// fans gained caps gained to 0, divides by 1, and shows "0 / 0" with an empty bar.
    /// </summary>
    private void SetupPersonalGoalProgress()
    {
        int fansGained = GetPersonalFansGained();
        int fansRequired = GetPersonalFansRequired();

        _personalFansGained = Mathf.Max(0, fansGained);
        _personalFansRequired = Mathf.Max(1, fansRequired);

        if (fansGained > fansRequired)
        {
            fansGained = fansRequired;
        }

        float progressPercentage = Mathf.Max(0, Mathf.Min(1, (float)fansGained / (fansRequired == 0 ? 1 : fansRequired)));

        if (fansGained < 0 || fansRequired < 0)
        {
            PersonalGoalBarText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLANS_PROGRESS_PERSONAL_GOAL");
            personalGoalBar.anchorMax = new Vector2(0, 1);
        }
        else
        {
            PersonalGoalBarText.text = LocalizationManager.Instance.GetLocalizedString("ID_CLANS_PROGRESS_PERSONAL_GOAL") + " " + string.Format("{0} / {1}", ((fansGained).ToString()), fansRequired);
            personalGoalBar.anchorMax = new Vector2(progressPercentage, 1);
        }
    }

    /// <summary>
    /// -1 marks no goal for SetupPersonalGoalProgress.
    /// </summary>
    private int GetPersonalFansGained()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.CurrentFansThisSprintPersonal;
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:GetPersonalFansGained - current clan goal is null!");
            return -1;
        }
    }

    private int GetPersonalFansRequired()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.GoalFansToReachPersonal;
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:GetPersonalFansRequired - current clan goal is null!");
            return -1;
        }
    }

    /// <summary>
    /// Only reached from Refresh when both goals are reached, so currentClanGoal is non-null here.
    /// First throws if no shop pack has a NameLocId equal to the reward's pack name.
    /// </summary>
    private void SetupForReward()
    {
        var packItems = ItemDatabase.Instance.GetShopPacksList();
        ShopPackItem selectedItem = null;

        var packType = GetPackType();

        selectedItem = packItems.First(obj => { return obj.NameLocId == currentClanGoal.SelectedReward.PackRewardName; });

        switch (packType)
        {
            case ClubPackType.Gold:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", GOLD_REWARD_PACK_ID);
                break;
            case ClubPackType.Silver:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", SILVER_REWARD_PACK_ID);
                break;
            case ClubPackType.Bronze:
            default:
                SpriteLoader.LoadSprite(packImage, "iap-packs-gfx", BRONZE_REWARD_PACK_ID);
                break;
        }

        // The pack contents are generated now, before the claim, so the modal and the inventory
        // grant share one set of items.
        rewardToClaim = new ShopPackReward(selectedItem.GenerateCyclistRewardedSlow(), selectedItem.GenerateBikePartsReward(), selectedItem.GenerateSoftCurrencyReward(), SOFT_CURRENCY_MULTIPLIER);

        PackOpenModal.setData(selectedItem.NameLocId, selectedItem.RarityId, rewardToClaim);

        SetupButtonForReward();

        clanGoalBar.anchorMax = Vector2.one;
        personalGoalBar.anchorMax = Vector2.one;

		SetupClanGoalProgress();
		SetupPersonalGoalProgress();
        CalculatePercentageFiller();
    }

    /// <summary>
    /// Shows the active button parts and sets ClaimReward as the only click listener, so repeated
    /// setups never stack handlers.
    /// </summary>
    private void SetupButtonForReward()
    {
        buttonActivePartsContainer.SetActive(true);
        packClaimButton.interactable = true;
        packClaimButton.onClick.RemoveAllListeners();
        packClaimButton.onClick.AddListener(ClaimReward);
    }

    private void DisableButton()
    {
        buttonActivePartsContainer.SetActive(false);
        packClaimButton.interactable = false;
        packClaimButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Example: clan 700/1000 and personal 50/100 give 750/1100, about 0.68. Gained is not capped
    /// here, so the sum can go past the total, and Image.fillAmount clamps it to 1.
    /// </summary>
    private void CalculatePercentageFiller()
    {
        float fansSum = _clanFansGained + _personalFansGained;
        float fansRequired = _clanFansRequired + _personalFansRequired;

        if (fansRequired > 0)
        {
            float percent = fansSum / fansRequired;
            progressPercentageFiller.fillAmount = percent;
        }
    }

    /// <summary>
    /// Matches case-insensitively and checks bronze, then silver, then gold, so a name holding more
    /// than one of these takes the first match. A name holding none, or a missing goal or reward,
    /// gives Bronze.
    /// </summary>
    private ClubPackType GetPackType()
    {
        if (currentClanGoal != null)
        {
            if (currentClanGoal.SelectedReward != null)
            {
                if (currentClanGoal.SelectedReward.PackRewardName.ToUpper().Contains("BRONZE"))
                {
                    return ClubPackType.Bronze;
                }
                else if  (currentClanGoal.SelectedReward.PackRewardName.ToUpper().Contains("SILVER"))
                {
                    return ClubPackType.Silver;
                }
                else if (currentClanGoal.SelectedReward.PackRewardName.ToUpper().Contains("GOLD"))
                {
                    return ClubPackType.Gold;
                }
            }
            else
            {
                Debug.LogError("ClanProgress:GetPackType - selected reward is null!");
            }
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:GetPackType - current clan goal is null!");
        }

        return ClubPackType.Bronze;
    }

    /// <summary>
    /// The button is disabled first so a second tap cannot start another claim.
    /// </summary>
    private void ClaimReward()
    {
        DisableButton();

        if (rewardToClaim != null && currentClanGoal != null)
        {
            // Marked claimed before the async inventory add, so the later save and any redraw
            // already see it as claimed.
            currentClanGoal.RewardClaimed = true;
            PlayerInventory.Instance.AddItems(rewardToClaim.GenerateItemCollection(), itemsAdded =>
            {
                if (itemsAdded)
                {
                    PackOpenModal.Open(null);
                    // refresh rewards for statistics
                    ((ScreenManager.Instance as FENVALINScreenManager).MainScreen as MainScreen).GetDailyRewardsContainer().Setup();
                    (ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();


                    // Persists the claimed flag, then reloads clan data through UpdateClanGoal,
                    // which picks the next goal and calls Refresh.
                    PlayerProfile.Instance.ClanGoalHistory.Save(UpdateClanGoal, true);

                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Club:ClubGoal:Claimed");
                }
            });


            //We need to set current clan goal to null and refresh the interface
            currentClanGoal = null;
            // With currentClanGoal now null, this redraw shows empty bars and clears the countdown
            // until the reload sets a goal.
            StartCoroutine(SetupProgressAfterTime(2.0f)); // setup values after 2 seconds
        }
        else
        {
            Debug.LogError("ClanProgress::ClaimReward - rewardToClaim: " + (rewardToClaim != null ? "ok" : "NULL") + ", currentClanGoal: " + (currentClanGoal != null ? "ok" : "NULL"));
        }
    }

    private IEnumerator SetupProgressAfterTime(float time)
    {
        yield return new WaitForSeconds(time);
        SetupProgresses();
    }

    /// <summary>
    /// Uses the clan id cached on ClanSystem when there is one, and requests it otherwise; both
    /// paths end in ClanIdFetched.
    /// </summary>
    private void UpdateClanGoal()
    {
        if (!string.IsNullOrEmpty(ClanSystem.myClansID))
        {
            ClanIdFetched(ClanSystem.myClansID);
        }
        else
        {
            Coroutiner.StartCoroutine(GetClanId(ClanIdFetched));
        }
    }

    /// <summary>
    /// Calls back exactly once: with the id of the first clan in the result, or with null if the
    /// request failed or returned nothing.
    /// </summary>
    private IEnumerator GetClanId(Action<string> callback)
    {
        var getClanID = ClanRequestFactory.PrepareGetProfileClansRequest(PlayerProfile.Instance.GetProfile().Id);

        yield return getClanID.Send();

        bool found = false;

        if (getClanID.IsSuccessful && getClanID.Result.Count > 0 && getClanID.Result[0] != null)
        {
            found = true;
            callback(getClanID.Result[0].Id);
        }

        if (!found)
        {
            callback(null);
        }
    }

    /// <summary>
    /// Asks for the listed profile properties; the callback later reads "ClanData" through
    /// PlayerProfile to rebuild goal history.
    /// </summary>
    private void ClanIdFetched(string clanId)
    {
        clanMembersProfiles.Clear();

        if (clanId != null)
        {
            Coroutiner.StartCoroutine(BelviniaCoroutineHandler.Instance.GetClanInfo(clanId, ClanInfoGetCallback, clanMembersProfiles, new List<string>() { "LeagueLevel", "LeagueInternalName", "ClanData", "ClansKickedOutList" }, BelviniaManager.ResourcesInitializer));
        }
        else
        {
            Debug.LogError("ClanProgress::ClanIdFetched - Clan ID is null!");
        }
    }

    /// <summary>
    /// On success it caches the clan id, makes sure a goal history exists, loads it from the
    /// profile's "ClanData" property and redraws. Any goal still waiting to be claimed, even from
    /// an earlier sprint, is shown before the current goal.
    /// </summary>
    private void ClanInfoGetCallback(ClanInfo clanInfo, bool isSuccessful)
    {
        if (isSuccessful)
        {

            Helpers.AssertError(clanMembersProfiles != null && clanMembersProfiles.Count > 0, "ClanProgress::ClanInfoGetCallback - clanMembersProfiles is " + (clanMembersProfiles != null ? clanMembersProfiles.Count.ToString() : "NULL!"));

            ClanSystem.myClansID = clanInfo.ClanID;

            if (clanMembersProfiles != null && clanMembersProfiles.Count > 0)
            {
                if (PlayerProfile.Instance.ClanGoalHistory == null)
                {
                    PlayerProfile.Instance.ClanGoalHistory = new ClanGoalHistory();
                }

                PlayerProfile.Instance.ClanGoalHistory.LoadFromJSON(PlayerProfile.Instance.GetPropertyAsString("ClanData"), clanMembersProfiles, false, true);

                // Check if there are any clan goals where there is something to be claimed (even if it was previous week or month clan goal)
                ClanGoalData clanGoalToClaim = PlayerProfile.Instance.ClanGoalHistory.GetClanGoalWhereThereIsSomethingToClaim();

                if (clanGoalToClaim != null)
                {
                    currentClanGoal = clanGoalToClaim;
                }
                else
                {
                    currentClanGoal = PlayerProfile.Instance.ClanGoalHistory.GetCurrentClanGoal(clanMembersProfiles);
                }

                Refresh();
            }
            else
            {
                Debug.LogError("ClanProgress::ClanInfoGetCallback - members list is: " + (clanMembersProfiles != null ? clanMembersProfiles.Count.ToString() : "NULL"));
            }

            // List member setup
            Coroutiner.StartCoroutine(BelviniaCoroutineHandler.Instance.GetClanMembers(clanInfo.ClanID, OnMembersReceived, new List<Profile>(), new List<string>()));
        }
        else
        {
            Debug.LogError("ClanProgress::ClanInfoGetCallback - not successfull");
        }
    }


    /// <summary>
    /// The clan id is taken from the first member; an empty or null list leaves the member list as
    /// it was.
    /// </summary>
    private void OnMembersReceived(List<ClanMemberInfo> _members, bool isSuccesfull)
    {
        if (_members != null && _members.Count > 0)
        {
            memberList.SetData(_members[0].ClanID, _members, OpenKickOutConfirmationPopup);
        }
    }

    /// <summary>
    /// Listeners added here are removed in CloseKickOutPopup. CloseAdditionalPopup lets outside
    /// code close the popup, which counts as a cancel.
    /// </summary>
    private void OpenKickOutConfirmationPopup(ClanMemberInfo memberToKick, Action<bool> callback)
    {
        _onKickoutPopupReaction += callback;
        _memberToKick = memberToKick;
        confirmKickoutButton.onClick.AddListener(OnConfirmKickOutButtonClick);
        cancelKickoutButton.onClick.AddListener(OnCancelKickOutButtonClick);


        kickOutPanel.Setup(memberToKick);
        ClanSystem.PopupOpened = true;
        ClanSystem.CloseAdditionalPopup = OnCancelKickOutButtonClick;
    }

    /// <summary>
    /// With no kick listener the request is answered false; otherwise the member id is passed on,
    /// the popup closes and the request is answered true.
    /// </summary>
    private void OnConfirmKickOutButtonClick()
    {
        if (AddPlayersIdToKickedList == null)
        {
            Debug.LogError("[ClanMemberListElementView::OnKickedOutPressed] AddPlayerIdToKickedList has no listener!");
            _onKickoutPopupReaction(false);
            _onKickoutPopupReaction = null;
            CloseKickOutPopup();
        }
        else
        {
            AddPlayersIdToKickedList(_memberToKick.MemberID);
            CloseKickOutPopup();
            _onKickoutPopupReaction(true);
            _onKickoutPopupReaction = null;
        }
    }

    /// <summary>
    /// Closes the popup and answers false, then clears the callback so the next request starts
    /// empty.
    /// </summary>
    private void OnCancelKickOutButtonClick()
    {
        CloseKickOutPopup();
        _onKickoutPopupReaction(false);
        _onKickoutPopupReaction = null;
    }

    /// <summary>
    /// Undoes what OpenKickOutConfirmationPopup set up: both button listeners and the popup flags
    /// on ClanSystem.
    /// </summary>
    private void CloseKickOutPopup()
    {
        confirmKickoutButton.onClick.RemoveListener(OnConfirmKickOutButtonClick);
        cancelKickoutButton.onClick.RemoveListener(OnCancelKickOutButtonClick);

        kickOutPanel.Close();
        ClanSystem.PopupOpened = false;
        ClanSystem.CloseAdditionalPopup = null;
    }

    private bool IsPlayerJoinedClanAfterGoalWasDefined()
    {
        if (currentClanGoal != null)
        {
            return currentClanGoal.JoinedClanAfterGoalDefined;
        }
        else // if currentClanGoal is null, 
        {
            Debug.LogWarning("ClanProgress:IsPlayerJoinedClanAfterGoalWasDefined - current clan goal is null!");
            return true;
        }
    }

}

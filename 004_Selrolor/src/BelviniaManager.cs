using System.Collections;
using System.Collections.Generic;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;

using Selrolor.Resources;
using System;
using GameAnalyticsSDK;

/// <summary>
/// This is the facade for server requests and the sub-managers. Every request failure is routed
/// through HandleErrors before the caller's onFail sees it.
/// </summary>
public class BelviniaManager : Singleton<BelviniaManager>
{
	private const string TRAINING_SETTINGS_NAME = "SpeedupFactors";
	private const string ADS_PLAYER_TYPES_SETTINGS_NAME = "Ads_Config";
	private const string ADS_REWARDS_SETTINGS_NAME = "AdsRewards_Config";
	private const string PACKS_SETTINGS_NAME = "Packs_SOFT_C_Multiplier";
    private const string TUTORIAL_REWARDS_SETTINGS_NAME = "ingame_part";
	private const string CLUB_SETTINGS_NAME = "CLUB_SETTING";
	private const string GAME_MAINTENANCE_SETTINGS_NAME = "GAME_MAINTENANCE_INFO";

    private AbstractModalController _waitingModal;

	/// <summary>
	/// Start and end begin equal, so they form an empty interval until GetGameMaintenanceInfo
	/// overwrites them.
	/// </summary>
	public DateTime GameMaintenanceStartDate = new DateTime(2000, 1, 1);
	public DateTime GameMaintenanceEndDate = new DateTime(2000, 1, 1);


	private bool noInternetConnection = false; 

	private int errorCount = 0;

    public Action OnSessionExpiredException = null;
    public Action OnInternetConnectionLost = null;
	public Action OnInternetConnectionRestored = null;
	public Action<string> OnServerErrorException = null;
    public Action OnServerBusyErrorException = null;
	public Action<ulong, ulong> OnNoFreeSpaceOnDevice = null;
    public Action<IBelviniaDownloader> OnDownloadStarted = null;

	public static ResourcesInitializer ResourcesInitializer = null;

	private BelviniaProfileRequests profileRequests;
	private BelviniaTrainingRequests trainingRequests;
	private BelviniaItemsRequests itemsRequests;
	private BelviniaIAPRequests iapRequests;

	private BelviniaManager()
	{
		leaguesManager = new BelviniaLeaguesManager();
		headToHeadManager = new BelviniaHeadToHeadManager();
		cyclistStatisticsDataManager = new BelviniaCyclistStatisticsManager();
		cyclistMoraleDataManager = new BelviniaCyclistMoraleManager();
		cyclistManageHelper = new CyclistManageHelper();
		profileRequests = new BelviniaProfileRequests();
		trainingRequests = new BelviniaTrainingRequests();
		itemsRequests = new BelviniaItemsRequests();
		iapRequests = new BelviniaIAPRequests();
	}

    private AbstractModalController WaitingModal
    {
        get
        {
            // The lookup is retried on every access while it returns null, so a modal registered
            // later is still found.
            if (_waitingModal == null && ModalManager.Instance != null)
            {
                _waitingModal = ModalManager.Instance.GetModal<AbstractModalController>("WaitingModal");
            }

            return _waitingModal;
        }
    }

    #region Profile

    /// <summary>
    /// Execute coroutine through this pass-through method in order to get profile data from server.
    /// </summary>
    /// <returns>Current profile data in callback passed through onSuccess parameter</returns>
    /// <param name="onSuccess">Action to be run after profile successfully acquired from server</param>
    /// <param name="onFail">Action to be run after profile acquisition has failed</param>
    public void GetProfile(Action<Profile> onSuccess, Action<Exception> onFail)
    {
        // onFail is wrapped so that HandleErrors runs its global handling first and then forwards
        // the same exception. Each request method below does the same.
        StartCoroutine(this.profileRequests.GetProfileCoroutine(onSuccess, ex =>
		{
			HandleErrors(ex, onFail);
		}));
    }

    /// <summary>
    /// Execute coroutine through this pass-through method in order to create a new profile on server and acquire
    /// freshly created profile info. Note that only best of best exceptions from request are handled by profile
    /// specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <returns>Current, new profile data in callback passed through onSuccess parameter</returns>
    /// <param name="onSuccess">Action to be run after profile successfully created and received from server</param>
    /// <param name="onFail">Action to be run after profile creation has failed</param>
    public void CreateProfileFromTemplate(Action<Profile> onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.profileRequests.CreateProfileCoroutine(onSuccess, ex =>
		{
			HandleErrors(ex, onFail);
		}));
    }

    /// <summary>
    /// Execute coroutine through this pass-through method in order to check team name for uniqueness.
    /// </summary>
    /// <returns>Value indicating whether team name is unique</returns>
    /// <param name="teamName">Team name to be checked</param>
    /// <param name="onSuccess">Action to be run after team name check has ended up successfully</param>
    /// <param name="onFail">Action to be run after team name check has failed</param>
    public void IsProfileTeamNameUnique(string teamName, Action<bool> onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.profileRequests.CheckTeamNameCoroutine(teamName, onSuccess, ex =>
		{
			HandleErrors(ex, onFail);
		}));
    }

    /// <summary>
    /// Execute coroutine through this pass-through method in order to update profile on server.
    /// Note that only best of best exceptions from request are handled by profile
    /// specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <returns>Current, updated profile data in callback passed through onSuccess parameter</returns>
    /// <param name="playerProfile">Profile that needs to be updated on server with updated data</param>
    /// <param name="onSuccess">Action to be run after profile successfully updated </param>
    /// <param name="onFail">Action to be run after profile update has failed</param>
    public void UpdateProfile(Profile playerProfile, Action onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.profileRequests.UpdateProfileCoroutine(playerProfile, onSuccess, (Exception ex) =>
    	{
    		HandleErrors(ex, onFail);
    	}));
    }

    #endregion

    #region Training

    /// <summary>
    /// Execute coroutine through this pass-through method in order to load static data about trainable items.
    /// Note that only best of best exceptions from request are handled by training
    /// specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <param name="itemNamePrefix">Prefix of collection that contains static info about trainable items</param>
    /// <param name="onSuccess">Callback action to be run after training item data load successfully ended up</param>
    /// <param name="onFail">Callback action to be run if training item data load has failed</param>
    public void LoadTrainingStaticData(string itemNamePrefix, Action<IList<Item>> onSuccess, Action<Exception> onFail)
    {
		// With cached resources, onSuccess runs synchronously before this method returns.
		// Otherwise it runs later from the coroutine. Callers must handle both orders. Matching is
		// by substring, so any label containing the prefix is included.
		if (ResourcesInitializer != null && ResourcesInitializer.Items != null)
		{
			onSuccess(ResourcesInitializer.Items.FindAll(it => it.Label.Contains(itemNamePrefix)));
		}
		else
		{
            StartCoroutine(this.trainingRequests.LoadStaticDataCoroutine(
                itemNamePrefix, 
                onSuccess, 
                (Exception ex) =>
                {
                    HandleErrors(ex, onFail);
                },
                true));
		}
    }

    /// <summary>
    /// Execute coroutine through this pass-through method in order to invoke request to start training.
    /// Note that only best of best exceptions from request are handled by training
    /// specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <param name="targetItem">Item to be trained</param>
    /// <param name="onSuccess">Callback action to be run after training of item successfully started</param>
    /// <param name="onFail">Callback action to be run if training of item has failed</param>
    public void StartTraining(Item targetItem, Action<ItemUpgrade> onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.trainingRequests.StartTrainingCoroutine(targetItem, onSuccess, (Exception ex) =>
		{
			HandleErrors(ex, onFail);
		}));
    }

    /// <summary>
    /// Execute coroutine through this pass-through method in order to invoke request to finish training.
    /// Note that only best of best exceptions from request are handled by training
    /// specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <param name="upgradedItem">Upgrade of item that has finished training</param>
    /// <param name="onSuccess">Callback action to be run after upgrade of item successfully ended up</param>
    /// <param name="onFail">Callback action to be run if upgrade of item has failed</param>
    public void FinishTraining(ItemUpgrade upgradedItem, Action<ItemUpgradeTransaction> onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.trainingRequests.FinishTrainingCoroutine(upgradedItem, onSuccess, (Exception ex) =>
		{
			HandleErrors(ex, onFail);
		}));
    }

    /// <summary>
    /// Execute coroutine through this pass-through method in order to get list of items that are currently being trained.
    /// Note that only best of best exceptions from request are handled by training
    /// specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <param name="onSuccess">Callback action to be run after storage items training data successfully loaded</param>
    /// <param name="onFail">Callback action to be run if item training data load has failed</param>
    public void GetRunningTrainings(Action<IList<ItemUpgrade>> onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.trainingRequests.GetRunningTrainingsCoroutine(
            onSuccess, 
            (Exception ex) =>
            {
                HandleErrors(ex, onFail);
            }));
    }

    /// <summary>
    /// Execute coroutine through this pass-through method in order to invoke request to speed up item training with
    /// chosen fee.
    /// Note that only best of best exceptions from request are handled by training
    /// specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <param name="upgradedItem">Upgrade of item that is being trained</param>
    /// <param name="speedupFee">Finishing training fee</param>
    /// <param name="onSuccess">Callback action to be run after training of item successfully sped up</param>
    /// <param name="onFail">Callback action to be run if training speed up of item has failed</param>
    public void SpeedUpTraining(ItemUpgrade upgradedItem, Price speedupFee, Action<ItemUpgradeTransaction> onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.trainingRequests.SpeedUpTrainingCoroutine(
            upgradedItem, 
            speedupFee, 
            onSuccess, 
            (Exception ex) =>
            {
                HandleErrors(ex, onFail);
            }));
    }

    /// <summary>
    /// Execute coroutine through this pass-through method in order to get training settings data from server.
    /// </summary>
    /// <returns>List of training settings from server in callback passed through onSuccess parameter</returns>
    /// <param name="onSuccess">Action to be run after training settings successfully acquired from server</param>
    /// <param name="onFail">Action to be run after training settings acquisition has failed</param>
    public void GetTrainingSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail)
    {
		// Cached settings are matched by substring, so labels that merely contain the name are
		// returned too. The server path receives the same name. Each settings getter below follows
		// this pattern.
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null)
		{
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(TRAINING_SETTINGS_NAME)));
		}
		else
		{
            StartCoroutine(this.trainingRequests.GetSettingsCoroutine(TRAINING_SETTINGS_NAME, onSuccess, ex =>
            {
                HandleErrors(ex, onFail);
			}));
		}
    }

    #endregion

    #region Relations

    /// <summary>
    /// Get single element of relation. If the relation of given type doesn't exist, create it and return new element.
    /// </summary>
    /// <returns>Relation element in callback passed through onSuccess parameter</returns>
    /// <param name="onSuccess">Action to be run after relation element successfully acquired from server</param>
    /// <param name="onFail">Action to be run after relation element acquisition has failed</param>
    public void GetSingleElementRelation(string relationTypeName, Action<Relation> onSuccess, Action<Exception> onFail, bool onlyReadDontCreateRelation = false)
    {
        var relationId = PlayerProfile.Instance.GetRelationId(relationTypeName);

        if (relationId != null)
        {
            BelviniaRelationRequests.GetRelationElements(relationId, (elements) =>
            {
                RelationLoadedCallback(elements, onSuccess, onFail);
            }, (ex) =>
            {
                HandleErrors(ex, onFail);
            }, null);
        }
        else if (onlyReadDontCreateRelation)
        {
            onSuccess(null);
        }
        else
        {
            // The new relation's id is written back to the profile, so the next call reads it
            // instead of creating another relation.
            BelviniaRelationRequests.CreateRelation(PlayerProfile.Instance.GetProfile().Id, Helpers.IntToGuid(0).ToString(), relationTypeName, (Relation element) => 
            {
                PlayerProfile.Instance.SetRelationId(relationTypeName, element.RelationId);
                onSuccess(element);
            }, (ex) =>
            {
                HandleErrors(ex, onFail);
            }, null);
        }
    }

    private void RelationLoadedCallback(
        List<Relation> elements,
        Action<Relation> onSuccess,
        Action<Exception> onFail)
    {
        // Any count other than one fails, including an empty list, not only more than one.
        if (elements.Count != 1)
        {
            onFail(new System.Exception("BelviniaCyclistMoraleManager::DataLoadedCallback - Got more than one relation instead of one!"));
        }
        else
        {
            onSuccess(elements[0]);
        }
    }

    #endregion

    #region IAP

    /// <summary>
    /// Execute coroutine through this pass-through method in order to invoke request to start in app purchase transaction.
    /// Note that only best of best exceptions from request are handled by training
    /// specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <param name="package">In app purchase package for transaction</param>
    /// <param name="onSuccess">Callback action to be run after iap start has succeed</param>
    /// <param name="onFail">Callback action to be run if iap start has failed</param>
    public void StartIAPTransaction(IAPPackage package, Action<IAPTransaction> onSuccess, Action<Exception> onFail)
    {
		StartCoroutine(this.iapRequests.StartIAPTransactionCoroutine(package, onSuccess, ex => {
			HandleErrors(ex, onFail);
		}));
    }

    /// <summary>
    /// Failures here do not go through HandleErrors. Only the optional callback is passed on.
    /// </summary>
    public void InvalidateIAPTransaction(string transactionId, Action callback = null)
    {
        StartCoroutine(this.iapRequests.InvalidateTransaction(transactionId, callback));
    }

    /// <summary>
    /// Execute coroutine through this method in order to commit in app purchase request on Apple side.
    /// Note that only best of best exceptions from request are handled by shop specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <param name="transactionID">Unique transaction ID</param>
    /// <param name="payload">Payload data used in purchase request</param>
    public void IAPBuy(string transactionID, string payload, string localizedPriceString, Action<IAPTransaction> onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.iapRequests.IAPBuyiOSCoroutine(transactionID, payload, localizedPriceString, onSuccess, (Exception ex) => {
            HandleErrors(ex, onFail);
        }));
    }


    /// <summary>
    /// Execute coroutine through this method in order to commit in app purchase request on Android side.
    /// Note that only best of best exceptions from request are handled by shop specific methods. For ultimate request modification use Registry classes.
    /// </summary>
    /// <param name="transactionID">Unique transaction ID</param>
    /// <param name="payload">Payload data used in purchase request</param>
    public void IAPBuy(string transactionID, System.Collections.Hashtable payloadDecode, string localizedPriceString, Action<IAPTransaction> onSuccess, Action<Exception> onFail)
    {
        StartCoroutine(this.iapRequests.IAPBuyGoogleCoroutine(transactionID, payloadDecode, localizedPriceString, onSuccess, (Exception ex) =>
        {
            HandleErrors(ex, onFail);
        }));
    }

    /// <summary>
    /// Execute method to get all in app purchase packages
    /// </summary>
    /// <param name="onSuccess">Callback action to be run after packages list successfully acquired.</param>
    /// <param name="onFail">Callback action to be run if data transfer has failed</param>
    public void GetIAPPackages(Action<IList<IAPPackage>> onSuccess, Action<Exception> onFail)
    {
		// The cached path hands out the initializer's own list, not a filtered result.
		if (ResourcesInitializer != null && ResourcesInitializer.IAPPackages != null)
		{
			onSuccess(ResourcesInitializer.IAPPackages);
		}
		else
		{
            StartCoroutine(this.iapRequests.GetIAPPackagesCoroutine(onSuccess, ex => {
                HandleErrors(ex, onFail);
			}));
		}
    }


	/// <summary>
	/// Execute method to get packs settings (multipliers data per asset)
	/// </summary>
	/// <param name="onSuccess">Callback action to be run settings data successfully acquired.</param>
	/// <param name="onFail">Callback action to be run if data transfer has failed</param>
	public void GetPacksSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail)
	{
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null)
		{
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(PACKS_SETTINGS_NAME)));
		}
		else
		{
            StartCoroutine(trainingRequests.GetSettingsCoroutine(PACKS_SETTINGS_NAME, onSuccess, ex => {
                HandleErrors(ex, onFail);
			}));
		}
	}


	/// <summary>
	/// Execute method to get ads player types settings (ads presence data game/menu and chance for showing per asset)
	/// </summary>
	/// <param name="onSuccess">Callback action to be run settings data successfully acquired.</param>
	/// <param name="onFail">Callback action to be run if data transfer has failed</param>
	public void GetAdsPlayerTypesSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail)
	{
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null)
		{
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(ADS_PLAYER_TYPES_SETTINGS_NAME)));
		}
		else
		{
			StartCoroutine(trainingRequests.GetSettingsCoroutine(ADS_PLAYER_TYPES_SETTINGS_NAME, onSuccess, ex => {
				HandleErrors(ex, onFail);
			}));
		}
	}



	/// <summary>
	/// Execute method to get ads rewards settings (amount for player types)
	/// </summary>
	/// <param name="onSuccess">Callback action to be run settings data successfully acquired.</param>
	/// <param name="onFail">Callback action to be run if data transfer has failed</param>
	public void GetAdsRewardsSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail)
	{
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null)
		{
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(ADS_REWARDS_SETTINGS_NAME)));
		}
		else
		{
			StartCoroutine(trainingRequests.GetSettingsCoroutine(ADS_REWARDS_SETTINGS_NAME, onSuccess, ex => {
				HandleErrors(ex, onFail);
			}));
		}
	}

	/// <summary>
	/// Execute method to get tutorial rewards settings
	/// </summary>
	/// <param name="onSuccess">Callback action to be run settings data successfully acquired.</param>
	/// <param name="onFail">Callback action to be run if data transfer has failed</param>
	public void GetTutorialRewardsSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail)
	{
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null)
		{
            onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(TUTORIAL_REWARDS_SETTINGS_NAME)));
		}
		else
		{
            StartCoroutine(trainingRequests.GetSettingsCoroutine(TUTORIAL_REWARDS_SETTINGS_NAME, onSuccess, ex => {
				HandleErrors(ex, onFail);
			}));
		}
	}

	/// <summary>
	/// Execute method to get settings whose label contains the given name
	/// </summary>
	/// <param name="onSuccess">Callback action to be run settings data successfully acquired.</param>
	/// <param name="onFail">Callback action to be run if data transfer has failed</param>
	public void GetSettingsByName(string name, Action<IList<Setting>> onSuccess, Action<Exception> onFail)
	{
		// In the cached path, a null name throws from Contains instead of reaching onFail.
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null)
		{
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(name)));
		}
		else
		{
			StartCoroutine(trainingRequests.GetSettingsCoroutine(name, onSuccess, ex => {
				HandleErrors(ex, onFail);
			}));
		}
	}

	/// <summary>
	/// Execute method to get settings from CLUB_SETTING
	/// </summary>
	/// <param name="onSuccess">Callback action to be run settings data successfully acquired.</param>
	/// <param name="onFail">Callback action to be run if data transfer has failed</param>
	public void GetClubSettings(Action<IList<Setting>> onSuccess, Action<Exception> onFail)
	{
		if (ResourcesInitializer != null && ResourcesInitializer.Settings != null)
		{
			onSuccess(ResourcesInitializer.Settings.FindAll(set => set.Label.Contains(CLUB_SETTINGS_NAME)));
		}
		else
		{
			StartCoroutine(trainingRequests.GetSettingsCoroutine(CLUB_SETTINGS_NAME, onSuccess, ex => {
				HandleErrors(ex, onFail);
			}));
		}
	}

	/// <summary>
	/// Execute method to get settings for maintenance.
	/// </summary>
	/// <param name="onSuccess">Callback action to be run settings data successfully acquired.</param>
	/// <param name="onFail">Callback action to be run if data transfer has failed</param>
	private IEnumerator GetGameMaintenanceSetting(System.Action<CustomResource> onSuccess, System.Action<System.Exception> onFail)
	{
		var request = Registry.CustomResourceRequestFactory.PrepareGetResourceByLabelRequest(GAME_MAINTENANCE_SETTINGS_NAME, 217u);
		yield return request.Send();

		// A successful request with a null Result counts as a failure. A generic exception stands
		// in when the request supplies no Error, so onFail never receives null.
		if (request.IsSuccessful && request.Result != null)
		{
			onSuccess(request.Result);
		}
		else
		{
			onFail((request.Error != null) ? request.Error : new System.Exception("GetGameMaintenanceSetting unknown error!"));
		}
	}

	public void ShowWaitingPopup(bool show)
    {
        // Without a modal manager or modal, showing or hiding the popup does nothing.
        if (WaitingModal == null)
        {
            return;
        }

        if (show)
        {
            WaitingModal.TransitionIn();
        }
        else
        {
            WaitingModal.TransitionOut();
        }
    }

	public void SetNoInternetDetected(bool isInternetUnvailable)
	{
		// Passing true does nothing here. Only HandleErrors sets the no-connection flag, so the
		// restored event fires only after a loss has been recorded.
		if (!isInternetUnvailable && noInternetConnection)
		{
            noInternetConnection = false;
			if (OnInternetConnectionRestored != null)
			{
				OnInternetConnectionRestored();
			}
		}
	}

	public void GetGameMaintenanceInfo(Action<bool, bool, bool> callback, bool rightAfterLaunch)
	{
		StartCoroutine(GetGameMaintenanceSetting(customResource =>
		{
			try
			{
                // If Content is not a dictionary, or it has no "data" entry, the lookups below
                // throw. The catch then reports no maintenance instead of failing the caller.
                var resource = customResource.Content as System.Collections.Generic.Dictionary<string, object>;
                var data = resource["data"] as Dictionary<string, object>;
				string start = null;
				string end = null;
				string assetAndroid = null;
				string assetIos = null;

				foreach (var pair in data)
				{
					if (pair.Key.Equals("maintenance_start"))
					{
						start = pair.Value.ToString();
					}
					else if (pair.Key.Equals("maintenance_end"))
					{
						end = pair.Value.ToString();
					}
					else if (pair.Key.Equals("android"))
					{
						assetAndroid = pair.Value.ToString();
					}
					else if (pair.Key.Equals("ios"))
					{
						assetIos = pair.Value.ToString();
					}
				}

				// The start is assigned before the end is parsed. If the end is missing or
				// unparsable, GameMaintenanceStartDate is already updated while
				// GameMaintenanceEndDate keeps its previous value.
				GameMaintenanceStartDate = System.DateTime.Parse(start);
				GameMaintenanceEndDate = System.DateTime.Parse(end);

                bool newAssetRequired = false;

                string[] current = "2.3.3".Split('.');
				string[] server = (Application.platform == RuntimePlatform.IPhonePlayer ? assetIos : assetAndroid).Split('.');

				for (int i = 0; i < current.Length && i < server.Length; i++)
				{
					var currentNumber = int.Parse(current[i]);
					var serverNumber = int.Parse(server[i]);
                    if (currentNumber < serverNumber)
					{
						newAssetRequired = true;
						break;
					}
                    else if (currentNumber > serverNumber)
                    {
                        newAssetRequired = false;
						break;
					}
				}

                if (newAssetRequired)
				{
					if (callback != null)
					{

						callback(false, true, false);
					}
				}
				else
				{
					// The last maintenance end that was acted on is kept in PlayerPrefs under the
					// same label as the server asset. The "ended" flag is reported once per
					// distinct end value, not on every call.
					string lastCheckedMaintenanceEnd = PlayerPrefs.HasKey(GAME_MAINTENANCE_SETTINGS_NAME) ? PlayerPrefs.GetString(GAME_MAINTENANCE_SETTINGS_NAME) : null;
					DateTime parsedEnd = System.DateTime.Parse(end);

					// The first callback flag is true only while server time lies strictly between
					// the start and end. The second is true only when a newer build is required,
					// and it takes priority over maintenance. The third is true only for a newly
					// passed end outside launch. Every failure path reports all three as false.
					if (BelviniaManager.Instance.GameMaintenanceStartDate < ServerTime.UtcNow && 
					    BelviniaManager.Instance.GameMaintenanceEndDate > ServerTime.UtcNow)
					{
						if (callback != null)
						{
							callback(true, false, false);
						}
					}
					else if ((GameMaintenanceEndDate < ServerTime.UtcNow && !end.Equals(lastCheckedMaintenanceEnd)) || rightAfterLaunch)
					{
						PlayerPrefs.SetString(GAME_MAINTENANCE_SETTINGS_NAME, end);
						PlayerPrefs.Save();

						if (!rightAfterLaunch && callback != null)
						{
							callback(false, false, true);
						}
						else if (callback != null)
						{
							callback(false, false, false);
						}
					}
					else if (callback != null)
					{
						callback(false, false, false);
					}
				}
			}
			catch (Exception ex)
			{
				UnityEngine.Debug.LogError("Game maintenance setting error: " + ex.ToString());

				if (callback != null)
				{
					callback(false, false, false);
				}
			}
		}, ex => {
			if (callback != null)
			{
				callback(false, false, false);
			}
		}));
	}

	public bool IsBelviniaInMaintenanceState()
	{
		// This returns false until maintenance info has been loaded.
		if (Registry.ServerMaintenance != null && Registry.ServerMaintenance.Info != null)
		{
			return Registry.ServerMaintenance.Info.IsMaintenanceInProgress(ServerTime.UtcNow);
		}

		return false;
	}


	/// <summary>
	/// This method can be used to get and save server maintenance because it has a standard Belvinia asset.
	/// </summary>
	/// <param name="callback">Callback when finished.</param>
	public IEnumerator GetBelviniaMaintenanceInfo(System.Action<bool> callback)
	{
		// Any error while reading maintenance info is reported to the callback as true, so a
		// failed check is treated as maintenance. Only unclassified errors go through
		// HandleErrors. The three known kinds are only logged.
		yield return Registry.ServerMaintenance.GetInfo();

		if (Registry.ServerMaintenance.Error != null)
		{
			if (Registry.ServerMaintenance.Error is ArgumentException)
			{
				Debug.LogError("ArgumentException - maintenance info has invalid content - contact Belvinia Team!");
			}
			else if (Registry.ServerMaintenance.Error is ProtocolBrokenException)
			{
				Debug.LogError("Protocol Broken Exception - server responded in a way that was not expected by SDK, you should report this to Belvinia Team!");
			}
			else if (Registry.ServerMaintenance.Error is IllegalAccessException)
			{
				Debug.LogError("Illegal Access Exception - when using invalid identifier");
			}
			else
			{
				HandleErrors(Registry.ServerMaintenance.Error);
			}

			if (callback != null)
			{
				callback(true);
			}
		}
		else
		{
			if (callback != null)
			{
				callback(this.IsBelviniaInMaintenanceState());
			}
		}
	}


    public void HandleErrors(System.Exception exception, Action<System.Exception> errorCallback = null)
    {
		// A null exception is still reported to OnServerErrorException and passed on as null to
		// errorCallback. Callers' onFail handlers must accept null.
		if (exception == null)
		{
			Debug.LogError("BelviniaManager::HandleErrors - exception is null!");
			if (OnServerErrorException != null)
			{
				OnServerErrorException(null);
			}
			GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, "BelviniaManager::HandleErrors - exception is null!");
			if (errorCallback != null)
			{
				errorCallback(exception);
			}
			return;
		}

        // The waiting popup is left open for these three exception types. Every other error closes
        // it here.
        if (!(exception is UndefinedObjectException) && 
            !(exception is ServerIsBusyException) && 
            !(exception is NotQualifiedException))
        {
			Helpers.ShowWaitingPopup(false);
        }

        // UndefinedObjectException and Selrolor.Belvinia.InvalidOperationException skip all
        // reporting and counting. They still reach errorCallback below.
        if (!(exception is UndefinedObjectException) && 
            !(exception is Selrolor.Belvinia.InvalidOperationException))
        {
            if (exception is IllegalAccessException)
            {
                var message = "Session expired! [version: 2.3.3] [asset: " + 217 + "]";

                if (OnSessionExpiredException != null)
                {
                    OnSessionExpiredException();
                }

                Debug.LogError(message);

                GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message);

				// Every reporting branch marks the ErrorPopup step except
				// PreconditionFailedException, which is only logged.
				PlayerProfile.Instance.SetStepDone("ErrorPopup");
            }
            else if (exception is ServerUnreachableException)
            {
                var message = "Can't connect to server! [version: 2.3.3] [asset: " + 217 + "]";

                // noInternetConnection latches, so OnInternetConnectionLost is raised once per
                // outage. Only SetNoInternetDetected(false) clears the latch and raises the
                // restored event.
                if (!noInternetConnection)
                {
					noInternetConnection = true;
                    if (OnInternetConnectionLost != null)
                    {
                        OnInternetConnectionLost();
                    }
                    else
                    {
                        Debug.LogError("OnInternetConnectionLost is null");
                    }
                }

                Debug.LogError(message);

                GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message);

				PlayerProfile.Instance.SetStepDone("ErrorPopup");
            }
            else if (exception is PreconditionFailedException)
            {
                // Request was already made.

                Debug.LogError("Request was already made!");
            }
            else if (exception is EntityTooBigException || exception is BodyTooLargeException)
            {
                // EntityTooBigException comes from the SDK side and BodyTooLargeException from the
                // server. The log text records which one occurred.
                bool fromSDK = exception is EntityTooBigException;

                if (OnServerErrorException != null)
                {
                    OnServerErrorException("request too big");
                }

                var message = "Server request too big error" + (fromSDK ? " (from SDK)" : " (from server)") + " [version: 2.3.3] [asset: " + 217 + "] : " + exception.ToString() + " - " + ((exception.StackTrace != null) ? exception.StackTrace : "(no stack trace)");
                Debug.LogError(message);  

                GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message);

				// A second analytics event repeats the message with the profile id, or "NULL" when
				// no profile is loaded.
				string logInfo = "[id: " + ((PlayerProfile.Instance != null && PlayerProfile.Instance.GetProfile() != null) ? PlayerProfile.Instance.GetProfile().Id : "NULL") + "]";

				GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message + " - ERROR COPY WITH ADDITIONAL DATA - " + logInfo);

				PlayerProfile.Instance.SetStepDone("ErrorPopup");
            }
            else if (exception is URITooLargeException)
            {
                if (OnServerErrorException != null)
                {
                    OnServerErrorException("uri too long");
                }

                var message = "Server request uri too long error [version: 2.3.3] [asset: " + 217 + "] : " + exception.ToString() + " - " + ((exception.StackTrace != null) ? exception.StackTrace : "(no stack trace)");
                Debug.LogError(message);  

                GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message);

				PlayerProfile.Instance.SetStepDone("ErrorPopup");
            }
            else
            {
                var originalExceptionString = exception.ToString();

                if (OnServerErrorException != null)
                {
                    OnServerErrorException(null);
                }

                var message = "Server error [version: 2.3.3] [asset: " + 217 + "] : " + originalExceptionString + " - " + ((exception.StackTrace != null) ? exception.StackTrace : "(no stack trace)");
                Debug.LogError(message);

                GameAnalytics.NewErrorEvent(GAErrorSeverity.Error, message);

				PlayerProfile.Instance.SetStepDone("ErrorPopup");
            }

			// errorCount runs 1, 2, 3, 4, 5, then wraps to 0 on the sixth error. The value 1
			// therefore recurs on the 1st, 7th, 13th... counted error. Only errors that pass the
			// filter above are counted.
			++errorCount;

			if (errorCount > 5)
			{
				errorCount = 0;
			}

            // The maintenance check runs only on those errors, and only while no gameplay
            // controller exists. This keeps a burst of failures from triggering it on every
            // request.
            if (errorCount == 1 && ScreenManager.Instance != null && GameplayController.Instance == null)
            {
				(ScreenManager.Instance as FENVALINScreenManager).CheckBelviniaMaintenance();
            }
        }

        if (errorCallback != null)
		{
			errorCallback(exception);
		}
    }

	#endregion
	
	/// <summary>
	/// Parts are concatenated without zero padding, so month 3 and day 5 give "-3-5", not "-03-05".
	/// Concatenation works because the string baseName comes first. Moving a char or int term to
	/// the front would add the numbers instead of joining them.
	/// </summary>
	public static string GetLeaderBoardNameFromDates(DateTime startTime, DateTime endTime, string baseName)
	{
		return baseName + '_' + startTime.Year + '-' + startTime.Month + '-' + startTime.Day + "_to_" + endTime.Year + '-' + endTime.Month + '-' + endTime.Day;
	}


	#region Leagues

	private BelviniaLeaguesManager leaguesManager;

	public void SetupLeagues()
	{
		leaguesManager.Setup();
	}
	
	public void CheckLeagueSeasonEnd()
	{
		leaguesManager.Update();
	}

	public TimeSpan GetLeagueSeasonEndTime()
	{
		return leaguesManager.GetLeagueSeasonEndTime();
	}

	public League GetPlayerLeague()
	{
		return leaguesManager.PlayerLeague;
	}
	
	public bool IsPlayerNotAssignedToLeague()
	{
		return !leaguesManager.PlayerAssignedToLeague;
	}
	
	public bool AllLeaguesDataInitialized()
	{
		return leaguesManager.AllInitialized;
	}
	
	public int GetPlayerLeagueRank()
	{
		return leaguesManager.GetPlayerLeagueRank();
	}
	
	public LeagueLeaderboard GetMainLeagueLeaderboard()
	{
		return leaguesManager.GetMainLeagueLeaderboard();
	}
	
	public List<Score> GetPlayerLeagueGroupScores()
	{
		return leaguesManager.GetPlayerLeagueScores();
	}

	public List<Score> GetBestLeaguePlayersScores()
	{
		return leaguesManager.GetBestPlayersScores();
	}

	public void SubmitLeagueScore(int score, Action<Score> callback, bool save = true)
	{
		leaguesManager.SubmitLeagueScore(score, callback, save);
	}
	
	#endregion


	#region HeadToHead

	private BelviniaHeadToHeadManager headToHeadManager;

	public void SetupHeadToHead()
	{
		headToHeadManager.Setup();
	}
	
	public bool AllHeadToHeadDataInitialized()
	{
		return headToHeadManager.AllInitialized;
	}
	
	public void SelectNewRival(Action<HeadToHeadRivalData> callback, string playerLeagueInternalName, bool shouldSelectFakePlayerAndMoreSideOpponents = false, bool shouldSelectShortStage = false)
	{
		Coroutiner.StartCoroutine(headToHeadManager.SelectNewRival(callback, playerLeagueInternalName, 0, shouldSelectFakePlayerAndMoreSideOpponents, shouldSelectShortStage));
	}
	
	public void SetCurrentHeadToHeadRival(HeadToHeadRivalData rival)
	{
		headToHeadManager.SetCurrentHeadToHeadRival(rival);
	}
	
	public HeadToHeadRivalData GetCurrentHeadToHeadRival()
	{
		return headToHeadManager.CurrentHeadToHeadRival;
	}

	public List<HeadToHeadRivalData> GetCurrentRivalsData()
	{
		return headToHeadManager.GetCurrentRivalsData();
	}

	public int GetHeadToHeadMatchesAwaiting()
	{
		return headToHeadManager.GetHeadToHeadMatchesAwaiting();
	}

	public void PlayRivalStarted(HeadToHeadRivalData rival)
	{
		headToHeadManager.PlayRivalStarted(rival);
	}

	public void PlayRivalFinished(HeadToHeadRivalData rival, bool playerWon)
	{
		headToHeadManager.PlayRivalFinished(rival, playerWon, null, false);
	}
	
	public bool ShouldBlockNewHeadToHeadRivals()
	{
		return headToHeadManager.ShouldBlockNewHeadToHeadRivals();
	}
	
	public void SetupHeadToHeadResultPopupIfNeeded()
	{
		headToHeadManager.SetupResultPopupIfNeeded();
	}
	
	public void UpdateHeadToHead()
	{
		headToHeadManager.Update();
	}
	
	public void HeadToHeadSimulateRivalPlaying(HeadToHeadRivalData rival)
	{
		headToHeadManager.HeadToHeadSimulateRivalPlaying(rival);
	}

	#endregion

	#region CyclistManage
	private CyclistManageHelper cyclistManageHelper;

	public void GiveCyclist(int cyclistId, int trainingLevel, System.Action callback, System.Action<Exception> errorCallback)
	{
		cyclistManageHelper.GiveCyclist(cyclistId, trainingLevel, callback, errorCallback);
	}
	#endregion

	#region CyclistStatistics
	private BelviniaCyclistStatisticsManager cyclistStatisticsDataManager;

	public void LoadCyclistStatisticsData()
	{
		cyclistStatisticsDataManager.LoadData();
	}

	public CyclistStatisticData GetCyclistStatisticsData(int cyclistId)
	{
		return cyclistStatisticsDataManager.GetCyclistStatisticsData(cyclistId);
	}

    public void UpdateCyclistStatisticsData(CyclistStatisticData data, bool save = true)
	{
        cyclistStatisticsDataManager.UpdateCyclistStatisticsData(data, save);
	}

    public void SendToServerDataAboutCyclistsStatistics(List<CyclistData> list)
	{
        cyclistStatisticsDataManager.SendToServerDataAboutCyclistsStatistics(list);
	}

	#endregion

	#region CyclistMorale
	private BelviniaCyclistMoraleManager cyclistMoraleDataManager;

	public void LoadCyclistMoraleData()
	{
		cyclistMoraleDataManager.LoadData();
	}

	public CyclistMoraleData GetCyclistMoraleData(int cyclistId)
	{
		return cyclistMoraleDataManager.GetCyclistMoraleData(cyclistId);
	}

	public void UpdateCyclistMoraleData(CyclistMoraleData data, bool save = true)
	{
		cyclistMoraleDataManager.UpdateCyclistMoraleData(data, save);
	}

	public void SendToServerDataAboutCyclistsMorale(List<CyclistData> list)
	{
		cyclistMoraleDataManager.SendToServerDataAboutCyclistsMorale(list);
	}

	#endregion
}

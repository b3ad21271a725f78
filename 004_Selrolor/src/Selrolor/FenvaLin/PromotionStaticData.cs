/*
 * Holds one promotion's configuration and decides whether it may start now.
 * ShouldPromotionBeStarted runs a chain of checks that must all pass: active flag, cooldown since
 * this type last triggered, no ongoing promotion of the same type, days not played, matching
 * trigger moment, gameplay conditions (after gameplay only), screen name (on screen exit only),
 * renew delay since this promotion last ended, and spending requirements. The debug flag bypasses
 * the days, trigger-moment, gameplay and screen checks, but not the time, ongoing or spending
 * checks. Times are compared with ServerTime.Now.
 */
using System.Collections.Generic;
using Selrolor.FenvaLin;
using FenvaLin.Player;
using Selrolor.Resources;
using System;
using UnityEngine;

namespace Selrolor.FenvaLin
{
	public class PromotionStaticData
	{
		public int Id;
		public bool	IsActive;
		public int	Type;
		public int  Priority;
		public bool	IsPossibleToBuyOnlyOnce;
		public int AmountOfUSDollarsSpentRequired;
		public int	AmountOfIAPMadeRequired;
		public int HowManyDaysNotPlayedToTriggerPromotion;
		public int WhenToShow;
		public string WhenToShowScreenName;
		public List<int> PaywallReached_ListOfCompetitions;
		/// <summary>
		/// A value of -1 marks this and the other -1 defaulted gameplay triggers below as unset for
		/// IsGameplayTriggerRequirementMet.
		/// </summary>
		public int PaywallReached_AfterWhichStageToTrigger = -1;
		public int PaywallReached_TriggerAfterLose = -1;
		public List<int> Gameplay_ListOfCompetitionsToIgnoreFirstSeason;
		public int Gameplay_AmountOfStagesLostInARow = -1;
		public int Gameplay_AmountOfStagesWonInARow = -1;
		public int RequirementOfTimeNotTriggeredBeforeInMin;
		public string TitleLocalizationId;
		public string PopupTextLocalizationId;
		public List<string> PopupTextLocalizationIdsList;
		public string ShopTextLocalizationId;
		public int	TimeInMinutes;
		public int	RenewTimeInMinutes;	
		public int	RenewTimeInMinutesWhenNotBought;	
		public int	RenewTimeInMinutesWhenNotBoughtTwoTimesInARow;	
		public string	PriceIAPDefault;
		public List<string> PriceIAPsDefaultList;
		public string	PriceIAPOtherGroup;
		public List<string> PriceIAPsListOtherGroup;
		public int	PriceQuantity;
		public string	PriceItemType;
		public int	SoftCurrencyToGive;
		public int	HardCurrencyToGive;
		public int	StaminaToGive;
		public int BikePartsAmountToGive;
		public string PackNameToGive;		
		/// <summary>
		/// A value of -1 means unset; ShouldGiveCyclist is true when any of these six values is 0
		/// or more.
		/// </summary>
		public int CyclistToGive_RarityDecider = -1;
		public int CyclistToGive_TrainingMinimum = -1;
		public int CyclistToGive_TrainingLevelGold_LowerThanAvg = -1;
		public int CyclistToGive_TrainingLevelSilver_LowerThanAvg = -1;
		public int CyclistToGive_TrainingLevelMin = -1;
		public int CyclistToGive_TrainingLevelMax = -1;

		public PromotionWhenToStart WhenToShowTypeValue
		{
			get
			{
				// Only 0, 2, 3 and 4 are mapped; 1 and any other value fall through to
				// GAME_LAUNCH.
				switch(WhenToShow)
				{
					case 0:
						return PromotionWhenToStart.SCREEN_EXIT;
					case 2:
						return PromotionWhenToStart.AFTER_GAMEPLAY;
					case 3:
						return PromotionWhenToStart.ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY;
					case 4:
						return PromotionWhenToStart.AFTER_PURCHASE;
					default:
						return PromotionWhenToStart.GAME_LAUNCH;
				}
			}
		}

		public bool ShouldGiveCyclist 
		{
			get
			{
				return CyclistToGive_RarityDecider >= 0 || 
					CyclistToGive_TrainingMinimum >= 0 ||
						CyclistToGive_TrainingLevelGold_LowerThanAvg >= 0 ||
							CyclistToGive_TrainingLevelSilver_LowerThanAvg >= 0 ||
								CyclistToGive_TrainingLevelMin >= 0 ||
									CyclistToGive_TrainingLevelMax >= 0; 
			}
		}

		public static bool ShouldPromotionBeStarted(PromotionStaticData staticData, string exitingScreenName, PromotionWhenToStart whatHapended, System.DateTime lastTimeThisPromotionEnded, bool playedCareer, bool debug)
		{
			PlayerStateData psd = GameDataManager.Instance.PlayerStateData;
			int amountOfActivePromotions = 0;
			if(psd.CurrentPlayerPromotions != null)
			{				
				List<PromotionData> ongoingPromotions = psd.CurrentPlayerPromotions.FindAll(p => p.PromotionStillOngoing());
				if(ongoingPromotions != null)
				{
					amountOfActivePromotions = ongoingPromotions.Count;
				}
			}
						
			
			if(staticData.IsActive)
			{
				// Per-type cooldown: a requirement of 0 skips it. Otherwise the last trigger time
				// plus that many minutes must be before server time, so a promotion triggered 60
				// minutes ago with a 90-minute requirement fails.
				DateTime lastTimeThisPromotionTypeWasTriggered = PlayerProfile.Instance.GetLastPromotionDateForTimeRequirement( staticData.Type);				
				if(staticData.RequirementOfTimeNotTriggeredBeforeInMin == 0 ||
				   lastTimeThisPromotionTypeWasTriggered + new TimeSpan(0, staticData.RequirementOfTimeNotTriggeredBeforeInMin, 0) < ServerTime.Now)
				{					
					// Rejects the promotion if another promotion of the same type is still
					// running.
					if(psd.CurrentPlayerPromotions.Find(p => p.StaticData != null && 
			                                            p.StaticData.Type == staticData.Type && 
			                                            p.PromotionStillOngoing()) == null)
					{						
						if( debug || psd.DaysNotPlayed >= staticData.HowManyDaysNotPlayedToTriggerPromotion)
						{
							// ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY accepts both a launch event and a
							// gameplay event.
							if(debug ||
							   whatHapended == staticData.WhenToShowTypeValue ||
							   (whatHapended == PromotionWhenToStart.AFTER_GAMEPLAY && staticData.WhenToShowTypeValue ==  PromotionWhenToStart.ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY) ||
							   (whatHapended == PromotionWhenToStart.GAME_LAUNCH && staticData.WhenToShowTypeValue ==  PromotionWhenToStart.ON_GAME_LAUNCH_OR_AFTER_GAMEPLAY))
							{
								// Gameplay conditions are checked only for AFTER_GAMEPLAY events;
								// every other event passes this step.
								if(whatHapended != PromotionWhenToStart.AFTER_GAMEPLAY ||
									(whatHapended == PromotionWhenToStart.AFTER_GAMEPLAY && IsGameplayTriggerRequirementMet(staticData, playedCareer, debug)))
								{
									// For SCREEN_EXIT, the configured screen name must equal the
									// exiting screen name exactly, and a null configured name
									// never matches.
									if(debug || 
									   whatHapended != PromotionWhenToStart.SCREEN_EXIT ||
									   (whatHapended == PromotionWhenToStart.SCREEN_EXIT && staticData.WhenToShowScreenName != null && staticData.WhenToShowScreenName.Equals(exitingScreenName)))
									{						
										// Picks the renew delay by how often this promotion went
										// unbought: 0 times uses RenewTimeInMinutes, once uses the
										// not-bought delay, and twice or more uses the
										// two-in-a-row delay.
										int amountOfTimesNotBought = PlayerProfile.Instance.AmountOfTimePromotionNotBought(staticData.Id, staticData.Type);
										
										int renewTimeInMinutes = 0;
										if(amountOfTimesNotBought >= 2)
											renewTimeInMinutes = staticData.RenewTimeInMinutesWhenNotBoughtTwoTimesInARow;
										else if(amountOfTimesNotBought >= 1)
											renewTimeInMinutes = staticData.RenewTimeInMinutesWhenNotBought;
										else
											renewTimeInMinutes = staticData.RenewTimeInMinutes;
										
										// The renew delay is counted from when this promotion last
										// ended, which the caller supplies.
										if(lastTimeThisPromotionEnded + new TimeSpan(0, renewTimeInMinutes, 0) < ServerTime.Now) 
										{			
											// With both requirements at 0, the promotion is only
											// for players who have never paid. Otherwise meeting
											// either requirement is enough: for 10 dollars or 3
											// purchases, a player with 2 purchases and 15 spent
											// qualifies.
											if(staticData.AmountOfUSDollarsSpentRequired == 0 && staticData.AmountOfIAPMadeRequired == 0)
											{
												if(psd.totalMoneySpentOnIAPs == 0 && psd.InAppPurchasesMade == 0)
												{
													return true;
												}
											}
											else if(staticData.AmountOfUSDollarsSpentRequired <= psd.totalMoneySpentOnIAPs ||
											   staticData.AmountOfIAPMadeRequired <= psd.InAppPurchasesMade)
											{
												return true;
											}
										}
									}									
								}
							}							
						}						
					}					
				}
			}
			return false;
		}

		/// <summary>
		/// Decides the gameplay part of the check. It passes when no gameplay condition is
		/// configured, when a career paywall condition holds for the selected competition, or when
		/// the current win or loss streak reaches its threshold.
		/// </summary>
		static bool IsGameplayTriggerRequirementMet(PromotionStaticData staticData, bool playedCareer, bool debug)
		{
			if(debug)
			{
				return true;
			}
			
			// All six conditions unset (null or empty lists and -1 values) means there is no
			// gameplay requirement.
			if((staticData.PaywallReached_ListOfCompetitions == null || staticData.PaywallReached_ListOfCompetitions.Count <= 0) &&
				staticData.PaywallReached_AfterWhichStageToTrigger == -1 && staticData.PaywallReached_TriggerAfterLose == -1 &&
				(staticData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason == null || staticData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason.Count <= 0) &&
				staticData.Gameplay_AmountOfStagesLostInARow == -1 && staticData.Gameplay_AmountOfStagesWonInARow == -1)
			{
				return true;
			}
			
			if(playedCareer)
			{
				CompetitionStateData csd = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
				if(csd != null &&
				   staticData.PaywallReached_ListOfCompetitions != null && 
				   staticData.PaywallReached_ListOfCompetitions.Contains(csd.StaticData.CompetitionId)) 
				{
					// Paywall rule: in a listed competition, trigger once the current stage number
					// reaches the configured stage, or after a lost last stage when
					// TriggerAfterLose is 1.
					if(staticData.PaywallReached_AfterWhichStageToTrigger >= 0 && 
					   csd.CurrentEtapeNumber >= staticData.PaywallReached_AfterWhichStageToTrigger)
					{
						return true;
					}
					else if(staticData.PaywallReached_TriggerAfterLose == 1 && !csd.PlayerWonLastStage)
					{
						return true;
					}
					
				}
			}		
			// Streak checks run outside career mode, from season 2 on, when no first-season ignore
			// list is configured, or in season 1 when the selected competition is not on that
			// list.
			bool checkGameplaysInARow = false;
			if(playedCareer)
			{
				int seasonNumber = PlayerProfile.Instance.GetSeasonNumber();
				if(seasonNumber > 1 ||
				   staticData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason == null || 
				   staticData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason.Count <= 0)
				{
					checkGameplaysInARow = true;	
				}
				
				CompetitionStateData csd = GameDataManager.Instance.CareerStateData.GetSelectedCompetition();
				if(seasonNumber <= 1 &&
				   csd != null &&
				   staticData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason != null && 
				   !staticData.Gameplay_ListOfCompetitionsToIgnoreFirstSeason.Contains(csd.StaticData.CompetitionId))
				{
					checkGameplaysInARow = true;
				}
			}
			else
			{
				checkGameplaysInARow = true;
			}
			
			if(checkGameplaysInARow)
			{
				// GameplaysInARow is signed: a negative value counts losses and a positive one
				// counts wins. Example: -3 with a loss threshold of 2 returns true. A streak of 0,
				// or a streak whose threshold is -1, falls through to false.
				int gameplaysInARow = GameDataManager.Instance.PlayerStateData.GameplaysInARow;
				if(gameplaysInARow < 0 && 
				   staticData.Gameplay_AmountOfStagesLostInARow >= 0)
				{
					return (Mathf.Abs(gameplaysInARow) >= staticData.Gameplay_AmountOfStagesLostInARow);
				}
				else if(gameplaysInARow > 0 && 
				        staticData.Gameplay_AmountOfStagesWonInARow >= 0)
				{
					return (Mathf.Abs(gameplaysInARow) >= staticData.Gameplay_AmountOfStagesWonInARow);
				}
			}
			
			return false;
		}
	}
}

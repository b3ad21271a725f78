/*
 * Grants the player a cyclist they do not own, together with the training item for a chosen level
 * in that cyclist's league. GiveCyclist checks ownership, the cyclist item, the static data and
 * the training level, then sends both items in one AddItems call. On success it reloads the
 * inventory, refreshes the top UI and sets the new training level as the default. A waiting popup
 * is shown for the whole chain, and every exit path hides it and calls either the callback or the
 * error callback.
 */
using UnityEngine;
using Selrolor.Belvinia.Entities;
using FenvaLin.Player;
using System;
using FenvaLin.ResourcesManagement;
using FenvaLin.Social;

namespace Selrolor.FenvaLin
{
	public class CyclistManageHelper
	{
		public CyclistManageHelper ()
		{
		}

		public void GiveCyclist(int cyclistId, int trainingLevel, Action callback, Action<Exception> errorCallback)
		{
			// Already owning the cyclist goes to HandleError as a warning, not an error.
			if(!Singleton<PlayerInventory>.Instance.BoughtCyclistsIds.Contains(cyclistId))
			{
				
				Helpers.ShowWaitingPopup(true);
			
				ItemsCollection itemsToAdd = new ItemsCollection(); 
				CyclistItem cyclistItem = Singleton<ItemDatabase>.Instance.GetCyclistItemByID(cyclistId);
			
				if(cyclistItem != null)
				{		
					itemsToAdd.Add(cyclistItem.label, 1); //dodaje cyklista do eq
					CyclistStaticData cyclistStaticData = Singleton<GameDataManager>.Instance.CyclistsStaticDataList.Find(c=>c.CyclistId == cyclistId); //sprawdza czy jest taki typ w danych
				
					if(cyclistStaticData != null)
					{
						// LeagueLevel is 1-based; for example, league 2 reads
						// TrainingStaticDataList[1].
						int leagueIndex = (int)cyclistStaticData.LeagueLevel-1;
	
						// Valid levels run from 1 to that league's count; for example, level 3
						// picks element 2 below, and level 0 is rejected.
						if(trainingLevel > 0 && trainingLevel<= Singleton<TrainingManager>.Instance.TrainingStaticDataList[leagueIndex].Count) //czy poziom treningu sie miesci w ilosci poziomow dostepnych
						{
							Item targetItem = Singleton<TrainingManager>.Instance.TrainingStaticDataList[leagueIndex][trainingLevel-1].Item;
							if(targetItem != null)
							{
								itemsToAdd.Add(targetItem.Label, 1);
								 
								// Both items are added together in this single AddItems call.
								Singleton<PlayerInventory>.Instance.AddItems(itemsToAdd, (bool success) => { //wysyla itemy do backendu
							
									if(success) //jesli akcja przebiegla pomyslnie - nie mylic z transakcja
									{
										// The default training level is set only after the
										// inventory reload succeeds.
										Singleton<PlayerInventory>.Instance.LoadPlayerInventory(()=>
										{
											if (ScreenManager.Instance!=null)
											{
												(ScreenManager.Instance as FENVALINScreenManager).topUI.refresh();	
											}	

											Singleton<TrainingManager>.Instance.SetHigherTrainingLevelAsDefaultForCyclist(cyclistId, trainingLevel, targetItem, ()=>
											{		
												Helpers.ShowWaitingPopup(false);
												if(callback!=null)
													callback();
												return;
											}, (Exception ex)=>{				
												Helpers.ShowWaitingPopup(false);
												if(errorCallback!=null)
													errorCallback(ex);
												return;
											});
											return;
		
										}, (Exception ex)=>{
									
											Helpers.ShowWaitingPopup(false);
											if(errorCallback!=null)
												errorCallback(ex);
											return;

										});
								
									}
									else
									{
										// A reported failure without an exception still reaches
										// errorCallback through HandleError.
										HandleError("CyclistManageHelper::GiveCyclist - add items unknown error - cyclist id: "+ cyclistId.ToString()+", training level: "+trainingLevel.ToString()+", league index: "+leagueIndex.ToString(), true, errorCallback);
									}
								}, (Exception ex) => 
								{
									Helpers.ShowWaitingPopup(false);
									if(errorCallback!=null)
										errorCallback(ex);
									return;
								});
							}
							else
							{
								HandleError("CyclistManageHelper::GiveCyclist - no such training item for cyclist with id: "+cyclistId.ToString()+", training level: "+trainingLevel.ToString()+", league index: "+leagueIndex.ToString(),true, errorCallback);
							}
						}
						else
						{
							HandleError("CyclistManageHelper::GiveCyclist - wrong training level: "+trainingLevel.ToString(), true, errorCallback);
						}
					}
					else
					{
						HandleError("CyclistManageHelper::GiveCyclist - there is no cyclist static data for cyclist with id: "+cyclistId.ToString(), true, errorCallback);
					}
				}
				else
				{
					HandleError("CyclistManageHelper::GiveCyclist - there is no item for cyclist with id: "+cyclistId.ToString(), true, errorCallback);
				}
			}
			else
			{
				HandleError("CyclistManageHelper::GiveCyclist - player already have cyclist with id: "+cyclistId.ToString(), false, errorCallback);
			}
		}
			
		private void HandleError(string errorText, bool isError, Action<Exception> errorCallback)
		{
			Helpers.ShowWaitingPopup(false);
			if(isError)
				Debug.LogError(errorText);
			else
				Debug.LogWarning(errorText);
			
			// The error text is wrapped in a new Exception, so callers receive the same message
			// that was logged.
			if(errorCallback!=null)
				errorCallback(new Exception(errorText));
		}
	}
}

/*
 * On enable, decides whether the main hub button shows the starter-pack offer with a deadline or
 * falls back to the clans panel. The deadline is the recorded tutorial finish time plus the
 * availability window in minutes taken from GameDataManager. The clans panel is shown when the
 * pack was already collected, when no finish time is recorded (-1), or when the deadline has
 * passed. With testFlag set, which is its default, all checks are skipped and the offer ends one
 * minute from now.
 */
using System;
using UnityEngine;

namespace Selrolor.FenvaLin
{
	public class StarterPackManager : MonoBehaviour
	{
		[SerializeField]
		private MainHubStarterPackButton mainScreenElement;
		private int minutesAvaliable = 2880;
		private long TutorialFinishTicks {
			get {
				// The result is long arithmetic. For example, the default 2880 minutes times
				// 600,000,000 ticks per minute adds 1,728,000,000,000 ticks, which is two days.
				return ticksTutorialWasFinished + minutesAvaliable * TimeSpan.TicksPerMinute;
			}
		}
		[SerializeField]
		private bool testFlag = true;
		private long ticksTutorialWasFinished = -1;
		
		void OnEnable ()
		{
			minutesAvaliable = Singleton<GameDataManager>.Instance.StarterPackAvailivilityInMinutes;
			if (!testFlag) {
				bool gottenPack = Singleton<global::FenvaLin.Player.PlayerProfile>.Instance.GetStartedPackFinishedAndCollected ();
				if (gottenPack) {
					this.SetupForTeam ();
					return;
				}

				ticksTutorialWasFinished = Singleton<global::FenvaLin.Player.PlayerProfile>.Instance.GetTutorialFinishTicks ();
				// A value of -1 means no tutorial finish time was recorded, so there is no window
				// to offer.
				if(ticksTutorialWasFinished == -1) {
					SetupForTeam ();
					return;
				}

				bool finishedInTime = this.CheckIfTutorialFinishedInTimeAcceptableForPack ();
				if (!finishedInTime) {
					this.SetupForTeam ();
					return;
				}
					mainScreenElement.SetupMainScreensPanelForStarterPack (TutorialFinishTicks);
			} else {
				// For the test only.
				mainScreenElement.SetupMainScreensPanelForStarterPack(ServerTime.Now.Ticks + TimeSpan.TicksPerMinute);
			}
		}

		void SetupForTeam(){
			mainScreenElement.SetupMainScreensPanelForClans ();
		}

		bool CheckIfTutorialFinishedInTimeAcceptableForPack(){
			// The comparison is strict, so a deadline equal to the current server time counts as
			// expired.
			if (TutorialFinishTicks>ServerTime.Now.Ticks) {
				return true;
			}
			return false;
		}
				
	}
}

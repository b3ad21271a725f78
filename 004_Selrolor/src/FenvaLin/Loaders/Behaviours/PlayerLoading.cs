/*
 * Loads the logged-in player's data as one step of the loader chain: profile first, then inventory
 * from the profile callback, then dynamic game data and training once inventory is in. The
 * coroutine polls three flags each frame and starts the training step exactly once, using the
 * dynamicDataLoading guard. It reports a training failure through onFail. With no login it goes
 * straight to PostProcess.
 */
namespace FenvaLin.Loaders.Behaviours
{
    using System.Collections;

    using FenvaLin.Account;
    using FenvaLin.Player;

    using UnityEngine;

    public class PlayerLoading : LoadingBehaviour
    {
        [Header("Player")]
        [SerializeField]
        protected bool isProfileLoaded;

        [SerializeField]
        protected bool isInventoryLoaded;

        [SerializeField]
        protected bool isTrainingLoaded;

        /// <summary>
        /// Set while the training request from LoadDynamicData is pending, so the polling loop does
        /// not start it again on later frames.
        /// </summary>
        private bool dynamicDataLoading = false;

        /// <summary>
        /// Set by the training callback on failure; the polling loop turns it into an onFail call.
        /// </summary>
        private bool trainingLoadFailed = false;

        public override IEnumerator LoadingProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            this.PreProcess(onSuccess, onFail);

            if (Singleton<DeviceLogin>.Instance.IsLoggedIn)
            {
                Singleton<PlayerProfile>.Instance.LoadPlayerProfile(OnPlayerProfileLoaded, OnProcessFailed);

                // Polled once per frame; each flag is set by a callback, so the loop ends only
                // when all three have come back successful.
                while (!this.isProfileLoaded || !this.isInventoryLoaded || !this.isTrainingLoaded)
                {
                    if (this.trainingLoadFailed)
                    {
                        this.dynamicDataLoading = false;
                        onFail?.Invoke(this, new System.Exception("Training data failed to load."));
                        yield break;
                    }

                    if (this.isInventoryLoaded && !this.isTrainingLoaded && !this.dynamicDataLoading)
                    {
                        this.LoadDynamicData();
                    }
                    
                    yield return null;
                }
            }

            // Cleared here and on failure because PreProcess does not reset it, so a later run can
            // start training again.
            this.dynamicDataLoading = false;
            this.PostProcess();
        }

        private void OnPlayerProfileLoaded()
        {
            this.isProfileLoaded = true;
            // The inventory request is chained from the profile callback, so inventory never
            // starts before the profile is in.
            Singleton<PlayerInventory>.Instance.LoadPlayerInventory(this.OnPlayerInventoryLoaded, this.OnProcessFailed);
        }

        private void OnPlayerInventoryLoaded()
        {
            this.isInventoryLoaded = true;
        }

        private void LoadDynamicData()
        {
            this.dynamicDataLoading = true;
            Singleton<GameDataManager>.Instance.LoadDynamicData();
            Singleton<TrainingManager>.Instance.ClearCyclistBenefits();
            Singleton<TrainingManager>.Instance.Initialize(delegate (bool isSuccess)
            {
                this.isTrainingLoaded = isSuccess;
                this.trainingLoadFailed = !isSuccess;
            });
        }

        protected override void PreProcess(System.Action<LoadingBehaviour> onSuccess, System.Action<LoadingBehaviour, System.Exception> onFail)
        {
            base.PreProcess(onSuccess, onFail);
            // Clears the flags so a repeated run waits for fresh callbacks instead of ending at
            // once.
            this.isProfileLoaded = false;
            this.isInventoryLoaded = false;
            this.isTrainingLoaded = false;
            this.trainingLoadFailed = false;
        }
    }
}

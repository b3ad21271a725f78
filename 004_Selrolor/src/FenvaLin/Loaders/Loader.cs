/*
 * Runs a serialized list of loading steps one after another as a single coroutine, optionally
 * starting from Start. Before each step the StartNewLoading hook runs, then that step's own
 * coroutine is awaited; after the last step OnLoadingDone fires. A step reports failure through
 * OnLoadFail, which stops the whole chain using the stored coroutine handle, so later steps and
 * OnLoadingDone are skipped. The progress properties read each step's LoadingProgress, picking
 * steps at exactly 0 or exactly 1.
 */
namespace FenvaLin.Loaders
{
    using System;

    using System.Linq;
    using System.Collections;
    using System.Collections.Generic;

    using FenvaLin.Loaders.Behaviours;

    using UnityEngine;

    public class Loader : MonoBehaviour
    {
        [Header("Loader")]
        [SerializeField]
        protected bool beginLoadingAtStart;

        [SerializeField]
        protected List<LoadingBehaviour> loadingBehaviours;

        /// <summary>
        /// Kept so OnLoadFail can stop the running chain; only RunLoadingProcess sets it.
        /// </summary>
        protected Coroutine loadingProcess;

        public LoadingBehaviour CurrentBehavior
        {
            get
            {
                LoadingBehaviour fromProcessing = null;
                try
                {
                    // Picks the first step whose progress is exactly 0; when none matches, First
                    // throws and the catch leaves the result null.
                    fromProcessing = this.loadingBehaviours.First(lb => lb.LoadingProgress == 0);
                }
                catch (InvalidOperationException) { }
                catch (InvalidCastException) { }

                return fromProcessing;
            }
        }

        public LoadingBehaviour PreviousBehavior
        {
            get
            {
                return this.loadingBehaviours.LastOrDefault(lb => lb.LoadingProgress == 1);
            }
        }

        public float ProcessProgress
        {
            get
            {
                float progressSum = this.loadingBehaviours.Sum(lb => lb.LoadingProgress);
                // Average of all step progresses: with 4 steps at 1, 1, 0.5 and 0 the sum 2.5
                // gives 0.625.
                return progressSum / this.TotalBehaviours;
            }
        }

        public int TotalBehaviours { get { return this.loadingBehaviours.Count; } }

        private void Start()
        {
            if (this.beginLoadingAtStart)
            {
                this.RunLoadingProcess();
            }
        }

        public virtual void RunLoadingProcess()
        {
            this.loadingProcess = this.StartCoroutine(this.LoadingProcess());
        }

        protected virtual IEnumerator LoadingProcess()
        {
            foreach (LoadingBehaviour loader in this.loadingBehaviours)
            {
                this.StartNewLoading(loader);
                yield return this.StartCoroutine(loader.LoadingProcess(this.OnLoadSuccess, this.OnLoadFail));
            }

            this.OnLoadingDone();
        }

        protected virtual void StartNewLoading(LoadingBehaviour loader) {}

        protected virtual void OnLoadSuccess(LoadingBehaviour loading) {}

        protected virtual void OnLoadFail(LoadingBehaviour loading, Exception ex)
        {
            Debug.LogError(string.Format("[Loader] Loading failed at: {0}\nException: {1}", loading.LoadingProcessName, ex.Message));
            Debug.LogError(string.Format("[Loader] Abort loading process..."));
            this.StopCoroutine(this.loadingProcess);
        }

        protected virtual void OnLoadingDone() { }
    }
}

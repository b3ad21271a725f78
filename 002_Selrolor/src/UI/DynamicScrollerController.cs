/*
 * Keeps a sliding window of numbered data elements, fetched page by page from an
 * IServiceListDataProvider, and feeds them to the InfiniteScroll on the same object. Init loads a
 * first page, from the end of the list when reversed, and PopulateDynamicScroller starts the
 * scroller with it. As views are created, OnCreateDynamicScrollerItem binds data by element number
 * and requests more near either edge. Pages are prepended or appended and the window is trimmed to
 * MaxLoadedDataElements, with the new range passed to the scroller. serviceBusy allows one request
 * at a time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Selrolor.UI
{
    [RequireComponent(typeof(InfiniteScroll))]
    public class DynamicScrollerController : MonoBehaviour
    {
        /// <summary>
        /// Queue of callbacks. AskForMoreClans appends one, and each AddAtTheEnd call invokes and
        /// removes the oldest, whichever request that call answers.
        /// </summary>
        public List<Action> OnMoreClansRequestFinished = new List<Action>();

        [SerializeField, Tooltip("This value should be lesser or equal than 100 if using Belvinia as service provider, at least with the current version of the Belvinia SDK (1.5.0)")]
        private int MaxLoadedDataElements = 100;

        /// <summary>
        /// Used both as the page size for edge requests and as the distance, in element numbers,
        /// from either window edge at which a created item triggers another request.
        /// </summary>
        [SerializeField]
        private int MinOutOfTheScrollDataElements = 30;

        /// <summary>
        /// Called with the first page's size and then cleared. It is also called with 0 when the
        /// first page is empty.
        /// </summary>
        public Action<int> OnScrolledPopupatedCallback;

        private IDynamicScroller DynamicScroller { get; set; }

        private List<ViewAndData> viewAndDataList = new List<ViewAndData>();

        /// <summary>
        /// Starts at -1. Set to an element number the scroller asked for before its data was
        /// loaded, so the edge check can be repeated after a request completes.
        /// </summary>
        private int currentNumber = -1;

        /// <summary>
        /// Stays int.MaxValue until a page shorter than MinOutOfTheScrollDataElements arrives; that
        /// page marks the end of the list and stops further requests at the end.
        /// </summary>
        private int lastElementNumber = int.MaxValue;

        private bool serviceBusy;

        private IServiceListDataProvider listServiceProvider;

        private bool reversed;

        /// <summary>
        /// Element numbers of the first and last loaded elements. Both read 0 when nothing is
        /// loaded, so an empty window looks like one starting at 0.
        /// </summary>
        private int FirstNumber
        {
            get { return viewAndDataList.Count > 0 ? viewAndDataList[0].Data.GetNumber() : 0; }
        }

        public int LastNumber
        {
            get { return viewAndDataList.Count > 0 ? viewAndDataList[viewAndDataList.Count - 1].Data.GetNumber() : 0; }
        }

        private void Awake()
        {
            DynamicScroller = GetComponent<InfiniteScroll>();
        }

        /// <summary>
        /// Relies on Awake having set DynamicScroller. _first is used only when not reversed.
        /// </summary>
        public void Init(IServiceListDataProvider _listServiceProvider, bool _reversed, int _first = 0, Action<int> callback = null)
        {
            reversed = _reversed;
            listServiceProvider = _listServiceProvider;
            InitDynamicScroller(_first, callback);
        }

        /// <summary>
        /// Drops all loaded data and clears the scroller. The provider, range limits and callbacks
        /// stay as they are.
        /// </summary>
        public void Reset()
        {
            viewAndDataList = new List<ViewAndData>();
            if (DynamicScroller != null)
            {
                DynamicScroller.Clear();
            }
        }
        
        private void InitDynamicScroller(int _first = 0, Action<int> callback = null)
        {
            OnScrolledPopupatedCallback = callback;
            serviceBusy = true;
            if (reversed)
            {
                listServiceProvider.GetElementCount(InitReversedListCallback);
            }
            else
            {
                listServiceProvider.GetSomeElements(MaxLoadedDataElements, _first, PopulateDynamicScroller);
            }
        }
        
        /// <summary>
        /// Reversed lists load the last page. With 250 elements and MaxLoadedDataElements 100, the
        /// first requested number is 150; with 40 elements it is 0.
        /// </summary>
        private void InitReversedListCallback(int listElementCount)
        {
            int firstElementNumber = Mathf.Max(0, listElementCount - MaxLoadedDataElements);
            listServiceProvider.GetSomeElements(MaxLoadedDataElements, firstElementNumber, PopulateDynamicScroller);
        }

        /// <summary>
        /// Runs after each page is added. It releases serviceBusy and, if the item last asked for
        /// without data now sits at an edge of the window, checks that edge again.
        /// </summary>
        private void CheckIfServiceRequestIsPending()
        {
            serviceBusy = false;

            if (currentNumber == LastNumber)
            {
                CheckIfMoreBriefsAreNeeded(currentNumber, true);
            }
            else if (currentNumber == FirstNumber)
            {
                CheckIfMoreBriefsAreNeeded(currentNumber, false);
            }
        }

        /// <summary>
        /// Makes at most one request. Example with MinOutOfTheScrollDataElements 30 and window
        /// 100..199: element 120 at the start asks for earlier data. Element 175 asks for later
        /// data while LastNumber is below lastElementNumber.
        /// </summary>
        private  void CheckIfMoreBriefsAreNeeded(int elementNumber, bool atTheEnd)
        {
            if (serviceBusy)
                return;

            if (!atTheEnd && FirstNumber > 0 && elementNumber < FirstNumber + MinOutOfTheScrollDataElements)
            {
                AskForMoreAtTheBeginning();
            }
            else if (LastNumber < lastElementNumber && elementNumber > Mathf.Max(LastNumber - MinOutOfTheScrollDataElements, 0))
            {
                AskForMoreAtTheEnd(AddAtTheEnd);
            }
        }


        private void AskForMoreAtTheBeginning()
        {
            // Never requests below 0. FirstNumber 20 gives start 0 and count 20; FirstNumber 100
            // gives start 70 and count 30.
            int firstElementNumber = Mathf.Max(0, FirstNumber - MinOutOfTheScrollDataElements);
            int numberOfElementsToRequest = Mathf.Min(FirstNumber, MinOutOfTheScrollDataElements);

            serviceBusy = true;
            listServiceProvider.GetSomeElements(numberOfElementsToRequest, firstElementNumber, AddAtTheBeginning);
        }

        private void AddAtTheBeginning(List<IGetNumber> dataList)
        {
            if (dataList == null)
            {
                Debug.LogError("The list from the service couldn't be retrieved!");
                serviceBusy = false;
                return;
            }

            // Inserting at index 0 from the last received element back to the first keeps the
            // received order at the front.
            for (int i = dataList.Count - 1; i >= 0; i--)
            {
                viewAndDataList.Insert(0, new ViewAndData(dataList[i]));
            }

            // Trimming after a prepend drops elements at the far end, so LastNumber can go down.
            if (viewAndDataList.Count > MaxLoadedDataElements)
            {
                viewAndDataList.RemoveRange(MaxLoadedDataElements, viewAndDataList.Count - MaxLoadedDataElements);
            }

            DynamicScroller.SetElementRange(FirstNumber, LastNumber);
            CheckIfServiceRequestIsPending();
        }

        public void AddAtTheEnd(List<IGetNumber> dataList)
        {
            if (dataList == null)
            {
                Debug.LogError("The list from the service couldn't be retrieved!");
                serviceBusy = false;
                return;
            }

            // Example: with LastNumber 199 and 12 elements received, lastElementNumber becomes
            // 211, which ends requests at the end once the window reaches it.
            if (dataList.Count < MinOutOfTheScrollDataElements)
            {
                lastElementNumber =  LastNumber + dataList.Count;
            }

            int lastClanBrief = LastNumber;  
            
            for (int i = 0; i < dataList.Count; i++)
            {
                viewAndDataList.Add(new ViewAndData(dataList[i]));
            }

            // Trimming after an append removes from the front, so FirstNumber moves up.
            if (viewAndDataList.Count > MaxLoadedDataElements)
            {
                viewAndDataList.RemoveRange(0, viewAndDataList.Count - MaxLoadedDataElements);
            }

            DynamicScroller.SetElementRange(FirstNumber, LastNumber);
            CheckIfServiceRequestIsPending();

            if (OnMoreClansRequestFinished != null && OnMoreClansRequestFinished.Count > 0)
            {
                OnMoreClansRequestFinished[0].Invoke();
                OnMoreClansRequestFinished.RemoveAt(0);
            }
        }

        [ContextMenu("Scroll to the list Edge")]
        private void ScrollToTheListEdge()
        {
            DynamicScroller.ScrollToTheListEdge();
        }

        /// <summary>
        /// Loads the next page and then asks the scroller to jump to the list edge once its items
        /// are laid out.
        /// </summary>
        public void RefreshTheEndOfTheList()
        {
            AskForMoreAtTheEnd(AddAndScrollAtTheEnd);
        }

        public void AddAndScrollAtTheEnd(List<IGetNumber> dataList)
        {
            if (dataList == null)
            {
                Debug.LogError("The list from the service couldn't be retrieved!");
                serviceBusy = false;
                return;
            }

            AddAtTheEnd(dataList);
            DynamicScroller.ScrollToTheListEdge();
        }

        /// <summary>
        /// Uses the provider's four-argument GetSomeElements overload with a fixed page of 20
        /// starting after LastNumber. The queued callback runs on the next AddAtTheEnd.
        /// </summary>
        public void AskForMoreClans(OnReceivedListCallback onReceivedList, Action callback)
        {
            OnMoreClansRequestFinished.Add(callback);

            int firstClan = LastNumber + 1;
            int count = 20;

            serviceBusy = true;
            listServiceProvider.GetSomeElements(count, 0, firstClan, onReceivedList);
        }

        /// <summary>
        /// Requests the next MinOutOfTheScrollDataElements elements after LastNumber. The given
        /// callback is what clears serviceBusy; AddAtTheEnd and AddAndScrollAtTheEnd both do.
        /// </summary>
        public void AskForMoreAtTheEnd(OnReceivedListCallback onReceivedList)
        {
            int firstClan = LastNumber + 1;
            int count = MinOutOfTheScrollDataElements;

            serviceBusy = true;
            listServiceProvider.GetSomeElements(count, firstClan, onReceivedList);
        }
        
        /// <summary>
        /// Called by InfiniteScroll for every new or reused item view. It may request more data
        /// first, then finds the loaded element with that number by linear search and passes it to
        /// the view.
        /// </summary>
        private void OnCreateDynamicScrollerItem(BScrollElementView item, int elementNumber, bool atTheEnd)
        {
            CheckIfMoreBriefsAreNeeded(elementNumber, atTheEnd);

            for (int i = 0; i < viewAndDataList.Count; i++)
            {
                if (viewAndDataList[i].Data.GetNumber() == elementNumber)
                {
                    var item1 = viewAndDataList[i];
                    item1.View = item;
                    item1.View.SetData(item1.Data);
                    return;
                }
            }

            // No loaded element has this number yet. Remembering it lets
            // CheckIfServiceRequestIsPending retry the edge check when data arrives.
            currentNumber = elementNumber;
            Debug.LogErrorFormat("OnCreateDynamicScrollerItem: element number {0} was not found on the loaded data", elementNumber);
        }

        private void PopulateDynamicScroller(List<IGetNumber> dataList)
        {
            if (dataList == null)
            {
                Debug.LogError("The list from the service couldn't be retrieved!");
                return;
            }
            // An empty first page hides every child of the scroll content and reports 0, leaving
            // the scroller uninitialised.
            if (dataList.Count == 0)
            {
                Transform content = GetComponent<InfiniteScroll>().content.transform;
                foreach (Transform tableElement in content)
                {
                    tableElement.gameObject.SetActive(false);
                }
                if (OnScrolledPopupatedCallback != null) OnScrolledPopupatedCallback(dataList.Count);
                return;
            }

            // Reset comes first so the window holds only this page. DynamicScroller.Init then gets
            // the page's first and last element numbers as its range.
            Reset();
            AddAtTheEnd(dataList);

            if (DynamicScroller != null)
            {
                DynamicScroller.Init(OnCreateDynamicScrollerItem, dataList[0].GetNumber(), dataList[dataList.Count - 1].GetNumber(), OnListInitialized, reversed);
            }
            
            // A first page shorter than MinOutOfTheScrollDataElements means the whole list is
            // loaded, so no requests at the end follow.
            lastElementNumber = dataList.Count < MinOutOfTheScrollDataElements ? LastNumber : int.MaxValue;
            CheckIfServiceRequestIsPending();

            if (OnScrolledPopupatedCallback != null)
            {
                OnScrolledPopupatedCallback(dataList.Count);
                OnScrolledPopupatedCallback = null;
            }
        }

        /// <summary>
        /// Widens the window to hold the initial content children plus three edge pages. With 12
        /// children and pages of 30, the result is max(100, 102) = 102.
        /// </summary>
        private void OnListInitialized(int elementCount)
        {
            MaxLoadedDataElements = Mathf.Max(MaxLoadedDataElements, elementCount + MinOutOfTheScrollDataElements * 3);
        }

        /// <summary>
        /// Pairs a loaded data element with an item view slot; the constructor starts View as null.
        /// </summary>
        private struct ViewAndData
        {
            public IGetNumber Data;
            public BScrollElementView View;

            public ViewAndData(IGetNumber _data)
            {
                Data = _data;
                View = null;
            }
        }

        enum ServiceState
        {
            Idle,
            Busy
        }
    }
}

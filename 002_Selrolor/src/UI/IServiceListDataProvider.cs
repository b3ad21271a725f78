using System;
using System.Collections.Generic;

namespace Selrolor.UI
{
    // DynamicScroller callbacks: a view made for the element with that number, and the first items laid out
    public delegate void OnNewElementCreated(BScrollElementView item, int elementNumber, bool atTheEnd);
    public delegate void OnListInitialized(int elementCount);

    public delegate void OnReceivedListCallback(List<IGetNumber> dataList);

    // The service a DynamicScrollerController reads its elements from, a page at a time
    public interface IServiceListDataProvider
    {
        void GetElementCount(Action<int> onCount);
        void GetSomeElements(int count, int firstElementNumber, OnReceivedListCallback onReceivedList);
        void GetSomeElements(int count, int skip, int firstElementNumber, OnReceivedListCallback onReceivedList);
    }
}

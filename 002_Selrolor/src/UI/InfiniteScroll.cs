/*
 * Abstract ScrollRect that shows a long numbered list with a small set of pooled item views. Views
 * are created as the content nears the screen edges and recycled once they move far off screen.
 * The templates are the children found in content at Init; they are hidden, and new items cycle
 * through them, each template with its own pool. Subclasses supply the axis through GetSize,
 * GetDimension, GetVector and ScreenBorder. Each view is handed to onCreateCallback with its
 * element number so the owner can fill it. minItem and maxItem bound the numbers and can move
 * through SetElementRange.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Zenject;
using Object = UnityEngine.Object;

namespace Selrolor.UI
{
    /// <summary>
    /// Used by DynamicScrollerController. Init starts the view for an element range, and
    /// SetElementRange updates that range as data is loaded or trimmed. Clear removes created
    /// items, and ScrollToTheListEdge requests a jump to the start or end.
    /// </summary>
    public interface IDynamicScroller
    {
        void Init(OnNewElementCreated onNewElementCreated, int minItem, int maxItem, OnListInitialized _onListInitialized, bool _reversed);
        void SetElementRange(int minElementNumber, int maxElementNumber);
        void Clear();
        void ScrollToTheListEdge();
    }
    
    public abstract class InfiniteScroll : ScrollRect, IDynamicScroller
    {
        private const float OUT_SCREEN_OFFSET_ELEMENT_CREATION = 0.5f;      // Create an item when an item is at half a screen distance from the returning direction
        private const float OUT_SCREEN_OFFSET_ELEMENT_DESTRUCTION = 1;      // Destroy an item when an item is a full screen distance far from the returning direction (we wait a screen more to destroy it because we don't want an immediate destruction when the item crosses the limit of the screen)

        #region SCRILLABLE_COMMON_VARIABLES

        /// <summary>
        /// Inclusive bounds of element numbers that may get a view: NewItemAtStart stops at minItem
        /// and NewItemAtEnd after maxItem.
        /// </summary>
        private int minItem;
        public int maxItem;

        /// <summary>
        /// prefabItems holds the templates taken from content at Init; pool[i] holds hidden views
        /// made from prefabItems[i].
        /// </summary>
        private BScrollElementView[] prefabItems;
        private Stack<RectTransform>[] pool;

        /// <summary>
        /// Template index used by the item at each end of the shown range, stepped cyclically by
        /// Add and Subtract as items are created or removed at that end.
        /// </summary>
        private int itemTypeStart;
        private int itemTypeEnd;

        private bool initialized;
        private bool initializing;

        #endregion
        
        #region DYNAMIC_SCRILLABLE_VARIABLES

        private bool reversed;

        /// <summary>
        /// firstItem is the lowest element number with a view and lastItem is one past the highest.
        /// Init sets both to the same number, so the shown range starts empty.
        /// </summary>
        private int firstItem;
        private int lastItem;

        protected abstract float GetSize(RectTransform item);
        protected abstract float GetDimension(Vector2 vector);
        protected abstract Vector2 GetVector(float value);
        protected abstract float GetPos(RectTransform item);
        protected abstract int OneOrMinusOne();
        protected abstract int ScreenBorder();

        public OnNewElementCreated onCreateCallback;               // DynamicScroller callbacks
        private OnListInitialized onListInitializedCallback;

        /// <summary>
        /// paused stays true until SetInitialItems finishes, so LateUpdate neither creates nor
        /// recycles during setup. scrollToTheListEdge makes the first idle LateUpdate jump to the
        /// list edge.
        /// </summary>
        private bool paused = true;
        private bool scrollToTheListEdge = true;

        #endregion

        /// <summary>
        /// Every view instantiated here, shown or pooled; Clean destroys them all.
        /// </summary>
        private List<RectTransform> newItems = new List<RectTransform>();

        [Inject]
        private DiContainer Container;

        /// <summary>
        /// Lazily cached RectTransform of the scroll view itself. Its rect size is the extent
        /// filled during initial setup.
        /// </summary>
        protected RectTransform t
        {
            get
            {
                if (_t == null)
                {
                    _t = GetComponent<RectTransform>();
                }

                return _t;
            }
        }
        private RectTransform _t;


        /// <summary>
        /// Public from IDynamicScroller
        /// </summary>
        public void Init(OnNewElementCreated onNewElementCreated, int minElementNumber, int maxElementNumber, OnListInitialized onListInitialized, bool _reversed)
        {
            if (gameObject == null)
            {
                Debug.LogWarning("Impossible to init the InfiniteScroll, because the gameobject is null");
                return;
            }

            // An initialised scroller is only cleaned by Restart here, not refilled, so a second
            // Init call is needed to start it again. A call during setup is ignored, as is one on
            // an inactive object, where a coroutine cannot start.
            if (initialized)
            {
                Restart();
                return;
            }

            if (initializing)
            {
                Debug.Log("The InfiniteScroll is already being initialized!");
                return;
            }

            if (!gameObject.activeInHierarchy)
            {
                Debug.LogWarning("Impossible to init the InfiniteScroll, because the container gameObject is not active");
                return;
            }

            onCreateCallback = onNewElementCreated;
            onListInitializedCallback = onListInitialized;

            maxItem = maxElementNumber;
            minItem = minElementNumber;
            reversed = _reversed;
            // A reversed list is filled from its highest element number downwards, a normal one
            // from minItem upwards.
            firstItem = (reversed ? maxElementNumber : minItem);
            lastItem = firstItem;
            
            // Each child of content becomes a template and is hidden. Stack.ToArray returns pop
            // order, so prefabItems lists the templates in reverse child order. A child without
            // BScrollElementView aborts Init.
            Stack<BScrollElementView> tempItems = new Stack<BScrollElementView>();

            if (content != null)
            {
                foreach (RectTransform item in content)
                {
                    var component = item.GetComponent<BScrollElementView>();
                    if (component == null)
                    {
                        Debug.LogError("The default elements on the InfiniteScroll doesn't have the component " + typeof(BScrollElementView) + " attached!");
                        return;
                    }
                    tempItems.Push(component);
                    item.gameObject.SetActive(false);
                }
            }
            prefabItems = tempItems.ToArray();
            if (prefabItems != null && prefabItems.Length > 0)
            {
                pool = new Stack<RectTransform>[prefabItems.Length];
                for (int i = 0; i < pool.Length; i++)
                {
                    pool[i] = new Stack<RectTransform>();
                }
            }

            // StartCoroutine runs SetInitialItems up to its first yield, creating the first item
            // before initializing is set.
            StartCoroutine(SetInitialItems());
            initializing = true;
        }

        /// <summary>
        /// Re-runs Init with the stored callbacks, range and direction, for example after Restart.
        /// </summary>
        public void Init()
        {
            Init(onCreateCallback, minItem, maxItem, onListInitializedCallback, reversed);
        }

        /// <summary>
        /// Public from IDynamicScroller
        /// </summary>
        public void SetElementRange(int minElementNumber, int maxElementNumber)
        {
            minItem = minElementNumber;
            maxItem = maxElementNumber;
        }

        /// <summary>
        /// Public from IDynamicScroller
        /// </summary>
        public void Clear()
        {
            Clean();
            onCreateCallback = null;
        }
        
        protected override void LateUpdate()
        {
            base.LateUpdate();

            if (!Application.isPlaying || paused) return;

            // Smallest and largest world positions of the active items along the axis.
            float firstItemDimention = float.MaxValue;
            float lastItemDimentions = float.MinValue;
            
            for (int i = 0; i < content.childCount; i++)
            {
                if (content.GetChild(i).gameObject.activeSelf)
                {
                    firstItemDimention = Mathf.Min(firstItemDimention, GetDimension(content.GetChild(i).position));
                    lastItemDimentions = Mathf.Max(lastItemDimentions, GetDimension(content.GetChild(i).position));
                }
            }
            
            // At most one item is created per frame. Example with a 1000-pixel screen in the
            // vertical subclass: an item is added at the end while the smallest active y is above
            // -500. Otherwise one is added at the start while the largest active y is below 1500.
            if (lastItem <= maxItem && firstItemDimention > OUT_SCREEN_OFFSET_ELEMENT_CREATION * -ScreenBorder())
            {
                NewItemAtEnd(); // At the end
            }
            else if (firstItem > minItem && lastItemDimentions < (1 + OUT_SCREEN_OFFSET_ELEMENT_CREATION) * ScreenBorder())
            {
                NewItemAtStart(); // At the start
            }
            else
            {
                // The edge jump waits until no item needs creating, so the content has its full
                // size. Reversed lists go to the end position, others to the beginning.
                if (scrollToTheListEdge)
                {
                    if (reversed)
                    {
                        ScrollToEnd();
                        scrollToTheListEdge = false;
                    }
                    else
                    {
                        ScrollToBegin();
                        scrollToTheListEdge = false;
                    }
                }
                
                // Example with a 1000-pixel screen: items above y 2000 leave the start and items
                // below y -1000 leave the end. Removal at the start also moves content back by the
                // item's size, so the remaining items keep their screen position.
                foreach (RectTransform item in content)
                {
                    if (!item.gameObject.activeSelf) continue;

                    if (GetDimension(item.position) > (1 + OUT_SCREEN_OFFSET_ELEMENT_DESTRUCTION) * ScreenBorder()) // At the start
                    {
                        var size = GetSize(item);
                        DestroyItem(item);
                        firstItem++;
                        content.localPosition -= (Vector3)GetVector(size);
                        Add(ref itemTypeStart);
                    }
                    else if (GetDimension(item.position) < (-1) * OUT_SCREEN_OFFSET_ELEMENT_DESTRUCTION * ScreenBorder()) // at the end
                    {
                        DestroyItem(item);
                        lastItem--;
                        Subtract(ref itemTypeEnd);
                    }
                }
            }
        }

        public void Pause()
        {
            paused = true;
        }
        
        /// <summary>
        /// Fills the viewport by creating items until their summed sizes reach the scroll view's
        /// own size. It then unpauses, marks the scroller initialised and reports
        /// content.childCount to onListInitializedCallback; that count includes hidden templates.
        /// </summary>
        private IEnumerator SetInitialItems()
        {
            // We start by adding items until the height fits the container height
            float containerSize = 0;
            RectTransform nextItem = reversed ? NewItemAtStart() : NewItemAtEnd();

            yield return 0;
            yield return 0;               // This needs to yields and the while loop are to wait until the canvas is updated, otherwise the height will be wrong because we don't know the size of the new items until they canvas actualices their sizes (after one frame)

            while (nextItem != null)
            {
                containerSize += GetSize(nextItem);
                if (containerSize < GetDimension(t.rect.size))
                {
                    nextItem = reversed ? NewItemAtStart() : NewItemAtEnd();
                }
                else
                {
                    break;
                }
            }
            
            #pragma warning disable 168
                // Variables left only for debug purpose
                Vector3 scrollMin = t.TransformPoint(t.rect.min);
                Vector3 scrollMax = t.TransformPoint(t.rect.max);
            #pragma warning restore 168

            paused = false;
            initializing = false;
            initialized = true;

            // When the initial items is fully loaded
            if (onListInitializedCallback != null)
            {
                onListInitializedCallback(content.childCount);
            }
        }
        
        /// <summary>
        /// Returns to the pre-Init state. Counters are zeroed, each pool is replaced by an empty
        /// one and every instantiated view is destroyed. Templates stay in content, hidden, and
        /// minItem and maxItem are kept.
        /// </summary>
        private void Clean()
        {
            firstItem = 0;
            lastItem = 0;
            itemTypeStart = 0;
            itemTypeEnd = 0;
            
            if (pool != null)
            {
                pool = new Stack<RectTransform>[prefabItems.Length];
                for (int i = 0; i < pool.Length; i++)
                {
                    pool[i] = new Stack<RectTransform>();
                }
            }

            for (int i = 0; i < newItems.Count; i++)
            {
                DestroyImmediate(newItems[i].gameObject);
            }
            
            newItems.Clear();

            initializing = false;
            initialized = false;
        }

        public void Restart()
        {
            Clean();
        }

        /// <summary>
        /// Moves firstItem down one and creates that element as the first sibling. content is
        /// shifted by the item's size so existing items keep their screen position. Returns null at
        /// minItem.
        /// </summary>
        private RectTransform NewItemAtStart()
        {
            if (firstItem <= minItem)
                return null;

            Subtract(ref itemTypeStart);
            firstItem--;

            RectTransform newItem = InstantiateNextItem(itemTypeStart, firstItem, false);
            newItem.SetAsFirstSibling();

            float size = GetSize(newItem);

            content.localPosition += (Vector3)GetVector(size);
            
            return newItem;
        }

        /// <summary>
        /// Creates element lastItem as the last sibling, then advances lastItem; returns null once
        /// lastItem passes maxItem.
        /// </summary>
        private RectTransform NewItemAtEnd()
        {
            if (lastItem > maxItem)
                return null;

            Add(ref itemTypeEnd);
            RectTransform newItem = InstantiateNextItem(itemTypeEnd, lastItem, true);
            lastItem++;
            newItem.SetAsLastSibling();
         
            return newItem;
        }

        /// <summary>
        /// Creates a new item from the available prefabs in the IDynamicScroller
        /// </summary>
        private RectTransform InstantiateNextItem(int itemType, int itemNumber, bool atTheEnd)
        {
            BScrollElementView item;
            RectTransform itemRectTransform;

            // A new view is made only when the template's pool is empty. It gets its dependencies
            // injected through the DiContainer when one is available.
            if (pool[itemType].Count == 0)
            {
                item = Instantiate(prefabItems[itemType]);
                if (Container != null)
                {
                    Container.Inject(item);
                }
                itemRectTransform = item.GetComponent<RectTransform>();
                newItems.Add(itemRectTransform);

                // The template index is stored in localPosition.z; DestroyItem reads it back to
                // choose the pool.
                itemRectTransform.localPosition = new Vector3(itemRectTransform.localPosition.x, GetDimension(itemRectTransform.localPosition), itemType);
            }
            else
            {
                itemRectTransform = pool[itemType].Pop();
                item = itemRectTransform.GetComponent<BScrollElementView>();
            }

            // The name holds the template name, element number and template index, for telling
            // items apart in the hierarchy.
            item.name = prefabItems[itemType].name + "(" + itemNumber + ") T" + itemType;
            
            item.transform.SetParent(content.transform, false);
            item.gameObject.SetActive(true);

            // atTheEnd tells the owner which edge of the shown range grew.
            if (onCreateCallback != null)
            {
                onCreateCallback(item, itemNumber, atTheEnd);
            }
            
            return itemRectTransform;
        }

        /// <summary>
        /// Destroys the selected item
        /// </summary>
        private void DestroyItem(RectTransform item)
        {
            // Views are hidden and pooled, never destroyed here, so Clean's list of created views
            // still reaches them.
            pool[Mathf.RoundToInt(item.localPosition.z)].Push(item);
            item.SetSiblingIndex(Mathf.RoundToInt(item.parent.childCount * 0.5f)); // We need to pick up the removed items in the middle of the hierarchy in order to not reload the image textures
            item.gameObject.SetActive(false);
        }

        /// <summary>
        /// Cyclic steps through template indices: with three templates, Subtract turns 0 into 2 and
        /// Add turns 2 into 0.
        /// </summary>
        private void Subtract(ref int i)
        {
            i--;
            if (i == -1)
            {
                i = prefabItems.Length - 1;
            }
        }

        private void Add(ref int i)
        {
            i++;
            if (i == prefabItems.Length)
            {
                i = 0;
            }
        }

        /// <summary>
        /// For a vertical ScrollRect, normalizedPosition 1 is the top of the content and 0 the
        /// bottom.
        /// </summary>
        public void ScrollToBegin()
        {
            normalizedPosition = Vector2.one;
        }

        public void ScrollToEnd()
        {
            normalizedPosition = Vector2.zero;
        }

        /// <summary>
        /// Only sets a flag. LateUpdate performs the jump once no item is waiting to be created.
        /// </summary>
        public void ScrollToTheListEdge()
        {
            scrollToTheListEdge = true;
        }
    }
}

/*
 * Pages a horizontal strip of RectTransform contents one screen at a time, moving the container
 * instantly or with a DOTween move and keeping one SliderButton per page enabled only for the
 * current page. Awake converts the screen width into canvas units from the reference height, and
 * can run Init then Build, which lay out the pages, create or adopt controllers and size the
 * container through initBackground. Each Update either snaps to a neighbour page once the pointer
 * is up, or reads the current page back from the container position, then refreshes the buttons.
 * GoTo clears auxSnapping and completeGoTo restores it when the tween ends, so no new snap starts
 * mid-move; snapChanged limits each drag to one snap.
 */
using DG.Tweening;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DraggedPanel : MonoBehaviour
{
    public List<RectTransform> contents;
    public List<RectTransform> starterContents;
    public RectTransform[] contentsScroll;
    public RectTransform[] placedControllers;
    public RectTransform background;
    public Transform parentPanel;
    public Rect buttonsMargin;
    public Transform controllersContainer;
    public GameObject buttonPrefab;
    public GameObject subScrollPrefab;
    public GameObject testeContent;
    public int initContentID;
    public bool centerControllers;
    public CanvasGroup canvasGroup;
    public System.Action completeGo;

    enum PointerState
    {
        DOWN,
        UP
    }

    private bool dynamicContents = false;
    private float maxWidth = 0;
    private Vector3 minPosition, maxPosition;
    public ScrollRect scroll;
    public bool snapping = true;
    private bool auxSnapping = true;
    public bool dragged = true;

    public RectTransform RectDraggedContainer;
    private List<SliderButton> sliderButtons;
    private List<Vector2> initialPositions;
    private RectTransform currentRect;
    private PointerState pointerState;
    private bool snapChanged = false;
    int lastSnapID = -1;
    float scrollPosition;
    float contentPosition;

    public bool isBuilt = false;
    public bool autoBuild = false;
    public CanvasScaler canvasScaler;

    float VIRTUAL_WIDTH;
    float VIRTUAL_HEIGHT = 1536;
    float aspect;

    public RectTransform parentToFit;
    public RectTransform fittingPanel;
    public bool block;

    public int rnd;
    public System.Action BuildCallback;


    // Use this for initialization
    void Awake()
    {
        // Random per-instance value, not read anywhere else in this class.
        rnd = Random.Range(0, 55555555);

        if (canvasScaler != null)
        {
            VIRTUAL_HEIGHT = canvasScaler.referenceResolution.y;
        }

        // With reference height 1536 on a 1920x1080 screen, aspect is about 1.4222 and
        // VIRTUAL_WIDTH is (int)2730.67 = 2730, so one page is one screen wide in canvas units.
        aspect = VIRTUAL_HEIGHT / Screen.height;
        VIRTUAL_WIDTH = (int)(Screen.width * aspect);

        pointerState = PointerState.UP;

        if (scroll == null)
        {
            scroll = GetComponentInParent<ScrollRect>();
        }

        if (autoBuild)
        {
            Init();
            Build();
        }

        // initContentID must be below contents.Count, otherwise indexing throws before GoTo can
        // range-check; the forced flag is false here, so the first move is tweened.
        if (contents.Count > 0 && initContentID >= 0)
        {
            currentRect = contents[initContentID];
            GoTo(initContentID, 0, false);
        }
    }

    public void Fade(float startValue, float endValue, float time = 0.5f, float delay = 0f)
    {
        if (canvasGroup == null)
        {
            // Adds a CanvasGroup on first use so the fade always has a target.
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        // Alpha jumps to the start value at once, even when the tween itself is delayed.
        canvasGroup.alpha = startValue;

        canvasGroup.DOFade(endValue, time).SetDelay(delay).OnStart(delegate ()
        {
        });
    }

    public void UpdateContentPosition(Vector2 position, int contentID)
    {
    }

    public void DestroyContents()
    {

        // GetComponentInChildren also checks the child itself, so a child is kept when its own
        // RectTransform is one of the starter contents, and every other page is destroyed.
        foreach (Transform child in parentPanel.transform)
        {
            if (!starterContents.Contains(child.GetComponentInChildren<RectTransform>()))
            {
                Destroy(child.gameObject);
            }
        }


        if (controllersContainer != null)
        {
            foreach (Transform child in controllersContainer.transform)
            {
                Destroy(child.gameObject);
            }
        }

        sliderButtons = new List<SliderButton>();
        contents = new List<RectTransform>();
        // Clearing isBuilt lets Build run again after new contents are added.
        isBuilt = false;

        if (RectDraggedContainer != null)
        {
            Vector2 aux = RectDraggedContainer.position;
            aux.x = 0;
            RectDraggedContainer.position = aux;
        }
    }

    /// <summary>
    /// The buttons are reset and then dropped from the list, so GoTo's button loop and
    /// updateControllerButtons touch none of them afterwards.
    /// </summary>
    public void Reset(int id = -1)
    {
        if (sliderButtons != null)
        {
            foreach (SliderButton button in sliderButtons)
            {
                button.Reset();
            }
        }

        sliderButtons = new List<SliderButton>();

        if (id >= 0)
        {
            GoTo(id, 0, true);
        }
        else
        {
            GoTo(0, 0, true);
        }

        if (contents.Count > 0)
        {
            // Unlike GoTo, this indexing is not range-checked, so an id at or above contents.Count
            // throws.
            if (id >= 0)
            {
                currentRect = contents[id];
            }
            else
            {
                currentRect = contents[0];
            }
        }

        lastSnapID = 0;
        updateControllerButtons();
    }

    /// <summary>
    /// maxWidth here is the sum of the real page widths plus the extra amount, unlike Build, which
    /// counts one screen width per page.
    /// </summary>
    internal void UpdateSizeContainer(float plus = 0.0f)
    {
        maxWidth = 0;
        for (int i = 0; i < contents.Count; i++)
        {
            maxWidth += contents[i].rect.width;
        }

        maxWidth += plus;


        Vector2 sizeDelta = RectDraggedContainer.sizeDelta;
        sizeDelta.x = maxWidth;
        RectDraggedContainer.sizeDelta = sizeDelta;
        RectDraggedContainer.anchorMin = default(Vector2);

        RectTransform rParente = parentPanel.GetComponent<RectTransform>();
        for (int i = 0; i < contents.Count; i++)
        {
            // Page i is placed one virtual width further right; when the parent is exactly
            // VIRTUAL_WIDTH wide, page 0 lands at x 0 and page 2 at 2 * VIRTUAL_WIDTH.
            contents[i].anchoredPosition = new Vector2(-rParente.rect.width / 2 + VIRTUAL_WIDTH / 2 + VIRTUAL_WIDTH * i, 0);
        }
    }

    public void Build()
    {
        // Build runs once until DestroyContents clears the flag.
        if (isBuilt)
        {
            return;
        }
        isBuilt = true;

        GameObject prefab = buttonPrefab;

        sliderButtons = new List<SliderButton>();

        //player controllers
        bool controllersPlaced = false;

        // Pre-placed controllers are used only when there is exactly one per page; otherwise one
        // controller per page is instantiated below.
        if (placedControllers != null && placedControllers.Length == contents.Count)
        {
            for (int i = 0; i < placedControllers.Length; i++)
            {
                SliderButton temp = placedControllers[i].GetComponent<SliderButton>();
                temp.Build(i, this);
                temp.Enable();
                sliderButtons.Add(temp);
            }
            controllersPlaced = true;
        }

        maxWidth = 0;
        parentPanel.gameObject.SetActive(true);

        for (int i = 0; i < contents.Count; i++)
        {
            contents[i].transform.SetParent(parentPanel, false);
            contents[i].position = new Vector2(0f, 0f);
            contents[i].anchoredPosition = new Vector2(0f, 0f);

            contents[i].offsetMin = new Vector2(0f, 0f);
            contents[i].offsetMax = new Vector2(0f, 0f);

            //set maxwidth
            maxWidth += Screen.width;


            //initial position
            contents[i].anchoredPosition = new Vector2(0, 0);


            if (!controllersPlaced)
            {
                // Pages listed in contentsScroll get the sub-scroll controller prefab instead of
                // the plain button.
                if (wantScroll(contents[i]))
                {
                    prefab = subScrollPrefab;
                }
                else
                {
                    prefab = buttonPrefab;
                }
                if (prefab != null && controllersContainer != null)
                {
                    GameObject go = Instantiate(prefab, new Vector3(), Quaternion.identity) as GameObject;
                    go.transform.SetParent(controllersContainer, false);

                    SliderButton c = go.GetComponent<SliderButton>();
                    c.Build(i, this);

                    Vector2 controllerCoordToSet = controllersContainer.transform.position;

                    go.transform.position = controllerCoordToSet;

                    c.Enable();
                    sliderButtons.Add(c);
                }
            }
        }

        // Buttons are centred only after every one has been created, since the shift depends on
        // their total width.
        if (centerControllers)
            centerButtons();

        initBackground();

        RectTransform rParente = parentPanel.GetComponent<RectTransform>();
        for (int i = 0; i < contents.Count; i++)
        {
            contents[i].anchoredPosition = new Vector2(-rParente.rect.width / 2 + VIRTUAL_WIDTH / 2 + VIRTUAL_WIDTH * i, 0);
        }



        if (parentToFit != null)
        {
            // The cast to Vector2 sets z to 0 and copies only x and y from parentToFit.
            parentPanel.position = (Vector2)parentToFit.position;
        }

        // Called last, once pages, controllers and container size are all in place.
        if (BuildCallback != null)
            BuildCallback();

    }

    /// <summary>
    /// Must run before Build when starter contents are used, because Build only lays out what is
    /// already in contents.
    /// </summary>
    internal void Init()
    {
        for (int i = 0; i < starterContents.Count; i++)
        {
            contents.Add(starterContents[i]);
        }
    }

    /// <summary>
    /// Instanciacia de contents em tempo de execucao
    /// </summary>
    /// <param name="prefab"></param>
    /// <returns></returns>
    public GameObject addDynamicContent(GameObject prefab)
    {
        dynamicContents = true;

        // Adds a page at run time; it takes part in layout only if Build has not run yet or runs
        // again.
        GameObject go = Instantiate(prefab, new Vector2(), Quaternion.identity) as GameObject;

        RectTransform rTarget = go.GetComponent<RectTransform>();
        // The page is sized to one virtual screen so it lines up with the VIRTUAL_WIDTH spacing
        // used for placement.
        rTarget.sizeDelta = new Vector2(VIRTUAL_WIDTH, VIRTUAL_HEIGHT);

        Vector2 pos = rTarget.anchoredPosition;
        pos.y = Screen.height * rTarget.pivot.y;
        rTarget.anchoredPosition = pos;

        contents.Add(rTarget);

        return go;
    }

    private void centerButtons()
    {
        RectTransform rButton = controllersContainer.GetComponent<RectTransform>();

        // Each button moves by half the container width minus half the buttons' combined width;
        // with a 600 wide container and two 100 wide buttons with a margin of 20, the total is 220
        // and the shift is 300 - 110 = 190.
        float deltaButtonsPos = rButton.rect.width / 2;
        float totalButtonsWidth = 0f;

        for (int i = 0; i < sliderButtons.Count; i++)
        {
            rButton = sliderButtons[i].GetComponent<RectTransform>();
            totalButtonsWidth += rButton.rect.width + buttonsMargin.width;
        }
        // The margin is counted once per button in the loop, so one is taken off to leave gaps
        // only between buttons.
        totalButtonsWidth = totalButtonsWidth - buttonsMargin.width;

        for (int i = 0; i < sliderButtons.Count; i++)
        {
            rButton = sliderButtons[i].GetComponent<RectTransform>();
            Vector2 aux = rButton.position;
            aux.x += deltaButtonsPos - totalButtonsWidth / 2;
            sliderButtons[i].transform.position = aux;
        }
    }

    private void initBackground()
    {
        if (background != null)
        {
            // Keeps half the scaled background width in from each edge of the virtual screen, at
            // mid height.
            minPosition = new Vector2(background.rect.width * background.transform.localScale.x / 2, VIRTUAL_HEIGHT / 2);
            maxPosition = new Vector2(VIRTUAL_WIDTH - (background.rect.width * background.transform.localScale.x / 2), VIRTUAL_HEIGHT / 2);
        }

        RectDraggedContainer = GetComponent<RectTransform>();

        Vector2 sizeDelta = RectDraggedContainer.sizeDelta;
        // Converts the screen-pixel total from Build into canvas units.
        sizeDelta.x = maxWidth * aspect;
        RectDraggedContainer.sizeDelta = sizeDelta;


        getCurrentContent();
        updateControllerButtons();

        if (RectDraggedContainer.pivot.x != 0)
        {
            Debug.Log("main panel pivot.x is different then 0, maybe something weird will be happen");
            // A left pivot makes the container's x position its left edge, which the page maths in
            // GoTo and getCurrentContent assume.
            RectDraggedContainer.pivot = new Vector2(0, 0.5f);
        }
    }


    public void DeativeDrag()
    {
        scroll.enabled = false;
    }

    public void ActiveDrag()
    {
        scroll.enabled = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // Drag events are ignored while dragging is off or the panel is blocked, so the pointer
        // state stays as it was.
        if (!dragged || block)
        {
            return;
        }

        pointerState = PointerState.UP;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (!dragged || block)
        {
            return;
        }

        // A new drag allows one fresh snap.
        snapChanged = false;
        pointerState = PointerState.DOWN;
    }

    private int getContentID(RectTransform target)
    {
        int id = -1;
        // No break, so if a page appears twice the last index wins; -1 when the page is not found,
        // and that result is also stored in currentID.
        for (int i = 0; i < contents.Count; i++)
        {
            if (contents[i] == target)
                id = i;
        }

        currentID = id;
        return id;
    }

    private bool wantScroll(RectTransform target)
    {
        if (contentsScroll != null && contentsScroll.Length > 0)
        {
            foreach (RectTransform content in contentsScroll)
            {
                if (content == target)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public int GetCurrentID()
    {
        return getContentID(currentRect);

    }

    public void GoToElement(RectTransform element)
    {
        // Plays the menu sound before moving, even if the element is not a page and GoTo does
        // nothing.
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT", false);
        GoTo(getContentID(element));
    }

    int currentID;
    static TweenCallback bam;

    public void GoTo(int id, float percent = 0f, bool force = false)
    {
        if (RectDraggedContainer == null)
        {
            return;
        }
        if (contents == null || contents.Count <= 0)
        {
            return;
        }

        if (id >= contents.Count || id < 0)
        {
            return;
        }

        // A tweened move suspends snapping until completeGoTo runs; a forced move leaves
        // auxSnapping as it is.
        if (snapping && !force)
            auxSnapping = false;

        currentRect = contents[id];


        currentID = id;

        Vector2 dest = RectDraggedContainer.position;
        if (parentToFit != null)
        {
            // Page id is moved to the left by id screen widths; with VIRTUAL_WIDTH 2730 and aspect
            // 1.4222, page 2 gives x of about -3839, close to -2 * 1920, plus parentToFit's local
            // x in screen units.
            dest.x = -id * VIRTUAL_WIDTH / aspect + parentToFit.localPosition.x / aspect;
        }
        else
        {
            dest.x = ((-id * VIRTUAL_WIDTH) / aspect);
        }

        if (force)
        {
            RectDraggedContainer.position = dest;
        }
        else
        {
            RectDraggedContainer.DOMove(dest, 0.5f).OnComplete(completeGoTo);
        }

        if (scroll != null)
        {
            // Clearing horizontal scroll velocity stops inertia from fighting the tween.
            Vector2 velocity = scroll.velocity;
            velocity.x = 0;
            scroll.velocity = velocity;
        }

        for (int i = 0; sliderButtons != null && i < sliderButtons.Count; i++)
        {
            if (i == id)
            {
                sliderButtons[i].Enable();
            }
            else
            {
                sliderButtons[i].Disable();
            }
        }
    }

    /// <summary>
    /// Quem for ouvinte desse metodo eh avisado quando entra em uma checkpoint, (nao necessariamente quando clica no botao sliders)
    /// </summary>
    public void completeGoTo()
    {
        // Called when the GoTo tween finishes, letting Update snap again.
        auxSnapping = true;

        if (completeGo != null)
        {
            completeGo();
        }
    }

    public void getCurrentContent()
    {
        if (contents == null || contents.Count <= 0)
        {
            return;
        }

        scrollPosition = 0;
        contentPosition = 0;

        // Rounds the container offset to the nearest page: at x -2500 on a 1920 wide screen, 1.30
        // rounds to page 1; an out-of-range result leaves currentRect unchanged.
        int id = (int)Mathf.Round(-RectDraggedContainer.position.x / Screen.width);

        if (id > contents.Count - 1 || id < 0)
        {
            return;
        }

        RectTransform rectContent = contents[id];
        currentRect = rectContent;
    }

    private void updateControllerButtons()
    {
        if (sliderButtons != null && sliderButtons.Count > 0)
        {
            for (int i = 0; i < contents.Count; i++)
            {
                // Pages without a matching button are skipped.
                if (i < sliderButtons.Count)
                {
                    if (contents[i] == currentRect)
                    {
                        if (sliderButtons[i].scrollable && !sliderButtons[i].moving)
                        {
                            // contentPosition is the page's left edge relative to the container
                            // and scrollPosition is how far the container has moved left; their
                            // difference over page width minus screen width gives progress, e.g. a
                            // 3840 wide page scrolled 960 past its edge on a 1920 screen yields
                            // 0.5.
                            contentPosition = (contents[i].transform.position.x - contents[i].rect.width / 2) - RectDraggedContainer.position.x;
                            scrollPosition = -RectDraggedContainer.position.x;

                            float contentMax = contentPosition + contents[i].rect.width - Screen.width;

                            sliderButtons[i].UpdateContentValue((scrollPosition - contentPosition) / (contentMax - contentPosition));
                        }
                        sliderButtons[i].Enable();
                    }
                    else
                    {
                        sliderButtons[i].Disable();
                    }
                }
            }
        }
    }

    public virtual int Snap()
    {
        // Scrollable pages, a missing current page or a blocked panel return -999 and skip
        // snapping.
        if (wantScroll(currentRect) || currentRect == null || block)
        {
            return -999;
        }


        int id = 0;



        // Speeds below 1 are floored to 0 and count as stopped, in which case 0 is returned
        // without moving.
        bool moving = scroll != null && Mathf.Floor(Mathf.Abs(scroll.velocity.x)) > 0;

        if (!snapChanged && moving)
        {
            if (Mathf.Abs(scroll.velocity.x) > 0)
            {
                int value = 0;
                if (scroll != null)
                {
                    // Positive velocity means the content is moving right, so the previous page is
                    // chosen; negative picks the next one, clamped to the first and last page.
                    if (scroll.velocity.x > 0)
                    {
                        value = -1;
                    }
                    else if (scroll.velocity.x < 0)
                    {
                        value = 1;
                    }
                }

                id = getContentID(currentRect) + value;

                if (id < 0)
                {
                    id = 0;
                }
                else if (id >= contents.Count)
                {
                    id = contents.Count - 1;
                }

                currentRect = contents[id];

                // Blocks further snaps until the next OnBeginDrag.
                snapChanged = true;

                GoTo(id, 0, false);
            }
        }

        return id;
    }


    void Update()
    {

        if (!isBuilt)
        {
            return;
        }

        if (fittingPanel)
        {
            // Stretches fittingPanel across its parent; after this anchorMax.x is 1, so it runs
            // only once unless the anchors are changed again.
            if (fittingPanel.anchorMax.x == 0)
            {
                fittingPanel.anchorMax = new Vector2(1, 1);
                fittingPanel.anchoredPosition = new Vector2(0, 0);

                fittingPanel.offsetMin = new Vector2(0f, 0f);
                fittingPanel.offsetMax = new Vector2(0f, 0f);
            }
        }

        // Snapping waits for the pointer to be up, snapping enabled and no GoTo tween running;
        // otherwise the current page is read from the position.
        if (pointerState == PointerState.UP && snapping && auxSnapping)
        {
            Snap();

        }
        else
        {
            getCurrentContent();
        }

        updateControllerButtons();
    }
}

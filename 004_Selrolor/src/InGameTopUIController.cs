/*
 * Runs the row of five cyclist cards at the top of the race screen and the drag-to-pick-leader
 * gesture. Awake creates the cards, Init binds them to the player team's cyclists, and Update
 * reorders them each second by the cyclists' x positions. While GameplayController flags leader
 * selection, Update moves an icon under the first touch. On release it maps the touch x to a
 * card's order and makes the camera follow that cyclist. The other methods route action
 * notifications to one card and look up cards by cyclist, order, type or action.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class InGameTopUIController : MonoBehaviour 
{
    /// <summary>
    /// Cards are kept in creation order. The position lookups match on each card's Order field, not
    /// on this index.
    /// </summary>
    private List<InGameCardController> inGameCardsList;

    public InGameCardController StrategyCard;

    public InGameNotificationController InGameNotificationController;
    public InGameApproachingGateNotificationController GateApproachingNotification;
    public InGameWinNotificationController InGameWinNotificationController;

    public GameObject InGameCardPrefab;

    [SerializeField]
    private RectTransform leaderIconUnderFinger;

    public Vector2 LastTouchPosition { get; private set; }

    public UnityEngine.UI.HorizontalLayoutGroup CardsParent;

    float updateCyclistBoxesOrderTimer = 1f;

    void Awake()
    {
        inGameCardsList = new List<InGameCardController>();

        // Five cards are created, so a team with more cyclists shows only its first five. Each
        // card starts with Order equal to its index.
        for (int i = 0; i < 5; i++)
        {
            GameObject card = GameObject.Instantiate(InGameCardPrefab, new Vector3(), Quaternion.identity) as GameObject;
            card.transform.SetParent( CardsParent.transform );
            card.transform.localScale = Vector3.one;
            card.transform.localPosition = Vector3.zero;
            inGameCardsList.Add(card.GetComponent<InGameCardController>());
            inGameCardsList[i].Order = i;
        }
    }

    private void Update()
    {
        updateCyclistBoxesOrderTimer -= Time.deltaTime;

        if (updateCyclistBoxesOrderTimer <= 0)
        {
            // Adding 1 instead of resetting the timer keeps a steady one-second rhythm even when a
            // frame overshoots.
            updateCyclistBoxesOrderTimer += 1;

            // In the tutorial, reordering waits until IngameTutorialIII_Step_10. Otherwise the
            // cyclist with the smallest x gets Order 0 and the largest gets Order 4.
            if ( !(GameplayController.Instance.IsTutorial && (GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep < TutorialStep.IngameTutorialIII_Step_10) )
            {
                List<InGameCardController> sortedList = inGameCardsList.OrderBy(c => c.Cyclist.Position.x).ToList();
                for (int i = 0; i < sortedList.Count; i++)
                {
                    sortedList[i].Order = i;
                }
            }

            // Disabling the layout group stops it from arranging the cards after the first tick.
            CardsParent.enabled = false;
        }

        if (GameplayController.Instance.LeaderIsBeingSelected)
        {
            bool hasFingerBeenRemoved = false;

            bool canTouchMouseAndAffectTouchScreen = false;
            if ( canTouchMouseAndAffectTouchScreen  || Input.touchCount > 0)
            {
                Vector2 touchOrMouse;
                TouchPhase phase = 0;

                if ( canTouchMouseAndAffectTouchScreen )
                {
                    touchOrMouse = new Vector2( Input.mousePosition.x, Input.mousePosition.y );
                    phase = Input.GetMouseButton(0) && phase == TouchPhase.Ended ? TouchPhase.Began : Input.GetMouseButton(0) ? TouchPhase.Moved : TouchPhase.Ended;
                }
                else
                {
                    Touch theTouch = Input.touches[0];
                    touchOrMouse = theTouch.position;
                    phase = theTouch.phase;
                }

                if (phase == TouchPhase.Canceled || phase == TouchPhase.Ended)
                {
                    hasFingerBeenRemoved = true;
                }

                // The touch becomes a 0..1 screen fraction, nudged left by 0.025 and up by 0.05.
                // Equal min and max anchors with a zero anchoredPosition pin the icon to that
                // point, so a touch at screen center puts it at (0.475, 0.55).
                float correctedTouchX = touchOrMouse.x / Screen.width;
                float correctedTouchY = touchOrMouse.y / Screen.height;

                float finalXPos = correctedTouchX - 0.025f;
                float finalYPos = correctedTouchY + 0.05f;

                leaderIconUnderFinger.anchorMin = new Vector2(finalXPos,
                                                              finalYPos);
                leaderIconUnderFinger.anchorMax = new Vector2(finalXPos,
                                                              finalYPos);

                leaderIconUnderFinger.anchoredPosition = Vector2.zero;

                // The position is kept only while the finger is down, so the pick uses the last
                // moved position rather than the release point.
                if ( !hasFingerBeenRemoved )
                {
                    this.LastTouchPosition = touchOrMouse;
                }
            }
            else
            {
                hasFingerBeenRemoved = true;
            }

            // Ending selection restores normal time scale and picks the cyclist under the last
            // touch x. That cyclist becomes the followed one only if it is inside the main player
            // group and not in an outside-group action. Under INGAME_TUTORIAL_II only a sprinter
            // is accepted.
            if ( hasFingerBeenRemoved )
            {
                GameplayController.Instance.LeaderIsBeingSelected = false;
                Time.timeScale = 1.0f;

                Cyclist nextLeader = GetCyclistBasedOnCyclistBoxPosition( this.LastTouchPosition.x / Screen.width );

                if ( nextLeader != null && !nextLeader.IsInOutsideMainGroupAction() && !nextLeader.IsNotInMainPlayerGroup() )
                {
                    if ( !TutorialController.INGAME_TUTORIAL_II || nextLeader.Data.StaticData.Type == CyclistType.SPRINTER )
                    {
                        GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(nextLeader, true, true );
                    }
                }
            }
        }

        leaderIconUnderFinger.gameObject.SetActive(GameplayController.Instance.LeaderIsBeingSelected);
    }

    /// <summary>
    /// Binds cyclists to cards by index, stopping at whichever list is shorter. During a tutorial
    /// the hand marker goes on the card of the camera's followed cyclist.
    /// </summary>
    public void Init(Team playerTeam)
    {
        float highestEnergyValue = 0;
        int cyclistWithHighestEnergyOrder = 0;

        for (int i = 0; i < playerTeam.Cyclists.Count && i < inGameCardsList.Count; i++)
        {
            inGameCardsList[i].Init(playerTeam.Cyclists[i]);
            inGameCardsList[i].EnableTutorialHand( false );

            if (playerTeam.Cyclists[i].VirtualEnergy > highestEnergyValue)
            {
                highestEnergyValue = playerTeam.Cyclists[i].VirtualEnergy;
                cyclistWithHighestEnergyOrder = i;
            }
        }

        if (Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData != null)
        {
            InGameCardController followedCard = inGameCardsList.Find( (b) => { return b.Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist; } );
            if ( followedCard != null )
            {
                followedCard.EnableTutorialHand( true );
            }
        }

        // If the camera follows no cyclist shown on a card, the first card's cyclist is followed
        // and made the only player-selected leader.
        if ( inGameCardsList.Count > 0 )
        {
            if (inGameCardsList.Find((b) => { return b.Cyclist == GameplayController.Instance.GameCamera.CameraFollowedCyclist; } ) == null )
            {
                GameplayController.Instance.GameCamera.SetCameraFollowedCyclist(inGameCardsList[0].Cyclist, true, true );

                for (int i = 0; i < inGameCardsList.Count; i++)
                {
                    inGameCardsList[i].Cyclist.Data.IsPlayerSelectedLeader = false;
                }

                inGameCardsList[0].Cyclist.Data.IsPlayerSelectedLeader = true;
            }
        }
    }

    /// <summary>
    /// Hides every card except StrategyCard, which shows its own notification, then opens the
    /// action dialog for the cyclist.
    /// </summary>
    public void ShowNotification(Cyclist forCyclist, List<CyclistActionType> possibleActions, bool aloneInGroup)
    {
        foreach (InGameCardController card in inGameCardsList)
        {
            if (card != this.StrategyCard)
            {
                card.Hide();
            }
        }

        if (this.StrategyCard != null)
        {
            this.StrategyCard.ShowNotification();
        }

        this.InGameNotificationController.ShowNotification(forCyclist, possibleActions, aloneInGroup);
    }

    public void HideNotification()
    {
        if (this.StrategyCard != null)
        {
            this.StrategyCard.HideNotification();
        }

        this.InGameNotificationController.HideNotification();
    }

    public void DisplayPossibleActions(Cyclist forCyclist, List<CyclistActionType> possibleActions, bool aloneInGroup)
    {
        // StrategyCard is null when no card holds this cyclist, and ShowNotification then hides
        // every card.
        this.StrategyCard = inGameCardsList.Find( (card) => { return card.Cyclist == forCyclist; } );

        this.ShowNotification(forCyclist, possibleActions, aloneInGroup);
    }

    public bool IsActionDialogBoxVisibleForCyclist( Cyclist cyclist )
    {
        return cyclist == this.InGameNotificationController.SelectedCyclist && this.InGameNotificationController.IsVisible();
    }

    public bool IsActionDialogBoxVisible()
    {
        return this.InGameNotificationController.IsVisible();
    }

    public Cyclist GetCyclistBasedOnOrder(int order)
    {
        for (int i = 0; i < this.inGameCardsList.Count; i++)
        {
            if (this.inGameCardsList[i].Order == order)
            {
                return this.inGameCardsList[i].Cyclist;
            }
        }

        return null;
    }

    /// <summary>
    /// Boxes are 0.18 wide, starting at 0.05. An x below 0.23 gives order 0, and x = 0.3 gives
    /// order 1 (0.23 &lt;= 0.3 &lt; 0.41). An x at or past 0.95 gives 5 or more, which matches none
    /// of the five orders, so the method returns null.
    /// </summary>
    public Cyclist GetCyclistBasedOnCyclistBoxPosition( float x )
    {
        int theCurrentIndex = 0;
        float boxPos = 0.05f;

        while (boxPos <= 1f)
        {
            boxPos += 0.18f;

            if ( x < boxPos )
            {
                break;
            }

            theCurrentIndex++;
        }

        for (int i = 0; i < this.inGameCardsList.Count; i++)
        {
            if (this.inGameCardsList[i].Order == theCurrentIndex)
            {
                return this.inGameCardsList[i].Cyclist;
            }
        }

        return null;
    }

    public Vector3 GetLeaderBadgePositionByCyclist(Cyclist leader)
    {
        for (int i = 0; i < this.inGameCardsList.Count; i++)
        {
            if (this.inGameCardsList[i].Cyclist == leader)
            {
                return this.inGameCardsList[i].GetLeaderIconPosition();
            }
        }

        return Vector3.zero;
    }

    /// <summary>
    /// Returns the leader icon position of the first card whose cyclist has this type, or
    /// Vector3.zero if none does.
    /// </summary>
    public Vector3 GetLeaderBadgePositionByType(CyclistType type)
    {
        for (int i = 0; i < this.inGameCardsList.Count; i++)
        {
            if (this.inGameCardsList[i].Cyclist.Data.StaticData.Type == type)
            {
                return this.inGameCardsList[i].GetLeaderIconPosition();
            }
        }

        return Vector3.zero;
    }

    public Vector3 GetPositionOfLeaderCard(Cyclist leader)
    {
        for (int i = 0; i < this.inGameCardsList.Count; i++)
        {
            if (this.inGameCardsList[i].Cyclist == leader)
            {
                return this.inGameCardsList[i].GetCardPosition();
            }
        }

        return Vector3.zero;
    }

    public RectTransform GetRectTransformOfCard(Cyclist cyclist)
    {
        for (int i = 0; i < this.inGameCardsList.Count; i++)
        {
            if (this.inGameCardsList[i].Cyclist == cyclist)
            {
                return this.inGameCardsList[i].GetComponent< RectTransform >();
            }
        }

        return null;
    }

    /// <summary>
    /// Matches on the cyclist's current action; the first match wins, and Vector3.zero means no
    /// match.
    /// </summary>
    public Vector3 GetPositionOfCyclistWithAction(CyclistActionType action)
    {
        for (int i = 0; i < this.inGameCardsList.Count; i++)
        {
            if (this.inGameCardsList[i].Cyclist.State.GetActionType() == action)
            {
                return this.inGameCardsList[i].GetCardPosition();
            }
        }

        return Vector3.zero;
    }

    public void ForceUpdateEnergyBarsUpdateInCards()
    {
        for (int i = 0; i < this.inGameCardsList.Count; i++)
        {
            this.inGameCardsList[i].ForceUpdateEnergyBar();
        }
    }
}

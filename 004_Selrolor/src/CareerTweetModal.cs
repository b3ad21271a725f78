/*
 * Shows one or two tweet-style panels that slide in from the right, stay for visibilityTime
 * seconds, then slide back out, and disables the modal once both are gone. Setup opens the modal,
 * fills each panel through AsignData and tweens the first panel from x=500 to x=-500 at y=-150.
 * When a second tweet is given, the second panel takes that slot after the first tween completes,
 * and the first moves 280 units down to y=-430. Each frame, Update advances both panel timers and
 * starts their exit. The hide methods set isClosing before tweening so each exit starts once and
 * deactivates its container when it ends.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CareerTweetModal : AbstractModalController
{

    /// <summary>
    /// Serializable so its text and container references are assigned in the inspector; holds one
    /// panel's widgets plus its own timer and closing state.
    /// </summary>
    [System.Serializable]
    public class TweetPanel
    {
        [SerializeField]
        private TextMeshProUGUI tweetMessage;
        [SerializeField]
        private TextMeshProUGUI tweetAuthor;
        [SerializeField]
        private TextMeshProUGUI tweetAuthorLink;

        public RectTransform mainContainer;

        /// <summary>
        /// Seconds since the panel was filled; reset to 0 by AsignData.
        /// </summary>
        private float timer;

        /// <summary>
        /// True once an exit has started or when the panel got no data, which stops Update from
        /// asking for another hide.
        /// </summary>
        [HideInInspector]
        public bool isClosing;

        /// <summary>
        /// With data it activates the container, writes the author, an "@" handle and the message
        /// with hashtags on a second line, and resets the timer. With null it hides the container
        /// and marks it closing, so it never auto-hides and already counts as gone for the modal's
        /// disable check.
        /// </summary>
        public void AsignData(CareerTweetData tweetData, string closestEnemyTeam, string playerTeamName, string competitionName)
        {
            if (tweetData != null)
            {
                mainContainer.gameObject.SetActive(true);
                string author = tweetData.GetTweetAuthor(closestEnemyTeam);
                tweetAuthor.text = author;
                tweetAuthorLink.text = "@"+ author;
                tweetMessage.text = tweetData.GetTweetMessage(playerTeamName, closestEnemyTeam) + "\n" + tweetData.GetFormatedHashtags(author, competitionName);

                timer = 0f;
                isClosing = false;
            }
            else
            {
                mainContainer.gameObject.SetActive(false);
                isClosing = true;
            }
        }

        /// <summary>
        /// Keeps adding time every frame and reports true while not closing and past
        /// visibilityTime: with 5 seconds, a timer of 5.02 returns true, the hide sets isClosing,
        /// and later frames return false.
        /// </summary>
        public bool Update(float deltaTime, float visibilityTime)
        {
            timer += Time.deltaTime;
            return !isClosing && timer > visibilityTime;
        }
    }

    [SerializeField]
    private TweetPanel firstTweetPanel;
    [SerializeField]
    private TweetPanel secondTweetPanel;

    [SerializeField]
    private float transitionTime = 0.5f;

    [SerializeField]
    private float visibilityTime = 5f;

    /// <summary>
    /// Hide checks run before the disable check; Disable fires only after both exit tweens have
    /// deactivated their containers.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        if (firstTweetPanel.Update(Time.deltaTime, visibilityTime))
        {
            HideFirstPanel();
        }

        if (secondTweetPanel.Update(Time.deltaTime, visibilityTime))
        {
            HideSecondPanel();
        }

        if ((!firstTweetPanel.mainContainer.gameObject.activeInHierarchy) && (!secondTweetPanel.mainContainer.gameObject.activeInHierarchy))
        {
            Disable();
        }

    }

    /// <summary>
    /// Does not call the base transition; the modal closes later when Update sees both containers
    /// inactive.
    /// </summary>
    public override void TransitionOut(UIManager.IInteractiveElement _nextScreen = null, List<Action> callbacks = null)
    {
        HideFirstPanel();
        HideSecondPanel();
    }


    /// <summary>
    /// The second tweet is optional; when it is null the second panel stays hidden and only the
    /// first slides in.
    /// </summary>
    public void Setup(string closestEnemyTeam, string playerTeamName, string competitionName, CareerTweetData firstTweetData, CareerTweetData secondTweetData = default(CareerTweetData))
    {
        base.Open();

        firstTweetPanel.AsignData(firstTweetData, closestEnemyTeam, playerTeamName, competitionName);
        secondTweetPanel.AsignData(secondTweetData, closestEnemyTeam, playerTeamName, competitionName);

        firstTweetPanel.mainContainer.anchoredPosition3D = new Vector2(1000 * 0.5f, -150.0f);
        Vector3 finalPos_1 = new Vector3((-1000) * 0.5f, -150.0f, 0f);

        Tweener t = firstTweetPanel.mainContainer.DOAnchorPos(finalPos_1, transitionTime);

        if (secondTweetData != null)
        {
            float finalPosY_2 = -(secondTweetPanel.mainContainer.sizeDelta.x * 0.5f);

            secondTweetPanel.mainContainer.anchoredPosition3D = new Vector3(1000 * 0.5f, -150.0f);

            // Sequences the second panel after the first has arrived, then pushes the first down
            // 280 so the two stack.
            t.OnComplete(() =>
            {
                secondTweetPanel.mainContainer.DOAnchorPos(new Vector3((-1000) * 0.5f, -150.0f ,  0f), transitionTime);
                firstTweetPanel.mainContainer.DOAnchorPos(new Vector3((-1000) * 0.5f, -150.0f - 280, 0f), transitionTime);
            });
        }
    }

    /// <summary>
    /// Slides out to x=500 while keeping the current y, so a stacked panel leaves from its own row;
    /// deactivating the container at the end is what lets Update call Disable.
    /// </summary>
    public void HideFirstPanel()
    {
        if (!firstTweetPanel.isClosing)
        {
            firstTweetPanel.isClosing = true;
            Vector3 finalPos_1 = new Vector3(1000 * 0.5f, firstTweetPanel.mainContainer.anchoredPosition.y, 0f);

            Tweener t = firstTweetPanel.mainContainer.DOAnchorPos(finalPos_1, transitionTime);
            t.OnComplete(() =>
            {
                firstTweetPanel.mainContainer.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Same exit as the first panel, applied to the second.
    /// </summary>
    public void HideSecondPanel()
    {
        if (!secondTweetPanel.isClosing)
        {
            secondTweetPanel.isClosing = true;
            Vector3 finalPos_2 = new Vector3(1000 * 0.5f, secondTweetPanel.mainContainer.anchoredPosition.y, 0f);

            Tweener t = secondTweetPanel.mainContainer.DOAnchorPos(finalPos_2, transitionTime);
            t.OnComplete(() =>
            {
                secondTweetPanel.mainContainer.gameObject.SetActive(false);
            });
        }
    }
}

/*
 * Builds a horizontal list of competition cards once, ordered by each competition's
 * StaticData.Order, and wires each card's button to Redirect. After the cards exist it initialises
 * and builds the dragged panel, sizes its container and scrolls the content so it starts near the
 * end of the panel's contents. Redirect selects the competition, fetches progress and dynamic data
 * through nested callbacks and only then changes screen.
 */
using System.Collections.Generic;
using System.Linq;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using FenvaLin.Player;

public class CareersCardsList : MonoBehaviour
{
    public GameObject cardPrefab;
    public RectTransform contentPanel;
    public RectTransform parentTransform;
    public AbstractScreen targetScreen;
    public DraggedPanel draggedPanel;
    private List<Button> redirectButtons;
    /// <summary>
    /// Guards Build so repeated calls never add a second set of cards or listeners.
    /// </summary>
    private bool built = false;
    public List<CompetitionStepCardView> CareerStepsCards = new List<CompetitionStepCardView>();

    public void Build()
    {
        if (!built)
        {
            built = true;
            // Scales the screen to a 1536-pixel reference height: at 1920x1080, resMul is about
            // 1.422 and currentResolution is about 2730.
            float resMul = 1536f / Screen.height;
            int currentResolution = (int)(Screen.width * resMul);
            Singleton<Controller>.Instance.InitCheck();
            List<CompetitionStateData> compDataOrdered = Singleton<GameDataManager>.Instance.CareerStateData.CompetitionStateDataList.OrderBy(cs => cs.StaticData.Order).ToList();

            for (int i = 0; i < compDataOrdered.Count; i++)
            {
                var go = Instantiate(cardPrefab, contentPanel.position, Quaternion.identity);
                go.transform.SetParent(parentTransform, false);
                var r = go.GetComponentInChildren<RectTransform>();
                // Card i sits at (i - 1) widths, so the first card is one card width left of the
                // origin.
                go.transform.localPosition = new Vector3((i - 1) * r.rect.width, 0, go.transform.localPosition.z);
                var card = go.GetComponentInChildren<CompetitionStepCardView>();
                card.buildCard(compDataOrdered[i]);
                // Copied per iteration so each listener redirects to and logs its own competition
                // id.
                var capturedId = compDataOrdered[i].StaticData.CompetitionId;
                card.mainButton.onClick.AddListener(() =>
                {
                    Redirect(capturedId);
                    GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Career:Competition_" + capturedId);
                });
                CareerStepsCards.Add(card);
            }

            // Runs after every card is added so the dragged panel sees the full set.
            draggedPanel.Init();
            draggedPanel.Build();

            Vector2 newPos = contentPanel.localPosition;
            LayoutElement layoutElement = CareerStepsCards[CareerStepsCards.Count - 1].GetComponent<LayoutElement>();
            var copyAmount = draggedPanel.contents.Count;
            // Width is preferredWidth times the competition count minus two preferredWidths per
            // entry in contents: with width 400, 10 competitions and 3 contents, 4000 - 2400 =
            // 1600.
            float containerSizeToBuild = layoutElement.preferredWidth * Singleton<GameDataManager>.Instance.CareerStaticData.Competitions.Count - (layoutElement.preferredWidth * (copyAmount * 2f));
            draggedPanel.UpdateSizeContainer(containerSizeToBuild);
            // Needs at least two contents; places the content at the second-to-last entry's x plus
            // half the reference width.
            newPos.x = draggedPanel.contents[draggedPanel.contents.Count - 2].localPosition.x + currentResolution / 2;
            contentPanel.localPosition = newPos;
        }
    }

    /// <summary>
    /// Order matters: select, InitInside, fetch level progress, load dynamic data, and only inside
    /// the last callback optionally reset the competition for the tutorial and switch screen.
    /// </summary>
    public void Redirect(int competitionId)
    {
        Singleton<GameDataManager>.Instance.CareerStateData.SetSelectedCompetition(competitionId);
        Singleton<GameDataManager>.Instance.CareerStateData.InitInside();
        Singleton<FenvaLin.Player.PlayerProfile>.Instance.PlayerProgress.GetLVL3ProgressData(competitionId, (FenvaLin.Player.LVL3ProgressData LVL3ProgressData) =>
        {
            Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().LoadDynamicData(() =>
            {
                if (TutorialController.OUTGAME_TUTORIAL_IV)
                {
                    Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().SetAsNotStarted();
                }
                ScreenManager.Instance.Change(targetScreen);
            });
        });
    }

    /// <summary>
    /// Delegates to the first card, so it needs Build to have produced at least one card.
    /// </summary>
    public Vector3 GetPositionOfFirstCard(out float widthOfRectangle)
    {
        return CareerStepsCards[0].GetSlotPosition(out widthOfRectangle);
    }
}

/*
 * Shows one row of a ranking list: rank, name, a time or points value and, for rider and team
 * rankings, a gap, on an alternating or highlighted background. One Build overload takes an
 * integer score, jersey id, profile picture id and an optional rival that enables a scouting
 * button. The other is called by RankingController with a team, a time-or-points value and a gap,
 * and formats them. ScoutButtonTapped opens the scouting modal for the stored rival.
 */
using System;
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

public class RankingDetailContainer : MonoBehaviour
{
    public GameObject black;
    public GameObject grey;
    public GameObject blue;

    public Image avatarImage;
    public Image jerseyImage;
    public Image flagImage;
    public TMPro.TextMeshProUGUI labelRanking;
    public TMPro.TextMeshProUGUI labelRider;
    public TMPro.TextMeshProUGUI labelTime;
    public TMPro.TextMeshProUGUI labelGap;

    HeadToHeadRivalData rivalReference;
    [SerializeField] Button scoutButton;

    /// <summary>
    /// Rows are grey on odd index and black on even. The jersey shows only for ids above zero, the
    /// flag only for a non-empty nationality, and a score equal to int.MinValue shows as a dash.
    /// </summary>
    public void Build(int index, int rank, string teamName, int points, int jerseyId, string nationality, string faceboookId,HeadToHeadRivalData _rivalReference)
    {
        rivalReference = _rivalReference;

        if(scoutButton != null)
        {
            scoutButton.gameObject.SetActive(rivalReference != null);
        } 

        grey.SetActive(false);
        black.SetActive(false);

        if (index % 2 == 1)
        {
            grey.SetActive(true);
        }
        else
        {
            black.SetActive(true);
        }

        // The avatar is applied later, when FacebookAvatarLoaded is called back.
        Singleton<FacebookManager>.Instance.LoadProfilePictureWithoutFacebookAPI(faceboookId, FacebookAvatarLoaded);

        jerseyImage.gameObject.SetActive(jerseyId > 0);
        if (jerseyId > 0)
        {
            SpriteLoader.LoadSprite(jerseyImage, "teamjerseys-gfx", jerseyId.ToString());
        }

        flagImage.gameObject.SetActive(nationality != null && nationality != String.Empty);
        if (nationality != null && nationality != String.Empty)
        {
            SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", nationality);
        }

        labelRanking.text = rank.ToString();
        labelRider.text = teamName;

        labelTime.text = points <= System.Int32.MinValue ? "-" : points.ToString();

    }

    void FacebookAvatarLoaded(Texture texture)
    {
        // Only a Texture2D result becomes a sprite covering the whole texture; anything else, or a
        // missing avatar image, leaves the avatar unchanged.
        if (texture != null && texture is Texture2D && avatarImage != null)
        {
            Texture2D nativeTexture = texture as Texture2D;

            avatarImage.sprite = Sprite.Create(nativeTexture, new Rect(0.0f, 0.0f, nativeTexture.width, nativeTexture.height), new Vector2(nativeTexture.width, nativeTexture.height));
        }
    }

    /// <summary>
    /// Player-team rows are blue; other rows are grey on even index and black on odd, the reverse
    /// of the other overload.
    /// </summary>
    public void Build(RankingController controller, int index, int rank, string name, TeamData team, string nationality, float timeOrPoints, float gap,bool displayAll, bool isPointsInsteadOfTime = false, bool isDistanceInsteadOfPoints = false)
    {
        blue.SetActive(false);
        grey.SetActive(false);
        black.SetActive(false);


        if (team.IsPlayerTeam)
        {
            blue.SetActive(true);
        }
        else if (index % 2 == 0)
        {
            grey.SetActive(true);
        }
        else
        {
            black.SetActive(true);
        }

        labelRanking.text = rank.ToString();
        labelRider.text = name;
        // Jersey id comes from the team's jersey, else from its static jersey reference, else from
        // a fixed id.
        SpriteLoader.LoadSprite(jerseyImage, "teamjerseys-gfx", team.Jersey != null ? team.Jersey.JerseyDataId.ToString() : team.StaticData != null ? team.StaticData.JerseyStaticDataReference.JerseyDataId.ToString() : 23.ToString());

        flagImage.gameObject.SetActive(true);
        if (nationality == null || nationality == String.Empty)
        {
            flagImage.gameObject.SetActive(false);
        }
        else
        {
            SpriteLoader.LoadSprite(flagImage, "flagssmall-gfx", nationality);
        }

        string time;
        if (isPointsInsteadOfTime)
        {
            time = timeOrPoints.ToString(isDistanceInsteadOfPoints ? "0.00 " + Singleton<FenvaLin.Localization.LocalizationManager>.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX") : "0");
        }
        else
        {
            // Shows total hours, minutes and seconds: 90061 s is 1 day 1 h 1 min 1 s and shows as
            // 25h01m01s.
            TimeSpan t1 = TimeSpan.FromSeconds(timeOrPoints);

            time = String.Format("{0}h{1:D2}m{2:D2}s", t1.Hours + t1.Days * 24,
                                                        t1.Minutes,
                                                        t1.Seconds);
        }

        labelTime.text = time;

        string gapText;
        // Plain points gaps are whole numbers, with zero shown as a dash. Every other gap is
        // formatted as time: under an hour as minutes and seconds (125 s gives +02'05''),
        // otherwise as hours and minutes (3725 s gives +1h02m).
        if (isPointsInsteadOfTime &&  !isDistanceInsteadOfPoints)
        {
            gapText = gap == 0 ? "-" : gap.ToString("0");
        }
        else
        {

            TimeSpan t2 = TimeSpan.FromSeconds(gap);
            int hours = t2.Hours + t2.Days * 24;
            gapText = String.Empty;
            if (gap == 0)
            {
                gapText = "-";
            }
            else if (hours <= 0)
            {
                gapText = "+" + String.Format("{0:D2}'{1:D2}''", t2.Minutes,
                                                  t2.Seconds);
            }
            else
            {
                gapText = "+" + hours + "h" + String.Format("{0:D2}m", t2.Minutes);
            }
        }
        labelGap.text = gapText;
    }


    /// <summary>
    /// Uses the rival stored by the first Build overload, which only activates the button when a
    /// rival was given.
    /// </summary>
    public void ScoutButtonTapped()
    {
        ScreenManager.Instance.HeadToHeadScoutingModal.Setup(GameDataManager.Instance.MultiplayerStateData.SelectedTeam, rivalReference);
    }
}

/*
 * Shows a floating "+N PTS" label, its shadow and a jersey icon when a cyclist earns points at a
 * gate, then fades all three in and out together. Show picks the jersey, sets the text, restarts
 * the move animation, zeroes the alpha and arms a 1.9 second timer. Update counts that timer down,
 * derives one shared alpha from it for all three visuals and hides them once it runs out.
 */
using UnityEngine;

public class CyclistPointsAquiredAnimation : MonoBehaviour
{
    public TextMesh PointsLabel;
    public TextMesh PointsLabelShadow;
    public SpriteRenderer JerseySprite;

    public Sprite SprintJersey;
    public Sprite MountainFenvaLinJersey;
    public Sprite MountainLVJersey;

    /// <summary>
    /// Seconds left of the current fade; at zero or below the display is idle and Update does
    /// nothing.
    /// </summary>
    private float animationTimer;

    public Animation MoveAnimation;

    // Use this for initialization
    void Start()
    {
        // All three visuals start hidden until the first Show call.
        PointsLabel.gameObject.SetActive(false);
        PointsLabelShadow.gameObject.SetActive(false);
        JerseySprite.gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        if (animationTimer > 0)
        {
            animationTimer -= Time.deltaTime;
            // Fades in over the first 0.4 seconds and out over the last third of a second. At 1.9
            // the alpha is 0, at 1.5 it is 1 and at 0.2 it is 0.6. Between those points it rises
            // above 1, up to 3 right where the formula switches at 1.
            float timerColor = animationTimer > 1 ? (1.9f - animationTimer) * 2.5f : animationTimer * 3;
            PointsLabel.color = new Color(PointsLabel.color.r, PointsLabel.color.g, PointsLabel.color.b, timerColor);
            PointsLabelShadow.color = new Color(PointsLabelShadow.color.r, PointsLabelShadow.color.g, PointsLabelShadow.color.b, timerColor);
            JerseySprite.color = new Color(JerseySprite.color.r, JerseySprite.color.g, JerseySprite.color.b, timerColor);

            if (animationTimer <= 0)
            {
                PointsLabel.gameObject.SetActive(false);
                PointsLabelShadow.gameObject.SetActive(false);
                JerseySprite.gameObject.SetActive(false);
            }
        }
    }

    public void Show(EtapeGateType gateType, int pointsAquired)
    {
        // Zero or negative points leave the display untouched.
        if (pointsAquired > 0)
        {
            PointsLabel.gameObject.SetActive(true);
            PointsLabelShadow.gameObject.SetActive(true);
            JerseySprite.gameObject.SetActive(true);

            // Gate types not listed here keep whatever sprite was shown last.
            switch (gateType)
            {
                case EtapeGateType.GATE_TYPE_FINISH_LINE:
                case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
                    JerseySprite.sprite = SprintJersey;
                    break;
                case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
                    // Mountain gates use one jersey under Vuelta rules and the other under every
                    // other competition type.
                    JerseySprite.sprite = GameplayController.Instance.CompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? MountainLVJersey : MountainFenvaLinJersey;
                    break;
            }

            var pointsAquiredString = "+" + pointsAquired.ToString() + " PTS";

            PointsLabel.text = PointsLabelShadow.text = pointsAquiredString;
            MoveAnimation.Rewind();
            MoveAnimation.Play();
            // Alpha is zeroed so the visuals start invisible and fade in from the first Update,
            // not from the opacity of the previous showing.
            PointsLabel.color = new Color(PointsLabel.color.r, PointsLabel.color.g, PointsLabel.color.b, 0);
            PointsLabelShadow.color = new Color(PointsLabelShadow.color.r, PointsLabelShadow.color.g, PointsLabelShadow.color.b, 0);
            JerseySprite.color = new Color(JerseySprite.color.r, JerseySprite.color.g, JerseySprite.color.b, 0);
            animationTimer = 1.9f;
        }
    }
}

using TMPro;
using UnityEngine;

/// <summary>
/// One step of an outgame tutorial scenario: its panel, a text and a rectangle with fades around a UI element
/// </summary>
public class OutgameTutorialPart : MonoBehaviour
{
    public GameObject PartGameObject;
    public CanvasGroup CanvasGroup;
    public TextMeshProUGUI TextLabel;

    [SerializeField]
    RectTransform LeftFade;

    [SerializeField]
    RectTransform RightFade;

    [SerializeField]
    RectTransform Rectangle;

    public void ConfigureTextLabel(string text)
    {
        TextLabel.text = text;
    }

    /// <summary>
    /// It is setting Rectangle and fades around the element at the position, the width given as a part of the screen width
    /// </summary>
    public void SetRectangleAndFades(Vector3 positionOfObject, float widthOfRectangle)
    {
        float halfWidth = widthOfRectangle * 0.5f;
        Vector2 screenPosition = new Vector2(positionOfObject.x / Screen.width, positionOfObject.y / Screen.height);

        Rectangle.anchorMin = new Vector2(screenPosition.x - halfWidth, Rectangle.anchorMin.y);
        Rectangle.anchorMax = new Vector2(screenPosition.x + halfWidth, Rectangle.anchorMax.y);

        if (LeftFade != null)
        {
            LeftFade.anchorMax = new Vector2(screenPosition.x - halfWidth, LeftFade.anchorMax.y);
        }

        if (RightFade != null)
        {
            RightFade.anchorMin = new Vector2(screenPosition.x + halfWidth, RightFade.anchorMin.y);
        }
    }
}

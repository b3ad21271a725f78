using DG.Tweening;
using FenvaLin.Localization;
using FenvaLin.Player;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// A bike part in the list beside the bike: its picture, level and the parts owned for its next level
public class BikePartPanelView : MonoBehaviour
{
    public BikePartItem bikePart;
    public Button button;
    public CanvasGroup canvasGroup;
    public Image partImage;
    public TextMeshProUGUI levelLabel;
    public TextMeshProUGUI partsCountLabel;
    public GameObject focusHighlight;

    public void SetBikePart(BikePartItem part, BikeData bikeData)
    {
        bikePart = part;
        SpriteLoader.LoadSprite(partImage, part.BundleName, part.ImageName);
        levelLabel.text = LocalizationManager.Instance.GetLocalizedString("ID_LEVEL") + " " + bikeData.GetCurrentLevel(part.Type);

        BikePartItem nextPart = GameDataManager.Instance.BikeStaticData.GetNextPart(part.Type, bikeData.GetCurrentLevel(part.Type));
        partsCountLabel.text = PlayerInventory.Instance.GetAmountOfBikeParts(nextPart.Type, nextPart.Level).ToString();
        focusHighlight.SetActive(false);
    }

    public void Show(float delay)
    {
        canvasGroup.DOKill(true);
        canvasGroup.DOFade(1f, 0.3f).SetDelay(delay);
        focusHighlight.SetActive(false);
    }

    public void Hide(float delay)
    {
        canvasGroup.DOKill(true);
        canvasGroup.DOFade(0.4f, 0.3f).SetDelay(delay);
    }

    public void Focus()
    {
        canvasGroup.DOKill(true);
        canvasGroup.alpha = 1f;
        focusHighlight.SetActive(true);
    }

    public Vector3 GetButtonPosition(out float widthOfRectangle)
    {
        Vector3[] corners = new Vector3[4];
        button.GetComponent<RectTransform>().GetWorldCorners(corners);
        Vector3 center = (corners[0] + corners[1] + corners[2] + corners[3]) / 4f;
        widthOfRectangle = (corners[2].x - corners[0].x) / Screen.width;
        return center;
    }
}

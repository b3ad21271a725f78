using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;

namespace FenvaLin.GUI
{
    // One part of the selected rider's bike in the bike screen's list: its icon, name and level; it fades in and out
    // with the list and swells when its part is picked.
    public class BikePartPanelView : MonoBehaviour
    {
        public Button button;
        public Image Icon;
        public TextMeshProUGUI NameLabel;
        public TextMeshProUGUI LevelLabel;
        public CanvasGroup CanvasGroup;

        public BikePartItem bikePart { get; private set; }

        public void SetBikePart(BikePartItem part, BikeData bikeData)
        {
            bikePart = part;
            NameLabel.text = part.ItemName;
            LevelLabel.text = bikeData.GetCurrentLevel(part.Type).ToString();
            SpriteLoader.LoadSprite(Icon, part.BundleName, part.ImageName);
        }

        public void Show(float delay)
        {
            gameObject.SetActive(true);
            CanvasGroup.DOKill();
            CanvasGroup.alpha = 0f;
            CanvasGroup.DOFade(1f, 0.3f).SetDelay(delay);
        }

        public void Hide(float delay)
        {
            CanvasGroup.DOKill();
            CanvasGroup.DOFade(0f, 0.3f).SetDelay(delay);
        }

        public void Focus()
        {
            transform.DOKill(true);
            transform.DOPunchScale(new Vector3(0.1f, 0.1f, 0f), 0.3f);
        }

        public Vector3 GetButtonPosition(out float widthOfRectangle)
        {
            RectTransform rectTransform = button.GetComponent<RectTransform>();
            widthOfRectangle = rectTransform.rect.width;
            return rectTransform.position;
        }
    }
}

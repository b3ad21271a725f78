using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
  // A side tab of the market's request view (a bike-part type): shown as selected or not.
  public class MarketTabsAdjuster : MonoBehaviour
  {
    [SerializeField]
    private Image tabImage;
    [SerializeField]
    private Sprite activeSprite;
    [SerializeField]
    private Sprite inactiveSprite;

    public void SetAsActive()
    {
      this.tabImage.sprite = this.activeSprite;
    }

    public void SetAsInactive()
    {
      this.tabImage.sprite = this.inactiveSprite;
    }
  }
}

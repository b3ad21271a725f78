/*
 * Shows a placeholder for a part the player cannot request yet, loading its image and moving to
 * the end of the grid.
 */
using FenvaLin.ResourcesManagement.Loading;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
  public class LockedMarketRequestPanelView : MonoBehaviour
  {
    [SerializeField]
    private Image bikePartImage;

    public void Setup(string bikePartBundleName, string bikePartImageName)
    {
      this.gameObject.SetActive(true);
      this.transform.SetAsLastSibling();
      SpriteLoader.LoadSprite(this.bikePartImage, bikePartBundleName, bikePartImageName, false, false);
    }
  }
}

using UnityEngine;
using UnityEngine.UI;

namespace Selrolor
{
    /// <summary>
    /// While enabled, the graphic's color goes back and forth between two colors (a card that wants attention).
    /// </summary>
    public class GenericAnimationColorChange : MonoBehaviour
    {
        [SerializeField] private Graphic graphic;
        [SerializeField] private Color colorFrom = Color.white;
        [SerializeField] private Color colorTo = Color.white;
        [SerializeField] private float period = 1f;

        private float time;

        private void OnEnable()
        {
            time = 0;
        }

        private void Update()
        {
            time += Time.unscaledDeltaTime;
            float phase = (time % period) / period;
            graphic.color = Color.Lerp(colorFrom, colorTo, phase < 0.5f ? phase * 2f : 2f - phase * 2f);
        }
    }
}

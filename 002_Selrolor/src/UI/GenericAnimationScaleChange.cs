using UnityEngine;

namespace Selrolor
{
    /// <summary>
    /// A short pulse of the object's scale (up to a peak and back), played again with Restart.
    /// </summary>
    public class GenericAnimationScaleChange : MonoBehaviour
    {
        [SerializeField] private float peakScale = 1.2f;
        [SerializeField] private float duration = 0.3f;

        private float time = -1f;

        public void Restart()
        {
            time = 0;
        }

        private void Update()
        {
            if (time < 0)
            {
                return;
            }
            time += Time.unscaledDeltaTime;
            float phase = Mathf.Clamp01(time / duration);
            float scale = 1f + (peakScale - 1f) * (phase < 0.5f ? phase * 2f : 2f - phase * 2f);
            transform.localScale = new Vector3(scale, scale, 1f);
            if (phase >= 1f)
            {
                time = -1f;
            }
        }
    }
}

/*
 * Shows a timed welcome panel during the first in-game tutorial: it hides itself at once when that
 * tutorial is off, turns on elementToEnable once gameplay scene preparation has started, then
 * hides itself after a set span of unscaled time or on Tapped.
 */
using UnityEngine;
using FenvaLin.Player;

namespace Selrolor.FenvaLin
{
    public class WelcomeScreen : MonoBehaviour
    {
        [SerializeField]
        GameObject elementToEnable;  //generally to active global overlay

        float timer = 0;
        [SerializeField]
        float time = 4f;

        void Awake()
        {
            if (!TutorialController.INGAME_TUTORIAL_I)
            {
                gameObject.SetActive(false);
            }
        }

        void Update()
        {
            if (elementToEnable.activeSelf)
            {
                // Frames lasting a second or more are ignored, so a long stall does not count
                // toward the display time.
                if (Time.unscaledDeltaTime < 1)
                {
                    timer += Time.unscaledDeltaTime;
                }
                // With the default time of 4, the panel closes on the first frame where the summed
                // time passes 4 seconds.
                if (timer > time)
                {
                    Tapped();
                }
            }
            if (!elementToEnable.activeSelf && GameplayController.Instance != null && GameplayController.Instance.ScenePreparationStarted)
            {
                elementToEnable.SetActive(true);
            }
        }

        public void Tapped()
        {
            gameObject.SetActive(false);
        }
    }
}

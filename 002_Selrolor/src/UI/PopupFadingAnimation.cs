/*
 * Popup that writes a message into a Text and starts two legacy Animation components, one for the
 * popup and one for its background.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.UI
{
    using UnityEngine.UI;

    public class PopupFadingAnimation : MonoBehaviour, IPopup
    {
        [SerializeField]
        private Text text;

        [SerializeField]
        private Animation popupAnimation;

        [SerializeField]
        private Animation popupBackgroundAnimation;

        public void Show(string _message)
        {
            text.text = _message;
            popupAnimation.Play();
            popupBackgroundAnimation.Play();
        }

        /// <summary>
        /// Logs the message as an error before displaying it through Show.
        /// </summary>
        public void ShowAndLogError(string _errorMessage)
        {
            Debug.LogError(_errorMessage);
            Show(_errorMessage);
        }
    }
}

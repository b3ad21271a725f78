/*
 * Asks the player to rate the app in two stages. Open shows the rate question with yes and no
 * buttons, and a first NotRate replaces the yes button with a feedback button and a thank-you
 * text. RateApp and NotRate both store 0 under the showRateApp preference and save it at once.
 */
using FenvaLin.Localization;
using TMPro;
using UnityEngine;

namespace FenvaLin.UI
{
    public class RateAppModalController : AbstractModalController
    {
        [SerializeField]
        private GameObject YesButtonContainer;

        [SerializeField]
        private GameObject FeedbackButtonContainer;

        [SerializeField]
        private GameObject NoButtonContainer;

        [SerializeField]
        private TextMeshProUGUI Title;

        [SerializeField]
        private TextMeshProUGUI Message;

        public override void Open(UnityEngine.Object param = null)
        {
            base.Open(param);

            this.Title.text = LocalizationManager.Instance.GetLocalizedString("ID_RATE");
            this.Message.text = LocalizationManager.Instance.GetLocalizedString("ID_RATE_QUESTION");
            this.YesButtonContainer.SetActive(true);
            this.NoButtonContainer.SetActive(true);
            // Resets the modal to the first stage every time it opens.
            this.FeedbackButtonContainer.SetActive(false);
        }

        public void RateApp()
        {
            Application.OpenURL(Globals.RATE_APP_LINK);
            PlayerPrefs.SetInt("showRateApp", (int)0);
            PlayerPrefs.Save();

            this.Close();
        }

        public void GiveFeedback()
        {
            // EscapeURL encodes spaces as plus signs, which mail clients read literally in a
            // mailto subject, so they are turned into %20.
            string subject = WWW.EscapeURL("FENVALIN2017 - My improvement feedbacks").Replace("+", "%20");
            Application.OpenURL("mailto:support@studio.example?subject=" + subject);

            this.Close();
        }

        public void NotRate()
        {
            PlayerPrefs.SetInt("showRateApp", (int)0);
            PlayerPrefs.Save();

            // A visible yes button marks the first stage; a second NotRate, after the swap, closes
            // the modal.
            if (this.YesButtonContainer.activeInHierarchy)
            {
                this.YesButtonContainer.SetActive(false);
                this.FeedbackButtonContainer.SetActive(true);
                this.Title.text = LocalizationManager.Instance.GetLocalizedString("ID_THANKS_FOR_SUPPORT");
                this.Message.text = LocalizationManager.Instance.GetLocalizedString("ID_GIVE_US_YOUR_FEEDBACK");
            }
            else
            {
                this.Close();
            }
        }
    }
}

/*
 * Base for components that show a localized string: the text is set once in Start, and again
 * whenever LocalizationManager raises OnLanguageChanged, through the ChangeText hook that
 * subclasses override.
 */
namespace FenvaLin.Localization
{
    using UnityEngine;

    public class LocalizedBase : MonoBehaviour
    {
        [Header("Localization")]
        [SerializeField]
        protected string stringKey = string.Empty;

        protected virtual void OnEnable()
        {
            Singleton<LocalizationManager>.Instance.OnLanguageChanged += this.UpdateText;
        }

        protected virtual void Start()
        {
            this.UpdateText();
        }

        protected virtual void OnDisable()
        {
            // The null check lets disabling proceed when no manager instance exists.
            if (Singleton<LocalizationManager>.Instance != null)
            {
                Singleton<LocalizationManager>.Instance.OnLanguageChanged -= this.UpdateText;
            }
        }

        protected virtual void ChangeText(string text) { }
        protected virtual void UpdateText()
        {
            this.ChangeText(Singleton<LocalizationManager>.Instance.GetLocalizedString(this.stringKey));
        }
    }
}

/*
 * Writes the translated string into a legacy UI Text label, and does nothing if no label is
 * assigned.
 */
namespace FenvaLin.Localization
{
    using UnityEngine;
    using UnityEngine.UI;

    public class LocalizedText : LocalizedBase
    {
        [Header("Translating Object")]
        [SerializeField]
        protected Text label;

        protected override void ChangeText(string text)
        {
            if (this.label)
            {
                this.label.text = text;
            }
        }
    }
}

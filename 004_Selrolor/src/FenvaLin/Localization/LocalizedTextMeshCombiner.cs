/*
 * Builds one label text from an ordered list of parts, translating the parts marked as
 * localization ids and appending the rest as written.
 */
namespace FenvaLin.Localization
{
    using System.Collections.Generic;
    using System.Text;

    using UnityEngine;
    using TMPro;

    public class LocalizedTextMeshCombiner : LocalizedBase
    {
        [SerializeField]
        protected List<LocalizedString> stringsToCombine;

        [Header("Translating Object")]
        [SerializeField]
        protected TextMeshProUGUI label;

        /// <summary>
        /// Overrides UpdateText itself, so the base stringKey and ChangeText are not used; parts
        /// ["ID_A" as id, " x2" as text] give the translation of ID_A followed by " x2".
        /// </summary>
        protected override void UpdateText()
        {
            if (this.label != null)
            {
                StringBuilder resultString = new StringBuilder();
                for (int i = 0; i < this.stringsToCombine.Count; i++)
                {
                    if (this.stringsToCombine[i].isLocalizationId) // if this is localization key from FE
                    {
                        resultString.Append(Singleton<LocalizationManager>.Instance.GetLocalizedString(this.stringsToCombine[i].StringKey));
                    } else
                    {
                        resultString.Append(this.stringsToCombine[i].StringKey); //else some string to combine with
                    }
                }

                this.label.text = resultString.ToString();
                label.rectTransform.anchorMax -= new Vector2(0.0001f, 0.0f); // a little hack for text to push GD to rebuild
            }
        }

        /// <summary>
        /// One part, either a localization key or literal text, as chosen by isLocalizationId.
        /// </summary>
        [System.Serializable]
        protected class LocalizedString
        {
            public string StringKey;
            public bool isLocalizationId;
        }
    }
}

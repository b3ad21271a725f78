/*
 * Sets the TextMeshProUGUI on the same object to the injected service's translation of the
 * serialized LocKey, once, in Start.
 */
using UnityEngine;
using TMPro;

using Zenject;

namespace Selrolor.Social.Clans
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class LocalizeMe : MonoBehaviour
    {
        [SerializeField]
        private LocKey locKey;

        [Inject]
        private ILocalizationService LocalizationService { get; set; }

        private void Start()
        {
            GetComponent<TextMeshProUGUI>().text = LocalizationService.GetTranslationByKey((int)locKey);
        }
    }
}

/*
 * Toggle built on a Button: each click flips IsOn, shows OnLabel or OffLabel in the TextMeshPro
 * label, and reports the new state through onSwitch. IsOn starts false, and the label text is not
 * written until the first Switch or SetLabels call.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.UI
{
    [RequireComponent(typeof(Button))]
    public class SwitchButton : MonoBehaviour
    {
        public Action<bool> onSwitch;

        public bool IsOn { get; private set; }

        [SerializeField]
        private string OnLabel = "On";

        [SerializeField]
        private string OffLabel = "Off";

        [SerializeField]
        private TextMeshProUGUI label;

        /// <summary>
        /// Adding on enable and removing on disable keeps a single Switch listener across repeated
        /// enable cycles.
        /// </summary>
        private void OnEnable()
        {
            GetComponent<Button>().onClick.AddListener(Switch);
        }

        private void OnDisable()
        {
            GetComponent<Button>().onClick.RemoveListener(Switch);
        }

        public void SetLabels(string _onLabel, string _offLabel)
        {
            OnLabel = _onLabel;
            OffLabel = _offLabel;
            label.text = IsOn ? OnLabel : OffLabel;
        }

        public void Switch()
        {
            IsOn = !IsOn;
            label.text = IsOn ? OnLabel : OffLabel;
            if (onSwitch != null)
            {
                onSwitch(IsOn);
            }
        }
    }
}

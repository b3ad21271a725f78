/*
 * Number picker driven by previous and next buttons over the range firstNumber to lastNumber,
 * stepping by increment. A click changes currentElement, wrapping around when loopEnabled is on
 * and stopping at the ends when it is off. UpdateElement then refreshes the text and the button
 * sprites and fires onElementChange. The sprite refresh is skipped entirely while looping.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Selrolor.UI
{
    public class TwoButtonsRangeCarousel : MonoBehaviour
    {
        [SerializeField]
        private Button previousElement;
        [SerializeField]
        private TextMeshProUGUI elementText;
        [SerializeField]
        private Button nextElement;
        [SerializeField]
        private bool loopEnabled;
        [SerializeField]
        private int firstNumber;
        [SerializeField]
        private int lastNumber = 1;
        [SerializeField]
        private int increment = 1;
        [SerializeField]
        private int currentElement;
        [SerializeField]
        private Sprite activeButton;
        [SerializeField]
        private Sprite unactiveButton;
        [SerializeField]
        private Image nextButtonImage;
        [SerializeField]
        private Image prevButtonImage;

        /// <summary>
        /// Fires with the new value after each button step and on each enable; assigning
        /// CurrentElement does not raise it.
        /// </summary>
        public Action<int> onElementChange;

        public int CurrentElement
        {
            get
            {
                return currentElement;
            }
            set
            {
                // Clamps into the limits and redraws the text and sprites without notifying
                // onElementChange.
                currentElement = Mathf.Clamp(value, firstNumber, lastNumber);
                elementText.text = currentElement.ToString();
                UpdateButtonsSprites();
            }
        }

        private void OnEnable()
        {
            // Removing before adding keeps exactly one listener per button however often OnEnable
            // runs.
            previousElement.onClick.RemoveListener(GoToPreviousElement);
            nextElement.onClick.RemoveListener(GoToNextElement);
            previousElement.onClick.AddListener(GoToPreviousElement);
            nextElement.onClick.AddListener(GoToNextElement);
            UpdateElement();
        }

        /// <summary>
        /// Only stores the new limits; currentElement is neither clamped nor redrawn until the next
        /// step or CurrentElement assignment.
        /// </summary>
        public void SetLimits(int _firstNumber, int _lastNumber, int _increment)
        {
            firstNumber = _firstNumber;
            lastNumber = _lastNumber;
            increment = _increment;
        }


        private void GoToNextElement()
        {
            currentElement += increment;
            if (loopEnabled)
            {
                // Wraps by modulo over the range size: first 1, last 5, increment 2 and current 5
                // give 7, then 1 + 6 % 5 = 2.
                currentElement = firstNumber + (currentElement - firstNumber) % (lastNumber - firstNumber + 1);
            }
            else
            {
                currentElement = Mathf.Min(currentElement, lastNumber);
            }
            UpdateElement();
        }

        private void GoToPreviousElement()
        {
            currentElement -= increment;
            if (loopEnabled)
            {
                // Adds the range size once: first 1, last 5, increment 2 and current 2 give 0,
                // then 0 + 5 = 5.
                if (currentElement < firstNumber)
                {
                    currentElement += (lastNumber - firstNumber + 1);
                }
            }
            else
            {
                currentElement = Mathf.Max(currentElement, firstNumber);
            }
            UpdateElement();
        }

        private void UpdateElement()
        {
            UpdateButtonsSprites();
            elementText.text = currentElement.ToString();
            if (onElementChange != null)
            {
                onElementChange(currentElement);
            }
        }

        /// <summary>
        /// Cached button states, starting as active, so a sprite is assigned only when a button
        /// crosses a limit.
        /// </summary>
        bool isPrevActive = true;
        bool isNextActive = true;
        public void UpdateButtonsSprites()
        {
            if (loopEnabled)
            {
                return;
            }
            if (currentElement >= lastNumber && isNextActive)
            {
                isNextActive = false;
                nextButtonImage.sprite = unactiveButton;
            }
            else if (currentElement < lastNumber && !isNextActive)
            {
                isNextActive = true;
                nextButtonImage.sprite = activeButton;
            }

            if (currentElement <= firstNumber && isPrevActive)
            {
                isPrevActive = false;
                prevButtonImage.sprite = unactiveButton;
            }
            else if (currentElement > firstNumber && !isPrevActive)
            {
                isPrevActive = true;
                prevButtonImage.sprite = activeButton;
            }
        }
    }
}

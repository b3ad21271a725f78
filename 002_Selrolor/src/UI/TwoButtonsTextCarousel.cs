/*
 * Generic carousel over an array of elements that shows the current element's ToString with
 * underscores turned into spaces. Init registers the button listeners and draws the first text. It
 * runs once, from whichever of OnEnable or SetElements first sees a non-empty array. Both buttons
 * wrap around at the ends.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Selrolor.UI
{
    public class TwoButtonsTextCarousel<TElement> : MonoBehaviour
    {
        [SerializeField]
        private Button previousElement;
        [SerializeField]
        private TextMeshProUGUI elementText;
        [SerializeField]
        private Button nextElement;
        [SerializeField]
        private int currentElement;
        [SerializeField]
        private TElement[] elements = new TElement[0];
        
        /// <summary>
        /// Guards Init so listeners are added only once; they are never removed, so they stay
        /// across disables.
        /// </summary>
        bool init = false;

        public TElement CurrentElement
        {
            get
            {
                return elements[currentElement];
            }
        }

        private void OnEnable()
        {
            if (init == false && elements != null
            && elements.Length > 0)
            {
                Init();
            }
        }

        /// <summary>
        /// _elements must not be null, since Length is read at once; an empty array is stored but
        /// leaves the displayed text as it was.
        /// </summary>
        public void SetElements(TElement[] _elements)
        {
            elements = _elements;
            if (elements.Length > 0
            && init == false)
            {
                Init();
            }
            else if (init && elements.Length > 0)
            {
                currentElement = Mathf.Clamp(currentElement, 0, elements.Length - 1);
                elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
            }

        }

        /// <summary>
        /// No range check: an index outside the array throws IndexOutOfRangeException after
        /// currentElement has already been set.
        /// </summary>
        public void SetCurrentElement(int _elementNumber)
        {
            currentElement = _elementNumber;
            elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
        }

        private void Init()
        {
            previousElement.onClick.AddListener(GoToPreviousElement);
            nextElement.onClick.AddListener(GoToNextElement);
            currentElement = Mathf.Clamp(currentElement, 0, elements.Length - 1);
            elementText.text = elements[currentElement].ToString();
            elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
            init = true;
        }

        private void GoToNextElement()
        {
            // With three elements, next from index 2 goes to 0, and previous from index 0 goes to
            // 2.
            if (currentElement < elements.Length - 1)
            {
                currentElement++;
            }
            else
            {
                currentElement = 0;
            }
            elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
        }

        private void GoToPreviousElement()
        {
            if (currentElement > 0)
            {
                currentElement--;
            }
            else
            {
                currentElement = elements.Length - 1;
            }
            elementText.text = SetTextWithRepacedUnderscore(elements[currentElement].ToString());
        }

        /// <summary>
        /// Turns a name such as "Very_Hard" into "Very Hard".
        /// </summary>
        private string SetTextWithRepacedUnderscore(string withUnderscore)
        {
            string temp = withUnderscore.Replace("_", " ");
            return temp;
        }
    }
}

/*
 * Moves a ScrollRect to a corner three frames after Start. With ToTheEnd set it uses normalized
 * (0,0), the bottom-left corner; otherwise it uses (1,1), the top-right corner.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.UI
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollAtTheBeginning : MonoBehaviour
    {
        [SerializeField]
        private bool ToTheEnd;

        private IEnumerator Start()
        {
            yield return null;
            yield return null;
            yield return null;
            var scrollRect = GetComponent<ScrollRect>();
            scrollRect.normalizedPosition = ToTheEnd ? Vector2.zero : Vector2.one;
        }
    }
}

/*
 * Sizes a GridLayoutGroup's cells once, one frame after Start, from the RectTransform width, then
 * raises an optional CanvasGroup to full alpha.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.UI
{
    [RequireComponent(typeof(GridLayoutGroup))]
    public class DynamicWidthOnGridLayoutElements : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private int columnCount;

        [Range(0f, 0.5f)]
        [SerializeField] private float spacingPercentage;

        [SerializeField, Range(0.2f, 1.8f)] private float heightRatio = 1f;

        private IEnumerator Start()
        {
            yield return null;
            var rect = GetComponent<RectTransform>();
            var grid = GetComponent<GridLayoutGroup>();
            var elementSize = rect.rect.width / columnCount;

            // Width 300, three columns, spacing 0.2 and heightRatio 1.5 give elementSize 100,
            // cells 80 by 120, and 20 units of spacing on both axes.
            grid.cellSize = new Vector2(1f, heightRatio) * elementSize * (1f - spacingPercentage);
            grid.spacing = Vector2.one * elementSize * spacingPercentage;

            grid.constraintCount = columnCount;

            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
            }

            yield return null;
        }
    }
}

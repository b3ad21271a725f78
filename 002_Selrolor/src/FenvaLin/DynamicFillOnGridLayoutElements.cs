/*
 * Sizes a GridLayoutGroup's cells and spacing from its own RectTransform each time the component
 * is enabled, then shows an optional CanvasGroup. OnEnable starts the Setup coroutine, which waits
 * one frame before reading the rect, so the sizes come from that later layout rather than from the
 * enable call itself.
 */
using System.Collections;
using Selrolor.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    [ExecuteInEditMode]
    [RequireComponent(typeof(GridLayoutGroup))]
    public class DynamicFillOnGridLayoutElements : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;

        [SerializeField] private int columnCount;

        [Range(0f, 0.5f)]
        [SerializeField] private float spacingPercentage;

        [SerializeField, Range(0.2f, 1.8f)] private float heightRatio = 1f;

        private void OnEnable()
        {
            StartCoroutine(Setup());
        }

        private IEnumerator Setup()
        {
            yield return null;
            var rect = GetComponent<RectTransform>();
            var grid = GetComponent<GridLayoutGroup>();
            var elementSize = rect.rect.width / columnCount;

            grid.cellSize = new Vector2(1f, heightRatio) * elementSize * (1f - spacingPercentage);
            // Overwrites the height just set with the rect height divided by columnCount, scaled
            // by the same factor: height 800, four columns and spacing 0.1 give 180.
            grid.cellSize = new Vector2(grid.cellSize.x, (rect.rect.height / columnCount) * (1f - spacingPercentage));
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

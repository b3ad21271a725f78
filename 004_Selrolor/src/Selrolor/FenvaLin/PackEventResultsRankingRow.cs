/*
 * Fills one row of the race results table with team name, rank and points, chooses between two
 * background colours, and shows the highlight when the row belongs to the player.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    public class PackEventResultsRankingRow : MonoBehaviour
    {
        [SerializeField]
        private Color color1, color2;

        [SerializeField]
        private Image background;

        [SerializeField]
        private Image highlight;

        [SerializeField]
        private TextMeshProUGUI name;
        
        [SerializeField]
        private TextMeshProUGUI rank;
        
        [SerializeField]
        private TextMeshProUGUI points;
        
        public void Setup(string teamName, int positionVaue, int pointsValue, bool colorFlag, bool highlightFlag)
        {
            // PackEventResultsScreen passes true on odd row indices, so the two colours alternate
            // down the table.
            background.color = colorFlag ? color1 : color2;
            highlight.gameObject.SetActive(highlightFlag);
            name.text = teamName;
            rank.text = positionVaue.ToString();
            points.text = pointsValue.ToString();
        }
    }
}

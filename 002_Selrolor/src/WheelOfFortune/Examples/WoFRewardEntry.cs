/*
 * Displays one reward entry: its name, its quantity with an x suffix and a randomly coloured
 * background, with fill and rotation set through SetWidthAndRotation.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.WheelOfFortune.Examples
{
    public class WoFRewardEntry : MonoBehaviour
    {
        [SerializeField] private Image Background;
        [SerializeField] private Text Name;
        [SerializeField] private Text Quantity;

        private WoFReward rewardData;
        private Color[] availableColors = new Color[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan };

        public void SetData(WoFReward _rewardData)
        {
            rewardData = _rewardData;

            // A null reward hides the entry instead of drawing it.
            if (rewardData != null)
            {
                gameObject.SetActive(true);
                Name.text = rewardData.Name;
                Quantity.text = rewardData.Quantity + "x";
                Background.color = GetRandomColor();
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        public void SetWidthAndRotation(float width, float rotation)
        {
            // Width is used as the Image fill amount, and rotation is negated on Z, so a positive
            // angle turns the entry clockwise.
            Background.fillAmount = width;
            transform.localRotation = Quaternion.Euler(0f, 0f, -rotation);
        }

        private Color GetRandomColor()
        {
            // The integer overload excludes the upper bound, so indices 0 to 4 match the five
            // colours.
            var randomIndex = Random.Range(0, 5);
            return availableColors[randomIndex];
        }
    }
}

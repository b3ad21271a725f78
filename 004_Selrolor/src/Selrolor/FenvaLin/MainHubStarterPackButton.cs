using System;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    /// <summary>
    /// The main hub's panel that offers the starter pack until its time runs out, and leads to the clans after.
    /// </summary>
    public class MainHubStarterPackButton : MonoBehaviour
    {
        [SerializeField]
        private GameObject starterPackPanel;
        [SerializeField]
        private GameObject clansPanel;
        [SerializeField]
        private Text timerLabel;

        private long offerEndTicks = -1;

        private void Update()
        {
            if (offerEndTicks < 0)
            {
                return;
            }

            TimeSpan span = new TimeSpan(offerEndTicks - ServerTime.Now.Ticks);
            if (span > TimeSpan.Zero)
            {
                timerLabel.text = Helpers.GetTimeLeftString(span);
            }
            else
            {
                SetupMainScreensPanelForClans();
            }
        }

        public void SetupMainScreensPanelForStarterPack(long endTicks)
        {
            offerEndTicks = endTicks;
            starterPackPanel.SetActive(true);
            clansPanel.SetActive(false);
        }

        public void SetupMainScreensPanelForClans()
        {
            offerEndTicks = -1;
            starterPackPanel.SetActive(false);
            clansPanel.SetActive(true);
        }
    }
}

/*
 * Forwards a press on the leader badge to the energy screen to start leader selection. The release
 * handler is empty, because Update on that screen ends the selection itself.
 */
using UnityEngine;

namespace Selrolor.FenvaLin
{
    public class LeaderBadge : MonoBehaviour
    {
        [SerializeField] private EnergyFillController controller;
        public void OnPointerDown()
        {
            controller.SetLeaderIsBeingSelected();
            
        }

        public void OnPointerUp()
        {
            
        }
    }
}

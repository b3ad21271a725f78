using UnityEngine;
using TMPro;


namespace Selrolor.FenvaLin
{
    /// <summary>
    /// Fills a modal's two labels with a club name and a member count through Setup. OnConfirmClick
    /// simply closes it.
    /// </summary>
    public class KickedOutOfClanModal : AbstractModalController
    {

        [SerializeField]
        private TextMeshProUGUI _clubName;
        [SerializeField]
        private TextMeshProUGUI _clanMembersCount;


        


        public void Setup(string clubName, int clanMembersCount)
        {
            _clubName.text = clubName;
            _clanMembersCount.text = clanMembersCount.ToString();
        }

        //   --------- Callback -----------

        public void OnConfirmClick()
        {
            Close();
        }
    }
}

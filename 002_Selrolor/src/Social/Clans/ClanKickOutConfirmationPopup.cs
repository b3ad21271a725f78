using UnityEngine;
using TMPro;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Asks the clan owner to confirm kicking out a member (its buttons are wired by whoever opens it).
    /// </summary>
    public class ClanKickOutConfirmationPopup : MonoBehaviour
    {
        [SerializeField]
        private TextMeshProUGUI memberLabel;

        public void Setup(ClanMemberInfo member)
        {
            memberLabel.text = member.MemberID;
            gameObject.SetActive(true);
        }

        public void Close()
        {
            gameObject.SetActive(false);
        }
    }
}

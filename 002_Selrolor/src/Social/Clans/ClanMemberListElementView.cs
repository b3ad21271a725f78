using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// A member in the clan's member list, with the button to kick the member out (off once the member is on the
    /// list of those the player kicked out).
    /// </summary>
    public class ClanMemberListElementView : MonoBehaviour
    {
        public static Action<Action<List<string>>> GetListOfKickedOut;

        [SerializeField]
        private Button kickOutButton;

        private ClanMemberInfo member;
        private Action<ClanMemberInfo, Action<bool>> onKickOutRequested;

        public void Setup(ClanMemberInfo _member, Action<ClanMemberInfo, Action<bool>> _onKickOutRequested)
        {
            member = _member;
            onKickOutRequested = _onKickOutRequested;

            kickOutButton.interactable = true;
            if (GetListOfKickedOut != null)
            {
                GetListOfKickedOut(kicked => kickOutButton.interactable = kicked == null || !kicked.Contains(member.MemberID));
            }

            kickOutButton.onClick.RemoveAllListeners();
            kickOutButton.onClick.AddListener(OnKickOutPressed);
        }

        private void OnKickOutPressed()
        {
            onKickOutRequested(member, kicked =>
            {
                if (kicked)
                {
                    kickOutButton.interactable = false;
                }
            });
        }
    }
}

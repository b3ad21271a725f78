using System;
using System.Collections.Generic;

using UnityEngine;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// The clan's member list: an element per member, each able to ask for its member to be kicked out.
    /// </summary>
    public class ClanMemberListController : MonoBehaviour
    {
        [SerializeField]
        private ClanMemberListElementView elementPrefab;

        [SerializeField]
        private Transform content;

        private string clanID;

        public void SetData(string _clanID, List<ClanMemberInfo> _members, Action<ClanMemberInfo, Action<bool>> onKickOutRequested)
        {
            clanID = _clanID;

            for (int i = content.childCount - 1; i >= 0; i--)
            {
                Destroy(content.GetChild(i).gameObject);
            }

            foreach (ClanMemberInfo member in _members)
            {
                ClanMemberListElementView element = Instantiate(elementPrefab, content);
                element.Setup(member, onKickOutRequested);
            }
        }
    }
}

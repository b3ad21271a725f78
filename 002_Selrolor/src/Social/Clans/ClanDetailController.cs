using System;
using System.Collections.Generic;

using UnityEngine;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// The clan detail view's hooks into the game: joining a clan, kicking out a member, the clans that banned the player.
    /// </summary>
    public class ClanDetailController : MonoBehaviour
    {
        public static Action OnJoinedNewClan;
        public static Action<string> AddPlayersIdToKickedList;
        public static Action<Action<List<string>>> GetListOfBannedClansFromPlayerProfile;
    }
}

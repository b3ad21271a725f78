using System;
using System.Collections;
using System.Collections.Generic;

using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;
using Selrolor.Resources;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// Reads clans from the Belvinia backend for the clan views: a clan with its members, and the members' profiles
    /// (which hold the clan data the game keeps per member: goals, market requests and donations, kicked-out lists).
    /// </summary>
    public class BelviniaCoroutineHandler : MonobehaviourSingleton<BelviniaCoroutineHandler>
    {
        /// <summary>
        /// Gets the clan and fills membersProfiles with its members' profiles (profileProperties: the properties the
        /// caller reads from them). Answers (null, false) when the clan or a member could not be read.
        /// </summary>
        public IEnumerator GetClanInfo(string clanId, Action<ClanInfo, bool> callback, List<Profile> membersProfiles, List<string> profileProperties, ResourcesInitializer resourcesInitializer)
        {
            var clanRequest = Registry.ClanRequestFactory.PrepareGetClanRequest(clanId);
            yield return clanRequest.Send();

            if (!clanRequest.IsSuccessful || clanRequest.Result == null)
            {
                callback(null, false);
                yield break;
            }

            Clan clan = clanRequest.Result;
            var clanInfo = new ClanInfo
            {
                ClanID = clan.Id,
                Info = new ClanDescription { ClanName = clan.Name },
                Members = ToMembers(clan)
            };

            bool successful = true;
            yield return GetProfiles(clan.Members, membersProfiles, result => successful = result);

            callback(successful ? clanInfo : null, successful);
        }

        /// <summary>
        /// Gets the clan's members, and fills membersProfiles with their profiles.
        /// </summary>
        public IEnumerator GetClanMembers(string clanId, Action<List<ClanMemberInfo>, bool> callback, List<Profile> membersProfiles, List<string> profileProperties)
        {
            var clanRequest = Registry.ClanRequestFactory.PrepareGetClanRequest(clanId);
            yield return clanRequest.Send();

            if (!clanRequest.IsSuccessful || clanRequest.Result == null)
            {
                callback(null, false);
                yield break;
            }

            bool successful = true;
            yield return GetProfiles(clanRequest.Result.Members, membersProfiles, result => successful = result);

            callback(successful ? ToMembers(clanRequest.Result) : null, successful);
        }

        private IEnumerator GetProfiles(IList<string> profileIds, List<Profile> profiles, Action<bool> onFinished)
        {
            if (profileIds != null)
            {
                foreach (string profileId in profileIds)
                {
                    var profileRequest = Registry.ProfileRequestFactory.PrepareGetProfileRequest(profileId);
                    yield return profileRequest.Send();

                    if (!profileRequest.IsSuccessful)
                    {
                        onFinished(false);
                        yield break;
                    }

                    profiles.Add(profileRequest.Result);
                }
            }

            onFinished(true);
        }

        private static List<ClanMemberInfo> ToMembers(Clan clan)
        {
            var members = new List<ClanMemberInfo>();
            if (clan.Members != null)
            {
                foreach (string memberId in clan.Members)
                {
                    members.Add(new ClanMemberInfo { ClanID = clan.Id, MemberID = memberId });
                }
            }
            return members;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;

/// <summary>
/// Profile requests of the current account, on the Belvinia SDK's profile request factory.
/// </summary>
public class BelviniaProfileRequests
{
    private const string PROFILE_TEMPLATE_LABEL = "FENVALIN_PROFILE_TEMPLATE";
    private const string UNIQUE_TEAM_NAME_PROPERTY = "UniqueTeamName";

    /// <summary>
    /// Gets the profile of the logged in account; null when the account has no profile or more than one.
    /// </summary>
    public IEnumerator GetProfileCoroutine(Action<Profile> onSuccess, Action<Exception> onFail)
    {
        var request = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(Registry.SessionProvider.Session.AccountId);
        yield return request.Send();

        if (request.IsSuccessful)
        {
            onSuccess(request.Result != null && request.Result.Count == 1 ? request.Result[0] : null);
        }
        else
        {
            onFail(request.Error);
        }
    }

    /// <summary>
    /// Creates the profile of the logged in account from the game's profile template.
    /// </summary>
    public IEnumerator CreateProfileCoroutine(Action<Profile> onSuccess, Action<Exception> onFail)
    {
        var request = Registry.ProfileRequestFactory.PrepareCreateProfileRequest(new Profile { TemplateLabel = PROFILE_TEMPLATE_LABEL });
        yield return request.Send();

        if (request.IsSuccessful)
        {
            onSuccess(request.Result);
        }
        else
        {
            onFail(request.Error);
        }
    }

    /// <summary>
    /// A team name is unique when no profile has it as its unique team name yet.
    /// </summary>
    public IEnumerator CheckTeamNameCoroutine(string teamName, Action<bool> onSuccess, Action<Exception> onFail)
    {
        var criteria = new ProfileCriteria();
        criteria.SetPropertyFilter(UNIQUE_TEAM_NAME_PROPERTY, teamName);

        var request = Registry.ProfileRequestFactory.PrepareCountProfilesRequest(criteria);
        yield return request.Send();

        if (request.IsSuccessful)
        {
            onSuccess(request.Result == 0);
        }
        else
        {
            onFail(request.Error);
        }
    }

    public IEnumerator UpdateProfileCoroutine(Profile profile, Action onSuccess, Action<Exception> onFail)
    {
        var request = Registry.ProfileRequestFactory.PrepareUpdateProfileRequest(profile.Id, profile);
        yield return request.Send();

        if (request.IsSuccessful)
        {
            onSuccess();
        }
        else
        {
            onFail(request.Error);
        }
    }

    public static void GetProfiles(ProfileCriteria criteria, Action<List<Profile>> onSuccess, Action<Exception> onFail)
    {
        Coroutiner.StartCoroutine(GetProfilesCoroutine(criteria, onSuccess, onFail));
    }

    private static IEnumerator GetProfilesCoroutine(ProfileCriteria criteria, Action<List<Profile>> onSuccess, Action<Exception> onFail)
    {
        var request = Registry.ProfileRequestFactory.PrepareGetProfilesRequest(criteria);
        yield return request.Send();

        if (request.IsSuccessful)
        {
            if (onSuccess != null)
            {
                onSuccess(request.Result.ToList());
            }
        }
        else if (onFail != null)
        {
            onFail(request.Error);
        }
    }
}

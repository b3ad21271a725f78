using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;

/// <summary>
/// Relations keeping a player's data (cyclists' statistics, morale, bikes, trainings) in the properties of one element.
/// </summary>
public static class BelviniaRelationRequests
{
    public static void GetRelationElements(string relationId, Action<List<Relation>> onSuccess, Action<Exception> onFail, Criteria criteria = null)
    {
        Coroutiner.StartCoroutine(GetRelationElementsCoroutine(relationId, onSuccess, onFail, criteria));
    }

    /// <summary>
    /// Creates a relation of the given type for the profile, with one element, and answers that element.
    /// The platform makes the relation the session's; profileId only names whose it is.
    /// </summary>
    public static void CreateRelation(string profileId, string elementId, string relationType, Action<Relation> onSuccess, Action<Exception> onFail, IDictionary<string, object> properties = null)
    {
        var relation = new RelationCreation
        {
            RelationType = relationType,
            ElementId = elementId,
            Properties = properties ?? new Dictionary<string, object>()
        };

        Coroutiner.StartCoroutine(SendCoroutine(Registry.RelationRequestFactory.PrepareCreateRelationRequest(relation), onSuccess, onFail));
    }

    public static void UpdateRelationElement(string relationId, string elementId, Dictionary<string, object> properties, Action<bool> onSuccess, Action<Exception> onFail = null)
    {
        var update = new RelationUpdate { Properties = properties };

        Coroutiner.StartCoroutine(SendCoroutine(Registry.RelationRequestFactory.PrepareUpdateRelationElementRequest(relationId, elementId, update),
            (bool? result) =>
            {
                if (onSuccess != null)
                {
                    onSuccess(result == true);
                }
            }, onFail));
    }

    private static IEnumerator GetRelationElementsCoroutine(string relationId, Action<List<Relation>> onSuccess, Action<Exception> onFail, Criteria criteria)
    {
        var request = Registry.RelationRequestFactory.PrepareGetRelationRequest(relationId, criteria ?? new Criteria());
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

    // Sends the request and hands on its result or its error; the other Belvinia*Requests helpers send through it too
    internal static IEnumerator SendCoroutine<T>(IRequest<T> request, Action<T> onSuccess, Action<Exception> onFail)
    {
        yield return request.Send();

        if (request.IsSuccessful)
        {
            if (onSuccess != null)
            {
                onSuccess(request.Result);
            }
        }
        else if (onFail != null)
        {
            onFail(request.Error);
        }
    }
}

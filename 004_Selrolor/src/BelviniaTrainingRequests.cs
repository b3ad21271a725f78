using System;
using System.Collections;
using System.Collections.Generic;
using Selrolor.Belvinia;
using Selrolor.Belvinia.Entities;
using Selrolor.Belvinia.Services;

/// <summary>
/// Training requests: the trainable items and the settings they need (resources), and the items' upgrades
/// of the player's profile (training runs).
/// </summary>
public class BelviniaTrainingRequests
{
    private static readonly EntityField LabelField = new EntityField("label");

    /// <summary>
    /// Loads the items whose label contains itemNamePrefix (or is exactly it, when labelContains is false).
    /// </summary>
    public IEnumerator LoadStaticDataCoroutine(string itemNamePrefix, Action<IList<Item>> onSuccess, Action<Exception> onFail, bool labelContains)
    {
        yield return BelviniaRelationRequests.SendCoroutine(Registry.ItemResourceRequestFactory.PrepareGetResourcesRequest(LabelCriteria(itemNamePrefix, labelContains)), onSuccess, onFail);
    }

    /// <summary>
    /// Loads the settings whose label contains settingName.
    /// </summary>
    public IEnumerator GetSettingsCoroutine(string settingName, Action<IList<Setting>> onSuccess, Action<Exception> onFail)
    {
        yield return BelviniaRelationRequests.SendCoroutine(Registry.SettingResourceRequestFactory.PrepareGetResourcesRequest(LabelCriteria(settingName, true)), onSuccess, onFail);
    }

    public IEnumerator StartTrainingCoroutine(Item targetItem, Action<ItemUpgrade> onSuccess, Action<Exception> onFail)
    {
        yield return BelviniaRelationRequests.SendCoroutine(Registry.ItemUpgradeRequestFactory.PrepareStartUpgradeRequest(ProfileId, targetItem.Label), onSuccess, onFail);
    }

    public IEnumerator FinishTrainingCoroutine(ItemUpgrade upgradedItem, Action<ItemUpgradeTransaction> onSuccess, Action<Exception> onFail)
    {
        yield return BelviniaRelationRequests.SendCoroutine(Registry.ItemUpgradeRequestFactory.PrepareFinishUpgradeRequest(ProfileId, upgradedItem.Id, null), onSuccess, onFail);
    }

    public IEnumerator SpeedUpTrainingCoroutine(ItemUpgrade upgradedItem, Price speedupFee, Action<ItemUpgradeTransaction> onSuccess, Action<Exception> onFail)
    {
        yield return BelviniaRelationRequests.SendCoroutine(Registry.ItemUpgradeRequestFactory.PrepareFinishUpgradeRequest(ProfileId, upgradedItem.Id, speedupFee), onSuccess, onFail);
    }

    public IEnumerator GetRunningTrainingsCoroutine(Action<IList<ItemUpgrade>> onSuccess, Action<Exception> onFail)
    {
        yield return BelviniaRelationRequests.SendCoroutine(Registry.ItemUpgradeRequestFactory.PrepareGetUpgradesRequest(ProfileId), onSuccess, onFail);
    }

    private static string ProfileId
    {
        get { return FenvaLin.Player.PlayerProfile.Instance.GetProfile().Id; }
    }

    private static Criteria LabelCriteria(string label, bool labelContains)
    {
        var criteria = new Criteria();
        criteria.SetFieldFilter(LabelField, label, labelContains ? "contains" : null);
        return criteria;
    }
}

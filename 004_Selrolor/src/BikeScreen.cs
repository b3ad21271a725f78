using System;
using System.Collections.Generic;
using Selrolor.FenvaLin;
using UnityEngine;

public class BikeScreen : AbstractScreen
{
    public delegate BikeData GetSelectedCyclistBikeData();
    public delegate int GetSelectedCyclistDataId();
    public delegate int GetSelectedUpgradeSlotIndex();
    
    [SerializeField] private CanvasGroup bikeUpgradesCanvasGroup;
    [SerializeField] private CanvasGroup bikeCanvasGroup;
    [SerializeField] private GameObject waitingForServerParent;

    public Selrolor.FenvaLin.BikeUpgradesManagementController bikeUpgradesManagementController ;
    public BikeManagementController bikeManagementController;

    BikePartUpgradeModalController _BikePartUpgradeModal = null;
    /// <summary>
    /// Lazily looks up the modal by name through ModalManager; while ModalManager.Instance is null
    /// the getter returns null and retries on the next access.
    /// </summary>
    public BikePartUpgradeModalController BikePartUpgradeModal
    {
        get
        {
            if (_BikePartUpgradeModal == null && ModalManager.Instance != null)
            {
                _BikePartUpgradeModal = ModalManager.Instance.GetModal<BikePartUpgradeModalController>("BikePartUpgradeModal");
            }
            return _BikePartUpgradeModal;
        }
    }

    private enum BikeScreenSubScreen
    {
        UPGRADES,
        BIKE,
        NONE
    }

    /// <summary>
    /// Read by CustomPrevScreen to decide whether Back leaves the screen or only returns to the
    /// upgrades view.
    /// </summary>
    BikeScreenSubScreen currentSubScreen = BikeScreenSubScreen.UPGRADES;

    /// <summary>
    /// Stays -1 until CyclistBikeSelected accepts a cyclist, and is only changed there.
    /// </summary>
    int selectedBikeCyclistId = -1;
    BikeData selectedCyclistBikeData;

    /// <summary>
    /// Cache key for selectedCyclistBikeData; -1 means nothing has been fetched yet.
    /// </summary>
    int fetchedBikeDataForCyclistId = -1;

    /// <summary>
    /// The first upgrades view is shown here rather than in TransitionIn, which skips it while
    /// firstEntry is still true.
    /// </summary>
    private void LateUpdate()
    {
        if (firstEntry == true)
        {
            ShowUpgradesScreen();
            firstEntry = false;
        }
    }

    public override void startLoad(Action callback)
    {
        gameObject.SetActive(true);
        // Called synchronously right after activation, so callers get control back before this
        // method returns.
        callback.Invoke();
    }

    public override void TransitionIn()
    {
        if (firstEntry == false)
        {
            ShowUpgradesScreen();
        }

        base.TransitionIn();

        // Controllers are reset on every entry and given this screen's methods as callbacks for
        // choosing an upgrade and reading the selected bike and cyclist.
        bikeUpgradesManagementController.Reset();
        bikeManagementController.Reset(UpgradeSelected, GetSelectedCyclistBike, GetSelectedBikeCyclistId);
        bikeManagementController.BikeScreen = this;
    }
    public override void endTransitionOut()
    {
        base.endTransitionOut();
    }
    public override void TransitionOut(UIManager.IInteractiveElement nextScreen = null, List<Action> callbacks = null)
    {
        // NONE hides both canvas groups and the back button before the base transition runs.
        ShowCorrectSubScreen(BikeScreenSubScreen.NONE);
        base.TransitionOut(nextScreen, callbacks);
    }

    public override AbstractScreen CustomPrevScreen()
    {
        // Back from the bike view only switches to the upgrades view; returning this keeps the
        // screen open.
        if (currentSubScreen == BikeScreenSubScreen.BIKE)
        {
            ShowUpgradesScreen();
            return this;
        }
        return base.CustomPrevScreen();
    }

    public void CyclistBikeSelected(int cyclistId)
    {
        List<BikeUpgradeData> upgrades = BikeManager.Instance.GetOngoingUpgrades();
        int upgradeSlotsCount = Singleton<FenvaLin.Player.PlayerInventory>.Instance.GetLastUnlockedBikeUpgradeSlotIndex() + 1;
        int mechanicSlotsCount = BikeManager.Instance.GetBikeSlotsStaticData().Count;
        // Slot count is last unlocked index plus one: an index of 1 gives 2 slots, so with 2
        // ongoing upgrades 3 > 2 and the full-slots modal opens instead of the bike view.
        if (upgrades.Count + 1 > upgradeSlotsCount)
        {
            // Confirm and close both just dismiss the modal, leaving the selection unchanged.
            BikePartUpgradeModal.confirmCallback = () =>
            {
                BikePartUpgradeModal.Close(null);
            };

            BikePartUpgradeModal.closeCallback = () =>
            {
                BikePartUpgradeModal.Close(null);
            };

            BikePartUpgradeModal.CheckUpgradesSlotsState();
            BikePartUpgradeModal.Open(null);
        }
        else
        {
            selectedBikeCyclistId = cyclistId;
            ShowBikeScreen();
        }

    }

    public void UpgradeSelected( FenvaLin.ResourcesManagement.BikePartItem part, System.Action callback)
    {
        // The view switches back and the overlay appears before the request; the completion lambda
        // runs the caller's callback, then hides the overlay and refreshes the upgrade list.
        ShowUpgradesScreen();

        ShowWaitingForServerOverlay();
        BikeManager.Instance.UpgradeBikeForCyclist(BikeManager.GetCyclistItemLabelFromCyclistId(this.selectedBikeCyclistId), part, () =>
        {
            callback?.Invoke();
            ShowWaitingForServerOverlay(false);

            bikeUpgradesManagementController.Refresh();
        });
    }

    public void Refresh()
    {
        bikeManagementController.Refresh();
        bikeUpgradesManagementController.Refresh();
    }


    private void ShowUpgradesScreen()
    {
        ShowCorrectSubScreen(BikeScreenSubScreen.UPGRADES);
        bikeUpgradesManagementController.Refresh();
    }

    private void ShowBikeScreen()
    {
        ShowCorrectSubScreen(BikeScreenSubScreen.BIKE );
        bikeManagementController.Reset(UpgradeSelected, GetSelectedCyclistBike, GetSelectedBikeCyclistId);
        bikeManagementController.BikeScreen = this;
    }

    void ShowCorrectSubScreen(BikeScreenSubScreen subScreen)
    {
        // Alpha and active state are set together so a hidden group is also inactive; only the
        // group matching subScreen ends up visible.
        bikeUpgradesCanvasGroup.alpha = subScreen == BikeScreenSubScreen.UPGRADES ? 1 : 0;
        bikeUpgradesCanvasGroup.gameObject.SetActive(bikeUpgradesCanvasGroup.alpha > 0);

        bikeCanvasGroup.alpha = subScreen == BikeScreenSubScreen.BIKE ? 1 : 0;
        bikeCanvasGroup.gameObject.SetActive(bikeCanvasGroup.alpha > 0);

        // The back button appears only in the bike view, the one case CustomPrevScreen handles
        // itself.
        if (subScreen == BikeScreenSubScreen.BIKE)
        {
            (ScreenManager.Instance as FENVALINScreenManager).topUI.ShowBackButton();
        }
        else
        {
            (ScreenManager.Instance as FENVALINScreenManager).topUI.HideBackButton();
        }

        currentSubScreen = subScreen;
    }

    public int GetSelectedBikeCyclistId()
    {
        return this.selectedBikeCyclistId;
    }

    public BikeData GetSelectedCyclistBike()
    {
        // Re-fetches when nothing is cached or the selected cyclist changed; with
        // selectedBikeCyclistId -1 the key becomes -1, so every later call fetches again.
        if (fetchedBikeDataForCyclistId < 0 || selectedBikeCyclistId != fetchedBikeDataForCyclistId)
        {
            selectedCyclistBikeData = BikeManager.Instance.GetCurrentBikeForCyclist(this.selectedBikeCyclistId);
            fetchedBikeDataForCyclistId = selectedBikeCyclistId;
        }
        return selectedCyclistBikeData;
    }

    bool firstEntry = true;

    public void ShowWaitingForServerOverlay(bool show = true)
    {
        waitingForServerParent.SetActive(show);
    }

    public bool WaitingForServerVisible()
    {
        // Uses activeSelf, so it reports the overlay's own flag even if a parent is inactive.
        return waitingForServerParent.activeSelf;
    }


    public void ShowMechanicSlotsWorkingData(bool show = true)
    {
        // Passes the flag straight to the upgrades controller; this screen keeps no state for it.
        bikeUpgradesManagementController.ShowMechanicSlotsWorkingData(show);
    }
}

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.SceneManagement;

namespace Selrolor.Social.Clans
{
    /// <summary>
    /// The clan views' state: which view is open (each an additive scene "Clan" + view, loaded by whoever listens to
    /// OnLoadingNewView), the player's and the clan's ids as last read, the open popup, and the clan events the game
    /// listens to.
    /// </summary>
    public static class ClanSystem
    {
        private const string CLUB_OWNER_KEY = "ClubOwner";

        public static string myID;
        public static string myClansID;
        public static bool clanOwner;
        public static bool refreshClanCachedData;

        public static bool PopupOpened;
        public static Action CloseAdditionalPopup;

        public static Action OnLostClanOwnership;
        public static Action OnClearMarketData;

        public static event Action<string, Action> OnLoadingNewView;

        private static readonly List<ClanView> openedViews = new List<ClanView>();

        public static ClanView CurrentView
        {
            get { return openedViews.Count > 0 ? openedViews[openedViews.Count - 1] : ClanView.MAIN; }
        }

        /// <summary>
        /// The clan the detail view shows.
        /// </summary>
        public static string DetailClanID { get; private set; }

        public static void LoadView(ClanView view)
        {
            LoadClanView(view, false, null);
        }

        /// <summary>
        /// Opens a view: over the current one (closed with CloseView), or in place of all open views.
        /// </summary>
        public static void LoadClanView(ClanView view, bool overCurrentView, string clanID)
        {
            if (!overCurrentView)
            {
                for (int i = openedViews.Count - 1; i >= 0; i--)
                {
                    SceneManager.UnloadSceneAsync(SceneName(openedViews[i]));
                }
                openedViews.Clear();
            }

            DetailClanID = clanID;
            openedViews.Add(view);

            if (OnLoadingNewView != null)
            {
                OnLoadingNewView(SceneName(view), null);
            }
        }

        public static bool IsViewFirstLevel(ClanView view)
        {
            return view == ClanView.MAIN || view == ClanView.SEARCH || view == ClanView.BUDGET;
        }

        public static void CloseView(ClanView view)
        {
            if (openedViews.Remove(view))
            {
                SceneManager.UnloadSceneAsync(SceneName(view));
            }
        }

        /// <summary>
        /// Closes the open views: the current view's scene is unloaded by the caller, those under it here.
        /// </summary>
        public static void ClearCurrentView()
        {
            for (int i = openedViews.Count - 2; i >= 0; i--)
            {
                SceneManager.UnloadSceneAsync(SceneName(openedViews[i]));
            }
            openedViews.Clear();
            PopupOpened = false;
            CloseAdditionalPopup = null;
        }

        /// <summary>
        /// Reads whether the player owns the clan, as kept on this device when the club was created or handed over.
        /// </summary>
        public static void ReadClubOwnershipStatus()
        {
            clanOwner = PlayerPrefs.GetInt(CLUB_OWNER_KEY, 0) == 1;
        }

        private static string SceneName(ClanView view)
        {
            return "Clan" + view;
        }
    }
}

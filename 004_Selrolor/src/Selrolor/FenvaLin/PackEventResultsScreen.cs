/*
 * Fills the last-race results overlay for the current pack event. It sets the event's packs view
 * and score, its name, and its logo or a fallback icon, and it adds one ranking row per team. The
 * packs view is created once in Awake, so Awake must run before Setup. Setup reads
 * CurrentPackEventData directly and logs an error without drawing anything when that data or its
 * static data is missing.
 */
using Selrolor.Services.Dto;
using Selrolor.Utils;
using FenvaLin.ResourcesManagement.Loading;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Selrolor.FenvaLin
{
    public class PackEventResultsScreen : MonoBehaviour
    {
        [SerializeField]
        private GameObject packsViewPrefab, rankingRowPrefab;
        
        [SerializeField]
        private Transform packsViewInstantiationParent, rankingRowsInstantiationParent;

        [SerializeField]
        private TextMeshProUGUI eventNameLabel;

        [SerializeField]
        private Image logo;

        [SerializeField]
        private Image iconInsteadOfLogo;
        
        private PackEventPacksView packView;

        private void Awake()
        {
            // Created once per component. Setup reuses this instance and only refreshes it.
            GameObject o = Instantiate(packsViewPrefab, packsViewInstantiationParent);
            packView = o.GetComponent<PackEventPacksView>();
        }
        
        public void Setup()
        {
            PackEventData data = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData;
            if (data != null && data.StaticData != null)
            {
                packView.Setup(data.StaticData, data.CurrentScore);
                eventNameLabel.text = data.StaticData.EventNameLocalized;
                // When LogoName equals "0", the icon is shown in place of the logo; otherwise the
                // logo sprite is loaded from logos-default-gfx.
                if (data.StaticData.LogoName.Equals("0"))
                {
                    logo.gameObject.SetActive(false);
                    iconInsteadOfLogo.gameObject.SetActive(true);
                }
                else
                {
                    logo.gameObject.SetActive(true);
                    SpriteLoader.LoadSprite(logo, "logos-default-gfx", data.StaticData.LogoName);
                    iconInsteadOfLogo.gameObject.SetActive(false);
                }

                var teams = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeams;
                var teamPlacements = GameDataManager.Instance.MultiplayerStateData.CurrentPackEventData.LastRaceTeamsPositions;
                if (teams != null && teams.Count > 0
                                  && teamPlacements != null && teamPlacements.Count > 0)
                {
                    // Teams and placements are paired by index, stopping at the shorter list.
                    // Points come from the static data's rank table, and each row is added under
                    // the parent without removing rows already there.
                    for (int i = 0; i < teams.Count && i < teamPlacements.Count; i++)
                    {
                        int p = data.StaticData.GetPointsForRank(teamPlacements[i]);
                        GameObject o = Instantiate(rankingRowPrefab, rankingRowsInstantiationParent);
                        o.GetComponent<PackEventResultsRankingRow>().Setup(
                            teams[i], teamPlacements[i], p, i % 2 == 1,
                            teams[i].Equals(GameDataManager.Instance.PlayerStateData.PlayerDefinedTeamName));                        
                    }
                }
                else
                {
                    Debug.LogError("PackEventResultsScreen::Setup - lists with results are empty!");
                }

                Vector3 v = rankingRowsInstantiationParent.position;
                rankingRowsInstantiationParent.position = new Vector3(v.x, -5000, v.z);
            }
            else
            {
                if (data == null)
                {
                    Debug.LogError("PackEventResultsScreen::Setup - packEventData is null!");
                }
                else if (data.StaticData == null)
                {
                    Debug.LogError("PackEventResultsScreen::Setup - packEventData.StaticData is null!");
                }
            }
        }
    }
}

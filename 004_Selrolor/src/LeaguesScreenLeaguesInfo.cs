/*
 * Lists every league in LeagueInfoList in reverse order, reusing a pool of LeagueInfoUI rows. Each
 * row receives the league, the player's current league MinRating (or -1), the player's points and
 * two flags. One flag marks the next league to reach; the other marks the league the player would
 * be assigned next season. Both flags are decided by comparing MinRating values.
 */
using UnityEngine;
using Selrolor.Belvinia.Entities;
using System.Collections.Generic;
using TMPro;
using FenvaLin.Localization;
using DG.Tweening;

public class LeaguesScreenLeaguesInfo : MonoBehaviour
{
    [SerializeField] private GameObject leagueInfoPrefab;
    [SerializeField] private GameObject leagueInfoParent;
    [SerializeField] private TextMeshProUGUI titleLabel;

    /// <summary>
    /// Pooled UI rows; row k shows league entry Count - 1 - k.
    /// </summary>
    private List<LeagueInfoUI> leagueInfos = new List<LeagueInfoUI>();

    public void Refresh(League playerLeague, int currentPlayerPoints)
    {
        // The title embeds the player's current points in place of {1}.
        titleLabel.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_LEAGUE_INFO_TITLE").Replace("{1}", currentPlayerPoints.ToString());

        if (Singleton<GameDataManager>.Instance.LeagueInfoList != null)
        {
            League nextPlayerLeagueReference = BelviniaLeaguesManager.GetNextPlayerLeagueToReach(Singleton<GameDataManager>.Instance.LeagueInfoList, currentPlayerPoints);
            League nextPlayerLeagueToBeAssigned = BelviniaLeaguesManager.GetPlayerLeagueNextSeason(Singleton<GameDataManager>.Instance.LeagueInfoList, currentPlayerPoints);

            // Iterates from the last entry to the first. Example: with 4 leagues, i = 3 fills
            // leagueInfos[0] and i = 0 fills leagueInfos[3].
            for (int i = Singleton<GameDataManager>.Instance.LeagueInfoList.Count - 1; i >= 0; i--)
            {
                LeagueInfoUI leagueUi = null;
                // Pooled rows are reused only when their count equals the league count; otherwise
                // a new row is instantiated and appended on each iteration.
                if (leagueInfos.Count == Singleton<GameDataManager>.Instance.LeagueInfoList.Count)
                {
                    leagueUi = leagueInfos[Singleton<GameDataManager>.Instance.LeagueInfoList.Count - 1 - i];
                }
                else
                {
                    GameObject row = GameObject.Instantiate(leagueInfoPrefab, Vector3.zero, Quaternion.identity);
                    row.transform.SetParent(leagueInfoParent.transform);
                    row.transform.localPosition = Vector3.zero;
                    row.transform.localScale = Vector3.one;
                    leagueUi = row.GetComponent<LeagueInfoUI>();
                    leagueInfos.Add(leagueUi);
                }

                // Leagues are matched by equal MinRating, not by reference; a null next-league
                // result gives false for every row.
                leagueUi.Setup(Singleton<GameDataManager>.Instance.LeagueInfoList[i], (playerLeague != null) ? playerLeague.MinRating : -1, currentPlayerPoints, (nextPlayerLeagueReference != null) ? nextPlayerLeagueReference.MinRating == Singleton<GameDataManager>.Instance.LeagueInfoList[i].MinRating : false,
                    (nextPlayerLeagueToBeAssigned != null) ? nextPlayerLeagueToBeAssigned.MinRating == Singleton<GameDataManager>.Instance.LeagueInfoList[i].MinRating : false);
            }

        }
    }
}

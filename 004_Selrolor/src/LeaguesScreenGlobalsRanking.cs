/*
 * Renders the global leaderboard from a list of scores into a persistent pool of row components.
 * Each score at index i rebuilds the pooled row at i, or instantiates a new row when the pool is
 * shorter. Surplus rows are then destroyed, so the pool length ends equal to the score count. An
 * empty-state object is shown when the list is null or empty.
 */
using UnityEngine;
using Selrolor.Belvinia.Entities;
using System.Collections.Generic;

public class LeaguesScreenGlobalsRanking : MonoBehaviour
{
    [SerializeField] private GameObject rankingRowPrefab;
    [SerializeField] private GameObject rankingRowsParent;
    [SerializeField] private GameObject emptyRankingInfoParent;

    /// <summary>
    /// Kept across Refresh calls; index i holds the row for score i.
    /// </summary>
    private List<RankingDetailContainer> rows = new List<RankingDetailContainer>();

    public void Refresh(List<Score> scores)
    {
        emptyRankingInfoParent.SetActive(scores == null || scores.Count <= 0);
        if (scores != null)
        {
            for (int i = 0; i < scores.Count; i++)
            {
                // A missing server rank falls back to list position + 1, and a missing value falls
                // back to 0 points.
                int rank = scores[i].Rank != null ? (int)scores[i].Rank : i + 1;
                int points = scores[i].Value != null ? (int)scores[i].Value : 0;

                Profile profile = scores[i].Profile;
                bool hasProperties = profile != null && profile.Properties != null;
                // The team name becomes an empty string when the property is absent or null; a
                // missing jersey becomes -1, and a present one is parsed as an int.
                string uniqueTeamName = hasProperties && profile.Properties.ContainsKey("UniqueTeamName") && profile.Properties["UniqueTeamName"] != null ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
                string teamFacebookId = hasProperties && profile.Properties.ContainsKey("FacebookId") ? profile.Properties["FacebookId"].ToString() : null;
                string nationality = hasProperties && profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
                int jerseyId = hasProperties && profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
                // The local player's row is built with no rival data; every other row gets a
                // HeadToHeadRivalData built from its profile.
                bool isPlayerRow = scores[i].ProfileId.Equals(Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetProfile().Id);

                if (rows.Count > i)
                {
                    rows[i].Build(i, rank, uniqueTeamName, points, jerseyId, nationality, teamFacebookId, (isPlayerRow) ? null : new HeadToHeadRivalData(profile));
                }
                else
                {
                    // SetParent keeps the world transform by default, so local scale and position
                    // are reset afterwards to sit cleanly under the parent.
                    GameObject row = GameObject.Instantiate(rankingRowPrefab, Vector3.zero, Quaternion.identity);
                    row.transform.SetParent(rankingRowsParent.transform);
                    row.transform.localScale = Vector3.one;
                    row.transform.localPosition = Vector3.zero;

                    RankingDetailContainer detailContainer = row.GetComponent<RankingDetailContainer>();
                    detailContainer.Build(i, rank, uniqueTeamName, points, jerseyId, nationality, teamFacebookId, (isPlayerRow) ? null : new HeadToHeadRivalData(profile));
                    rows.Add(detailContainer);
                }
            }

            // Example: 5 pooled rows and 3 scores destroy rows 3 and 4, null their slots, and
            // RemoveAll then shrinks the list to 3.
            if (rows.Count > scores.Count)
            {
                for (int i = scores.Count; i < rows.Count; i++)
                {
                    DestroyImmediate(rows[i].gameObject);
                    rows[i] = null;
                }
            }
            rows.RemoveAll(r => r == null);
        }
    }
}

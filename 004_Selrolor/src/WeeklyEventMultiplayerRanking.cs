/*
 * Shows a paged leaderboard for one multiplayer event, with three rankings (yellow, green, polka)
 * picked by tab buttons. Update keeps calling Refresh until the event data exists. Refresh then
 * loads the jersey sprites, sets the competition name, fetches leaderboards and calls whichever
 * ranking delegate is current. Each Show*Ranking method fills the player's own row and requests a
 * page of scores, which either rebuilds the list through BuildRanking or extends it through
 * AddRanking. The infinite scroll calls OnCreateNewRow for each row it shows; that fills the row
 * from rankInfoList and asks for another page when the view nears either end. rankInfoList keeps
 * contiguous row numbers and at most 90 entries.
 */
using System;
using System.Collections.Generic;
using FenvaLin.EventsFramework;
using FenvaLin.EventsFramework.Selrolor.Belvinia.Entities.Writer;
using FenvaLin.Loading;
using FenvaLin.Localization;
using FenvaLin.Menu;
using FenvaLin.Player;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.Belvinia.Entities;
using Selrolor.UI;

public class WeeklyEventMultiplayerRanking : MonoBehaviour {
  public TournamentType TournamentType;
  public Image SprintRankingJerseyImage;
  public Image TimeRankingJerseyImage;
  public Image MountainRankingJerseyImage;
  /// <summary>
  /// Set once the three jersey sprites have been requested, so Refresh loads them only once until
  /// ForceRefresh clears it.
  /// </summary>
  private bool jerseySpritesLoadInitialized;
  /// <summary>
  /// True while a page request is outstanding; OnCreateNewRow checks it so scrolling doesn't fire a
  /// second request for the same page.
  /// </summary>
  private bool waitingBelvinia = false;

  public RankingDetailContainer PlayerRank = null;


  [Serializable]
  public class RankInfo {
    public int number = 0;
    public int rank = 0;
    public string team = string.Empty;
    public int value = 0;
    public int jerseyId = -1;
    public string nationality = null;
    /// <summary>
    /// Filled in by OnCreateNewRow when the scroll creates the row, so BuildRanking can destroy
    /// that object on the next rebuild.
    /// </summary>
    public RankingDetailContainer detail = null;

    public RankInfo(int newNumber, int newRank, string newTeam, int newValue, int newJerseyId, string newNationality,
                    RankingDetailContainer newDetail) {
      number = newNumber;
      rank = newRank;
      team = newTeam;
      value = newValue;
      detail = newDetail;
      jerseyId = newJerseyId;
      nationality = newNationality;
    }
  };

  private enum EJersyType {
    YELLOW = 0,
    GREEN = 1,
    POLKA = 2,
  }

  public TMPro.TextMeshProUGUI headerVictoriesOrPoints;
  public TMPro.TextMeshProUGUI competitionName;

  /// <summary>
  /// The defaults let Refresh call the delegate with no arguments, which rebuilds from the first
  /// page without sound.
  /// </summary>
  private delegate void ShowRanking(bool onlyAdd = false, bool atTheEnd = false, bool withSound = false);


  private const int PAGE_SIZE = 30;
  private const int RANKINGS_ROWS_MAX = 90;
  /// <summary>
  /// Index bound for the end of the leaderboard; int.MaxValue means more rows may still exist below
  /// the loaded ones.
  /// </summary>
  private int lastLeaderboardRanking = int.MaxValue;



  private MultiplayerStateData multiplayerData;

  public List<RankInfo> rankInfoList = new List<RankInfo>();
  public List<TeamButtonsTabs> teamButtonList = new List<TeamButtonsTabs>();

  public InfiniteVerticalScroll rowContainer;
  private bool refreshed;
  private bool rowContainerInit;
  /// <summary>
  /// Points at the Show*Ranking overload for the selected tab, so later page requests keep loading
  /// the same ranking.
  /// </summary>
  private ShowRanking currentShowRanking;

  private int FirstNumber {
    // 0 when the list is empty, which also makes the range given to the scroll 0..0.
    get { return rankInfoList.Count > 0 ? rankInfoList[0].number : 0; }
  }

  private int LastNumber {
    get { return rankInfoList.Count > 0 ? rankInfoList[rankInfoList.Count - 1].number : 0; }
  }

  private void Awake() {

    RectTransform content = GetComponent<RectTransform>();

    // Stretches the panel to the parent's full width and from 5% to 98% of its height.
    content.anchorMin = new Vector2(0.0f, 0.05f);
    content.anchorMax = new Vector2(1.0f, 0.98f);


    if (rowContainer == null) {

      rowContainer = GetComponentInChildren<InfiniteVerticalScroll>();
    }

    // Every row the scroll creates is routed to OnCreateNewRow, which both fills it and triggers
    // paging.
    rowContainer.onCreateCallback = (row, n, atTheEnd) => OnCreateNewRow(row.GetComponent<RectTransform>(), n);
    // Matches RANKINGS_ROWS_MAX, the cap AddRanking trims rankInfoList to.
    rowContainer.maxItem = RANKINGS_ROWS_MAX;
    // The method group binds to the three-bool overload, because that is the only one matching the
    // delegate.
    currentShowRanking = ShowYellowRanking;
  }

  //recargamos botones al reiniciar el menu.
  private void OnEnable() {
    for (int i = 0; i < this.teamButtonList.Count; i++) {
      // Copied per iteration so each click handler keeps its own tab index instead of the shared
      // loop variable.
      int buttonPos = i;
      // Clears earlier handlers so re-enabling the menu doesn't stack duplicates on the same
      // button.
      teamButtonList[i].button.onClick.RemoveAllListeners();
      teamButtonList[i].button.onClick.AddListener(() => {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        for (int j = 0; j < this.teamButtonList.Count; j++) {
          this.teamButtonList[j].Disable();
        }
        this.teamButtonList[buttonPos].Enable();
        // Tab 0 is yellow, tab 1 green and any other index polka. The click only switches the
        // delegate; the data shown changes on the next call through currentShowRanking.
        if (buttonPos == 0) {
          currentShowRanking = ShowYellowRanking;
        } else if (buttonPos == 1) {
          currentShowRanking = ShowGreenRanking;
        } else {
          currentShowRanking = ShowPolkaRanking;
        }
      });
    }
    // Makes Update run Refresh again each time the object is enabled.
    this.refreshed = false;
  }
  
  private void Update()
  {
	  // Refresh sets refreshed only once the event data is available, so until then it is retried
	  // every frame.
	  if(!refreshed)
	  {
		  Refresh();
	  }
  }
  
  //actualizar estado si queremos forzar actualizacion en las pantallas
  public void ForceRefresh() {
    this.refreshed = false;
    // Also clears the sprite flag, so the next Refresh reloads the jersey sprites for a possibly
    // changed competition type.
    this.jerseySpritesLoadInitialized = false;

  }

  // Refresco de cada ranking multiplayer. 
  private void Refresh() {
    this.multiplayerData = Singleton<GameDataManager>.Instance.MultiplayerStateData;

    if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(this.TournamentType) &&
        multiplayerData.MultiEventsData[this.TournamentType] != null &&
        multiplayerData.MultiEventsData[this.TournamentType].StaticData != null &&
        !jerseySpritesLoadInitialized) {
      // Actualizamos jersey dependiendo del tipo de evento.
      jerseySpritesLoadInitialized = true;
      // The atlas depends on the competition type: a FENVALIN competition uses the fenvalin button
      // atlas, and any other type uses the lv one.
      var atlas = (multiplayerData.MultiEventsData[this.TournamentType].StaticData.Type == CompetitionType.FENVALIN
        ? "rankings-buttons-fenvalin"
        : "rankings-buttons-lv");
      if (TimeRankingJerseyImage != null) {
        SpriteLoader.LoadSprite(TimeRankingJerseyImage, atlas, "time");
      }

      if (MountainRankingJerseyImage != null) {
        SpriteLoader.LoadSprite(MountainRankingJerseyImage, atlas, "mountain");
      }

      if (SprintRankingJerseyImage != null) {
        SpriteLoader.LoadSprite(SprintRankingJerseyImage, atlas, "sprint");
      }
    }

    // StaticData isn't needed here, so rankings can load even when the name and jersey sprites
    // can't.
    if (multiplayerData != null && multiplayerData.MultiEventsData.ContainsKey(this.TournamentType) &&
        multiplayerData.MultiEventsData[this.TournamentType] != null && currentShowRanking != null) {
      refreshed = true;

      // Comprobación de que existe nombre de competición y actualización del nombre.
      if (multiplayerData.MultiEventsData[this.TournamentType].StaticData != null) {
        competitionName.text = Singleton<LocalizationManager>.Instance.GetLocalizedString(
          multiplayerData.MultiEventsData[this.TournamentType].StaticData.EventName);
      }

      // Obtención de las clasificaciones. 
      multiplayerData.MultiEventsData[this.TournamentType].FetchCurrentLeaderboardsAndRanks(() => {
        // Called with the delegate's defaults, so every refresh rebuilds the current ranking from
        // its first page.
        currentShowRanking();
      });

    }
  }

  public void ShowYellowRanking() {
    ShowYellowRanking(false, false, false);
  }

  public void ShowYellowRanking(bool onlyAdd, bool atTheEnd, bool withSound) {
    // Sets itself as current so paging from OnCreateNewRow continues with the yellow ranking.
    currentShowRanking = ShowYellowRanking;
    if (withSound) {
      Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
    }

    // The yellow ranking is headed by victories; green and polka use points.
    headerVictoriesOrPoints.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_RANK_VICTORIES");
    PlayerRank.labelRanking.text = multiplayerData.MultiEventsData[this.TournamentType].YellowRank.ToString();
    PlayerRank.labelRider.text = Singleton<PlayerProfile>.Instance.UniqueTeamName;
    PlayerRank.labelTime.text = multiplayerData.MultiEventsData[this.TournamentType].YellowScore.ToString();
    SpriteLoader.LoadSprite(PlayerRank.flagImage, "flagssmall-gfx",
                            Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
    SpriteLoader.LoadSprite(PlayerRank.jerseyImage, "teamjerseys-gfx",
                            Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.
                              ToString());

    // Set before the request and cleared by BuildRanking or AddRanking when the scores arrive.
    waitingBelvinia = true;
    if (onlyAdd) {
      // With atTheEnd and LastNumber 60 this passes 30 and 60. For a prepend with FirstNumber 41
      // it passes min(40,30)=30 and max(0,41-1-30)=10; with FirstNumber 11 it passes 10 and 0, so
      // the request never starts below zero.
      int first = atTheEnd
                    ? LastNumber
                    : Mathf.Max(0, FirstNumber - 1 - PAGE_SIZE);
      int last = atTheEnd ? PAGE_SIZE : Mathf.Min(FirstNumber - 1, PAGE_SIZE);
      multiplayerData.MultiEventsData[this.TournamentType].GetYellowScores(last, first, scores => {
        AddRanking(scores, atTheEnd);
      });
    } else {
      // A full rebuild asks for the first PAGE_SIZE scores from the start.
      multiplayerData.MultiEventsData[this.TournamentType].GetYellowScores(PAGE_SIZE, 0, scores => {
        BuildRanking(scores);
      });
    }
  }

  public void ShowGreenRanking() {
    ShowGreenRanking(false, false, false);
  }

  public void ShowGreenRanking(bool onlyAdd, bool atTheEnd, bool withSound) {
    // Same flow as the yellow ranking, but with green rank, score and scores, and a points header.
    currentShowRanking = ShowGreenRanking;
    if (withSound) {
      Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
    }

    headerVictoriesOrPoints.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
    PlayerRank.labelRanking.text = multiplayerData.MultiEventsData[this.TournamentType].GreenRank.ToString();
    PlayerRank.labelRider.text = Singleton<PlayerProfile>.Instance.UniqueTeamName;
    PlayerRank.labelTime.text = multiplayerData.MultiEventsData[this.TournamentType].GreenScore.ToString();
    SpriteLoader.LoadSprite(PlayerRank.flagImage, "flagssmall-gfx",
                            Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
    SpriteLoader.LoadSprite(PlayerRank.jerseyImage, "teamjerseys-gfx",
                            Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.
                              ToString());

    waitingBelvinia = true;
    if (onlyAdd) {
      int first = atTheEnd
                    ? LastNumber
                    : Mathf.Max(0, FirstNumber - 1 - PAGE_SIZE);
      int last = atTheEnd ? PAGE_SIZE : Mathf.Min(FirstNumber - 1, PAGE_SIZE);
      multiplayerData.MultiEventsData[this.TournamentType].GetGreenScores(last, first, scores => {
        // The scores are put into a new List<Score> before being handed on.
        AddRanking(new List<Score>(scores), atTheEnd);
      });
    } else {
      multiplayerData.MultiEventsData[this.TournamentType].GetGreenScores(PAGE_SIZE, 0, scores => {
        BuildRanking(new List<Score>(scores));
      });
    }
  }

  public void ShowPolkaRanking() {
    ShowPolkaRanking(false, false, false);
  }

  public void ShowPolkaRanking(bool onlyAdd, bool atTheEnd, bool withSound) {
    // Same flow as the green ranking, using the polka rank, score and scores.
    currentShowRanking = ShowPolkaRanking;
    if (withSound) {
      Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
    }

    headerVictoriesOrPoints.text = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_RANKINGS_POINTS");
    PlayerRank.labelRanking.text = multiplayerData.MultiEventsData[this.TournamentType].PolkaRank.ToString();
    PlayerRank.labelRider.text = Singleton<PlayerProfile>.Instance.UniqueTeamName;
    PlayerRank.labelTime.text = multiplayerData.MultiEventsData[this.TournamentType].PolkaScore.ToString();
    SpriteLoader.LoadSprite(PlayerRank.flagImage, "flagssmall-gfx",
                            Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamNationality);
    SpriteLoader.LoadSprite(PlayerRank.jerseyImage, "teamjerseys-gfx",
                            Singleton<GameDataManager>.Instance.PlayerStateData.PlayerDefinedTeamJersey.JerseyDataId.
                              ToString());


    waitingBelvinia = true;
    if (onlyAdd) {
      int first = atTheEnd
                    ? LastNumber
                    : Mathf.Max(0, FirstNumber - 1 - PAGE_SIZE);
      int last = atTheEnd ? PAGE_SIZE : Mathf.Min(FirstNumber - 1, PAGE_SIZE);
      multiplayerData.MultiEventsData[this.TournamentType].GetPolkaScores(last, first, scores => {
        AddRanking(new List<Score>(scores), atTheEnd);
      });
    } else {
      multiplayerData.MultiEventsData[this.TournamentType].GetPolkaScores(PAGE_SIZE, 0, scores => {
        BuildRanking(new List<Score>(scores));
      });
    }
  }

  // Construcción del ranking
  private void BuildRanking(List<Score> rankings) {
    // Pauses the scroll while its data is replaced; Restart and Init below rebuild it from the new
    // range.
    rowContainer.Pause();
    // A short first page means the whole leaderboard is loaded. For example, 12 scores set the
    // bound to 11, and OnCreateNewRow's check 12 - 1 < 11 then fails, so no append is requested.
    if (rankings.Count < PAGE_SIZE) {
      lastLeaderboardRanking = rankings.Count - 1;
    } else {
      lastLeaderboardRanking = int.MaxValue;
    }
    // Destroys row objects from the previous build before the list holding their references is
    // cleared.
    for (int i = 0; i < rankInfoList.Count; i++) {
      if (rankInfoList[i].detail != null) {
        rankInfoList[i].detail.gameObject.SetActive(false);
        Destroy(rankInfoList[i].detail.gameObject);
      }
    }
    rankInfoList.Clear();

    for (int i = 0; i < rankings.Count; i++) {
      string nationality = null;
      string teamName = string.Empty;
      int jerseyId = -1;

      var profile = rankings[i].Profile;
      if (profile != null && profile.Properties != null) {
        nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
        // A missing key leaves the default (-1 jersey, null nationality, empty team). A Jersey
        // value that isn't an integer makes int.Parse throw.
        jerseyId = profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
        teamName = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
      }
      // Rows are numbered 1..count in arrival order, independent of the rank value.
      rankInfoList.Add(new RankInfo(i + 1, rankings[i].Rank.Value, teamName, rankings[i].Value.Value, jerseyId, nationality, null));
    }
    UpdateMaxRowValue();
    // The first Init waits until the scroll is active in the hierarchy. If it isn't, the flag
    // stays false and a later build tries again.
    if (!rowContainerInit) {
      if (rowContainer.gameObject.activeInHierarchy) {
        rowContainer.Init();
        rowContainerInit = true;
      }
    } else {
      rowContainer.Restart(); rowContainer.Init();
    }
    waitingBelvinia = false;
  }

  // iteramos añadiendo elementos y eliminamos los sobrantes para que el ranking no crezca demasiado
  private void AddRanking(List<Score> rankings, bool atTheEnd) {
    if (atTheEnd) {
      if (rankings.Count < PAGE_SIZE) {
        // Computed before the rows are added. For example, LastNumber 60 and 5 scores give 65.
        lastLeaderboardRanking = LastNumber + rankings.Count;
      }
      for (int i = 0; i < rankings.Count; i++) {
        string nationality = null;
        string teamName = string.Empty;
        int jerseyId = -1;

        var profile = rankings[i].Profile;
        if (profile != null && profile.Properties != null) {
          nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
          jerseyId = profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
          teamName = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
        }
        // LastNumber is read again after each Add, so the numbers continue one by one: 61, 62, and
        // so on.
        rankInfoList.Add(new RankInfo(LastNumber + 1, rankings[i].Rank.Value, teamName, rankings[i].Value.Value,
                                      jerseyId, nationality, null));
      }
      // Drops the oldest rows from the front. For example, 90 rows plus 30 more leaves rows
      // 31..120, so FirstNumber rises to 31.
      if (rankInfoList.Count > RANKINGS_ROWS_MAX) {
        rankInfoList.RemoveRange(0, rankInfoList.Count - RANKINGS_ROWS_MAX);
      }
    } else {
      // Walks the page backwards and inserts each score at index 0, so the page keeps its order
      // above the old first row. With FirstNumber 41 and 30 scores, the rows become 11..40.
      for (int i = rankings.Count - 1; i >= 0; i--) {
        string nationality = null;
        string teamName = string.Empty;
        int jerseyId = -1; 

        var profile = rankings[i].Profile;
        if (profile != null && profile.Properties != null) {
          nationality = profile.Properties.ContainsKey("Nationality") ? profile.Properties["Nationality"].ToString() : null;
          jerseyId = profile.Properties.ContainsKey("Jersey") ? int.Parse(profile.Properties["Jersey"].ToString()) : -1;
          teamName = profile.Properties.ContainsKey("UniqueTeamName") ? profile.Properties["UniqueTeamName"].ToString() : string.Empty;
        }
        rankInfoList.Insert(0,
          new RankInfo(FirstNumber - 1, rankings[i].Rank.Value, teamName, rankings[i].Value.Value,
                       jerseyId, nationality, null));
      }
      // When prepending, the rows past the cap are removed from the end instead.
      if (rankInfoList.Count > RANKINGS_ROWS_MAX) {
        rankInfoList.RemoveRange(RANKINGS_ROWS_MAX, rankInfoList.Count - RANKINGS_ROWS_MAX);
      }
    }
    UpdateMaxRowValue();
    waitingBelvinia = false;
  }

  // Construye cada uno de los elementos creados en el infinite scroll
  private void OnCreateNewRow(RectTransform rect, int elementNumber) {
    // Pide más filas si nos acercamos al principio o al final de las cargadas
    if (FirstNumber > 1 && elementNumber < FirstNumber + PAGE_SIZE && !waitingBelvinia) {
      currentShowRanking(true, false);
    } else if (LastNumber - 1 < lastLeaderboardRanking  && elementNumber > LastNumber - PAGE_SIZE && !waitingBelvinia)
    {
      currentShowRanking(true, true);
    }
    // The element number is expected to be in the FirstNumber..LastNumber range that
    // UpdateMaxRowValue gave the scroll, so a matching row exists.
    RankInfo row = null;
    for (int i = 0; i < this.rankInfoList.Count; i++) {
      if (this.rankInfoList[i].number == elementNumber) {
        row = this.rankInfoList[i];
        break;
      }
    }
    // Keeps the row's object so BuildRanking can destroy it later.
    row.detail = rect.GetComponent<RankingDetailContainer>();
    // En funcion de esos datos construimos 
    row.detail.Build(elementNumber, row.rank, row.team, row.value, row.jerseyId, row.nationality, null, null);
  }


  ///////////////////////HELPERS/////////////////////////////

  private void UpdateMaxRowValue() {
    // Tells the scroll which row numbers currently exist. Called after every build or append so
    // the scroll and rankInfoList agree.
    rowContainer.SetElementRange(FirstNumber, LastNumber);
  }

}

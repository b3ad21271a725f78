/*
 * Runs one race stage for a GameplayController. Start builds the map, the per-slot arrays, the
 * peloton group and the cyclists. Each Update then re-sorts the cyclists by distance, updates
 * groups, teams and cyclists, advances the race clocks and applies the fast-forward rules until
 * every cyclist has finished. A one-shot coroutine then records the result, saves state and
 * returns to the main menu. Most race state lives on the adapter, and the handler keeps only
 * timers and caches; Start must run before LateUpdate because it allocates the arrays that
 * LateUpdate clears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Selrolor;
using Selrolor.SocialNetworks;
using Selrolor.Social;
using Selrolor.Analytics;
using UnityEngine;
using UnityEngine.UI;
using FenvaLin.Sound;
using FenvaLin.Player;
using FenvaLin.Language;
using FenvaLin.Localization;
using FenvaLin.ResourcesManagement;
using FenvaLin.Analytics;
using Selrolor.Resources;
using Tutorial;

public class GameplayControllerHandlerGeneric
{
	/// <summary>
	/// Controller that owns the shared race state (cyclist lists, groups, map, clocks) which this
	/// handler reads and replaces every frame.
	/// </summary>
	protected GameplayController adapter;

	private bool isPaused;

	private float fastForwardingSpeed = 1f;

	/// <summary>
	/// Starts at 0, so the first Update after the adapter is marked Finished takes it to zero or
	/// below and launches StageFinished; etapeFinishHandled keeps that launch to a single time.
	/// </summary>
	private float etapeFinishedTimer;

	private bool etapeFinishHandled;

	/// <summary>
	/// Seconds counted down after the player leader's whole team has finished; it is also the fade
	/// length, and when it reaches zero the time scale jumps to 30.
	/// </summary>
	private float etapeFasterFinishTimer = 3f;

	/// <summary>
	/// Indexed by assigned id and holding cyclists that have GameObjects; it must already cover
	/// every id before CreateCyclistObject stores into it.
	/// </summary>
	protected Cyclist[] cyclistsOrderedById;

	/// <summary>
	/// Indexed by assigned id and holding the inactive cyclists made by
	/// CreateInactiveCyclistObject, which have no GameObject.
	/// </summary>
	protected Cyclist[] cyclistsOrderedByIdInactives;

	/// <summary>
	/// Each of these three buffers has LengthInTiles * 2 * 10 entries and is zeroed at the start of
	/// every LateUpdate, before LateUpdateCyclists runs.
	/// </summary>
	public int[] CyclistsAirResistanceBubbleArray;

	public int[] CyclistsRoadBlockageArray;

	public float[] CyclistsOnRoadVelocityArray;

	private int lastHandledMessagesTileForFirstCyclist;

	private int lastHandledMessagesTileForPlayerFirstCyclist;

	private bool finishLineMessageAdded;

	/// <summary>
	/// Taken from the etape data in Start and used by GetCurrentRaceTime to scale real seconds into
	/// displayed race time.
	/// </summary>
	private float timeMultiplicatorCache = 1f;

	private float timeSpaceMultiplicatorCache = 1f;

	private string distanceSuffixCache;

	private float updateGateAheadNotificationTimer = 1f;

	/// <summary>
	/// Static and overwritten by every constructed handler; it is the fraction of the field that
	/// decides which cyclist's finish turns on the 16x speed-up in Update.
	/// </summary>
	private static float gameplaySpeedUpAfterALotCyclistsFinished;

	private Gate gateAheadReferenceForNotification;

	private float updateGroupsNotificationsTimer = 1f;

	private Group cameraFollowedGroupForNotification;

	/// <summary>
	/// Starts at 0, so the first UpdateGroups call regroups at once.
	/// </summary>
	private float groupUpdateTimer;

	public bool AutoplayOn
	{
		get;
		private set;
	}

	public bool EtapeFasterFinishTriggered
	{
		get;
		private set;
	}

	public float StartingProgress
	{
		get;
		protected set;
	}

	public bool EverythingLoaded
	{
		get;
		protected set;
	}

	/// <summary>
	/// Copies the speed-up fraction from GameDataManager into the static field, so all handlers
	/// share the value loaded last.
	/// </summary>
	public GameplayControllerHandlerGeneric(GameplayController _adapter)
	{
		this.adapter = _adapter;
		GameplayControllerHandlerGeneric.gameplaySpeedUpAfterALotCyclistsFinished = Singleton<GameDataManager>.Instance.GameplaySpeedUpAfterALotCyclistsFinished;
	}

	public virtual void Start()
	{
		this.adapter.StartTime = Time.time;
		if (this.adapter.IsMultiplayer)
		{
			if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
			{
				// In head-to-head and daily challenge modes the start time is pushed back by 15132
				// plus a whole number from 0 to 99 seconds, so the race clock does not start near
				// zero.
				this.adapter.StartTime = Time.time - 15132f - UnityEngine.Random.Range(0, 100);
			}
		}
		// Both clocks begin at the current time and are moved forward only by Update, in
		// fast-forward-scaled steps.
		this.adapter.TimeOfFirstRiderFinished = Time.time;
		this.adapter.EndTime = Time.time;
		// StartingProgress reports load progress in steps from 0.08 to 0.7 as each part of the
		// setup completes.
		this.StartingProgress = 0.08f;
		this.adapter.Map = MapBuilder.CreateMap(this.adapter.GetCorrectEtapeData(), this.adapter.GetEtapeMapFileText());
		this.StartingProgress = 0.16f;
		// For a 500-tile map each buffer gets 500 * 2 * 10 = 10000 entries.
		this.CyclistsAirResistanceBubbleArray = new int[this.adapter.Map.LengthInTiles * 2 * 10];
		this.CyclistsRoadBlockageArray = new int[this.adapter.Map.LengthInTiles * 2 * 10];
		this.CyclistsOnRoadVelocityArray = new float[this.adapter.Map.LengthInTiles * 2 * 10];
		for (int i = 0; i < this.adapter.Map.LengthInTiles * 2 * 10; i++)
		{
			this.CyclistsAirResistanceBubbleArray[i] = 0;
			this.CyclistsRoadBlockageArray[i] = 0;
			this.CyclistsOnRoadVelocityArray[i] = 0f;
		}
		this.StartingProgress = 0.24f;
		this.adapter.Map.ResetGates();
		this.StartingProgress = 0.32f;
		// The peloton must be Groups[0] before the cyclists are created, because
		// CreateCyclistObject places every active cyclist into Groups[0].
		this.adapter.Groups.Add(new Group(this.adapter.Map.LengthInTiles, GroupType.PELOTON));
		this.adapter.Peloton = this.adapter.Groups[0];
		this.StartingProgress = 0.4f;
		this.InstantiateCyclistsAndTeams();
		this.StartingProgress = 0.48f;
		GameObject x = global::UnityEngine.Object.Instantiate<GameObject>(this.adapter.GameplayUIPrefab);
		x.name = "GameplayUI";
		this.StartingProgress = 0.56f;
		this.timeMultiplicatorCache = this.adapter.Map.EtapeData.StaticData.TimeFakingMultiplicator;
		this.timeSpaceMultiplicatorCache = this.adapter.Map.EtapeData.StaticData.TimeSpaceContinuumCurvatureParam;
		this.distanceSuffixCache = Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX");
		this.StartingProgress = 0.7f;
		// Resets the static group finish time so a value left over from a previous stage does not
		// carry over.
		GroupManager.CyclistsGroupFinishTime = 0f;
	}

	public virtual void StartGame()
	{
		// The in-game music starts from the completion callback, so it plays only after the
		// current music has been stopped.
		Singleton<SoundManager>.Instance.StopAllMusics(0f, delegate
		{
			Singleton<SoundManager>.Instance.PlayMusic("INGAME_MUSIC", true, 0.5f);
		});
		if (this.adapter.Cyclists != null && this.adapter.Cyclists.Count > 0)
		{
			this.adapter.Cyclists[0].transform.parent.localPosition = Vector3.zero;
		}
		GameplayUI.Instance.BottomUI.GameStarted(true);
		if (this.adapter.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
		{
			// The fade value is the stage length divided by 40; a stage length of 4000 gives 100.
			GameplayUI.Instance.BottomUI.ShowOneOnOneDistanceFade(Singleton<BelviniaManager>.Instance.GetCurrentHeadToHeadRival().MatchData.GameplaySetupStageLength / 40f, 2f);
		}
	}

	public virtual void Update()
	{
		this.EverythingLoaded = true;
		if (!this.IsPaused() && !this.adapter.Finished && this.adapter.Started)
		{
			// The sort comes first so that Cyclists[0] is the rider furthest ahead, which the
			// group update, the leader check below and the speed-up index all rely on.
			this.adapter.Cyclists = (from c in this.adapter.Cyclists
			orderby c.Position.x descending
			select c).ToList();
			this.adapter.PlayerCyclists = (from c in this.adapter.PlayerCyclists
			orderby c.Position.x descending
			select c).ToList();
			this.UpdateGroups();
			this.UpdateVirtualTimeRanking(false);
			this.UpdateShownCyclistNames();
			this.UpdateTeams();
			this.UpdateCyclists();
			this.UpdateSounds();
			// Race time advances by real delta times the fast-forward speed; 0.02 s at speed 4
			// adds 0.08 s to EndTime.
			float raceDeltaTime = Time.deltaTime * this.adapter.GetFastForwardingSpeed();
			this.adapter.EndTime += raceDeltaTime;
			// TimeOfFirstRiderFinished stops moving once the leading rider finishes, which splits
			// GetCurrentRaceTime into its two differently scaled parts.
			if (!this.adapter.Cyclists[0].Finished)
			{
				this.adapter.TimeOfFirstRiderFinished += raceDeltaTime;
			}
		}
		if (this.adapter.Finished)
		{
			// The time scale is reset to 1 so that the finish countdown and the coroutine run at
			// normal speed after any 30x speed-up.
			Time.timeScale = 1f;
			this.etapeFinishedTimer -= Time.deltaTime;
			if (this.etapeFinishedTimer <= 0f && !this.etapeFinishHandled)
			{
				this.etapeFinishHandled = true;
				Coroutiner.StartCoroutine(this.StageFinished());
				return;
			}
		}
		else
		{
			// The index is the field size times the static fraction, clamped to the valid range;
			// 150 cyclists with a fraction of 0.6 gives index 90, the 91st rider by distance.
			// PlayerCyclists must not be empty for the check below.
			int speedUpCyclistIndex = Mathf.Min(Mathf.Max(0, (int)((float)this.adapter.Cyclists.Count * GameplayControllerHandlerGeneric.gameplaySpeedUpAfterALotCyclistsFinished)), this.adapter.Cyclists.Count - 1);
			if (this.adapter.PlayerCyclists[0].Finished && this.adapter.Cyclists[speedUpCyclistIndex].Finished)
			{
				this.adapter.SetFastForwardingSpeed(16f);
				GameplayUI.Instance.BottomUI.SetFastForwardingLabel();
				GameplayUI.Instance.TopUI.transform.parent.gameObject.SetActive(false);
			}
			// When the player leader's whole team is done and no in-game results are needed, the
			// fade is shown once, then the countdown runs and the time scale goes to 30 to rush
			// the remaining riders home.
			if (this.adapter.PlayerLeader.Team.EveryoneFinished() && !GameplayController.Instance.IngameResultsNeeded)
			{
				if (!this.EtapeFasterFinishTriggered)
				{
					GameplayUI.Instance.BottomUI.ShowFade(this.etapeFasterFinishTimer);
					this.EtapeFasterFinishTriggered = true;
				}
				if (this.etapeFasterFinishTimer > 0f)
				{
					this.etapeFasterFinishTimer -= Time.deltaTime;
					if (this.etapeFasterFinishTimer <= 0f)
					{
						Time.timeScale = 30f;
					}
				}
			}
		}
	}

	public virtual void LateUpdate()
	{
		// The buffers are cleared every frame, even while paused or finished; only the cyclist
		// late update is skipped then.
		for (int i = 0; i < this.CyclistsAirResistanceBubbleArray.Length; i++)
		{
			this.CyclistsAirResistanceBubbleArray[i] = 0;
		}
		for (int j = 0; j < this.CyclistsRoadBlockageArray.Length; j++)
		{
			this.CyclistsRoadBlockageArray[j] = 0;
		}
		for (int k = 0; k < this.CyclistsOnRoadVelocityArray.Length; k++)
		{
			this.CyclistsOnRoadVelocityArray[k] = 0f;
		}
		if (!this.IsPaused() && !this.adapter.Finished)
		{
			this.LateUpdateCyclists();
		}
		// The camera is updated even while paused or after the finish.
		this.UpdateCameraPosition();
	}

	public virtual void OnDestroy()
	{
	}

	/// <summary>
	/// Never returns null. A valid id with an empty active slot returns the inactive cyclist when
	/// tryFindInactives is set, or Cyclists[0] if that slot is empty too. A negative or
	/// out-of-range id asserts and returns Cyclists[0] without checking the inactives.
	/// </summary>
	public virtual Cyclist GetCyclistById(int id, bool tryFindInactives = false)
	{
		if (id >= 0 && this.cyclistsOrderedById.Length > id && this.cyclistsOrderedById[id] == null)
		{
			if (tryFindInactives)
			{
				return this.cyclistsOrderedByIdInactives[id] ?? this.adapter.Cyclists[0];
			}
			Helpers.AssertError(false, "GameplayControllerHandlerGeneric::GetCyclistById - no cyclist with such id: " + id);
			return this.adapter.Cyclists[0];
		}
		else
		{
			if (id >= 0 && this.cyclistsOrderedById.Length > id && this.cyclistsOrderedById[id] != null)
			{
				return this.cyclistsOrderedById[id];
			}
			Helpers.AssertError(false, "GameplayControllerHandlerGeneric::GetCyclistById - no cyclist with such id: " + id);
			return this.adapter.Cyclists[0];
		}
	}

	/// <summary>
	/// Searches the active cyclists first and the inactive ones second, returning the first match
	/// or null when neither array holds the data.
	/// </summary>
	public virtual Cyclist GetCyclistByData(CyclistData data)
	{
		for (int i = 0; i < this.cyclistsOrderedById.Length; i++)
		{
			if (this.cyclistsOrderedById[i] != null && this.cyclistsOrderedById[i].Data == data)
			{
				return this.cyclistsOrderedById[i];
			}
		}
		for (int j = 0; j < this.cyclistsOrderedByIdInactives.Length; j++)
		{
			if (this.cyclistsOrderedByIdInactives[j] != null && this.cyclistsOrderedByIdInactives[j].Data == data)
			{
				return this.cyclistsOrderedByIdInactives[j];
			}
		}
		return null;
	}

	/// <summary>
	/// Race time is the time to the first finisher scaled by the time multiplicator, plus the time
	/// after it scaled by both multiplicators. With start 0, first finish 100, end 130,
	/// multiplicators 2 and 0.5, it is 200 + 30 * 2 * 0.5 = 230. It also sets MoraleUsageBlocked
	/// while the result is under 420.
	/// </summary>
	public virtual float GetCurrentRaceTime()
	{
		float raceTime = 0f;
		raceTime += (this.adapter.TimeOfFirstRiderFinished - this.adapter.StartTime) * this.timeMultiplicatorCache;
		raceTime += (this.adapter.EndTime - this.adapter.TimeOfFirstRiderFinished) * this.timeMultiplicatorCache * this.timeSpaceMultiplicatorCache;
		this.adapter.MoraleUsageBlocked = (raceTime < 420f);
		return raceTime;
	}

	public virtual bool IsPaused()
	{
		return this.isPaused;
	}

	public virtual void Pause(bool pause = true)
	{
		this.PauseWithoutUI(pause);
		GameplayUI.Instance.BottomUI.HandlePauseUI(this.isPaused);
	}

	/// <summary>
	/// Pausing uses a very small nonzero time scale, and unpausing always restores a scale of
	/// exactly 1.
	/// </summary>
	public virtual void PauseWithoutUI(bool pause = true)
	{
		this.isPaused = pause;
		if (this.isPaused)
		{
			Time.timeScale = 1E-07f;
			return;
		}
		Time.timeScale = 1f;
	}

	public virtual float GetFastForwardingSpeed()
	{
		return this.fastForwardingSpeed;
	}

	public virtual void SetFastForwardingSpeed(float value)
	{
		this.fastForwardingSpeed = value;
	}

	public virtual void ToggleAutoplay()
	{
		this.AutoplayOn = !this.AutoplayOn;
	}

	/// <summary>
	/// Cycles the speed through 1 → 2 → 4 → 0.5 → 1, using tolerance bands because of float
	/// comparison; any other value, such as the 16 set at the end of a race, falls through to 0.5.
	/// </summary>
	public virtual void ToggleFastForwardingSpeed()
	{
		if (GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
		{
			TutorialData currentTutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;
			if (currentTutorialData != null && currentTutorialData.StaticData.TutorialType == TutorialType.ONE_ON_ONE)
			{
				// In the one-on-one tutorial, toggling during steps 7 to 9 lifts the pause, and at
				// step 7 it also advances the tutorial.
				if (currentTutorialData.CurrentStep == 7 || currentTutorialData.CurrentStep == 8 || currentTutorialData.CurrentStep == 9)
				{
					GameplayController.Instance.PauseWithoutUI(false);
				}
				if (currentTutorialData.CurrentStep == 7)
				{
					currentTutorialData.NextStep();
				}
			}
		}
		if (this.fastForwardingSpeed < 0.9f)
		{
			this.fastForwardingSpeed = 1f;
			return;
		}
		if (this.fastForwardingSpeed > 0.9f && this.fastForwardingSpeed < 1.1f)
		{
			this.fastForwardingSpeed = 2f;
			return;
		}
		if (this.fastForwardingSpeed > 1.9f && this.fastForwardingSpeed < 2.1f)
		{
			this.fastForwardingSpeed = 4f;
			return;
		}
		this.fastForwardingSpeed = 0.5f;
	}

	/// <summary>
	/// Builds a plain cyclist object with no GameObject, flagged IsFake, that is not added to
	/// Cyclists or any group. A player cyclist still joins PlayerCyclists and becomes PlayerLeader
	/// if its data is the leader; otherwise the current leader is kept.
	/// </summary>
	protected Cyclist CreateInactiveCyclistObject(CyclistData cyclistData, int assignedId, bool playerCyclist)
	{
		Cyclist cyclist = null;
		if (playerCyclist)
		{
			cyclist = new CyclistPlayer();
			cyclist.IsFake = true;
			this.adapter.PlayerCyclists.Add(cyclist);
			this.adapter.PlayerLeader = (cyclistData.IsLeader() ? cyclist : this.adapter.PlayerLeader);
		}
		else
		{
			cyclist = new CyclistNPC();
			cyclist.IsFake = true;
		}
		cyclist.Data = cyclistData;
		cyclist.SetAssignedId(assignedId);
		this.cyclistsOrderedByIdInactives[assignedId] = cyclist;
		return cyclist;
	}

	/// <summary>
	/// Instantiates the cyclist prefab under the given parent, adds the player or NPC component,
	/// and registers the cyclist in the peloton (Groups[0]), in Cyclists and in the id-indexed
	/// array.
	/// </summary>
	protected Cyclist CreateCyclistObject(CyclistData cyclistData, GameObject cyclistsParent, int assignedId, bool playerCyclist)
	{
		GameObject cyclistObject = global::UnityEngine.Object.Instantiate<GameObject>(this.adapter.CyclistPrefab);
		cyclistObject.name = ((playerCyclist ? "(P) " : string.Empty) + "Cyclist - (" + cyclistData.TeamData.Name + ") - " + cyclistData.StaticData.Name);
		cyclistObject.transform.parent = cyclistsParent.transform;
		Cyclist cyclist;
		if (playerCyclist)
		{
			cyclist = cyclistObject.AddComponent<CyclistPlayer>();
			this.adapter.PlayerCyclists.Add(cyclist);
			this.adapter.PlayerLeader = (cyclistData.IsLeader() ? cyclist : this.adapter.PlayerLeader);
		}
		else
		{
			cyclist = cyclistObject.AddComponent<CyclistNPC>();
		}
		cyclist.Data = cyclistData;
		cyclist.SetAssignedId(assignedId);
		cyclist.Group = this.adapter.Groups[0];
		this.adapter.Groups[0].Cyclists.Add(cyclist);
		this.adapter.Cyclists.Add(cyclist);
		this.cyclistsOrderedById[assignedId] = cyclist;
		return cyclist;
	}

	protected virtual void InstantiateCyclistsAndTeams()
	{
	}

	protected virtual void SetStartPositionOfCyclists()
	{
	}

	protected virtual void UpdateShownCyclistNames()
	{
	}

	protected virtual void UpdateCameraPosition()
	{
		if(GameplayController.Instance != null && GameplayController.Instance.Map != null){
			this.adapter.GameCamera.Update();
		}
	}

	protected virtual void UpdateGroups()
	{
		// The timer counts down in fast-forwarded race seconds, so regrouping happens once per
		// race second, or every frame in the tutorial, where nothing is added back.
		this.groupUpdateTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
		if (this.groupUpdateTimer <= 0f)
		{
			this.groupUpdateTimer += (GameplayController.Instance.IsTutorial ? 0f : 1f);
			this.adapter.Groups = GroupManager.UpdateGroups(this.adapter.Groups, this.adapter.Cyclists);
			// The peloton is looked up again after regrouping and is null if no group of that type
			// remains.
			this.adapter.Peloton = this.adapter.Groups.Find((Group g) => g.Type == GroupType.PELOTON);
		}
		float currentRaceTime = GameplayController.Instance.GetCurrentRaceTime();
		for (int i = 0; i < this.adapter.Groups.Count; i++)
		{
			// Empty groups are skipped because the intermediate time uses the group's first
			// cyclist's tile.
			if (this.adapter.Groups[i].Cyclists.Count > 0)
			{
				this.adapter.Groups[i].UpdateVelocity();
				this.adapter.Groups[i].UpdateIntermediateTimes(this.adapter.Groups[i].Cyclists[0].GetCurrentTile(), currentRaceTime);
			}
		}
	}

	private void ShowGroupNotification(Group currentGroup, Group otherGroup, bool closeGroup)
	{
	}

	protected virtual void UpdateTeams()
	{
		if (!this.adapter.Finished)
		{
			for (int i = 0; i < this.adapter.Teams.Count; i++)
			{
				this.adapter.Teams[i].Update();
			}
		}
	}

	protected virtual void UpdateCyclists()
	{
		if (!this.adapter.Finished)
		{
			// With an empty cyclist list this stays true, so the stage is marked finished at once.
			bool allFinished = true;
			for (int i = 0; i < this.adapter.Cyclists.Count; i++)
			{
				this.adapter.Cyclists[i].UpdateCyclist();
				allFinished = (this.adapter.Cyclists[i].Finished && allFinished);
			}
			if (allFinished)
			{
				this.adapter.Finished = true;
			}
		}
	}

	protected virtual void LateUpdateCyclists()
	{
		if (!this.adapter.Finished)
		{
			for (int i = 0; i < this.adapter.Cyclists.Count; i++)
			{
				this.adapter.Cyclists[i].LateUpdateCyclist();
			}
		}
	}

	protected virtual void UpdateVirtualTimeRanking(bool force)
	{
	}

	protected virtual void UpdateSounds()
	{
	}

	protected virtual void SetSceneToLoadAfterStageFinished()
	{
	}

	protected virtual IEnumerator StageFinished()
	{
		GroupManager.CyclistsGroupFinishTime = 0f;
		// playerWon starts from the statistics time ranking and becomes true as well if the first
		// id in the last gate's ranking belongs to a player cyclist.
		bool playerWon = Singleton<StatisticsHelper>.Instance != null && Singleton<StatisticsHelper>.Instance.TimeRanking != null && Singleton<StatisticsHelper>.Instance.TimeRanking.Length > 0 && Singleton<StatisticsHelper>.Instance.TimeRanking[0].IsPlayerCyclist;
		if (this.adapter != null && this.adapter.Map != null && this.adapter.Map.EtapeData != null && this.adapter.Map.EtapeData.EtapeGatesData != null && this.adapter.Map.EtapeData.EtapeGatesData.Length > 0)
		{
			EtapeGateData etapeGateData = this.adapter.Map.EtapeData.EtapeGatesData[this.adapter.Map.EtapeData.EtapeGatesData.Length - 1];
			if (etapeGateData != null && etapeGateData.Ranking != null && etapeGateData.Ranking.Count > 0)
			{
				int winnerId = etapeGateData.Ranking[0];
				if (this.adapter.PlayerCyclists != null)
				{
					for (int i = 0; i < this.adapter.PlayerCyclists.Count; i++)
					{
						if (this.adapter.PlayerCyclists[i].AssignedId == winnerId)
						{
							playerWon = true;
							break;
						}
					}
				}
			}
		}
		// Unlocking the next etape happens only in single-player career races.
		if (!GameplayController.Instance.IsMultiplayer && !GameplayController.Instance.IsTutorial)
		{
			CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
			selectedCompetition.UnlockNextEtapeIfNeeded(this.adapter.Map.EtapeData.StaticData.EtapeId, this.adapter.Map.EtapeData.StaticData.EtapeNumber);
		}
		// When performance optimisation is on, non-player teams compute values for their inactive
		// cyclists and each inactive cyclist runs its own stage-finished step.
		if (!GameplayController.Instance.IsMultiplayer && !GameplayController.Instance.IsTutorial && GameplayController.Instance.ShouldOptimizePerformance)
		{
			List<Team> teams = GameplayController.Instance.Teams;
			for (int i = 0; i < teams.Count; i++)
			{
				Team team = teams[i];
				if (!team.Data.IsPlayerTeam)
				{
					team.CalculateValuesForInactives();
					for (int j = 0; j < team.InactiveCyclists.Count; j++)
					{
						team.InactiveCyclists[j].StageFinished(GameplayController.Instance.IsMultiplayer);
					}
				}
			}
		}
		// The road, foreground and cyclist container are hidden before the results are shown.
		this.adapter.Map.RoadParent.SetActive(false);
		this.adapter.Map.FirstPlaneParent.SetActive(false);
		this.adapter.Cyclists[0].transform.parent.gameObject.SetActive(false);
		Singleton<global::Selrolor.FenvaLin.AdsManager>.Instance.IncreaseGameplaysSinceLastReward(this.adapter.IsMultiplayer && (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode || Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode), false);
		Singleton<GameDataManager>.Instance.PlayerStateData.HandleGameplay(playerWon);
		// Career races also process jerseys and energy and save the competition; multiplayer and
		// tutorial runs save only the player state, with the last flag set to true.
		if (!GameplayController.Instance.IsMultiplayer && !GameplayController.Instance.IsTutorial)
		{
			this.HandlingCyclistJerseys();
			this.HandlingEnergyAtStageEnd();
			this.HandlingSocial();
			Singleton<PlayerProfile>.Instance.SavePlayerStateData(null, false, null, false);
			Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition().SaveDynamicData(null, false);
		}
		else
		{
			Singleton<PlayerProfile>.Instance.SavePlayerStateData(null, false, null, true);
		}
		this.adapter.SendAnalytics("Finish", true);
		if (playerWon)
		{
			this.adapter.SendAnalytics("Win", false);
		}
		if (GameplayUI.Instance != null && GameplayUI.Instance.ResultScreen != null)
		{
			GameplayUI.Instance.ResultScreen.ShowContinueButton();
		}
		// The scene changes here only when no in-game results screen is needed; otherwise the
		// player leaves through the continue button.
		if (!GameplayController.Instance.IngameResultsNeeded)
		{
			yield return Coroutiner.StartCoroutine(this.StageFinishedChangeScene());
		}
		if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.MultiplayerStateData != null && Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents != null)
		{
			Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Clear();
		}
		yield return null;
		yield break;
	}

	/// <summary>
	/// Waits one frame, removes the map sprite prefab for every available environment, stops the
	/// camera and forces a garbage collection before loading the main menu, behind a fade in the
	/// tutorial variant.
	/// </summary>
	public IEnumerator StageFinishedChangeScene()
	{
		yield return null;
		for (int i = 0; i < Singleton<GameDataManager>.Instance.AvailableEnvironments.Count; i++)
		{
			Singleton<PrefabDatabase>.Instance.RemovePrefab("MapSpritesReferences_" + Singleton<GameDataManager>.Instance.AvailableEnvironments[i]);
		}
		this.adapter.GameCamera.Stop();
		GC.Collect();
		if (TutorialController.INGAME_TUTORIAL_V)
		{
			TutorialUI.Instance.I6_TUTORIAL_FADE.ShowFade(0.5f, delegate
			{
				SceneRedirector.LoadScene("MainMenu", "menu-scene");
			});
		}
		else
		{
			SceneRedirector.LoadScene("MainMenu", "menu-scene");
		}
		yield return null;
		yield break;
	}

	/// <summary>
	/// Leaves the race at once: it unpauses, drops the map, removes the same prefabs as a normal
	/// finish, stops the music and clears multiplayer opponents, but saves no results.
	/// </summary>
	public virtual void Quit()
	{
		GameplayController.Instance.Pause(false);
		if (this.adapter != null && this.adapter.Map != null)
		{
			this.adapter.Map = null;
		}
		for (int i = 0; i < Singleton<GameDataManager>.Instance.AvailableEnvironments.Count; i++)
		{
			Singleton<PrefabDatabase>.Instance.RemovePrefab("MapSpritesReferences_" + Singleton<GameDataManager>.Instance.AvailableEnvironments[i]);
		}
		Singleton<SoundManager>.Instance.StopAllMusics(0f, null);
		if (Singleton<GameDataManager>.Instance != null && Singleton<GameDataManager>.Instance.MultiplayerStateData != null && Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents != null)
		{
			Singleton<GameDataManager>.Instance.MultiplayerStateData.CurrentMultiplayerOpponents.Clear();
		}
		SceneRedirector.LoadScene("MainMenu", "menu-scene");
	}

	protected virtual void HandlingCyclistJerseys()
	{
	}

	/// <summary>
	/// Raises every tour cyclist's energy to at least 5000, for example 3200 becomes 5000 while
	/// 6000 stays. It grants 12 energy points, or 0 before tutorial step 4, and auto-assigns energy
	/// for AI teams, including the player's team before tutorial step 4.
	/// </summary>
	protected virtual void HandlingEnergyAtStageEnd()
	{
		CompetitionStateData selectedCompetition = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
		for (int i = 0; i < selectedCompetition.TourCyclists.Count; i++)
		{
			if (selectedCompetition.TourCyclists[i].Energy < 5000f)
			{
				selectedCompetition.TourCyclists[i].Energy = 5000f;
			}
		}
		selectedCompetition.EnergyPointsAvailable = 12;
		if (Singleton<PlayerProfile>.Instance.GetTutorialStep() < 4)
		{
			selectedCompetition.EnergyPointsAvailable = 0;
		}
		foreach (TeamData current in selectedCompetition.TourTeams)
		{
			if (!current.IsPlayerTeam || Singleton<PlayerProfile>.Instance.GetTutorialStep() < 4)
			{
				CyclistConditionHandler.AutoAssignCyclistEnergy(current, this.adapter.Map.EtapeData, 12);
			}
		}
	}

	protected virtual void HandlingObjectives()
	{
	}

	private void HandlingSocial()
	{
	}

	/// <summary>
	/// Looks only at the group of the cyclist the camera follows and keeps riders strictly inside a
	/// window centred on the camera; with a view of 20 and the camera at x = 100 that means 90 &lt;
	/// x &lt; 110. The teammate filter then keeps that cyclist's team, including the cyclist only
	/// when includeTheCyclist is set.
	/// </summary>
	public List<Cyclist> FindVisibleCyclists(Cyclist teammatesOf = null, bool includeTheCyclist = false)
	{
		float onScreenHalfPosition = MapHelpers.GetCameraViewInSceneValue() * 0.5f;
		List<Cyclist> visibleCyclists = this.adapter.GameCamera.CameraFollowedCyclist.Group.Cyclists.FindAll((Cyclist c) => c.Position.x > this.adapter.GameCamera.Position.x - onScreenHalfPosition && c.Position.x < this.adapter.GameCamera.Position.x + onScreenHalfPosition);
		if (teammatesOf != null)
		{
			visibleCyclists = visibleCyclists.FindAll((Cyclist c) => (includeTheCyclist || c != teammatesOf) && c.Team == teammatesOf.Team);
		}
		return visibleCyclists;
	}

	/// <summary>
	/// Unlike FindVisibleCyclists, it searches all player cyclists in every group and centres the
	/// window on the followed cyclist, not on the camera.
	/// </summary>
	public List<Cyclist> FindPlayerVisibleCyclists()
	{
		float onScreenHalfPosition = MapHelpers.GetCameraViewInSceneValue() * 0.5f;
		return this.adapter.PlayerCyclists.FindAll((Cyclist c) => c.Position.x > this.adapter.GameCamera.CameraFollowedCyclist.Position.x - onScreenHalfPosition && c.Position.x < this.adapter.GameCamera.CameraFollowedCyclist.Position.x + onScreenHalfPosition);
	}

	public virtual void TutorialActionDone()
	{
	}
}

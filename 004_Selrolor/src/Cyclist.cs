/*
 * Base for race riders: a MonoBehaviour that builds one handler per concern (physics, animation,
 * state, ranking data, condition, sounds, strategy, morale) in Awake, sets them up and resets them
 * in Start, and then exposes most of their data through thin pass-through properties. Start first
 * derives bike effect caches, bike weight and difficulty or energy multipliers from Data, and
 * every branch of that derivation reads Data, so Data must be assigned before Start runs.
 * Per-frame work goes through UpdateCyclist and LateUpdateCyclist, which do nothing until Start
 * sets Initialized, while the game is paused, or once Finished is set; Unity's own Update only
 * covers the finished case. A few energy and ranking values fall back to private fields when their
 * handler is absent, and StageFinished copies them back into Data after single-player stages.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class Cyclist : MonoBehaviour {
    // cyclist handlers
    protected CyclistStrategyHandler cyclistStrategyHandler;
    protected CyclistStateHandler cyclistStateHandler;
    protected CyclistRankingDataHandler cyclistRankingDataHandler;
    protected CyclistPhysicsHandler cyclistPhysicsHandler;
    protected CyclistConditionHandler cyclistConditionHandler;
    protected CyclistAnimationHandler cyclistAnimationHandler;
    protected CyclistSoundsHandler cyclistSoundsHandler;
    protected CyclistMoraleHandler cyclistMoraleHandler;

    /// <summary>
    /// Set only at the very end of Start; until then UpdateCyclist and LateUpdateCyclist skip all
    /// handler work.
    /// </summary>
    protected bool Initialized;

    public bool IsFake;

    /// <summary>
    /// When true, UpdateCyclist and LateUpdateCyclist stop and Update switches to the physics
    /// handler's finished update; Reset clears it again.
    /// </summary>
    public bool Finished { get; set; }

    public Team Team;

    private CyclistData _data;

    public float PlayerDefinedActionIntensity;

    #region Fake cyclist variables (no handlers)

    /// <summary>
    /// Used by VirtualEnergy only when the condition handler is null.
    /// </summary>
    private float fakeVirtualEnergy;

    /// <summary>
    /// Backing values for VirtualTotalTime, VirtualSprintPoints and VirtualMountainPoints when the
    /// ranking data handler is null; the other ranking properties have no such fallback.
    /// </summary>
    private float fakeCyclistVirtualTotalTime;

    private int fakeCyclistVirtualSprintPoints;

    private int fakeCyclistVirtualMountainPoints;

    #endregion

    /// <summary>
    /// CyclistPlayer sets this before base Awake; SetupBikeData uses it to choose the bike data
    /// source and which multiplier gets computed.
    /// </summary>
    public bool IsPlayerCyclist { get; protected set; }

    public int AssignedId { get; protected set; }

    public void SetAssignedId(int id) {
        AssignedId = id;
    }

    /// <summary>
    /// Assigning Data immediately resets the condition and ranking data handlers from the new value
    /// when they exist; before Awake creates them the value is only stored, and Start's Reset hands
    /// it to them later.
    /// </summary>
    public CyclistData Data {
        get {
            return _data;
        }

        set {
            _data = value;
            if (cyclistConditionHandler != null) {
                cyclistConditionHandler.Reset(_data);
            }
            if (cyclistRankingDataHandler != null) {
                cyclistRankingDataHandler.Reset(_data);
            }
        }
    }

    public float ForceCurrentlyBeingApplied {
        get {
            return cyclistPhysicsHandler.ForceVectorMagnitudeCache;
        }
    }

    /// <summary>
    /// Cached force magnitude divided by 800 with no clamping: a magnitude of 400 gives 0.5, and
    /// 1000 gives 1.25.
    /// </summary>
    public float ForceCurrentlyBeingAppliedPercent {
        get {
            return (cyclistPhysicsHandler.ForceVectorMagnitudeCache / 800.0f);
        }
    }

    public float ForwardVelocity {
        get {
            return cyclistPhysicsHandler.ForwardVelocity;
        }
    }

    public float RoadLanePosition {
        get {
            return cyclistPhysicsHandler.RoadLanePosition;
        }
    }

    public int RoadLane {
        get {
            return cyclistPhysicsHandler.CurrentRoadLane;
        }
    }

    public int TargetLane {
        get {
            return cyclistPhysicsHandler.TargetLane;
        }
        set {
            cyclistPhysicsHandler.TargetLane = value;
        }
    }

    public Vector2 Position {
        get {
            return cyclistPhysicsHandler.Position;
        }
        set {
            cyclistPhysicsHandler.Position = value;
        }
    }

    public Group Group {
        get {
            return cyclistPhysicsHandler.Group;
        }
        set {
            cyclistPhysicsHandler.Group = value;
        }
    }

    /// <summary>
    /// Asks the current Group for this cyclist's positioning, unlike GetGroupPositioning further
    /// down, which asks the physics handler.
    /// </summary>
    public GroupPositioning GroupPositioning {
        get {
            return cyclistPhysicsHandler.Group.PositioningForCyclist(this);
        }
    }

    public CyclistExecutorStrategyHandler ExecutorStrategy {
        get {
            return cyclistStrategyHandler.GetExecutorStrategyHandler();
        }
    }

    public CyclistState State {
        set {
            cyclistStateHandler.State = value;
        }

        get {
            return cyclistStateHandler.State;
        }
    }

    public List<Cyclist> RegroupingTeammates {
        get {
            return cyclistStateHandler.RegroupingTeammates;
        }

        set {
            cyclistStateHandler.RegroupingTeammates = value;
        }
    }

    /// <summary>
    /// True while the state handler's return timer is still positive.
    /// </summary>
    public bool RecentlyReturnedToPeloton {
        get {
            return cyclistStateHandler.JustReturnedToPelotonTimer > 0f;
        }
    }

    #region Virtual CyclistHandlers caller methods

    /// <summary>
    /// Compares the state handler's small-group timer with the shared threshold that Awake reads
    /// from GameDataManager; a timer exactly equal to the threshold gives false.
    /// </summary>
    public bool ShouldBeHarderToRide {
        get {
            return cyclistStateHandler.BeingInSmallGroupTimerAfterActionChange > moreDifficultTimeRiding;
        }
    }

    /// <summary>
    /// Reads and writes go to the condition handler when it exists and to fakeVirtualEnergy
    /// otherwise, so energy keeps working for a cyclist without that handler.
    /// </summary>
    public float VirtualEnergy {
        get {
            return cyclistConditionHandler != null ? cyclistConditionHandler.VirtualEnergy : fakeVirtualEnergy;
        }

        set {
            if (cyclistConditionHandler != null) {
                cyclistConditionHandler.VirtualEnergy = value;
            } else {
                fakeVirtualEnergy = value;
            }
        }
    }

    public float MaxPossibleForce {
        get {
            return cyclistConditionHandler.MaxPossibleForce;
        }
    }

    public float Heartbeat {
        get {
            return cyclistConditionHandler.Heartbeat;
        }
        set {
            cyclistConditionHandler.Heartbeat = value;
        }
    }

    public bool PassedRestockZone {
        get {
            return cyclistConditionHandler.PassedRestockZone;
        }
    }

    public float WaterSupply {
        get {
            return cyclistConditionHandler.WaterSupply;
        }

        set {
            cyclistConditionHandler.WaterSupply = value;
        }
    }

    public int WaterBottleCount {
        get {
            return cyclistConditionHandler.WaterBottleCount;
        }

        set {
            cyclistConditionHandler.WaterBottleCount = value;
        }
    }

    public int ConsumableGelCount {
        get {
            return cyclistConditionHandler.ConsumableGelCount;
        }

        set {
            cyclistConditionHandler.ConsumableGelCount = value;
        }
    }

    public float WaterBottleDrinkingTimer {
        get {
            return cyclistConditionHandler.WaterBottleDrinkingTimer;
        }

        set {
            cyclistConditionHandler.WaterBottleDrinkingTimer = value;
        }
    }

    public float ConsumableGelEatingTimer {
        get {
            return cyclistConditionHandler.ConsumableGelEatingTimer;
        }

        set {
            cyclistConditionHandler.ConsumableGelEatingTimer = value;
        }
    }

    public float WaterBottleRequestCooldownTimer {
        get {
            return cyclistConditionHandler.WaterBottleRequestCooldownTimer;
        }

        set {
            cyclistConditionHandler.WaterBottleRequestCooldownTimer = value;
        }
    }

    public float ConsumableGelRequestCooldownTimer {
        get {
            return cyclistConditionHandler.ConsumableGelRequestCooldownTimer;
        }

        set {
            cyclistConditionHandler.ConsumableGelRequestCooldownTimer = value;
        }
    }

    public float ConsumedEnergyLastUpdate {
        get {
            return cyclistConditionHandler.GetConsumedEnergyLastUpdate();
        }
    }

    /// <summary>
    /// Same handler-or-fallback pattern as VirtualEnergy, applied to the ranking data handler;
    /// VirtualSprintPoints and VirtualMountainPoints below follow it too.
    /// </summary>
    public float VirtualTotalTime {
        get {
            return cyclistRankingDataHandler != null ? cyclistRankingDataHandler.VirtualTotalTime : fakeCyclistVirtualTotalTime;
        }

        set {
            if (cyclistRankingDataHandler != null) {
                cyclistRankingDataHandler.VirtualTotalTime = value;
            } else {
                fakeCyclistVirtualTotalTime = value;
            }
        }
    }

    public int VirtualSprintPoints {
        get {
            return cyclistRankingDataHandler != null ? cyclistRankingDataHandler.VirtualSprintPoints : fakeCyclistVirtualSprintPoints;
        }

        set {
            if (cyclistRankingDataHandler != null) {
                cyclistRankingDataHandler.VirtualSprintPoints = value;
            } else {
                fakeCyclistVirtualSprintPoints = value;
            }
        }
    }

    public int VirtualMountainPoints {
        get {
            return cyclistRankingDataHandler != null ? cyclistRankingDataHandler.VirtualMountainPoints : fakeCyclistVirtualMountainPoints;
        }

        set {
            if (cyclistRankingDataHandler != null) {
                cyclistRankingDataHandler.VirtualMountainPoints = value;
            } else {
                fakeCyclistVirtualMountainPoints = value;
            }
        }
    }

    public int VirtualLaVueltaCombinedRankingPoints {
        get {
            return cyclistRankingDataHandler.VirtualLaVueltaCombinedRankingPoints;
        }

        set {
            cyclistRankingDataHandler.VirtualLaVueltaCombinedRankingPoints = value;
        }
    }

    public int VirtualTimeRankingPosition {
        get {
            return cyclistRankingDataHandler.VirtualTimeRankingPosition;
        }
        set {
            cyclistRankingDataHandler.VirtualTimeRankingPosition = value;
        }
    }

    public int VirtualMountainRankingPosition {
        get {
            return cyclistRankingDataHandler.VirtualMountainRankingPosition;
        }
        set {
            cyclistRankingDataHandler.VirtualMountainRankingPosition = value;
        }
    }

    public int VirtualSprintRankingPosition {
        get {
            return cyclistRankingDataHandler.VirtualSprintRankingPosition;
        }
        set {
            cyclistRankingDataHandler.VirtualSprintRankingPosition = value;
        }
    }

    public int VirtualAdditionalRankingPosition {
        get {
            return cyclistRankingDataHandler.VirtualAdditionalRankingPosition;
        }
        set {
            cyclistRankingDataHandler.VirtualAdditionalRankingPosition = value;
        }
    }

    public bool HadTimeRankingJersey {
        get {
            return cyclistRankingDataHandler.HadTimeRankingJersey;
        }
        set {
            cyclistRankingDataHandler.HadTimeRankingJersey = value;
        }
    }

    public bool HadSprintRankingJersey {
        get {
            return cyclistRankingDataHandler.HadSprintRankingJersey;
        }
        set {
            cyclistRankingDataHandler.HadSprintRankingJersey = value;
        }
    }

    public bool HadMountainRankingJersey {
        get {
            return cyclistRankingDataHandler.HadMountainRankingJersey;
        }
        set {
            cyclistRankingDataHandler.HadMountainRankingJersey = value;
        }
    }

    public bool HadAdditionalRankingJersey {
        get {
            return cyclistRankingDataHandler.HadAdditionalRankingJersey;
        }
        set {
            cyclistRankingDataHandler.HadAdditionalRankingJersey = value;
        }
    }

    public bool PrefersMountainPoints {
        get {
            return cyclistRankingDataHandler.PrefersMountainPoints;
        }
    }

    public bool IsVisibleOnScreen {
        get {
            return cyclistAnimationHandler.IsVisible();
        }
    }

    public void ShowNameLabel(bool show) {
        cyclistAnimationHandler.NameLabelsParent.SetActive(show);
    }

    /// <summary>
    /// activeSelf reflects only the label parent's own active flag, so this can report true even
    /// while an ancestor object is inactive.
    /// </summary>
    public bool IsNameLabelVisible() {
        return cyclistAnimationHandler.NameLabelsParent.activeSelf;
    }

    public TextMesh NameLabel {
        get {
            return cyclistAnimationHandler.NameLabel;
        }
    }

    public TextMesh NameLabelShadow {
        get {
            return cyclistAnimationHandler.NameShadowLabel;
        }
    }

    public CyclistAnimationMain AnimationMain {
        get {
            return cyclistAnimationHandler.AnimationMain;
        }
        set {
            cyclistAnimationHandler.AnimationMain = value;
        }
    }

    public Renderer AnimationMainRenderer {
        get {
            return cyclistAnimationHandler.AnimationMainRendererComponent;
        }
    }

    public Renderer AnimationJerseyRenderer {
        get {
            return cyclistAnimationHandler.AnimationJerseyRendererComponent;
        }
    }

    public CyclistAnimationJersey AnimationJersey {
        get {
            return cyclistAnimationHandler.AnimationJersey;
        }
        set {
            cyclistAnimationHandler.AnimationJersey = value;
        }
    }

    public Shader Shader {
        get {
            return cyclistAnimationHandler.Shader;
        }
        set {
            cyclistAnimationHandler.Shader = value;
        }
    }

    public GameObject NameLabelsParent {
        get {
            return cyclistAnimationHandler.NameLabelsParent;
        }
        set {
            cyclistAnimationHandler.NameLabelsParent = value;
        }
    }

    public SpriteRenderer SelectionIndicator {
        get {
            return cyclistAnimationHandler.SelectionIndicator;
        }
        set {
            cyclistAnimationHandler.SelectionIndicator = value;
        }
    }

    /// <summary>
    /// Reads 0 when there is no morale handler; MoralePointsPercentage below likewise falls back to
    /// 0f.
    /// </summary>
    public int MoralePoints {
        get {
            return cyclistMoraleHandler != null ? cyclistMoraleHandler.MoralePoints : 0;
        }
    }

    public float MoralePointsPercentage {
        get {
            return cyclistMoraleHandler != null ? cyclistMoraleHandler.GetMoralePointsPercentage() : 0f;
        }
    }

    /// <summary>
    /// Assigned only in SetupBikeData during Start, and reads 0 before that because the
    /// auto-property starts at its default. Only AI cyclists outside multiplayer have it computed
    /// from stage, team and season; all others keep 1.
    /// </summary>
    public float CareerDifficultyMultiplier {
        get; private set;
    }

    /// <summary>
    /// Assigned in SetupBikeData: player cyclists outside multiplayer take the stage's value, every
    /// cyclist in multiplayer gets 1, and AI cyclists outside multiplayer keep 1.
    /// </summary>
    public float PlayerEnergyMultiplier {
        get; private set;
    }

    #endregion

    public float BikeWeight;

    public Transform TransformCache;

    /// <summary>
    /// These stay at 1 until SetupBikeData replaces them with the chosen bike's effects or with the
    /// basic bike's effects.
    /// </summary>
    public float BikeFlatEffectInfluenceCache = 1f;
    public float BikeMountainEffectInfluenceCache = 1f;
    public float BikeFinishingEffectInfluenceCache = 1f;

    /// <summary>
    /// Static, so every cyclist shares it; each Awake overwrites it with the current
    /// GameDataManager value.
    /// </summary>
    private static float moreDifficultTimeRiding;

    #region Unity methods

    protected virtual void Awake() {
        // Handlers are only constructed here; their Setup calls wait for Start, after
        // SetupBikeData has run.
        cyclistPhysicsHandler = new CyclistPhysicsHandler(this);
        cyclistAnimationHandler = new CyclistAnimationHandler(this);
        cyclistStateHandler = new CyclistStateHandler(this);
        cyclistRankingDataHandler = new CyclistRankingDataHandler(this);
        cyclistConditionHandler = new CyclistConditionHandler(this);
        cyclistSoundsHandler = new CyclistSoundsHandler(this);

        // Installs the initial strategy handler: a base handler in a tutorial, otherwise a plain
        // teammate handler with no objective, poi or rival, so no revalidation runs.
        AssignStrategyHandler(false, null, null, null, null, false);

        cyclistMoraleHandler = new CyclistMoraleHandler(this);

        TransformCache = transform;

        moreDifficultTimeRiding = Singleton<GameDataManager>.Instance.MoreDifficultTimeRiding;
    }

    protected virtual void Start() {
        // Runs before any handler's Setup, so the bike caches, BikeWeight and both multipliers
        // already hold their stage values when Setup is called.
        SetupBikeData();

        cyclistPhysicsHandler.Setup();
        cyclistAnimationHandler.Setup();
        cyclistStateHandler.Setup();
        cyclistRankingDataHandler.Setup();
        cyclistConditionHandler.Setup();
        cyclistSoundsHandler.Setup();
        cyclistStrategyHandler.Setup();
        cyclistMoraleHandler.Setup();

        // Reset after Setup puts every handler into its start-of-stage state with the current Data
        // and clears Finished.
        Reset();

        Initialized = true;
    }

    /// <summary>
    /// Unity's per-frame call covers only the finished case; the regular handler updates run
    /// through UpdateCyclist, which stops once Finished is set.
    /// </summary>
    protected virtual void Update() {
        if (Finished) {
            cyclistPhysicsHandler.UpdateWhenFinished();
        }
    }

    #endregion

    #region Public API methods

    /// <summary>
    /// Resets the handlers in the same order used for Setup in Start; ranking data and condition
    /// receive the current _data, and clearing Finished lets UpdateCyclist resume.
    /// </summary>
    public virtual void Reset() {
        cyclistPhysicsHandler.Reset();
        cyclistAnimationHandler.Reset();
        cyclistStateHandler.Reset();
        cyclistRankingDataHandler.Reset(_data);
        cyclistConditionHandler.Reset(_data);
        cyclistSoundsHandler.Reset();
        cyclistStrategyHandler.Reset();
        cyclistMoraleHandler.Reset();
        Finished = false;
    }

    public void AssignStrategyHandler(bool shouldBeExecutor, CyclistAIObjectiveStaticData objective, Gate poi, Cyclist rival, Cyclist executor, bool isPredefinedStrategy) {
        // In a tutorial every argument is ignored: a base handler is created once and then kept
        // across later calls.
        if (GameplayController.Instance.IsTutorial) {
            if (cyclistStrategyHandler == null) {
                cyclistStrategyHandler = new CyclistStrategyHandler(this, null, null, null);
            }
            return;
        }

        // An existing executor whose objective has the same type is kept and only retargeted
        // through Reset(poi, rival); any other handler is replaced by a new executor, and only a
        // newly built executor is registered with the Team.
        if (shouldBeExecutor) {
            if (cyclistStrategyHandler == null || !cyclistStrategyHandler.IsStrategyExecutor || cyclistStrategyHandler.Objective == null ||
                cyclistStrategyHandler.Objective.Type != objective.Type) {

                cyclistStrategyHandler = new CyclistExecutorStrategyHandler(this, objective, poi, rival, isPredefinedStrategy);
                Team.AssignStrategyExecutorHandler(cyclistStrategyHandler as CyclistExecutorStrategyHandler);
            } else {
                cyclistStrategyHandler.Reset(poi, rival);
            }
        } else if (objective != null) {
            // Same reuse rule for teammates: a non-executor handler with a matching objective type
            // is kept. Otherwise a handler is chosen by objective type; WIN_BY_ESCAPE also gets
            // this cyclist's index in Team.Cyclists, both points objectives share one handler
            // type, and types without a case keep the current handler.
            if (cyclistStrategyHandler == null || cyclistStrategyHandler.IsStrategyExecutor || cyclistStrategyHandler.Objective == null ||
                cyclistStrategyHandler.Objective.Type != objective.Type) {

                switch (objective.Type) {
                    case CyclistAIObjectiveType.WIN_BY_ESCAPE: {
                            cyclistStrategyHandler = new CyclistTeammateWinByEscapeStrategyHandler(this, objective, poi, rival, executor, Team.Cyclists.IndexOf(this));
                        }
                        break;
                    case CyclistAIObjectiveType.WIN_BY_FINAL_SPRINT: {
                            cyclistStrategyHandler = new CyclistTeammateWinByFinalSprintStrategyHandler(this, objective, poi, rival, executor);
                        }
                        break;
                    case CyclistAIObjectiveType.FOCUS_ON_POINTS:
                    case CyclistAIObjectiveType.FOCUS_ON_MOUNTAIN_POINTS:
                        cyclistStrategyHandler = new CyclistTeammateFocusOnPointsStrategyHandler(this, objective, poi, rival, executor);
                        break;
                }
            } else {
                cyclistStrategyHandler.Reset(poi, rival);
            }
        } else {
            // Without an objective, a fresh teammate handler with no objective and no executor
            // replaces the current one on every call.
            cyclistStrategyHandler = new CyclistTeammateStrategyHandler(this, null, poi, rival, null);
        }

        // Revalidation runs only when an objective was passed, for reused and newly built handlers
        // alike.
        if (objective != null) {
            cyclistStrategyHandler.RevalidateAction(false);
        }
    }
    #endregion

    public bool ActionFinished(CyclistActionType action) {
        return cyclistStrategyHandler.ActionFinished(action);
    }

    private void SetupBikeData() {
        BikeData bikeData = null;

        // Picks the bike data source: the cyclist's own BikeData for the player or for any cyclist
        // in multiplayer; a new BikeData(null, true) for AI in a tutorial or AI whose team has
        // static data; otherwise null, which makes the lines below use the basic bike values.
        if (IsPlayerCyclist) {
            bikeData = Data.BikeData;
        } else if (!IsPlayerCyclist && GameplayController.Instance.IsMultiplayer) {
            bikeData = Data.BikeData;
        } else if (!IsPlayerCyclist && GameplayController.Instance.IsTutorial) {
            bikeData = new BikeData(null, true);
        } else if (!IsPlayerCyclist && Data.TeamData != null && Data.TeamData.StaticData != null) {
            bikeData = new BikeData(null, true);
        }

        BikeFlatEffectInfluenceCache = bikeData != null ? bikeData.FlatEffect : Singleton<GameDataManager>.Instance.BikeStaticData.BasicBikeFlatEffect;
        BikeMountainEffectInfluenceCache = bikeData != null ? bikeData.MountainEffect : Singleton<GameDataManager>.Instance.BikeStaticData.BasicBikeMountainEffect;
        BikeFinishingEffectInfluenceCache = bikeData != null ? bikeData.FinishingEffect : Singleton<GameDataManager>.Instance.BikeStaticData.BasicBikeFinishingEffect;

        float aerodynamicsBonusInfluence = bikeData != null ? bikeData.AerodynamicsEffect : Singleton<GameDataManager>.Instance.BikeStaticData.BasicBikeAerodynamicsEffect;
        // Scales the aerodynamics effect onto the weight: an effect equal to
        // MaximumAerodynamicsEffect gives 6.75 + 3.75 = 10.5, half of it gives 8.625, and zero
        // gives 6.75.
        BikeWeight = 6.75f + (3.75f * (aerodynamicsBonusInfluence / Singleton<GameDataManager>.Instance.BikeStaticData.MaximumAerodynamicsEffect));

        // Both multipliers start at 1; exactly one of the branches below then replaces one of
        // them.
        CareerDifficultyMultiplier = 1f;
        PlayerEnergyMultiplier = 1f;

        // AI cyclists outside multiplayer scale with stage, team and career season difficulty, and
        // the product becomes CareerDifficultyMultiplier, e.g. 1.2 × 1.1 × 1.05 ≈ 1.386.
        if (!IsPlayerCyclist && !GameplayController.Instance.IsMultiplayer) {
            float etapeMultiplier = GameplayController.Instance.IsMultiplayer ? 1f : GameplayController.Instance.Map.EtapeData.StaticData.DifficultyMultiplier;
            float teamMultiplier = Data.TeamData.GetTeamDifficultyMultiplicatorForCyclist(this);
            float globalSeasonMultiplier = 1f;
            // Season numbers are 1-based, so season 1 maps to list index 0; an index below 0
            // leaves the season multiplier at 1.
            int currentSeasonNumber = Singleton<FenvaLin.Player.PlayerProfile>.Instance.GetSeasonNumber() - 1;
            if (Singleton<GameDataManager>.Instance.CareerSeasonsDifficultiesList.Count > currentSeasonNumber && currentSeasonNumber >= 0) {
                globalSeasonMultiplier = Singleton<GameDataManager>.Instance.CareerSeasonsDifficultiesList[currentSeasonNumber];
            } else if (currentSeasonNumber >= Singleton<GameDataManager>.Instance.CareerSeasonsDifficultiesList.Count) {
                int lastIndex = Singleton<GameDataManager>.Instance.CareerSeasonsDifficultiesList.Count - 1;
                float lastDifficulty = Singleton<GameDataManager>.Instance.CareerSeasonsDifficultiesList[lastIndex];
                float lastDifficultyGap = lastDifficulty - Singleton<GameDataManager>.Instance.CareerSeasonsDifficultiesList[Singleton<GameDataManager>.Instance.CareerSeasonsDifficultiesList.Count - 2];
                globalSeasonMultiplier = lastDifficulty + (lastDifficultyGap * (currentSeasonNumber - lastIndex));
            }

            CareerDifficultyMultiplier = etapeMultiplier * teamMultiplier * globalSeasonMultiplier;
        } else {
            // Player cyclists outside multiplayer take the stage's player energy multiplier, while
            // every cyclist in multiplayer keeps 1.
            PlayerEnergyMultiplier = GameplayController.Instance.IsMultiplayer ? 1f : GameplayController.Instance.Map.EtapeData.StaticData.PlayerEnergyMultiplier;
        }
    }

    public void StageFinished(bool isMultiplayer) {
        Helpers.AssertError(Data != null, "Cyclist::StageFinished - Data in null!");

        // Only single-player stages copy virtual energy, total time and sprint and mountain points
        // back into Data; the reads go through the fallback-aware properties, so a handler-less
        // cyclist's fallback values are saved too.
        if (!isMultiplayer) {
            Data.Energy = VirtualEnergy;
            Data.TotalTime = VirtualTotalTime;
            Data.SprintPoints = VirtualSprintPoints;
            Data.MountainPoints = VirtualMountainPoints;
        }

        // The morale handler is notified in both modes, with the mode passed along.
        if (cyclistMoraleHandler != null) {
            cyclistMoraleHandler.StageFinished(isMultiplayer);
        }
    }

    #region Update methods

    /// <summary>
    /// Not a Unity message, so the race loop has to call it each frame; it is skipped before Start
    /// finishes, while the game is paused and after Finished is set. Handlers update in the same
    /// order as Setup and Reset.
    /// </summary>
    public virtual void UpdateCyclist() {
        if (Initialized && !GameplayController.Instance.IsPaused() && !Finished) {
            cyclistPhysicsHandler.Update();
            cyclistStateHandler.Update();
            cyclistRankingDataHandler.Update();
            cyclistConditionHandler.Update();
            cyclistAnimationHandler.Update();
            cyclistSoundsHandler.Update();
            cyclistStrategyHandler.Update();
            cyclistMoraleHandler.Update();
        }
    }

    /// <summary>
    /// Uses the same gate as UpdateCyclist; physics is the only handler with a late-update step.
    /// </summary>
    public virtual void LateUpdateCyclist() {
        if (Initialized && !GameplayController.Instance.IsPaused() && !Finished) {
            cyclistPhysicsHandler.LateUpdate();
        }
    }

    #endregion

    public void ShowSpecialityIcon(bool show = true) {
        cyclistAnimationHandler.ShowSpecialityIcon(show);
    }

    /// <summary>
    /// True when both cyclists' Data share the same TeamData and this cyclist's Data reports being
    /// leader; passing this cyclist itself reduces to Data.IsLeader().
    /// </summary>
    public bool IsLeaderForCyclist(Cyclist c) {
        return Data.TeamData == c.Data.TeamData && Data.IsLeader();
    }

    public bool IsOffensive() {
        return cyclistStateHandler.IsOffensive();
    }

    public bool ShouldEasilyRepositionInPeloton() {
        return cyclistStateHandler.ShouldEasilyRepositionInPeloton();
    }

    public bool ShouldBeCountedAsPelotonBegining() {
        return cyclistStateHandler.ShouldBeCountedAsPelotonBegining();
    }

    public bool IsDoingInfiniteAction() {
        return cyclistStateHandler.IsDoingInfiniteAction();
    }

    public bool IsInTeamAction() {
        return cyclistStateHandler.IsInTeamAction();
    }

    public bool IsInOutsideMainGroupAction() {
        return cyclistStateHandler.IsInOutsideMainGroupAction();
    }

    public bool IsLeaderChangingAction() {
        return cyclistStateHandler.IsLeaderChangingAction();
    }

    public bool IsActionThatWholeTeamShouldDo() {
        return cyclistStateHandler.IsActionThatWholeTeamShouldDo();
    }

    public bool IsInGroupAction(bool forPeloton = false) {
        return cyclistStateHandler.IsInGroupAction(forPeloton);
    }

    /// <summary>
    /// Overridable hook; the base version only refreshes the trail colour.
    /// </summary>
    public virtual void OnStateChanged() {
        cyclistAnimationHandler.ChangeTrailColor();
    }

    public virtual void OnGatePassed(EtapeGateData gateData, int rank, int aquiredMountainPoints, int aquiredSprintPoints) {
        // Only the first cyclist through a gate triggers its gate sounds.
        if (rank == 1) {
            cyclistSoundsHandler.PlayGateSounds(gateData.StaticData.Type);
        }

        if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK) {
            cyclistConditionHandler.OnPassedRestockZone();
        }

        // Morale is updated with the rank for every gate type.
        cyclistMoraleHandler.OnGatePassed(rank);

        // FlagNoMorePoints latches: at a sprint gate the first pass awarding no sprint points sets
        // it, and at a mountain gate the first pass awarding no mountain points does, and this
        // code never clears it. Example: ranks 1 to 3 score, rank 4 gets 0 sprint points, the flag
        // turns true and later riders skip the check. Other gate types leave it untouched.
        if (!gateData.FlagNoMorePoints) {
            switch (gateData.StaticData.Type) {
                case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
                    gateData.FlagNoMorePoints = aquiredSprintPoints <= 0;
                    break;

                case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
                case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
                    gateData.FlagNoMorePoints = aquiredMountainPoints <= 0;
                    break;
            }
        }
    }

    public void EatConsumableGel() {
        cyclistConditionHandler.EatConsumableGel();
    }

    public void DrinkWater() {
        cyclistConditionHandler.DrinkWater();
    }

    public void GiveSupplies() {
        cyclistConditionHandler.GiveSupplies();
    }

    /// <summary>
    /// Integer halving of the physics handler's tile index, so physics tiles 6 and 7 both give 3.
    /// </summary>
    public int GetCurrentTile() {
        return cyclistPhysicsHandler.CurrentTile / 2;
    }

    public void SetRoadLane(int roadLane) {
        cyclistPhysicsHandler.SetRoadLane(roadLane);
    }

    public MapRoadType GetCurrentRoadType() {
        return cyclistPhysicsHandler.GetCurrentRoadType();
    }

    public MapRoadType GetCurrentAverageRoadType() {
        return cyclistPhysicsHandler.GetCurrentAverageRoadType();
    }

    public GroupPositioning GetGroupPositioning() {
        return cyclistPhysicsHandler.GetGroupPositioning();
    }

    public void SetStartPosition(bool forceBeingFirst = false) {
        cyclistPhysicsHandler.SetStartPosition(forceBeingFirst);
    }

    public void SetIndicatorActive(bool active) {
        cyclistAnimationHandler.SetIndicatorActive(active);
    }

    public void PauseAnimation(bool isTutorialPause) {
        cyclistAnimationHandler.PauseAnimation(isTutorialPause);
    }

    public void ShowAnimations(bool show) {
        cyclistAnimationHandler.ShowAnimations(show);
    }

    /// <summary>
    /// Recovering to finish the stage is always allowed; every other action needs VirtualEnergy
    /// strictly above 100, so exactly 100 fails.
    /// </summary>
    public bool EnoughEnergyForAction(CyclistActionType action) {
        switch (action) {
            case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                return true;
            default:
                return VirtualEnergy > 100;
        }
    }

    public bool IsUsingMoraleBooster() {
        return cyclistMoraleHandler.IsUsingMoraleBooster();
    }

    public void UseMoraleBooster() {
        cyclistMoraleHandler.UseMoraleBooster();
    }

    public void DebugApplyInfluence(MoraleInfluenceType moraleType) {
        cyclistMoraleHandler.DebugApplyInfluence(moraleType);
    }

    public bool IsApproachingAGate() {
        return cyclistRankingDataHandler.IsApproachingAGate();
    }

    public bool ApproachingAGateIsAFinishLine() {
        return cyclistRankingDataHandler.ApproachingAGateIsAFinishLine();
    }

    /// <summary>
    /// False when the visible list is null; otherwise true only if this cyclist is missing from the
    /// cyclists the player can see.
    /// </summary>
    public bool IsNotInMainPlayerGroup() {
        List<Cyclist> visibleCyclist = GameplayController.Instance.FindPlayerVisibleCyclists();
        return visibleCyclist != null && !visibleCyclist.Contains(this);
    }

    /// <summary>
    /// Compares x positions with the camera-followed cyclist; a cyclist level with it counts as
    /// neither behind nor in front.
    /// </summary>
    public bool IsBehindMainPlayerGroup() {
        return IsNotInMainPlayerGroup() && Position.x < GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x;
    }

    public bool IsInFrontOfMainPlayerGroup() {
        return IsNotInMainPlayerGroup() && Position.x > GameplayController.Instance.GameCamera.CameraFollowedCyclist.Position.x;
    }
}

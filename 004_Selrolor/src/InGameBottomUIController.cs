/*
 * Drives the bottom in-race HUD: a minimap strip with gate pins, pooled group markers, a
 * camera-view marker and a supply-run marker, plus the race clock, leader label, remaining
 * distance, career objectives, sound toggles, pause animations and two timed fades. Awake builds
 * the pins, a fixed pool of group widgets and the objectives panel from GameplayController's
 * current stage, then hides race widgets until GameStarted(true) is called. While the race is
 * unfinished, Update refreshes the map, groups and clock every frame and throttles distance and
 * objectives to once per second. Fades and the Escape pause key keep working after the finish.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Tutorial;
using DG.Tweening;
using FenvaLin.Localization;

/// <summary>
/// Build and GameStarted run from Awake and read GameplayController.Instance and its Map, so both
/// must exist before this component wakes.
/// </summary>
public class InGameBottomUIController : MonoBehaviour
{
    public Animator AnimatorButtonPause;
    public Animator AnimatorBottonUI;
    public Animator AnimatorLeaveButton;

    public GameObject PrefabPeloton;
    public GameObject PrefabPin;

    public RectTransform RectElementsContainer;

    public RectTransform RectPauseButton;
    public RectTransform RectInfos;

    public Image Fade;
    /// <summary>
    /// Total length of the black fade; fadeTimer counts down from it and Update sets alpha to
    /// elapsed / total.
    /// </summary>
    float fadeTime;
    float fadeTimer;

    /// <summary>
    /// Starts at zero so the first unfinished frame drops it below zero and refreshes objectives at
    /// once.
    /// </summary>
    float objectivesUpdateTimer = 0.0f;

    public TextMeshProUGUI FastForwardingLabel;

    /// <summary>
    /// Number of group widgets created up front; groups beyond this count never get a widget.
    /// </summary>
    private const int GROUPS_OBJECTS_POOL_COUNT = 10;

    public MiniMap MiniMap;
    public Image CameraMarker;
    [SerializeField] private Image playerCyclistDoingBringSuppliesMarker;

    public TextMeshProUGUI LabelTimer;
    public TextMeshProUGUI LabelPosition;
    public TextMeshProUGUI LabelDistance;
    public Button ButtonLeave;
    public SliderButton ButtonMusic;
    public SliderButton ButtonSFX;

    private List<InGameGroupUIController> groupsList = new List<InGameGroupUIController>();

    bool paused = false;
    int groupCount = 0;

    /// <summary>
    /// Divisor for group positions in SetPositionOfGroup; GameStarted, which Awake calls, replaces
    /// it with the real map length.
    /// </summary>
    float mapLengthInSceneValuesCache = 1;
    /// <summary>
    /// Starts at zero so the first refresh happens on the first frame; afterwards it paces updates
    /// to one per second.
    /// </summary>
    float updateLeftDistanceTimer = 0;

    public GameObject InGameObjectivePrefab;
    public Transform InGameObjectivesContainer;
    public List<InGameObjectives> ListInGameObjectives;

    public Image OneOnOneDistanceParent;
    public TextMeshProUGUI OneOnOneDistanceLabel;
    /// <summary>
    /// Divisor for the distance fade, while oneOnOneDistanceFadeTimer counts down from a fixed 2
    /// seconds, so alpha starts at 2 / this value.
    /// </summary>
    private float oneOnOneDistanceFadeTime = 0.0f;
    private float oneOnOneDistanceFadeTimer = 0.0f;

    /// <summary>
    /// Minimum normalized gap between neighbouring group markers; set in Awake from the screen
    /// aspect, e.g. 1080 / 1920 * 0.075 ≈ 0.042.
    /// </summary>
    private float groupBoxSize;

    [SerializeField] private TutorialTextBox tutorialTextBox;
    [SerializeField] private TextMeshProUGUI autoplayButtonLabel;
    [SerializeField] private Image autoplayButtonBackground;

    private TutorialData currentTutorialData = null;

    void Awake ()
    {
        // Build runs first so the pooled group widgets exist when GameStarted(false) hides them
        // below.
        Build();
        ButtonLeave.onClick.AddListener(() => OnLeave());
        ButtonSFX.button.onClick.AddListener(() => ToggleSFX());
        ButtonMusic.button.onClick.AddListener(() => ToggleMusic());

        // Hides the pause button, info panel, camera marker and group widgets until the race
        // really starts.
        GameStarted(false);

        // Buttons are reset and then set to match the stored SoundManager flags, so the HUD opens
        // showing the current audio state.
        ButtonSFX.Reset();
        ButtonMusic.Reset();

        if(Singleton<SoundManager>.Instance.SoundOn)
            ButtonSFX.Enable();
        else 
            ButtonSFX.Disable();

        if(Singleton<SoundManager>.Instance.MusicOn)
            ButtonMusic.Enable();
        else
            ButtonMusic.Disable();

        SetFastForwardingLabel();
        SetAutoplayLabel();
        // Taller-than-wide screens give a larger gap; a 1920x1080 landscape screen gives 0.5625 *
        // 0.075 ≈ 0.042.
        groupBoxSize = ((float)Screen.height / (float)Screen.width) * 0.075f;
    }

    public void GameStarted(bool started = true)
    {
        // Caches the map length used to normalize group positions each frame.
        mapLengthInSceneValuesCache = GameplayController.Instance.Map.LengthInSceneValue;
        ShowPauseButton(started);

        CameraMarker.gameObject.SetActive(started);
        playerCyclistDoingBringSuppliesMarker.gameObject.SetActive(false);

        for (int i = 0; i < groupsList.Count; i++)
        {
            groupsList[i].gameObject.SetActive(started);
        }

        if (started)
        {
            // Starting the race moves a tutorial that is waiting on step 2 to its next step.
            currentTutorialData = Singleton<Tutorial.TutorialController>.Instance.CurrentTutorialData;

            if (currentTutorialData != null && currentTutorialData.CurrentStep == 2)
                currentTutorialData.NextStep();

            // In head-to-head multiplayer the one-on-one tutorial takes over, but only while it is
            // unfinished and below step 15; otherwise the field is cleared.
            if (GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode)
            {
                currentTutorialData = Singleton<GameDataManager>.Instance.TutorialState.GetTutorialOfType(TutorialType.ONE_ON_ONE);
                if (currentTutorialData != null && !currentTutorialData.IsFinished() && currentTutorialData.CurrentStep < 15)
                    tutorialTextBox.Setup(currentTutorialData);
                else
                    currentTutorialData = null;

                // Runs after ShowPauseButton(started) above, so an active one-on-one tutorial
                // hides the pause button again.
                if (currentTutorialData != null)
                    ShowPauseButton(false);
            }
        }
    }

    void ToggleSFX()
    {
        // The new state is the inverse of the stored flag; the button visuals change before the
        // flag is written.
        bool value = !Singleton<SoundManager>.Instance.SoundOn;

        if (value)
        {
            ButtonSFX.Enable();
        }
        else
        {
            ButtonSFX.Disable();
        }
        Singleton<SoundManager>.Instance.SoundOn = value;
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
    }

    void ToggleMusic()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

        // Unlike ToggleSFX, the click sound here plays before the flag flips.
        bool value = !Singleton<SoundManager>.Instance.MusicOn;

        if (value)
        {
            ButtonMusic.Enable();
        }
        else
        {
            ButtonMusic.Disable();
        }
        Singleton<SoundManager>.Instance.MusicOn = value;
    }

    void OnLeave()
    {
        GameplayUI.Instance.OnQuitClick();
    }

    void Update()
    {
        // Race-only refreshes stop once the race is finished, but the fades and the pause key
        // below still run.
        if (GameplayController.Instance != null && !GameplayController.Instance.Finished)
        {
            UpdateMap();
            UpdateGroups();
            UpdateTimer();
            UpdateLeftDistance();
            UpdateInGameObjectives();
        }

        if(fadeTimer > 0.0f)
        {
            fadeTimer -= Time.deltaTime;

            // Alpha grows with elapsed time, e.g. fadeTime 2 and fadeTimer 1.5 give alpha 0.25.
            Fade.color = new Color(0, 0, 0, (fadeTime - fadeTimer) / fadeTime);

            // The last step can overshoot past zero and push alpha above 1, so the end state is
            // pinned to fully opaque.
            if(fadeTimer <= 0.0f)
                Fade.color = new Color(0, 0, 0, 1);
        }

        if (OneOnOneDistanceParent.gameObject.activeSelf)
        {
            // Uses unscaledDeltaTime so this fade keeps running while game time is paused or
            // fast-forwarded; once the timer drops below zero, the next frame hides the panel.
            if (oneOnOneDistanceFadeTimer >= 0.0f)
            {
                oneOnOneDistanceFadeTimer -= Time.unscaledDeltaTime;

                // Alpha is timer / time, e.g. time 4 starts at 0.5 and fades to 0 in 2 seconds,
                // while time 2 starts at 1.
                OneOnOneDistanceLabel.color = new Color(1, 1, 1, oneOnOneDistanceFadeTimer / oneOnOneDistanceFadeTime);
                OneOnOneDistanceParent.color = new Color(0, 0, 0, (oneOnOneDistanceFadeTimer / oneOnOneDistanceFadeTime));
            }
            else
            {
                OneOnOneDistanceParent.gameObject.SetActive(false);
            }
        }

        // Escape toggles pause unless a mandatory tutorial is running.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (TutorialController.IsMandatoryTutorialInProgress())
                return;

            TogglePause();
        }
    }

    void UpdatePosition(string position)
    {
        LabelPosition.text = position;
    }

    public void ToogleAutoplay()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        GameplayController.Instance.ToggleAutoplay();
        SetAutoplayLabel();
    }

    public void SetAutoplayLabel()
    {
        // Always hides the object four levels above the autoplay label, so this HUD never shows
        // the autoplay control, though ToogleAutoplay still toggles the game.
        autoplayButtonLabel.transform.parent.parent.parent.parent.gameObject.SetActive(false);
    }

    public void ToogleFastForwarding()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");
        GameplayController.Instance.ToggleFastForwardingSpeed();
        SetFastForwardingLabel();
    }

    public void SetFastForwardingLabel()
    {
        // In any of the tutorial modes the whole fast-forward control, four levels above the
        // label, is hidden instead of labelled.
        if (GameplayController.Instance.IsTutorial || global::TutorialController.TUTORIAL_BREAK_I || global::TutorialController.INGAME_TUTORIAL_V)
        {
            FastForwardingLabel.transform.parent.parent.parent.parent.gameObject.SetActive(false);
        }
        else
        {
            // Shows the speed with one decimal, e.g. 2 becomes "2.0x".
            FastForwardingLabel.text = GameplayController.Instance.GetFastForwardingSpeed().ToString("0.0") + "x";
        }
    }

    void UpdateLeftDistance()
    {
        updateLeftDistanceTimer -= Time.deltaTime;
        if (updateLeftDistanceTimer <= 0.0f)
        {
            // Adding rather than resetting keeps a steady one-second cadence even when a frame
            // overshoots.
            updateLeftDistanceTimer += 1.0f;
            if (GameplayController.Instance != null && GameplayController.Instance.Groups.Count > 0 &&
                GameplayController.Instance.Map != null && GameplayController.Instance.Map.FinishingLine != null)
            {
                // The label reads "P" when the first group in the list is the peloton and "#1"
                // otherwise.
                UpdatePosition((GameplayController.Instance.Groups[0].Type == GroupType.PELOTON) ? "P" : "#1");

                // Progress is the first cyclist's x over the finish line's x, e.g. 3000 / 10000 =
                // 0.3.
                float normalizedRemainingDistance = GameplayController.Instance.Groups[0].Cyclists[0].Position.x / GameplayController.Instance.Map.FinishingLine.Position.x;

                string distString = "-";
                // At or past the finish the label stays "-"; otherwise with 0.3 and a 150 km
                // stage, (1 - 0.3) * 150 = 105 km, converted to miles if needed and shown with one
                // decimal and the localized suffix.
                if (normalizedRemainingDistance < 1.0f)
                {
                    float remaining = (1.0f - normalizedRemainingDistance) * GameplayController.Instance.Map.EtapeData.StaticData.DistanceKM;

                    distString = Helpers.KilometersInMilesIfNecessary(remaining).ToString("0.0") + " " + Singleton<LocalizationManager>.Instance.GetLocalizedString("ID_DISTANCE_SUFFIX");
                }
                UpdateDistance(distString);
            }
        }
    }

    void UpdateDistance(string distance)
    {
        LabelDistance.text = distance;
    }

    void UpdateTimer()
    {
        // Truncates to whole seconds; 3725 s formats as "1:02:05" (hours, then minutes and seconds
        // with two digits each).
        int timer = (int) GameplayController.Instance.GetCurrentRaceTime();
        // Turns red when EndTime and TimeOfFirstRiderFinished differ by more than one second;
        // nothing here turns it back.
        if (Mathf.Abs(GameplayController.Instance.EndTime - GameplayController.Instance.TimeOfFirstRiderFinished) > 1)
        {
            LabelTimer.color = Color.red;
        }

        LabelTimer.text = string.Format("{0}:{1:00}:{2:00}", ((timer / 3600)), (timer / 60) % 60, (timer % 60));
    }

    void UpdateMap()
    {
        if (GameplayController.Instance != null &&  GameplayController.Instance.Map != null)
        {
            float roadRatioWidth = MiniMap.GetRatioWidth();
            float minimapWidth = MiniMap.GetMinimapWidth();

            int currentRoadTile = GameplayController.Instance.Map.GetRoadTile(GameplayController.Instance.GameCamera.Position.x);
            float currentTilePos = currentRoadTile * roadRatioWidth;

            // Markers are placed from the minimap's left edge, half its width left of the anchor,
            // at tile index times the per-tile width.
            CameraMarker.rectTransform.anchoredPosition = new Vector2(-minimapWidth / 2.0f + currentTilePos, CameraMarker.rectTransform.anchoredPosition.y);
            // Width is the per-tile minimap width times the number of road tiles the camera sees
            // (camera view over road tile width, both in scene units).
            CameraMarker.rectTransform.sizeDelta = new Vector2(roadRatioWidth * MapHelpers.GetCameraViewInSceneValue() / MapHelpers.PixelValueToSceneValue(GameplayController.Instance.Map.SpritesReferences.RoadElementWidth), CameraMarker.rectTransform.sizeDelta.y);

            // Only the first player cyclist on a supply run is tracked; with none, the marker is
            // hidden.
            Cyclist bringSuppliesPlayerCyclist = GameplayController.Instance.PlayerCyclists.Find(c => c.State.GetActionType() == CyclistActionType.RECOVER_BRING_SUPPLIES);
            playerCyclistDoingBringSuppliesMarker.gameObject.SetActive(bringSuppliesPlayerCyclist != null);
            if (bringSuppliesPlayerCyclist != null) 
            {
                int bringSuppliesTilePosition = GameplayController.Instance.Map.GetRoadTile(bringSuppliesPlayerCyclist.Position.x);
                float bringSuppliesPosition = bringSuppliesTilePosition * roadRatioWidth;

                playerCyclistDoingBringSuppliesMarker.rectTransform.anchoredPosition = new Vector2(-minimapWidth / 2.0f + bringSuppliesPosition, playerCyclistDoingBringSuppliesMarker.rectTransform.anchoredPosition.y);
            }
        }
    }

    void UpdateGroups()
    {
        // Groups whose cyclists have all finished are left off the minimap.
        List<Group> displayGroups = GameplayController.Instance.Groups.FindAll(g => !g.AllCyclistsFinished());

        // Starts above the largest normalized position of 1, so the first marker is clamped only
        // if its group sits within groupBoxSize of 1.2.
        float nextPos = 1.2f;
        groupCount = GameplayController.Instance.Groups.Count;

        int i = 0;
        bool isPelotonShown = false;
        int showedNumber = 0;
        for (int g = 0; g < groupsList.Count; g++)
        {
            // A slot takes the group at its own index only while no group of a type below PELOTON
            // has been shown yet. Once one is shown, the slots after it get null until the last
            // slot.
            Group group = (g < displayGroups.Count&& showedNumber < 1) ? displayGroups[g] : null;
            // The last pool slot is kept for the peloton if it has not appeared yet; Find returns
            // null when no peloton remains.
            if (!isPelotonShown && g == groupsList.Count - 1)
                group = displayGroups.Find(gr => gr.Type == GroupType.PELOTON); 

            groupsList[g].SetGroup(group);
            // Null groups leave nextPos unchanged, so gaps in the pool do not shift later markers.
            nextPos = SetPositionOfGroup(groupsList[g], group, nextPos);

            i = g;

            isPelotonShown = isPelotonShown || (group != null && group.Type == GroupType.PELOTON);
            if (group != null && group.Type < GroupType.PELOTON)
            {
                showedNumber++;
            }
        }
    }

    float SetPositionOfGroup(InGameGroupUIController uiController, Group groupReference, float currentXPos)
    {
        if (groupReference != null && GameplayController.Instance.Map != null)
        {
            // Normalized along the map, e.g. GroupBegining 4800 on a 10000 map gives 0.48.
            float posNormalized = groupReference.GroupBegining / mapLengthInSceneValuesCache;
            
            float targetPos = posNormalized;
            // Keeps each marker at least groupBoxSize behind the previous one, e.g. previous 0.50
            // and box 0.04 turn 0.48 into 0.46. The placed value is returned as the next limit.
            if (targetPos >= currentXPos - groupBoxSize)
                targetPos = currentXPos - groupBoxSize;

            // Both the clamped and the true positions are passed, with the minimap height at the
            // group's real tile.
            uiController.SetPosition(targetPos, posNormalized, MiniMap.GetMinimapHeight(GameplayController.Instance.Map.GetRoadTile(groupReference.GroupBegining)));
            return targetPos;
        }
        else
            return currentXPos;
    }


    /*
     * In game objectives
     */
    void AddInGameObjectives()
    {
        // Objectives exist only in single-player, non-tutorial career races, and at most one panel
        // is created per Build.
        if (!GameplayController.Instance.IsTutorial && !global::TutorialController.TUTORIAL_BREAK_I && !GameplayController.Instance.IsMultiplayer)
        {
            CompetitionStateData competitionData = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();
            EtapeObjectivesData data = competitionData.GetCurrentStageObjective();

            EtapeObjectivesStaticData staticData = GameplayController.Instance.Map.EtapeData.StaticData.ObjectivesStaticData;

            GameObject instance = GameObject.Instantiate(InGameObjectivePrefab, new Vector3(), Quaternion.identity);
            instance.SetActive(true);

            InGameObjectives objectives = instance.GetComponent<InGameObjectives>();
            instance.transform.SetParent(InGameObjectivesContainer, false);

            objectives.Build(data, staticData, GameplayController.Instance.CompetitionType);
            ListInGameObjectives.Add(objectives);
        }
    }

    void UpdateInGameObjectives()
    {
        if (!GameplayController.Instance.IsTutorial && !global::TutorialController.TUTORIAL_BREAK_I && !GameplayController.Instance.IsMultiplayer)
        {
            objectivesUpdateTimer -= Time.deltaTime;
            if (objectivesUpdateTimer < 0.0f)
            {
                // Like the distance timer, it adds a second to keep a steady cadence.
                objectivesUpdateTimer += 1.0f;

                int virtualSprintsGainedByPlayerCyclists = 0;
                int virtualMountainPointsGainedByPlayerCyclists = 0;

                for (int i = 0; i < GameplayController.Instance.PlayerCyclists.Count; i++)
                {
                    Cyclist playerCyclist = GameplayController.Instance.PlayerCyclists[i];
                    // Virtual points minus stored points gives what the player cyclists have
                    // earned so far in this stage, summed over all of them.
                    virtualSprintsGainedByPlayerCyclists += playerCyclist.VirtualSprintPoints - playerCyclist.Data.SprintPoints;
                    virtualMountainPointsGainedByPlayerCyclists += playerCyclist.VirtualMountainPoints - playerCyclist.Data.MountainPoints;
                }

                // Best 1-based place of any player cyclist in the last gate ranking; it stays
                // int.MaxValue when none is ranked.
                int etapeRank = int.MaxValue;
                for (int i = 0; i < GameplayController.Instance.Map.LastGateData.Ranking.Count; i++)
                {
                    int assignedId = GameplayController.Instance.Map.LastGateData.Ranking[i];
                    Cyclist playerCyclist = GameplayController.Instance.PlayerCyclists.Find(c => c.AssignedId == assignedId);
                    if (playerCyclist != null)
                    {
                        etapeRank = i + 1;
                        break;
                    }
                }

                CompetitionStateData cdata = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

                int gcRank = int.MaxValue;
                int sprintJerseyRank = int.MaxValue;
                int climbersRank = int.MaxValue;

                // Jersey ranks are computed only once the last gate has a ranking; otherwise they
                // stay int.MaxValue. If no player cyclist appears in an ordering, FindIndex gives
                // -1 and the rank becomes 0.
                if (GameplayController.Instance.Map.LastGateData.Ranking.Count > 0)
                {
                    gcRank = RankingsHelpers.OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.TIME_RANKING_JERSEY, cdata.StaticData.Type).ToList().FindIndex(c => c.IsPlayerCyclist) + 1;
                    sprintJerseyRank = RankingsHelpers.OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.SPRINT_RANKING_JERSEY, cdata.StaticData.Type).ToList().FindIndex(c => c.IsPlayerCyclist) + 1;
                    climbersRank = RankingsHelpers.OrderForJerseyRanking(GameplayController.Instance.Cyclists, JerseyType.MOUNTAIN_RANKING_JERSEY, cdata.StaticData.Type).ToList().FindIndex(c => c.IsPlayerCyclist) + 1;
                }

                if (ListInGameObjectives != null && ListInGameObjectives.Count > 0)
                {   
                    // Only the first panel in the list receives updates.
                    ListInGameObjectives[0].UpdateValues(etapeRank, virtualSprintsGainedByPlayerCyclists, virtualMountainPointsGainedByPlayerCyclists, gcRank, sprintJerseyRank, climbersRank);
                }
            }
        }
    }



    public void Build()
    {
        // Order matters: pins go in first, then the group widgets above them, then the objectives
        // panel.
        EtapeData etape = GameplayController.Instance.GetCorrectEtapeData();
        GenerateGates(etape);

        GenerateGroups(GameplayController.Instance.Groups);

        AddInGameObjectives();
    }

    void GenerateGates(EtapeData etape)
    {
        CompetitionStateData cdata = Singleton<GameDataManager>.Instance.CareerStateData.GetSelectedCompetition();

        Map map = GameplayController.Instance.Map;
        for (int i = 0; i < etape.EtapeGatesData.Length; i++)
        {
            EtapeGateData gateData = etape.EtapeGatesData[i];
            // Start, finish and restock gates get no pin.
            if (gateData.StaticData.Type == EtapeGateType.GATE_TYPE_FINISH_LINE ||
                gateData.StaticData.Type == EtapeGateType.GATE_TYPE_START_LINE ||
                gateData.StaticData.Type == EtapeGateType.GATE_TYPE_RESTOCK)
            {
                continue;
            }

            // Pin position is the gate's tile over the map's tile length, e.g. tile 250 of 1000
            // gives 0.25.
            float p = (float)gateData.StaticData.TilePosition / (float)map.LengthInTiles;
            AddPin(p, gateData.StaticData.Type, GameplayController.Instance.CompetitionType);
        }

        if(GameplayController.Instance.IsTutorial)
        {
            // Tutorial races always get a sprint pin at 10% and a mountain pin at 20% of the
            // strip.
            AddPin(0.1f, EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT, GameplayController.Instance.CompetitionType);
            AddPin(0.2f, EtapeGateType.GATE_TYPE_MOUNTAIN_1, GameplayController.Instance.CompetitionType);
        }
    }

    void GenerateGroups(List<Group> groups)
    {
        for (int i = 0; i < GROUPS_OBJECTS_POOL_COUNT; i++)
        {
            AddGroup();
        }
        // After reversing, slot 0 is the last widget created, which Unity UI draws above its
        // earlier siblings, so the first group's marker renders on top.
        groupsList.Reverse();

        // Only the first groups, up to the pool size, are bound and shown here; UpdateGroups
        // rebinds every slot each frame.
        for (int i = 0; i < GameplayController.Instance.Groups.Count && i < groupsList.Count; i++)
        {
            groupsList[i].SetGroup(GameplayController.Instance.Groups[i]);
            groupsList[i].Show();
        }
    }

    void AddPin(float normalizedPosition, EtapeGateType type, CompetitionType competitionType)
    {
        GameObject instance = GameObject.Instantiate(PrefabPin, new Vector3(), Quaternion.identity);
        TopologyPinController stepPin = instance.GetComponent<TopologyPinController>();
        stepPin.setIcon(type, competitionType);

        // Parenting with worldPositionStays false keeps the prefab's local layout inside the
        // strip.
        instance.transform.SetParent(RectElementsContainer.transform, false);
        RectTransform rect = instance.GetComponent<RectTransform>();

        Vector2 normalized = Vector2.zero;
        normalized.x = normalizedPosition;
        // Setting both anchors to (p, 0) with a zero offset pins the marker at fraction p of the
        // strip width, on its bottom edge.
        rect.anchorMax = normalized;
        rect.anchorMin = normalized;
        rect.anchoredPosition = Vector2.zero;
    }

    void AddGroup()
    {
        GameObject instance = GameObject.Instantiate(PrefabPeloton, new Vector3(), Quaternion.identity);
        InGameGroupUIController uiController = instance.GetComponent<InGameGroupUIController>();

        instance.transform.SetParent(RectElementsContainer.transform, false);
        groupsList.Add(uiController);
    }

    public void ShowPauseButton(bool show = true)
    {
        RectInfos.gameObject.SetActive(show);
        RectPauseButton.gameObject.SetActive(show);

        if (show)
        {
            // Pop-in effect: the pause button grows from half size with an elastic ease over 1
            // second, the info panel over 0.2 seconds.
            RectPauseButton.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            RectPauseButton.DOScale(1.0f, 1.0f).SetEase(Ease.OutElastic);

            RectInfos.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            RectInfos.DOScale(1.0f, 0.2f);
        }

        // In tutorial races these widgets are hidden regardless of the show argument.
        if (GameplayController.Instance.IsTutorial)
        {
            AnimatorButtonPause.gameObject.SetActive(false);
            RectInfos.gameObject.SetActive(false);
            RectPauseButton.gameObject.SetActive(false);
        }
    }

    public void TogglePause()
    {
        Singleton<SoundManager>.Instance.PlaySound("MENU_SELECT");

        // The local flag decides the direction; UI state changes before GameplayController is told
        // to pause or resume.
        if (paused)
        {
            Unpause();
            GameplayController.Instance.Pause(false);
        }
        else
        {
            Pause();
            GameplayController.Instance.Pause(true);
        }
    }

    /// <summary>
    /// Changes only the HUD animations and flag, with no sound and no call to GameplayController,
    /// for callers that already changed the game's pause state.
    /// </summary>
    public void HandlePauseUI(bool paused)
    {
        if(paused) {
            this.Pause();
        } else {
            this.Unpause();
        }
    }

    public void Pause()
    {
        paused = true;

        AnimatorButtonPause.SetTrigger("ToPause");
        AnimatorBottonUI.SetTrigger("ToPause");
        // Only pausing fires a trigger on the leave button; Unpause leaves that animator
        // untouched.
        AnimatorLeaveButton.SetTrigger("ToCancel");

        if(global::TutorialController.INGAME_TUTORIAL_V)
        {
            AnimatorLeaveButton.gameObject.SetActive(false);
        }

        if (GameplayController.Instance.IsTutorial)
        {
            AnimatorButtonPause.gameObject.SetActive(false);
        }
    }

    public void Unpause()
    {
        paused = false;

        AnimatorButtonPause.SetTrigger("ToPlay");
        AnimatorBottonUI.SetTrigger("ToPlay");

        if(global::TutorialController.INGAME_TUTORIAL_V)
        {
            AnimatorLeaveButton.gameObject.SetActive(false);
        }

        if (GameplayController.Instance.IsTutorial)
        {
            AnimatorButtonPause.gameObject.SetActive(false);
        }

    }

    public void ShowFade(float time)
    {
        Fade.gameObject.SetActive(true);

        // Alpha starts at 0 and Update ramps it to opaque over the given time. With a time of 0 or
        // less the countdown never starts and the overlay stays transparent.
        fadeTime = time;
        fadeTimer = fadeTime;
        Fade.color = new Color(0, 0, 0, 0);
    }

    public void ShowOneOnOneDistanceFade(float distance, float time)
    {
        OneOnOneDistanceParent.gameObject.SetActive(true);
        OneOnOneDistanceParent.color = new Color(0, 0, 0, 1);
        // The unit suffix is a fixed "miles" or "km" string rather than the localized one used by
        // the distance label.
        OneOnOneDistanceLabel.text = Helpers.KilometersInMilesIfNecessary(distance).ToString("0.0") + " " + (Helpers.ShouldDisplayMilesNotKilometers() ? "miles" : "km");
        OneOnOneDistanceLabel.color = new Color(1, 1, 1, 1);
        // The countdown always starts at 2 seconds while time only scales the alpha, so times
        // below 2 start above full alpha and the panel stays fully opaque until the timer drops
        // below time.
        oneOnOneDistanceFadeTimer = 2.0f;
        oneOnOneDistanceFadeTime = time;
    }

    public Vector3 GetPositionOfGroupWithRider(Cyclist cyclist)
    {
        // Returns the position of the first widget whose group contains the cyclist; Vector3.zero
        // means none was found, and a caller cannot tell that apart from a real zero position.
        for (int i = 0; i < groupsList.Count; i++)
        {
            if (groupsList[i].ContainsCyclist(cyclist))
                return groupsList[i].GetGroupPosition();
        }

        return Vector3.zero;
    }
}

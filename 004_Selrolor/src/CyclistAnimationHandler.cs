/*
 * Drives the on-track visuals of one cyclist passed to the constructor: sprite animations, jersey
 * coloring, shadow, name labels, trails, and effort and morale effects. Setup must run once first.
 * It resolves child objects under the cyclist's "Container" transform, applies the jersey
 * material, and chooses between the full sprite pair and the simplified outline animation. Update
 * then uses Time.deltaTime, so it expects a call per frame. UpdateAnimation picks a clip and
 * framerate whenever the cyclist enters a new tile, based on a smoothed road type and the
 * cyclist's current action. ChangeTrailColor arms a colored trail whose timer UpdateTrail counts
 * down and fades. The performance-optimization flag and the head-to-head rival flag are read
 * across most methods to hide or simplify effects.
 */
using UnityEngine;
using System;

public class CyclistAnimationHandler
{
    /// <summary>
    /// The cyclist whose visuals are driven; every method reads its data, state or transform.
    /// </summary>
    private Cyclist cyclist;

    public CyclistAnimationMain AnimationMain;
    public CyclistAnimationJersey AnimationJersey;
    
    public Renderer AnimationMainRendererComponent;
    public Renderer AnimationJerseyRendererComponent;

    public GameObject SimplifiedCyclistAnimationParent;
    /// <summary>
    /// Animator of the outline object, used instead of the sprite pair for non-player cyclists when
    /// optimizing.
    /// </summary>
    public Animator SimplifiedCyclistAnimationComponent;

    public SpriteRenderer Shadow;
    public GameObject LeaderIndicator;
    public SpriteRenderer EffortIndicator;
    /// <summary>
    /// Holds the last jersey shader loaded in SetupCyclistAnimation; the polka-dot branch leaves it
    /// unchanged.
    /// </summary>
    public Shader Shader;

    public SpriteRenderer Trail;
    public SpriteRenderer TrailForMoraleBooster1;
    public SpriteRenderer TrailForMoraleBooster2;

    // components
    public GameObject NameLabelsParent;
    public TextMesh NameLabel;
    public TextMesh NameShadowLabel;

    GameObject specialityIconsParentReference;
    SpriteRenderer sprinterSpecialityIconReference;
    SpriteRenderer climberSpecialityIconReference;
    SpriteRenderer roulerSpecialityIconReference;
    SpriteRenderer barouderSpecialityIconReference;

    public SpriteRenderer SelectionIndicator;
    public Animation SelectionIndicatorAnimation;

    public CyclistPointsAquiredAnimation CyclistPointsAquiredAnimation;

    public Animation MoraleAnimationSD;
    public ParticleSystem MoraleAnimationHD;

    public ParticleSystem EnergySpendingParticleAnimation;
    #region ANIMATION_INFO

    /// <summary>
    /// PreviousTileType keeps the last decided road type, so short changes in the road can be
    /// ignored. CurrentTileType is the type actually used to pick the animation.
    /// </summary>
    MapRoadType PreviousTileType;
    MapRoadType CurrentTileType;

    /// <summary>
    /// Name of the clip chosen last; compared with each new choice so a clip is only restarted when
    /// it changes.
    /// </summary>
    private string CurrentAnimation = "common_biker";
    private int AnimationFramerate = 10;

    /// <summary>
    /// Game seconds left before the trail fades; ChangeTrailColor sets it to 3, 5 or 10.
    /// </summary>
    private float TrailShowTimer = 0f;
    /// <summary>
    /// Used both as the trail's alpha and as the timer value at which fading starts, so the alpha
    /// has no jump when fading begins.
    /// </summary>
    private const float TRAIL_ALPHA = 0.75f;
    /// <summary>
    /// Tile index at which the clip was last chosen; UpdateAnimation does nothing more until this
    /// differs from the current tile.
    /// </summary>
    private int PreviousTileForAnimation = 0;

    /// <summary>
    /// True for cyclists in a multiplayer head-to-head race that belong neither to the player nor
    /// to the rival team. They are drawn as ghosts without trails, effort colors or morale effects.
    /// </summary>
    private bool isNotImportantHeadToHeadRival;
    #endregion

    /// <summary>
    /// Only stores the cyclist; every component reference stays null until Setup runs.
    /// </summary>
    public CyclistAnimationHandler(Cyclist _cyclist)
    {
        cyclist = _cyclist;
    }

    /// <summary>
    /// Order matters: SetupCyclistAnimation needs the rival flag, and SetupReferences must fill the
    /// fields that the later steps and the rest of this method touch.
    /// </summary>
    public void Setup()
    {
        isNotImportantHeadToHeadRival = GameplayController.Instance.IsMultiplayer && Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode && !cyclist.IsPlayerCyclist && !cyclist.Team.Data.IsHeadToHeadRival;

        SetupReferences();
        SetupCyclistAnimation();
        SetupSimplifiedCyclistAnimation();

        // Under performance optimization only the player's shadow stays on; UpdateAnimation later
        // turns the shadow on again whenever the cyclist is not near a gate.
        Shadow.gameObject.SetActive(!Controller.Instance.ShouldOptimizePerformance || cyclist.IsPlayerCyclist);

        // In multiplayer races other than head-to-head, the label shows the opponent's name,
        // prefixed with "1. " for the leader; otherwise it shows the rider's own name.
        string SpecificCyclistName = (GameplayController.Instance.IsMultiplayer && !Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode) ? ((cyclist.Data.IsLeader() ? "1. " : string.Empty) + cyclist.Team.Data.MultiplayerOpponentName) : cyclist.Data.StaticData.Name;
        NameLabel.text = NameShadowLabel.text = SpecificCyclistName;

        bool isInGameTutorial = TutorialController.INGAME_TUTORIAL_II || TutorialController.INGAME_TUTORIAL_III || TutorialController.INGAME_TUTORIAL_IV;
        bool showCyclistNames = !TutorialController.INGAME_TUTORIAL_I;

        // Player cyclists get a fixed gold color in every mode. Others are fully transparent
        // during the first in-game tutorial, white in tutorials II to IV, and orange otherwise.
        NameLabel.color = cyclist.IsPlayerCyclist ? new Color(1f, 0.7647f, 0f, 1f) : (!showCyclistNames) ? new Color(0f, 0f, 0f, 0f) : isInGameTutorial ? Color.white : new Color(1f, 0.4f, 0, 1f);
        // Shadow text turns transparent for non-player cyclists in the first tutorial; every other
        // case keeps its existing color.
        NameShadowLabel.color = (!cyclist.IsPlayerCyclist && !showCyclistNames) ? new Color(0f, 0f, 0f, 0f) : NameShadowLabel.color;
        // Labels start visible only for player cyclists.
        NameLabelsParent.gameObject.SetActive(cyclist.IsPlayerCyclist);

        // Stronger riders get bigger labels: a ratio of 0.6 gives scale 1.5, while any ratio below
        // 0.4 is raised to the minimum scale of 1.
        float overall = cyclist.Data.GetOverallValue() / Globals.MAX_CYCLIST_SKILL_RATING;
        float scale = Mathf.Max(1f, overall * 2.5f);
        NameLabelsParent.transform.localScale = new Vector3(scale, scale, 1f);

        // The selection pulse loops but stays hidden until SetIndicatorActive(true).
        SelectionIndicatorAnimation.wrapMode = WrapMode.Loop;
        SelectionIndicator.gameObject.SetActive(false);
    }

    /// <summary>
    /// Resolves every visual component by fixed child names under "Container". A renamed or missing
    /// child makes Find return null and the next call throw, so these paths must match the
    /// cyclist's hierarchy.
    /// </summary>
    private void SetupReferences()
    {
        Transform containerTransform = cyclist.transform.Find("Container");

        AnimationMain = containerTransform.Find("Animation").Find("Main").GetComponent<CyclistAnimationMain>();
        AnimationJersey = containerTransform.Find("Animation").Find("Jersey").GetComponent<CyclistAnimationJersey>();
        AnimationMainRendererComponent = AnimationMain.GetComponent<Renderer>();
        AnimationJerseyRendererComponent = AnimationJersey.GetComponent<Renderer>();

        SimplifiedCyclistAnimationParent = containerTransform.Find("Animation").Find("Outline").gameObject;
        SimplifiedCyclistAnimationComponent = SimplifiedCyclistAnimationParent.GetComponent<Animator>();

        Shadow = containerTransform.Find("Shadow").Find("Sprite").GetComponent<SpriteRenderer>();
        LeaderIndicator = containerTransform.Find("Shadow").Find("LeaderIndicator").gameObject;
        EffortIndicator = containerTransform.Find("EffortIndicator").Find("Sprite").GetComponent<SpriteRenderer>();

        Transform trailTransform = containerTransform.Find("TrailsConteiner").Find("Trail");
        Trail = trailTransform.Find("Sprite0").GetComponent<SpriteRenderer>();
        TrailForMoraleBooster1 = trailTransform.Find("Sprite1").GetComponent<SpriteRenderer>();
        TrailForMoraleBooster2 = trailTransform.Find("Sprite2").GetComponent<SpriteRenderer>();

        NameLabelsParent = containerTransform.Find("NameLabelsParent").gameObject;
        NameLabel = NameLabelsParent.transform.Find("NameLabel").GetComponent<TextMesh>();
        NameShadowLabel = NameLabelsParent.transform.Find("NameShadowLabel").GetComponent<TextMesh>();

        SelectionIndicator = containerTransform.Find("SelectionIndicator").Find("Sprite").GetComponent<SpriteRenderer>();
        SelectionIndicatorAnimation = SelectionIndicator.transform.GetComponent<Animation>();

        CyclistPointsAquiredAnimation = containerTransform.Find("PointsAquiredAnimation").GetComponent<CyclistPointsAquiredAnimation>();

        // The SD morale effect is the legacy Animation on the trails container and the HD one is a
        // particle system; UpdateTrail runs only one of them, depending on optimization.
        MoraleAnimationSD = containerTransform.Find("TrailsConteiner").GetComponent<Animation>();
        MoraleAnimationHD = containerTransform.Find("MoraleParticles").GetComponent<ParticleSystem>();

        EnergySpendingParticleAnimation = containerTransform.Find("EnergySpendingParticleAnimation").GetComponent<ParticleSystem>();

        specialityIconsParentReference = containerTransform.Find("SpecialityImage").gameObject;
        sprinterSpecialityIconReference = specialityIconsParentReference.transform.Find("Sprinter").GetComponent<SpriteRenderer>();
        climberSpecialityIconReference = specialityIconsParentReference.transform.Find("Climber").GetComponent<SpriteRenderer>();
        roulerSpecialityIconReference = specialityIconsParentReference.transform.Find("Rouler").GetComponent<SpriteRenderer>();
        barouderSpecialityIconReference = specialityIconsParentReference.transform.Find("Barouder").GetComponent<SpriteRenderer>();

        // At most one speciality icon is enabled, matching the cyclist's type; the parent stays
        // hidden until ShowSpecialityIcon.
        sprinterSpecialityIconReference.gameObject.SetActive(cyclist.Data.StaticData.Type == CyclistType.SPRINTER);
        climberSpecialityIconReference.gameObject.SetActive(cyclist.Data.StaticData.Type == CyclistType.CLIMBER);
        roulerSpecialityIconReference.gameObject.SetActive(cyclist.Data.StaticData.Type == CyclistType.ROULEUR);
        barouderSpecialityIconReference.gameObject.SetActive(cyclist.Data.StaticData.Type == CyclistType.BAROUDEUR);
        specialityIconsParentReference.SetActive(false);

    }

    /// <summary>
    /// Jersey looks follow a priority: time ranking, then mountain (needs points above 0), then
    /// additional ranking, then sprint (needs points above 0), then the team jersey. Tutorials skip
    /// all special jerseys. Reading Renderer.material gives the renderer its own material instance,
    /// so changes affect only this cyclist.
    /// </summary>
    private void SetupCyclistAnimation()
    {
        // Without both renderers the material step is skipped, but the clip and visibility steps
        // below still run.
        if (AnimationMainRendererComponent != null && AnimationJerseyRendererComponent != null)
        {
            // Ghost look for unimportant head-to-head riders: white jersey, a grey body with the
            // ghost shader, and a white shadow.
            if (isNotImportantHeadToHeadRival)
            {
                Material currentMaterial = AnimationJersey.GetComponent<Renderer>().material;
                currentMaterial.shader = Shader = Resources.Load("Shaders/SpecialJerseyShader", typeof(Shader)) as Shader;
                currentMaterial.SetColor("_Color1", new Color(1f, 1f, 1f, 1f));

                Material currentRidingMaterial = AnimationMain.GetComponent<Renderer>().material;
                currentRidingMaterial.shader = Resources.Load("Shaders/GhostShader", typeof(Shader)) as Shader;
                currentRidingMaterial.SetColor("_Color1", new Color(0.5f, 0.5f, 0.5f, 1f));

                Shadow.color = Color.white;
            }
            else
            {
                CompetitionType currentCompetitionType = GameplayController.Instance.CompetitionType;

                if (cyclist.Data.IsTimeRankingJerseyWearer && !GameplayController.Instance.IsTutorial)
                {
                    // create yellow shader and apply it
                    Material currentMaterial = AnimationJerseyRendererComponent.material;
                    currentMaterial.shader = Shader = Resources.Load("Shaders/SpecialJerseyShader", typeof(Shader)) as Shader;
                    // Red leader jersey under Vuelta rules, yellow otherwise.
                    currentMaterial.SetColor("_Color1", currentCompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? new Color(1f, 0f, 0f, 1f) : new Color(1f, 1f, 0f, 1f));
                }
                else if (cyclist.Data.IsMountainRankingJerseyWearer && !GameplayController.Instance.IsTutorial && cyclist.Data.MountainPoints > 0)
                {
                    // apply polka dots Texture2D
                    Material currentMaterial = AnimationJersey.GetComponent<Renderer>().material;
                    // Only the main texture is swapped here; the shader and its colors stay as
                    // they were in the material.
                    currentMaterial.mainTexture = Resources.Load(currentCompetitionType == CompetitionType.VUELTA_A_ESPANA_RULES_COMPETITION ? "LWF/atlas_pattern_polka_blue" : "LWF/atlas_pattern_polka", typeof(Texture2D)) as Texture2D;
                }
                else if (cyclist.Data.IsAdditionalRankingJerseyWearer && !GameplayController.Instance.IsTutorial)
                {
                    // apply White shader
                    Material currentMaterial = AnimationJersey.GetComponent<Renderer>().material;
                    currentMaterial.shader = Shader = Resources.Load("Shaders/SpecialJerseyShader", typeof(Shader)) as Shader;
                    currentMaterial.SetColor("_Color1", new Color(0.87f, 0.87f, 0.87f, 1f)); // backed grey
                }
                else if (cyclist.Data.IsSprintRankingJerseyWearer && !GameplayController.Instance.IsTutorial && cyclist.Data.SprintPoints > 0)
                {
                    // create green shader and apply it
                    Material currentMaterial = AnimationJersey.GetComponent<Renderer>().material;
                    currentMaterial.shader = Shader = Resources.Load("Shaders/SpecialJerseyShader", typeof(Shader)) as Shader;
                    currentMaterial.SetColor("_Color1", new Color(0.24f, 0.82f, 0.30f, 1f));
                }
                else
                {
                    // draw cyclist normally
                    Material currentMaterial = AnimationJersey.GetComponent<Renderer>().material;
                    currentMaterial.shader = Shader = Resources.Load("Shaders/JerseyShader", typeof(Shader)) as Shader;

                    // When the team or its jersey is missing, a fixed entry from the jersey list
                    // is used. If that is absent too, pattern 1 and white colors apply.
                    JerseyStaticData currentJersey = cyclist.Data.TeamData != null && cyclist.Data.TeamData.Jersey != null ? cyclist.Data.TeamData.Jersey : null;
                    currentJersey = currentJersey ?? Singleton<GameDataManager>.Instance.JerseysStaticDataList.Find(j => j.JerseyDataId == 23);

                    // The pattern id selects the texture by name, so pattern id 4 loads
                    // "LWF/atlas_pattern_4". JerseyColors needs at least three entries.
                    int xid = currentJersey != null ? currentJersey.JerseyPatternId : 1;

                    Texture2D tex = Resources.Load("LWF/atlas_pattern_" + xid, typeof(Texture2D)) as Texture2D;
                    currentMaterial.SetTexture("_PatternTex", tex);
                    currentMaterial.SetColor("_Color1", currentJersey != null ? currentJersey.JerseyColors[0] : Color.white);
                    currentMaterial.SetColor("_Color2", currentJersey != null ? currentJersey.JerseyColors[1] : Color.white);
                    currentMaterial.SetColor("_Color3", currentJersey != null ? currentJersey.JerseyColors[2] : Color.white);
                }
            }
        }

        // The clip is played directly, so CurrentAnimation keeps its default. In a time trial,
        // UpdateAnimation therefore sees a change and replays "special_biker" on its first tile
        // change.
        PlayAnimation(GameplayController.Instance.IsTimeTrial ? "special_biker" : "common_biker");

        // Hide when optimizing and every cyclist but the player is optimized
        AnimationJersey.gameObject.SetActive(!Controller.Instance.ShouldOptimizePerformance || cyclist.IsPlayerCyclist);
        AnimationMain.gameObject.SetActive(!Controller.Instance.ShouldOptimizePerformance || cyclist.IsPlayerCyclist);
    }

    /// <summary>
    /// When optimizing, the outline animator loops its clip. The random speed between 0.8 and 1.2
    /// keeps outlines of different cyclists from moving in step.
    /// </summary>
    private void SetupSimplifiedCyclistAnimation()
    {
        if (Controller.Instance.ShouldOptimizePerformance)
        {
            SimplifiedCyclistAnimationComponent.enabled = true;
            SimplifiedCyclistAnimationComponent.Play("CyclistOutlineAnimation");
        }
        else
        {
            SimplifiedCyclistAnimationParent.SetActive(false);
        }
        SimplifiedCyclistAnimationComponent.speed = UnityEngine.Random.Range(0.8f, 1.2f);

        // ShowAnimations makes the full sprites and the outline exclusive, so the player keeps
        // full sprites even when optimizing.
        ShowAnimations(!Controller.Instance.ShouldOptimizePerformance || cyclist.IsPlayerCyclist);
    }

    /// <summary>
    /// Clears the tracking state without replaying a clip. With PreviousTileForAnimation at 0,
    /// UpdateAnimation next recomputes on any tile other than 0.
    /// </summary>
    public void Reset()
    {
        CurrentAnimation = "common_biker";
        PreviousTileType = MapRoadType.FLAT;
        CurrentTileType = MapRoadType.FLAT;
        AnimationFramerate = 10;
        TrailShowTimer = 0f;
        PreviousTileForAnimation = 0;
    }

    public void Update()
    {
        UpdateAnimation();
        UpdateTrail();

        if (cyclist.IsPlayerCyclist)
        {
            // The leader marker shows on a player cyclist only while the camera follows it.
            LeaderIndicator.SetActive(GameplayController.Instance.GameCamera.CameraFollowedCyclist == cyclist);
        }

        // Both sprite layers follow the main renderer's visibility, so they stay in step and skip
        // frame updates while off screen.
        if (AnimationMain != null && AnimationMainRendererComponent != null)
        {
            AnimationMain.shouldUpdate = AnimationMainRendererComponent.isVisible;
            AnimationJersey.shouldUpdate = AnimationMainRendererComponent.isVisible;
        }
    }

    /// <summary>
    /// Near a gate the effort color replaces the shadow. The clip and framerate are only recomputed
    /// when the cyclist enters a new tile, not every call.
    /// </summary>
    private void UpdateAnimation()
    {
        int currentTile = cyclist.GetCurrentTile();
        bool isCyclistNearGate = cyclist.IsApproachingAGate();

        if (isCyclistNearGate && !isNotImportantHeadToHeadRival)
        {
            EffortIndicator.gameObject.SetActive(true);
            EffortIndicator.color = GetEffortColor();

            Shadow.gameObject.SetActive(false);
        }
        else
        {
            EffortIndicator.gameObject.SetActive(false);
            Shadow.gameObject.SetActive(true);
        }

		if (currentTile != PreviousTileForAnimation) {
			// Saving the last decided type lets the final branch keep it. The type then changes
			// only on a stable stretch, a one-tile blip, or a clear end of a climb or descent.
			PreviousTileType = CurrentTileType;
			MapRoadType previousRoadType = GameplayController.Instance.Map.GetRoadType (currentTile - 1);
			MapRoadType currentRoadType = GameplayController.Instance.Map.GetRoadType (currentTile);
			MapRoadType nextRoadType = GameplayController.Instance.Map.GetRoadType (currentTile + 1);
			MapRoadType middleRoadType = GameplayController.Instance.Map.GetRoadType (currentTile + 2);
			MapRoadType farRoadType = GameplayController.Instance.Map.GetRoadType (currentTile + 3);

			// If the current tile and the next three tiles match, that type applies at once. If
			// one tile differs from both neighbours, the cyclist's average road type is used. A
			// climbing clip ends only when none of the next four tiles ascends, and the downhill
			// clip only when none descends.
			if ((currentRoadType == nextRoadType) && (currentRoadType == middleRoadType) && (currentRoadType == farRoadType)) {
				CurrentTileType = currentRoadType;
			} else if ((currentRoadType != previousRoadType) && (currentRoadType != nextRoadType)) {
				CurrentTileType = cyclist.GetCurrentAverageRoadType ();
			} else if ((CurrentAnimation == "acceleration_biker_02") && !MapBuilder.IsTileAscending (currentRoadType) && !MapBuilder.IsTileAscending (nextRoadType) && !MapBuilder.IsTileAscending (middleRoadType) && !MapBuilder.IsTileAscending (farRoadType)) {
				CurrentTileType = currentRoadType;
			} else if ((CurrentAnimation == "downhill_biker") && !MapBuilder.IsTileDescending (currentRoadType) && !MapBuilder.IsTileDescending (nextRoadType) && !MapBuilder.IsTileDescending (middleRoadType) && !MapBuilder.IsTileDescending (farRoadType)) {
				CurrentTileType = currentRoadType;
			} else {
				CurrentTileType = PreviousTileType;
			}

			string newAnimation = "common_biker";
			float framerateFactor = 1f;

			// Priority: time trial, then finish pose, then low virtual energy, then slow on a hard
			// descent, then the action type.
			if (GameplayController.Instance.IsTimeTrial) {
				newAnimation = "special_biker";
			} else if (!GameplayController.Instance.IsTimeTrial && (currentTile >= GameplayController.Instance.Map.LengthInTiles) && (cyclist.Data == GameplayController.Instance.Cyclists [0].Data)) {
				newAnimation = "finish_pose_biker";
			} else if (!GameplayController.Instance.IsTimeTrial && !GameplayController.Instance.IsTutorial && currentTile > GameplayController.Instance.Map.LengthInTiles - 9 && cyclist.Data == GameplayController.Instance.Cyclists [0].Data && GameplayController.Instance.Cyclists [1].GetCurrentTile () < currentTile - (GameplayController.Instance.Map.LengthInTiles - currentTile) / 3) {
				newAnimation = "finish_pose_biker";
			} else if (cyclist.VirtualEnergy < 100f) {
				newAnimation = "uphill_biker";
			} else if ((CurrentTileType == MapRoadType.HARD_DESC) && (cyclist.ForwardVelocity < GameplayController.Instance.Peloton.Velocity)) {
				newAnimation = "downhill_biker";
			} else {
				// Actions not listed keep "common_biker". On ascending tiles, most listed actions
				// switch to the climbing acceleration clip.
				switch (cyclist.State.GetActionType ()) {
				case CyclistActionType.GROUP_SHARE_EFFORT:
				case CyclistActionType.GROUP_SLIPSTREAM:
				case CyclistActionType.GROUP_MAKE_A_PACELINE:
					newAnimation = MapBuilder.IsTileAscending (CurrentTileType) ? "acceleration_biker_02" : "faster_biker";
					break;
				case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
				case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
				case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
				case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
					{
						newAnimation = "acceleration_biker_01";
						if (MapBuilder.IsTileAscending (CurrentTileType)) {
							newAnimation = "acceleration_biker_02";
						} else if (MapBuilder.IsTileAscending (CurrentTileType)) {
							newAnimation = "faster_biker";
						}
						break;
					}
				case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
				case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
				case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
				case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
					{
						newAnimation = "fastest_biker";
						if (MapBuilder.IsTileAscending (CurrentTileType)) {
							newAnimation = "acceleration_biker_02";
						}
						break;
					}
				case CyclistActionType.SPRINTING_CREATE_TRAIN:
				case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
				case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
				case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
					{
						newAnimation = "fastest_biker";
						if (MapBuilder.IsTileAscending (CurrentTileType)) {
							newAnimation = "acceleration_biker_02";
						}
						break;
					}
				}
			}
			// Restarting only on change keeps a running clip from jumping back to its first frame
			// on every tile.
			if (!newAnimation.Equals (CurrentAnimation)) {
				CurrentAnimation = newAnimation;
				PlayAnimation (CurrentAnimation);
			}
			// Framerate scales with speed and fast-forward. Velocity 40 at speed 1 gives (int)(40
			// × 1 × 0.2) = 8 fps, and 16 at speed 2. Any velocity below 5 at speed 1 truncates to
			// 0, which stops the sprites.
			AnimationFramerate = (int)((cyclist.ForwardVelocity * framerateFactor) * 0.2f * GameplayController.Instance.GetFastForwardingSpeed ());
			AnimationMain.SetFrameRate (AnimationFramerate);
			AnimationJersey.SetFrameRate (AnimationFramerate);

			PreviousTileForAnimation = currentTile;
		}
	}

    /// <summary>
    /// Both layers play the same clip name, so jersey and body stay aligned.
    /// </summary>
    public void PlayAnimation(string name)
    {
        AnimationMain.PlayCyclistAnimation(name);
        AnimationJersey.PlayCyclistAnimation(name);
    }

    /// <summary>
    /// Pausing sets both framerates to 0 and disables the outline animator. Resuming restores the
    /// last framerate from UpdateAnimation and restarts the outline clip with Play.
    /// </summary>
    public void PauseAnimation(bool pause = true)
    {
        if (pause)
        {
            AnimationJersey.SetFrameRate(0);
            AnimationMain.SetFrameRate(0);
            SimplifiedCyclistAnimationComponent.enabled = false;
        }
        else
        {
            AnimationJersey.SetFrameRate(AnimationFramerate);
            AnimationMain.SetFrameRate(AnimationFramerate);
            SimplifiedCyclistAnimationComponent.enabled = true;
            SimplifiedCyclistAnimationComponent.Play("CyclistOutlineAnimation");
        }
    }

    /// <summary>
    /// Shows either the full sprites with their shadow or the outline, never both.
    /// </summary>
    public void ShowAnimations(bool show)
    {
        AnimationJersey.gameObject.SetActive(show);
        AnimationMain.gameObject.SetActive(show);
        SimplifiedCyclistAnimationParent.SetActive(!show);
        Shadow.gameObject.SetActive(show);
    }

    /// <summary>
    /// Ignored when no indicator was found.
    /// </summary>
    public void SetIndicatorActive(bool active)
    {
        if (SelectionIndicator != null)
        {
            SelectionIndicator.gameObject.SetActive(active);
        }
    }
        
    /// <summary>
    /// Arms the trail for the current action, but only when full sprites show, the rider is not a
    /// ghost rival, and the race has started. Pace, front-pulling and recovery trails appear only
    /// for player cyclists; shared-effort, offensive and sprint trails appear for everyone. Actions
    /// not listed leave the trail as it is.
    /// </summary>
    public void ChangeTrailColor()
    {
        if (!SimplifiedCyclistAnimationParent.activeSelf && !isNotImportantHeadToHeadRival && Trail != null && GameplayController.Instance.Started)
        {
            switch (cyclist.State.GetActionType())
            {
                case CyclistActionType.GROUP_MATCH_PACE:
                case CyclistActionType.GROUP_SLIPSTREAM:
                case CyclistActionType.GROUP_TRY_TO_GO_TO_LEADER:
                    {
                        if (cyclist.IsPlayerCyclist)
                        {
                            Trail.color = new Color(0f, 0.2353f, 0.9608f, TRAIL_ALPHA);
                            TrailShowTimer = 3f;
                            Trail.gameObject.SetActive(true);
                        }
                        break;
                    }
                case CyclistActionType.GROUP_REACH_FRONT:
                case CyclistActionType.SPRINTING_CREATE_TRAIN:
                case CyclistActionType.SPRINTING_CREATE_TRAIN_HELPER:
                    {
                        if (cyclist.IsPlayerCyclist)
                        {
                            Trail.color = new Color(0.9373f, 0.9373f, 0f, TRAIL_ALPHA);
                            TrailShowTimer = 5f;
                            Trail.gameObject.SetActive(true);
                        }
                        break;
                    }
                case CyclistActionType.GROUP_SHARE_EFFORT:
                case CyclistActionType.GROUP_MAKE_A_PACELINE:
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN:
                case CyclistActionType.SPRINTING_ATTACK_WITH_TRAIN_HELPER:
                    {
                        Trail.color = new Color(1f, 0.63f, 0f, TRAIL_ALPHA);
                        TrailShowTimer = 5f;
                        Trail.gameObject.SetActive(true);
                        break;
                    }
                case CyclistActionType.OFFENSIVE_SLOW_DOWN_GROUP_AHEAD:
                case CyclistActionType.OFFENSIVE_TRY_ESCAPE:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM:
                case CyclistActionType.OFFENSIVE_FOLLOW_ESCAPE_WITH_TEAM_HELPER:
                    {
                        Trail.color = new Color(0.9373f, 0.051f, 0f, TRAIL_ALPHA);
                        TrailShowTimer = 10f;
                        Trail.gameObject.SetActive(true);
                        break;
                    }
                case CyclistActionType.SPRINTING_SPRINT_FOR_SOMEONE:
                case CyclistActionType.SPRINTING_SPRINT_BEHIND_SOMEONE:
                case CyclistActionType.OFFENSIVE_GIVE_ALL_YOU_HAVE:
                    {
                        Trail.color = new Color(0.745f, 0.094f, 0.835f, TRAIL_ALPHA);
                        TrailShowTimer = 10f;
                        Trail.gameObject.SetActive(true);
                        break;
                    }
                case CyclistActionType.RECOVER_AWAIT_NEXT_GROUP:
                case CyclistActionType.RECOVER_TRY_TO_FINISH_THE_STAGE:
                case CyclistActionType.RECOVER_BRING_SUPPLIES:
                    {
                        if (cyclist.IsPlayerCyclist)
                        {
                            Trail.color = new Color(0.106f, 0.7059f, 0.2f, TRAIL_ALPHA);
                            TrailShowTimer = 3f;
                            Trail.gameObject.SetActive(true);
                        }
                        break;
                    }
            }

            // Booster trails copy the main color and appear only while the main trail is active
            // and a morale booster is in use.
            TrailForMoraleBooster1.color = Trail.color;
            TrailForMoraleBooster1.gameObject.SetActive(Trail.gameObject.activeSelf && cyclist.IsUsingMoraleBooster());
            TrailForMoraleBooster2.color = Trail.color;
            TrailForMoraleBooster2.gameObject.SetActive(Trail.gameObject.activeSelf && cyclist.IsUsingMoraleBooster());
        }
    }

    private void UpdateTrail()
    {
        // A ghost rival has every effect forced off on each call before anything else runs.
        if (isNotImportantHeadToHeadRival)
        {
            Trail.gameObject.SetActive(false);
            MoraleAnimationHD.Stop();
            MoraleAnimationSD.Stop();
            EnergySpendingParticleAnimation.Stop();
            TrailForMoraleBooster1.gameObject.SetActive(false);
            TrailForMoraleBooster2.gameObject.SetActive(false);
            return;
        }

        bool isBoosting = cyclist.IsUsingMoraleBooster();
        bool shouldOptimizePerformance = Controller.Instance.ShouldOptimizePerformance;

        if (Trail != null)
        {
            // The timer runs on game time: a 5 second trail at fast-forward speed 2 reaches 0
            // after 2.5 real seconds.
            TrailShowTimer -= Time.deltaTime * GameplayController.Instance.GetFastForwardingSpeed();
            // From 0.75 down, the alpha equals the timer, so the trail fades linearly from its
            // normal alpha to 0 over the last 0.75 game seconds. A booster keeps full alpha.
            if (TrailShowTimer <= TRAIL_ALPHA && !isBoosting) // no fade on booster
            {
                Trail.color = new Color(Trail.color.r, Trail.color.g, Trail.color.b, TrailShowTimer);
            }

            // When optimizing, the trail switches off once the timer ends without a booster.
            // Without optimization it switches off while boosting, and otherwise stays active at
            // alpha 0 or below.
            if ((TrailShowTimer <= 0f && !isBoosting && shouldOptimizePerformance) || (isBoosting && !shouldOptimizePerformance))
            {
                Trail.gameObject.SetActive(false);
            }

            TrailForMoraleBooster1.color = Trail.color;
            TrailForMoraleBooster1.gameObject.SetActive(Trail.gameObject.activeSelf && cyclist.IsUsingMoraleBooster());
            TrailForMoraleBooster2.color = Trail.color;
            TrailForMoraleBooster2.gameObject.SetActive(Trail.gameObject.activeSelf && cyclist.IsUsingMoraleBooster());
        }

        if (cyclist.IsPlayerCyclist && !shouldOptimizePerformance) // For performance, energy particle trail only for player
        {
            // ConsumedEnergyLastUpdate is negated and scaled: -0.5 gives 3 particles per second.
            // Results of 1 or less, including any positive input, give 0.
            float emissionRate = -(cyclist.ConsumedEnergyLastUpdate * 6);

            EnergySpendingParticleAnimation.emissionRate = emissionRate > 1 ? emissionRate : 0;
            if (!EnergySpendingParticleAnimation.isPlaying)
            {
                EnergySpendingParticleAnimation.Play();
            }
        }
        else if (EnergySpendingParticleAnimation.isPlaying)
        {
            EnergySpendingParticleAnimation.Stop();
        }

        // Optimized mode uses only the SD animation and full mode only the HD particles; the other
        // one is stopped so both never run together.
        if (shouldOptimizePerformance)
        {
            if (MoraleAnimationHD.isPlaying)
            {
                MoraleAnimationHD.Stop();
            }

            // Morale effects play only while boosting and before the cyclist finishes.
            if (isBoosting && !cyclist.Finished)
            {
                if (!MoraleAnimationSD.isPlaying)
                {
                    MoraleAnimationSD.Play();
                }
            }
            else if (MoraleAnimationSD.isPlaying)
            {
                MoraleAnimationSD.Stop();
            }
        }
        else
        {
            if (MoraleAnimationSD.isPlaying)
            {
                MoraleAnimationSD.Stop();
            }

            if (isBoosting && !cyclist.Finished)
            {
                if (!MoraleAnimationHD.isPlaying)
                {
                    MoraleAnimationHD.Play();
                }
                // startRotation is in radians, so the cyclist's z angle in degrees is negated and
                // converted: 90 degrees gives about -1.571.
                MoraleAnimationHD.startRotation = -cyclist.transform.localEulerAngles.z * Mathf.PI / 180;
            }
            else if (MoraleAnimationHD.isPlaying)
            {
                MoraleAnimationHD.Stop();
            }
        }
    }

    public void ShowPointsAquiredAnimation(EtapeGateType type, int points)
    {
        // Passes the gate type and points straight to the points popup.
        CyclistPointsAquiredAnimation.Show(type, points);
    }

    public bool IsVisible()
    {
		// Uses Unity's renderer visibility of the main body sprite, which is true while any camera
		// renders it.
		return AnimationMainRendererComponent.isVisible;
    }

    private Color GetEffortColor()
    {
        // Force is divided by 800 before the color lookup: 400 gives 0.5, and any force above 800
        // passes a value over 1.
        float effort = cyclist.ForceCurrentlyBeingApplied / 800f;
        return Helpers.GetColorForPercentage(effort, false);
    }
        
    public void ShowSpecialityIcon(bool show = true)
    {
        // Toggles only the parent; which icon child shows was fixed in SetupReferences.
        specialityIconsParentReference.SetActive(show);
    }
}

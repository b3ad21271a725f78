using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InGameCamera
{
	/// <summary>
	/// A callback to get road height for it's relative horizontal position
	/// </summary>
	public delegate float GetRoadHeightDelegate(float posX);

	private float trackBeginPosition;
	private float trackEndPosition;

	private GetRoadHeightDelegate GetRoadHeight;

	private bool stopped;

	/// <summary>
	/// A reference to an in-game camera gameobject
	/// </summary>
	public Camera CameraReference;
	public Camera CyclistsCameraReference;
	public Camera ForegroundsCameraReference;

	/// <summary>
	/// A transform cache
	/// </summary>
	private Transform transformCache;

	/// <summary>
	/// Position of the in-game camera
	/// </summary>
	private Vector2 positionCache;

	/// <summary>
	/// Current target position set from outside the class
	/// </summary>
	public float TargetPosition = -1f;

	/// <summary>
	/// Cyclist followed by the in-game camera
	/// </summary>
	private Cyclist _cameraFollowedCyclist;

	/// <summary>
	/// A temporary group being watched
	/// </summary>
	public Group TemporaryFollowedGroup;

	private float minimapScreenPositionY;

	private bool isTouchingMinimap;

	private bool isInWinAnimation;

	/// <summary>
	/// What is the minimum swipe distance
	/// </summary>
	private static float minSwipeDist = Screen.width / 8f;

	/// <summary>
	/// What is the minimum pan distance
	/// </summary>
	private static float minPanDist = Screen.width / 8f;

	/// <summary>
	/// What is the maximum swipe time
	/// </summary>
	private static float maxSwipeTime = 0.2f;

	/// <summary>
	/// Time of the moment when the touch started
	/// </summary>
	private float touchStartTime;

	/// <summary>
	/// The position of the touch when the touch started
	/// </summary>
	private Vector2 touchStartPos;

	/// <summary>
	/// Could the touch be a swipe?
	/// </summary>
	private bool touchCouldBeSwipe;

	/// <summary>
	/// Touch offset value
	/// </summary>
	private float touchOffset;

	/// <summary>
	/// Pan offset value
	/// </summary>
	private float panOffset;

	/// <summary>
	/// Touch phase in the last frame
	/// </summary>
	private TouchPhase touchPhase;

	/// <summary>
	/// A timer for blocking swiping and panning
	/// </summary>
	private float swipeAndPanBlockedTimer;

	/// <summary>
	/// A class constructor
	/// </summary>
	public InGameCamera(Camera camera, Camera cyclistsCamera, Camera foregroundsCamera, Transform cameraTransform, float _trackBeginPosition, float _trackEndPosition, GetRoadHeightDelegate _GetRoadHeight)
	{
		CameraReference = camera;
		CyclistsCameraReference = cyclistsCamera;
		ForegroundsCameraReference = foregroundsCamera;
		transformCache = cameraTransform;

		trackBeginPosition = _trackBeginPosition;
		// The end limit is pushed a quarter of the camera view past the track end.
		trackEndPosition = _trackEndPosition + MapHelpers.GetCameraViewInSceneValue() * 0.25f;
		GetRoadHeight = _GetRoadHeight;

		minimapScreenPositionY = Screen.height * 0.17f;
	}

	/// <summary>
	/// A camera position property
	/// </summary>
	public Vector2 Position
	{
		get
		{
			return positionCache;
		}
		// The x is clamped before offsets are added and again after. This way the target and the
		// touch/pan offsets both stay within the track. The y of value is ignored, and height
		// follows the road at the final x.
		set
		{
			float posX = value.x;

			//Handle limitations
			posX = ApplyPositionThresholds(posX);

			posX = posX + touchOffset + panOffset;

			posX = ApplyPositionThresholds(posX);

			//Calculate height
			float posY = GetRoadHeight(posX);

			//Add vector to the camera position
			transformCache.localPosition = new Vector3(posX, posY , transformCache.localPosition.z);
			positionCache = new Vector2(posX, posY);
		}
	}

	public Cyclist CameraFollowedCyclist
	{
		get
		{
			return _cameraFollowedCyclist;
		}
		set
		{
			SetCameraFollowedCyclist(value, true);
		}
	}

	/// <summary>
	/// Ignored during the win animation. The old indicator is hidden before the new one is shown,
	/// so re-selecting the same cyclist keeps its indicator on.
	/// </summary>
	public void SetCameraFollowedCyclist(Cyclist c, bool ShowIndicator = true, bool resetOffsets = false)
	{
		if (isInWinAnimation)
		{
			return;
		}

		//Reset
		if (resetOffsets)
		{
			ResetOffsets();
		}

		if (_cameraFollowedCyclist != null)
		{
			_cameraFollowedCyclist.SetIndicatorActive(false);
		}

		if (c != null && ShowIndicator)
		{
			c.SetIndicatorActive(true);
		}

		_cameraFollowedCyclist = c;

		//Block swipes for next frames
		swipeAndPanBlockedTimer = 0.2f;
	}

	public void ResetOffsets()
	{
		panOffset = 0f;
		touchOffset = 0f;
		swipeAndPanBlockedTimer = 0.2f;
	}

	/// <summary>
	/// Called every frame
	/// </summary>
	public void Update()
	{
		if (!stopped)
		{
			//Update frame time lock for pan and swipes
			swipeAndPanBlockedTimer -= Time.unscaledDeltaTime;

			//Update position of the camera
			UpdatePosition();
		}
	}

	/// <summary>
	/// Stops updating the camera
	/// </summary>
	public void Stop()
	{
		stopped = true;
	}

	/// <summary>
	/// Updates position of the camera
	/// </summary>
	private void UpdatePosition()
	{
		//Get position of a followed object
		float followedObjectPosition = -1f;
		// Priority is the temporary group's beginning, then the minimap target or the followed
		// cyclist. The tutorial step overrides both. -1 means there is nothing to follow and the
		// camera stays put.
		if (TemporaryFollowedGroup != null && TemporaryFollowedGroup.Cyclists.Count > 0)
		{
			followedObjectPosition = TemporaryFollowedGroup.GroupBegining;
		}
		else if (CameraFollowedCyclist != null && CameraFollowedCyclist.gameObject.activeSelf)
		{
			followedObjectPosition = TargetPosition >= 0f ? TargetPosition : CameraFollowedCyclist.Position.x;
		}

		if (GameplayController.Instance.IsTutorial)
		{
			IngameTutorialStep currentStep = (GameplayController.Instance.Adaptee as GameplayControllerHandlerTutorial).TutorialStep;
			if (currentStep == IngameTutorialStep.I4_HOLD_MINIMAP_GROUP)
			{
				Cyclist cyclist = GameplayController.Instance.PlayerCyclists.Find(c => c.Data.StaticData.Type == CyclistType.SPRINTER);
				followedObjectPosition = cyclist.Position.x;
			}
		}

		//Update position of the in-game camera
		if (followedObjectPosition >= 0f)
		{
			// The step is the larger of the constant speed step and a tenth of the remaining
			// distance. At distance 50 with a speed step of 1 the camera moves 5. Offsets are
			// removed before comparing, because the setter adds them back.
			float lerpMagnitude = Mathf.Max(Globals.CAMERA_SPEED * Time.unscaledDeltaTime, Mathf.Abs(positionCache.x - (followedObjectPosition - touchOffset - panOffset)) / 10);

			float posX = (positionCache.x - touchOffset - panOffset < followedObjectPosition) ? (positionCache.x - touchOffset - panOffset) + lerpMagnitude : (positionCache.x - touchOffset - panOffset) - lerpMagnitude;
			// Snaps onto the target once it is within one step, so the camera does not oscillate.
			if (Mathf.Abs(positionCache.x - touchOffset - panOffset - followedObjectPosition) < Mathf.Abs(lerpMagnitude))
			{
				posX = followedObjectPosition;
			}

			Position = new Vector2(posX, 0f);
		}
	}

	/// <summary>
	/// Updates swiping and panning
	/// </summary>
	private void UpdateSwipingAndPanning()
	{
		if (isInWinAnimation)
		{
			return;
		}

		// Get the GameplayController instance
		GameplayController gp = GameplayController.Instance;

		//Reset target position
		TargetPosition = -1f;

		//Should we block panning and swiping?
		bool isPlayingOrStartingRaceTT = !gp.Finished && swipeAndPanBlockedTimer <= 0f && !GameplayController.Instance.IsPaused() && (!gp.IsTimeTrial || gp.IsTeamTimeTrial);
		if (isPlayingOrStartingRaceTT && !GameplayController.Instance.IsTutorial)
		{
			// A gesture stops being a swipe candidate 0.2 s of real time after it began.
			touchCouldBeSwipe = touchCouldBeSwipe && Time.realtimeSinceStartup - touchStartTime < maxSwipeTime;
			bool mouse = false;
			if (Input.touchCount > 0 || mouse)
			{
				Vector2 currentPosition;
				if (mouse)
				{
					currentPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
					touchPhase = Input.GetMouseButton(0) && touchPhase == TouchPhase.Ended ? TouchPhase.Began : Input.GetMouseButton(0) ? TouchPhase.Moved : TouchPhase.Ended;
				}
				else
				{
					Touch touch = Input.touches[0];
					currentPosition = touch.position;
					touchPhase = touch.phase;
				}

				//Block swip after beginning in minimap area
				if (isTouchingMinimap)
				{
					touchCouldBeSwipe = false;
				}

				switch (touchPhase)
				{
					case TouchPhase.Began:

						//Check if touching in minimap area
						isTouchingMinimap = currentPosition.y < minimapScreenPositionY;
						if (isTouchingMinimap)
						{
							if (!mouse)
							{
								HandleMinimapTouch(currentPosition);
							}
						}
						else
						{
							touchCouldBeSwipe = true;
							touchStartPos = currentPosition;
							touchStartTime = Time.realtimeSinceStartup;
						}
						break;

					case TouchPhase.Stationary:
					case TouchPhase.Moved:

						if (isTouchingMinimap)
						{
							HandleMinimapTouch(currentPosition);
						}
						else
						{

							// Dragging left gives a positive offset. The drag is amplified five
							// times in scene units. CameraFollowedCyclist must be set here.
							touchOffset = MapHelpers.PixelValueToSceneValue(touchStartPos.x - currentPosition.x) * 5f;

							Position = new Vector2(CameraFollowedCyclist.Position.x, Position.y);
						}
						break;

					case TouchPhase.Canceled:

						if (isTouchingMinimap)
						{
						}
						else
						{
							touchCouldBeSwipe = false;
							touchOffset = 0f;
							Position = new Vector2(CameraFollowedCyclist.Position.x, Position.y);
						}
						isTouchingMinimap = false;

						break;

					case TouchPhase.Ended:

						if (isTouchingMinimap)
						{
						}
						else
						{
							//Handle swip
							//If swipe finished with enough length then move to some group
							if (touchCouldBeSwipe && Mathf.Abs(touchOffset) > MapHelpers.PixelValueToSceneValue(minSwipeDist))
							{
								if (touchOffset < 0f)
								{
									SwichToNextGroup(false);
								}
								else
								{
									SwichToNextGroup();
								}

								//Reset offsets

								ResetOffsets();
							}
							else if (Mathf.Abs(touchOffset) > MapHelpers.PixelValueToSceneValue(minPanDist))
							{
								// A slow, long drag re-targets the closest cyclist. panOffset
								// keeps the camera where it is, unless that would leave it more
								// than 5 road elements from that cyclist.
								Cyclist closestCyclist = PhysicsHelpers.FindClosestCyclist(gp.Cyclists, Position.x);
								touchOffset = 0;
								if (closestCyclist != null)
								{
									SetCameraFollowedCyclist(closestCyclist, false);
									panOffset = Position.x - closestCyclist.Position.x;
									if (Mathf.Abs(panOffset) > GameplayController.Instance.Map.RoadElementWidthInSceneValues * 5f)
									{
										panOffset = 0;
									}
								}

							}
							else
							{
								// A short drag is folded into the pan offset, so the camera stays
								// where it was released.
								panOffset = touchOffset + panOffset;
								touchOffset = 0;
							}

							touchCouldBeSwipe = false;

							//Block swipes for next frames
							swipeAndPanBlockedTimer = 0.1f;
						}
						isTouchingMinimap = false;

						break;

					default:
						break;
				}
			}
		}
	}

	/// <summary>
	/// Handles minimap touch
	/// </summary>
	private void HandleMinimapTouch(Vector2 touchPosition)
	{
		Vector2 minimapBoundsRatio = GameplayUI.Instance.BottomUI.MiniMap.GetMinimapBounds();
		float minimapBeginPx = Screen.width * minimapBoundsRatio.x;
		float minimapEndPx = Screen.width * minimapBoundsRatio.y;

		// Touch x maps to 0–1 across the minimap bounds, which are ratios of screen width. With
		// width 1000 and bounds 0.1–0.9, a touch at 500 gives 0.5, which is tile 50 on a 100-tile
		// map.
		float valueInTiles = (touchPosition.x - minimapBeginPx) / (minimapEndPx - minimapBeginPx);
		valueInTiles = valueInTiles < 0f ? 0f : valueInTiles > 1f ? 1f : valueInTiles;

		int currentTile = (int)(GameplayController.Instance.Map.LengthInTiles * valueInTiles);
		TargetPosition = GameplayController.Instance.Map.GetTileDistance(currentTile);
	}

	/// <summary>
	/// A method for switching to the next group. Used by the swipe gesture.
	/// </summary>
	/// <param name="next">Should skip to the next group or to the previous group?</param>
	private void SwichToNextGroup(bool next = true)
	{


		if (CameraFollowedCyclist != null)
		{
			int currentGroupNumber = GameplayController.Instance.Groups.IndexOf(CameraFollowedCyclist.Group);
			if (currentGroupNumber >= 0)
			{
				if (!next)
				{
					//Jump to the next group as a leader
					if (GameplayController.Instance.Groups.Count > (currentGroupNumber + 1))
					{
						// Takes the first cyclist of the neighbouring group, which must not be
						// empty.
						SetCameraFollowedCyclist(GameplayController.Instance.Groups[currentGroupNumber + 1].Cyclists[0], false);
					}
					else
					{
						//There are no more groups ahead.
					}
				}
				else
				{
					//Move the camera to the previous group and set it's first cyclist as a leader
					if (currentGroupNumber - 1 >= 0)
					{
						SetCameraFollowedCyclist(GameplayController.Instance.Groups[currentGroupNumber - 1].Cyclists[0], false);
					}
					else
					{
						//There are no groups behind a current group
					}
				}
			}
			else
			{
				Helpers.AssertError(false, "CAMERA - swipe error - current group does not exist?! Current group number: " + currentGroupNumber);
			}
		}
	}

	/// <summary>
	/// Limits camera position to proper values (between start and end)
	/// </summary>
	private float ApplyPositionThresholds(float posX)
	{
		// The allowance past the track end scales inversely with zoom. At size 7.68 it is one road
		// element, at 3.84 it is two, and the win animation adds 50. Only the end limit gets this
		// allowance.
		float offsetMultiplier = 7.68f / CameraReference.orthographicSize;
		if (isInWinAnimation)
		{
			offsetMultiplier += 50f;
		}
		float offset = offsetMultiplier * GameplayController.Instance.Map.RoadElementWidthInSceneValues;

		//calculate minimal and maximum camera x tor tight constraints
		return posX > trackEndPosition + offset ? trackEndPosition + offset : posX < trackBeginPosition ? trackBeginPosition : posX;
	}

	/// <summary>
	/// We have to modify zoom level during last two seconds of winning animation
	/// </summary>
	public void PlayerWinZoomAnimation()
	{
		Coroutiner.StartCoroutine(AnimateCameraZoomForWinAnimation());
		isInWinAnimation = true;
	}

	/// <summary>
	/// Animate camera for two second of animation
	/// </summary>
	private IEnumerator AnimateCameraZoomForWinAnimation()
	{
		//Setup timer
		var start = Time.realtimeSinceStartup;

		//Process for the 2 seconds
		while (Time.realtimeSinceStartup < start + 2f)
		{
			//calculate percentage of time during animation
			float percent = ((Time.realtimeSinceStartup - start) / 1.5f);
			// Percent reaches 1 after 1.5 s and is held there for the last 0.5 s. Zoom goes from
			// the base size to half of it, for example 7.68 to 3.84.
			if (!(percent >= 0f && percent <= 1f))
			{
				percent = 1f;
			}

			CameraReference.orthographicSize = (GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0 ? 7f : 7.68f) / (percent + 1f);
			CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
			ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;
			yield return null;
		}
		//Wait to next frame
		yield return null;
	}

	/// <summary>
	/// sets default camera zoom
	/// </summary>
	public void SetDefaultCameraZoom()
	{
		isInWinAnimation = false;
		// The base size is 7 when the map asks for decreased zoom, otherwise 7.68. All three
		// cameras are kept at the same size.
		CameraReference.orthographicSize = GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0 ? 7f : 7.68f;
		CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
		ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;

	}

	/// <summary>
	/// Sets result screen zoom.
	/// </summary>
	public void SetResultScreenZoom()
	{

		// Clearing the flag lets camera follow changes and swipes work again and drops the extra
		// end allowance.
		isInWinAnimation = false;

		// Safety check
		if (GameplayController.Instance != null && GameplayController.Instance.Map != null)
		{
			// Setup camera zoom
			CameraReference.orthographicSize = GameplayController.Instance.Map.SpritesReferences.DescreasedCameraZoom > 0 ? 5f : 6f;
			CyclistsCameraReference.orthographicSize = CameraReference.orthographicSize;
			ForegroundsCameraReference.orthographicSize = CameraReference.orthographicSize;
		}
	}
}

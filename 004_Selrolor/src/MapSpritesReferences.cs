/*
 * Holds the sprites, colors and numbers used to build a map, set in the Unity Inspector on a scene
 * component. It has no logic of its own, so other code reads these public fields directly. The
 * Header attributes only group fields in the Inspector.
 */
using UnityEngine;
using System.Collections.Generic;

public class MapSpritesReferences : MonoBehaviour 
{
	[Header("Backgrounds")]
	public Color SkyColor;
	public float AllBackgroundsHeight;
	public int DescreasedCameraZoom;
	/// <summary>
	/// Backgrounds sits beside per-layer lists for positions, speeds, camera separation, scale,
	/// widths, start offsets and optimization drops that share its naming; their lengths are not
	/// checked here.
	/// </summary>
	public List<Sprite> Backgrounds;
	public List<float> BackgroundsPositions;
	public List<float> BackgroundsSpeeds;
	public List<bool>  IsBackgroundSeparatedFromCamera;
	public List<float> BackgroundsScaleFactor;
	public List<float> BackgroundsWidths;
	public List<float> BackgroundsStartOffset;
	public List<bool> LayersToDropForOptimization;

	[Header("Roads")]
	public Sprite RoadFlat;
	public Sprite RoadLightAscendBegin;
	public Sprite RoadLightAscend;
	public Sprite RoadLightAscendEnd;
	public Sprite RoadHardAscendBegin;
	public Sprite RoadHardAscend;
	public Sprite RoadHardAscendEnd;

	[Header("RoadsHeights")]
	public float RoadLightAscendOrDescendingHeight;
	public float RoadHardAscendOrDescendingHeight;
	public float RoadLightAscendBeginOrDescendingEndHeight;
	public float RoadLightDescendingBeginOrAscendingEndHeight;
	public float RoadHardAscendBeginOrDescendingEndHeight;
	public float RoadHardDescendBeginOrAscendingEndHeight;

	[Header("Foregrounds")]
	public Sprite RoadFlatForeground;
	public Sprite RoadLightAscendBeginForeground;
	public Sprite RoadLightAscendForeground;
	public Sprite RoadLightAscendEndForeground;
	public Sprite RoadHardAscendBeginForeground;
	public Sprite RoadHardAscendForeground;
	public Sprite RoadHardAscendEndForeground;

	[Header("Foregrounds")]
	public Sprite BarriersBegining;
	public Sprite Barriers;

	[Header("Roads SecondType")]
	public Sprite RoadFlatSecondTypeBegining;
	public Sprite RoadFlatSecondTypeEnding;
	public Sprite RoadFlatSecondType;
	public Sprite RoadLightAscendBeginSecondType;
	public Sprite RoadLightAscendSecondType;
	public Sprite RoadLightAscendEndSecondType;
	public Sprite RoadHardAscendBeginSecondType;
	public Sprite RoadHardAscendSecondType;
	public Sprite RoadHardAscendEndSecondType;

	[Header("Decorations")]
	public List<Sprite> RandomSecondPlaneElements;
	public List<float> RandomSecondPlaneElementsProbability;
	public List<Sprite> RandomLeftSideOfRoadElements;
	public List<float> RandomLeftSideOfRoadElementsProbability;
	public List<Sprite> RandomOnRoadElements;
	public List<float> RandomOnRoadElementsProbability;
	public List<Sprite> RandomOnRoadFanSigns;
	public List<float> RandomOnRoadFanSignsProbability;
	public List<Sprite> RandomRightSideOfRoadElements;
	public List<float> RandomRightSideOfRoadElementsProbability;
	public List<Sprite> RandomFirstPlaneElements;
	public List<float> RandomFirstPlaneElementsProbability;

	[Header("Roads Settings")]
	public int RoadElementWidth = 128;
	public int RoadElementHeight = 512;

	[Header("Decorations Settings")]
	public float FirstPlaneSpeed = -4;

}

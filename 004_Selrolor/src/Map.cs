using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The stage's track as MapBuilder builds it: road tiles with their types and heights, the gates on them,
/// and the scene parents for road, first plane and backgrounds.
/// Cyclists move in scene values along x; a road tile is RoadElementWidthInSceneValues long, a gameplay tile half of it.
/// </summary>
public class Map : MonoBehaviour
{
    public EtapeData EtapeData;
    public EtapeGateData LastGateData;
    public MapSpritesReferences SpritesReferences;

    public GameObject RoadParent;
    public GameObject FirstPlaneParent;
    public GameObject BackgroundParent;
    public List<Transform> BackgroundParents = new List<Transform>();
    public List<float> BackgroundsParentOffsetY = new List<float>();

    public float RoadElementWidthInSceneValues;
    public float RoadElementHeightInSceneValues;
    public float LengthInSceneValue;
    public float SceneValuePerKM;
    public float OneKmOfStageInSceneValues;

    public List<Gate> Gates = new List<Gate>();
    public Gate FinishingLine { get; private set; }

    public int LengthInTiles { get; private set; }

    private MapRoadType[] roadTileTypes = new MapRoadType[0];
    private List<float> roadHeights = new List<float>();
    private Dictionary<int, GameObject> roadElements = new Dictionary<int, GameObject>();
    private Dictionary<int, GameObject> randomElements = new Dictionary<int, GameObject>();
    private Dictionary<int, EtapeGateData> gatesByTile = new Dictionary<int, EtapeGateData>();

    private void Awake()
    {
        RoadParent = new GameObject("RoadParent");
        RoadParent.transform.SetParent(transform);
        FirstPlaneParent = new GameObject("FirstPlaneParent");
        FirstPlaneParent.transform.SetParent(transform);
        BackgroundParent = new GameObject("BackgroundParent");
        BackgroundParent.transform.SetParent(transform);
    }

    public float TrackBeginPosition
    {
        get { return 0f; }
    }

    public float TrackEndPosition
    {
        get { return LengthInSceneValue; }
    }

    public void SetLenghtInTiles(int tiles)
    {
        LengthInTiles = tiles;
    }

    public void SetRoadTileTypes(string[] tmxValues)
    {
        roadTileTypes = new MapRoadType[tmxValues.Length];
        for (int i = 0; i < tmxValues.Length; i++)
        {
            roadTileTypes[i] = MapRoadType_TMXMapping.GetMapRoadType(tmxValues[i]);
        }
    }

    public MapRoadType GetRoadType(int tile)
    {
        return tile >= 0 && tile < roadTileTypes.Length && tile < LengthInTiles ? roadTileTypes[tile] : MapRoadType.FLAT;
    }

    /// <summary>
    /// The type most of the tiles around this one have (two before, two after), so that single tiles don't count.
    /// </summary>
    public MapRoadType GetAverageRoadType(int tile)
    {
        Dictionary<MapRoadType, int> counts = new Dictionary<MapRoadType, int>();
        MapRoadType average = GetRoadType(tile);
        int best = 0;
        for (int i = tile - 2; i <= tile + 2; i++)
        {
            MapRoadType type = GetRoadType(i);
            int count;
            counts.TryGetValue(type, out count);
            counts[type] = ++count;
            if (count > best)
            {
                best = count;
                average = type;
            }
        }
        return average;
    }

    public void AddRoadHeight(float pixelHeight)
    {
        roadHeights.Add(pixelHeight);
    }

    public float GetRoadTileHeight(int tile)
    {
        if (roadHeights.Count == 0)
        {
            return 0f;
        }
        return MapHelpers.PixelValueToSceneValue(roadHeights[Mathf.Clamp(tile, 0, roadHeights.Count - 1)]);
    }

    public float GetRoadHeight(float positionX)
    {
        float tilePosition = positionX / RoadElementWidthInSceneValues;
        int tile = Mathf.FloorToInt(tilePosition);
        return Mathf.Lerp(GetRoadTileHeight(tile), GetRoadTileHeight(tile + 1), tilePosition - tile);
    }

    public float GetRoadTilt(float positionX)
    {
        int tile = GetRoadTile(positionX);
        return (float)System.Math.Atan2(GetRoadTileHeight(tile + 1) - GetRoadTileHeight(tile), RoadElementWidthInSceneValues) * Mathf.Rad2Deg;
    }

    public int GetRoadTile(float positionX)
    {
        return (int)(positionX / RoadElementWidthInSceneValues);
    }

    public int GetRoadTileForGameplay(float positionX)
    {
        return (int)(positionX * 2f / RoadElementWidthInSceneValues);
    }

    public float GetTileDistance(int tiles)
    {
        return tiles * RoadElementWidthInSceneValues;
    }

    public void AddRoadElement(int tile, GameObject element)
    {
        roadElements[tile] = element;
    }

    public void AddRandomSecondPlaneElements(int tile, GameObject element)
    {
        randomElements[tile] = element;
    }

    public void RemoveRandomElement(int tile)
    {
        GameObject element;
        if (randomElements.TryGetValue(tile, out element))
        {
            randomElements.Remove(tile);
            Destroy(element);
        }
    }

    public void AddGate(Gate gate)
    {
        Gates.Add(gate);
        gatesByTile[gate.Data.StaticData.TilePosition] = gate.Data;
        if (gate.IsFinishingLine())
        {
            FinishingLine = gate;
        }
    }

    public EtapeGateData GetGate(int tile)
    {
        EtapeGateData gate;
        return gatesByTile.TryGetValue(tile, out gate) ? gate : null;
    }

    public void ResetGates()
    {
        for (int i = 0; i < EtapeData.EtapeGatesData.Length; i++)
        {
            EtapeData.EtapeGatesData[i].Ranking.Clear();
            EtapeData.EtapeGatesData[i].CyclistsTime.Clear();
            EtapeData.EtapeGatesData[i].FlagNoMorePoints = false;
        }
    }
}

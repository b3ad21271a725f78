using Selrolor.Resources;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using System.Xml;
using System.IO;
using System;
using FenvaLin;

/// <summary>
/// Creates Map from XML containing road and gates data and relevant Map tile sprites.
/// 
/// MAP = /RoadParent/ { road tiles, barriers, gates, random elements }, /BackgroundParent/ { backgrounds }
/// </summary>
public static class MapBuilder
{
    /// <summary>
    /// Builds the Map GameObject for one stage. It loads the environment's sprite set, then parses
    /// the TMX text for the track length, the distance scale and the road tiles, and finally places
    /// gates and backgrounds. Order matters here. The layer element must set LengthInSceneValue
    /// before the data and objectgroup elements use it. Gates come only after the road, because
    /// AddGate reads road heights and types and removes random elements that LoadRoadElements
    /// created.
    /// </summary>
    public static Map CreateMap(EtapeData etapeData, string etapeDefinitionFileText)
    {
        //initialize map parameters
        GameObject mapGameObject = new GameObject("Map");
        mapGameObject.transform.localPosition = Vector3.zero;
        mapGameObject.transform.localScale = Vector3.one;
        Map map = mapGameObject.AddComponent<Map>();
        map.EtapeData = etapeData;

        //load relevant map sprite addressable creation prefab
        string addresablePrefabName = "MapSpritesReferences_" + map.EtapeData.StaticData.EnvironmentTypeName;
        // The address is "MapSpritesReferences_" followed by the environment type name, so every
        // environment the stage data can name needs a prefab under that exact name.
        MapSpritesReferences spritesReferences = Singleton<FenvaLin.ResourcesManagement.PrefabDatabase>.Instance.Spawn<MapSpritesReferences>(addresablePrefabName);
        spritesReferences.name = addresablePrefabName;
        map.SpritesReferences = spritesReferences;

        //add sprite sizes to map
        map.RoadElementWidthInSceneValues = MapHelpers.PixelValueToSceneValue(spritesReferences.RoadElementWidth);
        map.RoadElementHeightInSceneValues = MapHelpers.PixelValueToSceneValue(spritesReferences.RoadElementHeight);

        //read TMX file to get map parameters
        StringReader stringReader = new StringReader(etapeDefinitionFileText);
        // The reader walks the TMX XML once, forward only. Each case below reacts to a start
        // element by its name, and all other nodes are ignored.
        using (XmlReader xmlReader = XmlReader.Create(stringReader))
        {
            while (xmlReader.Read())
            {
                if (xmlReader.IsStartElement())
                {
                    switch (xmlReader.Name)
                    {
                        case "layer":
                            //setup size and static scene values
                            xmlReader.MoveToAttribute("width");
                            // The layer width is the track length in tiles. For example, 400 tiles
                            // at a tile width of 2 scene units gives a LengthInSceneValue of 800.
                            map.SetLenghtInTiles(int.Parse(xmlReader.Value));
                            map.LengthInSceneValue = map.RoadElementWidthInSceneValues * map.LengthInTiles;

                            // The <= 0 guards keep the first scale computed, so a later layer
                            // element does not overwrite it. Continuing the example, 800 scene
                            // units over a 10 km stage gives 80 scene units per km for both
                            // fields.
                            if (map.SceneValuePerKM <= 0)
                                map.SceneValuePerKM = (map.LengthInSceneValue / map.EtapeData.StaticData.DistanceKM);

                            if (map.OneKmOfStageInSceneValues <= 0)
                                map.OneKmOfStageInSceneValues = (map.LengthInSceneValue / etapeData.StaticData.DistanceKM);

                            // In head-to-head and daily challenge multiplayer, the length is
                            // divided by the fixed 3.2 instead of the stage distance, and both
                            // scale fields get that same value.
                            if (GameplayController.Instance.IsMultiplayer)
                            {
                                if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode ||
                                    Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
                                {
                                    map.SceneValuePerKM = map.OneKmOfStageInSceneValues = (map.LengthInSceneValue / 3.2f);
                                }
                            }
                            break;

                        case "data":
                            //read all tiles for given layer
                            xmlReader.Read();
                            StringReader trackReader = new StringReader(xmlReader.Value);
                            trackReader.ReadLine(); //first line is empty...
                            // Only the line after the leading newline is split, so all tile values
                            // must sit on that single line. Anything on later lines is ignored.
                            string[] line = trackReader.ReadLine().Split(',');
                            // The copy gives a separate array holding the same strings, and
                            // RemoveRoadPeaks later rewrites that array in place.
                            string[] trackStrings = new string[line.Length];
                            for (int i = 0; i < trackStrings.Length; i++)
                                trackStrings[i] = line[i];

                            // LoadRoadElements relies on LengthInTiles, so the layer element must
                            // come before the data element in the file. Values beyond
                            // LengthInTiles are not laid out.
                            map = LoadRoadElements(map, spritesReferences, trackStrings);
                            break;

                        // The inner loop consumes nodes until it meets a node named objectgroup,
                        // which is the group's end tag, so the outer loop resumes after the group.
                        // Only a RealKilometersLength property is acted on.
                        case "objectgroup":
                            //read real distance
                            while (xmlReader.Read() && xmlReader.Name != "objectgroup")
                            {
                                // Closing object tags are skipped, and each opening object jumps
                                // straight to its properties block.
                                if (xmlReader.NodeType != XmlNodeType.EndElement && xmlReader.Name == "object")
                                {
                                    xmlReader.ReadToFollowing("properties");
                                    // Reads the properties block until its end tag. Each
                                    // property's name attribute selects the case below.
                                    while (xmlReader.Read() && xmlReader.Name != "properties")
                                    {
                                        if (xmlReader.Name == "property")
                                        {
                                            xmlReader.MoveToAttribute("name");
                                            switch (xmlReader.Value)
                                            {
                                                case "RealKilometersLength":
                                                    xmlReader.MoveToAttribute("value");
                                                    // Commas become dots before parsing, so a value
                                                    // written as "12,5" is passed on as "12.5".
                                                    float distanceInKm = Helpers.StringToFloat(xmlReader.Value.Replace(",", "."));
                                                    // This overrides the layer-derived scale without the
                                                    // <= 0 guard. Because it divides LengthInSceneValue,
                                                    // it gives a meaningful result only when the
                                                    // objectgroup follows the layer. Example: 800 scene
                                                    // units over 12.5 real km gives 64 per km.
                                                    map.SceneValuePerKM = (map.LengthInSceneValue / distanceInKm);
                                                    map.OneKmOfStageInSceneValues = (map.LengthInSceneValue / distanceInKm);

                                                    // The multiplayer override is repeated after the
                                                    // real distance is applied, so the fixed divisor
                                                    // still wins in those two modes.
                                                    if (GameplayController.Instance.IsMultiplayer)
                                                    {
                                                        if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode ||
                                                            Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
                                                        {
                                                            map.SceneValuePerKM = map.OneKmOfStageInSceneValues = (map.LengthInSceneValue / 3.2f);
                                                        }
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }
            xmlReader.Close();
        }

        //create gates
        for (int i = 0; i < map.EtapeData.EtapeGatesData.Length; i++)
        {
            // Gates are added in array order. After the loop, LastGateData is the final array
            // entry, not necessarily the gate furthest along the road.
            EtapeGateData gateData = map.EtapeData.EtapeGatesData[i];
            map = AddGate(map, gateData);

            //set last gate so that we can use it later on
            map.LastGateData = gateData;
        }

        // AddRandomElements walks the element list and the probability list with one shared index,
        // so both lists need the same count.
        Helpers.AssertError((map.SpritesReferences.RandomLeftSideOfRoadElements.Count == map.SpritesReferences.RandomLeftSideOfRoadElementsProbability.Count), "MapBuilder::CreateMap - RandomLeftSideOfRoadElements count dosnt equal RandomLeftSideOfRoadElementsProbability count!");
        // AddBackgrounds also sets the main camera's clear colour to the sky colour.
        map = AddBackgrounds(map);

        return map;
    }

    /// <summary>
    /// Lays out every road tile from the TMX values. It flattens short peaks, tracks the running
    /// height and picks begin and end variants for slopes. It also scatters random elements away
    /// from gates, switches barrier runs on and off, and then appends 150 flat visual tiles.
    /// Unity's global random generator is seeded with the tile count, so the same length yields the
    /// same random layout. The previous seed is restored at the end.
    /// </summary>
    static Map LoadRoadElements(Map map, MapSpritesReferences spritesReferences, string[] trackStrings)
    {
        int lenghtInTiles = map.LengthInTiles;
        int currentTile = 0;
        float currentHeight = 0;

        //remove hills less then 2 tiles
        trackStrings = RemoveRoadPeaks(trackStrings, map, lenghtInTiles);

        //init random
        int randomSeed = UnityEngine.Random.seed;
        UnityEngine.Random.InitState(map.LengthInTiles);

        //setup fields
        bool isSecondTypeOfRoadActivated = false;

        // Barriers need a barrier sprite and are dropped entirely in performance mode.
        bool canAddBarriers = (spritesReferences.Barriers != null && !Singleton<Controller>.Instance.ShouldOptimizePerformance);
        bool shouldStartAddingBarriers = false;

        //loop through all road tiles and add them
        int nextGateTile = -1;
        // The loop stops at the shorter of the parsed values and LengthInTiles, and currentTile
        // runs in step with i.
        for (int i = 0; i < trackStrings.Length && i < lenghtInTiles; i++)
        {
            //update data for next gate - we dont want random elements arround gates
            if (nextGateTile + 10 <= i)
            {
                // A new search runs once i is ten tiles past the last gate found; from the initial
                // -1, the first search happens at i = 9. It takes the first non-restock gate in
                // array order whose tile lies ahead, so it finds the nearest gate only if gates
                // are stored in tile order. If no gate lies ahead, the old value stays and the
                // search repeats on every tile.
                for (int j = 0; j < map.EtapeData.EtapeGatesData.Length; j++)
                {
                    EtapeGateData e = map.EtapeData.EtapeGatesData[j];
                    if (e.StaticData.TilePosition > i && e.StaticData.Type != EtapeGateType.GATE_TYPE_RESTOCK)
                    {
                        nextGateTile = e.StaticData.TilePosition;
                        break;
                    }   
                }
            }

            //read current road type and the following types
            MapRoadType roadType = MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i]);
            // Five tiles of lookahead. Positions past the end count as FLAT, so the last tiles see
            // flat road ahead.
            MapRoadType roadTypeNextTile = (i < trackStrings.Length-1 && i < lenghtInTiles-1) ? MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i + 1]) : MapRoadType.FLAT;
            MapRoadType roadTypeNextNextTile = (i < trackStrings.Length-2 && i < lenghtInTiles-2) ? MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i + 2]) : MapRoadType.FLAT;
            MapRoadType roadTypeNextNextNextTile = (i < trackStrings.Length-3 && i < lenghtInTiles-3) ? MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i + 3]) : MapRoadType.FLAT;
            MapRoadType roadTypeNextNextNextNextTile = (i < trackStrings.Length-4 && i < lenghtInTiles-4) ? MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i + 4]) : MapRoadType.FLAT;
            MapRoadType roadTypeNextNextNextNextNextTile = (i < trackStrings.Length-5 && i < lenghtInTiles-5) ? MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i + 5]) : MapRoadType.FLAT;

            if (GameplayController.Instance.IsMultiplayer)
            {
                if (Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingHeadToHeadMode ||
                    Singleton<GameDataManager>.Instance.MultiplayerStateData.IsPlayingDailyChallengeMode)
                {
                    // In these modes every tile and its lookahead become FLAT. The track then has
                    // no hills and no second-road colouring, and barriers depend only on gate
                    // distance.
                    roadTypeNextNextNextNextNextTile = roadTypeNextNextNextNextTile = roadTypeNextNextNextTile = roadTypeNextNextTile = roadTypeNextTile = roadType = MapRoadType.FLAT;
                }
            }

            // A flat tile directly before a slope becomes that slope's BEGIN piece, and a slope
            // tile directly before flat road becomes its END piece. The lookahead values keep
            // their raw types.
            roadType = CheckHillsBeginingsAndEndings(roadType, roadTypeNextTile);

            // The height is recorded before this tile's change is applied, so each entry is the
            // height at the start of its tile.
            map.AddRoadHeight(currentHeight);

            //setup flag for colouring 1/2 the levels
            if (roadType == MapRoadType.SECOND_TYPE_OF_ROAD_BEGINING)
            {
                isSecondTypeOfRoadActivated = true;
            }
            else if (roadType == MapRoadType.SECOND_TYPE_OF_ROAD_ENDING)
            {
                isSecondTypeOfRoadActivated = false;
            }

            // Random elements on stage:
            bool putBarriers = false;
            bool putBarriersEnding = false;
            // True within nine tiles either side of the next gate. With a gate at tile 50, that
            // covers tiles 41 to 59.
            bool doNotRespectNextGate = Mathf.Abs(i - nextGateTile) < 10;

            //do not put random addition on hill if there are no flat pieces of road
            if (roadType == MapRoadType.FLAT)
            {
                //put random elements away from gates
                if (currentTile < nextGateTile - 5 || currentTile > nextGateTile + 5)
                {
                    // With a gate at tile 50, no random elements appear on tiles 45 to 55. Each
                    // call draws from the seeded random sequence, so the layout depends on how
                    // many flat tiles came before.
                    map = AddRandomElements(map, currentTile, currentHeight);
                }

                //randomily add barriers
                if (i % 2 == 0 && canAddBarriers && !shouldStartAddingBarriers &&
                    roadTypeNextTile == MapRoadType.FLAT && roadTypeNextNextTile == MapRoadType.FLAT &&
                    roadTypeNextNextNextTile == MapRoadType.FLAT && roadTypeNextNextNextNextTile == MapRoadType.FLAT &&
                    roadTypeNextNextNextNextNextTile == MapRoadType.FLAT && !doNotRespectNextGate)
                {
                    // A barrier run starts only on an even flat tile, and only when no run is
                    // active, the next five tiles are flat and no gate is within nine tiles.
                    putBarriers = true;
                }
                if (i % 2 == 0 && canAddBarriers && shouldStartAddingBarriers)
                {
                    // An active run closes on an even flat tile when any of the next three tiles
                    // is not flat or a gate is within nine tiles.
                    if (roadTypeNextTile != MapRoadType.FLAT || roadTypeNextNextTile != MapRoadType.FLAT ||
                        roadTypeNextNextNextTile != MapRoadType.FLAT || doNotRespectNextGate)
                    {
                        putBarriersEnding = true;
                    }
                }
            }

            // The run flag changes only on even tiles. The expression reads as (no run, flat, five
            // flat tiles ahead, no gate near) OR (run active, flat, no gate near). So a run starts
            // under the same test as putBarriers and continues while tiles stay flat and clear of
            // gates. It is computed after the start and end flags, so on the starting tile it is
            // already true when the element is built.
            if (i%2==0)
                shouldStartAddingBarriers = (shouldStartAddingBarriers == false && roadType == MapRoadType.FLAT) &&
                                            (roadTypeNextTile == MapRoadType.FLAT && roadTypeNextNextTile == MapRoadType.FLAT &&
                                            roadTypeNextNextNextTile == MapRoadType.FLAT && roadTypeNextNextNextNextTile == MapRoadType.FLAT &&
                                            roadTypeNextNextNextNextNextTile == MapRoadType.FLAT && !doNotRespectNextGate) || 
                                            (shouldStartAddingBarriers == true && roadType == MapRoadType.FLAT && !doNotRespectNextGate);


            // Heights height:
            // if tile is downward the height is changed bevor the element is created
            if (IsTileDescending(roadType))
                currentHeight += GetRoadJumpValue(roadType, map.SpritesReferences);

            // create road element at desired hight:
            map = AddRoadElement(map, spritesReferences, roadType, currentTile, currentHeight, isSecondTypeOfRoadActivated, shouldStartAddingBarriers, putBarriers, putBarriersEnding, false);

            // if the tile is NOT downward the height is changed AFTER the element is created
            if (!IsTileDescending(roadType))
                currentHeight += GetRoadJumpValue(roadType, map.SpritesReferences);

            // By this point currentHeight holds the height at the tile's far end. With positive
            // jump values, the order above places every slope tile at the lower of its two end
            // heights. For example, a descent from 40 by 16 is drawn at 24, and an ascent from 24
            // by 16 is also drawn at 24.
            currentTile++;
        }

        // add extra tiles to the end:
        for (int i = 0; i < 150; i++)
        {
            // The 150 tail tiles keep the final height and road colouring, and their heights are
            // still recorded. justVisuals keeps them out of the map's element registry.
            map.AddRoadHeight(currentHeight);
            // Arguments are positional. The run flag fills putBarriers, and in the main loop the
            // start and end flags fill putBarriersBegining and putBarriersEnding. Here the run
            // flag is passed on, so a barrier run still open at the last tile continues along the
            // tail.
            map = AddRoadElement(map, spritesReferences, MapRoadType.FLAT, currentTile, currentHeight, isSecondTypeOfRoadActivated, shouldStartAddingBarriers, false, false, true);
            currentTile++;
        }

        //reset random
        UnityEngine.Random.InitState(randomSeed);

        return map;
    }

    /// <summary>
    /// Flattens any HARD_ASC, HARD_DESC, LIGHT_ASC or LIGHT_DESC tile whose left or right neighbour
    /// is a different one of those four types, by writing the first TMX value in place. Neighbours
    /// of the same type are kept. The check reads the array it is rewriting, so the left neighbour
    /// may already be flat: in HARD_ASC, HARD_DESC only the first tile is flattened. The result is
    /// also stored on the map via SetRoadTileTypes.
    /// </summary>
    static string[] RemoveRoadPeaks(string[] trackStrings, Map map, int mapTileLenght)
    {
        for (int i = 0; i < trackStrings.Length && i < mapTileLenght; i++)
        {
            MapRoadType roadType = MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i]);
            MapRoadType previousTile = i > 0 ? MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i - 1]) : MapRoadType.FLAT;
            MapRoadType nextTile = (i < trackStrings.Length-1 && i < mapTileLenght-1) ? MapRoadType_TMXMapping.GetMapRoadType(trackStrings[i + 1]) : MapRoadType.FLAT;
            
            //change hill tiles next to a tile of another slope
            //to flat:
            if (roadType == MapRoadType.HARD_ASC)
            {
                if (nextTile == MapRoadType.HARD_DESC || previousTile == MapRoadType.HARD_DESC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }
            if (roadType == MapRoadType.HARD_DESC)
            {
                if (nextTile == MapRoadType.HARD_ASC || previousTile == MapRoadType.HARD_ASC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }

            if (roadType == MapRoadType.LIGHT_ASC)
            {
                if (nextTile == MapRoadType.LIGHT_DESC || previousTile == MapRoadType.LIGHT_DESC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }
            if (roadType == MapRoadType.LIGHT_DESC)
            {
                if (nextTile == MapRoadType.LIGHT_ASC || previousTile == MapRoadType.LIGHT_ASC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }

            if (roadType == MapRoadType.HARD_ASC)
            {
                if (nextTile == MapRoadType.LIGHT_DESC || previousTile == MapRoadType.LIGHT_DESC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }
            if (roadType == MapRoadType.HARD_DESC)
            {
                if (nextTile == MapRoadType.LIGHT_ASC || previousTile == MapRoadType.LIGHT_ASC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }

            if (roadType == MapRoadType.LIGHT_ASC)
            {
                if (nextTile == MapRoadType.HARD_DESC || previousTile == MapRoadType.HARD_DESC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }
            if (roadType == MapRoadType.LIGHT_DESC)
            {
                if (nextTile == MapRoadType.HARD_ASC || previousTile == MapRoadType.HARD_ASC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }

            if (roadType == MapRoadType.LIGHT_ASC)
            {
                if (nextTile == MapRoadType.HARD_ASC || previousTile == MapRoadType.HARD_ASC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }
            if (roadType == MapRoadType.HARD_ASC)
            {
                if (nextTile == MapRoadType.LIGHT_ASC || previousTile == MapRoadType.LIGHT_ASC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }

            if (roadType == MapRoadType.LIGHT_DESC)
            {
                if (nextTile == MapRoadType.HARD_DESC || previousTile == MapRoadType.HARD_DESC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }
            if (roadType == MapRoadType.HARD_DESC)
            {
                if (nextTile == MapRoadType.LIGHT_DESC || previousTile == MapRoadType.LIGHT_DESC)
                    trackStrings[i] = MapRoadType_TMXMapping.tmxValues[0];
            }
        }

        map.SetRoadTileTypes(trackStrings);
        return trackStrings;
    }

    /// <summary>
    /// Other combinations pass through unchanged. The second block tests the possibly updated type,
    /// so a FLAT tile never becomes an END piece. A one-tile slope between flat tiles becomes an
    /// END piece, and the flat tile before it becomes a BEGIN piece.
    /// </summary>
    static MapRoadType CheckHillsBeginingsAndEndings(MapRoadType type, MapRoadType nextType)
    {
        //for hills we add Beginings and Ending ( make it more steap instead of sharp end )
        if (type == MapRoadType.FLAT)
        {
            type = nextType == MapRoadType.LIGHT_ASC ? MapRoadType.LIGHT_ASC_BEGIN : type;
            type = nextType == MapRoadType.LIGHT_DESC ? MapRoadType.LIGHT_DESC_BEGIN : type;
            type = nextType == MapRoadType.HARD_ASC ? MapRoadType.HARD_ASC_BEGIN : type;
            type = nextType == MapRoadType.HARD_DESC ? MapRoadType.HARD_DESC_BEGIN : type;
        }
        if (nextType == MapRoadType.FLAT)
        {
            type = type == MapRoadType.LIGHT_ASC ? MapRoadType.LIGHT_ASC_END : type;
            type = type == MapRoadType.LIGHT_DESC ? MapRoadType.LIGHT_DESC_END : type;
            type = type == MapRoadType.HARD_ASC ? MapRoadType.HARD_ASC_END : type;
            type = type == MapRoadType.HARD_DESC ? MapRoadType.HARD_DESC_END : type;
        }

        return type;
    }

    /// <summary>
    /// Six descending types. FLAT and the second-road markers count as neither ascending nor
    /// descending, so their zero height change is applied after placement.
    /// </summary>
    public static bool IsTileDescending(MapRoadType type)
    {
        if (type == MapRoadType.HARD_DESC ||
            type == MapRoadType.HARD_DESC_BEGIN ||
            type == MapRoadType.HARD_DESC_END ||
            type == MapRoadType.LIGHT_DESC ||
            type == MapRoadType.LIGHT_DESC_BEGIN ||
            type == MapRoadType.LIGHT_DESC_END)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// The ascending counterpart of IsTileDescending, covering the six ascending types.
    /// </summary>
    public static bool IsTileAscending(MapRoadType type)
    {
        if (type == MapRoadType.HARD_ASC ||
            type == MapRoadType.HARD_ASC_BEGIN ||
            type == MapRoadType.HARD_ASC_END ||
            type == MapRoadType.LIGHT_ASC ||
            type == MapRoadType.LIGHT_ASC_BEGIN ||
            type == MapRoadType.LIGHT_ASC_END)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds one tile from three sprite objects under RoadParent, all on layer 10 and named by
    /// tile index. These are the road at sorting order 20, a foreground copy 4.2 units lower at
    /// order 21, and a back copy 7.14 units lower at order 20. Outside performance mode, barrier
    /// sprites are added on even tiles.
    /// </summary>
    static Map AddRoadElement(Map map, MapSpritesReferences spritesReferences, MapRoadType type, int currentTile,
                              float currentHeight, bool isSecondTypeOfRoadActivated, bool putBarriers, bool putBarriersBegining,
                              bool putBarriersEnding, bool justVisuals = false)
    {
        //create tile gameobject
        GameObject roadTile = new GameObject(currentTile.ToString());
        roadTile.transform.parent = map.RoadParent.transform;
        // x is the tile index times the pixel width, converted to scene units. y converts the
        // negated height and subtracts the same fixed offset that AddRandomElements applies, so
        // random elements line up with the road.
        roadTile.transform.localPosition = new Vector3(MapHelpers.PixelValueToSceneValue(spritesReferences.RoadElementWidth * currentTile),
                                                             MapHelpers.PixelCoordToSceneCoord(-currentHeight) - 9.983999f,
                                                             0.00f);

        //create road background sprite
        SpriteRenderer roadTileSpriteRenderer = roadTile.AddComponent<SpriteRenderer>();
        roadTileSpriteRenderer.sprite = GetRoadSprite(type, isSecondTypeOfRoadActivated, spritesReferences);
        roadTileSpriteRenderer.sortingOrder = 20;
        roadTileSpriteRenderer.gameObject.layer = 10;

        GameObject roadTileForeground = new GameObject(currentTile.ToString());
        roadTileForeground.transform.parent = map.RoadParent.transform;
        // Both foreground objects get the same foreground sprite and differ only in offset and
        // sorting order.
        roadTileForeground.transform.localPosition = roadTile.transform.localPosition + new Vector3(0, -4.2f, 0.00f);

        GameObject roadTileForegroundBack = new GameObject(currentTile.ToString());
        roadTileForegroundBack.transform.parent = map.RoadParent.transform;
        roadTileForegroundBack.transform.localPosition = roadTile.transform.localPosition + new Vector3(0, -7.14f, 0.00f);

        //create road foreground sprite
        SpriteRenderer roadTileForegroundSpriteRenderer = roadTileForeground.AddComponent<SpriteRenderer>();
        roadTileForegroundSpriteRenderer.sprite = GetRoadForegroundSprite(type, isSecondTypeOfRoadActivated, spritesReferences);
        roadTileForegroundSpriteRenderer.sortingOrder = 21;
        roadTileForegroundSpriteRenderer.gameObject.layer = 10;
        //create road foreground back sprite
        SpriteRenderer roadTileForegroundBackSpriteRenderer = roadTileForegroundBack.AddComponent<SpriteRenderer>();
        roadTileForegroundBackSpriteRenderer.sprite = GetRoadForegroundSprite(type, isSecondTypeOfRoadActivated, spritesReferences);
        roadTileForegroundBackSpriteRenderer.sortingOrder = 20;
        roadTileForegroundBackSpriteRenderer.gameObject.layer = 10;

        // Descending tiles are mirrored by negating x scale, which is why GetRoadSprite hands them
        // ascending sprites. The 1.01 factor widens each tile by 1% so neighbouring tiles overlap
        // slightly. Copying the scale mirrors both foreground objects as well.
        roadTile.transform.localScale = new Vector3((IsTileDescending(type) ? -roadTileSpriteRenderer.gameObject.transform.localScale.x : roadTileSpriteRenderer.gameObject.transform.localScale.x) * 1.01f,
                                                    roadTileSpriteRenderer.gameObject.transform.localScale.y,
                                                    roadTileSpriteRenderer.gameObject.transform.localScale.z);
        roadTileForeground.transform.localScale = roadTile.transform.localScale;
        roadTileForegroundBack.transform.localScale = roadTile.transform.localScale;

        // Tail tiles pass justVisuals, so only main road tiles are registered with the map by
        // index.
        if (!justVisuals)
            map.AddRoadElement(currentTile, roadTile);

        if (!Singleton<Controller>.Instance.ShouldOptimizePerformance)
        {
            // putBarriers carries the run flag from LoadRoadElements. Barriers are therefore drawn
            // on every even tile of a run, and on its closing tile.
            if (putBarriers || putBarriersEnding)
            {
                if (currentTile % 2 == 0)
                {
                    GameObject barrier = new GameObject(currentTile.ToString());
                    GameObject barrier2 = new GameObject(currentTile.ToString());
                    barrier.transform.parent = map.RoadParent.transform;
                    barrier2.transform.parent = map.RoadParent.transform;
                    barrier.transform.localPosition = roadTile.transform.localPosition + new Vector3(0, 1.3f, 0);
                    barrier2.transform.localPosition = roadTile.transform.localPosition + new Vector3(0.4f, -1.9f, 0);
                    SpriteRenderer barrierSp = barrier.AddComponent<SpriteRenderer>();
                    SpriteRenderer barrierSp1 = barrier2.AddComponent<SpriteRenderer>();
                    barrierSp.sortingOrder = 22;
                    barrierSp1.sortingOrder = 22;
                    barrierSp.gameObject.layer = 10;
                    barrierSp1.gameObject.layer = 10;
                    // A start flag takes precedence over an end flag. The closing barrier reuses
                    // the begin sprite, mirrored by negating the first barrier's x scale and
                    // copying that scale to the second.
                    if (putBarriersBegining)
                    {
                        barrierSp.sprite = spritesReferences.BarriersBegining;
                        barrierSp1.sprite = spritesReferences.BarriersBegining;
                    }
                    else if (putBarriersEnding)
                    {
                        barrierSp.sprite = spritesReferences.BarriersBegining;
                        barrierSp1.sprite = spritesReferences.BarriersBegining;
                        barrierSp.transform.localScale = new Vector3(-barrierSp.transform.localScale.x,
                                                                     barrierSp.transform.localScale.y,
                                                                     barrierSp.transform.localScale.z);
                        barrierSp1.transform.localScale = barrierSp.transform.localScale;
                    }
                    else
                    {
                        barrierSp.sprite = spritesReferences.Barriers;
                        barrierSp1.sprite = spritesReferences.Barriers;

                    }
                }
            }
        }

        return map;
    }

    /// <summary>
    /// Ascents and descents of the same steepness share a sprite because AddRoadElement mirrors
    /// descents. For the same reason, a descent's END uses the ascent's BEGIN sprite and its BEGIN
    /// uses the ascent's END sprite. Unlisted types fall into the FLAT case, and the two marker
    /// types ignore the colouring flag.
    /// </summary>
    static Sprite GetRoadSprite(MapRoadType type, bool isSecondTypeOfRoadActivated, MapSpritesReferences spritesReferences)
    {
        switch (type)
        {
            default:
            case MapRoadType.FLAT:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadFlatSecondType : spritesReferences.RoadFlat;
            case MapRoadType.LIGHT_ASC:
            case MapRoadType.LIGHT_DESC:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadLightAscendSecondType : spritesReferences.RoadLightAscend;
            case MapRoadType.HARD_ASC:
            case MapRoadType.HARD_DESC:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadHardAscendSecondType : spritesReferences.RoadHardAscend;
            case MapRoadType.LIGHT_ASC_BEGIN:
            case MapRoadType.LIGHT_DESC_END:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadLightAscendBeginSecondType : spritesReferences.RoadLightAscendBegin;
            case MapRoadType.LIGHT_ASC_END:
            case MapRoadType.LIGHT_DESC_BEGIN:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadLightAscendEndSecondType : spritesReferences.RoadLightAscendEnd;
            case MapRoadType.HARD_ASC_BEGIN:
            case MapRoadType.HARD_DESC_END:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadHardAscendBeginSecondType : spritesReferences.RoadHardAscendBegin;
            case MapRoadType.HARD_ASC_END:
            case MapRoadType.HARD_DESC_BEGIN:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadHardAscendEndSecondType : spritesReferences.RoadHardAscendEnd;
            case MapRoadType.SECOND_TYPE_OF_ROAD_BEGINING:
                return spritesReferences.RoadFlatSecondTypeBegining;
            case MapRoadType.SECOND_TYPE_OF_ROAD_ENDING:
                return spritesReferences.RoadFlatSecondTypeEnding;
        }
    }

    /// <summary>
    /// Mirrors GetRoadSprite's mapping for the foreground layer, with one sprite per shape whatever
    /// the colouring flag. The two markers return the same sprites as the road layer.
    /// </summary>
    static Sprite GetRoadForegroundSprite(MapRoadType type, bool isSecondTypeOfRoadActivated, MapSpritesReferences spritesReferences)
    {
        switch (type)
        {
            default:
            case MapRoadType.FLAT:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadFlatForeground : spritesReferences.RoadFlatForeground;
            case MapRoadType.LIGHT_ASC:
            case MapRoadType.LIGHT_DESC:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadLightAscendForeground : spritesReferences.RoadLightAscendForeground;
            case MapRoadType.HARD_ASC:
            case MapRoadType.HARD_DESC:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadHardAscendForeground : spritesReferences.RoadHardAscendForeground;
            case MapRoadType.LIGHT_ASC_BEGIN:
            case MapRoadType.LIGHT_DESC_END:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadLightAscendBeginForeground : spritesReferences.RoadLightAscendBeginForeground;
            case MapRoadType.LIGHT_ASC_END:
            case MapRoadType.LIGHT_DESC_BEGIN:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadLightAscendEndForeground : spritesReferences.RoadLightAscendEndForeground;
            case MapRoadType.HARD_ASC_BEGIN:
            case MapRoadType.HARD_DESC_END:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadHardAscendBeginForeground : spritesReferences.RoadHardAscendBeginForeground;
            case MapRoadType.HARD_ASC_END:
            case MapRoadType.HARD_DESC_BEGIN:
                return isSecondTypeOfRoadActivated ? spritesReferences.RoadHardAscendEndForeground : spritesReferences.RoadHardAscendEndForeground;
            case MapRoadType.SECOND_TYPE_OF_ROAD_BEGINING:
                return spritesReferences.RoadFlatSecondTypeBegining;
            case MapRoadType.SECOND_TYPE_OF_ROAD_ENDING:
                return spritesReferences.RoadFlatSecondTypeEnding;
        }
    }

    /// <summary>
    /// Returns the height change a tile adds to the running height: the sprite set's rise for that
    /// shape, negated for descending types. Example: with a light slope height of 16, LIGHT_ASC
    /// gives 16 and LIGHT_DESC gives -16. FLAT, the markers and any unlisted type give 0.
    /// </summary>
    static float GetRoadJumpValue(MapRoadType type, MapSpritesReferences spriteReferences)
    {
        float heightToReturn = 0;
        switch (type)
        {
            default:
            case MapRoadType.FLAT:
                heightToReturn = 0;
                break;
            case MapRoadType.LIGHT_ASC:
            case MapRoadType.LIGHT_DESC:
                heightToReturn = spriteReferences.RoadLightAscendOrDescendingHeight;
                heightToReturn = type == MapRoadType.LIGHT_DESC ? -heightToReturn : heightToReturn;
                break;
            case MapRoadType.HARD_ASC:
            case MapRoadType.HARD_DESC:
                heightToReturn = spriteReferences.RoadHardAscendOrDescendingHeight;
                heightToReturn = type == MapRoadType.HARD_DESC ? -heightToReturn : heightToReturn;
                break;
            case MapRoadType.LIGHT_ASC_BEGIN:
            case MapRoadType.LIGHT_DESC_END:
                heightToReturn = spriteReferences.RoadLightAscendBeginOrDescendingEndHeight;
                heightToReturn = type == MapRoadType.LIGHT_DESC_END ? -heightToReturn : heightToReturn;
                break;
            case MapRoadType.LIGHT_ASC_END:
            case MapRoadType.LIGHT_DESC_BEGIN:
                heightToReturn = spriteReferences.RoadLightDescendingBeginOrAscendingEndHeight;
                heightToReturn = type == MapRoadType.LIGHT_DESC_BEGIN ? -heightToReturn : heightToReturn;
                break;
            case MapRoadType.HARD_ASC_BEGIN:
            case MapRoadType.HARD_DESC_END:
                heightToReturn = spriteReferences.RoadHardAscendBeginOrDescendingEndHeight;
                heightToReturn = type == MapRoadType.HARD_DESC_END ? -heightToReturn : heightToReturn;
                break;
            case MapRoadType.HARD_ASC_END:
            case MapRoadType.HARD_DESC_BEGIN:
                heightToReturn = spriteReferences.RoadHardDescendBeginOrAscendingEndHeight;
                heightToReturn = type == MapRoadType.HARD_DESC_BEGIN ? -heightToReturn : heightToReturn;
                break;
        }
        return heightToReturn;
    }

    /// <summary>
    /// Places a gate for every type except invalid, start line and restock. The gate is positioned
    /// against the road height recorded at its tile, so the road must already be built.
    /// </summary>
    static Map AddGate(Map map, EtapeGateData data)
    {
        int tilePosition = data.StaticData.TilePosition;
        EtapeGateType type = data.StaticData.Type;
        if (type != EtapeGateType.GATE_TYPE_INVALID && type != EtapeGateType.GATE_TYPE_START_LINE && type != EtapeGateType.GATE_TYPE_RESTOCK)
        {
            GameObject gate = CreateGateObject(map, data, tilePosition);
            gate.name = ".Gate - " + type.ToString();
            gate.transform.parent = map.RoadParent.transform;

            if (type!= EtapeGateType.GATE_TYPE_RESTOCK)
            {
                // The Gate component receives the stage gate data and is registered with the map.
                gate.AddComponent<Gate>().Data = data;
                map.AddGate(gate.GetComponent<Gate>());
            }

            float height = MapHelpers.SceneValueToPixelValue(map.GetRoadTileHeight(tilePosition));
            // x in pixels is width × (tile + 2) − width / 1.5; with a width of 128 at tile 50,
            // that is 6656 − 85.33 = 6570.67. y takes the stored scene height back to pixels and
            // offsets it by 768.
            gate.transform.localPosition = new Vector3(MapHelpers.PixelValueToSceneValue(map.SpritesReferences.RoadElementWidth * (tilePosition + 2) - map.SpritesReferences.RoadElementWidth / 1.5f),
                                                             MapHelpers.PixelCoordToSceneCoord(-height + 768f), 0.00f);

            // Clears random elements from six tiles before the gate to one tile after it. A gate
            // at tile 50 clears tiles 44 to 51.
            for (int i = tilePosition - 6; i < tilePosition + 2; i++)
            {
                map.RemoveRandomElement(i);
            }
        }
        return map;
    }

    /// <summary>
    /// Chooses a gate prefab from the gate type and the slope leading up to the gate. The tile just
    /// before the gate sets the slope, but if any of the four tiles before that one differs, FLAT
    /// is used instead. Slope variants therefore appear only when five tiles in a row are HARD_ASC
    /// or LIGHT_ASC; descents get the flat prefab.
    /// </summary>
    static GameObject CreateGateObject(Map map, EtapeGateData data, int currentTile)
    {
        MapRoadType type = map.GetRoadType(currentTile - 1);

        MapRoadType[] currentTypes = new MapRoadType[4];

        currentTypes[0] = map.GetRoadType(currentTile - 2);
        currentTypes[1] = map.GetRoadType(currentTile - 3);
        currentTypes[2] = map.GetRoadType(currentTile - 4);
        currentTypes[3] = map.GetRoadType(currentTile - 5);

        foreach (var t in currentTypes)
        {
            if (t != type)
            {
                type = MapRoadType.FLAT;
                break;
            }
        }

        // The IsFinishLine flag forces the finish-line prefabs whatever the stored type. Unlisted
        // types take the mountain branch.
        switch (data.StaticData.IsFinishLine ? EtapeGateType.GATE_TYPE_FINISH_LINE : data.StaticData.Type)
        {
            case EtapeGateType.GATE_TYPE_FINISH_LINE:
                if (type == MapRoadType.HARD_ASC)
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateHardAscFinishPrefab);
                else if (type == MapRoadType.LIGHT_ASC)
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateLightAscFinishPrefab);
                else
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateFinishPrefab);
            case EtapeGateType.GATE_TYPE_INTERMEDIATE_SPRINT:
                if (type == MapRoadType.HARD_ASC)
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateHardAscIntermediateSprintPrefab);
                else if (type == MapRoadType.LIGHT_ASC)
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateLightAscIntermediateSprintPrefab);
                else
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateIntermediateSprintPrefab);
            case EtapeGateType.GATE_TYPE_MOUNTAIN_HC:
            case EtapeGateType.GATE_TYPE_MOUNTAIN_1:
            case EtapeGateType.GATE_TYPE_MOUNTAIN_2:
            case EtapeGateType.GATE_TYPE_MOUNTAIN_3:
            case EtapeGateType.GATE_TYPE_MOUNTAIN_4:
            default:
                if (type == MapRoadType.HARD_ASC)
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateHardAscMountainPrefab);
                else if (type == MapRoadType.LIGHT_ASC)
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateLightAscMountainPrefab);
                else
                    return GameObject.Instantiate<GameObject>(GameplayController.Instance.TrackGateMountainPrefab);
            case EtapeGateType.GATE_TYPE_RESTOCK:
                return GameObject.Instantiate<GameObject>(GameplayController.Instance.RestockZonePrefab);
        }
    }

    /// Creates backgrounds.(Creating more then 1500 objects might break world)
    static Map AddBackgrounds(Map map)
    {
        //set background camera clear colors
        GameplayController.Instance.MainCamera.backgroundColor = map.SpritesReferences.SkyColor;

        //loop through all backgrounds if any is set on map
        for (int i = 0; i < map.SpritesReferences.Backgrounds.Count; i++)
        {
            //create parent for whole background layer ( add it under backgrounds parent)
            Transform backgroundParent = new GameObject("BackgroundParent" + i.ToString()).transform;
            // The parent is registered and its Y offset recorded before the optimization skip.
            // BackgroundParents and BackgroundsParentOffsetY thus get one entry per layer index
            // even for a dropped layer, staying aligned with the sprite reference lists.
            backgroundParent.SetParent(map.BackgroundParent.transform);
            map.BackgroundParents.Add(backgroundParent);

            //set background speed factor
            float backgroundSpeedValue = map.SpritesReferences.BackgroundsSpeeds[i];
            // Speeds and positions are read by layer index, as are the drop flags, widths, start
            // offsets and separation flags below. Each of those lists needs an entry for every
            // background.
            map.BackgroundsParentOffsetY.Add(map.SpritesReferences.BackgroundsPositions[i]);

            if (Singleton<Controller>.Instance.ShouldOptimizePerformance && map.SpritesReferences.LayersToDropForOptimization[i])
            {
                continue;
            }

            //getbacground sprite and other parameters from map sprite data container
            float backgroundWidth = MapHelpers.PixelValueToSceneValue(map.SpritesReferences.BackgroundsWidths[i]);
            // The scale list may be shorter than the background list; a missing entry means scale
            // 1.
            float backgroundScaleFactor = map.SpritesReferences.BackgroundsScaleFactor.Count > i ? map.SpritesReferences.BackgroundsScaleFactor[i] : 1;
            float backgroundStartOffsetX = MapHelpers.PixelValueToSceneValue(map.SpritesReferences.BackgroundsStartOffset[i]);

            //separate background a bit from camera to 'fake' movement
            if (map.SpritesReferences.IsBackgroundSeparatedFromCamera[i])
            {
                // Multiplying the speed by ten cuts each copy's contribution in the loop condition
                // by ten, so such a layer needs ten times as many copies.
                backgroundSpeedValue *= 10;
            }

            //create sprites and add them under parent
            int iterator = 0;
            // The do-while always builds at least one copy. With a width of 15.36 units at speed
            // 1, the condition is iterator < 220, so 220 copies are built; at speed 0.5 it is 110.
            // A separated layer at speed 1 would need 2200, so the cap stops it at 1501. A speed
            // of 0 makes the factor infinite, giving one copy.
            do
            {
                SpriteRenderer background = new GameObject("Background " + i.ToString()).AddComponent<SpriteRenderer>();
                background.transform.SetParent(backgroundParent);
                // Copies are spaced 0.01 units less than their width so neighbours overlap.
                // Sorting order equals the layer index, so later layers draw over earlier ones.
                background.transform.localPosition = new Vector3(backgroundStartOffsetX + (iterator++) * (backgroundWidth - 0.01f), 0, 0);
                background.transform.localScale = new Vector3(backgroundScaleFactor, backgroundScaleFactor, 1);
                background.sortingOrder = i;
                background.gameObject.layer = 10;
                background.sprite = map.SpritesReferences.Backgrounds[i];

                //break infinity loop at 1500 created objects and send error assert
                //we dont want anyone to create 1500 layered backgrounds ;)
                if (iterator > 1500)
                {
                    // Passing false reports the message. The break then ends only this layer, and
                    // the remaining layers are still built.
                    Helpers.AssertError(false, "MapBuilder::AddBackgrounds - more than a 1500 objects are already created for single layer of background, next wont be created!");
                    break;
                }

                //add another background until the layer, scaled by its parallax speed factor,
                //covers the whole x-axis wrap length (220)
            } while ((1f / backgroundSpeedValue) * iterator * backgroundWidth / 15.36f < 220f);
        }

        return map;
    }

    /// <summary>
    /// Makes at most one weighted random pick per flat tile and places it beside the road. Nothing
    /// is placed in performance mode or when the element list is empty.
    /// </summary>
    static Map AddRandomElements(Map map, int currentTile, float currentHeight)
    {
        if (Singleton<Controller>.Instance.ShouldOptimizePerformance)
            return map;

        if (map.SpritesReferences.RandomLeftSideOfRoadElements.Count > 0)
        {
            float elementProbability = UnityEngine.Random.Range(0.0f, 1.0f);
            for (int i = 0; i < map.SpritesReferences.RandomLeftSideOfRoadElements.Count; i++)
            {
                elementProbability -= map.SpritesReferences.RandomLeftSideOfRoadElementsProbability[i];
                // The roll in [0, 1] has each probability subtracted in order, and the first index
                // that brings it to zero or below wins. With probabilities 0.1 and 0.2 and a roll
                // of 0.25, the value goes to 0.15 and then -0.05, so the second element wins. If
                // the probabilities sum below 1, rolls above the sum place nothing.
                if (elementProbability <= 0)
                {
                    // Named "secondPlane" plus the 1-based list index.
                    SpriteRenderer element= AddRandomElement(map, currentTile, "secondPlane" + (i + 1).ToString());
                    element.sprite = map.SpritesReferences.RandomLeftSideOfRoadElements[i];
                    // Registered by tile so AddGate can later remove it through
                    // RemoveRandomElement.
                    map.AddRandomSecondPlaneElements(currentTile, element.gameObject);
                    // Uses the road tile's x and base y, raised by 2 − 0.7 = 1.3 scene units.
                    element.transform.localPosition = new Vector3(MapHelpers.PixelValueToSceneValue(map.SpritesReferences.RoadElementWidth * currentTile),
                                                                        MapHelpers.PixelCoordToSceneCoord(-currentHeight) - 9.983999f + 2 - 0.7f,
                                                                        0.00f);
                    break;
                }
            }
        }

        return map;
    }

    /// <summary>
    /// Creates a renderer with no sprite under RoadParent, on layer 10 at sorting order 21 like the
    /// road foreground. The caller sets the sprite and position.
    /// </summary>
    static SpriteRenderer AddRandomElement(Map map, int currentTile, string name)
    {
        //create tile gameobject
        SpriteRenderer objectSpriteRenderer = new GameObject(name).AddComponent<SpriteRenderer>();
        objectSpriteRenderer.transform.SetParent(map.RoadParent.transform);
        objectSpriteRenderer.sortingOrder = 21;
        objectSpriteRenderer.gameObject.layer = 10;
        return objectSpriteRenderer;
    }
}

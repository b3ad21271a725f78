using System.Collections;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using FenvaLin.ResourcesManagement;
using UnityEngine;
using Xunit;

namespace Selrolor.Tests
{
    public class RaceTests
    {
        // Every etape of the content names a map that Resources holds, in the TMX form MapBuilder and SaveHelper
        // read: a road row of known road types, a gate row as long, mountain stages with a climb and a summit gate.
        [Fact]
        public void EveryEtapeHasItsMapWithRoadAndGates()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Selrolor.sln"))) root = Path.GetDirectoryName(root);
            string sheet = Encoding.Unicode.GetString(File.ReadAllBytes(Path.Combine(root, "data/files/fenvalin2016_static_etapes.json"))).TrimStart('\uFEFF');

            foreach (JsonElement etape in JsonDocument.Parse(sheet).RootElement.EnumerateArray())
            {
                TextAsset map = UnityEngine.Resources.Load("Data/Maps/" + etape.GetProperty("map").GetString()) as TextAsset;
                Assert.NotNull(map);

                XElement layer = XDocument.Parse(map.text).Root.Element("layer");
                int width = int.Parse(layer.Attribute("width").Value);
                string[] rows = layer.Element("data").Value.Split('\n', StringSplitOptions.RemoveEmptyEntries);
                string[] road = rows[0].TrimEnd(',').Split(',');
                string[] gates = rows[1].TrimEnd(',').Split(',');

                Assert.Equal(width, road.Length);
                Assert.Equal(width, gates.Length);
                Assert.All(road, tile => Assert.Contains(tile, MapRoadType_TMXMapping.tmxValues));
                if ((EtapeTerrainType)int.Parse(etape.GetProperty("terrain").GetString()) == EtapeTerrainType.MOUNTAINOUS)
                {
                    Assert.Contains(road, tile => MapRoadType_TMXMapping.GetMapRoadType(tile) == MapRoadType.HARD_ASC);
                    Assert.Contains(gates, gate => int.Parse(gate) >= 33 && int.Parse(gate) <= 37);
                }
            }
        }

        // The environment bundle's prefab database gives the map builder a fresh copy of a named prefab (the map's
        // sprites) until the stage is left and the prefab dropped.
        [Fact]
        public void PrefabDatabaseSpawnsNamedPrefabsUntilRemoved()
        {
            Engine.Reset();
            GameObject prefab = Engine.NewPrefab("MapSpritesReferences_CountrysideUnitedKingdom", typeof(MapSpritesReferences));
            PrefabDatabase database = new GameObject("PrefabDatabase").AddComponent<PrefabDatabase>();
            database.Prefabs.Add(prefab);

            MapSpritesReferences first = database.Spawn<MapSpritesReferences>("MapSpritesReferences_CountrysideUnitedKingdom");
            MapSpritesReferences second = database.Spawn<MapSpritesReferences>("MapSpritesReferences_CountrysideUnitedKingdom");
            Assert.True(first != null && second != null && first != second);

            database.RemovePrefab("MapSpritesReferences_CountrysideUnitedKingdom");
            Assert.True(database.Spawn<MapSpritesReferences>("MapSpritesReferences_CountrysideUnitedKingdom") == null);
        }

        // A data-driven tutorial (the one-on-one the race and its results follow) goes step by step, says which
        // screen its step waits for, ends after its last step, and keeps its step through a save.
        [Fact]
        public void TutorialDataStepsThroughItsStepsAndKeepsItsProgress()
        {
            TutorialStaticData staticData = new TutorialStaticData();
            staticData.Steps.Add(new TutorialStepStaticData { TutorialType = TutorialType.ONE_ON_ONE, StepNumber = 0, ScreenToTriggerOn = "gameplay" });
            staticData.Steps.Add(new TutorialStepStaticData { TutorialType = TutorialType.ONE_ON_ONE, StepNumber = 1, ScreenToTriggerOn = "one_on_one_results" });
            int progressed = 0;
            TutorialData tutorial = new TutorialData(() => progressed++, staticData);

            Assert.False(tutorial.IsNeededNowForScreen("one_on_one_results"));
            tutorial.NextStep();
            Assert.True(tutorial.IsNeededNowForScreen("one_on_one_results"));
            Assert.False(tutorial.IsFinished());

            TutorialData loaded = new TutorialData(null, staticData);
            loaded.LoadFromJSON(tutorial.SaveToJSON());
            Assert.Equal(1, loaded.CurrentStep);

            tutorial.NextStep();
            Assert.True(tutorial.IsFinished());
            Assert.Equal(2, progressed);
        }
    }
}

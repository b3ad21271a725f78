using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using FenvaLin.FileManagement;
using FenvaLin.Loaders.Behaviours;
using FenvaLin.ResourcesManagement;
using FenvaLin.ResourcesManagement.Loading;
using Selrolor.Tests.Sdk;
using UnityEngine;
using Xunit;
using static TeamScene;

namespace Selrolor.Tests
{
    // The start scene's FilesLoading against the server stand-in and data/: the start files sheet, then the
    // spreadsheets, AI networks and asset bundles it lists, kept in the FileManager's cache.
    [Collection("Sdk")]
    public class StartFilesTests
    {
        const string TeamsSheet = "fenvalin2016_static_teams";
        readonly SdkFixture sdk;

        public StartFilesTests(SdkFixture sdk)
        {
            this.sdk = sdk;
            Engine.Reset();
            sdk.Configure();
            Engine.SetRoot(Path.Combine(Path.GetTempPath(), "start-files-tests", Guid.NewGuid().ToString("N")));
            FileManager.Instance.ReloadFilesHistory();
        }

        // As the start scene wires it: the start files sheet hands its lists to the other three downloaders.
        internal static bool RunFilesLoading()
        {
            var go = new GameObject("FilesLoading");
            var startFiles = go.AddComponent<BelviniaStartFilesSheetDownloader>();
            var sheets = go.AddComponent<BelviniaSheetDownloader>();
            var encog = go.AddComponent<BelviniaEncogDownloader>();
            var bundles = go.AddComponent<BelviniaBundleDownloader>();
            startFiles.SetFilesToDownload(new List<string> { "fenvalin2017_static_start_files" });
            Set(startFiles, "StaticDataDownloader", sheets);
            Set(startFiles, "EncogDataDownloader", encog);
            Set(startFiles, "AssetBundleDownloader", bundles);
            var group = go.AddComponent<BelviniaFileGroupDownloader>();
            Set(group, "downloaders", new List<BelviniaFileDownloader> { startFiles, sheets, encog, bundles });
            var loading = go.AddComponent<FilesLoading>();
            loading.groupDownloader = group;

            bool? succeeded = null;
            loading.StartCoroutine(loading.LoadingProcess(l => succeeded = true, (l, ex) => succeeded = false));
            Assert.True(Engine.RunUntil(() => succeeded != null, 5000), "files loading did not end");
            UnityEngine.Object.Destroy(go);
            return succeeded.Value;
        }

        static void WriteCachedFile(string name, string text)
        {
            File.WriteAllBytes(Path.Combine(Application.temporaryCachePath, name), Encoding.Unicode.GetBytes(text));
        }

        [Fact]
        public void StartFilesAreDownloadedThenReadFromTheCache()
        {
            Assert.True(RunFilesLoading());

            Assert.Equal(10, DownloadedSpreadsheetData.LoadSpreadsheet(TeamsSheet).Count);
            Assert.NotNull(DownloadedEncogData.LoadNeuralNetwork("fenvalin2016_static_cyclist_strategy_escape"));
            Assert.True(AssetBundleManager.Instance.IsManifestLoaded);
            Assert.True(FileManager.Instance.FileExists("menu-scene"));

            // the second start finds every file up to date: the (changed) cached copy is what is read
            WriteCachedFile(TeamsSheet, "[{\"id\": \"7\", \"name\": \"Cached team\"}]");
            Assert.True(RunFilesLoading());

            var teams = DownloadedSpreadsheetData.LoadSpreadsheet(TeamsSheet);
            Assert.Equal("Cached team", ((Dictionary<string, object>)teams.Single())["name"]);
        }

        [Fact]
        public void CorruptedCachedSheetFailsTheLoadingUntilTheCacheIsCleared()
        {
            Assert.True(RunFilesLoading());
            WriteCachedFile(TeamsSheet, "{ not a sheet");

            Assert.False(RunFilesLoading());

            // the loader's watchdog restarts with the cached sheets deleted; the next start downloads them again
            Helpers.RestartLoadingWithClearedCachedFiles();
            Assert.False(FileManager.Instance.FileExists(TeamsSheet));
            Engine.Frame();
            Assert.True(RunFilesLoading());
            Assert.Equal(10, DownloadedSpreadsheetData.LoadSpreadsheet(TeamsSheet).Count);
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace FenvaLin.ResourcesManagement.Loading
{
    /// <summary>
    /// Keeps the asset bundles loaded from the downloaded files and the dependencies listed
    /// in the platform manifest (a text manifest: "Name:" and "Dependency_N:" entries).
    /// </summary>
    public class AssetBundleManager : Singleton<AssetBundleManager>
    {
        private Dictionary<string, AssetBundle> loadedAssetBundles = new Dictionary<string, AssetBundle>();
        private Dictionary<string, List<string>> manifestDependencies;
        private string sourceAssetBundleURL;

        public bool IsManifestLoaded
        {
            get
            {
                return manifestDependencies != null;
            }
        }

        public void SetSourceAssetBundleURL(string url)
        {
            sourceAssetBundleURL = url;
        }

        public AssetBundleLoadManifestOperation LoadAssetBundleManifest()
        {
            string manifestPath = sourceAssetBundleURL + Utility.GetPlatformName();
            if (IsManifestLoaded || !File.Exists(manifestPath))
            {
                return null;
            }

            LoadAssetBundle(Utility.GetPlatformName(), File.ReadAllBytes(manifestPath), true);
            return new AssetBundleLoadManifestOperation();
        }

        public void LoadAssetBundle(string assetBundleName, byte[] content, bool isLoadingAssetBundleManifest)
        {
            if (isLoadingAssetBundleManifest)
            {
                manifestDependencies = ReadManifest(System.Text.Encoding.UTF8.GetString(content));
            }
            else
            {
                AssetBundle assetBundle = AssetBundle.LoadFromMemory(content);
                if (assetBundle != null)
                {
                    loadedAssetBundles[assetBundleName] = assetBundle;
                }
            }
        }

        public bool IsAssetBundleLoaded(string assetBundleName)
        {
            return loadedAssetBundles.ContainsKey(assetBundleName);
        }

        public void UnloadAssetBundle(string assetBundleName, bool unloadAllLoadedObjects)
        {
            AssetBundle assetBundle;
            if (assetBundleName != null && loadedAssetBundles.TryGetValue(assetBundleName, out assetBundle))
            {
                assetBundle.Unload(unloadAllLoadedObjects);
                loadedAssetBundles.Remove(assetBundleName);
            }
        }

        public void GetAssetBundleDependencies(string assetBundleName, ref List<string> dependencies)
        {
            List<string> bundleDependencies;
            if (IsManifestLoaded && manifestDependencies.TryGetValue(assetBundleName, out bundleDependencies))
            {
                dependencies.AddRange(bundleDependencies);
            }
        }

        public List<string> GetAllAssetBundles()
        {
            return IsManifestLoaded ? new List<string>(manifestDependencies.Keys) : new List<string>();
        }

        // The bundles are built without variants.
        public string RemapVariantName(string assetBundleName)
        {
            return assetBundleName;
        }

        public AssetBundleLoadAssetOperation LoadAssetAsync(string assetBundleName, string assetName, Type type)
        {
            AssetBundle assetBundle;
            if (!loadedAssetBundles.TryGetValue(assetBundleName, out assetBundle))
            {
                Debug.LogError("[AssetBundleManager] Asset bundle not loaded: " + assetBundleName);
                return null;
            }

            return new AssetBundleLoadAssetOperation(assetBundle.LoadAsset(assetName, type));
        }

        private static Dictionary<string, List<string>> ReadManifest(string manifest)
        {
            var dependencies = new Dictionary<string, List<string>>();
            List<string> current = null;
            foreach (string line in manifest.Split('\n'))
            {
                string entry = line.Trim();
                if (entry.StartsWith("Name:"))
                {
                    current = new List<string>();
                    dependencies[entry.Substring(5).Trim()] = current;
                }
                else if (entry.StartsWith("Dependency_") && current != null)
                {
                    current.Add(entry.Substring(entry.IndexOf(':') + 1).Trim());
                }
            }
            return dependencies;
        }
    }

    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current
        {
            get
            {
                return null;
            }
        }

        public bool MoveNext()
        {
            return !IsDone();
        }

        public void Reset()
        {
        }

        public abstract bool IsDone();
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        public override bool IsDone()
        {
            return AssetBundleManager.Instance.IsManifestLoaded;
        }
    }

    public class AssetBundleLoadAssetOperation : AssetBundleLoadOperation
    {
        private UnityEngine.Object asset;

        public AssetBundleLoadAssetOperation(UnityEngine.Object asset)
        {
            this.asset = asset;
        }

        public override bool IsDone()
        {
            return true;
        }

        public T GetAsset<T>() where T : UnityEngine.Object
        {
            return asset as T;
        }
    }

    public static class Utility
    {
        public static string GetPlatformName()
        {
            return "Android";
        }

        public static bool IsPlatformManifestLoaded()
        {
            return AssetBundleManager.Instance.IsManifestLoaded;
        }
    }
}

using System.Collections.Generic;
using UnityEngine;

namespace FenvaLin.ResourcesManagement
{
    // The prefabs an environment bundle brings (its "PrefabDatabase" object, put in the scene when the bundle is
    // loaded): spawned by name, and dropped when the stage is left.
    public class PrefabDatabase : Singleton<PrefabDatabase>
    {
        public List<GameObject> Prefabs = new List<GameObject>();

        public T Spawn<T>(string prefabName) where T : Component
        {
            GameObject prefab = Prefabs.Find(p => p != null && p.name == prefabName);
            if (prefab == null)
            {
                Debug.LogError("PrefabDatabase::Spawn - no prefab named " + prefabName);
                return null;
            }
            return Instantiate(prefab).GetComponent<T>();
        }

        public void RemovePrefab(string prefabName)
        {
            Prefabs.RemoveAll(p => p != null && p.name == prefabName);
        }
    }
}

/*
 * Generic single instance of a MonoBehaviour type T that survives scene loads. Instance returns a
 * T found in the scene, or creates a GameObject named after the type to host one.
 */
using UnityEngine;

namespace Selrolor.Social.Clans
{
	public class MonobehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		private static T _instance;

		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = GameObject.FindObjectOfType<T>();

					if (_instance == null)
					{
						GameObject obj = new GameObject(typeof(T).ToString());
						_instance = obj.AddComponent<T>();
					}
				}
				return _instance;
			}
		}


	    void Awake()
	    {
            // When a second T wakes, it destroys its own whole GameObject at once. The first one
            // is kept across scenes; _instance is only set when Instance is first read.
            if(FindObjectsOfType<T>().Length > 1)
            {
                DestroyImmediate(transform.gameObject);
            }
            else
            {
                DontDestroyOnLoad(transform.gameObject);
            }
	    }	    
	}
}

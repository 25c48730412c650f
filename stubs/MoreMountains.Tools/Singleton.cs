// Small replacement for the MoreMountains.Tools singletons: Instance is the scene's object of the
// type, found again when the one held has been destroyed.
using UnityEngine;

namespace MoreMountains.Tools
{
    public class Singleton<T> : MonoBehaviour where T : Component
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<T>();
                }
                return _instance;
            }
        }
    }

    public class PersistentSingleton<T> : Singleton<T> where T : Component
    {
    }
}

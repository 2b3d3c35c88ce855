using UnityEngine;

/// <summary>
/// Lazily creates one shared T per closed generic type: a GameObject named after T, kept across
/// scene loads, carrying T.
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // Found first, so a call made from T's own Awake gets the one being built.
                instance = FindObjectOfType<T>();
            }
            if (instance == null)
            {
                GameObject obj = new GameObject(typeof(T).Name);
                DontDestroyOnLoad(obj);
                instance = obj.AddComponent<T>();
            }
            return instance;
        }
    }
}

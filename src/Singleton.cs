using System;

/// <summary>
/// Lazily creates one shared T per closed generic type; T needs a public parameterless constructor,
/// and nothing stops other code calling it.
/// </summary>
public abstract class Singleton<T> where T : class, new()
{
    private static volatile T instance;
    private static object syncRoot = new Object();

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // The second null check inside the lock keeps two racing threads from each
                // building an instance.
                lock (syncRoot)
                {
                    if (instance == null)
                        instance = new T();
                }
            }
            return instance;
        }
    }
}

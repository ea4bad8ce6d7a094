using UnityEngine;

/// <summary>
/// Lazy singleton base for managers. Instance finds the component in the loaded scenes, or
/// creates a persistent object holding it. Subclasses that declare their own OnDestroy hide this
/// one and call base.OnDestroy().
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    private static object _lock = new object();

    private static bool applicationIsQuitting = false;

    // Set when the instance is destroyed (scene unload, reload, quit). Until a scene brings a new
    // one, Instance answers null rather than creating a ghost object during teardown.
    private static bool instanceDestroyed = false;

    // Set when this getter made the instance (none was in a scene); such an instance is made again.
    private static bool madeOnDemand = false;

    public static T Instance
    {
        get
        {
            if (applicationIsQuitting)
            {
                Logger.Warn("[Singleton] Instance '" + typeof(T) + "' already destroyed on application quit. Returning null.");
                return null;
            }

            lock (_lock)
            {
                if (_instance == null)
                {
                    // A scene's instance destroyed while a subclass's own OnDestroy hid the one below.
                    if ((object)_instance != null && !madeOnDemand)
                    {
                        instanceDestroyed = true;
                    }
                    _instance = (T)FindObjectOfType(typeof(T));

                    if (_instance != null)
                    {
                        instanceDestroyed = false;
                        madeOnDemand = false;
                    }
                    else if (instanceDestroyed)
                    {
                        Logger.Warn("[Singleton] Instance '" + typeof(T) + "' already destroyed. Returning null.");
                        return null;
                    }
                    else
                    {
                        GameObject singleton = new GameObject();
                        _instance = singleton.AddComponent<T>();
                        madeOnDemand = true;
                        singleton.name = "(singleton) " + typeof(T).ToString();

                        DontDestroyOnLoad(singleton);

                        Logger.Info("[Singleton] An instance of " + typeof(T) + " is needed in the scene, so '" + singleton.name + "' was created with DontDestroyOnLoad.");
                    }
                }

                return _instance;
            }
        }
    }

    public void OnDestroy()
    {
        if ((object)_instance == (object)this)
        {
            _instance = null;
            instanceDestroyed = true;
        }
    }

    private void OnApplicationQuit()
    {
        applicationIsQuitting = true;
    }
}

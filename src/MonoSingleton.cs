/*
 * Gives component type T one shared instance that survives scene loads. The instance is found in
 * the scene or created on first access.
 */
using UnityEngine;

public class MonoSingleton<T> : MonoBehaviour where T:  Component 
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            return GetInstance();
        }
    }
    public static T GetInstance()
    {
        if (_instance == null)
        {
            // Searches the loaded scenes for an existing T first. Only if none exists is a new
            // GameObject named after the type created, with T added.
            _instance = (T)FindObjectOfType(typeof(T));

            if (_instance == null)
            {
                GameObject go = new GameObject(typeof(T).Name);
                _instance = go.AddComponent<T>();
            }
        }
        return _instance;
    }
    public static void DestroyInstance()
    {
        if (MonoSingleton<T>._instance != null)
        {
           Destroy(MonoSingleton<T>._instance.gameObject);
        }
        // Clearing the field makes the next access search or create again.
        MonoSingleton<T>._instance = default(T);

    }
    protected virtual void Awake()
    {
        // A second copy destroys its own GameObject, but Init still runs on it in this call.
        if (_instance != null && _instance.gameObject != gameObject)
        {
            if (Application.isPlaying)
                Destroy(gameObject);
            else
                DestroyImmediate(gameObject);
        }
        else if (_instance == null)
        {
            _instance = GetComponent<T>();
        }
        DontDestroyOnLoad(gameObject);

        Init();
    }

    protected virtual void OnDestroy()
    {

    }
    public static bool HasInstance()
    {
        return _instance != null;
    }

    protected virtual void Init()
    {

    }

}

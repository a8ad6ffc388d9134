using UnityEngine;

/// <summary>
/// One live instance of T: Instance finds it or creates it on a new GameObject; a second instance
/// destroys itself, and a destroyed one is forgotten.
/// </summary>
public class BaseGenericSingleton<T> : MonoBehaviour where T : BaseGenericSingleton<T>
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<T>();
                if (instance == null)
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
            }
            return instance;
        }
    }

    protected void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(this);
            return;
        }

        instance = (T)this;
        UniqueAwake();
    }

    protected virtual void UniqueAwake()
    {
    }
}

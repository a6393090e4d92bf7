using UnityEngine;

/// <summary>
/// One scene object of its kind; Instance is the one that woke last, or the first found in the
/// scene.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    static T instance;

    public static T Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType<T>();
            }
            return instance;
        }
    }

    protected virtual void Awake()
    {
        instance = (T)this;
    }
}

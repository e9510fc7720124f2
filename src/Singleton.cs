/*
 * Exposes the first instance of T to run Awake as Instance; later instances leave it unchanged.
 */
using UnityEngine;

public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    public static T Instance { get; private set; }
    protected virtual void Awake()
    {
        if (Instance != null)
            return;
        Instance = (T)this;
    }
}

/*
 * A MonoBehaviour base that registers one object of type T as the instance, either in its Start or
 * on the first read of Instance, which searches the scene including inactive objects. Registration
 * calls OnSingletonInitialize and then raises Initialized. A later object that tries to initialize
 * destroys itself and logs an error, and destroying the registered object clears the slot for
 * another.
 */
using System;
using UnityEngine;

/// <summary>
/// Strange Singleton as Mono but with Action on initialization (like full control on the moment of initialization)
/// </summary>
public abstract class Singleton<T> : MonoBehaviour where T : Singleton<T>
{
    private static T instance;
    private static bool exists;
    private static bool existenceChecked;

    protected abstract void OnSingletonInitialize();
    protected abstract void OnSingletonDestroy();

    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                // This lets Instance work before the found object's Start has run; it returns null
                // when no object exists.
                var any = FindAnyObjectByType<T>(FindObjectsInactive.Include);
                if (any != null)
                    any.InitializeSingleton();
            }
            return instance;
        }
    }

    public static bool Exists
    {
        get
        {
            if (exists || instance != null)
                return true;
            // The scene search runs only once, so after a negative result Exists stays false until
            // an instance registers, even if an object is added later.
            if (!existenceChecked)
            {
                exists = FindAnyObjectByType<T>(FindObjectsInactive.Include) != null;
                existenceChecked = true;
                return exists;
            }
            return false;
        }
    }

    public static bool IsSingletonInitialized { get; private set; }

    public static event System.EventHandler Initialized;

    private void Start()
    {
        InitializeSingleton();
    }

    private void OnDestroy()
    {
        // The registered instance going away lets a later object of T become the singleton.
        if (instance == this)
        {
            instance = null;
            IsSingletonInitialized = false;
        }
        // This runs for every destroyed object, including duplicates removed in
        // InitializeSingleton.
        OnSingletonDestroy();
    }

    public void InitializeSingleton()
    {
        if (IsSingletonInitialized)
        {
            if (instance != this)
            {
                Destroy(gameObject);
                Debug.LogError("Multiple instances of singleton. " + instance);
            }
        }
        else
        {
            instance = this as T;
            OnSingletonInitialize();
            IsSingletonInitialized = true;
            Initialized?.Invoke(this, EventArgs.Empty);
        }
    }
}

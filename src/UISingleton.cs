/*
 * Gives one MonoBehaviour of type T a static Instance, initialized by whichever runs first of
 * Start, the Instance getter and the UI initialization hook. The getter searches the scene,
 * inactive objects included, when nothing is registered, and InitializeSingleton destroys any
 * other object of T that initializes after the first one.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

public abstract class UISingleton<T>
    : MonoBehaviour, IInitializableUI where T : UISingleton<T>
{
    public static T Instance
    {
        get
        {
            if (instance == null)
            {
                var obj = FindAnyObjectByType<T>(FindObjectsInactive.Include);
                if (obj != null)
                {
                    obj.InitializeSingleton();
                }
            }

            return instance;
        }
    }


    public static bool Exists
    {
        get
        {
            // Only the first query searches the scene; later ones rely on that cached result or a
            // registered instance, so an object added after the check counts only once it
            // registers.
            if (!exists && instance == null && !existenceChecked)
            {
                exists = FindAnyObjectByType<T>(FindObjectsInactive.Include) != null;
                existenceChecked = true;
                return exists;
            }

            return exists || instance != null;
        }
    }

    public static bool IsSingletonInitialized { get; private set; }

    public static event EventHandler Initialized;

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
        OnSingletonDestroy();
    }

    public void InitializeSingleton()
    {
        // IsSingletonInitialized is static, so all objects of T share it.
        if (IsSingletonInitialized)
        {
            if (instance != this)
            {
                Destroy(gameObject);
                Debug.LogError("Multiple instances of singleton. " + instance);
            }

            return;
        }

        instance = this as T;

        OnSingletonInitialize();

        IsSingletonInitialized = true;
        // The event is raised only after OnSingletonInitialize has finished and the flag is set,
        // so handlers can use Instance.
        Initialized?.Invoke(this, EventArgs.Empty);
    }

    protected abstract void OnSingletonInitialize();
    protected abstract void OnSingletonDestroy();

    /// <summary>
    /// Acts only when no instance is registered, assigning this object before InitializeSingleton
    /// runs.
    /// </summary>
    void IInitializableUI.OnInitializeUI()
    {
        if (instance == null)
        {
            instance = this as T;
            InitializeSingleton();
        }
    }

    private static T instance;
    private static bool exists;
    private static bool existenceChecked;
}

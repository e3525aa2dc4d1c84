using UnityEngine;

/// <summary>
/// Base of the UI windows: opening and closing show and hide the window's GameObject, and the UI
/// initialization hands on to the window's own Initialize.
/// </summary>
public abstract class Window : MonoBehaviour, IInitializableUI
{
    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    public void OnInitializeUI()
    {
        Initialize();
    }

    protected abstract void Initialize();
}

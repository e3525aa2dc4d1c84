/*
 * Keeps a single UI root and starts its windows. Awake deactivates and destroys any later copy,
 * then closes every Window on it or below, including inactive ones. Start calls OnInitializeUI on
 * each window and then on each other IInitializableUI, and finally opens the injected GameWindow.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

public class UIInitializer : MonoBehaviour
{
    private static UIInitializer instance;

    private List<Window> windows;

    private GameWindow gameWindow;

    [Inject]
    public void Construct(GameWindow gameWindow)
    {
        this.gameWindow = gameWindow;
    }

    private void Awake()
    {
        if (instance != null)
        {
            gameObject.SetActive(false);
            Destroy(gameObject);
            return;
        }

        instance = this;

        windows = GetComponentsInChildren<Window>(true).ToList();
        windows.ForEach(x => x.Close());
    }

    void Start()
    {
        windows.ForEach(x => x.OnInitializeUI());

        var initializableUIElems = GetComponentsInChildren<IInitializableUI>(true).ToList();
        // Windows are removed from the list first so none receives OnInitializeUI twice.
        windows.ForEach(x => initializableUIElems.Remove(x));
        foreach (var initializableUI in initializableUIElems)
        {
            initializableUI.OnInitializeUI();
        }

        gameWindow.Open();
    }

    private void OnDestroy()
    {
    }
}

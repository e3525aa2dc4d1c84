/*
 * Root component holding the player and submarine models and the one-way game-finished flag.
 * Initialize replaces both models with fresh instances.
 */
using System;
using UnityEngine;
using Zenject;

public class RootModel : MonoBehaviour
{
    public PlayerModel playerModel;
    public SubmarineModel submarineModel;

    [SerializeField] private bool isGameFinished;

    public bool IsGameFinished
    {
        get => isGameFinished;
        set
        {
            // Once the flag is true, further sets are ignored, so GameFinished is not raised
            // again.
            if (!isGameFinished)
            {
                isGameFinished = value;
                GameFinished?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public event EventHandler GameFinished;

    public void Initialize()
    {
        playerModel = new PlayerModel();
        submarineModel = new SubmarineModel();
    }
}

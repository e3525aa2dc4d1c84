/*
 * Declares a contract with one parameterless OnInitializeUI method to implement.
 */
using UnityEngine;

public interface IInitializableUI
{
    void OnInitializeUI();
}

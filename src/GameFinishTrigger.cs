/*
 * Sets the shared RootModel's game-finished flag when a collider on the "Submarine" layer enters
 * this object's trigger.
 */
using UnityEngine;
using Zenject;

public class GameFinishTrigger : MonoBehaviour
{
    private RootModel rootModel;
    [Inject]
    public void Construct(RootModel rootModel)
    {
        this.rootModel = rootModel;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (LayerMask.NameToLayer("Submarine") == other.gameObject.layer)
        {
            rootModel.IsGameFinished = true;
        }
    }
}

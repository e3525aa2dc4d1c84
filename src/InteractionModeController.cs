/*
 * Switches the player between interaction modes with the interact key. Trigger enter and exit
 * track nearby InteractionSpotTag colliders and register their modes with PlayerModel. On a key
 * press, while the submarine is not destroyed, the mode of the nearest tracked spot is chosen,
 * falling back to Person when the player presses again at the spot already in use.
 * SetInteractionMode stores the mode and enables only the registered spots of that mode.
 * InitializeInteractionMode puts the player into Person mode.
 */
using System.Linq;
using UnityEngine;
using Zenject;

public class InteractionModeController : MonoBehaviour
{
    [SerializeField] private KeyCode interactKey = KeyCode.E;

    /// <summary>
    /// Maps each mode to one nearby collider; FindClosestInteractionSpot ranks these by distance.
    /// </summary>
    System.Collections.Generic.Dictionary<PlayerInteractionMode, Collider> interactionSpotToCollider = new System.Collections.Generic.Dictionary<PlayerInteractionMode, Collider>();
    /// <summary>
    /// Guards against repeated enter or exit events for the same collider, so PlayerModel's add and
    /// remove calls stay paired.
    /// </summary>
    System.Collections.Generic.HashSet<Collider> nearbyInteractionSpotColliders = new System.Collections.Generic.HashSet<Collider>();

    private PlayerModel playerModel;
    private SubmarineModel submarineModel;

    [Inject]
    public void Construct(PlayerModel playerModel, SubmarineModel submarineModel)
    {
        this.playerModel = playerModel;
        this.submarineModel = submarineModel;
    }

    private void Start()
    {

    }

    private void Update()
    {
        if (Input.GetKeyDown(interactKey) 
            && !submarineModel.IsDestroyed)
        {
            ChangeInteractionMode();
        }
    }

    public void InitializeInteractionMode()
    {
        playerModel.AddInteractionSpot(PlayerInteractionMode.Person);
        SetInteractionMode(PlayerInteractionMode.Person);
    }

    private void ChangeInteractionMode()
    {
        PlayerInteractionMode prevInteractionMode = playerModel.CurInteractionMode;
        PlayerInteractionMode closestInteractionMode = FindClosestInteractionSpot(playerModel.Position);

        // Skipping an unchanged mode avoids toggling every spot again.
        if (closestInteractionMode != prevInteractionMode)
        {
            SetInteractionMode(closestInteractionMode);
        }
    }

    private void SetInteractionMode(PlayerInteractionMode interactionMode)
    {
        playerModel.CurInteractionMode = interactionMode;

        // The separate first pass turns off every spot of another mode before any spot of the new
        // mode is turned on.
        foreach (var spot in IInteractionSpot.Collection)
        {
            if (spot.MyInteractionMode != playerModel.CurInteractionMode)
            {
                spot.Disable();
            }
        }

        foreach (var spot in IInteractionSpot.Collection)
        {
            if (spot.MyInteractionMode == playerModel.CurInteractionMode)
            {
                spot.Enable();
            }
        }
    }

    public PlayerInteractionMode FindClosestInteractionSpot(Vector3 playerPosition)
    {
        if (!HasInteractionSpots())
        {
            return PlayerInteractionMode.Person;
        }

        // The dictionary is non-empty here, so FirstOrDefault always finds an entry. For example,
        // with spots 2 m and 5 m away, the mode of the 2 m spot is picked.
        PlayerInteractionMode closestInteractionMode = interactionSpotToCollider
            .Select(kvp => new
            {
                kvp.Key,
                kvp.Value,
                distance = Vector3.Distance(playerPosition, kvp.Value.transform.position)
            })
            .OrderBy(x => x.distance) // 거리 기준 오름차순 정렬
            .FirstOrDefault()
            .Key; // 가장 가까운 Key 반환

        // Pressing again at the spot in use exits it. If the current mode and the nearest mode are
        // both X, the result is Person. If both are already Person, the result stays Person and
        // ChangeInteractionMode does nothing.
        if (closestInteractionMode == playerModel.CurInteractionMode)
        {
            if(playerModel.CurInteractionMode != PlayerInteractionMode.Person)
            {
                closestInteractionMode = PlayerInteractionMode.Person;
            }
        }

        return closestInteractionMode;
    }

    private bool HasInteractionSpots()
    {
        return interactionSpotToCollider != null && interactionSpotToCollider.Count > 0;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.TryGetComponent(out InteractionSpotTag target) && nearbyInteractionSpotColliders.Add(other))
        {
            playerModel.AddInteractionSpot(target.InteractionMode);
            // Keyed by mode, so of two nearby triggers with the same mode the later one is kept.
            interactionSpotToCollider[target.InteractionMode] = other;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.TryGetComponent(out InteractionSpotTag target) && nearbyInteractionSpotColliders.Remove(other))
        {
            playerModel.RemoveInteractionSpot(target.InteractionMode);
            interactionSpotToCollider.Remove(target.InteractionMode);
        }
    }
}

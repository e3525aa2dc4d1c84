/*
 * Serializable player state shared through injection: position, the current interaction mode and
 * the set of interaction modes whose spots are nearby. The mode and the spot set each raise their
 * own event when they change, so listeners can react without polling.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class PlayerModel
{
    [SerializeField] private PlayerInteractionMode curInteractionMode;

    public Vector3 Position { get; set; }

    public PlayerInteractionMode CurInteractionMode
    {
        get => curInteractionMode;
        // Raises InteractionModeChanged on every assignment, even when the new value equals the
        // old one.
        set
        {
            curInteractionMode = value;
            InteractionModeChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public HashSet<PlayerInteractionMode> NearbyInteractionSpots { get; private set; } = new HashSet<PlayerInteractionMode>();
    /// <summary>
    /// Switching needs at least two distinct nearby modes.
    /// </summary>
    public bool CanChangeInteractionMode => NearbyInteractionSpots.Count > 1;

    public event EventHandler NearbyInteractionSpotsChanged;
    public event EventHandler InteractionModeChanged;

    public void AddInteractionSpot(PlayerInteractionMode interactionMode)
    {
        // HashSet.Add returns false for a mode already present, so a duplicate add raises no
        // event. Remove below behaves the same way for a missing mode.
        if(NearbyInteractionSpots.Add(interactionMode))
        {
            NearbyInteractionSpotsChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public void RemoveInteractionSpot(PlayerInteractionMode interactionMode)
    {
        if(NearbyInteractionSpots.Remove(interactionMode))
        {
            NearbyInteractionSpotsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

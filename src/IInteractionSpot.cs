/*
 * Holds one static list of interaction spots. Spots add and remove themselves here, and the mode
 * controller walks the list to enable or disable each spot by its mode.
 */
using System.Collections.Generic;

public interface IInteractionSpot
{
    public static List<IInteractionSpot> Collection { get; } = new List<IInteractionSpot>();

    public static void AddInteractionSpot(IInteractionSpot spot)
    {
        Collection.Add(spot);
    }

    public static void RemoveInteractionSpot(IInteractionSpot spot)
    {
        Collection.Remove(spot);
    }

    void Enable();
    void Disable();

    PlayerInteractionMode MyInteractionMode { get; }
}

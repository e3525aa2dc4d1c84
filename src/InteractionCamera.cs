/*
 * Registers itself as an interaction spot unless it sits under a SubmarineSetuper marked as the
 * cabin; in that case it switches its GameObject off and never joins the list. Enable and Disable
 * only toggle the GameObject's active state.
 */
using Zenject;

public class InteractionCamera : UnityEngine.MonoBehaviour, IInteractionSpot
{
    private InteractionSpotTag interactionSpotTag;
    public PlayerInteractionMode MyInteractionMode => interactionSpotTag.InteractionMode;

    [Inject]
    public void Construct()
    {
        // The mode is read from an InteractionSpotTag on the same object, and MyInteractionMode
        // reads through it.
        interactionSpotTag = GetComponent<InteractionSpotTag>();

        var submarineSetuper = GetComponentInParent<SubmarineSetuper>();
        if (submarineSetuper != null)
        {
            if (submarineSetuper.IsSubmarineCabin == false)
            {
                IInteractionSpot.AddInteractionSpot(this);
            }
            else
            {
                Disable();
            }
        }
        else
        {
            IInteractionSpot.AddInteractionSpot(this);
        }
    }

    private void OnDestroy()
    {
        IInteractionSpot.RemoveInteractionSpot(this);
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }
}

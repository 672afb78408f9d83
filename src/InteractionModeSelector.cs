/*
 * Carries out the looked-at object's interaction when E is pressed, but only while interaction is
 * active and that object accepts the current mode.
 */
using UnityEngine;

public class InteractionModeSelector : MonoBehaviour
{
    public bool interactionActive;
    public InteractionMode interactionMode;

    public void doUpdate()
    {
        var lookedAt = SystemHolder.instance.playerObject.lookedAt;
        if (interactionActive && InputFixed.getKeyDown(KeyCode.E) && lookedAt != null && lookedAt.IsInteractable(interactionMode))
            lookedAt.Interact(interactionMode);
    }
}

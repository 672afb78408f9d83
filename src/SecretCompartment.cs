/*
 * An always-enabled interactable prop; interacting queues a delete action for this prop through
 * the input action manager, so opening it removes the prop.
 */
using UnityEngine;

public class SecretCompartment : PropBehaviour, IInteractable
{
    public SecretCompartment() : base(PropPrototypeId.SecretCompartment){}
    public void GetPrimaryVerb(out string text, out bool actionEnabled)
    {
        text = "Open Secret Compartment";
        actionEnabled = true;
    }

    public void Interact(InteractionMode interactionMode)
    {
        SystemHolder.instance.inputActionManager.add(new DeletePropData(){prop = new PropNetworkIdentifier(this)});
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return true;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }
}

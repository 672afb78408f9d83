/*
 * Holds a count of one item type produced by a machine and reflects that count on optional
 * indicators. Taking the items only queues a collect action through the input action manager,
 * leaving the local amount untouched here.
 */
using UnityEngine;

public class StackOutputSlotContinuous : MachinePart, IInteractable
{
    public BaseIndicator hasItemIndicator;
    public BaseContinuousIndicator itemAmountContinuousIndicator;

    public InventoryItemPrototypeId containedItem;
    public int amount;
    public int maxAmount;

    public void SetAmount(int newAmount)
    {
        // Only the upper bound is clamped. For example, with maxAmount 10, SetAmount(12) stores 10
        // and the continuous indicator gets 1.0, while SetAmount(3) gives 0.3.
        amount = Mathf.Min(newAmount, maxAmount);

        if(hasItemIndicator != null)
        {
            hasItemIndicator.SetState(amount > 0);
        }

        if (itemAmountContinuousIndicator != null)
        {
            itemAmountContinuousIndicator.SetState(amount / (float) maxAmount);
        }

    }

    public bool IsFull()
    {
        // Uses equality, which holds because SetAmount never stores more than maxAmount.
        return amount == maxAmount;
    }
    
    public void ClearToInventory()
    {
    }

    public void GetPrimaryVerb(out string text, out bool actionEnabled)
    {
        var prototype = InventoryItemPrototypes.instance[containedItem];
        text = $"Take {prototype.name} x{amount}";
        actionEnabled = true;
    }

    public void Interact(InteractionMode interactionMode)
    {
        // The request names the owning prop through its PropBehaviour so the collect can be
        // matched to it.
        SystemHolder.instance.inputActionManager.add(
                new CollectMakerOutputData()
                {
                    prop = new PropNetworkIdentifier(owner.GetComponent<PropBehaviour>())
                });
    }

    public bool IsInteractable(InteractionMode interactionMode)
    {
        return amount > 0;
    }

    public GameObject GetGameObject()
    {
        return gameObject;
    }

    public override void resetVisualization()
    {
        base.resetVisualization();
    }
}

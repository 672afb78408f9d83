using UnityEngine;

/// <summary>
/// Editor data that SystemSync copies into the prop when the scene's props move into the world.
/// </summary>
public class CollectableItemBehavior : MonoBehaviour
{
    public InventoryItemPrototypeId editorOnly_givenItem;
    public int editorOnly_amount;
}

using UnityEngine;

/// <summary>
/// Editor data that SystemSync copies into the prop when the scene's props move into the world.
/// </summary>
public class RefreshableLootBehavior : MonoBehaviour
{
    public int editorOnly_maxAmount;
    public InventoryItemPrototypeId editorOnly_itemGiven;
    public int editorOnly_amountPerPull;
}

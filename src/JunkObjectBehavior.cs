using UnityEngine;

/// <summary>
/// Editor data that SystemSync copies into the prop when the scene's props move into the world.
/// </summary>
public class JunkObjectBehavior : MonoBehaviour
{
    public InventoryItemPrototypeId editorOnly_givenItem;
    public InventoryItemPrototypeId editorOnly_neededItem;
    public int editorOnly_meshIndex;
}

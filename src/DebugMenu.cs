/*
 * Builds a hidden debug overlay once, then refreshes its text on every call. F3 shows or hides the
 * overlay. The text gives the world tick, the local player's position, and each item type the
 * inventory holds a nonzero count of. doUpdate reads SystemHolder.instance, so it must only be
 * called once that holder is set up.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;

public class DebugMenu : MonoBehaviour
{
    Label label;

    void Awake()
    {
        label = new Label() { name = "debug" };
        label.style.display = DisplayStyle.None;
        GetComponent<UIDocument>().rootVisualElement.Add(label);
    }

    public void doUpdate()
    {
        // The toggle only changes visibility. The text below is rebuilt every call, even while the
        // overlay is hidden.
        if (InputFixed.getKeyDown(KeyCode.F3))
            label.style.display = label.style.display == DisplayStyle.None ? DisplayStyle.Flex : DisplayStyle.None;

        var world = SystemHolder.instance.world;
        string text = $"tick {world.data.currentTick}\nposition {SystemHolder.instance.playerObject.transform.position}";
        // Every enum value is checked, but only item types with a nonzero count are listed, so an
        // empty inventory shows only the first two lines.
        foreach (InventoryItemPrototypeId id in Enum.GetValues(typeof(InventoryItemPrototypeId)))
        {
            if (world.data.inventory.getCount(id) != 0)
                text += $"\n{id} {world.data.inventory.getCount(id)}";
        }
        label.text = text;
    }
}

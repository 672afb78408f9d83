using System.Runtime.InteropServices;

/// <summary>
/// One union of the per-prototype data; a prop reads only the member of its own prototype.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct PropData
{
    [FieldOffset(0)] public RefreshableData refreshable;
    [FieldOffset(0)] public JunkData junk;
    [FieldOffset(0)] public TelepadData telepad;
    [FieldOffset(0)] public CollectableData collectable;
    [FieldOffset(0)] public ResearchNodeData researchNode;
    [FieldOffset(0)] public MachineMakerData machineMaker;
    [FieldOffset(0)] public ItemMakerData itemMaker;
    [FieldOffset(0)] public SlotCrafterData slotCrafter;
}

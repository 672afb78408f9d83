/// <summary>
/// Crafting timing, chosen recipe and slot count, plus one input flag and one output flag per slot
/// stored as bits, so slots must stay below 32.
/// </summary>
public struct SlotCrafterData
{
    public ulong nextMakeTick;
    public InventoryItemPrototypeId recipe;
    public int slotCount;
    uint inputBits;
    uint outputBits;

    public bool getInput(int slot) => (inputBits & (1u << slot)) != 0;
    public bool getOutput(int slot) => (outputBits & (1u << slot)) != 0;

    public void setInput(int slot, bool value)
    {
        inputBits = value ? inputBits | (1u << slot) : inputBits & ~(1u << slot);
    }

    public void setOutput(int slot, bool value)
    {
        outputBits = value ? outputBits | (1u << slot) : outputBits & ~(1u << slot);
    }
}

using System.Runtime.InteropServices;

/// <summary>
/// One player action, 12 bytes so that it travels in a packet as it is; type says which member of
/// the union holds it.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
public struct InputAction
{
    [FieldOffset(0)] public int sequenceNumber;
    [FieldOffset(4)] public InputActionType type;
    [FieldOffset(8)] public DeletePropData deleteProp;
    [FieldOffset(8)] public CollectMakerOutputData collectMakerOutput;
}

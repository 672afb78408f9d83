using System;
using System.Runtime.InteropServices;

/// <summary>
/// Fixed-capacity storage on the pinned heap, allocated once so that a T* stays valid while other
/// slots are allocated. size is the count of slots ever used.
/// </summary>
public unsafe class SlabArray<T> where T : unmanaged
{
    readonly T[] items;
    readonly T* data;
    public int size;

    public SlabArray(int capacity)
    {
        items = GC.AllocateArray<T>(capacity, pinned: true);
        data = (T*)Marshal.UnsafeAddrOfPinnedArrayElement(items, 0);
    }

    public int capacity => items.Length;

    public T* get(int i)
    {
        return data + i;
    }

    public Span<byte> usedBytes => new Span<byte>(data, size * sizeof(T));
}

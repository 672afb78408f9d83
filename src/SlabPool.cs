/*
 * Hands out slots of a fixed-capacity slab array and turns handles into pointers; each slot's
 * SlabHeader allocated flag marks it live, and freeing zeroes the slot, which clears that flag for
 * reuse.
 */
using System;

public unsafe class SlabPool<T> where T : unmanaged
{
    public SlabArray<T> slabs;

    public SlabPool(int capacity)
    {
        slabs = new SlabArray<T>(capacity);
    }

    /// <summary>
    /// Reuses the first free slot, else takes a new one; the slot is zeroed and marked allocated.
    /// </summary>
    public Handle<SlabPool<T>> allocate()
    {
        int i = 0;
        // Takes the first freed slot below size: with slots 0 and 2 live and 1 freed, i stops at 1
        // and size stays 3.
        while (i < slabs.size && ((SlabHeader*)slabs.get(i))->allocated)
            i++;

        SUtil.ReleaseAssert(i < slabs.capacity, "slab full: " + typeof(T).Name);
        if (i == slabs.size)
            slabs.size++;

        *slabs.get(i) = default;
        SlabHeader* header = (SlabHeader*)slabs.get(i);
        header->allocated = true;
        header->id = i + 1;
        return new Handle<SlabPool<T>>(i + 1);
    }

    public T* tryGet(Handle<SlabPool<T>> handle)
    {
        // Id 0 is Null, and ids past size name slots never used.
        if (handle.id <= 0 || handle.id > slabs.size)
            return null;
        T* item = slabs.get(handle.index);
        return ((SlabHeader*)item)->allocated ? item : null;
    }

    public void free(Handle<SlabPool<T>> handle)
    {
        T* item = tryGet(handle);
        if (item != null)
            *item = default;
    }
}

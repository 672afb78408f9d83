/*
 * Holds assertion helpers and raw struct byte conversion for the network code. toBytes copies an
 * unmanaged value's bytes into a new array, and fromBytes reads a value back from the start of a
 * span. The assertions throw instead of logging.
 */
using System;
using System.Runtime.InteropServices;

public static class SUtil
{
    public static void DebugAssert(bool condition, string message)
    {
        // DebugAssert checks exactly as ReleaseAssert does, in every build.
        ReleaseAssert(condition, message);
    }

    public static void ReleaseAssert(bool condition, string message)
    {
        if (!condition)
            throw new Exception("Assertion failed: " + message);
    }

    public static void ReleaseAssertEqual<T>(T a, T b)
    {
        ReleaseAssert(Equals(a, b), a + " != " + b);
    }

    public static byte[] toBytes<T>(T value) where T : unmanaged
    {
        return MemoryMarshal.AsBytes(MemoryMarshal.CreateSpan(ref value, 1)).ToArray();
    }

    public static T fromBytes<T>(ReadOnlySpan<byte> bytes) where T : unmanaged
    {
        // MemoryMarshal.Read throws when the span is shorter than T, so callers check lengths
        // first.
        return MemoryMarshal.Read<T>(bytes);
    }
}

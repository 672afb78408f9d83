/*
 * Logs the memory layout of a fixed list of structs, filtered by type names given as arguments.
 * inspect takes each type's size from Unsafe.SizeOf and each instance field's offset from emitted
 * IL, then walks the fields in offset order and reports every gap as padding.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Prints the in-memory layout of the structs that are saved or sent: size, each field's offset and
/// size, and the padding bytes.
/// </summary>
public static class InspectPaddingMain
{
    static readonly Type[] types =
    {
        typeof(PlayerData), typeof(PlayerDataList), typeof(InputAction), typeof(ClientToServerPacket),
        typeof(ServerToClientPacket), typeof(ReassemblyBuffer.ChunkHeader), typeof(WorldData), typeof(GoalData),
        typeof(Prop), typeof(PropData), typeof(Node), typeof(ConnectionPoint),
    };

    public static void inspectPaddingMain(string[] args)
    {
        foreach (var type in types)
        {
            // With no arguments every listed type is inspected; otherwise only those whose short
            // name matches an argument exactly.
            if (args.Length == 0 || args.Contains(type.Name))
                inspect(type);
        }
    }

    static void inspect(Type type)
    {
        int size = sizeOf(type);
        Debug.Log($"{type.Name}: {size} bytes");
        int end = 0;
        int padding = 0;
        var fields = type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .Select(field => (field, offset: offsetOf(type, field), size: sizeOf(field.FieldType)))
            .OrderBy(f => f.offset);
        foreach (var f in fields)
        {
            // A gap between the end so far and the next offset is padding: in SlabHeader a bool at
            // 0 (1 byte) then an int at 4 logs 3 padding bytes at 1.
            if (f.offset > end)
            {
                Debug.Log($"    {end,4} padding ({f.offset - end})");
                padding += f.offset - end;
            }
            Debug.Log($"    {f.offset,4} {f.field.Name} ({f.size})");
            // Max keeps end from moving back when union members share an offset, as InputAction's
            // two members at 8 do.
            end = Math.Max(end, f.offset + f.size);
        }
        if (size > end)
        {
            Debug.Log($"    {end,4} padding ({size - end})");
            padding += size - end;
        }
        Debug.Log($"    padding: {padding} bytes");
    }

    static int sizeOf(Type type)
    {
        // Unsafe.SizeOf has only a generic form, so it is instantiated for the runtime Type by
        // reflection.
        return (int)typeof(Unsafe).GetMethod(nameof(Unsafe.SizeOf)).MakeGenericMethod(type).Invoke(null, null);
    }

    /// <summary>
    /// The field's offset in memory, read from the address that ldflda gives; Marshal.OffsetOf
    /// would give the marshalled layout, which differs where a struct holds a bool.
    /// </summary>
    static int offsetOf(Type type, FieldInfo field)
    {
        var method = new DynamicMethod("offsetOf", typeof(int), new[] { typeof(IntPtr) }, typeof(InspectPaddingMain).Module, true);
        var il = method.GetILGenerator();
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Ldflda, field);
        // The field's address minus the struct's base address is its offset.
        il.Emit(OpCodes.Ldarg_0);
        il.Emit(OpCodes.Sub);
        il.Emit(OpCodes.Conv_I4);
        il.Emit(OpCodes.Ret);
        // Pinning keeps the buffer's address fixed while the method reads it.
        var buffer = GC.AllocateArray<byte>(sizeOf(type), pinned: true);
        return (int)method.Invoke(null, new object[] { Marshal.UnsafeAddrOfPinnedArrayElement(buffer, 0) });
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keys sampled once a fixed step: down means held at this step and not at the one before.
/// </summary>
public static class InputFixed
{
    static HashSet<KeyCode> held = new HashSet<KeyCode>();
    static HashSet<KeyCode> down = new HashSet<KeyCode>();

    public static void update()
    {
        var nowHeld = new HashSet<KeyCode>();
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            if (Input.GetKey(key))
                nowHeld.Add(key);
        }
        down = new HashSet<KeyCode>(nowHeld);
        down.ExceptWith(held);
        held = nowHeld;
    }

    public static bool getKeyDown(KeyCode key)
    {
        return down.Contains(key);
    }
}

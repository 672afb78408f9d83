// Stand-in for Unity's SceneManager, not the real UnityEngine package.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement;

public static class SceneManager
{
    static readonly Dictionary<string, Action> builders = new();
    static string pending;

    // Stand-in only: the scene file registers the code that builds each scene.
    public static void register(string name, Action build) => builders[name] = build;

    // Happens at the end of the current frame.
    public static void LoadScene(string name) => pending = name;

    internal static void loadPending()
    {
        string name = pending;
        pending = null;
        if (name != null)
            load(name);
    }

    internal static void load(string name)
    {
        foreach (var c in Object.snapshot())
            if (c is Transform t && t.parent == null)
                Object.Destroy(t.gameObject);
        if (builders.TryGetValue(name, out var build))
            build();
        else
            Debug.LogError("Scene '" + name + "' couldn't be loaded: it is not registered.");
    }
}

// Stand-in for Unity's player loop, not the real UnityEngine package.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

namespace UnityEngine;

// Runs the game as a console program: 60 frames a second, driven by lines typed on standard input.
public static class PlayerLoop
{
    static readonly ConcurrentQueue<string> lines = new();
    static volatile bool inputEnded;
    static int waitFrames;
    static bool screenPending;

    public static void run(string sceneName)
    {
        new Thread(readInput) { IsBackground = true }.Start();
        SceneManager.load(sceneName);
        var clock = Stopwatch.StartNew();
        for (long frame = 1; ; frame++)
        {
            var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
            foreach (var b in behaviours)
                if (active(b) && !b.started)
                {
                    b.started = true;
                    Object.invoke(b, "Start");
                }
            // Input comes after Start, so the first line already finds what Start builds.
            if (waitFrames > 0)
                waitFrames--;
            else
                takeLine();
            // FixedUpdate runs exactly once a frame on every behaviour, then Update, whatever
            // Time.fixedDeltaTime is, and no LateUpdate is sent; Unity steps FixedUpdate by the
            // fixed timestep, zero or more times a frame, and calls LateUpdate after Update.
            foreach (string method in new[] { "FixedUpdate", "Update" })
                foreach (var b in behaviours)
                    if (active(b) && b.started)
                        Object.invoke(b, method);
            // The screen is drawn after the frame's Update, while input arrives before it.
            if (screenPending)
                printScreen();
            Input.pressed = KeyCode.None;
            SceneManager.loadPending();
            Time.frameCount++;
            if (Application.quitRequested)
                break;
            // Frames are paced to 60 a second by the stopwatch whatever
            // Application.targetFrameRate holds, and a late frame is not waited for; Unity uses
            // that setting as its target rate.
            long wait = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0)
                Thread.Sleep((int)wait);
        }
        Application.exit();
    }

    static bool active(Component c) => c && c.gameObject.activeInHierarchy;

    static void readInput()
    {
        string line;
        while ((line = Console.In.ReadLine()) != null)
            lines.Enqueue(line);
        inputEnded = true;
    }

    static void takeLine()
    {
        bool ended = inputEnded;
        while (lines.TryDequeue(out string line))
        {
            line = line.Trim();
            if (line.Length > 0)
            {
                handle(line);
                return;
            }
        }
        if (ended)
            Application.Quit();
    }

    static void handle(string line)
    {
        int space = line.IndexOf(' ');
        string command = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? "" : line.Substring(space + 1);
        switch (command)
        {
            case "key":
                if (!Enum.TryParse(arg, true, out Input.pressed))
                    Debug.print("no key " + arg);
                break;
            case "click":
                var button = elements(false).OfType<Button>().FirstOrDefault(b => b.text == arg);
                if (button == null)
                    Debug.print("no button " + arg);
                else
                    button.send(new MouseUpEvent());
                break;
            case "type":
                space = arg.IndexOf(' ');
                string name = space < 0 ? arg : arg.Substring(0, space);
                var field = elements(true).OfType<TextField>().FirstOrDefault(f => f.name == name);
                if (field == null)
                    Debug.print("no field " + name);
                else
                    field.value = space < 0 ? "" : arg.Substring(space + 1);
                break;
            case "screen":
                screenPending = true;
                break;
            case "wait":
                int.TryParse(arg, out waitFrames);
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Debug.print("unknown command " + line);
                break;
        }
    }

    static void printScreen()
    {
        screenPending = false;
        foreach (var e in elements(false))
            if (e is TextElement || e is TextField)
                Debug.print(e is TextField f ? f.value : ((TextElement)e).text);
    }

    // Elements of every active UIDocument in tree order; hidden ones (and their subtrees)
    // are skipped unless includeHidden.
    static List<VisualElement> elements(bool includeHidden)
    {
        var found = new List<VisualElement>();
        foreach (var doc in Object.FindObjectsOfType<UIDocument>())
            collect(doc.rootVisualElement, found, includeHidden);
        return found;
    }

    static void collect(VisualElement e, List<VisualElement> found, bool includeHidden)
    {
        if (!includeHidden && e.style.display == DisplayStyle.None)
            return;
        found.Add(e);
        foreach (var child in e.children)
            collect(child, found, includeHidden);
    }
}

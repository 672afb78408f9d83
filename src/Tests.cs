/*
 * Runs the game's test mode and offers helpers for tests. testsMain finds tests by reflection,
 * runs each, counts passes and failures, and prints one FAIL line per failure plus a summary.
 * check and checkEqual throw to fail a test. newFolder, startGame, finish and runGame launch the
 * same executable as a child process in a fresh folder, feed it input, and collect its output and
 * exit code.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Debug = UnityEngine.Debug;

/// <summary>
/// The game's test mode: every public static void method named test* in a class whose name starts
/// with Tests is one test. args names the tests to run; none runs all.
/// </summary>
public static class Tests
{
    public static void testsMain(string[] args)
    {
        var tests = typeof(Tests).Assembly.GetTypes()
            .Where(type => type.Name.StartsWith("Tests"))
            .SelectMany(type => type.GetMethods(BindingFlags.Public | BindingFlags.Static))
            .Where(method => method.Name.StartsWith("test") && method.GetParameters().Length == 0)
            .Where(method => args.Length == 0 || args.Contains(method.Name));
        int passed = 0;
        int failed = 0;
        foreach (var test in tests)
        {
            try
            {
                // Reflection wraps the test's exception in a TargetInvocationException, so the
                // inner exception is what gets printed.
                test.Invoke(null, null);
                passed++;
            }
            catch (TargetInvocationException e)
            {
                failed++;
                Console.WriteLine($"FAIL {test.DeclaringType.Name}.{test.Name}: {e.InnerException}");
            }
        }
        Console.WriteLine($"{passed} passed, {failed} failed");
        // The console summary alone does not surface failures in Unity, so a failure is also
        // logged as an error.
        if (failed > 0)
            Debug.LogError("tests failed");
    }

    public static void check(bool condition, string message = "check failed")
    {
        if (!condition)
            throw new Exception(message);
    }

    public static void checkEqual<T>(T expected, T actual, string what = "")
    {
        if (!Equals(expected, actual))
            throw new Exception($"{what}: expected {expected}, got {actual}");
    }

    public static string newFolder()
    {
        // A new Guid in the name gives each call its own empty folder under the temp path.
        string folder = Path.Join(Path.GetTempPath(), "game-test-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// Starts the game as a child process in the folder, with the lines as its typed input.
    /// </summary>
    public static Process startGame(string input, string folder, params string[] args)
    {
        var start = new ProcessStartInfo(Environment.ProcessPath)
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        // When running under the dotnet host, the assembly path must be the first argument so the
        // child starts this program.
        if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet")
            start.ArgumentList.Add(typeof(Tests).Assembly.Location);
        foreach (var arg in args)
            start.ArgumentList.Add(arg);
        var process = Process.Start(start);
        process.StandardInput.Write(input);
        // Closing standard input lets the child see end of input once the lines are used up.
        process.StandardInput.Close();
        return process;
    }

    public static (string output, int exitCode) finish(Process process)
    {
        // Output is read to the end before waiting, so a full pipe cannot leave the child blocked.
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, process.ExitCode);
    }

    public static (string output, int exitCode) runGame(string input, string folder = null, params string[] args)
    {
        // A null folder means each run gets its own new temp folder.
        return finish(startGame(input, folder ?? newFolder(), args));
    }
}

using System;

/// <summary>
/// Ends the process at once. kernel32 is not on these machines, so this uses the .NET runtime's
/// own exit.
/// </summary>
public static class NativeFuncs
{
    public static IntPtr GetCurrentProcess()
    {
        return new IntPtr(-1);
    }

    public static void TerminateProcess(IntPtr process, int exitCode)
    {
        Environment.Exit(exitCode);
    }
}

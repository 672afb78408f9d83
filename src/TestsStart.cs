/*
 * Drives the game through runGame, which takes the lines typed on standard input and returns the
 * printed output with the exit code, and checks both; it also exercises Settings directly in a
 * fresh working folder. Each console run ends with a quit command, since the player loop takes one
 * non-empty line per frame.
 */
using System.IO;
using static Tests;

public static class TestsStart
{
    public static void testStartShowsMenu()
    {
        // Frame one takes "screen", so the UI text prints after that frame's Update; frame two
        // takes "quit", which ends the loop with exit code 0.
        var (output, exitCode) = runGame("screen\nquit\n");
        checkEqual(0, exitCode, "exit code");
        // Appending a newline means each label must end a printed line; "localhost" is the default
        // server address that Settings supplies.
        foreach (var text in new[] { "Restart", "Unstuck", "Save Game", "Load Game", "Begin Hosting", "Join Game", "localhost", "Quit", "Singleplayer" })
            check(output.Contains(text + "\n"), "menu shows " + text + ":\n" + output);
        // Screen output skips elements whose display is None, so these labels must be hidden
        // before any session starts.
        check(!output.Contains("End Hosting") && !output.Contains("Disconnect"), "multiplayer buttons hidden");
    }

    public static void testSettingsKeepTheirId()
    {
        // Settings uses settings.json in the current directory, so a fresh folder starts with no
        // file; finally restores the old directory even when a check fails.
        string previous = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(newFolder());
        try
        {
            var settings = new Settings();
            settings.load();
            var again = new Settings();
            again.load();
            checkEqual(settings.playerId, again.playerId, "id kept");
            checkEqual("localhost", again.lastServerAddress, "default address");

            // A file that is not JSON must not stop load; a new id is expected instead.
            File.WriteAllText("settings.json", "not json");
            var broken = new Settings();
            broken.load();
            check(broken.playerId != settings.playerId, "fresh id for a broken file");
            // With the file gone, load must make a new id and write the file back.
            File.Delete("settings.json");
            var missing = new Settings();
            missing.load();
            check(missing.playerId != broken.playerId && File.Exists("settings.json"), "fresh id for a missing file, saved");
        }
        finally
        {
            Directory.SetCurrentDirectory(previous);
        }
    }

    public static void testInspectPaddingAndBadArgs()
    {
        // Only PlayerData is requested, so the report must give its 40 bytes with no padding and
        // omit WorldData.
        var (output, exitCode) = runGame("", null, "--", "inspect_padding", "PlayerData");
        checkEqual(0, exitCode, "inspect_padding exit code");
        check(output.Contains("PlayerData: 40 bytes") && output.Contains("padding: 0 bytes") && !output.Contains("WorldData"), output);

        (output, exitCode) = runGame("", null, "--", "nonsense");
        // An unrecognized argument must end the run with exit code 1.
        checkEqual(1, exitCode, "bad args exit code");
        check(output.Contains("FATAL ERRROR"), output);
    }
}

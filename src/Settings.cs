/*
 * Keeps the player id and last server address in settings.json under the profile folder. A new
 * instance starts with a random id and localhost. load replaces each field only where the file
 * supplies it and then saves, so a first run writes the generated id to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Topten.JsonKit;

public class Settings
{
    private static string settingsFilePath => Path.Join(Constants.profileFolder, "settings.json");

    public NetUid playerId;
    public string lastServerAddress;

    public Settings()
    {
        playerId = new NetUid(Guid.NewGuid());
        lastServerAddress = "localhost";
    }

    public void load()
    {
        Dictionary<string, object> settingsDict = new Dictionary<string, object>();

        try
        {
            // A missing or unreadable file leaves the empty dictionary, so each lookup below
            // throws and the default value stays.
            settingsDict = Json.Parse<Dictionary<string, object>>(File.ReadAllText(settingsFilePath));
        }
        catch
        {
        }

        try
        {
            playerId = new NetUid((string)settingsDict["playerId"]);
        }
        catch
        {
        }

        try
        {
            lastServerAddress = ((string)settingsDict["lastServerAddress"]);
        }
        catch
        {
        }

        save();
    }

    public void save()
    {
        var settingsDict = new Dictionary<string, object>();
        settingsDict["playerId"] = playerId.ToString();
        settingsDict["lastServerAddress"] = lastServerAddress;

        Directory.CreateDirectory(Constants.profileFolder);
        File.WriteAllText(settingsFilePath, Json.Format(settingsDict));
    }
}

/*
 * Boots the program as a scene singleton and drives each simulation step. Awake loads settings,
 * runs startup checks, then reads the action after a '--' argument: the game path builds the
 * managers and world and keeps running, while the test and padding actions run and then terminate
 * the process. Public deferred methods only set flags or an address; FixedUpdate consumes them at
 * its start, so saving, loading and network switches happen between steps. It then updates input,
 * network, sync and UI in a fixed order and autosaves every three minutes into one of five
 * rotating files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class SystemHolder : MonoBehaviour
{
    /// <summary>
    /// Set once in Awake, which asserts that no other instance exists.
    /// </summary>
    public static SystemHolder instance;

    public Material[] pipeColors;
    public int colorIndex;

    public World world;
    public SystemSync syncer;

    private NetworkManager networkManager;

#nullable disable
    public InputActionManager inputActionManager;
    [HideInInspector] public GameObject freeListObject;
    [HideInInspector] public GameObject liveListObject;
    [HideInInspector] public FirstPersonController playerObject;
    [HideInInspector] public InteractionModeSelector interactionModeSelector;
    [HideInInspector] public GameHud hud;
    [NonSerialized] public DebugMenu debugMenu;
    [HideInInspector] public MusicManager musicManager;
    [HideInInspector] public SoundEffectManager soundEffectManager;
#nullable enable

    static object mutex = new object();
    static bool hasShownError = false;

    public Settings settings;

    /// <summary>
    /// Registered for the threaded log event, so it can run on any thread; the lock lets only one
    /// caller log and terminate. Exceptions, errors and asserts end the process with exit code 1;
    /// other log types return.
    /// </summary>
    static void logMessageReceivedThreadedCallback(string logEntry, string stackTrace, LogType logType)
    {
        if (logType != LogType.Exception && logType != LogType.Error && logType != LogType.Assert)
            return;

        lock(mutex)
        {
            Debug.Log("FATAL ERRROR");
            Debug.Log(logEntry + "\n" + stackTrace);
            Console.Out.Flush();
            Console.Error.Flush();
            NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 1);
        }
    }

    // called first
    void Awake()
    {
        SUtil.DebugAssert(instance == null, "");
        instance = this;
        hasShownError = false;

        // Registered before settings and init so that a failure in them also terminates the
        // process.
        Application.logMessageReceivedThreaded += logMessageReceivedThreadedCallback;

        Debug.Log("SYSTEM HOLDER AWAKE");

        settings = new Settings();
        settings.load();

        doAsserts();
        SystemInit.init();

        // Everything after '--' is parsed: the next argument is the action and the rest are extra
        // arguments. For 'game -- run_tests a b' the '--' is at index 1, so the action is
        // run_tests and TakeLast(5 - 1 - 2) gives [a, b]. Without '--' the game runs.
        string action = "run_game";
        string[] extraArgs = new string[0];
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--")
            {
                action = args[i + 1];
                extraArgs = args.TakeLast(args.Length - i - 2).ToArray();
                break;
            }
        }

        // Only run_game returns and keeps the application alive; the other actions fall through to
        // a terminate with exit code 0.
        if (action == "run_game")
        {
            initGame();
            return;
        }
        else if (action == "run_tests")
        {
            Tests.testsMain(extraArgs);
        }
        else if (action == "inspect_padding")
        {
            InspectPaddingMain.inspectPaddingMain(extraArgs);
        }
        else
        {
            // Unity logs the exception, which the log callback turns into a terminate with exit
            // code 1.
            throw new Exception("bad args");
        }

        Debug.Log("EXIT SUCCESS");
        NativeFuncs.TerminateProcess(NativeFuncs.GetCurrentProcess(), 0);
    }

    void initGame()
    {
        Application.targetFrameRate = 60;

        Debug.Log("player id: " + settings.playerId);

        freeListObject = new GameObject();
        freeListObject.name = "FreeList";

        liveListObject = new GameObject();
        liveListObject.name = "LiveList";

        // The scene must contain each of these components; a missing one fails its assertion at
        // startup.
        playerObject = FindObjectOfType<FirstPersonController>();
        SUtil.ReleaseAssert(playerObject != null, "");

        interactionModeSelector = FindObjectOfType<InteractionModeSelector>();
        SUtil.ReleaseAssert(interactionModeSelector != null, "");

        hud = FindObjectOfType<GameHud>();
        SUtil.ReleaseAssert(hud != null, "");

        debugMenu = FindObjectOfType<DebugMenu>();
        SUtil.ReleaseAssert(debugMenu != null, "");

        musicManager = new MusicManager();
        musicManager.setState(MusicState.PlayFirstTrack);
        soundEffectManager = new SoundEffectManager();
        world = new World();

        inputActionManager = new InputActionManager();

        networkManager = new SingleplayerNetworkManager();

        syncer = new SystemSync(world);
        // Copies editor-placed props into the world and destroys their scene objects, so from here
        // on props exist only as world data plus synced objects.
        syncer.movePropsFromSceneToSystem(world);

        // On application exit the current network manager, whichever mode it is in, is disposed.
        Application.exitCancellationToken.Register(() =>
        {
            if (networkManager != null)
            {
                networkManager.Dispose();
            }
        });

        autosaveStopwatch.Start();
    }

    void FixedUpdate()
    {
        // Queued requests run in this order, so if both are queued a save completes before a load
        // in the same step, and a connect runs after any mode switch.
        if (saveGameQueued)
        {
            SaveGame();
            saveGameQueued = false;
        }

        if (loadGameQueued)
        {
            LoadGame();
            loadGameQueued = false;
        }

        if (hostGameQueued)
        {
            StartHosting();
            hostGameQueued = false;
        }

        if (goSingleplayerQueued)
        {
            GoSingleplayer();
            goSingleplayerQueued = false;
        }

        // A null or empty address means no connect is queued; it is cleared after use.
        if (!string.IsNullOrEmpty(connectGameAddressQueued))
        {
            ConnectToAddress(connectGameAddressQueued);
            connectGameAddressQueued = null;
        }

        InputFixed.update();

        networkManager.update(world, inputActionManager);

        debugMenu.doUpdate();
        syncer.sync();
        playerObject.updateRaycast();
        interactionModeSelector.doUpdate();
        hud.doUpdate();
        musicManager.doUpdate();

        soundEffectManager.doUpdate();

        // Every 180000 ms of stopwatch time a copy goes to autosave{slot}.bin; the slot cycles 0
        // to 4, so the sixth autosave overwrites autosave0.bin.
        if (autosaveStopwatch.ElapsedMilliseconds - lastAutosaveTimeMs > autosaveIntervalMs)
        {
            string path = Path.Join(saveGameFolder, $"autosave{autosaveSlot}.bin");
            Debug.Log("Autosaving to " + path);

            Directory.CreateDirectory(saveGameFolder);
            File.WriteAllBytes(path, world.save());
            
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
            autosaveSlot = (autosaveSlot + 1) % autosavesMaxSaves;
        }
    }

    unsafe void doAsserts()
    {
        // The fixed step must be 1/60 s: 1/fixedDeltaTime has to be within 0.001 of 60.
        SUtil.ReleaseAssert(MathF.Abs(60f - 1.0f / Time.fixedDeltaTime) < 0.001f, "");
        // Struct sizes are pinned at 40 and 256 bytes, so a layout change fails at startup instead
        // of later.
        SUtil.ReleaseAssertEqual(sizeof(PlayerData), 40);
        SUtil.ReleaseAssertEqual(sizeof(ClientToServerPacket), 256);
        SUtil.ReleaseAssert(64 > Config.PIPE_PLUS_JUNK.MAX_CHAINED_CONNECTIONS, "");
    }

    string connectGameAddressQueued;

    /// <summary>
    /// Stores the address only; the connect happens at the start of the next FixedUpdate.
    /// </summary>
    public void ConnectToAddressDeferred(string addr)
    {
        connectGameAddressQueued = addr;
    }

    void ConnectToAddress(string addr)
    {
        settings.lastServerAddress = addr;
        settings.save();

        // The flag is set before the switch, and the previous manager is disposed before the
        // client is created.
        world.resetSyncerOnNextLoad = true;
        networkManager.Dispose();
        networkManager = new Client(addr);
    }

    bool goSingleplayerQueued;

    public void GoSingleplayerDeferred()
    {
        goSingleplayerQueued = true;
    }

    void GoSingleplayer()
    {
        networkManager.Dispose();
        networkManager = new SingleplayerNetworkManager();
    }

    bool hostGameQueued;

    public void StartHostingDeferred()
    {
        hostGameQueued = true;
    }

    void StartHosting()
    {
        networkManager.Dispose();
        networkManager = new Server();
    }

    bool loadGameQueued;

    public void LoadGameDeferred()
    {
        loadGameQueued = true;
    }

    Stopwatch autosaveStopwatch = new Stopwatch();

    const long autosaveIntervalMs = 3 * 60 * 1000;
    const int autosavesMaxSaves = 5;

    static string saveGameFolder => Path.Join(Constants.profileFolder, "Saves");

    void LoadGame()
    {
        // Picks the most recently written file in the Saves folder, whether save.bin or an
        // autosave; a missing or empty folder throws inside the try and leaves filePath null.
        string? filePath = null;
        try
        {
            filePath = new DirectoryInfo(saveGameFolder)
                .GetFiles()
                .OrderByDescending(info => info.LastWriteTime)
                .First()
                .FullName;
        }
        catch (Exception)
        {
        }

        if (filePath is not null)
        {
            Debug.Log("Loading save file " + filePath);
            var data = File.ReadAllBytes(filePath);

            world.resetSyncerOnNextLoad = true;
            world.load(data);

            bool foundMyPlayer = false;
            
            unsafe
            {
                // Looks for the slot whose id matches this install's player id; if none matches,
                // slot 0 is used when its id is not empty, otherwise the player stays where it is.
                for (int i = 0; i < Config.GAMEPLAY.MAX_PLAYERS; i++)
                {
                    PlayerData player = world.data.players.get(i);
                    if (player.id == settings.playerId)
                    {
                        playerObject.teleport(player.position, player.rotation);
                        foundMyPlayer = true;
                        break;
                    }
                }

                if (!foundMyPlayer)
                {
                    // set to player 0
                    PlayerData player = world.data.players.get(0);
                    if (player.id != NetUid.Empty)
                    {
                        playerObject.teleport(player.position, player.rotation);    
                    }
                }
            }
            
            // Restarts the autosave interval so the next autosave comes a full three minutes after
            // the load.
            lastAutosaveTimeMs = autosaveStopwatch.ElapsedMilliseconds;
        }
        else
        {
            Debug.Log("Cannot load save file, no saves available");
        }
    }

    long lastAutosaveTimeMs;
    int autosaveSlot;

    bool saveGameQueued;

    public void SaveGameDeferred()
    {
        saveGameQueued = true;
    }

    void SaveGame()
    {
        Debug.Log("Saving to save file");

        Directory.CreateDirectory(saveGameFolder);

        // Manual saves always go to save.bin, overwriting the previous one.
        string saveGameFile = Path.Join(saveGameFolder, "save.bin");
        File.WriteAllBytes(saveGameFile, world.save());
    }

    public bool IsSinglePlayer()
    {
        // Each mode check tests the type of the static instance's current network manager.
        return instance.networkManager is SingleplayerNetworkManager;
    }

    public bool IsHostingMP()
    {
        return instance.networkManager is Server;
    }

    public bool IsClientInMP()
    {
        return instance.networkManager is Client;
    }
}

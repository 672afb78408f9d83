/*
 * Tests the scene side of the game. setupHolder prepares the SystemHolder pieces that syncers,
 * sound and music read. PropSyncer mirrors world props by distance as pooled game objects. The
 * sound and music managers are checked for reuse and scheduling, StackOutputSlotContinuous is
 * checked on a real Consolidator prefab, and scripted game runs check menus, interaction and
 * taking Consolidator output through the printed screens.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using static Tests;
using static TestsRules;
using Object = UnityEngine.Object;

public static unsafe class TestsScene
{
    /// <summary>
    /// In test mode SystemHolder.Awake does not start the game; these are the parts of its start
    /// that the scene side reads.
    /// </summary>
    public static void setupHolder()
    {
        var holder = SystemHolder.instance;
        // Reassigned on every call to the scene's FirstPersonController, while the ??= lines keep
        // the objects and manager made by an earlier call.
        holder.playerObject = Object.FindObjectOfType<FirstPersonController>();
        holder.liveListObject ??= new GameObject("LiveList");
        holder.freeListObject ??= new GameObject("FreeList");
        holder.inputActionManager ??= new InputActionManager();
    }

    public static void testMenuInteractRestartQuit()
    {
        // Escape closes the menu, E opens the compartment, and Escape reopens the menu for
        // Unstuck; Restart and Quit follow, with a screen after each step.
        var (output, exitCode) = runGame("wait 2\nkey Escape\nwait 2\nscreen\nkey E\nwait 3\nscreen\nkey Escape\nwait 2\nscreen\n"
            + "click Unstuck\nkey F3\nwait 2\nscreen\nclick Restart\nwait 3\nscreen\nclick Quit\nwait 10\nscreen\n");
        checkEqual(0, exitCode, "exit code");
        // The HUD comes first on a screen: part k ends with screen k's verb and holds the rest of screen k - 1.
        var parts = output.Split("Life support seconds remaining: ");
        // Five screens give six parts, so a sixth screen would mean the game kept running after
        // Quit.
        checkEqual(6, parts.Length, "screens, none after Quit:\n" + output);
        Func<int, bool> verbShown = k => parts[k].EndsWith("Open Secret Compartment\n");
        check(verbShown(0) && !parts[1].Contains("Restart\n"), "menu closed, compartment ahead:\n" + output);
        check(!verbShown(1), "opened:\n" + output);
        check(parts[3].Contains("Restart\n") && parts[4].Contains("position (0.00, 1.00, -20.00)"), "menu open again, unstuck:\n" + output);
        check(verbShown(4), "restart builds the compartment again:\n" + output);
        check(output.Contains("play Sound/Music/ambiance") && output.Contains("play Sound/Music/MyVeryOwnDeadShip"), "music plays");
        // parts[1] begins right after the split label, so it starts with the seconds value,
        // followed by the substrate lines of that HUD.
        check(System.Text.RegularExpressions.Regex.IsMatch(parts[1], @"^\d+\nSubstrates available: 0\nNext substrate completion: 0\.\d\d\nSeconds until next substrate: \d+\n"), "goal figures:\n" + parts[1]);
    }

    public static void testPropSyncer()
    {
        setupHolder();
        var world = new World();
        var syncer = new PropSyncer(world);
        var player = SystemHolder.instance.playerObject.transform.position;
        // Near is 80 ahead and far is 95 ahead; the full sync mirrors only near.
        Prop* near = addProp(world, PropPrototypeId.Consolidator, player + new Vector3(0, 0, 80));
        Prop* far = addProp(world, PropPrototypeId.Consolidator, player + new Vector3(0, 0, 95));
        syncer.sync(true);
        var mirror = syncer.tryGet(near->getHandleToSelf());
        check(mirror != null && near->position == mirror.transform.position && mirror.gameObject.activeInHierarchy, "near prop mirrored");
        check(syncer.tryGet(far->getHandleToSelf()) == null, "far prop not mirrored");
        checkEqual(3, mirror.myNodeBodies.Length, "node bodies");
        // The point body is found through node 2's first connection point and must be the one held
        // by the mirror's third node body.
        check(syncer.tryGet(world.get(near->getNode(2))->getConnectionPoint(0)) == mirror.myNodeBodies[2].myConnectionPointBodies[0], "connection point bodies");

        // Moving near past 100 sends its object, inactive, to the free list; bringing far to 50
        // then takes that same object back from the pool.
        near->position = player + new Vector3(0, 0, 101);
        syncer.sync(false);
        check(!mirror.gameObject.activeSelf && mirror.transform.parent == SystemHolder.instance.freeListObject.transform, "past 100 back to the pool");
        far->position = player + new Vector3(0, 0, 50);
        syncer.sync(false);
        check(syncer.tryGet(far->getHandleToSelf()) == mirror && mirror.gameObject.activeSelf, "pooled object reused");

        var manager = new InputActionManager();
        // The identifier is built from the mirror itself, and after the delete is applied the next
        // sync drops the mirror.
        manager.add(new DeletePropData() { prop = new PropNetworkIdentifier(mirror) });
        InputActionManager.apply(world, manager.myInputActions);
        syncer.sync(false);
        checkEqual(0, syncer.liveObjects.Count, "deleted prop removed");
    }

    public static void testSoundEffectManagerReusesFinishedSource()
    {
        setupHolder();
        var manager = new SoundEffectManager();
        // The AudioSources present beforehand are subtracted, so the one made by playOnce can be
        // picked out.
        var before = Object.FindObjectsOfType<AudioSource>();
        manager.playOnce("Ping");
        var source = Object.FindObjectsOfType<AudioSource>().Except(before).Single();
        manager.doUpdate();
        check(!source.gameObject.activeSelf, "finished source parked");
        // A positioned sound reuses the parked source with spatialBlend 1, and no second
        // AudioSource appears.
        manager.playOnce("Back", new Vector3(1, 2, 3));
        check(source.gameObject.activeSelf && source.spatialBlend == 1 && Object.FindObjectsOfType<AudioSource>().Except(before).Count() == 1, "reused");
    }

    public static void testMusicManagerSchedulesAfterFirstTrack()
    {
        setupHolder();
        var output = new StringWriter();
        var console = Console.Out;
        // Console output is captured to count play lines, and it is restored in finally so later
        // tests print normally.
        Console.SetOut(output);
        try
        {
            var music = new MusicManager();
            music.setState(MusicState.PlayFirstTrack);
            // A second setState before any update must not start the track again; after doUpdate,
            // the same state plays it once more.
            music.setState(MusicState.PlayFirstTrack);
            checkEqual(1, output.ToString().Split("play Sound/Music/MyVeryOwnDeadShip").Length - 1, "first track once");
            music.doUpdate();
            music.setState(MusicState.PlayFirstTrack);
            checkEqual(2, output.ToString().Split("play Sound/Music/MyVeryOwnDeadShip").Length - 1, "moved on to scheduled play");
        }
        finally
        {
            Console.SetOut(console);
        }
    }

    public static void testStackOutputSlotContinuous()
    {
        setupHolder();
        var consolidator = Object.Instantiate(PropPrototypes.instance[PropPrototypeId.Consolidator].prefab);
        consolidator.gameObject.SetActive(true);
        var slot = consolidator.GetComponentsInChildren<StackOutputSlotContinuous>().Single();
        // Base indicators are attached and assigned so their state can be read.
        slot.hasItemIndicator = slot.gameObject.AddComponent<BaseIndicator>();
        slot.itemAmountContinuousIndicator = slot.gameObject.AddComponent<BaseContinuousIndicator>();
        // 1000 clamps to 300, a full slot with continuous state 1; later, 30 gives 30 / 300 = 0.1.
        slot.SetAmount(1000);
        check(slot.amount == 300 && slot.IsFull() && slot.hasItemIndicator.state && slot.itemAmountContinuousIndicator.state == 1, "clamped");
        slot.SetAmount(0);
        check(!slot.hasItemIndicator.state && !slot.IsInteractable(InteractionMode.Normal), "empty");
        slot.SetAmount(30);
        check(slot.IsInteractable(InteractionMode.Normal) && slot.itemAmountContinuousIndicator.state == 0.1f, "amount");
    }

    /// <summary>
    /// Unstuck leaves the player facing the Consolidator, whose first tick made one Obtainium.
    /// </summary>
    public static void testTakeConsolidatorOutput()
    {
        // The menu stays open through wait 600 before Unstuck. Two screens then show the take verb
        // before and after E, and the screen after F3 shows one Obtainium held.
        var (output, exitCode) = runGame("wait 5\nkey Escape\nwait 600\nkey Escape\nwait 3\nclick Unstuck\nkey Escape\nwait 3\nscreen\n"
            + "key E\nwait 3\nkey F3\nwait 3\nscreen\n");
        checkEqual(0, exitCode, "exit code");
        var parts = output.Split("Life support seconds remaining: ");
        check(parts.Length == 3 && parts[0].EndsWith("Take Obtainium x1\n") && parts[1].EndsWith("Take Obtainium x0\n") && parts[2].EndsWith("\nObtainium 1\n"), "taken:\n" + output);
    }
}

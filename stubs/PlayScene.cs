// Stand-in for the Unity project's PlayScene (scenes are not written), and the program's Main.
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

/// <summary>
/// Main registers build under the name PlayScene and passes that name to PlayerLoop.run. build
/// creates the player, UI objects that carry a UIDocument, a respawn point, a decoration, and
/// several props, each named after its prototype id and some given editor data components.
/// </summary>
public static class PlayScene
{
    public static void Main()
    {
        SceneManager.register("PlayScene", build);
        PlayerLoop.run("PlayScene");
    }

    /// <summary>
    /// What the code finds in the scene; SystemHolder comes last so that its Awake finds the rest.
    /// </summary>
    static void build()
    {
        var player = new GameObject("Player");
        player.transform.position = new Vector3(0, 1, 0);
        player.AddComponent<FirstPersonController>();
        new GameObject("InteractionModeSelector").AddComponent<InteractionModeSelector>();
        withDocument("GameHud").AddComponent<GameHud>();
        withDocument("DebugMenu").AddComponent<DebugMenu>();
        withDocument("MainMenu").AddComponent<MainMenu>();

        var respawn = new GameObject("RespawnTransform");
        respawn.transform.position = new Vector3(0, 1, -20);
        respawn.AddComponent<RespawnTransform>();

        var decoration = new GameObject("Decoration");
        decoration.AddComponent<MeshFilter>();
        decoration.AddComponent<RandomMeshOnStart>().meshOptions = new[] { new Mesh(), new Mesh() };

        new GameObject("SecretCompartment").AddComponent<SecretCompartment>().transform.position = new Vector3(0, 1, 2);
        var toolRack = prop(PropPrototypeId.ToolRack, new Vector3(10, 1, 0)).AddComponent<RefreshableLootBehavior>();
        toolRack.editorOnly_maxAmount = 3;
        toolRack.editorOnly_itemGiven = InventoryItemPrototypeId.DisintegratorCharge;
        toolRack.editorOnly_amountPerPull = 1;
        prop(PropPrototypeId.SourceSingle, new Vector3(-10, 1, 0)).AddComponent<SourceSingleBehaviour>().editorOnly_fluidType = FluidPrototypeId.Spark;
        prop(PropPrototypeId.EndGoalSink, new Vector3(-10, 1, 5)).AddComponent<EndGoalSinkBehaviour>().editorOnly_startingInput = FluidPrototypeId.Spark;
        prop(PropPrototypeId.LifeSupport, new Vector3(0, 1, 30));
        prop(PropPrototypeId.SubstrateMaker, new Vector3(5, 1, 30));
        // 3 units ahead of the respawn point, which Unstuck leaves facing +z.
        prop(PropPrototypeId.Consolidator, new Vector3(0, 1, -17));

        new GameObject("SystemHolder").AddComponent<SystemHolder>();
    }

    static GameObject withDocument(string name)
    {
        var gameObject = new GameObject(name);
        gameObject.AddComponent<UIDocument>();
        return gameObject;
    }

    static GameObject prop(PropPrototypeId id, Vector3 position)
    {
        var gameObject = new GameObject(id.ToString());
        gameObject.transform.position = position;
        gameObject.AddComponent<PropBehaviour>().PropPrototypeId = id;
        return gameObject;
    }
}

/*
 * Builds the pause menu at startup and keeps it in step with the session mode. Start creates one
 * container of buttons and a text field. Each button hands its request to a deferred method on
 * SystemHolder.instance instead of acting at once. Every frame, Update queries the named controls
 * to show only those that fit the current mode and rewrites the status label. Escape opens or
 * closes the menu, and SetMenuState switches cursor and player-control state together with the
 * container's visibility.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

public class MainMenu : MonoBehaviour
{
    VisualElement uiRoot;
    public StyleSheet styleSheet;
    bool menuOpen = false;
    VisualElement container;

    // Start is called before the first frame update
    void Start()
    {
        uiRoot = GetComponent<UIDocument>().rootVisualElement;

        uiRoot.styleSheets.Add(styleSheet);
        container = new VisualElement();
        uiRoot.Add(container);

        container.AddToClassList("main_menu_container");

        // Buttons given a name here are looked up by that name in Update to toggle their
        // visibility, so the two spellings must match. Unnamed buttons such as Save and Quit stay
        // visible in every mode.
        var restart = new Button { name="restart" };
        restart.text = "Restart";
        restart.RegisterCallback<MouseUpEvent>((evt) => {
            SceneManager.LoadScene("PlayScene");
        });
        container.Add(restart);

        var unstuck = new Button { text = "Unstuck"};
        unstuck.RegisterCallback<MouseUpEvent>((evt) => {
            // Teleports the player to the first RespawnTransform found in the scene, using both
            // its position and its rotation.
            var respawn = FindFirstObjectByType<RespawnTransform>().transform;
            SystemHolder.instance.playerObject.teleport(respawn.position, respawn.eulerAngles);
        });
        container.Add(unstuck);

        var save = new Button();
        save.text = "Save Game";
        save.RegisterCallback<MouseUpEvent>((evt) => {
            SystemHolder.instance.SaveGameDeferred();
        });
        container.Add(save);


        var load = new Button() { name = "load" };
        load.text = "Load Game";
        load.RegisterCallback<MouseUpEvent>((evt) => {
            SystemHolder.instance.LoadGameDeferred();
        });
        container.Add(load);

        var host = new Button() { name = "host" };
        host.text = "Begin Hosting";
        host.RegisterCallback<MouseUpEvent>((evt) => {
            SystemHolder.instance.StartHostingDeferred();
        });
        container.Add(host);

        var stophosting = new Button() { name = "stophosting" };
        stophosting.text = "End Hosting";
        stophosting.RegisterCallback<MouseUpEvent>((evt) => {
            SystemHolder.instance.GoSingleplayerDeferred();
        });
        container.Add(stophosting);

        // The field starts with the address saved in settings, and Join passes whatever text it
        // holds when clicked.
        var ip = new TextField() { name = "ip" };
        ip.value = SystemHolder.instance.settings.lastServerAddress;
        var join = new Button() { name = "join" };
        join.text = "Join Game";
        join.RegisterCallback<MouseUpEvent>((evt) =>
        {
            SystemHolder.instance.ConnectToAddressDeferred(ip.value);
        });

        var disconnect = new Button() { name = "disconnect" };
        disconnect.text = "Disconnect";
        disconnect.RegisterCallback<MouseUpEvent>((evt) =>
        {
            SystemHolder.instance.GoSingleplayerDeferred();
        });

        container.Add(join);
        container.Add(disconnect);
        container.Add(ip);

        var quit = new Button();
        quit.text = "Quit";
        quit.RegisterCallback<MouseUpEvent>((evt) => {
            Application.Quit();
        });
        container.Add(quit);

        var statusLabel = new Label() { name="status" };
        statusLabel.text = "status";
        container.Add(statusLabel);
        statusLabel.AddToClassList("hudtext-large");

        // The menu starts open, so the cursor is free and player controls are disabled until
        // Escape closes it.
        SetMenuState(true);
    }

    // Update is called once per frame
    void Update()
    {
        bool isSinglePlayer = SystemHolder.instance.IsSinglePlayer();
        bool isHostingMP = SystemHolder.instance.IsHostingMP();
        bool isConnectedToMP = SystemHolder.instance.IsClientInMP();
        container.Q<Button>("join").style.display = isSinglePlayer ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<Button>("host").style.display = isSinglePlayer ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<Button>("disconnect").style.display = isConnectedToMP ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<Button>("stophosting").style.display = isHostingMP ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<TextField>("ip").style.display = isSinglePlayer ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<Button>("load").style.display = (isSinglePlayer || isHostingMP) ? DisplayStyle.Flex : DisplayStyle.None;
        container.Q<Button>("restart").style.display = (isSinglePlayer) ? DisplayStyle.Flex : DisplayStyle.None;
        var statusLabel = container.Q<Label>("status");
        var ip = container.Q<TextField>("ip");
        // These checks are not exclusive, so when more than one mode reports true, the last
        // matching branch sets the label.
        if (isSinglePlayer)
        {
            statusLabel.text = "Singleplayer";
        }
        if (isHostingMP)
        {
            statusLabel.text = "Hosting multiplayer server";
        }
        if (isConnectedToMP)
        {
            // The address shown is read from the text field's current value, not from the
            // connection itself.
            statusLabel.text = "Connected to server at " + ip.value;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SetMenuState(!menuOpen);
        }
    }

    /// <summary>
    /// Keeps menu visibility, cursor lock, cursor visibility and the three control flags
    /// consistent. Each call searches the scene for the FirstPersonController and
    /// InteractionModeSelector.
    /// </summary>
    void SetMenuState(bool state)
    {
        menuOpen = state;
        container.style.display = menuOpen ? DisplayStyle.Flex: DisplayStyle.None;            
        Cursor.lockState = (menuOpen) ? CursorLockMode.None: CursorLockMode.Locked;
        Cursor.visible = menuOpen;
        Object.FindFirstObjectByType<FirstPersonController>().mouselookActive = !menuOpen;
        Object.FindFirstObjectByType<FirstPersonController>().movementActive = !menuOpen;
        Object.FindFirstObjectByType<InteractionModeSelector>().interactionActive = !menuOpen;
    }
}

/*
 * Adds two labels to the UI document when the object wakes. On each update it fills the first with
 * the primary verb of whatever the player is looking at, and the second with four goal figures
 * from PropLogic. The verb label is hidden whenever it has no text. Both labels are rebuilt on
 * every call from SystemHolder.instance.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class GameHud : MonoBehaviour
{
    Label verbLabel;
    Label goalsLabel;

    void Awake()
    {
        var root = GetComponent<UIDocument>().rootVisualElement;
        verbLabel = new Label() { name = "verb" };
        goalsLabel = new Label() { name = "goals" };
        root.Add(verbLabel);
        root.Add(goalsLabel);
    }

    public void doUpdate()
    {
        var lookedAt = SystemHolder.instance.playerObject.lookedAt;
        string verb = "";
        if (lookedAt != null)
            lookedAt.GetPrimaryVerb(out verb, out bool actionEnabled);
        verbLabel.text = verb;
        // An empty verb hides the label, so no empty box shows on screen.
        verbLabel.style.display = verb == "" ? DisplayStyle.None : DisplayStyle.Flex;

        var world = SystemHolder.instance.world;
        goalsLabel.text = $"Life support seconds remaining: {PropLogic.calculateLifeSupportSecondsRemaining(world):F0}\n"
            + $"Substrates available: {PropLogic.getAvailableSubstrates(world)}\n"
            + $"Next substrate completion: {PropLogic.GetNextSubstrateCompletion(world):F2}\n"
            + $"Seconds until next substrate: {PropLogic.GetSecondsUntilNextSubstrate(world):F0}";
    }
}

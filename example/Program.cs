using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;

// Does Unity's part for the game: loads "Main_Menu", clicks Play, and in "village" turns the player
// to the wood and presses E, printing what the scripts did.
public static class Program
{
    /// <summary>
    /// Prefixing every line lets the example's output be told apart from the scripts' own Debug.Log
    /// lines.
    /// </summary>
    static void Say(string line) => Console.WriteLine("[Example] " + line);

    static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindObjectOfType<T>();

    public static void Main()
    {
        Scenes.Register();
        SceneManager.LoadScene("Main_Menu");
        Host.Frame();
        Say($"Scene loaded: {SceneManager.GetActiveScene().name}");

        Button play = Find<UIDocument>().rootVisualElement.Q<Button>("PlayButton");
        // A Button's click fires on a pointer-up that follows a pointer-down of the same button,
        // so both events are sent.
        play.SendEvent(new PointerDownEvent { button = 0 });
        play.SendEvent(new PointerUpEvent { button = 0 });
        Host.Frame();
        Say($"Play clicked; scene loaded: {SceneManager.GetActiveScene().name}");
        Host.Frames(5);
        QuestPanelUI panel = Find<QuestPanelUI>();
        Say($"Quest panel: {panel.questNameText.text} -- {panel.objectiveLabelText.text} {panel.objectiveProgressText.text}");

        // Turn right 90 degrees and look down at the wood lying on the ground.
        Host.SetAxis("Mouse X", 9f);
        Host.SetAxis("Mouse Y", -3.4f);
        Host.Frames(5);
        // Axes keep their value until set again, so both are zeroed or the camera would keep
        // turning on every later frame.
        Host.SetAxis("Mouse X", 0f);
        Host.SetAxis("Mouse Y", 0f);
        Host.Frame();
        Transform cam = Find<FirstPersonController>().playerCamera;
        Say($"Looking along {cam.forward}; indicator shown: {Find<IndicatorController>().indicatorVisual.activeSelf}");

        Host.Tap(KeyCode.E);
        Host.Frame();
        Slot slot = Find<InventoryManager>().GetBackendSlot(0);
        // An empty slot has no item, so the name prints blank rather than failing.
        Say($"Pressed E; inventory slot 0 holds {slot.Amount} {slot.Item?.itemName}");
        IndicatorController indicator = Find<IndicatorController>();
        Say($"Pick-up popup ({(indicator.pickupFeedbackVisual.activeSelf ? "shown" : "hidden")}): {indicator.pickupFeedbackText.text}");
        Say($"Quest panel: {panel.objectiveLabelText.text} {panel.objectiveProgressText.text} -- {panel.completionText.text}");

        Host.Seconds(2.5f);
        Say($"After {indicator.pickupFeedbackDuration}s the popup is {(indicator.pickupFeedbackVisual.activeSelf ? "shown" : "hidden")}");
    }
}

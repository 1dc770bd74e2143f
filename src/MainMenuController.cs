/*
 * Drives a UI Toolkit main menu. On enable it finds four named buttons in the UIDocument, gives
 * each a three-image normal/hover/pressed look, and wires their clicks to loading a scene,
 * quitting or log messages. Each button keeps its own hover and pressed flags inside SetupButton's
 * callbacks, and those two flags together pick which texture is shown.
 */
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.SceneManagement;

public class MainMenuController : MonoBehaviour
{
    [Header("Play Button Images")]
    public Texture2D playNormal;
    public Texture2D playHover;
    public Texture2D playPressed;

    [Header("Codex Button Images")]
    public Texture2D codexNormal;
    public Texture2D codexHover;
    public Texture2D codexPressed;

    [Header("Options Button Images")]
    public Texture2D optionsNormal;
    public Texture2D optionsHover;
    public Texture2D optionsPressed;

    [Header("Exit Button Images")]
    public Texture2D exitNormal;
    public Texture2D exitHover;
    public Texture2D exitPressed;

    void OnEnable()
    {
        // Needs a UIDocument on the same GameObject. The element names queried below must match
        // the UXML, since a missing name leaves that button null and SetupButton then fails on it.
        VisualElement root = GetComponent<UIDocument>().rootVisualElement;

        Button playButton = root.Q<Button>("PlayButton");
        Button codexButton = root.Q<Button>("CodexButton");
        Button optionsButton = root.Q<Button>("OptionsButton");
        Button exitButton = root.Q<Button>("ExitButton");

        SetupButton(playButton, playNormal, playHover, playPressed);
        SetupButton(codexButton, codexNormal, codexHover, codexPressed);
        SetupButton(optionsButton, optionsNormal, optionsHover, optionsPressed);
        SetupButton(exitButton, exitNormal, exitHover, exitPressed);

        playButton.clicked += PlayGame;
        codexButton.clicked += OpenCodex;
        optionsButton.clicked += OpenOptions;
        exitButton.clicked += ExitGame;
    }

    /// <summary>
    /// isPressed and isHover are locals captured by the four callbacks, so every call gets its own
    /// pair and buttons never share state. Pressed wins over hover: entering or leaving while
    /// pressed keeps the pressed image, and on release isHover picks hover or normal.
    /// </summary>
    private void SetupButton(Button button, Texture2D normal, Texture2D hover, Texture2D pressed)
    {
        bool isPressed = false;
        bool isHover = false;

        button.style.backgroundImage = new StyleBackground(normal);

        button.RegisterCallback<MouseEnterEvent>(_ =>
        {
            isHover = true;
            if (!isPressed)
                button.style.backgroundImage = new StyleBackground(hover);
        });

        button.RegisterCallback<MouseLeaveEvent>(_ =>
        {
            isHover = false;
            if (!isPressed)
                button.style.backgroundImage = new StyleBackground(normal);
        });

        // Registered in the trickle-down phase, so the image changes before the button's own click
        // handling, which still sees the event; only the left button (0) changes state.
        button.RegisterCallback<PointerDownEvent>(evt =>
        {
            if (evt.button != 0)
                return;
            isPressed = true;
            button.style.backgroundImage = new StyleBackground(pressed);
        }, TrickleDown.TrickleDown);

        button.RegisterCallback<PointerUpEvent>(evt =>
        {
            if (evt.button != 0)
                return;
            isPressed = false;
            if (isHover)
                button.style.backgroundImage = new StyleBackground(hover);
            else
                button.style.backgroundImage = new StyleBackground(normal);
        }, TrickleDown.TrickleDown);
    }

    void PlayGame()
    {
        // The scene name must be in the build's scene list for LoadScene to find it.
        SceneManager.LoadScene("village");
    }

    void OpenCodex()
    {
        Debug.Log("Open Codex");
    }

    void OpenOptions()
    {
        Debug.Log("Open Options");
    }

    void ExitGame()
    {
        Application.Quit();
        Debug.Log("Exit clicked");
    }
}

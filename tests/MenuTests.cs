/*
 * Tests the menu scripts. It covers the UI Toolkit main menu's play-button images and buttons, and
 * the Escape pause menu with its time scale and cursor changes. It also covers small buttons that
 * load a scene, show or hide an image, unlock the cursor and quit. Scene changes are checked after
 * a frame, while quitting is read from Host.HasQuit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UIElements;
using Xunit;
using static Scenes;

public class MenuTests : WorldTest
{
    static string Active => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Click sends a left-button down then up on the button.
    /// </summary>
    static void Click(Button b)
    {
        b.SendEvent(new PointerDownEvent { button = 0 });
        b.SendEvent(new PointerUpEvent { button = 0 });
    }

    [Fact]
    public void MainMenu()
    {
        Scenes.Register();
        Host.RegisterScene("village", () => { });
        SceneManager.LoadScene("Main_Menu");
        Host.Frame();
        var menu = Object.FindObjectOfType<MainMenuController>();
        VisualElement root = menu.GetComponent<UIDocument>().rootVisualElement;
        Button play = root.Q<Button>("PlayButton");
        // Reads the texture currently set as the play button's background.
        Texture2D Image() => play.style.backgroundImage.texture;

        Assert.Same(menu.playNormal, Image());
        play.SendEvent(new MouseEnterEvent());
        Assert.Same(menu.playHover, Image());
        // A right-button press leaves the hover image in place.
        play.SendEvent(new PointerDownEvent { button = 1 });
        Assert.Same(menu.playHover, Image()); // Check: right button
        play.SendEvent(new PointerDownEvent { button = 0 });
        Assert.Same(menu.playPressed, Image());
        play.SendEvent(new MouseLeaveEvent());
        play.SendEvent(new MouseEnterEvent());
        Assert.Same(menu.playPressed, Image()); // hover changes keep the pressed image
        // Releasing the left button while hovered returns to the hover image, and leaving returns
        // to the normal one.
        play.SendEvent(new PointerUpEvent { button = 0 });
        Assert.Same(menu.playHover, Image());
        play.SendEvent(new MouseLeaveEvent());
        Assert.Same(menu.playNormal, Image());

        Click(root.Q<Button>("CodexButton"));
        Click(root.Q<Button>("OptionsButton"));
        Assert.Contains("Open Codex", Logs);
        Assert.Contains("Open Options", Logs);
        Assert.False(Host.HasQuit);
        Click(root.Q<Button>("ExitButton"));
        Assert.True(Host.HasQuit);
        Host.Frame();
        Assert.Equal("village", Active);
    }

    [Fact]
    public void PauseMenu()
    {
        Host.RegisterScene("Main_Menu", () => { });
        GameObject panel = Build("PausePanel", null);
        PauseMenu pause = Build("Pause", g => g.AddComponent<PauseMenu>().pauseMenuUI = panel).GetComponent<PauseMenu>();
        Host.Frame();
        Assert.False(panel.activeSelf);

        // The first Escape pauses: it shows the panel, freezes time and frees the cursor. The
        // second undoes all three and locks the cursor.
        Host.Tap(KeyCode.Escape);
        Assert.True(panel.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);

        Host.Tap(KeyCode.Escape);
        Assert.False(panel.activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);

        // Pausing again first shows that LoadMainMenu sets timeScale back to 1.
        Host.Tap(KeyCode.Escape);
        pause.LoadMainMenu();
        Assert.Equal(1f, Time.timeScale);
        pause.QuitGame();
        Assert.True(Host.HasQuit);
        // The scene switch only shows after a frame.
        Host.Frame();
        Assert.Equal("Main_Menu", Active);
    }

    [Fact]
    public void MenuButtons()
    {
        Host.RegisterScene("Credits", () => { });
        // The cursor and time scale are set to the paused state before the menu is built, so one
        // frame later the unlock and the time reset can be seen.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        Time.timeScale = 0f;
        GameObject image = Build("Image", null);
        GameObject menu = Build("Menu", g =>
        {
            g.AddComponent<LoadNextScene>().nextSceneName = "";
            g.AddComponent<ShowImageButton>().targetImage = image;
            g.AddComponent<UnlockCursorOnScene>();
        });
        Assert.False(image.activeSelf);
        Host.Frame();
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.Equal(1f, Time.timeScale);

        var show = menu.GetComponent<ShowImageButton>();
        show.ShowImage();
        Assert.True(image.activeSelf);
        show.ToggleImage();
        Assert.False(image.activeSelf);
        show.ToggleImage();
        Assert.True(image.activeSelf);
        show.HideImage();
        Assert.False(image.activeSelf);
        show.ShowImage();
        // Disabling and re-enabling the menu hides the image again.
        menu.SetActive(false);
        menu.SetActive(true);
        Assert.False(image.activeSelf);

        var load = menu.GetComponent<LoadNextScene>();
        // An empty scene name logs an error, and the active scene stays the default Untitled one.
        load.LoadScene();
        Host.Frame();
        Assert.Contains("Next scene name is empty!", Logs);
        Assert.Equal("Untitled", Active);
        load.nextSceneName = "Credits";
        load.LoadScene();
        // LoadScene followed by QuitGame in the same step records the quit, and the load still
        // takes effect after the frame.
        load.QuitGame();
        Assert.True(Host.HasQuit);
        Host.Frame();
        Assert.Equal("Credits", Active);

        // Host.Reset starts a clean world for the QuitGameButton check.
        Host.Reset();
        Build("Quit", g => g.AddComponent<QuitGameButton>()).GetComponent<QuitGameButton>().QuitGame();
        Assert.True(Host.HasQuit);
    }
}

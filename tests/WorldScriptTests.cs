/*
 * Exercises the world's interaction, UI, text and camera scripts, one per test, by building their
 * objects in code, stepping frames or seconds and asserting on transforms, UI text, sounds and
 * logs. Body and Zone supply tagged CharacterController bodies and sized trigger boxes, and the
 * tag decides which bodies the scripts react to. Each test relies only on the fresh world and
 * empty log list that the WorldTest base sets up, so nothing carries over from one test to the
 * next.
 */
using TMPro;
using UnityEngine;
using Xunit;
using static Scenes;

public class WorldScriptTests : WorldTest
{
    /// <summary>
    /// Defaults to the Player tag; pass another tag for a body the scripts must ignore.
    /// </summary>
    static GameObject Body(string name, Vector3 position, string tag = "Player") => Build(name, g =>
    {
        g.tag = tag;
        g.transform.position = position;
        g.AddComponent<CharacterController>();
    });

    /// <summary>
    /// The collider is sized before T is added, and wire is optional; when given, it sets T's
    /// fields before the first frame.
    /// </summary>
    static GameObject Zone<T>(string name, Vector3 position, Vector3 size, System.Action<T> wire = null) where T : MonoBehaviour =>
        Build(name, g =>
        {
            g.transform.position = position;
            BoxCollider box = g.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            T t = g.AddComponent<T>();
            wire?.Invoke(t);
        });

    /// <summary>
    /// Returns null while nothing has played, which lets the door test tell whether a sound
    /// started.
    /// </summary>
    static AudioSource OneShot() => Object.FindObjectOfType<AudioSource>();

    [Fact]
    public void Door()
    {
        // Ten units from the door is outside interaction range, so the prompt stays hidden.
        GameObject player = Body("Player", new Vector3(0f, 1f, -10f));
        // Each clip is 1 s long; the test checks only which clip plays.
        var open = new AudioClip { name = "Open", length = 1f };
        var close = new AudioClip { name = "Close", length = 1f };
        DoorInteract door = Build("Door", g =>
        {
            g.transform.position = new Vector3(0f, 1f, 0f);
            DoorInteract d = g.AddComponent<DoorInteract>();
            d.interactPrompt = Child(g, "Prompt");
            d.openSound = open;
            d.closeSound = close;
        }).GetComponent<DoorInteract>();
        Host.Frame();
        Assert.False(door.interactPrompt.activeSelf);

        // Check: E while far does nothing.
        Host.Tap(KeyCode.E);
        // A full second passes to confirm that the far press produced no sound and no turn.
        Host.Seconds(1f);
        Assert.Null(OneShot());
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, door.transform.rotation), 2);

        // Two units away is within range, so the prompt shows.
        player.transform.position = new Vector3(0f, 1f, -2f);
        Host.Frame();
        Assert.True(door.interactPrompt.activeSelf);
        Host.Tap(KeyCode.E);
        // The open clip plays on a one-shot source placed at the door's position.
        AudioSource sound = OneShot();
        Assert.Equal("One shot audio", sound.name);
        Assert.Same(open, sound.clip);
        Assert.True(sound.isPlaying);
        Assert.Equal(door.transform.position, sound.transform.position);
        Host.Frame();
        // After a single frame the door has turned only partway, so the opening is animated; 3 s
        // later it rests at 90 degrees.
        float partway = door.transform.eulerAngles.y;
        Assert.InRange(partway, 1f, 89f);
        Host.Seconds(3f);
        Assert.Equal(90f, door.transform.eulerAngles.y, 1);

        // A second E while the door is open plays the close clip and turns it back to the identity
        // rotation.
        Host.Tap(KeyCode.E);
        Assert.Same(close, OneShot().clip);
        Host.Seconds(3f);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, door.transform.rotation), 1);

        // Walking away hides the prompt again.
        player.transform.position = new Vector3(0f, 1f, -10f);
        Host.Frame();
        Assert.False(door.interactPrompt.activeSelf);
    }

    [Fact]
    public void Ladder()
    {
        // The game's player standing inside the ladder's zone, facing through it.
        Ground();
        Build("ActionManager", g => g.AddComponent<ActionManager>());
        // The box spans x and z from -2 to 2 and y from 0 to 10.
        Zone<LadderZone>("Ladder", new Vector3(0f, 5f, 0f), new Vector3(4f, 10f, 4f));
        Transform player = Player(new Vector3(0f, 1f, -2f)).transform;
        // An untagged body inside the zone, used to show that only the player climbs.
        GameObject crate = Body("Crate", new Vector3(1.5f, 1f, 0f), "Untagged");
        Host.Frame();

        // Check: input in the dead zone moves nothing up.
        Host.SetAxis("Vertical", 0.05f);
        Host.Frames(10);
        Assert.Equal(1f, player.position.y, 4);

        Host.SetAxis("Vertical", 1f);
        // Ten frames at full input raise the player by 0.6 to 1.6, which makes each frame 0.02 s.
        Host.Frames(10);
        Assert.Equal(1.6f, player.position.y, 3); // climbSpeed 3 for 0.2 s
        Assert.Equal(1f, crate.transform.position.y, 4); // Check: untagged
        // Five frames down at the same speed remove 0.3, leaving 1.3.
        Host.SetAxis("Vertical", -1f);
        Host.Frames(5);
        Assert.Equal(1.3f, player.position.y, 3);

        // Walking on, it climbs until it leaves the zone at z 2.5, then falls back to the ground.
        Host.SetAxis("Vertical", 1f);
        // Tracks the peak height, because by the last frame the player has fallen back to the
        // ground.
        float highest = 0f;
        for (int i = 0; i < 100; i++)
        {
            Host.Frame();
            highest = System.Math.Max(highest, player.position.y);
        }
        // A peak between 3.5 and 4 shows the player climbed while crossing the zone.
        Assert.InRange(highest, 3.5f, 4f);
        Assert.Equal(1f, player.position.y, 3);
        Assert.True(player.GetComponent<CharacterController>().isGrounded);
    }

    [Fact]
    public void AreaMessage()
    {
        GameObject canvas = Canvas();
        GameObject panel = UiChild(canvas, "MessagePanel");
        TMP_Text text = Text<TextMeshProUGUI>(panel, "Message");
        // A 3-unit box centred at z 5; the player starting at height 1 above the origin is outside
        // it.
        Zone<AreaMessageTrigger>("Area", new Vector3(0f, 1f, 5f), Vector3.one * 3f, a =>
        {
            a.messagePanel = panel;
            a.messageText = text;
            a.message = "The old mill";
        });
        GameObject player = Body("Player", Vector3.up);
        Host.Frame();
        Assert.False(panel.activeSelf);

        // Entering the box shows the panel with the message, and leaving it hides the panel.
        player.transform.position = new Vector3(0f, 1f, 5f);
        Host.Frame();
        Assert.True(panel.activeSelf);
        Assert.Equal("The old mill", text.text);

        player.transform.position = Vector3.up;
        Host.Frame();
        Assert.False(panel.activeSelf);
    }

    [Fact]
    public void TypedText()
    {
        Typewriter writer = Build("Typewriter", g =>
        {
            Typewriter t = g.AddComponent<Typewriter>();
            t.textUI = Text<TextMeshProUGUI>(g, "Text");
            t.speed = 0.05f;
        }).GetComponent<Typewriter>();
        // Show writes the first character at once; at 0.05 s per character, three frames add one
        // more.
        writer.Show("Hello");
        Assert.Equal("H", writer.textUI.text);
        Host.Frames(3);
        Assert.Equal("He", writer.textUI.text);
        writer.Show("Bye"); // replaces the one typing
        Assert.Equal("B", writer.textUI.text);
        // One second is more than enough to type all three letters.
        Host.Seconds(1f);
        Assert.Equal("Bye", writer.textUI.text);

        TMP_Text cinema = Build("Cinematic", g =>
        {
            CinematicTextController c = g.AddComponent<CinematicTextController>();
            c.textUI = Text<TextMeshProUGUI>(g, "Text");
            c.speed = 0.05f;
            // Dawn starts at once and Noon at 0.5 s.
            c.lines = new[]
            {
                new CinematicTextController.Line { text = "Dawn", startTime = 0f },
                new CinematicTextController.Line { text = "Noon", startTime = 0.5f },
            };
        }).GetComponent<CinematicTextController>().textUI;
        Host.Frame();
        Assert.Equal("D", cinema.text);
        // By 0.4 s Dawn is fully typed; past 0.5 s Noon replaces it and types from its first
        // letter.
        Host.Seconds(0.4f);
        Assert.Equal("Dawn", cinema.text);
        Host.Seconds(0.2f);
        Assert.StartsWith("N", cinema.text);
        Host.Seconds(1f);
        Assert.Equal("Noon", cinema.text);
    }

    [Fact]
    public void CameraHelpers()
    {
        Transform cam = Build("Main Camera", g =>
        {
            g.tag = "MainCamera";
            // A 30 degree roll, which the first frame removes.
            g.transform.rotation = Quaternion.Euler(0f, 0f, 30f);
            g.AddComponent<Camera>();
            g.AddComponent<RotateCamera>();
        }).transform;
        Transform sign = Build("Sign", g =>
        {
            g.transform.position = new Vector3(3f, 1f, 5f);
            g.AddComponent<Billboard>();
        }).transform;

        Host.Frame(); // the roll is dropped
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, cam.rotation), 2);
        // 80 degrees per axis unit, whatever the frame time.
        Host.SetAxis("Mouse X", 0.5f);
        // Two frames of different lengths each turn 0.5 × 80 = 40 degrees, for a total yaw of 80.
        Host.Frame(0.01f);
        Host.Frame(0.05f);
        Assert.Equal(80f, cam.eulerAngles.y, 2);
        Host.SetAxis("Mouse X", 0f);
        Host.SetAxis("Mouse Y", 0.5f);
        Host.Frame();
        // Mouse Y at 0.5 pitches by -40 degrees, which reads as 320 on the x angle, while yaw
        // stays at 80.
        Assert.Equal(320f, cam.eulerAngles.x, 2);
        Assert.Equal(80f, cam.eulerAngles.y, 2);
        // A large yaw over several frames must still leave no roll, and the billboard must face
        // the same way as the camera.
        Host.SetAxis("Mouse X", 10f);
        Host.Frames(5);
        Assert.Equal(0f, cam.right.y, 3); // no roll
        Assert.True((sign.forward - cam.forward).magnitude < 1e-3f);
    }

    [Fact]
    public void DropdownSample()
    {
        TMP_Dropdown plain = null, placeholder = null;
        TMP_Text label = null;
        DropdownSample sample = Build("DropdownSample", g =>
        {
            DropdownSample s = g.AddComponent<DropdownSample>();
            // Wire assigns each named field of the sample to the component built here.
            Host.Wire(s, "text", label = Text<TextMeshProUGUI>(g, "Label"));
            Host.Wire(s, "dropdownWithoutPlaceholder", plain = Child(g, "Plain").AddComponent<TMP_Dropdown>());
            Host.Wire(s, "dropdownWithPlaceholder", placeholder = Child(g, "Placeholder").AddComponent<TMP_Dropdown>());
        }).GetComponent<DropdownSample>();
        // The two values appear in the label as "1 - 2"; setting the placeholder dropdown to -1
        // then yields the error text.
        plain.value = 1;
        placeholder.value = 2;
        sample.OnButtonClick();
        Assert.Equal("Selected values:\n1 - 2", label.text);
        placeholder.value = -1;
        sample.OnButtonClick();
        Assert.Equal("Error: Please make a selection", label.text);
    }

    [Fact]
    public void TriggerLog()
    {
        // A 2-unit trigger box at the origin carrying the script named test.
        Zone<test>("Sensor", Vector3.zero, Vector3.one * 2f);
        GameObject ball = Build("Ball", g =>
        {
            g.transform.position = new Vector3(5f, 0f, 0f);
            g.AddComponent<BoxCollider>();
            // The Rigidbody is what makes the ball's collider raise trigger events.
            g.AddComponent<Rigidbody>();
        });
        Host.Frame();
        ball.transform.position = Vector3.zero;
        // Staying inside for three frames must still log exactly one entry.
        Host.Frames(3);
        Assert.Single(Logs, "Trigger entered with: Ball");
    }
}

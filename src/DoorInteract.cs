/*
 * Swings a door between its starting rotation and an open rotation when the Player-tagged object
 * is within interactDistance and presses interactKey, playing the open or close clip on each
 * toggle. Each frame Update checks distance, handles the key, then eases the rotation toward the
 * current target.
 */
using UnityEngine;

public class DoorInteract : MonoBehaviour
{
    [Header("Rotation")]
    public float openAngle = 90f;
    public float openSpeed = 3f;
    public Vector3 rotationAxis = Vector3.up;

    [Header("Interaction")]
    public float interactDistance = 3f;
    public KeyCode interactKey = KeyCode.E;

    [Header("Prompt object (Press E)")]
    public GameObject interactPrompt;

    [Header("Audio")]
    public AudioClip openSound;
    public AudioClip closeSound;
    [Range(0f, 5f)]
    public float volume = 1f;

    Transform player;
    bool isOpen;
    bool playerNear;

    Quaternion closedRot;
    /// <summary>
    /// Built in Start as AngleAxis(openAngle, rotationAxis) times the starting rotation, a turn
    /// about rotationAxis in world space; later Inspector changes have no effect.
    /// </summary>
    Quaternion openRot;

    void Start()
    {
        player = GameObject.FindGameObjectWithTag("Player").transform;

        closedRot = transform.rotation;

        // rotationAxis should be configured per-prefab (Inspector / prefab
        // variant). Different door models have different local forward axes,
        // so a single hardcoded convention bends some doors into walls.
        openRot = Quaternion.AngleAxis(openAngle, rotationAxis) * closedRot;

        if (interactPrompt != null)
            interactPrompt.SetActive(false);
    }

    void Update()
    {
        CheckPlayerDistance();

        if (playerNear && Input.GetKeyDown(interactKey))
        {
            // Toggling works mid-swing; AnimateDoor simply heads back from wherever the door
            // currently is.
            isOpen = !isOpen;
            PlaySound();
        }

        AnimateDoor();
    }

    void CheckPlayerDistance()
    {
        float dist = Vector3.Distance(
            player.position,
            transform.position
        );

        bool isNear = dist <= interactDistance;

        // The prompt is switched only when the in-range state changes, not every frame.
        if (isNear != playerNear)
        {
            playerNear = isNear;

            if (interactPrompt != null)
                interactPrompt.SetActive(playerNear);
        }
    }

    void AnimateDoor()
    {
        Quaternion target =
            isOpen ? openRot : closedRot;

        // Lerp by deltaTime times openSpeed eases out: at 60 fps with speed 3, each frame covers
        // about 5% of the remaining angle, so the door approaches the target without landing on it
        // exactly.
        transform.rotation = Quaternion.Lerp(
            transform.rotation,
            target,
            Time.deltaTime * openSpeed
        );
    }

    void PlaySound()
    {
        AudioClip clip =
            isOpen ? openSound : closeSound;

        if (clip != null)
        {
            AudioSource.PlayClipAtPoint(
                clip,
                transform.position,
                volume
            );
        }
    }
}

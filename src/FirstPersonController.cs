/*
 * Drives a first-person player: unsmoothed axis movement through a CharacterController with its
 * own gravity, mouse look split into body yaw and camera pitch, Animator direction flags, a
 * looping footstep sound, left-click actions through ActionManager, and picking up the
 * PickableObject under the camera ray with E. Tab toggles a mouse-unlocked mode that opens the
 * inventory and freezes movement, look, actions and pickups. Update runs these in a fixed order,
 * and the E pickup uses the target found by HandleInteractionCheck earlier in the same frame.
 */
using UnityEngine;

public class FirstPersonController : MonoBehaviour
{
    /// <summary>
    /// Carries fall speed between frames; replaced each frame while grounded or climbing.
    /// </summary>
    private float verticalVelocity;

    [Header("Movement Settings")]
    public float moveSpeed = 5f;
    public float mouseSensitivity = 2f;
    public float verticalLookLimit = 90f;

    [Header("Gravity Settings")]
    public float gravity = -9.81f;
    /// <summary>
    /// A small constant downward push used while grounded instead of accumulated gravity, keeping
    /// the controller pressed onto the ground so a fall starts from near zero speed.
    /// </summary>
    public float groundedGravity = -2f;
    [HideInInspector] public bool isClimbing; // set by a LadderZone while the player is inside it

    [Header("Interaction Settings")]
    public float interactionRadius = 3f;
    [Header("Action Settings")]
    public bool disableMovementDuringAction = false;
    public LayerMask interactableLayer;
    public IndicatorController indicatorController;

    [Header("Movement Audio (Loop)")]
    public AudioClip walkingLoopSound;
    [Range(0f, 1f)]
    public float walkVolume = 1f;
    private AudioSource movementAudioSource;

    [Header("References")]
    public Transform playerCamera;
    public Animator animator; // Убедитесь, что аниматор привязан (или найдется автоматически)
    public InventoryManager inventoryManager;
    private ActionManager actionManager;

    private CharacterController characterController;
    private WeaponHandler weaponHandler;

    private float verticalRotation;

    /// <summary>
    /// True while the inventory is open; each handler checks it before reading gameplay input.
    /// </summary>
    private bool isMouseUnlocked;

    /// <summary>
    /// Written by HandleInteractionCheck and consumed by the E pickup in Update.
    /// </summary>
    private PickableObject currentInteractable;

    void Start()
    {
        characterController = GetComponent<CharacterController>();
        weaponHandler = WeaponHandler.Instance;
        actionManager = ActionManager.Instance;
        LockCursor();

        // Movement-loop AudioSource: dedicated source on the player GameObject,
        // so the loop can run continuously.
        movementAudioSource = gameObject.AddComponent<AudioSource>();
        movementAudioSource.loop = true;
        movementAudioSource.playOnAwake = false;
        movementAudioSource.spatialBlend = 1f; // 3D

        // 🔥 Авто-поиск аниматора, если не назначен
        if (animator == null)
        {
            animator = GetComponentInChildren<Animator>();
        }
    }

    void Update()
    {
        // Tab is read before the handlers, so the new mode applies in the same frame.
        if (Input.GetKeyDown(KeyCode.Tab))
        {
            OpenInventory();
        }

        HandleMovement();
        HandleMouseLook();
        HandleAction();
        HandleInteractionCheck();
        HandleMovementSound();

        if (Input.GetKeyDown(KeyCode.E))
        {
            // The unlock check matters: HandleInteractionCheck returns early while the inventory
            // is open without clearing currentInteractable, so a stale target would otherwise be
            // picked up.
            if (currentInteractable != null && !isMouseUnlocked)
            {
                currentInteractable.PickUp();
                currentInteractable = null;
                UpdateIndicator(false, null);
            }
        }
    }

    // ------------------ Audio: movement loop ------------------
    void HandleMovementSound()
    {
        if (walkingLoopSound == null)
            return;

        // velocity reflects the controller's last Move, so standing still drops below the 0.1
        // threshold and stops the loop.
        bool movingOnGround = characterController.isGrounded
                              && characterController.velocity.magnitude > 0.1f
                              && !isMouseUnlocked;   // loop only while gameplay is active

        if (movingOnGround)
        {
            // Play starts only when not already playing, so the loop isn't restarted each frame;
            // clip and volume changes take effect on the next start.
            if (!movementAudioSource.isPlaying)
            {
                movementAudioSource.clip = walkingLoopSound;
                movementAudioSource.volume = walkVolume;
                movementAudioSource.Play();
            }
        }
        else
        {
            if (movementAudioSource.isPlaying)
                movementAudioSource.Stop();
        }
    }

    void HandleAction()
    {
        // Apply 3D hit/swing delay so the collider activates at the exact swing impact point
        if (Input.GetMouseButtonDown(0) && !isMouseUnlocked)
        {
            // Uses the selected item's colliderActivationDelay, or 0.4 seconds when no item is
            // selected.
            float hitDelay = HotbarManager.Instance.GetSelectedItem()?.colliderActivationDelay ?? 0.4f;
            ActionManager.Instance.PerformAction(animator, hitDelay);
        }
    }

    // ------------- ЛОГИКА ОБНАРУЖЕНИЯ -------------
    void HandleInteractionCheck()
    {
        // If mouse is unlocked, we're likely in inventory, so disable indicators
        if (isMouseUnlocked)
        {
            UpdateIndicator(false, null);
            return;
        }

        RaycastHit hit;
        // Only colliders on interactableLayer within interactionRadius count, and the
        // PickableObject must sit on the hit collider itself, not a parent.
        if (Physics.Raycast(playerCamera.position, playerCamera.forward, out hit, interactionRadius, interactableLayer))
        {
            PickableObject item = hit.collider.GetComponent<PickableObject>();
            if (item != null)
            {
                currentInteractable = item;
                UpdateIndicator(true, currentInteractable.transform);
                return;
            }
        }

        // Если ничего не нашли
        currentInteractable = null;
        UpdateIndicator(false, null);
    }

    void UpdateIndicator(bool state, Transform target)
    {
        if (indicatorController != null)
        {
            indicatorController.SetIndicatorState(state, target);
        }
    }

    // ------------- УПРАВЛЕНИЕ КУРСОРОМ -------------
    void LockCursor()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    void UnlockCursor()
    {
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    // ------------------ MOVEMENT & ANIMATION ------------------
    void HandleMovement()
    {
        // Returning here also skips Move, so gravity stops and the player hangs in place with the
        // idle animation while the inventory is open.
        if (isMouseUnlocked || (ActionManager.Instance.IsActionInProgress() && disableMovementDuringAction))
        {
            ResetMovementAnim();
            return;
        }

        float moveX = Input.GetAxisRaw("Horizontal");
        float moveZ = Input.GetAxisRaw("Vertical");

        // Directions follow the body's yaw; the combined vector is not normalized.
        Vector3 move = transform.right * moveX + transform.forward * moveZ;

        // Handle ground detection and gravity; a LadderZone moves a climbing player instead.
        if (isClimbing)
        {
            // Zeroed so no fall speed builds up while a ladder zone moves the player.
            verticalVelocity = 0f;
        }
        else if (characterController.isGrounded)
        {
            verticalVelocity = groundedGravity;
        }
        else
        {
            // Example: with gravity -9.81 at 60 fps, vertical velocity drops by about 0.16 per
            // frame while airborne.
            verticalVelocity += gravity * Time.deltaTime;
        }

        // Combine horizontal movement with vertical velocity
        Vector3 velocity = new Vector3(0f, verticalVelocity, 0f);
        // Horizontal speed and vertical velocity are both per-second values, so their sum is
        // scaled by deltaTime once.
        characterController.Move((move * moveSpeed + velocity) * Time.deltaTime);

        UpdateMovementAnim(moveX, moveZ);
    }

    void ResetMovementAnim()
    {
        animator.SetBool("isRunningForward", false);
        animator.SetBool("isBackstepping", false);
        animator.SetBool("isRunningLeft", false);
        animator.SetBool("isRunningRight", false);
        animator.SetBool("isIdle", true);
    }

    /// <summary>
    /// Exactly one flag ends up true; forward or back wins over strafing, so moveZ 1 with moveX -1
    /// sets only isRunningForward.
    /// </summary>
    void UpdateMovementAnim(float moveX, float moveZ)
    {
        // 1. Сначала сбрасываем все флаги в FALSE
        // Это обязательно, чтобы игнорировать старые "зависшие" значения
        animator.SetBool("isRunningForward", false);
        animator.SetBool("isBackstepping", false);
        animator.SetBool("isRunningLeft", false);
        animator.SetBool("isRunningRight", false);
        animator.SetBool("isIdle", false);

        // 2. Устанавливаем нужный флаг в TRUE
        // Приоритет: Вперед/Назад -> Бок -> Покой

        if (moveZ > 0)
        {
            animator.SetBool("isRunningForward", true);
        }
        else if (moveZ < 0)
        {
            animator.SetBool("isBackstepping", true);
        }
        else if (moveX > 0)
        {
            animator.SetBool("isRunningRight", true);
        }
        else if (moveX < 0)
        {
            animator.SetBool("isRunningLeft", true);
        }
        else
        {
            // 🔥 Остаемся в покое
            animator.SetBool("isIdle", true);
        }
    }

    void HandleMouseLook()
    {
        if (isMouseUnlocked)
            return;

        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity;
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity;

        // Subtracted because moving the mouse up gives positive Mouse Y while a positive X Euler
        // angle pitches down; the clamp to plus or minus verticalLookLimit keeps the camera from
        // flipping.
        verticalRotation -= mouseY;
        verticalRotation = Mathf.Clamp(verticalRotation, -verticalLookLimit, verticalLookLimit);
        playerCamera.localRotation = Quaternion.Euler(verticalRotation, 0f, 0f);

        // Yaw turns the whole body, so movement directions follow the view, while pitch only tilts
        // the camera.
        transform.Rotate(Vector3.up * mouseX);
    }

    void OpenInventory()
    {
        // Each Tab press flips the mode, and the cursor and inventory panel follow the new value.
        isMouseUnlocked = !isMouseUnlocked;

        if (isMouseUnlocked)
        {
            UnlockCursor();
            if (inventoryManager != null)
                inventoryManager.ToggleInventory(true);
        }
        else
        {
            LockCursor();
            if (inventoryManager != null)
                inventoryManager.ToggleInventory(false);
        }
    }
}

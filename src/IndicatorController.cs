using System;
using UnityEngine;
using TMPro; // Make sure to import TextMeshPro for the label
using System.Collections; // Required for IEnumerator (Coroutines)
using UnityEngine.UI; // Required to assign the UI Image for the pickup

public class IndicatorController : MonoBehaviour
{
    // ************************************************************
    // INDICATOR
    // ************************************************************
    [Header("References")]
    [Tooltip("Drag the CHILD object containing your Image here, NOT the Canvas itself.")]
    public GameObject indicatorVisual;
    [Header("Indicator Settings")]
    public Vector3 verticalOffset = new Vector3(0, 0.5f, 0);

    // ************************************************************
    // PICKUP FEEDBACK UI (HUD popup that shows for a moment after pickup)
    // ************************************************************
    [Header("Pickup Feedback (HUD popup)")]
    public GameObject pickupFeedbackVisual;
    public Image pickupFeedbackIcon;
    public TMP_Text pickupFeedbackText;
    /// <summary>
    /// {0} is the amount and {1} the item name, e.g. "+3 Metal".
    /// </summary>
    public string pickupFeedbackFormat = "+{0} {1}";
    public float pickupFeedbackDuration = 2f;

    // ************************************************************
    // EVENTS
    // ************************************************************
    public static event Action<Transform> OnIndicatorShown;
    public static event Action OnIndicatorHidden;

    // ************************************************************
    // DYNAMIC OUTLINE ASSET
    // ************************************************************
    [Header("Dynamic Outline Settings")]
    public int outlineLayer = 7; // Set to your Highlight layer
    private OutlineHighlighter existingHighlighter;
    private Renderer[] dynamicRenderers;
    /// <summary>
    /// Parallel to dynamicRenderers; index i holds the layer to restore for renderer i.
    /// </summary>
    private int[] originalLayers;

    // ************************************************************
    // STATE
    // ************************************************************
    private Transform currentTarget;
    private bool isVisible;

    // Tracks the running "hide feedback" coroutine so a new pickup can interrupt it
    private Coroutine pickupHideRoutine;

    // ************************************************************
    // SUBSCRIBING TO EVENTS
    // ************************************************************

    private void OnEnable()
    {
        OnIndicatorShown += ApplyDynamicHighlight;
        OnIndicatorHidden += RemoveDynamicHighlight;
        PickableObject.OnAnyItemPickedUp += HandleAnyItemPickedUp;
    }

    private void OnDisable()
    {
        OnIndicatorShown -= ApplyDynamicHighlight;
        OnIndicatorHidden -= RemoveDynamicHighlight;
        PickableObject.OnAnyItemPickedUp -= HandleAnyItemPickedUp;
    }

    private void Start()
    {
        // Ensure indicator is hidden on start
        if (indicatorVisual != null)
        {
            indicatorVisual.SetActive(false);
        }

        // Make sure pickup feedback popup is hidden on start
        if (pickupFeedbackVisual != null)
        {
            pickupFeedbackVisual.SetActive(false);
        }
    }

    // Called from targets - handles indicator show/hide logic
    public void SetIndicatorState(bool state, Transform target)
    {
        // If we are turning it off, or switching targets, clean up previous
        if (state == false || (currentTarget != null && currentTarget != target))
        {
            if (isVisible)
            {
                OnIndicatorHidden?.Invoke();
                isVisible = false;
            }
            currentTarget = null;
        }

        // If turning on for new target
        if (state == true && currentTarget != target)
        {
            currentTarget = target;
            isVisible = true;
            OnIndicatorShown?.Invoke(currentTarget);
        }

        // Update visibility GameObject
        if (indicatorVisual != null && indicatorVisual.activeSelf != isVisible)
        {
            indicatorVisual.SetActive(isVisible);
        }
    }

    private void LateUpdate()
    {
        if (isVisible && currentTarget != null)
        {
            // Runs after other updates so the marker follows a target that moved this frame.
            transform.position = currentTarget.position + verticalOffset;
        }
    }

    // ************************************************************
    // DYNAMIC OUTLINE
    // ************************************************************

    private void ApplyDynamicHighlight(Transform target)
    {
        existingHighlighter = target.GetComponent<OutlineHighlighter>();

        // Only apply temporary layer change if it doesn't already have the permanent highlighter script
        if (existingHighlighter == null)
        {
            // Includes inactive children so renderers turned on later are also restored on hide.
            dynamicRenderers = target.GetComponentsInChildren<Renderer>(true);
            originalLayers = new int[dynamicRenderers.Length];

            for (int i = 0; i < dynamicRenderers.Length; i++)
            {
                if (dynamicRenderers[i] != null)
                {
                    originalLayers[i] = dynamicRenderers[i].gameObject.layer;
                    dynamicRenderers[i].gameObject.layer = outlineLayer;
                }
            }
        }
    }

    private void RemoveDynamicHighlight()
    {
        existingHighlighter = null;

        if (dynamicRenderers != null)
        {
            for (int i = 0; i < dynamicRenderers.Length; i++)
            {
                if (dynamicRenderers[i] != null)
                {
                    // Renderers destroyed while highlighted are skipped.
                    dynamicRenderers[i].gameObject.layer = originalLayers[i];
                }
            }
            dynamicRenderers = null;
            originalLayers = null;
        }
    }

    // ************************************************************
    // PICKUP FEEDBACK UI
    // ************************************************************

    private void HandleAnyItemPickedUp(ItemData item, int amount)
    {
        ShowPickupFeedback(item, amount);
    }

    /// <summary>
    /// Shows the HUD pickup popup with the item's icon and a short label like '+3 Metal'.
    /// The popup auto-hides after <see cref="pickupFeedbackDuration"/> seconds.
    /// A new pickup interrupts the running hide timer, so the popup stays visible while
    /// picking up multiple items in a row.
    /// </summary>
    public void ShowPickupFeedback(ItemData item, int amount)
    {
        if (pickupFeedbackVisual == null || item == null) return;

        // Update icon
        if (pickupFeedbackIcon != null)
        {
            pickupFeedbackIcon.sprite = item.itemIcon;
            pickupFeedbackIcon.enabled = (item.itemIcon != null);
        }

        // Update text (e.g. '+3 Metal')
        if (pickupFeedbackText != null)
        {
            pickupFeedbackText.text = string.Format(pickupFeedbackFormat, amount, item.itemName);
        }

        pickupFeedbackVisual.SetActive(true);

        // Restart the hide timer so the popup stays up while picking up multiple items in a row
        if (pickupHideRoutine != null)
        {
            StopCoroutine(pickupHideRoutine);
        }
        pickupHideRoutine = StartCoroutine(HidePickupFeedbackAfter(pickupFeedbackDuration));
    }

    private IEnumerator HidePickupFeedbackAfter(float seconds)
    {
        yield return new WaitForSeconds(seconds);

        if (pickupFeedbackVisual != null)
        {
            pickupFeedbackVisual.SetActive(false);
        }
    }
}

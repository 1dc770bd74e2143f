/*
 * Turns horizontal dragging on one hotbar end arrow into slot additions and removals on that end,
 * one per dragThreshold pixels of accumulated movement.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class HotbarResizeArrow : MonoBehaviour, IBeginDragHandler, IDragHandler
{
    [SerializeField] private bool isLeftArrow;
    [SerializeField] private float dragThreshold = 50f;

    private float dragAccumulator = 0f;

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragAccumulator = 0f;
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Leftover movement carries over between drag events; with a threshold of 50, deltas
        // summing to -120 on the left arrow add two slots and leave -20. The manager's return
        // values are ignored, so the threshold is used up even when no slot changes.
        dragAccumulator += eventData.delta.x;

        if (isLeftArrow)
        {
            // Dragging left -> Expand (negative threshold)
            while (dragAccumulator <= -dragThreshold)
            {
                HotbarManager.Instance.AddSlotLeft();
                dragAccumulator += dragThreshold;
            }

            // Dragging right -> Shrink (positive threshold)
            while (dragAccumulator >= dragThreshold)
            {
                HotbarManager.Instance.EraseSlotLeft();
                dragAccumulator -= dragThreshold;
            }
        }
        else
        {
            // Dragging right -> Expand (positive threshold)
            while (dragAccumulator >= dragThreshold)
            {
                HotbarManager.Instance.AddSlotRight();
                dragAccumulator -= dragThreshold;
            }

            // Dragging left -> Shrink (negative threshold)
            while (dragAccumulator <= -dragThreshold)
            {
                HotbarManager.Instance.EraseSlotRight();
                dragAccumulator += dragThreshold;
            }
        }
    }
}

/*
 * Displays one hotbar entry backed by its own Slot and lets the player drag its icon and count
 * between slots. Awake records where the icon and amount text sit, so a drag can lift them onto
 * the manager's drag parent and later put them back exactly. OnDrop on the receiving slot either
 * copies a material from an inventory slot or swaps contents with another hotbar slot. OnEndDrag
 * on the dragged slot restores the visuals and empties its backend slot when the pointer was
 * released outside any hotbar slot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;

public class HotbarSlot : MonoBehaviour,
    IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    [Header("UI References")]
    [SerializeField] private Image itemSprite;
    [SerializeField] private TextMeshProUGUI amountText;
    /// <summary>
    /// Edge markers the manager uses to lay slots edge to edge and to place the resize arrows.
    /// </summary>
    [SerializeField] private RectTransform rightEdge;
    [SerializeField] private RectTransform leftEdge;
    [SerializeField] private Image backgroundSprite;
    [SerializeField] private Image boundingBoxSprite;

    [Header("Selection Visuals")]
    [SerializeField] private GameObject selectionSquare;

    // Drag state
    private Vector2 defaultSpritePos;
    /// <summary>
    /// Anchored positions and sibling indices taken in Awake; OnEndDrag uses them to restore the
    /// same place and draw order after reparenting.
    /// </summary>
    private Vector2 defaultTextPos;
    private int spriteSiblingIndex;
    private int textSiblingIndex;
    /// <summary>
    /// World offset of the text from the icon at drag start, kept so the text follows the cursor in
    /// the same relative spot.
    /// </summary>
    private Vector3 textDragOffset;
    /// <summary>
    /// Blocks a second begin-drag and turns OnDrag and OnEndDrag into no-ops for drags that did not
    /// start here.
    /// </summary>
    private bool isDragging = false;

    /// <summary>
    /// Each slot owns its own backend Slot; the manager's GetSelectedSlot returns this object.
    /// </summary>
    public Slot backendSlot = new Slot(-1);
    public RectTransform RightEdge => rightEdge;
    public RectTransform LeftEdge => leftEdge;

    private void Awake()
    {
        // Capture defaults so we don't have to guess them
        defaultSpritePos = itemSprite.rectTransform.anchoredPosition;
        defaultTextPos = amountText.rectTransform.anchoredPosition;
        spriteSiblingIndex = itemSprite.transform.GetSiblingIndex();
        textSiblingIndex = amountText.transform.GetSiblingIndex();

        // Default to unselected on startup
        if (selectionSquare != null)
            selectionSquare.SetActive(false);
    }

    /// <summary>
    /// Toggles the selection indicator on or off.
    /// </summary>
    public void ToggleSelection(bool isSelected)
    {
        if (selectionSquare != null)
            selectionSquare.SetActive(isSelected);
    }

    // ************************************************************
    // Visual Updates
    // ************************************************************
    public void UpdateVisuals()
    {
        // A missing slot or item is shown as empty, so no stale icon remains.
        if (backendSlot == null || backendSlot.Item == null)
        {
            ClearSlot();
            return;
        }

        itemSprite.gameObject.SetActive(true);
        itemSprite.sprite = backendSlot.Item.itemIcon;

        // Show stacked amount only for materials that are stackable (amount > 1)
        if (backendSlot.Item.itemType == ItemType.Material && backendSlot.Amount > 1)
        {
            amountText.gameObject.SetActive(true);
            amountText.text = backendSlot.Amount.ToString();
        }
        else
        {
            // For example, a material with amount 1, or any non-material item, shows no count.
            amountText.gameObject.SetActive(false);
        }
    }

    public void ClearSlot()
    {
        // Clears only the display; backendSlot keeps its item, and the next UpdateVisuals would
        // show it again.
        itemSprite.gameObject.SetActive(false);
        itemSprite.sprite = null;
        amountText.gameObject.SetActive(false);
        amountText.text = "";
    }

    public void SetVisuals(Sprite bgSprite, Sprite boundingSprite)
    {
        // A null sprite leaves the image's current sprite in place.
        if (backgroundSprite != null && bgSprite != null)
        {
            backgroundSprite.sprite = bgSprite;
        }

        if (boundingBoxSprite != null && boundingSprite != null)
        {
            boundingBoxSprite.sprite = boundingSprite;
        }
    }

    // ************************************************************
    // Drag and Drop Logic
    // ************************************************************
    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only left-button drags of a filled slot start; other buttons or an empty slot leave the
        // icon where it is.
        if (eventData.button != PointerEventData.InputButton.Left) return;
        if (isDragging) return;
        if (backendSlot == null || backendSlot.Item == null) return;

        isDragging = true;
        textDragOffset = amountText.transform.position - itemSprite.transform.position;

        // Reparent to top-level Canvas
        itemSprite.transform.SetParent(HotbarManager.Instance.DragParent);
        // Drawing last under the drag parent keeps the lifted icon above its other children.
        itemSprite.transform.SetAsLastSibling();

        amountText.transform.SetParent(HotbarManager.Instance.DragParent);
        amountText.transform.SetAsLastSibling();

        // Disable raycasts so drop registers on underlying slots
        itemSprite.raycastTarget = false;
        amountText.raycastTarget = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging) return;
        // The icon is centred on the pointer, and the text keeps its starting offset.
        itemSprite.transform.position = eventData.position;
        amountText.transform.position = eventData.position + (Vector2)textDragOffset;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragging) return;
        isDragging = false;

        // Move sprite back to original parent and position
        itemSprite.transform.SetParent(this.transform);
        itemSprite.transform.SetSiblingIndex(spriteSiblingIndex);
        itemSprite.rectTransform.anchoredPosition = defaultSpritePos;
        // Raycasts are turned back on only after the icon is home, so it can be dragged and
        // dropped on again.
        itemSprite.raycastTarget = true;

        // Move text back to original parent and position
        amountText.transform.SetParent(this.transform);
        amountText.transform.SetSiblingIndex(textSiblingIndex);
        amountText.rectTransform.anchoredPosition = defaultTextPos;
        amountText.raycastTarget = true;

        // This is the object under the pointer at release. A hit on any child of a HotbarSlot,
        // including this one, keeps the item; empty space or other UI clears the backend slot.
        var dropTarget = eventData.pointerCurrentRaycast.gameObject;
        if (dropTarget == null || dropTarget.GetComponentInParent<HotbarSlot>() == null)
        {
            backendSlot.Clear();
        }

        // Refresh visuals to active state (this will show text again if amount > 1)
        UpdateVisuals();
    }

    // ************************************************************
    // OnDrop
    // ************************************************************
    public void OnDrop(PointerEventData eventData)
    {
        // Only left-button drags move items, as in OnBeginDrag.
        if (eventData.button != PointerEventData.InputButton.Left) return;
        // pointerDrag is the object whose drag started, which tells an inventory drag apart from a
        // hotbar drag.
        InventorySlot inventorySlot = eventData.pointerDrag.GetComponent<InventorySlot>();

        if (inventorySlot != null)
        {
            // Copies the item and amount into this slot and leaves the inventory slot unchanged.
            // Non-material items are refused, and the return still stops the hotbar branch.
            Slot fromSlot = InventoryManager.Instance.GetBackendSlot(inventorySlot.gridIndex);
            if (fromSlot != null && fromSlot.Item != null && fromSlot.Item.itemType == ItemType.Material)
            {
                backendSlot.SetItem(fromSlot.Item, fromSlot.Amount);
                UpdateVisuals();
            }
            return;
        }

        HotbarSlot fromHotbar = eventData.pointerDrag.GetComponent<HotbarSlot>();
        // Needs a different hotbar slot that holds an item; dropping onto the same slot does
        // nothing.
        if (fromHotbar != null && fromHotbar != this && fromHotbar.backendSlot.Item != null)
        {
            // SWAP the items between the two hotbar slots!
            ItemData myOldItem = this.backendSlot.Item;
            // The old contents are saved first because SetItem below overwrites them. If this slot
            // was empty, the source ends up cleared, so the swap acts as a move.
            int myOldAmount = this.backendSlot.Amount;

            // Give their item to me
            if (fromHotbar.backendSlot.Item != null)
                this.backendSlot.SetItem(fromHotbar.backendSlot.Item, fromHotbar.backendSlot.Amount);
            else
                this.backendSlot.Clear();

            // Give my old item to them
            if (myOldItem != null)
                fromHotbar.backendSlot.SetItem(myOldItem, myOldAmount);
            else
                fromHotbar.backendSlot.Clear();

            // Refresh both visuals
            this.UpdateVisuals();
            // The source's OnEndDrag also refreshes it, and because the release hit a HotbarSlot,
            // that pass keeps the swapped contents.
            fromHotbar.UpdateVisuals();
        }
    }
}

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

/// <summary>
/// MonoBehaviour attached to individual UI inventory slots. Implements Unity's Event System interfaces to
/// handle pointer clicking, dragging, and dropping. It handles manual reparenting of UI components 
/// (sprites and text) for smooth dragging above other UI elements and processes item swap/drop events by 
/// communicating with the InventoryManager.
/// </summary>
public class InventorySlot : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IDropHandler
{
    public int gridIndex { get; private set; }

    [SerializeField] private Image itemSprite;
    [SerializeField] private TextMeshProUGUI amountText;
    [SerializeField] private RectTransform rightEdge, leftEdge, topEdge, bottomEdge;

    [SerializeField] private Image backgroundSprite;
     [SerializeField] private Image boundingBoxSprite;

    [Header("Debug")]
    [Tooltip("Verbose log for UpdateVisuals / ClearSlot UI render path.")]
    [SerializeField] private bool debugInventoryLogs = false;
    private Vector2 defaultSpritePos;
    private Vector2 defaultTextPos;
    private int spriteSiblingIndex;
    private int textSiblingIndex;
    private Vector3 textDragOffset;
    private bool isDragging;
    
    public RectTransform RightEdge => rightEdge;
    public RectTransform LeftEdge => leftEdge;
    public RectTransform TopEdge => topEdge;
    public RectTransform BottomEdge => bottomEdge;


   private void Awake()
    {
        // Default positions and sibling indices are recorded once so OnEndDrag can restore the
        // sprite and text exactly.
        defaultSpritePos = itemSprite.rectTransform.anchoredPosition;
        defaultTextPos = amountText.rectTransform.anchoredPosition;
        spriteSiblingIndex = itemSprite.transform.GetSiblingIndex();
        textSiblingIndex = amountText.transform.GetSiblingIndex();
    }

    public void Initialize(int index)
    {
        gridIndex = index;
        ClearSlot();
    }
    public void UpdateVisuals(Slot slotData)
    {
        if (slotData == null || slotData.Item == null)
        {
            if (debugInventoryLogs)
                Debug.Log($"[InvSlot] UpdateVisuals slot[{gridIndex}] cleared (slotData={slotData != null} item=null)", this);
            ClearSlot(); 
            return;
        }

        itemSprite.gameObject.SetActive(true);
        itemSprite.sprite = slotData.Item.itemIcon;
        // A count is shown only for materials with more than one unit; a single unit or any
        // equipment shows the icon alone.
        if (slotData.Item.itemType == ItemType.Material && slotData.Amount > 1)
        {
            amountText.gameObject.SetActive(true);
            amountText.text = slotData.Amount.ToString();
        }
        else
        {
            amountText.gameObject.SetActive(false);
        }

        if (debugInventoryLogs)
        {
            string spriteName = itemSprite.sprite != null ? itemSprite.sprite.name : "<null>";
            Debug.Log(
                $"[InvSlot] UpdateVisuals slot[{gridIndex}] " +
                $"item='{slotData.Item.itemName}' " +
                $"spriteAssigned={itemSprite.sprite != null} spriteName='{spriteName}' " +
                $"itemSprite.enabled={itemSprite.enabled} " +
                $"itemSprite.color={itemSprite.color} " +
                $"itemSprite.GO.active={itemSprite.gameObject.activeSelf} " +
                $"amount={slotData.Amount} amountTextActive={amountText.gameObject.activeSelf}",
                this);
        }
    }

    public void ClearSlot()
    {
        itemSprite.gameObject.SetActive(false);
        itemSprite.sprite = null;
        amountText.gameObject.SetActive(false);
        amountText.text = "";
    }

    public void SetVisuals(Sprite bgSprite, Sprite boundingSprite)
    {
        // A null sprite or a missing Image leaves the prefab's existing sprite in place.
        if (backgroundSprite != null && bgSprite != null) 
            backgroundSprite.sprite = bgSprite;
            
        if (boundingBoxSprite != null && boundingSprite != null) 
            boundingBoxSprite.sprite = boundingSprite;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Right)
        {
            InventoryManager.Instance.DropItem(gridIndex);
        }
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        // Only left-button drags move items; right-click is used for dropping.
        if (eventData.button != PointerEventData.InputButton.Left) return;
        if (isDragging) return; // Safety in case multiple elements try to trigger it

        Slot slotData = InventoryManager.Instance.GetBackendSlot(gridIndex);
        // Dragging an empty slot does nothing, so isDragging stays false and OnDrag and OnEndDrag
        // early-out.
        if (slotData == null || slotData.Item == null) return;

        isDragging = true;

        // 1. Calculate the offset so we don't snap the text to the center of the cursor
        textDragOffset = amountText.transform.position - itemSprite.transform.position;

        // 2. Reparent ONLY the visual UI components
        itemSprite.transform.SetParent(InventoryManager.Instance.DragParent);
        itemSprite.transform.SetAsLastSibling(); // Force to the absolute top of the parent's render order
        
        amountText.transform.SetParent(InventoryManager.Instance.DragParent);
        amountText.transform.SetAsLastSibling(); // Force to the absolute top

        // 3. Prevent the dragged UI from blocking raycasts meant for the target slot
        itemSprite.raycastTarget = false;
        amountText.raycastTarget = false;
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (!isDragging) return;

        // Update the loose visuals to match the mouse position
        itemSprite.transform.position = eventData.position;
        amountText.transform.position = eventData.position + (Vector2)textDragOffset;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!isDragging) return;
        isDragging = false;

        // The backend slot is read after any swap from OnDrop has run, so the refresh below shows
        // the post-swap contents.
        Slot slotData = InventoryManager.Instance.GetBackendSlot(gridIndex);

        // 1. Reparent visuals back to their original slot frame
        itemSprite.transform.SetParent(transform);
        // Restoring the recorded sibling index keeps the sprite's draw order inside the slot the
        // same as before the drag.
        itemSprite.transform.SetSiblingIndex(spriteSiblingIndex);
        itemSprite.rectTransform.anchoredPosition = defaultSpritePos;
        itemSprite.raycastTarget = true; 

        amountText.transform.SetParent(transform);
        amountText.transform.SetSiblingIndex(textSiblingIndex);
        amountText.rectTransform.anchoredPosition = defaultTextPos;
        amountText.raycastTarget = true;

        // Refresh visuals as a fallback in case the drag ended outside any slot
        UpdateVisuals(slotData); 
    }

    public void OnDrop(PointerEventData eventData)
    {
        // Only left-button drags move items, as in OnBeginDrag.
        if (eventData.button != PointerEventData.InputButton.Left) return;
        // pointerDrag is the source slot's GameObject, since this component is what receives the
        // drag events.
        InventorySlot sourceSlot = eventData.pointerDrag.GetComponent<InventorySlot>();

        if (sourceSlot != null && sourceSlot != this)
        {
            Slot sourceData = InventoryManager.Instance.GetBackendSlot(sourceSlot.gridIndex);
            // Dropping an empty source is ignored; a filled source may still be swapped into an
            // empty target.
            if (sourceData != null && sourceData.Item != null)
            {
                InventoryManager.Instance.SwapSlots(sourceSlot.gridIndex, this.gridIndex);
            }
        }
    }
}

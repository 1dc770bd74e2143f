/*
 * Runs one horizontal hotbar of slots that can grow and shrink from either end. Start builds the
 * minimum row by adding slots alternately right and left of a first slot at the parent's origin.
 * Later additions from the resize arrows count as extras, and only extras can be erased, so the
 * row never drops below its starting size. Every add and erase keeps the ordered slot list, the
 * end-slot references and the selected index in step, then moves the resize arrows to the outer
 * edges. Number keys one to nine select slots by list position.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HotbarManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later duplicate destroys its own GameObject, so slots
    /// and arrows reach the hotbar through this property.
    /// </summary>
    public static HotbarManager Instance { get; private set; }

    [Header("Configuration")]
    [SerializeField] private int maxNumOfSlots;
    [SerializeField] private int minNumOfSlots;

    [Header("References")]
    [SerializeField] private HotbarSlot slotPrefab;
    [SerializeField] private Transform slotParent;

    [SerializeField] private RectTransform leftResizeArrow;
    [SerializeField] private RectTransform rightResizeArrow;

    [Tooltip("Assign the root Canvas here to ensure dragged items render on top.")]
    [SerializeField] private Transform dragParent;

    [Header("Visuals")]
    [SerializeField] private List<Sprite> backgroundSprites = new List<Sprite>();
    [SerializeField] private List<Sprite> boundingBoxSprites = new List<Sprite>();

    /// <summary>
    /// Slots in screen order from left to right; index 0 is the leftmost, which is why adding on
    /// the left shifts every index up by one.
    /// </summary>
    private readonly List<HotbarSlot> hotbarSlots = new List<HotbarSlot>();

    private HotbarSlot leftmostSlot;
    private HotbarSlot rightmostSlot;

    /// <summary>
    /// Count only slots added after initialization on each side; the erase methods refuse to go
    /// below zero, which keeps the initial slots in place.
    /// </summary>
    private int extraSlotsLeft = 0;
    private int extraSlotsRight = 0;
    /// <summary>
    /// -1 means nothing is selected.
    /// </summary>
    private int selectedIndex = -1;

    /// <summary>
    /// Key i selects list index i, so any slot past the ninth can only be chosen through
    /// SelectSlot.
    /// </summary>
    private readonly KeyCode[] hotkeys =
    {
        KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3,
        KeyCode.Alpha4, KeyCode.Alpha5, KeyCode.Alpha6,
        KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9
    };

    /// <summary>
    /// Falls back to this object's transform when no drag parent is assigned.
    /// </summary>
    public Transform DragParent => dragParent != null ? dragParent : transform;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        InitializeHotbar();
    }

    private void Update()
    {
        for (int i = 0; i < hotkeys.Length; i++)
        {
            // Only the first matching key pressed in a frame is handled.
            if (Input.GetKeyDown(hotkeys[i]))
            {
                SelectSlot(i);
                break;
            }
        }
    }

    /// <summary>
    /// Selects the slot at the given hotkey index (0-8).
    /// </summary>
    public void SelectSlot(int index)
    {
        // Out-of-range indices, including hotkeys past the current slot count, are ignored and
        // keep the current selection.
        if (index < 0 || index >= hotbarSlots.Count)
            return;

        selectedIndex = index;
        UpdateSelectionVisuals();
    }

    private void UpdateSelectionVisuals()
    {
        for (int i = 0; i < hotbarSlots.Count; i++)
        {
            hotbarSlots[i].ToggleSelection(i == selectedIndex);
        }
    }

    /// <summary>
    /// Returns the currently selected slot, or null if nothing is selected.
    /// </summary>
    public Slot GetSelectedSlot()
    {
        if (selectedIndex >= 0 && selectedIndex < hotbarSlots.Count)
            return hotbarSlots[selectedIndex].backendSlot;
        return null;
    }

    /// <summary>
    /// Returns just the item of the currently selected slot.
    /// </summary>
    public ItemData GetSelectedItem()
    {
        return GetSelectedSlot()?.Item;
    }

    /// <summary>
    /// Returns the currently selected index, or -1 if nothing is selected.
    /// </summary>
    public int GetSelectedIndex()
    {
        return selectedIndex;
    }

    private void InitializeHotbar()
    {
        // Prevent the location bug if minSlots is somehow configured to 0
        if (minNumOfSlots <= 0) return;

        // The first slot sits at the parent's origin, and every other slot is placed edge to edge
        // relative to it.
        HotbarSlot initialSlot = Instantiate(slotPrefab, slotParent);
        initialSlot.ClearSlot();
        ApplyRandomVisuals(initialSlot);
        initialSlot.transform.localPosition = Vector3.zero;
        hotbarSlots.Add(initialSlot);

        leftmostSlot = initialSlot;
        rightmostSlot = initialSlot;

        // For minNumOfSlots = 4: i=1 adds right, i=2 adds left, i=3 adds right, giving one slot
        // left of the first and two right of it.
        for (int i = 1; i < minNumOfSlots; i++)
        {
            if (i % 2 != 0) AddSlotRight();
            else AddSlotLeft();
        }

        // The additions above counted themselves as extras; zeroing the counters makes the initial
        // slots impossible to erase.
        extraSlotsLeft = 0;
        extraSlotsRight = 0;
        UpdateArrowPositions();

        // selectedIndex is still -1 during the loop, so left additions did not shift it; selecting
        // 0 picks the leftmost slot.
        if (hotbarSlots.Count > 0)
            SelectSlot(0);
    }

    private void UpdateArrowPositions()
    {
        if (leftmostSlot != null)
            leftResizeArrow.position = leftmostSlot.LeftEdge.position;

        if (rightmostSlot != null)
            rightResizeArrow.position = rightmostSlot.RightEdge.position;
    }

    private void ApplyRandomVisuals(HotbarSlot slot)
    {
        // An empty sprite list passes null, which SetVisuals treats as keeping the prefab's
        // sprite.
        Sprite randomBg = backgroundSprites.Count > 0 ? backgroundSprites[Random.Range(0, backgroundSprites.Count)] : null;
        Sprite randomBox = boundingBoxSprites.Count > 0 ? boundingBoxSprites[Random.Range(0, boundingBoxSprites.Count)] : null;
        slot.SetVisuals(randomBg, randomBox);
    }

    public bool AddSlotLeft()
    {
        if (hotbarSlots.Count >= maxNumOfSlots) return false;

        HotbarSlot newSlot = Instantiate(slotPrefab, slotParent);
        newSlot.ClearSlot();
        ApplyRandomVisuals(newSlot);

        // offset runs from the new slot's right edge to its pivot; adding it to the current left
        // edge puts the new right edge exactly on that edge, whatever the slot width.
        Vector3 offset = newSlot.transform.position - newSlot.RightEdge.position;
        newSlot.transform.position = leftmostSlot.LeftEdge.position + offset;

        hotbarSlots.Insert(0, newSlot);
        leftmostSlot = newSlot;
        extraSlotsLeft++;

        // Shift selected index since everything moved right
        if (selectedIndex >= 0)
        {
            // The selected slot moved one place right in the list, so its index follows it; for
            // example 2 becomes 3.
            selectedIndex++;
            UpdateSelectionVisuals();
        }

        UpdateArrowPositions();
        return true;
    }

    public bool AddSlotRight()
    {
        if (hotbarSlots.Count >= maxNumOfSlots) return false;

        HotbarSlot newSlot = Instantiate(slotPrefab, slotParent);
        newSlot.ClearSlot();
        ApplyRandomVisuals(newSlot);

        // Mirror of AddSlotLeft: the new slot's left edge is placed on the current rightmost right
        // edge. Appending leaves existing indices unchanged.
        Vector3 offset = newSlot.transform.position - newSlot.LeftEdge.position;
        newSlot.transform.position = rightmostSlot.RightEdge.position + offset;
        hotbarSlots.Add(newSlot);
        rightmostSlot = newSlot;
        extraSlotsRight++;

        UpdateArrowPositions();
        return true;
    }

    public bool EraseSlotLeft()
    {
        // Only extras may be erased, so initial slots are never removed here.
        if (extraSlotsLeft <= 0) return false;

        HotbarSlot slotToDelete = hotbarSlots[0];
        hotbarSlots.RemoveAt(0);
        Destroy(slotToDelete.gameObject);
        leftmostSlot = hotbarSlots[0];
        extraSlotsLeft--;

        // Adjust selected index
        if (selectedIndex == 0)
            selectedIndex = -1;       // Selected slot was deleted
        else if (selectedIndex > 0)
            selectedIndex--;          // Everything shifted left

        // Redraws every slot so the indicator matches the adjusted index, including switching it
        // off when the selected slot was erased.
        UpdateSelectionVisuals();
        UpdateArrowPositions();
        return true;
    }

    public bool EraseSlotRight()
    {
        // Slots left of the removed end keep their indices, so only a selection of the removed
        // last slot needs handling.
        if (extraSlotsRight <= 0) return false;

        int lastIndex = hotbarSlots.Count - 1;
        HotbarSlot slotToDelete = hotbarSlots[lastIndex];
        hotbarSlots.RemoveAt(lastIndex);
        Destroy(slotToDelete.gameObject);
        rightmostSlot = hotbarSlots[hotbarSlots.Count - 1];
        extraSlotsRight--;

        // Deselect if the selected slot was deleted
        if (selectedIndex == lastIndex)
            selectedIndex = -1;

        UpdateSelectionVisuals();
        UpdateArrowPositions();
        return true;
    }
}

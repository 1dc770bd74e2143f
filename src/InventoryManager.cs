/*
 * Builds a rows-by-columns grid of slot objects and keeps two parallel arrays: backendSlots hold
 * the item and amount, uiSlots hold the on-screen InventorySlot at the same index. Every change
 * writes the backend slot first and then calls UpdateVisuals on the matching UI slot, so the two
 * stay in step. Start generates the grid, hides the panel, and only then grants the starting list,
 * because AddItem needs the arrays to exist. AddItem tops up matching material stacks before
 * filling empty slots and returns whatever did not fit. SwapSlots and DropItem act on indices sent
 * from the UI, and DropItem turns a slot's contents into a world object before emptying the slot.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// MonoBehaviour responsible for generating and managing the visual UI grid. It acts as the central hub for 
/// inventory operations, utilizing a "Dual-Array" architecture to decouple logical data from visual components. 
/// It also handles Runtime prefab instantiation and synchronization between the UI and the logical grid.
/// <para>The full inventory is built at <see cref="Start"/> from <see cref="numberOfRows"/> x <see cref="numberOfColumns"/>.
/// To show only a subset of the grid for a playtest, just shrink one of those two inspector fields -- e.g. <c>3 x 16</c>
/// renders 3 rows of 16, total 48 slots. <strong>Do NOT toggle child-slot SetActive()</strong>: <see cref="GenerateGrid"/>
/// positions each slot via per-slot edge-snapping (<c>Object.Instantiate</c> -&gt; <c>localPosition = Vector3.zero</c>
/// for the top-left, then each subsequent slot copies the previous slot's <c>RightEdge</c>/<c>BottomEdge</c>), so
/// disabling any slot's GameObject shifts every neighbour and corrupts both the visible grid layout and the
/// slot-index &lt;-&gt; grid-(row,col) mapping. The clean path is grid-shape scripting.</para>
/// </summary>
public class InventoryManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake by the first manager that wakes; slots and the cheat component reach the
    /// inventory through it.
    /// </summary>
    public static InventoryManager Instance { get; private set; }

    [Header("Drop Settings")]
    [SerializeField] private Transform playerCamera;
    [Tooltip("Assign the empty Transform located outside the player's collider here.")]
    [SerializeField] private Transform dropPoint;
    /// <summary>
    /// Both forces are applied as impulses in DropItem: throwForce scales the camera-forward
    /// direction and upwardThrowForce is added straight up.
    /// </summary>
    [SerializeField] private float throwForce = 3f;
    [SerializeField] private float upwardThrowForce = 2f;


    /// <summary>
    /// Both must be positive, or GenerateGrid returns before allocating uiSlots and backendSlots.
    /// </summary>
    [SerializeField] private int numberOfRows = 0;
    [SerializeField] private int numberOfColumns = 0;
    [SerializeField] private InventorySlot slotPrefab;
    [SerializeField] private RectTransform inventoryPanel;
    [SerializeField] private List<Sprite> backgroundSprites = new List<Sprite>();
    [SerializeField] private List<Sprite> boundingBoxSprites = new List<Sprite>();
    /// <summary>
    /// Index i in uiSlots and backendSlots is the same grid cell, computed as row * numberOfColumns
    /// + col.
    /// </summary>
    private InventorySlot[] uiSlots;
    private Slot[] backendSlots;

    [Header("Starting Inventory")]
    [Tooltip("Items granted to the player at level start, applied AFTER the grid is generated. " +
             "Uses the existing AddItem path -- behaves exactly like normal pickups (same stacking, same UI refresh). " +
             "Leftover when the grid is full is logged as a warning.")]
    public List<StartingItemEntry> startingInventory = new List<StartingItemEntry>();

    [System.Serializable]
    public struct StartingItemEntry
    {
        [Tooltip("ItemData asset to grant at level start.")]
        public ItemData item;
        [Tooltip("How many to grant. Materials stack up to maxStackAmount per slot; equipment occupies one slot per unit.")][Min(1)]
        public int amount;
    }

    [Header("Debug")]
    [Tooltip("Verbose log for AddItem stacking + slot assignments.")]
    public bool debugInventoryLogs = false;
    private void Awake()
    {
        // A second manager destroys its whole GameObject, so the first Instance is kept.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    private void Start()
    {
        GenerateGrid();
        ToggleInventory(false);
        GrantStartingInventory();
    }

    /// <summary>Walks <see cref="startingInventory"/> and feeds each entry through <see cref="AddItem"/>. Must run after GenerateGrid so the slot arrays exist.</summary>
    private void GrantStartingInventory()
    {
        // An empty or null list grants nothing.
        if (startingInventory == null || startingInventory.Count == 0) return;

        for (int i = 0; i < startingInventory.Count; i++)
        {
            StartingItemEntry entry = startingInventory[i];
            // Entries with no item or a non-positive amount are skipped rather than passed to
            // AddItem.
            if (entry.item == null || entry.amount <= 0) continue;

            int leftover = AddItem(entry.item, entry.amount);
            if (leftover > 0)
                Debug.LogWarning($"[InventoryManager] Starting inventory: dropped " +
                                 $"{leftover}/{entry.amount} of '{entry.item.itemName}' " +
                                 $"(grid full). Increase rows/columns or trim the list.", this);
        }
    }

    private void GenerateGrid()
    {
        if (numberOfRows <= 0 || numberOfColumns <= 0) return;

        int totalSlots = numberOfRows * numberOfColumns;
        uiSlots = new InventorySlot[totalSlots];
        backendSlots = new Slot[totalSlots];

        InventorySlot[,] spawnedSlots = new InventorySlot[numberOfRows, numberOfColumns];

        for (int row = 0; row < numberOfRows; row++)
        {
            for (int col = 0; col < numberOfColumns; col++)
            {
                // Row-major numbering: with 16 columns, row 2, column 3 gets index 35.
                int index = (row * numberOfColumns) + col;
                backendSlots[index] = new Slot(index);
                InventorySlot newSlot = Instantiate(slotPrefab, inventoryPanel);
                newSlot.Initialize(index);
                // Each slot draws its own random background and bounding-box sprite; an empty list
                // passes null, which SetVisuals ignores.
                Sprite bgSprite = backgroundSprites.Count > 0 
                ? backgroundSprites[Random.Range(0, backgroundSprites.Count)] 
                : null;

            Sprite bboxSprite = boundingBoxSprites.Count > 0 
                ? boundingBoxSprites[Random.Range(0, boundingBoxSprites.Count)] 
                : null;
                newSlot.SetVisuals(bgSprite, bboxSprite);

                RectTransform slotRect = newSlot.GetComponent<RectTransform>();
                // Centred anchors and pivot make transform.position the slot's middle, which the
                // edge offsets below rely on.
                slotRect.anchorMin = new Vector2(0.5f, 0.5f);
                slotRect.anchorMax = new Vector2(0.5f, 0.5f);
                slotRect.pivot = new Vector2(0.5f, 0.5f);

                // Only the top-left slot takes a fixed position; every other slot is placed from a
                // neighbour that was spawned earlier in the same loop.
                if (row == 0 && col == 0)
                {
                    newSlot.transform.localPosition = Vector3.zero;
                }
                else if (col > 0) 
                {
                    InventorySlot leftSlot = spawnedSlots[row, col - 1];

                    
                    // Distance from this slot's centre to its own left edge; adding it to the left
                    // neighbour's right edge makes the two edges meet.
                    Vector3 slotToEdgeOffset = newSlot.transform.position - newSlot.LeftEdge.position;

                    
                    newSlot.transform.position = leftSlot.RightEdge.position + slotToEdgeOffset;
                }
                else if (row > 0 && col == 0) 
                {
                    InventorySlot topSlot = spawnedSlots[row - 1, 0];

                    
                    // Same idea vertically: the first slot of each row hangs its top edge on the
                    // bottom edge of the slot above.
                    Vector3 slotToEdgeOffset = newSlot.transform.position - newSlot.TopEdge.position;

                    
                    newSlot.transform.position = topSlot.BottomEdge.position + slotToEdgeOffset;
                }

                spawnedSlots[row, col] = newSlot;
                uiSlots[index] = newSlot;
            }
        }

        // Slots were laid out from the panel's origin, so the whole block is then shifted to sit
        // centred on the panel.
        CenterEntireGrid(spawnedSlots);
    }

    private void CenterEntireGrid(InventorySlot[,] grid)
    {
        
        // Extents come from the first row and first column only, so the width and height assume
        // all slots are the same size.
        float leftX = grid[0, 0].LeftEdge.position.x;
        float rightX = grid[0, numberOfColumns - 1].RightEdge.position.x;

        float topY = grid[0, 0].TopEdge.position.y;
        float bottomY = grid[numberOfRows - 1, 0].BottomEdge.position.y;

        // For example, leftX -300 and rightX 500 give a centre x of 100; with the panel at x 0,
        // every slot then moves by -100.
        Vector3 gridCenter = new Vector3(
            (leftX + rightX) / 2f,
            (topY + bottomY) / 2f,
            grid[0, 0].transform.position.z
        );

        
        Vector3 gridOffset = inventoryPanel.position - gridCenter;

        
        for (int i = 0; i < uiSlots.Length; i++)
        {
            if (uiSlots[i] != null)
            {                
                uiSlots[i].transform.position += gridOffset; 
            }
        }
    }

    public void ToggleInventory(bool state)
    {
        if (inventoryPanel != null)
        {
            inventoryPanel.gameObject.SetActive(state);
        }
    }

    public Transform DragParent => inventoryPanel;

    /// <summary>
    /// Out-of-range indices return null, and callers such as DropItem and InventorySlot check for
    /// that.
    /// </summary>
    public Slot GetBackendSlot(int index)
    {
        if (index >= 0 && index < backendSlots.Length)
        {
            return backendSlots[index];
        }
        return null;
    }

    public void SwapSlots(int indexA, int indexB)
    {
        // Invalid or identical indices leave both slots and their visuals untouched.
        if (indexA < 0 || indexA >= backendSlots.Length || indexB < 0 || indexB >= backendSlots.Length) return;
        if (indexA == indexB) return;

        Slot slotA = backendSlots[indexA];
        Slot slotB = backendSlots[indexB];

        // The source contents are copied out first, because slotA is overwritten before slotB is
        // filled.
        ItemData tempItem = slotA.Item;
        int tempAmount = slotA.Amount;

        if (slotB.Item != null)
        {
            slotA.SetItem(slotB.Item, slotB.Amount);
        }
        else
        {
            slotA.Clear();
        }

        if (tempItem != null)
        {
            slotB.SetItem(tempItem, tempAmount);
        }
        else
        {
            slotB.Clear();
        }

        // Both UI slots are refreshed, since either one may have become empty.
        uiSlots[indexA].UpdateVisuals(slotA);
        uiSlots[indexB].UpdateVisuals(slotB);
    }
    public int AddItem(ItemData itemToAdd, int amountToAdd)
    {
        if (debugInventoryLogs)
        {
            string itemName = itemToAdd != null ? itemToAdd.itemName : "<null>";
            string iconName = (itemToAdd != null && itemToAdd.itemIcon != null) ? itemToAdd.itemIcon.name : "<null>";
            Debug.Log(
                $"[Inventory] AddItem called. item='{itemName}' icon='{iconName}' " +
                $"amount={amountToAdd} type={(itemToAdd != null ? itemToAdd.itemType.ToString() : "<null>")} " +
                $"maxStack={(itemToAdd != null ? itemToAdd.maxStackAmount : 0)}",
                this);
        }

        // Only materials try to merge into existing stacks; equipment goes straight to the
        // empty-slot loop.
        if (itemToAdd.itemType == ItemType.Material)
        {
            for (int i = 0; i < backendSlots.Length; i++)
            {
                // Stacks are filled in index order. With maxStack 20, a slot holding 15 and 10 to
                // add, 5 are added here and the remaining 5 move on to the next slot.
                if (backendSlots[i].Item == itemToAdd && backendSlots[i].Amount < itemToAdd.maxStackAmount)
                {
                    int added = Mathf.Min(itemToAdd.maxStackAmount - backendSlots[i].Amount, amountToAdd);
                    backendSlots[i].SetItem(itemToAdd, backendSlots[i].Amount + added);
                    uiSlots[i].UpdateVisuals(backendSlots[i]);
                    if (debugInventoryLogs)
                    {
                        Debug.Log($"[Inventory] Stacked into slot[{i}]. " +
                                  $"added={added} newSlotAmount={backendSlots[i].Amount} " +
                                  $"remaining={amountToAdd - added}", this);
                    }
                    amountToAdd -= added;

                    // Returns once the whole amount has been absorbed by existing stacks, without
                    // touching empty slots.
                    if (amountToAdd <= 0) return 0;
                }
            }
        }

        while (amountToAdd > 0)
        {
            int emptyIndex = GetFirstEmptySlotIndex();

            // The return value is the amount that did not fit; units already placed during this
            // call stay in the inventory.
            if (emptyIndex == -1)
            {
                Debug.LogWarning("Inventory is full!");
                return amountToAdd;
            }

            // Materials fill new slots in chunks of up to maxStackAmount, so 45 wood with maxStack
            // 20 becomes 20, 20 and 5. Equipment always takes one slot per unit.
            int amountInSlot = itemToAdd.itemType == ItemType.Material
                ? Mathf.Min(amountToAdd, itemToAdd.maxStackAmount)
                : 1;

            backendSlots[emptyIndex].SetItem(itemToAdd, amountInSlot);
            uiSlots[emptyIndex].UpdateVisuals(backendSlots[emptyIndex]);
            if (debugInventoryLogs)
            {
                Debug.Log($"[Inventory] Assigned to empty slot[{emptyIndex}]. " +
                          $"item='{itemToAdd.itemName}' amountInSlot={amountInSlot} " +
                          $"remaining={amountToAdd - amountInSlot}", this);
            }
            amountToAdd -= amountInSlot;
        }

        return 0;
    }

    private int GetFirstEmptySlotIndex()
    {
        // Returns the lowest-index slot with no item, which is the top-left-most free cell in
        // reading order, or -1 when every slot is filled.
        for (int i = 0; i < backendSlots.Length; i++)
        {
            if (backendSlots[i].Item == null)
            {
                return i;
            }
        }
        return -1;
    }

    public void DropItem(int index)
    {
        Slot backendSlot = GetBackendSlot(index);
        if (backendSlot == null || backendSlot.Item == null) return;

        if (backendSlot.Item.dropPrefab == null)
        {
            Debug.LogWarning($"Cannot drop '{backendSlot.Item.itemName}': No Drop Prefab assigned in the ScriptableObject!");
            return;
        }

        if (dropPoint == null)
        {
            Debug.LogError("Drop Point Transform is not assigned in the InventoryManager!");
            return;
        }

        GameObject spawnedObject = Instantiate(
            backendSlot.Item.dropPrefab, 
            dropPoint.position, 
            dropPoint.rotation 
        );
        
        // Velocity is cleared before the throw, so the spawned object moves only from the impulses
        // below.
        if (spawnedObject.TryGetComponent<Rigidbody>(out Rigidbody rb))
        {
            rb.linearVelocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
            
            Vector3 throwDirection = playerCamera.forward;
            // Any downward pitch of the camera is removed, so the throw never aims below
            // horizontal.
            throwDirection.y = Mathf.Max(0f, throwDirection.y);
            throwDirection.Normalize();

            Vector3 throwDirectionWithForce = throwDirection * throwForce + Vector3.up * upwardThrowForce;
            rb.AddForce(throwDirectionWithForce, ForceMode.Impulse);
            
            // Each axis gets an independent random spin impulse between -5 and 5.
            float randomSpinForce = 5f;
            Vector3 randomTorque = new Vector3(
                Random.Range(-randomSpinForce, randomSpinForce),
                Random.Range(-randomSpinForce, randomSpinForce),
                Random.Range(-randomSpinForce, randomSpinForce)
            );
            rb.AddTorque(randomTorque, ForceMode.Impulse);
        }

        // The pickup receives the whole stack, so dropping a slot of 12 spawns a single object
        // carrying 12.
        if (spawnedObject.TryGetComponent<PickableObject>(out PickableObject pickable))
        {
            pickable.itemData = backendSlot.Item;
            pickable.amount = backendSlot.Amount;
        }

        // The slot is cleared only after its item and amount have been copied to the spawned
        // object.
        backendSlot.Clear();
        uiSlots[index].UpdateVisuals(backendSlot);
    }
}

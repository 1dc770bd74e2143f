/*
 * Keeps the held weapon in step with the hotbar selection. Each frame, Update compares the
 * selected item with the last equipped one. On a change, EquipWeapon destroys the old instance and
 * spawns the new item's prefab under the mount point's child that Transform.Find returns for the
 * item name. The first trigger collider in the spawned object is stored and disabled, and other
 * code turns it on and off through SetWeaponColliderState. One static Instance is kept, and a
 * later copy destroys its GameObject.
 */
using UnityEngine;

public class WeaponHandler : MonoBehaviour
{
    public static WeaponHandler Instance { get; private set; }

    [Header("References")]
    [Tooltip("The parent object (e.g., 'Hold Transform') containing all empty 'Container' GameObjects.")]
    public Transform weaponMountPoint;

    private GameObject currentWeaponInstance;
    private Collider currentWeaponCollider;

    // Track what is currently equipped
    private ItemData currentEquippedItem;

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
    }

    void Update()
    {
        if (HotbarManager.Instance == null) return;

        ItemData newlySelectedItem = HotbarManager.Instance.GetSelectedItem();

        // Only equip if the selected item has actually changed
        if (newlySelectedItem != currentEquippedItem)
        {
            EquipWeapon(newlySelectedItem);
        }
    }

    private void EquipWeapon(ItemData itemData)
    {
        if (currentWeaponInstance != null)
        {
            Destroy(currentWeaponInstance);
            currentWeaponInstance = null;
            currentWeaponCollider = null;
        }

        // Recorded even for null or prefab-less items, so Update does not re-equip the same
        // selection every frame.
        currentEquippedItem = itemData;

        if (itemData == null || itemData.equippedPrefab == null)
        {
            return;
        }

        // Find the container object by matching the item's name
        Transform container = weaponMountPoint.Find(itemData.itemName);
        if (container != null)
        {
            currentWeaponInstance = Instantiate(itemData.equippedPrefab, container);
            
            // Force it active in case the prefab is saved inactive
            currentWeaponInstance.SetActive(true);

            // Reposition it just in case
            currentWeaponInstance.transform.localPosition = Vector3.zero;
            currentWeaponInstance.transform.localRotation = Quaternion.identity;
            currentWeaponInstance.transform.localScale = Vector3.one; 

            UpdateWeaponCollider(currentWeaponInstance);
        }
        else
        {
            Debug.LogWarning($"[WeaponHandler] No child object named '{itemData.itemName}' found under {weaponMountPoint.name}");
        }
    }

    private void UpdateWeaponCollider(GameObject weaponObj)
    {
        // Only the first trigger collider is kept, and it starts disabled. If none is a trigger,
        // currentWeaponCollider stays null and SetWeaponColliderState does nothing.
        Collider[] cols = weaponObj.GetComponentsInChildren<Collider>();
        foreach (Collider c in cols)
        {
            if (c.isTrigger)
            {
                currentWeaponCollider = c;
                currentWeaponCollider.enabled = false;
                break;
            }
        }
    }

    public void SetWeaponColliderState(bool state)
    {
        if (currentWeaponCollider != null)
        {
            currentWeaponCollider.enabled = state;
        }
    }

    public bool HasWeaponEquipped()
    {
        // True only when a prefab was instantiated, so an item with no matching container counts
        // as unequipped.
        return currentWeaponInstance != null;
    }
}

/*
 * Each frame, O and P add a hotbar slot left or right and K and L erase one, through the
 * HotbarManager singleton.
 */
using UnityEngine;

public class HotbarTester : MonoBehaviour
{
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.O))
            HotbarManager.Instance.AddSlotLeft();

        if (Input.GetKeyDown(KeyCode.P))
            HotbarManager.Instance.AddSlotRight();

        if (Input.GetKeyDown(KeyCode.K))
            HotbarManager.Instance.EraseSlotLeft();

        if (Input.GetKeyDown(KeyCode.L))
            HotbarManager.Instance.EraseSlotRight();
    }
}

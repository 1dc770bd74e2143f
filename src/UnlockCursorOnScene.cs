using UnityEngine;

public class UnlockCursorOnScene : MonoBehaviour
{
    void Start()
    {
        // Unlock and show cursor
        Cursor.lockState = CursorLockMode.None;
        // Unlocking alone can leave a hidden cursor, and menus need it visible.
        Cursor.visible = true;

        // In case Time.timeScale was set to 0 in pause menu
        Time.timeScale = 1f;
    }
}

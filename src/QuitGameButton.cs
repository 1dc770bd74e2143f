/*
 * Exposes a method a UI button can call to log and quit.
 */
using UnityEngine;

public class QuitGameButton : MonoBehaviour
{
    public void QuitGame()
    {
        Debug.Log("QUIT GAME");

        Application.Quit();
    }
}

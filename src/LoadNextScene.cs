using UnityEngine;
using UnityEngine.SceneManagement;
/// <summary>
/// Basic scene-switching utility script that wraps scene loading and application quitting commands. 
/// Used to handle level loading and safe application exit during development.
/// </summary>
public class LoadNextScene : MonoBehaviour
{
    [Header("Scene To Load")]
    public string nextSceneName = "Main_Menu"; 

    public void LoadScene()
    {
        // A null or empty name is logged as an error instead of being passed to SceneManager.
        if (string.IsNullOrEmpty(nextSceneName))
        {
            Debug.LogError("Next scene name is empty!");
            return;
        }

        SceneManager.LoadScene(nextSceneName);
    }

    public void QuitGame()
    {
        Debug.Log("Quit Game");
        // Application.Quit has no effect in the Editor, so only the log line shows up there.
        Application.Quit();
    }
}

/*
 * Loads the named scene once the PlayableDirector on the same GameObject stops. Awake caches the
 * director, and OnEnable and OnDisable add and remove the stopped handler. That handler calls
 * LoadScene, which loads at most once.
 */
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class TimelineSceneLoader : MonoBehaviour
{
    [Header("Scene To Load")]
    public string nextSceneName = "MainMenu";

    private PlayableDirector director;
    private bool hasLoaded = false;

    void Awake()
    {
        director = GetComponent<PlayableDirector>();

        if (director == null)
        {
            Debug.LogError("No PlayableDirector found on this GameObject!");
            return;
        }
    }

    void OnEnable()
    {
        if (director != null)
        {
            director.stopped += OnTimelineFinished;
        }
    }

    void OnDisable()
    {
        if (director != null)
        {
            director.stopped -= OnTimelineFinished;
        }
    }

    void OnTimelineFinished(PlayableDirector d)
    {
        LoadScene();
    }

    void LoadScene()
    {
        if (hasLoaded)
            return;

        // Set before loading, so a second stopped event cannot start another load.
        hasLoaded = true;
        SceneManager.LoadScene(nextSceneName);
    }
}

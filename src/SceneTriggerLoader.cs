/*
 * Loads a scene when a collider with the required tag enters this trigger, at most once unless
 * loadOnlyOnce is off.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneTriggerLoader : MonoBehaviour
{
    [Header("Scene Settings")]
    [Tooltip("Name of the scene to load.")]
    public string sceneToLoad;

    [Header("Detection")]
    [Tooltip("Only objects with this tag can trigger the load.")]
    public string requiredTag = "Player";

    [Header("Options")]
    public bool loadOnlyOnce = true;

    private bool hasLoaded;

    private void OnTriggerEnter(Collider other)
    {
        if (hasLoaded && loadOnlyOnce)
            return;

        if (!other.CompareTag(requiredTag))
            return;

        if (string.IsNullOrEmpty(sceneToLoad))
        {
            Debug.LogError("SceneTriggerLoader: sceneToLoad is empty!", this);
            return;
        }

        // Set only after the checks pass, so an empty scene name logs an error without using up
        // the single load.
        hasLoaded = true;
        SceneManager.LoadScene(sceneToLoad);
    }
}

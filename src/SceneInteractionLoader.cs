/*
 * Loads a named scene when a player-tagged collider is inside this object's trigger and the
 * interact key is pressed. A world-space prompt is shown only while such a collider is inside.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class SceneInteractionLoader : MonoBehaviour
{
    [Header("Scene")]
    [Tooltip("Exact scene name from Build Settings")]
    public string sceneToLoad = "NextScene";

    [Header("Interaction")]
    public KeyCode interactKey = KeyCode.E;

    [Tooltip("Required player tag")]
    public string playerTag = "Player";

    [Header("3D Text")]
    [Tooltip("3D TextMeshPro object in world")]
    public TextMeshPro interactText;

    private bool playerInside = false;

    private void Start()
    {
        if (interactText != null)
        {
            interactText.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Key presses count only between a matching OnTriggerEnter and OnTriggerExit.
        if (!playerInside)
            return;

        if (Input.GetKeyDown(interactKey))
        {
            LoadScene();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!other.CompareTag(playerTag))
            return;

        playerInside = true;

        // Show prompt text
        if (interactText != null)
        {
            interactText.gameObject.SetActive(true);
            // The key's enum name forms the prompt, so KeyCode.E gives "E to Enter".
            interactText.text = $"{interactKey} to Enter";
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (!other.CompareTag(playerTag))
            return;

        playerInside = false;

        // Hide prompt text
        if (interactText != null)
        {
            interactText.gameObject.SetActive(false);
        }
    }

    public void LoadScene()
    {
        // Undoes any pause first, since timeScale carries into the loaded scene.
        Time.timeScale = 1f;
        SceneManager.LoadScene(sceneToLoad);
    }
}

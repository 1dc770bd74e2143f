/*
 * Lets the player start this NPC's dialogue by pressing E while inside its trigger collider,
 * showing a prompt while in range. The dialogue is handed to the scene's DialogueManager along
 * with a callback; when the last sentence ends, that callback reports talkId to QuestManager and
 * then raises onDialogueFinished.
 */
using UnityEngine;
using UnityEngine.Events;

public class DialogueTrigger : MonoBehaviour
{
    public DialogueData dialogue;
    public GameObject pressEText;

    [Tooltip("String key matched against Talk-type QuestObjective.targetId, reported when this " +
             "trigger's dialogue ends. Leave empty for plain NPCs that just talk.")]
    public string talkId;

    [Header("On Dialogue Finished (optional)")]
    [Tooltip("Fires once when the LAST line of THIS trigger's dialogue ends. " +
             "Wire reusable actions: SceneFlowManager.LoadSceneByName, " +
             "PlayableDirector.Play, QuestManager.StartQuest, GameObject.SetActive, etc. " +
             "Leave empty for plain NPCs that just talk.")]
    public UnityEvent onDialogueFinished;

    /// <summary>
    /// Set only by trigger enter and exit of a collider tagged Player.
    /// </summary>
    bool playerNear;
    DialogueManager dialogueManager;

    void Start()
    {
        // Looked up once at Start; if none exists, pressing E only logs an error.
        dialogueManager = FindObjectOfType<DialogueManager>();

        if (pressEText != null)
            pressEText.SetActive(false);

        Debug.Log("DialogueTrigger active");
    }

    void Update()
    {
        if (playerNear && Input.GetKeyDown(KeyCode.E))
        {
            Debug.Log("E PRESSED");

            if (dialogueManager != null)
            {
                // Passing this method as the callback means each completed run reports the talk
                // and raises the event once.
                dialogueManager.StartDialogue(dialogue, InvokeOnDialogueFinished);
            }
            else
            {
                Debug.LogError("DialogueManager NOT FOUND");
            }
        }
    }

    void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            Debug.Log("PLAYER DETECTED");

            playerNear = true;

            if (pressEText != null)
                pressEText.SetActive(true);
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            Debug.Log("PLAYER LEFT");

            playerNear = false;

            if (pressEText != null)
                pressEText.SetActive(false);
        }
    }

    // Forwards the one-shot callback fired by DialogueManager.EndDialogue()
    // when this trigger's dialogue finishes, and reports the talk to the quests.
    void InvokeOnDialogueFinished()
    {
        // Runs before the UnityEvent, so the talk is reported first; an empty talkId is still
        // reported.
        QuestManager.Instance?.ReportTalk(talkId);
        onDialogueFinished?.Invoke();
    }
}

using System.Collections;
using UnityEngine;
using TMPro;

public class DialogueManager : MonoBehaviour
{
    [Header("UI")]
    public GameObject dialoguePanel;
    public TMP_Text dialogueText;

    [Header("Typing")]
    public float typingSpeed = 0.03f;

    private string[] currentSentences;
    private int currentIndex;
    private bool isTyping;
    private bool sentenceFinished;
    private Coroutine typingCoroutine;

    // Callback fired when the LAST sentence of the current dialogue finishes.
    // Allows DialogueTrigger to chain any follow-up behaviour (load scene,
    // start cinematic, enable quest, etc.) without hardcoding it inside the
    // dialogue system. One-shot: cleared immediately after firing.
    private System.Action onEndedCallback;

    void Update()
    {
        // Space input is ignored while the panel is hidden, so no dialogue is advanced outside a
        // conversation.
        if (!dialoguePanel.activeSelf)
            return;

        if (Input.GetKeyDown(KeyCode.Space))
        {
            // The first press completes the sentence currently typing and a second press advances;
            // one press never skips a sentence.
            if (isTyping)
            {
                StopCoroutine(typingCoroutine);

                dialogueText.text = currentSentences[currentIndex];

                isTyping = false;
                sentenceFinished = true;
            }
            else if (sentenceFinished)
            {
                NextSentence();
            }
        }
    }

    /// <summary>
    /// A call made while a dialogue is open replaces its sentences and its callback, so the earlier
    /// callback never fires.
    /// </summary>
    public void StartDialogue(DialogueData dialogue, System.Action onEnded = null)
    {
        dialoguePanel.SetActive(true);

        // The sentence array must be non-empty; index 0 is read immediately in ShowSentence.
        currentSentences = dialogue.sentences;
        currentIndex = 0;
        onEndedCallback = onEnded;

        ShowSentence();
    }

    void ShowSentence()
    {
        // Stopping the running typer prevents two coroutines from appending to the same text.
        if (typingCoroutine != null)
            StopCoroutine(typingCoroutine);

        typingCoroutine =
            StartCoroutine(TypeSentence(currentSentences[currentIndex]));
    }

    IEnumerator TypeSentence(string sentence)
    {
        dialogueText.text = "";

        isTyping = true;
        sentenceFinished = false;

        foreach (char letter in sentence.ToCharArray())
        {
            dialogueText.text += letter;

            yield return new WaitForSeconds(typingSpeed);
        }

        isTyping = false;
        sentenceFinished = true;
    }

    void NextSentence()
    {
        currentIndex++;

        // Stepping past the last sentence ends the dialogue; this is the only path that fires the
        // end callback.
        if (currentIndex >= currentSentences.Length)
        {
            EndDialogue();
            return;
        }

        ShowSentence();
    }

    void EndDialogue()
    {
        dialoguePanel.SetActive(false);

        // One-shot fire: snapshot the callback locally and null the field BEFORE
        // invoking, so a callback that itself starts a new dialogue (very common
        // for "next-stage NPC" patterns) cannot accidentally inherit it.
        var cb = onEndedCallback;
        onEndedCallback = null;
        cb?.Invoke();
    }
}

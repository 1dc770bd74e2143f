/*
 * Reveals a message in the text one character at a time, waiting speed seconds after each. Calling
 * Show again stops the running reveal and restarts from an empty text.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class Typewriter : MonoBehaviour
{
    public TMP_Text textUI;
    public float speed = 0.03f;

    private Coroutine routine;

    public void Show(string message)
    {
        if (routine != null)
            StopCoroutine(routine);

        routine = StartCoroutine(Type(message));
    }

    IEnumerator Type(string message)
    {
        textUI.text = "";

        for(int i = 0; i < message.Length; i++)
        {
            textUI.text += message[i];
            yield return new WaitForSeconds(speed);
        }
    }
}

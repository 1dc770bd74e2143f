/*
 * Types scheduled lines into a TextMeshPro label one character per speed seconds, starting each
 * line once the time accumulated since updating began reaches its startTime.
 */
using UnityEngine;
using TMPro;
using System.Collections;

public class CinematicTextController : MonoBehaviour
{
    [System.Serializable]
    public class Line
    {
        [TextArea]
        public string text;
        /// <summary>
        /// Measured from the first Update, not from the previous line; only the current index is
        /// checked, so lines must be in ascending startTime order.
        /// </summary>
        public float startTime;
    }

    public TMP_Text textUI;
    public float speed = 0.03f;

    public Line[] lines;
    private float timer;
    private int index = 0;

    Coroutine routine;

    void Update()
    {
        if (index >= lines.Length)
            return;

        timer += Time.deltaTime;

        // At most one line starts per frame, and starting one stops the previous typing where it
        // is.
        if (timer >= lines[index].startTime)
        {
            Play(lines[index].text);
            index++;
        }
    }

    void Play(string message)
    {
        if (routine != null)
            StopCoroutine(routine);

        routine = StartCoroutine(Type(message));
    }

    IEnumerator Type(string message)
    {
        textUI.text = "";

        foreach (char c in message)
        {
            textUI.text += c;
            yield return new WaitForSeconds(speed);
        }
    }
}

/*
 * Serializable list of sentences that DialogueManager shows in order.
 */
using UnityEngine;

[System.Serializable]
public class DialogueData
{
    [TextArea(3, 6)]
    public string[] sentences;
}

/*
 * Shows the panel with the configured message while a collider tagged Player is inside this
 * trigger, and hides it when that collider leaves.
 */
using UnityEngine;
using TMPro;

public class AreaMessageTrigger : MonoBehaviour
{
    [Header("UI")]
    public GameObject messagePanel;
    public TMP_Text messageText;

    [Header("Message")]
    [TextArea(2, 4)]
    public string message;

    void Start()
    {
        // Starts hidden so the message appears only after the player enters.
        if (messagePanel != null)
        {
            messagePanel.SetActive(false);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            messagePanel.SetActive(true);
            messageText.text = message;
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            messagePanel.SetActive(false);
        }
    }

}

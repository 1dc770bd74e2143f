using UnityEngine;

public class QuestKillReporter : MonoBehaviour
{
}

/*
 * Forwards trigger enter, stay and exit events from a ghost mesh to its BuildingPlacement owner,
 * which tracks blocking overlaps.
 */
using UnityEngine;

public class GhostTriggerSink : MonoBehaviour
{
    [HideInInspector] public BuildingPlacement owner;
    void OnTriggerEnter(Collider other) { owner?.NotifyTriggerEnter(other); }
    void OnTriggerExit(Collider other)   { owner?.NotifyTriggerExit(other); }
    void OnTriggerStay(Collider other)   { owner?.NotifyTriggerStay(other); }
}

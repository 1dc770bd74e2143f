/*
 * Lets a Player-tagged collider climb inside a trigger volume: entering and leaving flip the
 * FirstPersonController's isClimbing flag, and while inside, the vertical input axis moves its
 * CharacterController straight up or down at climbSpeed.
 */
using UnityEngine;

public class LadderZone : MonoBehaviour
{
    public float climbSpeed = 3f;

    void OnTriggerEnter(Collider other) => SetClimbing(other, true);
    void OnTriggerExit(Collider other) => SetClimbing(other, false);

    // Holds the player's gravity off while it is inside the zone.
    void SetClimbing(Collider other, bool climbing)
    {
        if (!other.CompareTag("Player")) return;
        FirstPersonController fpc = other.GetComponent<FirstPersonController>();
        if (fpc != null) fpc.isClimbing = climbing;
    }

    void OnTriggerStay(Collider other)
    {
        if (!other.CompareTag("Player")) return;
        CharacterController cc = other.GetComponent<CharacterController>();
        if (cc == null) return;
        // Ось Vertical (по умолчанию W/S)
        float vertical = Input.GetAxis("Vertical");
        // The 0.1 dead zone ignores small axis values, so slight input drift does not move the
        // player.
        if (Mathf.Abs(vertical) > 0.1f)
        {
            // Вертикальное смещение
            Vector3 climb = Vector3.up * vertical * climbSpeed;
            cc.Move(climb * Time.deltaTime);
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ActionManager : MonoBehaviour
{
    public static ActionManager Instance;

    private bool actionInProgress;
    private ItemData selectedItem;

    /// <summary>
    /// The first instance becomes the singleton; any later one destroys its whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        actionInProgress = false; // Initialize actionInProgress
    }

    public void PerformAction(Animator animator, float colliderActivationDelay)
    {
        if (actionInProgress)
        {
            return; // If an action is already in progress, do not start a new one
        }

        selectedItem = HotbarManager.Instance.GetSelectedItem();
        if (selectedItem == null || string.IsNullOrEmpty(selectedItem.animationTrigger) || actionInProgress)
            return;

        // Stays true until the coroutine finishes, which blocks new actions for the whole
        // animation.
        actionInProgress = true;
        animator.SetTrigger(selectedItem.animationTrigger);

        // The coroutine pauses at its first yield, so the collider is switched off below before it
        // can be switched on.
        StartCoroutine(ActionAnimationInterface(animator, colliderActivationDelay));

        // Disable collider at the start of the animation
        WeaponHandler.Instance.SetWeaponColliderState(false);
    }

    private IEnumerator ActionAnimationInterface(Animator animator, float colliderActivationDelay)
    {
        // Reading the state in the same frame as SetTrigger would still report the previous state.
        yield return null; // Wait at least one frame for the animation to start

        AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        float animationDuration = stateInfo.length;

        // Calculate when to enable the collider
        float enableColliderTime = Mathf.Clamp(colliderActivationDelay, 0, animationDuration);
        // Delay 0.3 with a 1.2 s clip: collider on at 0.3, action ends 0.9 s later.
        float remainingDuration = animationDuration - enableColliderTime;

        // Wait until it's time to enable the collider
        yield return new WaitForSeconds(enableColliderTime);
        WeaponHandler.Instance.SetWeaponColliderState(true);

        // Ensure the coroutine waits for the animation to play out fully
        yield return new WaitForSeconds(remainingDuration);
        // Disable collider again at the end, so a swing that hit nothing leaves no live weapon behind
        WeaponHandler.Instance.SetWeaponColliderState(false);

        // Once both the animation and collider are done, mark the action as completed
        actionInProgress = false;
    }

    public bool IsActionInProgress()
    {
        return actionInProgress;
    }
}

using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Simple image-visibility toggle script. Designed to be attached to Unity Buttons in the main menu. 
/// Allows showing, hiding, or toggling the visibility of UI GameObjects (such as images, contact lists, 
/// or main menu boards) on click.
/// </summary>
public class ShowImageButton : MonoBehaviour
{
    [Header("Image To Show")]
    public GameObject targetImage;

    /// <summary>
    /// Every time this object is enabled, the target is hidden, so each visit starts with it
    /// hidden.
    /// </summary>
    private void OnEnable()
    {
        if (targetImage != null)
        {
            targetImage.SetActive(false);
        }
    }
    public void ShowImage()
    {
        if (targetImage != null)
        {
            targetImage.SetActive(true);
        }
    }
    public void HideImage()
    {
        if (targetImage != null)
        {
            targetImage.SetActive(false);
        }
    }

    public void ToggleImage()
    {
        if (targetImage != null)
        {
            // The toggle reads activeSelf, so a target that is active but under an inactive parent
            // is switched off.
            targetImage.SetActive(!targetImage.activeSelf);
        }
    }

}

/*
 * Moves an object's renderers onto an outline layer while it is highlighted and puts them back
 * afterwards. Two sources can ask for the highlight: the global indicator events and
 * SetExternalHighlight callers. EvaluateHighlightState ORs them, so layers change only when the
 * combined result flips. Original layers are recorded once in Start, so a restore writes back the
 * layers seen at that moment.
 */
using UnityEngine;

public class OutlineHighlighter : MonoBehaviour
{
    [Header("Outline Settings")]
    public int outlineLayer = 7;
    public bool includeChildRenderers = true;
    public bool swapGameObjectLayer = false;

    private Renderer[] renderers;
    private int[] originalRendererLayers;
    private int originalGameObjectLayer;

    private bool isEventHighlighted = false;
    private bool isExternalHighlighted = false;
    private bool isCurrentlyHighlighted = false;

    void Start()
    {
        CollectRenderers();
        originalGameObjectLayer = gameObject.layer;
    }

    void OnEnable()
    {
        IndicatorController.OnIndicatorShown += HandleIndicatorShown;
        IndicatorController.OnIndicatorHidden += HandleIndicatorHidden;
        // Puts back a requested highlight that OnDisable took off.
        EvaluateHighlightState();
    }

    void OnDisable()
    {
        IndicatorController.OnIndicatorShown -= HandleIndicatorShown;
        IndicatorController.OnIndicatorHidden -= HandleIndicatorHidden;

        // Restores the original layers so a disabled object is not left on the outline layer. The
        // indicator's events are missed while disabled, so its highlight is dropped too.
        isEventHighlighted = false;
        if (isCurrentlyHighlighted)
            SetHighlighted(false);
    }

    public void SetExternalHighlight(bool on)
    {
        if (isExternalHighlighted == on)
            return;

        isExternalHighlighted = on;
        EvaluateHighlightState();
    }

    private void HandleIndicatorShown(Transform target)
    {
        // Every shown indicator re-decides this flag. If it points at another object, such as a
        // sibling, shouldHighlight is false and an earlier event highlight here is cleared.
        bool shouldHighlight = target == transform || target.IsChildOf(transform);

        if (isEventHighlighted == shouldHighlight)
            return;

        isEventHighlighted = shouldHighlight;
        EvaluateHighlightState();
    }

    private void HandleIndicatorHidden()
    {
        if (!isEventHighlighted)
            return;

        isEventHighlighted = false;
        EvaluateHighlightState();
    }

    private void EvaluateHighlightState()
    {
        bool shouldBeHighlighted = isEventHighlighted || isExternalHighlighted;

        if (isCurrentlyHighlighted == shouldBeHighlighted)
            return;

        SetHighlighted(shouldBeHighlighted);
    }

    private void SetHighlighted(bool on)
    {
        isCurrentlyHighlighted = on;

        if (renderers == null)
            return;

        for (int i = 0; i < renderers.Length; i++)
        {
            Renderer r = renderers[i];
            if (r == null) continue;

            // Indexes line up with renderers as captured, so each renderer's GameObject returns to
            // the layer it had at Start.
            r.gameObject.layer = on ? outlineLayer : originalRendererLayers[i];
        }

        if (swapGameObjectLayer)
            gameObject.layer = on ? outlineLayer : originalGameObjectLayer;
    }

    private void CollectRenderers()
    {
        // The true argument also gathers renderers on inactive children, so they switch layers as
        // well. Null slots record 0 but are skipped when layers are set.
        renderers = includeChildRenderers
            ? GetComponentsInChildren<Renderer>(true)
            : GetComponents<Renderer>();

        originalRendererLayers = new int[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            originalRendererLayers[i] = renderers[i] != null
                ? renderers[i].gameObject.layer
                : 0;
        }
    }
}

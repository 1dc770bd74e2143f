using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Events;

/// <summary>
/// Allgemeine HP-Komponente für Player + Enemies + Bosse.
///
/// Anzeige-Modi:
///  - StagedSprites  – HP-Balken besteht aus N Sprites in einer Liste; je nach currentHealth
///                     wird das passende Sprite als ImageSprite gesetzt (kein Fill!).
///  - ImageFill      – Legacy: Image Type = Filled, fillAmount = currentHealth/maxHealth.
///
/// Empfohlener Aufbau (StagedSprites):
///  Canvas (WorldSpace oder OverlayCanvas)
///   └ HealthBar
///       ├ Background   (Image, optional)
///       ├ Stages       (Image mit Sprites – Reihenfolge definiert die HP-Stufen)
///       └ Label        (Text, optional, "120 / 120")
/// </summary>
public class HealthSystem : MonoBehaviour
{
    /// <summary>
    /// Chooses how RefreshUI draws the bar; the label and full-health hiding apply in both modes.
    /// </summary>
    public enum HealthDisplayMode
    {
        StagedSprites,   // Sprites tauschen statt fillen
        ImageFill        // Legacy: Image Fill Amount
    }

    // ---------------------------------------------------------------------
    [Header("Health")]
    [SerializeField] private float maxHealth = 100f;
    /// <summary>
    /// Any negative value starts at maxHealth; otherwise clamped to [0, maxHealth] in Awake and
    /// OnValidate.
    /// </summary>
    [SerializeField] private float startHealth = -1f;        // -1 ⇒ voll

    [Header("Display mode")]
    [Tooltip("StagedSprites swaps healthStageImage.sprite between healthStageSprites. " +
             "ImageFill (legacy) drives healthBarFill.fillAmount.")]
    [SerializeField] private HealthDisplayMode displayMode = HealthDisplayMode.StagedSprites;

    // --- StagedSprites mode ---
    [Header("UI - Staged Sprites")]
    [Tooltip("UI Image whose sprite is swapped on each health change.")]
    [SerializeField] private Image healthStageImage;

    [Tooltip("Ordered stage sprites. Index 0 = empty, last index = full health.")]
    [SerializeField] private List<Sprite> healthStageSprites = new List<Sprite>();

    [Tooltip("Hide the Image at stage 0 (dead).")]
    [SerializeField] private bool hideImageAtStageZero = false;

    // --- ImageFill mode (legacy) ---
    [Header("UI - Image Fill (legacy)")]
    [Tooltip("UI Image with Image.Type = Filled. Only used when displayMode = ImageFill.")]
    [SerializeField] private Image healthBarFill;

    // --- shared ---
    [Header("UI - Shared (optional)")]
    [Tooltip("Optional TMP text label, e.g. '100 / 100'.")]
    [SerializeField] private TMP_Text healthLabel;

    [Tooltip("If assigned, the whole bar GameObject is hidden when health is at max.")]
    [SerializeField] private GameObject healthBarRoot;
    [SerializeField] private bool hideBarAtFullHealth = false;

    [Header("Behaviour")]
    [Tooltip("Minimum seconds between two damage ticks from the same source.")]
    [SerializeField] private float damageCooldown;
    [SerializeField] private bool destroyOnDeath = false;

    [Header("Events")]
    public UnityEvent<float> onDamaged;      // amount
    public UnityEvent<float> onHealed;       // amount
    public UnityEvent<float> onHealthChanged; // normalized 0-1
    public UnityEvent onDeath;

    // ---------------------------------------------------------------------
    private float currentHealth;
    private bool isDead;
    /// <summary>
    /// Starts far in the past so the first hit always passes the cooldown check, even at Time.time
    /// 0.
    /// </summary>
    private float lastDamageTime = -999f;

    public float MaxHealth => maxHealth;
    public float CurrentHealth => currentHealth;
    public float Normalized => maxHealth > 0 ? currentHealth / maxHealth : 0f;
    public bool IsDead => isDead;

    // ----------------------------------------------------------------- API
    private void Awake()
    {
        // Negative startHealth means full; e.g. maxHealth 100 with startHealth 150 clamps to 100.
        currentHealth = startHealth < 0 ? maxHealth : Mathf.Clamp(startHealth, 0, maxHealth);
        RefreshUI();
    }

    public void TakeDamage(float amount)
    {
        if (isDead || amount <= 0) return;
        // The cooldown is global to this component, not per source: any hit within damageCooldown
        // of the last accepted one is dropped.
        if (Time.time - lastDamageTime < damageCooldown) return;

        lastDamageTime = Time.time;
        // Floors at 0, so onDamaged reports the requested amount, not the health actually lost.
        currentHealth = Mathf.Max(0f, currentHealth - amount);
        onDamaged?.Invoke(amount);
        onHealthChanged?.Invoke(Normalized);
        RefreshUI();

        // Die runs after the events and UI refresh, so listeners see 0 health before onDeath.
        if (currentHealth <= 0f) Die();
    }

    public void Heal(float amount)
    {
        if (isDead || amount <= 0) return;
        float before = currentHealth;
        currentHealth = Mathf.Min(maxHealth, currentHealth + amount);
        // Reports the amount actually healed; e.g. 95/100 healed by 20 reports 5.
        onHealed?.Invoke(currentHealth - before);
        onHealthChanged?.Invoke(Normalized);
        RefreshUI();
    }

    public void SetMaxHealth(float newMax, bool refill = false)
    {
        // maxHealth never drops below 1, which keeps Normalized from dividing by zero here.
        maxHealth = Mathf.Max(1, newMax);
        if (refill) currentHealth = maxHealth;
        else currentHealth = Mathf.Min(currentHealth, maxHealth);
        onHealthChanged?.Invoke(Normalized);
        RefreshUI();
    }

    public void Revive(float healthOverride = -1)
    {
        // Clears the death flag unconditionally, so this also works as a plain health reset on a
        // living object; onDeath can fire again later.
        isDead = false;
        currentHealth = healthOverride < 0 ? maxHealth : Mathf.Clamp(healthOverride, 0, maxHealth);
        onHealthChanged?.Invoke(Normalized);
        RefreshUI();
    }

    // ----------------------------------------------------------------- Helpers
    private void Die()
    {
        // Guards against a second onDeath or Destroy if Die is reached again.
        if (isDead) return;
        isDead = true;
        onDeath?.Invoke();
        if (destroyOnDeath) Destroy(gameObject);
    }

    private void RefreshUI()
    {
        switch (displayMode)
        {
            case HealthDisplayMode.StagedSprites: RefreshStagedSprite(); break;
            case HealthDisplayMode.ImageFill:     RefreshImageFill_LEGACY(); break;
        }

        if (healthLabel != null)
            healthLabel.text = $"{Mathf.CeilToInt(currentHealth)} / {Mathf.CeilToInt(maxHealth)}";

        if (healthBarRoot != null && hideBarAtFullHealth)
            healthBarRoot.SetActive(Normalized < 0.999f);
    }

    /// <summary>
    /// Picks the sprite from healthStageSprites that corresponds to the current health ratio.
    /// Stage indices: 0 = empty, count-1 = full. Between stages the ratio is rounded
    /// to the nearest stage.
    /// </summary>
    private void RefreshStagedSprite()
    {
        if (healthStageImage == null) return;
        if (healthStageSprites == null || healthStageSprites.Count == 0) return;

        // Rounds to the nearest stage; e.g. 5 sprites at 60% gives 0.6*4 = 2.4, index 2. Only an
        // exact 0 ratio lands on index 0 when rounding down from below 0.125 with 5 stages.
        int stageCount = healthStageSprites.Count;
        // Map normalized ∈ [0,1] to the nearest stage index.
        int targetIndex = Mathf.Clamp(
            Mathf.RoundToInt(Normalized * (stageCount - 1)),
            0, stageCount - 1);
        Sprite target = healthStageSprites[targetIndex];

        // Fallback: if the chosen stage has no sprite assigned, search downwards for one.
        if (target == null)
        {
            // Searches only downward so an unassigned stage never shows more health than there is;
            // if none is found the current sprite stays.
            for (int i = targetIndex - 1; i >= 0; --i)
                if (healthStageSprites[i] != null) { target = healthStageSprites[i]; break; }
        }

        if (target != null) healthStageImage.sprite = target;

        // With hideImageAtStageZero the Image is shown again as soon as health rounds above stage
        // 0.
        if (hideImageAtStageZero)
            healthStageImage.enabled = (targetIndex > 0);
        else if (!healthStageImage.enabled)
            healthStageImage.enabled = true;
    }

    private void RefreshImageFill_LEGACY()
    {
        if (healthBarFill != null) healthBarFill.fillAmount = Normalized;
    }

    /// <summary>
    /// External accessor – useful when a world-space bar script also wants the current stage.
    /// </summary>
    public int GetCurrentStageIndex()
    {
        if (healthStageSprites == null || healthStageSprites.Count == 0) return -1;
        int stageCount = healthStageSprites.Count;
        // Same mapping as RefreshStagedSprite; returns -1 when no stages are configured.
        return Mathf.Clamp(Mathf.RoundToInt(Normalized * (stageCount - 1)), 0, stageCount - 1);
    }

    private void OnValidate()
    {
        // Keeps editor values at least 1 so Normalized stays defined.
        if (maxHealth < 1f) maxHealth = 1f;
        // Edit-mode preview only; at runtime this would overwrite live health.
        if (!Application.isPlaying)
        {
            currentHealth = startHealth < 0 ? maxHealth : Mathf.Clamp(startHealth, 0, maxHealth);
            RefreshUI();
        }
    }
}

/*
 * Exercises HealthSystem and the scripts built on it. It covers damage, healing, max-health
 * changes, death and revival with their events, the fill bar and label, the damage cooldown,
 * staged sprites, a water zone that hurts the Player-tagged body on entry and per tick, delayed
 * respawn, and a death screen whose Retry reloads the scene. Private settings are set with
 * Host.Wire inside each Build callback.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static Scenes;

public class HealthTests : WorldTest
{
    [Fact]
    public void Health()
    {
        // Each event is recorded as a name and value in order, so the final comparison checks both
        // which events fired and their sequence.
        var log = new List<(string, float)>();
        HealthSystem hp = null;
        GameObject bar = null;
        TMP_Text label = null;
        Build("Enemy", g =>
        {
            hp = g.AddComponent<HealthSystem>();
            bar = UiChild(g, "Bar");
            label = Text<TextMeshProUGUI>(g, "Label");
            Host.Wire(hp, "displayMode", HealthSystem.HealthDisplayMode.ImageFill);
            Host.Wire(hp, "healthBarFill", bar.AddComponent<Image>());
            Host.Wire(hp, "healthLabel", label);
            Host.Wire(hp, "healthBarRoot", bar);
            Host.Wire(hp, "hideBarAtFullHealth", true);
            Host.Wire(hp, "destroyOnDeath", true);
            hp.onDamaged.AddListener(a => log.Add(("dmg", a)));
            hp.onHealed.AddListener(a => log.Add(("heal", a)));
            hp.onHealthChanged.AddListener(n => log.Add(("n", n)));
            hp.onDeath.AddListener(() => log.Add(("dead", 0f)));
        });
        Assert.False(bar.activeSelf);
        // Zero damage, negative damage and zero healing are all expected to fire no event.
        hp.TakeDamage(0f);
        hp.TakeDamage(-5f);
        hp.Heal(0f);
        Assert.Empty(log);

        hp.TakeDamage(25f);
        // The fill is current over max: 75 / 100 = 0.75.
        Assert.Equal(0.75f, bar.GetComponent<Image>().fillAmount);
        Assert.Equal("75 / 100", label.text);
        Assert.True(bar.activeSelf);
        // Healing 40 from 75 is capped at 100, so onHealed reports 25 rather than 40, and full
        // health hides the bar again.
        hp.Heal(40f);
        Assert.False(bar.activeSelf);
        // Lowering max to 50 from full health leaves the label at 50 / 50. The log gets only
        // another normalized 1, with no damage or heal event.
        hp.SetMaxHealth(50f);
        Assert.Equal("50 / 50", label.text);
        // 80 damage against 50 health is reported as 80, takes health to 0 and fires one death
        // event. The later 10 damage and 10 heal add nothing to the log.
        hp.TakeDamage(80f);
        hp.TakeDamage(10f);
        hp.Heal(10f);
        Assert.Equal(0f, hp.CurrentHealth);
        // Revive(500) is capped at the max of 50 and logs only the normalized 1.
        hp.Revive(500f);
        Assert.Equal(50f, hp.CurrentHealth);
        Assert.Equal(new[] { ("dmg", 25f), ("n", 0.75f), ("heal", 25f), ("n", 1f), ("n", 1f),
            ("dmg", 80f), ("n", 0f), ("dead", 0f), ("n", 1f) }, log);
        // With destroyOnDeath set, the object is gone after the frame, and Unity's overloaded ==
        // then reports the component as null.
        Host.Frame();
        Assert.True(hp == null);
    }

    [Fact]
    public void DamageCooldownAndStageRounding()
    {
        var sprites = new List<Sprite>();
        for (int i = 0; i < 5; i++) sprites.Add(new Sprite { name = "Stage" + i });
        HealthSystem hp = null;
        Image image = null;
        TMP_Text label = null;
        Build("Player", g =>
        {
            hp = g.AddComponent<HealthSystem>();
            image = UiChild(g, "Stages").AddComponent<Image>();
            label = Text<TextMeshProUGUI>(g, "Label");
            Host.Wire(hp, "damageCooldown", 0.5f);
            Host.Wire(hp, "healthStageImage", image);
            Host.Wire(hp, "healthStageSprites", sprites);
            Host.Wire(hp, "healthLabel", label);
        });
        // Five stage sprites are set, and at full health the last one shows before any frame has
        // run.
        Assert.Equal(sprites[4], image.sprite);
        Host.Frame();
        hp.TakeDamage(10f);
        // Per the note, 20 frames are 0.4 s, so a frame is 0.02 s, and the second hit falls inside
        // the 0.5 s cooldown.
        Host.Frames(20); // 0.4 s after the accepted hit: dropped
        hp.TakeDamage(10f);
        Assert.Equal(90f, hp.CurrentHealth);
        // The third hit is accepted only 0.12 s after the dropped one, so the cooldown counts from
        // the last accepted hit.
        Host.Frames(6); // 0.52 s after the accepted hit, 0.12 s after the dropped one
        hp.TakeDamage(10f);
        Assert.Equal(80f, hp.CurrentHealth);

        // The expected indices match health / max × 4 rounded to the nearest whole number: 60 →
        // 2.4 → 2, 13 → 0.52 → 1, 10 → 0.4 → 0, 74.5 → 2.98 → 3.
        foreach (var (health, stage) in new[] { (60f, 2), (13f, 1), (10f, 0), (74.5f, 3) })
        {
            hp.Revive(health);
            Assert.Equal(sprites[stage], image.sprite);
        }
        // 74.5 health is shown as 75 in the label.
        Assert.Equal("75 / 100", label.text);
    }

    /// <summary>
    /// Builds a solid body with a Rigidbody so it can raise trigger contacts. It is tagged with its
    /// name so the zone can tell the player from other bodies.
    /// </summary>
    static HealthSystem Body(string tag, Vector3 position) => Build(tag, g =>
    {
        g.tag = tag;
        g.transform.position = position;
        g.AddComponent<BoxCollider>();
        g.AddComponent<Rigidbody>();
        g.AddComponent<HealthSystem>();
    }).GetComponent<HealthSystem>();

    [Fact]
    public void WaterDamage()
    {
        Build("Water", g =>
        {
            g.AddComponent<BoxCollider>().isTrigger = true;
            g.GetComponent<BoxCollider>().size = Vector3.one * 4f;
            WaterDamageZone zone = g.AddComponent<WaterDamageZone>();
            Host.Wire(zone, "entryDamage", 10f);
            Host.Wire(zone, "damagePerTick", 5f);
            Host.Wire(zone, "tickInterval", 1f);
        });
        // This Enemy body sits inside the zone from the start and stays at 100, so the zone leaves
        // the non-Player body alone.
        HealthSystem other = Body("Enemy", Vector3.zero);
        HealthSystem player = Body("Player", new Vector3(6f, 0f, 0f));
        Host.Frame();
        Assert.Equal(100f, player.CurrentHealth);

        player.transform.position = Vector3.zero;
        // Entering costs entryDamage once (100 → 90). Ticks then follow each tickInterval: none by
        // 0.9 s, one by 1.1 s (85), and another by 2.1 s (80).
        Host.Frame();
        Assert.Equal(90f, player.CurrentHealth);
        Host.Seconds(0.9f);
        Assert.Equal(90f, player.CurrentHealth);
        Host.Seconds(0.2f);
        Assert.Equal(85f, player.CurrentHealth);
        Host.Seconds(1f);
        Assert.Equal(80f, player.CurrentHealth);

        player.transform.position = new Vector3(6f, 0f, 0f);
        // Three seconds outside the zone bring no ticks.
        Host.Seconds(3f);
        Assert.Equal(80f, player.CurrentHealth);
        Assert.Equal(100f, other.CurrentHealth);
    }

    [Fact]
    public void DeathAndRespawn()
    {
        GameObject player = Build("Player", g =>
        {
            g.tag = "Player";
            g.transform.position = new Vector3(1f, 1f, 2f);
            g.AddComponent<CharacterController>();
            g.AddComponent<HealthSystem>();
            PlayerDeathRespawn respawn = g.AddComponent<PlayerDeathRespawn>();
            respawn.respawnDelay = 1f;
            respawn.respawnHealthPercent = 0.5f;
        });
        HealthSystem hp = player.GetComponent<HealthSystem>();
        Host.Frame();
        Vector3 away = new Vector3(9f, 1f, 9f);
        // Moving and turning the body lets the respawn show up as a return to the start pose,
        // which faces world forward.
        player.transform.SetPositionAndRotation(away, Quaternion.Euler(0f, 90f, 0f));
        hp.TakeDamage(100f);
        Host.Seconds(0.5f);
        hp.Revive();
        // The second death comes 0.5 s into the 1 s delay. The test expects one respawn at 1.1 s
        // after the first death rather than at 1.5 s, and none later.
        hp.TakeDamage(100f); // a second death during the delay
        Assert.Equal(away, player.transform.position);

        Host.Seconds(0.6f);
        Assert.Equal(new Vector3(1f, 1f, 2f), player.transform.position);
        Assert.Equal(Vector3.forward, player.transform.forward);
        Assert.True(player.GetComponent<CharacterController>().enabled);
        Assert.False(hp.IsDead);
        // Respawn health is respawnHealthPercent × max: 0.5 × 100 = 50.
        Assert.Equal(50f, hp.CurrentHealth);

        player.transform.position = away; // no second respawn follows
        Host.Seconds(1f);
        Assert.Equal(away, player.transform.position);
    }

    [Fact]
    public void DeathScreenRetry()
    {
        int loads = 0;
        // The scene factory counts loads and builds a new death screen and player each time, so a
        // reload shows up as a higher count and new objects.
        Host.RegisterScene("Level", () =>
        {
            loads++;
            GameObject screen = Build("DeathScreen", g => UiChild(g, "Retry").AddComponent<Button>());
            Build("Player", g =>
            {
                g.AddComponent<CharacterController>();
                g.AddComponent<HealthSystem>();
                PlayerDeathRespawn respawn = g.AddComponent<PlayerDeathRespawn>();
                respawn.reloadSceneOnDeath = true;
                respawn.deathScreenRoot = screen;
            });
        });
        SceneManager.LoadScene("Level");
        // Two frames let the load finish and the new objects start.
        Host.Frames(2);
        PlayerDeathRespawn first = Object.FindObjectOfType<PlayerDeathRespawn>();
        GameObject deathScreen = first.deathScreenRoot;
        Assert.False(deathScreen.activeSelf);
        // The cursor is locked first so that the death screen's unlock can be seen.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        first.GetComponent<HealthSystem>().TakeDamage(100f);
        // With reloadSceneOnDeath and a death screen, nothing reloads on its own: after 3 s the
        // load count is still 1.
        Host.Seconds(3f); // waits for Retry
        Assert.True(deathScreen.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.Equal(1, loads);

        // Time is frozen before Retry to show that the reload restores timeScale to 1.
        Time.timeScale = 0f;
        deathScreen.GetComponentInChildren<Button>().onClick.Invoke();
        Host.Frames(2);
        Assert.Equal(2, loads);
        Assert.Equal(1f, Time.timeScale);
        // The reload destroys the old player, and the new player's death screen starts hidden.
        Assert.True(first == null);
        Assert.False(Object.FindObjectOfType<PlayerDeathRespawn>().deathScreenRoot.activeSelf);
    }
}

/*
 * Drives the four Hermit Crab skills through a Session for both plugins with a script of input
 * tokens. It then checks the per-tick state transitions in the session log, the fired projectiles,
 * skill stocks, buffs, motor state and position. Both plugins must behave the same except where a
 * theory row gives separate values for chat, damage type or enemy state. StockBomb, also used by
 * LoadTests, is the reference for shell radius and falloff.
 */
using System.IO;
using System.Linq;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

/// <summary>
/// Each skill as a player plays it, through the plugin's Awake and the spawned body: ticks of
/// 0.02 s, level 1 damage 12, attack speed 1 and move speed 7.
/// </summary>
public class SkillTests
{
    /// <summary>
    /// Chat lines the HermitCrab rows expect when the anchor buff is added and removed; CalreTix
    /// rows expect no chat.
    /// </summary>
    private const string Anchor = "Added buff, current count: 1";
    private const string Unanchor = "Removed buff, current count: 0";

    [Theory]
    [InlineData("CalreTix", "CalreTix/HermitPrimary")]
    [InlineData("HermitCrab", "Prefabs/Custom/PlayerHermitProjectile")]
    public void Artillery_lobs_one_shell_onto_the_enemy_in_the_cone(string plugin, string shell)
    {
        Session session = Play(plugin, "e@0,0,30 1 .*80");

        // The shot holds the Weapon machine from tick 1 to tick 72: 71 ticks, or 1.42 s at 0.02 s
        // a tick.
        Assert.Equal(new[] { "1: Weapon Idle -> HermitPrimary", "72: Weapon HermitPrimary -> Idle" }, States(session, "Weapon"));
        FireProjectileInfo info = Assert.Single(Host.FiredProjectiles);
        // Damage 42 is 3.5 times the level 1 damage of 12, and the radius is twice the stock
        // bomb's.
        AssertShell(info, shell, 2, 42, DamageType.BypassBlock);
        Vector3 velocity = info.rotation * Vector3.forward * info.speedOverride;
        Assert.Equal(40, new Vector2(velocity.x, velocity.z).magnitude, 3);
        // With x staying 0, a horizontal speed of 40 covers the 30 units to the enemy in 0.75 s.
        float flight = 30 / velocity.z;
        // Drag-free projectile motion under Physics.gravity; landing exactly on the enemy shows
        // the launch angle solves the arc.
        Vector3 landing = info.position + velocity * flight + Physics.gravity * (0.5f * flight * flight);
        Assert.Equal(0, landing.x, 3);
        Assert.Equal(0, landing.y, 3);
        Assert.Equal(30, landing.z, 3);
    }

    [Theory]
    [InlineData("CalreTix")]
    [InlineData("HermitCrab")]
    public void Artillery_fires_nothing_and_ends_at_once_with_the_enemy_outside_the_cone(string plugin)
    {
        Session session = Play(plugin, "e@30,0,30 1 .*5");

        Assert.Empty(Host.FiredProjectiles);
        // The enemy at (30, 0, 30) is 45 degrees off the forward axis, and the state leaves on the
        // next tick.
        Assert.Equal(new[] { "1: Weapon Idle -> HermitPrimary", "2: Weapon HermitPrimary -> Idle" }, States(session, "Weapon"));
    }

    [Theory]
    [InlineData("CalreTix")]
    [InlineData("HermitCrab")]
    public void Artillery_held_down_fires_once_until_the_shot_is_over(string plugin)
    {
        // Holding for 71 ticks, the length of one shot above, still yields a single shell.
        Play(plugin, "e@0,0,30 1*71");

        Assert.Single(Host.FiredProjectiles);
    }

    [Theory]
    [InlineData("CalreTix", "CalreTix/HermitSecondary", DamageType.BypassBlock | DamageType.AOE)]
    [InlineData("HermitCrab", "Prefabs/Custom/PlayerHermitProjectile", DamageType.BypassBlock | DamageType.LunarSecondaryRootOnHit)]
    public void Spout_fires_straight_down_spends_its_stock_for_five_seconds_and_lifts_in_the_air(string plugin, string shell, DamageType damageType)
    {
        Session session = Play(plugin, "2 .*40");

        FireProjectileInfo info = Assert.Single(Host.FiredProjectiles);
        // Damage 72 is six times the level 1 damage of 12, and the radius is three times the stock
        // bomb's.
        AssertShell(info, shell, 3, 72, damageType);
        Assert.Equal(session.Body.corePosition, info.position);
        // The shell leaves from the body's core at 40 units/s straight down.
        Assert.True((info.rotation * Vector3.forward * info.speedOverride - new Vector3(0, -40, 0)).magnitude < 0.001f);
        Assert.Equal(0, session.Body.GetComponent<SkillLocator>().secondary.stock);
        // Five seconds is 250 ticks: the stock is still empty after 40 + 204 ticks and back after
        // 10 more.
        session.Play(".*204");
        Assert.Equal(0, session.Body.GetComponent<SkillLocator>().secondary.stock);
        session.Play(".*10");
        Assert.Equal(1, session.Body.GetComponent<SkillLocator>().secondary.stock);

        Session airborne = Play(plugin, "j .*3 2");
        // Firing in the air sets the body's upward velocity to 24.
        Assert.Equal(24, airborne.Body.GetComponent<CharacterMotor>().velocity.y);
    }

    [Theory]
    [InlineData("CalreTix", new string[0])]
    [InlineData("HermitCrab", new[] { Anchor })]
    public void Burrow_anchors_on_the_ground_and_does_nothing_in_the_air(string plugin, string[] chat)
    {
        Session session = Play(plugin, "4 .*55 w*20");

        // Digging runs from tick 2 to tick 53 (51 ticks, 1.02 s) before the body anchors.
        Assert.Equal(new[] { "2: Body GenericCharacterMain -> HermitSpecial", "53: Body HermitSpecial -> HermitAnchored" }, States(session, "Body"));
        Assert.Equal(1, session.Body.GetBuffCount(RoR2Content.Buffs.ElephantArmorBoost));
        Assert.False(session.Body.GetComponent<CharacterMotor>().enabled);
        // Walk input after anchoring leaves the body at the origin while the motor is disabled.
        Assert.Equal(Vector3.zero, session.Body.transform.position);
        Assert.Equal(chat, Host.ChatMessages);

        Session airborne = Play(plugin, "j .*3 4 .*5");
        // Airborne, HermitSpecial exits on the next tick without the armor buff and without
        // stopping the motor.
        Assert.Equal(new[] { "6: Body GenericCharacterMain -> HermitSpecial", "7: Body HermitSpecial -> GenericCharacterMain" }, States(airborne, "Body"));
        Assert.Equal(0, airborne.Body.GetBuffCount(RoR2Content.Buffs.ElephantArmorBoost));
        Assert.True(airborne.Body.GetComponent<CharacterMotor>().enabled);
        Assert.Empty(Host.ChatMessages);
    }

    [Theory]
    [InlineData("CalreTix", new string[0])]
    [InlineData("HermitCrab", new[] { Anchor, Unanchor })]
    public void Anchored_skills_return_to_the_anchor_and_unanchoring_frees_the_body(string plugin, string[] chat)
    {
        // Each skill is used from the anchor, then Burrow again unanchors; the enemy at z 30 gives
        // Artillery a target.
        Session session = Play(plugin, "e@0,0,30 4 .*55 1 .*40 2 .*25 3 .*70 4 .*25 w*10");

        Assert.Equal(
            new[]
            {
                "2: Body GenericCharacterMain -> HermitSpecial",
                "53: Body HermitSpecial -> HermitAnchored",
                "58: Body HermitAnchored -> HermitPrimary",
                "94: Body HermitPrimary -> HermitAnchored",
                "99: Body HermitAnchored -> HermitSecondary",
                "118: Body HermitSecondary -> HermitAnchored",
                "125: Body HermitAnchored -> HermitUtility",
                "188: Body HermitUtility -> HermitAnchored",
                "196: Body HermitAnchored -> HermitUnanchor",
                "216: Body HermitUnanchor -> GenericCharacterMain"
            },
            States(session, "Body"));
        // Artillery and Spout each fire one shell; Reposition fires none.
        Assert.Equal(2, Host.FiredProjectiles.Count);
        Assert.Equal(0, session.Body.GetComponent<SkillLocator>().secondary.stock);
        Assert.Equal(0, session.Body.GetBuffCount(RoR2Content.Buffs.ElephantArmorBoost));
        Assert.True(session.Body.GetComponent<CharacterMotor>().enabled);
        // 1.26 matches nine ticks of 0.14 units (move speed 7 times 0.02 s), so the anchored
        // Reposition did not carry the body toward the enemy.
        Assert.Equal(1.26f, session.Body.transform.position.z, 3);
        Assert.Equal(chat, Host.ChatMessages);
    }

    [Theory]
    [InlineData("CalreTix")]
    [InlineData("HermitCrab")]
    public void Anchored_skills_need_stock_and_only_the_one_that_runs_spends_it(string plugin)
    {
        // The second Spout press finds the stock empty, so there is no second shell and no second
        // trip through HermitSecondary.
        Session session = Play(plugin, "4 .*55 2 .*25 2 .*25");

        Assert.Single(Host.FiredProjectiles);
        Assert.Equal(new[] { "HermitAnchored -> HermitSecondary", "HermitSecondary -> HermitAnchored" }, AnchoredStates(session));

        Session together = Play(plugin, "4 .*55");
        SkillLocator skills = together.Body.GetComponent<SkillLocator>();
        // With two utility charges, one secondary charge and both keys pressed together, only
        // HermitUtility runs and only its stock drops.
        skills.utility.stock = 2;
        together.Play("23 .*70");
        Assert.Equal(new[] { "HermitAnchored -> HermitUtility", "HermitUtility -> HermitAnchored" }, AnchoredStates(together));
        Assert.Equal(1, skills.secondary.stock);
        Assert.Equal(1, skills.utility.stock);
    }

    [Theory]
    [InlineData("CalreTix", "GenericCharacterMain")]
    [InlineData("HermitCrab", "StunState")]
    public void Reposition_tunnels_hidden_to_the_node_ahead_and_only_from_the_ground(string plugin, string enemyState)
    {
        Session session = new Session(plugin, TextWriter.Null);
        CharacterBody enemy = Host.PlaceEnemy(new Vector3(0, 0, 20));
        session.Play("3w w .*10");

        Assert.Equal(enemyState, EntityStateMachine.FindByCustomName(enemy.gameObject, "Body").state.GetType().Name);
        // While tunnelling the body is immune and cloaked, and its model is scaled to zero.
        Assert.Equal(1, session.Body.GetBuffCount(RoR2Content.Buffs.Immune));
        Assert.Equal(1, session.Body.GetBuffCount(RoR2Content.Buffs.Cloak));
        Assert.Equal(Vector3.zero, session.Body.GetComponent<ModelLocator>().modelTransform.localScale);
        session.Play(".*60");
        Assert.Equal(new[] { "2: Body GenericCharacterMain -> HermitUtility", "65: Body HermitUtility -> GenericCharacterMain" }, States(session, "Body"));
        // Both buffs drop at tick 37, before the state ends at tick 65.
        Assert.Contains("37: buff bdCloak 1 -> 0", session.Log);
        Assert.Contains("37: buff bdImmune 1 -> 0", session.Log);
        Assert.Equal(new Vector3(0, 0, 30), session.Body.transform.position);
        Assert.Equal(Vector3.one, session.Body.GetComponent<ModelLocator>().modelTransform.localScale);
        Assert.Equal(0, session.Body.GetComponent<SkillLocator>().utility.stock);
        session.Play(".*230");
        // The utility charge returns within the next 230 ticks.
        Assert.Equal(1, session.Body.GetComponent<SkillLocator>().utility.stock);

        Session airborne = Play(plugin, "j .*3 3 .*5");
        Assert.Equal(new[] { "6: Body GenericCharacterMain -> HermitUtility", "7: Body HermitUtility -> GenericCharacterMain" }, States(airborne, "Body"));
        // An airborne press leaves the stock at 1 and grants no immunity.
        Assert.Equal(1, airborne.Body.GetComponent<SkillLocator>().utility.stock);
        Assert.Equal(0, airborne.Body.GetBuffCount(RoR2Content.Buffs.Immune));

        Session interrupted = Play(plugin, "3w w .*10");
        // Forcing the Body machine out mid-tunnel must still remove both buffs and re-enable the
        // motor, so cleanup cannot depend on the state finishing normally.
        EntityStateMachine.FindByCustomName(interrupted.Body.gameObject, "Body").SetNextState(new EntityStates.Idle());
        interrupted.Play(".");
        Assert.Equal(0, interrupted.Body.GetBuffCount(RoR2Content.Buffs.Immune));
        Assert.Equal(0, interrupted.Body.GetBuffCount(RoR2Content.Buffs.Cloak));
        Assert.True(interrupted.Body.GetComponent<CharacterMotor>().enabled);
    }

    /// <summary>
    /// Loads the base game's Hermit Crab bomb synchronously through Addressables, as the reference
    /// for shell radius and falloff.
    /// </summary>
    internal static ProjectileImpactExplosion StockBomb()
    {
        return Addressables.LoadAssetAsync<GameObject>("RoR2/Base/HermitCrab/HermitCrabBombProjectile.prefab").WaitForCompletion().GetComponent<ProjectileImpactExplosion>();
    }

    /// <summary>
    /// Builds a session for the plugin with its log discarded, runs the token script and returns
    /// the session for inspection.
    /// </summary>
    private static Session Play(string plugin, string tokens)
    {
        Session session = new Session(plugin, TextWriter.Null);
        session.Play(tokens);
        return session;
    }

    private static string[] States(Session session, string machine)
    {
        // Transition lines read like "1: Weapon Idle -> HermitPrimary"; matching ": ", the machine
        // name and a space keeps one machine's lines and drops others such as buff changes.
        return session.Log.Where(line => line.Contains(": " + machine + " ")).ToArray();
    }

    private static string[] AnchoredStates(Session session)
    {
        // Skips the transitions into HermitSpecial and HermitAnchored and strips tick and machine,
        // so "58: Body HermitAnchored -> HermitPrimary" becomes "HermitAnchored -> HermitPrimary".
        return States(session, "Body").Skip(2).Select(line => line.Substring(line.IndexOf("Body ") + 5)).ToArray();
    }

    /// <summary>
    /// Compares the fired shell with the stock bomb: prefab name, radius scaled by radiusFactor, no
    /// falloff where the stock has one, damage to three decimals and the exact damage type.
    /// </summary>
    private static void AssertShell(FireProjectileInfo info, string shell, float radiusFactor, float damage, DamageType damageType)
    {
        ProjectileImpactExplosion stock = StockBomb();
        ProjectileImpactExplosion explosion = info.projectilePrefab.GetComponent<ProjectileImpactExplosion>();
        Assert.Equal(shell, info.projectilePrefab.name);
        Assert.Equal(radiusFactor * stock.blastRadius, explosion.blastRadius);
        Assert.Equal(BlastAttack.FalloffModel.None, explosion.falloffModel);
        Assert.NotEqual(BlastAttack.FalloffModel.None, stock.falloffModel);
        Assert.Equal(damage, info.damage, 3);
        Assert.Equal(damageType, info.damageTypeOverride);
    }
}

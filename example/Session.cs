using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

/// <summary>
/// Does the host's part for one plugin: loads it as BepInEx would and prints what it registered,
/// spawns its survivor on flat ground as the local player, plays key presses a fixed tick each and
/// prints each change it sees.
/// </summary>
public class Session
{
    private static readonly BuffDef[] buffDefs = typeof(RoR2Content.Buffs).GetFields(BindingFlags.Public | BindingFlags.Static).Select(field => (BuffDef)field.GetValue(null)).ToArray();
    private readonly TextWriter output;
    private readonly Dictionary<EntityStateMachine, string> states = new Dictionary<EntityStateMachine, string>();
    private readonly Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
    private int projectilesSeen;
    private int messagesSeen;

    public Session(string plugin, TextWriter output)
    {
        this.output = output;
        Host.Reset();
        Host.LoadPlugin(plugin == "CalreTix" ? typeof(CalreTix.MainPlugin) : typeof(HermitCrab.HermitCrab));
        foreach (SurvivorDef survivor in Host.Survivors)
        {
            Print($"survivor {survivor.displayNameToken}: body {survivor.bodyPrefab.name}");
            foreach ((string slot, GenericSkill skill) in Slots(survivor.bodyPrefab))
            {
                Print($"  {slot}: {skill.skillDef.skillNameToken}, icon {skill.skillDef.icon.texture.width} x {skill.skillDef.icon.texture.height}");
            }
        }
        foreach (GameObject projectile in Host.Projectiles)
        {
            ProjectileImpactExplosion explosion = projectile.GetComponent<ProjectileImpactExplosion>();
            Print($"projectile {projectile.name}: blast radius {explosion.blastRadius}, falloff {explosion.falloffModel}");
        }
        Host.SetGroundNodes(from x in Enumerable.Range(-5, 11) from z in Enumerable.Range(-5, 11) select new Vector3(x * 10, 0, z * 10));
        Body = Host.SpawnPlayer(Host.Survivors[0], Vector3.zero);
        Inputs.aimDirection = Vector3.forward;
        Observe(false);
    }

    public CharacterBody Body { get; }

    public InputBankTest Inputs => Body.GetComponent<InputBankTest>();

    public List<string> Log { get; } = new List<string>();

    public int Ticks { get; private set; }

    /// <summary>
    /// Plays the tokens in order: e@x,y,z places an enemy; any other token is a tick with its keys
    /// held (1 to 4 the skills, w forward, j jump, . nothing), *N after it repeats it N times.
    /// </summary>
    public void Play(string tokens)
    {
        foreach (string token in tokens.Split(' ', StringSplitOptions.RemoveEmptyEntries))
        {
            if (token.StartsWith("e@"))
            {
                float[] at = token.Substring(2).Split(',').Select(value => float.Parse(value, CultureInfo.InvariantCulture)).ToArray();
                Host.PlaceEnemy(new Vector3(at[0], at[1], at[2]));
                continue;
            }
            string[] parts = token.Split('*');
            int count = parts.Length > 1 ? int.Parse(parts[1]) : 1;
            for (int i = 0; i < count; i++)
            {
                Inputs.skill1.down = parts[0].Contains('1');
                Inputs.skill2.down = parts[0].Contains('2');
                Inputs.skill3.down = parts[0].Contains('3');
                Inputs.skill4.down = parts[0].Contains('4');
                Inputs.jump.down = parts[0].Contains('j');
                Inputs.moveVector = parts[0].Contains('w') ? Vector3.forward : Vector3.zero;
                Host.Tick();
                Ticks++;
                Observe(true);
            }
        }
    }

    public void Finish()
    {
        CharacterMotor motor = Body.GetComponent<CharacterMotor>();
        Print($"position {Body.transform.position}, velocity {motor.velocity}, motor enabled {motor.enabled}, model scale {Body.GetComponent<ModelLocator>().modelTransform.localScale}");
        Print("buffs: " + string.Join(", ", buffDefs.Select(buff => $"{buff.name} {Body.GetBuffCount(buff)}")));
        Print("stock: " + string.Join(", ", Slots(Body.gameObject).Select(slot => $"{slot.Item1} {slot.Item2.stock}")));
    }

    private static IEnumerable<(string, GenericSkill)> Slots(GameObject body)
    {
        SkillLocator skillLocator = body.GetComponent<SkillLocator>();
        return new[] { ("primary", skillLocator.primary), ("secondary", skillLocator.secondary), ("utility", skillLocator.utility), ("special", skillLocator.special) }.Where(slot => slot.Item2);
    }

    private void Observe(bool print)
    {
        foreach (EntityStateMachine machine in Body.GetComponents<EntityStateMachine>())
        {
            string state = machine.state.GetType().Name;
            if (print && states[machine] != state)
            {
                Print($"{Ticks}: {machine.customName} {states[machine]} -> {state}");
            }
            states[machine] = state;
        }
        foreach (BuffDef buff in buffDefs)
        {
            int count = Body.GetBuffCount(buff);
            if (print && buffs[buff] != count)
            {
                Print($"{Ticks}: buff {buff.name} {buffs[buff]} -> {count}");
            }
            buffs[buff] = count;
        }
        for (; projectilesSeen < Host.FiredProjectiles.Count; projectilesSeen++)
        {
            FireProjectileInfo info = Host.FiredProjectiles[projectilesSeen];
            ProjectileImpactExplosion explosion = info.projectilePrefab.GetComponent<ProjectileImpactExplosion>();
            Print($"{Ticks}: fired {info.projectilePrefab.name}, blast radius {explosion.blastRadius}, falloff {explosion.falloffModel}, damage {info.damage}, damage type {info.damageTypeOverride}, position {info.position}, launch velocity {info.rotation * Vector3.forward * info.speedOverride}");
        }
        for (; messagesSeen < Host.ChatMessages.Count; messagesSeen++)
        {
            Print($"{Ticks}: chat \"{Host.ChatMessages[messagesSeen]}\"");
        }
    }

    private void Print(FormattableString line)
    {
        Print(FormattableString.Invariant(line));
    }

    private void Print(string line)
    {
        Log.Add(line);
        output.WriteLine(line);
    }
}

// Stand-in for the host's part (the game and BepInEx around a plugin), for example/ and tests/ only:
// the content the plugins register, loading a plugin, spawning bodies, ground nodes and ticks.
using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public static class Host
    {
        public static readonly List<GameObject> Bodies = new List<GameObject>();
        public static readonly List<GameObject> Projectiles = new List<GameObject>();
        public static readonly List<SurvivorDef> Survivors = new List<SurvivorDef>();
        public static readonly List<SkillDef> SkillDefs = new List<SkillDef>();
        public static readonly List<SkillFamily> SkillFamilies = new List<SkillFamily>();
        public static readonly List<Type> EntityStates = new List<Type>();
        public static readonly List<FireProjectileInfo> FiredProjectiles = new List<FireProjectileInfo>();
        public static readonly List<string> ChatMessages = new List<string>();

        /// <summary>Clears the scene, the registered content and the stock assets, as a new game would.</summary>
        public static void Reset()
        {
            Bodies.Clear();
            Projectiles.Clear();
            Survivors.Clear();
            SkillDefs.Clear();
            SkillFamilies.Clear();
            EntityStates.Clear();
            FiredProjectiles.Clear();
            ChatMessages.Clear();
            Scene.objects.Clear();
            StockAssets.Clear();
            SceneInfo.instance = new SceneInfo();
        }

        /// <summary>Loads a plugin as BepInEx does: its component on a live object, so that Awake runs.</summary>
        public static BaseUnityPlugin LoadPlugin(Type pluginType)
        {
            BepInPlugin plugin = pluginType.GetCustomAttribute<BepInPlugin>() ?? throw new ArgumentException(pluginType + " is not a BepInEx plugin");
            return (BaseUnityPlugin)new GameObject(plugin.GUID).AddComponent(pluginType);
        }

        /// <summary>Spawns a survivor's body as the local player: player team, with authority.</summary>
        public static CharacterBody SpawnPlayer(SurvivorDef survivor, Vector3 position)
        {
            return Spawn(survivor.bodyPrefab, position, TeamIndex.Player, true);
        }

        /// <summary>Places the stock hermit crab body on the monster team.</summary>
        public static CharacterBody PlaceEnemy(Vector3 position)
        {
            return Spawn(Resources.Load<GameObject>("Prefabs/CharacterBodies/HermitCrabBody"), position, TeamIndex.Monster, false);
        }

        public static void SetGroundNodes(IEnumerable<Vector3> positions)
        {
            SceneInfo.instance.groundNodes.nodes.Clear();
            SceneInfo.instance.groundNodes.nodes.AddRange(positions);
        }

        public static void Tick() => Scene.Tick();

        private static CharacterBody Spawn(GameObject prefab, Vector3 position, TeamIndex team, bool authority)
        {
            GameObject body = UnityEngine.Object.Instantiate(prefab);
            body.transform.position = position;
            body.GetComponent<TeamComponent>().teamIndex = team;
            body.GetComponent<NetworkIdentity>().hasAuthority = authority;
            Scene.StartPending();
            return body.GetComponent<CharacterBody>();
        }
    }
}

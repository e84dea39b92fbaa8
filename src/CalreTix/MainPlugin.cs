/*
 * Registers the mod with BepInEx. In Awake it first builds the playable crab survivor through
 * Modules.Survivors.Init, then makes two enlarged copies of the game's hermit crab bomb
 * projectile. Each copy gets a larger blast radius and no damage falloff, and is added to R2API's
 * content so the game recognizes it. The copies are kept in public static fields, which stay null
 * until Awake has run.
 */
using BepInEx;
using EntityStates;
using EntityStates.HermitCrabMonster;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using System.Runtime.CompilerServices;
using EntityStates.BrotherMonster;
using RoR2.Skills;
using Modules = CalreTix.Modules;

namespace CalreTix
{
    [BepInDependency("com.bepis.r2api")]
    [R2APISubmoduleDependency(new string[]
    {
        "PrefabAPI", "LoadoutAPI", "LoadoutAPI"
    })]

    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]

    public class MainPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "Taldatia.HermitCrab";
        public const string PluginAuthor = "Taldatia";
        public const string PluginName = "HermitCrab";
        public const string PluginVersion = "0.1.1";

        // The primary copy has twice the source blast radius and the secondary has three times.
        public static GameObject hermitPrimaryProjectile;
        public static GameObject hermitSecondaryProjectile;

        public void Awake()
        {
            Modules.Survivors.Init();

            // Cloning leaves the loaded enemy bomb untouched, so the edits below change only this
            // copy. The true argument asks PrefabAPI to register the clone for networking.
            hermitPrimaryProjectile = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/HermitCrab/HermitCrabBombProjectile.prefab").WaitForCompletion(), "CalreTix/HermitPrimary", true);
            hermitPrimaryProjectile.GetComponent<ProjectileImpactExplosion>().blastRadius *= 2f;
            // With no falloff, every target inside the enlarged radius takes full blast damage
            // instead of less toward the edge.
            hermitPrimaryProjectile.GetComponent<ProjectileImpactExplosion>().falloffModel = RoR2.BlastAttack.FalloffModel.None;
            R2API.ContentAddition.AddProjectile(hermitPrimaryProjectile);

            hermitSecondaryProjectile = PrefabAPI.InstantiateClone(Addressables.LoadAssetAsync<GameObject>("RoR2/Base/HermitCrab/HermitCrabBombProjectile.prefab").WaitForCompletion(), "CalreTix/HermitSecondary", true);
            hermitSecondaryProjectile.GetComponent<ProjectileImpactExplosion>().blastRadius *= 3f;
            hermitSecondaryProjectile.GetComponent<ProjectileImpactExplosion>().falloffModel = RoR2.BlastAttack.FalloffModel.None;
            R2API.ContentAddition.AddProjectile(hermitSecondaryProjectile);
        }
    }
}

// Stand-in for the game's skill and projectile types (RoR2.Skills, RoR2.Projectile, HG) and its
// stock assets: the hermit crab body and its bomb, and the bodies the older plugin reads from.
using System.Collections.Generic;
using EntityStates;
using EntityStates.HermitCrab;
using HG.BlendableTypes;
using KinematicCharacterController;
using R2API.Utils;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority;
        public int baseMaxStock = 1, rechargeStock = 1, requiredStock = 1, stockToConsume = 1;
        public float baseRechargeInterval = 1f;
        public bool beginSkillCooldownOnSkillEnd, canceledFromSprinting, cancelSprintingOnActivation, dontAllowPastMaxStocks;
        public bool forceSprintDuringState, fullRestockOnAssign, isCombatSkill, mustKeyPress;
        public string skillName, skillNameToken, skillDescriptionToken;
        public Sprite icon;
    }

    public class SkillFamily : ScriptableObject
    {
        public Variant[] variants = new Variant[0];

        public struct Variant
        {
            public SkillDef skillDef;
            public ViewablesCatalog.Node viewableNode;
        }
    }
}

namespace RoR2.Projectile
{
    public class ProjectileImpactExplosion : MonoBehaviour
    {
        public float blastRadius;
        public BlastAttack.FalloffModel falloffModel;
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public GameObject target;
        public bool crit;
        public float damage;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public bool useFuseOverride;
        public bool useSpeedOverride;
        public float speedOverride;
        public DamageType? damageTypeOverride;
    }

    /// <summary>Keeps each fired projectile for the host to read.</summary>
    public class ProjectileManager
    {
        public static readonly ProjectileManager instance = new ProjectileManager();

        public void FireProjectile(FireProjectileInfo fireProjectileInfo) => Host.FiredProjectiles.Add(fireProjectileInfo);
    }

    public static class Trajectory
    {
        /// <summary>The vertical launch speed that rises by yDisplacement in timeToTarget under gravity.</summary>
        public static float CalculateInitialYSpeed(float timeToTarget, float yDisplacement)
        {
            return yDisplacement / timeToTarget - 0.5f * Physics.gravity.y * timeToTarget;
        }
    }
}

namespace HG.BlendableTypes
{
    public struct BlendableVector3
    {
        public Vector3 value;

        public static implicit operator BlendableVector3(Vector3 value) => new BlendableVector3 { value = value };
    }

    public struct BlendableFloat
    {
        public float value;

        public static implicit operator BlendableFloat(float value) => new BlendableFloat { value = value };
    }
}

namespace RoR2
{
    /// <summary>The game's stock assets, built on first load, the same object for the same key.</summary>
    internal static class StockAssets
    {
        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        internal static Object Load(string key)
        {
            if (loaded.Count == 0)
            {
                Build();
            }
            loaded.TryGetValue(key, out Object asset);
            return asset;
        }

        internal static void Clear() => loaded.Clear();

        private static void Build()
        {
            GameObject bomb = GameObject.Asset("HermitCrabBombProjectile");
            ProjectileImpactExplosion explosion = bomb.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = 5f;
            explosion.falloffModel = BlastAttack.FalloffModel.Linear;
            bomb.AddComponent<NetworkIdentity>();
            loaded["RoR2/Base/HermitCrab/HermitCrabBombProjectile.prefab"] = bomb;

            GameObject crab = Body("HermitCrabBody");
            SkillLocator skillLocator = crab.GetComponent<SkillLocator>();
            skillLocator.primary = Skill(crab, "HermitCrabBodyFireMortar", typeof(FireMortar));
            skillLocator.utility = Skill(crab, "HermitCrabBodyBurrow", typeof(BurrowIn));
            skillLocator.SetFieldValue("allSkills", new[] { skillLocator.primary, skillLocator.utility });
            loaded["RoR2/Base/HermitCrab/HermitCrabBody.prefab"] = loaded["Prefabs/CharacterBodies/HermitCrabBody"] = crab;

            GameObject croco = Body("CrocoBody");
            croco.GetComponent<CameraTargetParams>().cameraParams.standardLocalCameraPos = new Vector3(0f, 0f, -13f);
            loaded["Prefabs/CharacterBodies/CrocoBody"] = croco;
            GameObject huntress = Body("HuntressBody");
            huntress.GetComponent<CharacterBody>().crosshairPrefab = GameObject.Asset("Crosshair");
            loaded["Prefabs/CharacterBodies/HuntressBody"] = huntress;
            GameObject toolbot = Body("ToolbotBody");
            toolbot.GetComponent<CharacterBody>().preferredPodPrefab = GameObject.Asset("SurvivorPod");
            loaded["Prefabs/CharacterBodies/ToolbotBody"] = toolbot;
        }

        private static GameObject Body(string name)
        {
            GameObject body = GameObject.Asset(name);
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseMaxHealth = 400f;
            characterBody.baseDamage = 10f;
            characterBody.baseAttackSpeed = 1f;
            characterBody.baseMoveSpeed = 6f;
            characterBody.baseJumpPower = 15f;
            characterBody.aimOriginTransform = GameObject.Asset("AimOrigin", body.transform).transform;
            characterBody.aimOriginTransform.localPosition = new Vector3(0f, 1.5f, 0f);
            body.AddComponent<CharacterMotor>();
            body.AddComponent<KinematicCharacterMotor>();
            body.AddComponent<CharacterDirection>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<HurtBox>();
            body.AddComponent<SfxLocator>();
            body.AddComponent<SetStateOnHurt>();
            body.AddComponent<Interactor>();
            body.AddComponent<NetworkIdentity>();
            body.AddComponent<CameraTargetParams>().cameraParams = ScriptableObject.CreateInstance<CharacterCameraParams>();
            body.AddComponent<SkillLocator>();
            EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
            machine.customName = "Body";
            machine.initialStateType = machine.mainStateType = new SerializableEntityStateType(typeof(GenericCharacterMain));

            GameObject model = GameObject.Asset("mdl" + name, body.transform);
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            SkinnedMeshRenderer renderer = model.AddComponent<SkinnedMeshRenderer>();
            characterModel.SetFieldValue("mainSkinnedMeshRenderer", renderer);
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer } };
            model.AddComponent<ChildLocator>();
            SkinDef skin = ScriptableObject.CreateInstance<SkinDef>();
            skin.name = "skin" + name + "Default";
            model.AddComponent<ModelSkinController>().skins = new[] { skin };
            ModelLocator modelLocator = body.AddComponent<ModelLocator>();
            modelLocator.modelBaseTransform = modelLocator.modelTransform = model.transform;
            return body;
        }

        private static GenericSkill Skill(GameObject body, string name, System.Type activationState)
        {
            SkillDef skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.name = skillDef.skillNameToken = name;
            skillDef.activationState = new SerializableEntityStateType(activationState);
            skillDef.activationStateMachineName = "Body";
            SkillFamily family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = skillDef } };
            GenericSkill skill = body.AddComponent<GenericSkill>();
            skill.SetFieldValue("_skillFamily", family);
            return skill;
        }
    }
}

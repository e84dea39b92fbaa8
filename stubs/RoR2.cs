// Stand-in for the game's runtime types (RoR2, RoR2.Navigation, KinematicCharacterController):
// bodies and their stats and buffs, the character motor on flat ground, inputs, skill slots,
// targeting, blast attacks, the ground node graph and chat. Sounds and effects do nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using HG.BlendableTypes;
using KinematicCharacterController;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public enum TeamIndex
    {
        None = -1,
        Player,
        Monster
    }

    public enum HullClassification
    {
        Human
    }

    public class CharacterBody : MonoBehaviour
    {
        private static readonly System.Random random = new System.Random();
        private readonly List<BuffDef> buffs = new List<BuffDef>();
        public BodyFlags bodyFlags;
        public string baseNameToken;
        public float baseMaxHealth, levelMaxHealth, baseRegen, levelRegen, baseMaxShield, levelMaxShield;
        public float baseMoveSpeed, levelMoveSpeed, baseAcceleration, baseJumpPower, levelJumpPower;
        public float baseDamage, levelDamage, baseAttackSpeed, levelAttackSpeed, baseCrit, levelCrit, baseArmor, levelArmor;
        public int baseJumpCount;
        public int level = 1;
        public Transform aimOriginTransform;
        public GameObject crosshairPrefab;
        public GameObject preferredPodPrefab;
        public HullClassification hullClassification;

        [Flags]
        public enum BodyFlags
        {
            None = 0,
            ImmuneToExecutes = 4
        }

        /// <summary>
        /// Stats come only from the base value plus the per-level gain times level − 1, so at level
        /// 3 with baseDamage 12 and levelDamage 2.4, damage is 16.8; the game recalculates them
        /// with items and buffs as well, which this stub never does.
        /// </summary>
        public float damage => baseDamage + levelDamage * (level - 1);

        public float attackSpeed => baseAttackSpeed + levelAttackSpeed * (level - 1);

        public float moveSpeed => baseMoveSpeed + levelMoveSpeed * (level - 1);

        public float crit => baseCrit + levelCrit * (level - 1);

        public float jumpPower => baseJumpPower + levelJumpPower * (level - 1);

        public Vector3 footPosition => transform.position;

        public Vector3 corePosition => transform.position + Vector3.up;

        public void AddBuff(BuffDef buffDef) => buffs.Add(buffDef);

        public void RemoveBuff(BuffDef buffDef) => buffs.Remove(buffDef);

        public int GetBuffCount(BuffDef buffDef) => buffs.Count(buff => buff == buffDef);

        public bool RollCrit() => random.NextDouble() * 100.0 < crit;

        /// <summary>
        /// Does nothing here; in the game it widens the crosshair spread.
        /// </summary>
        public void AddSpreadBloom(float value)
        {
        }
    }

    public class CharacterMotor : MonoBehaviour
    {
        public Vector3 velocity;
        public Vector3 moveDirection;
        public bool isGrounded = true;
        public float mass = 100f;
        public float walkSpeedPenaltyCoefficient = 1f;

        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();

        /// <summary>
        /// Moves on flat ground at y = 0 with no colliders. Grounded walking sets horizontal
        /// velocity straight to moveDirection times speed, with no acceleration, and airborne
        /// motion only adds gravity, unlike the game's collision-aware kinematic motor.
        /// </summary>
        private void FixedUpdate()
        {
            if (isGrounded)
            {
                Vector3 walk = moveDirection * (GetComponent<CharacterBody>().moveSpeed * walkSpeedPenaltyCoefficient);
                velocity.x = walk.x;
                velocity.z = walk.z;
            }
            else
            {
                velocity += Physics.gravity * Time.fixedDeltaTime;
            }
            Vector3 position = transform.position + velocity * Time.fixedDeltaTime;
            isGrounded = position.y <= 0f && velocity.y <= 0f;
            if (isGrounded)
            {
                position.y = 0f;
                velocity.y = 0f;
            }
            transform.position = position;
        }
    }

    public class CharacterDirection : MonoBehaviour
    {
    }

    public class InputBankTest : MonoBehaviour
    {
        public ButtonState skill1, skill2, skill3, skill4, jump;
        public Vector3 moveVector;
        public Vector3 aimDirection = Vector3.forward;

        public Vector3 aimOrigin => GetComponent<CharacterBody>().aimOriginTransform.position;

        public struct ButtonState
        {
            public bool down;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        public TeamIndex teamIndex;
    }

    public class HurtBox : MonoBehaviour
    {
    }

    public class HuntressTracker : MonoBehaviour
    {
        public float maxTrackingDistance = 20f;
        public float maxTrackingAngle = 20f;

        /// <summary>The hurt box of another team nearest in angle to the aim ray, within range and angle.</summary>
        public HurtBox GetTrackingTarget()
        {
            // Scans every hurt box in the scene on each call and keeps the one with the smallest
            // angle, while the game's tracker searches on a timer and returns the target it
            // cached.
            InputBankTest inputBank = GetComponent<InputBankTest>();
            TeamIndex team = GetComponent<TeamComponent>().teamIndex;
            HurtBox target = null;
            float targetAngle = maxTrackingAngle;
            foreach (HurtBox hurtBox in Scene.FindAll<HurtBox>())
            {
                Vector3 toHurtBox = hurtBox.transform.position - inputBank.aimOrigin;
                float angle = Vector3.Angle(inputBank.aimDirection, toHurtBox);
                if (hurtBox.GetComponent<TeamComponent>().teamIndex != team && toHurtBox.magnitude <= maxTrackingDistance && angle <= targetAngle)
                {
                    target = hurtBox;
                    targetAngle = angle;
                }
            }
            return target;
        }
    }

    public class SfxLocator : MonoBehaviour
    {
        public string barkSound = "";
    }

    public class SetStateOnHurt : MonoBehaviour
    {
        public bool canBeHitStunned = true;
    }

    public class Interactor : MonoBehaviour
    {
        public float maxInteractionDistance = 1f;
    }

    public class CameraTargetParams : MonoBehaviour
    {
        public CharacterCameraParams cameraParams;
    }

    public class CharacterCameraParams : ScriptableObject
    {
        public CharacterCameraParamsData data;
        public Vector3 standardLocalCameraPos;
        public float pivotVerticalOffset;
    }

    public struct CharacterCameraParamsData
    {
        public BlendableVector3 idealLocalCameraPos;
        public BlendableFloat pivotVerticalOffset;
    }

    public class SkillLocator : MonoBehaviour
    {
        private GenericSkill[] allSkills = new GenericSkill[0];
        public GenericSkill primary, secondary, utility, special;
    }

    public class GenericSkill : MonoBehaviour
    {
        private SkillFamily _skillFamily;
        private float rechargeStopwatch;
        public int stock;

        public SkillFamily skillFamily => _skillFamily;

        /// <summary>The family's default variant.</summary>
        public SkillDef skillDef => _skillFamily.variants[0].skillDef;

        public int maxStock => skillDef.baseMaxStock;

        private void Awake()
        {
            stock = maxStock;
        }

        private void FixedUpdate()
        {
            if (stock >= maxStock)
            {
                rechargeStopwatch = 0f;
                return;
            }
            // Recharge uses the skill's base interval alone; the game also scales it by cooldown
            // modifiers from items.
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch >= skillDef.baseRechargeInterval)
            {
                rechargeStopwatch -= skillDef.baseRechargeInterval;
                stock = Math.Min(stock + skillDef.rechargeStock, maxStock);
            }
        }

        public void DeductStock(int count)
        {
            stock = Math.Max(0, stock - count);
        }

        public bool ExecuteIfReady()
        {
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName);
            if (stock < skillDef.requiredStock || !machine || !machine.SetInterruptState(skillDef.activationState.Create(), skillDef.interruptPriority))
            {
                return false;
            }
            DeductStock(skillDef.stockToConsume);
            return true;
        }
    }

    public class EntityStateMachine : MonoBehaviour
    {
        private EntityState nextState;
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public CommonComponentCache commonComponents;

        public EntityState state { get; private set; }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            return gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(machine => machine.customName == customName);
        }

        private void Awake()
        {
            commonComponents = new CommonComponentCache(gameObject);
        }

        private void Start()
        {
            SetState(initialStateType.Create());
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                EntityState queued = nextState;
                nextState = null;
                SetState(queued);
            }
            state.FixedUpdate();
        }

        private void SetState(EntityState newState)
        {
            newState.outer = this;
            state?.OnExit();
            state = newState;
            newState.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            SetNextState(mainStateType.Create());
        }

        /// <summary>Queues the state only when its priority is at least the running state's minimum.</summary>
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (state != null && interruptPriority < state.GetMinimumInterruptPriority())
            {
                return false;
            }
            SetNextState(newNextState);
            return true;
        }

        public struct CommonComponentCache
        {
            public Transform transform;
            public CharacterBody characterBody;
            public CharacterMotor characterMotor;
            public CharacterDirection characterDirection;
            public InputBankTest inputBank;
            public SkillLocator skillLocator;
            public SfxLocator sfxLocator;
            public ModelLocator modelLocator;
            public TeamComponent teamComponent;
            public NetworkIdentity networkIdentity;

            public CommonComponentCache(GameObject gameObject)
            {
                transform = gameObject.transform;
                characterBody = gameObject.GetComponent<CharacterBody>();
                characterMotor = gameObject.GetComponent<CharacterMotor>();
                characterDirection = gameObject.GetComponent<CharacterDirection>();
                inputBank = gameObject.GetComponent<InputBankTest>();
                skillLocator = gameObject.GetComponent<SkillLocator>();
                sfxLocator = gameObject.GetComponent<SfxLocator>();
                modelLocator = gameObject.GetComponent<ModelLocator>();
                teamComponent = gameObject.GetComponent<TeamComponent>();
                networkIdentity = gameObject.GetComponent<NetworkIdentity>();
            }
        }
    }

    public class ModelLocator : MonoBehaviour
    {
        public Transform modelBaseTransform;
        public Transform modelTransform;
    }

    public class CharacterModel : MonoBehaviour
    {
        private SkinnedMeshRenderer mainSkinnedMeshRenderer;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];

        public struct RendererInfo
        {
            public Renderer renderer;
        }
    }

    public class ChildLocator : MonoBehaviour
    {
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];
    }

    public class SkinDef : ScriptableObject
    {
        public SkinDef[] baseSkins;
        public Sprite icon;
        public string nameToken;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;
        public MeshReplacement[] meshReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;

        public struct GameObjectActivation
        {
        }

        public struct MeshReplacement
        {
        }

        public struct ProjectileGhostReplacement
        {
        }

        public struct MinionSkinReplacement
        {
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public string displayNameToken;
        public string descriptionToken;
        public Color primaryColor;
        public float desiredSortPosition;
    }

    public static class ViewablesCatalog
    {
        public class Node
        {
            public readonly string name;
            public readonly bool isFolder;
            public readonly Node parent;

            public Node(string name, bool isFolder, Node parent = null)
            {
                this.name = name;
                this.isFolder = isFolder;
                this.parent = parent;
            }
        }
    }

    public class BuffDef : ScriptableObject
    {
    }

    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef Immune = Buff(nameof(Immune));
            public static readonly BuffDef Cloak = Buff(nameof(Cloak));
            public static readonly BuffDef ElephantArmorBoost = Buff(nameof(ElephantArmorBoost));

            private static BuffDef Buff(string name)
            {
                BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
                buffDef.name = "bd" + name;
                return buffDef;
            }
        }
    }

    [Flags]
    public enum DamageType : uint
    {
        Stun1s = 1 << 5,
        BypassBlock = 1 << 14,
        AOE = 1 << 20,
        Silent = 1 << 21,
        LunarSecondaryRootOnHit = 1 << 28
    }

    public enum DamageColorIndex
    {
        Default
    }

    public struct ProcChainMask
    {
    }

    public class BlastAttack
    {
        public GameObject attacker;
        public float baseDamage;
        public float baseForce;
        public bool crit;
        public DamageType damageType;
        public FalloffModel falloffModel;
        public Vector3 position;
        public float procCoefficient;
        public float radius;
        public TeamIndex teamIndex;

        /// <summary>Hits the hurt boxes of other teams within the radius; Stun1s stuns each one that can be stunned for a second.</summary>
        public void Fire()
        {
            // Deals no damage or force and applies no falloff; only the stun is modelled, while
            // the game's Fire applies damage to everything it hits.
            if ((damageType & DamageType.Stun1s) == 0)
            {
                return;
            }
            foreach (HurtBox hurtBox in Scene.FindAll<HurtBox>())
            {
                if (hurtBox.GetComponent<TeamComponent>().teamIndex != teamIndex && (hurtBox.transform.position - position).magnitude <= radius
                    && hurtBox.GetComponent<SetStateOnHurt>().canBeHitStunned)
                {
                    EntityStateMachine.FindByCustomName(hurtBox.gameObject, "Body").SetInterruptState(new StunState { stunDuration = 1f }, InterruptPriority.Stun);
                }
            }
        }

        public enum FalloffModel
        {
            None,
            Linear
        }
    }

    public struct LayerIndex
    {
        public static readonly LayerIndex world = new LayerIndex { mask = new LayerMask { value = 1 } };
        public LayerMask mask;
    }

    public static class Util
    {
        public static uint PlaySound(string soundString, GameObject gameObject) => 0;
    }

    public static class EffectManager
    {
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject gameObject, string muzzleName, bool transmit)
        {
        }

        public static void SimpleEffect(GameObject effectPrefab, Vector3 position, Quaternion rotation, bool transmit)
        {
        }
    }

    public class SceneInfo
    {
        public static SceneInfo instance = new SceneInfo();
        public Navigation.NodeGraph groundNodes = ScriptableObject.CreateInstance<Navigation.NodeGraph>();
    }

    public static class ChatMessage
    {
        public static void Send(string message) => Host.ChatMessages.Add(message);
    }
}

namespace RoR2.Navigation
{
    public class NodeGraph : ScriptableObject
    {
        internal readonly List<Vector3> nodes = new List<Vector3>();

        public NodeIndex FindClosestNode(Vector3 position, HullClassification hullClassification, float maxDistance = float.PositiveInfinity)
        {
            // The hull classification is ignored here, whereas the game only accepts nodes that
            // are open to the given hull.
            NodeIndex closest = NodeIndex.invalid;
            for (int i = 0; i < nodes.Count; i++)
            {
                float distance = (nodes[i] - position).magnitude;
                if (distance <= maxDistance)
                {
                    closest.nodeIndex = i;
                    maxDistance = distance;
                }
            }
            return closest;
        }

        public bool GetNodePosition(NodeIndex nodeIndex, out Vector3 position)
        {
            bool found = nodeIndex.nodeIndex >= 0 && nodeIndex.nodeIndex < nodes.Count;
            position = found ? nodes[nodeIndex.nodeIndex] : Vector3.zero;
            return found;
        }

        public struct NodeIndex
        {
            public static readonly NodeIndex invalid = new NodeIndex { nodeIndex = -1 };
            public int nodeIndex;
        }
    }
}

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        /// <summary>
        /// Moves the transform at once and ignores bypassInterpolation, which the real motor uses
        /// to decide whether interpolation is reset.
        /// </summary>
        public void SetPositionAndRotation(Vector3 position, Quaternion rotation, bool bypassInterpolation = true)
        {
            transform.position = position;
            transform.rotation = rotation;
        }
    }
}

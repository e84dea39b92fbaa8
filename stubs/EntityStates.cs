// Stand-in for the game's entity states (EntityStates and its sub-namespaces): the state base
// classes, the characters' main and stun states, and the stock states whose sounds and effects the
// plugins borrow (blank placeholders here).
using System;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace EntityStates
{
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Stun,
        Frozen,
        Vehicle,
        Death
    }

    public struct SerializableEntityStateType
    {
        public SerializableEntityStateType(Type stateType)
        {
            this.stateType = stateType;
        }

        public Type stateType { get; }

        internal EntityState Create() => (EntityState)Activator.CreateInstance(stateType);
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        protected float fixedAge;

        protected GameObject gameObject => outer.gameObject;

        protected Transform transform => outer.transform;

        protected bool isAuthority => outer.commonComponents.networkIdentity && outer.commonComponents.networkIdentity.hasAuthority;

        protected CharacterBody characterBody => outer.commonComponents.characterBody;

        protected CharacterMotor characterMotor => outer.commonComponents.characterMotor;

        protected CharacterDirection characterDirection => outer.commonComponents.characterDirection;

        protected InputBankTest inputBank => outer.commonComponents.inputBank;

        protected SkillLocator skillLocator => outer.commonComponents.skillLocator;

        protected SfxLocator sfxLocator => outer.commonComponents.sfxLocator;

        public virtual void OnEnter()
        {
        }

        public virtual void OnExit()
        {
        }

        public virtual void FixedUpdate()
        {
            fixedAge += Time.fixedDeltaTime;
        }

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected T GetComponent<T>() where T : Component => outer.GetComponent<T>();

        protected Transform GetModelTransform() => outer.commonComponents.modelLocator ? outer.commonComponents.modelLocator.modelTransform : null;

        protected TeamIndex GetTeam() => outer.commonComponents.teamComponent ? outer.commonComponents.teamComponent.teamIndex : TeamIndex.None;

        protected void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration)
        {
        }

        protected void PlayCrossfade(string layerName, string animationStateName, float crossfadeDuration)
        {
        }

        protected void PlayCrossfade(string layerName, string animationStateName, string playbackRateParam, float duration, float crossfadeDuration)
        {
        }
    }

    public class BaseState : EntityState
    {
        protected float attackSpeedStat = 1f;
        protected float damageStat;
        protected float critStat;
        protected float moveSpeedStat;

        protected bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterBody)
            {
                attackSpeedStat = characterBody.attackSpeed;
                damageStat = characterBody.damage;
                critStat = characterBody.crit;
                moveSpeedStat = characterBody.moveSpeed;
            }
        }

        protected Ray GetAimRay() => new Ray(inputBank.aimOrigin, inputBank.aimDirection);

        protected void StartAimMode(float duration, bool snap)
        {
        }

        protected void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax)
        {
        }
    }

    public class Idle : EntityState
    {
    }

    /// <summary>Stunned: no control until stunDuration has passed, then the main state.</summary>
    public class StunState : BaseState
    {
        public float stunDuration;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= stunDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }

    /// <summary>Walks, jumps and runs the held skills; leaving it stops the walk.</summary>
    public class GenericCharacterMain : BaseState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            characterMotor.moveDirection = inputBank.moveVector;
            if (inputBank.jump.down && isGrounded)
            {
                characterMotor.velocity.y = characterBody.jumpPower;
            }
            if (inputBank.skill1.down)
            {
                skillLocator.primary.ExecuteIfReady();
            }
            if (inputBank.skill2.down)
            {
                skillLocator.secondary.ExecuteIfReady();
            }
            if (inputBank.skill3.down)
            {
                skillLocator.utility.ExecuteIfReady();
            }
            if (inputBank.skill4.down)
            {
                skillLocator.special.ExecuteIfReady();
            }
        }

        public override void OnExit()
        {
            characterMotor.moveDirection = Vector3.zero;
            base.OnExit();
        }
    }
}

namespace EntityStates.HermitCrab
{
    public class FireMortar : BaseState
    {
        public static GameObject mortarMuzzleflashEffect;
        public static string mortarSoundString = "";
        public static string mortarMuzzleName = "";

        /// <summary>The stock bomb.</summary>
        public static GameObject mortarProjectilePrefab => Addressables.LoadAssetAsync<GameObject>("RoR2/Base/HermitCrab/HermitCrabBombProjectile.prefab").WaitForCompletion();
    }

    public class BurrowIn : BaseState
    {
        public static GameObject burrowPrefab;
        public static string burrowInSoundString = "";
    }

    public class BurrowOut : BaseState
    {
        public static GameObject burrowPrefab;
        public static string burrowOutSoundString = "";
    }

    public class SpawnState : BaseState
    {
        public static string spawnSoundString = "";
    }
}

namespace EntityStates.BeetleGuardMonster
{
    public class GroundSlam : BaseState
    {
        public static GameObject slamEffectPrefab;
        public static string initialAttackSoundString = "";
    }
}

namespace EntityStates.HermitCrabMonster
{
    /// <summary>Placeholder: the plugins import this namespace and take nothing from it.</summary>
    public static class Placeholder
    {
    }
}

namespace EntityStates.BrotherMonster
{
    /// <summary>Placeholder: the plugins import this namespace and take nothing from it.</summary>
    public static class Placeholder
    {
    }
}

namespace EntityStates.ImpMonster
{
    /// <summary>Placeholder: the plugins import this namespace and take nothing from it.</summary>
    public static class Placeholder
    {
    }
}

namespace EntityStates.Merc
{
    /// <summary>Placeholder: the plugins import this namespace and take nothing from it.</summary>
    public static class Placeholder
    {
    }
}

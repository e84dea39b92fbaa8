/*
 * Defines two attack states. Each one fires a single shell cloned from FireMortar's mortar
 * projectile, with a bigger blast and no damage falloff. The primary lobs its shell on an arc that
 * lands on the target held by the body's HuntressTracker. The secondary drops a larger rooting
 * shell straight down and hops the body upward if it is airborne. Both read
 * HermitComponent.isAnchored once on entry and halve their duration when it is set. On timeout
 * they return to HermitAnchored or to the main state, so an anchored body stays anchored. Only the
 * authority spawns projectiles, while sound, animation and recoil run on every instance.
 */
using RoR2;
using R2API;
using EntityStates;
using R2API.Utils;
using System.Runtime.CompilerServices;
using EntityStates.Merc;
using EntityStates.HermitCrab;
using UnityEngine;
using RoR2.Projectile;
using RoR2.Skills;
using R2API.Networking.Interfaces;

namespace HermitCrab
{
    /// <summary>
    /// Aimed shot that needs a tracked target and otherwise leaves in OnEnter without firing. The
    /// state lasts 1.4 s divided by attack speed, halved when anchored. At attack speed 1 that is
    /// 1.4 s, or 0.7 s anchored, and at attack speed 2 while anchored it is 0.35 s.
    /// </summary>
    public class HermitPrimary : BaseState
    {
        float duration;
        private static float totalDuration = 1.4f;
        GameObject myBullet;
        /// <summary>
        /// Read once on entry, so the exit returns to the stance the body had when the attack
        /// began, even if isAnchored changes meanwhile.
        /// </summary>
        bool wasAnchored = false;
       
        public override void OnEnter()
        {
            base.OnEnter();
            wasAnchored = GetComponent<HermitComponent>().isAnchored;

            // A new clone is made on every entry. Doubling the radius and setting
            // FalloffModel.None gives full damage across the whole, larger splash.
            myBullet = PrefabAPI.InstantiateClone(FireMortar.mortarProjectilePrefab, "Prefabs/Custom/PlayerHermitProjectile", true);
            myBullet.GetComponent<ProjectileImpactExplosion>().blastRadius *= 2f;
            myBullet.GetComponent<ProjectileImpactExplosion>().falloffModel = RoR2.BlastAttack.FalloffModel.None;
            HuntressTracker tracker = GetComponent<HuntressTracker>();
            // With no tracked target, leave at once, back to the anchored state if anchored.
            // Duration stays 0, so FixedUpdate would also exit on its first tick.
            if (!tracker.GetTrackingTarget())
            {
                if (wasAnchored)
                    outer.SetNextState(new HermitAnchored());
                else
                    outer.SetNextStateToMain();
                return;
            }

            duration = HermitPrimary.totalDuration / this.attackSpeedStat;
            if (wasAnchored)
            {
                duration *= 0.5f;
            }

            base.PlayCrossfade("Gesture, Additive", "FireMortar", 0f);
            Util.PlaySound(FireMortar.mortarSoundString, base.gameObject);
            EffectManager.SimpleMuzzleFlash(FireMortar.mortarMuzzleflashEffect, base.gameObject, FireMortar.mortarMuzzleName, false);
            if (base.isAuthority)
            {
                Ray aimRay = base.GetAimRay();

                {
                    // The shell aims at the target's pivot position.
                    Vector3 targetPosition = tracker.GetTrackingTarget().transform.position;
                    // Horizontal speed is fixed at 40, so flight time is flat distance / 40; a
                    // target 80 units away flat takes 2 s. CalculateInitialYSpeed returns the
                    // upward speed that covers toTarget.y of height in that time.
                    float speed = 40f;
                    float horizontalSpeed = speed;

                    Vector3 toTarget = targetPosition - aimRay.origin;
                    // flatDirection is the x/z direction. Its .y component is the world z, which
                    // is why z takes flatDirection.y below.
                    Vector2 flatDirection = new Vector2(toTarget.x, toTarget.z).normalized;

                    float flatDistance = new Vector2(toTarget.x, toTarget.z).magnitude;

                    float ySpeed = Trajectory.CalculateInitialYSpeed(flatDistance / horizontalSpeed, toTarget.y);
                    Vector3 velocity = new Vector3(flatDirection.x * horizontalSpeed, ySpeed, flatDirection.y * horizontalSpeed);
                    // speed becomes the full launch speed and aimRay.direction the unit launch
                    // direction, so speedOverride plus the rotation reproduce velocity. With 40
                    // across and 30 up, speed is 50.
                    speed = velocity.magnitude;
                    aimRay.direction = velocity / speed;
                    FireProjectileInfo fireProjectileInfo = default(FireProjectileInfo);
                    fireProjectileInfo.position = aimRay.origin;
                    fireProjectileInfo.crit = base.characterBody.RollCrit();
                    fireProjectileInfo.damage = 3.5f * this.damageStat;
                    fireProjectileInfo.damageColorIndex = DamageColorIndex.Default;
                    fireProjectileInfo.owner = base.gameObject;
                    fireProjectileInfo.procChainMask = default(ProcChainMask);
                    fireProjectileInfo.useFuseOverride = false;
                    fireProjectileInfo.useSpeedOverride = true;
                    fireProjectileInfo.speedOverride = speed;
                    fireProjectileInfo.damageTypeOverride = DamageType.BypassBlock;
                    fireProjectileInfo.target = null;

                    fireProjectileInfo.projectilePrefab = myBullet;
                    // The loop body runs exactly once, so one shell is fired.
                    int shot = 0;
                    while (shot < 1)
                    {
                        fireProjectileInfo.rotation = Quaternion.LookRotation(aimRay.direction);
                        ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                        shot++;
                    }
                }
            }
            float recoilScale = 1f;
            base.AddRecoil(-0.4f * recoilScale, -0.8f * recoilScale, -0.3f * recoilScale, 0.3f * recoilScale);
            base.characterBody.AddSpreadBloom(1f);
            base.StartAimMode(2f, false);
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authority ends the state, going to the same targets as the early exit in
            // OnEnter.
            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                if (wasAnchored)
                    outer.SetNextState(new HermitAnchored());
                else
                    this.outer.SetNextStateToMain();
            }
        }
        /// <summary>
        /// Only interrupts of PrioritySkill or higher can cut the shot short.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }


    }

    /// <summary>
    /// Downward burst fired from the body's core, dealing 6x damage with triple blast radius and
    /// root-on-hit. The state lasts 0.75 s divided by attack speed, halved when anchored, so it is
    /// 0.375 s at attack speed 1 while anchored.
    /// </summary>
    public class HermitSecondary : BaseState
    {
        float duration;

        float totalDuration = 0.75f;
        GameObject myBulletD;
        bool wasAnchored = false;

        public override void OnEnter()
        {
            base.OnEnter();
            wasAnchored = GetComponent<HermitComponent>().isAnchored;

            myBulletD = PrefabAPI.InstantiateClone(FireMortar.mortarProjectilePrefab, "Prefabs/Custom/PlayerHermitProjectile", true);
            myBulletD.GetComponent<ProjectileImpactExplosion>().blastRadius *= 3f;
            myBulletD.GetComponent<ProjectileImpactExplosion>().falloffModel = RoR2.BlastAttack.FalloffModel.None;

            duration = totalDuration / this.attackSpeedStat;
            if (wasAnchored)
            {
                duration *= 0.5f;
            }
            base.PlayCrossfade("Gesture, Additive", "FireMortar", 0f);
            Util.PlaySound(FireMortar.mortarSoundString, base.gameObject);
            if (base.isAuthority)
            {
                FireProjectileInfo fireProjectileInfo = default(FireProjectileInfo);
                fireProjectileInfo.position = base.characterBody.corePosition;
                fireProjectileInfo.crit = base.characterBody.RollCrit();
                fireProjectileInfo.damage = 6 * this.damageStat;
                fireProjectileInfo.damageColorIndex = DamageColorIndex.Default;
                fireProjectileInfo.owner = base.gameObject;
                fireProjectileInfo.procChainMask = default(ProcChainMask);
                fireProjectileInfo.useFuseOverride = false;
                fireProjectileInfo.useSpeedOverride = true;
                fireProjectileInfo.speedOverride = 40;
                // The two flags are OR-ed, so a hit both roots and bypasses block.
                fireProjectileInfo.damageTypeOverride = (DamageType.LunarSecondaryRootOnHit | DamageType.BypassBlock);
                fireProjectileInfo.target = null;
                fireProjectileInfo.projectilePrefab = myBulletD;

                fireProjectileInfo.rotation = Quaternion.LookRotation(Vector3.down, Vector3.up);
                ProjectileManager.instance.FireProjectile(fireProjectileInfo);

                // Only while airborne, vertical speed is overwritten with 24, which swaps any fall
                // speed for an upward hop. On the ground no hop is given.
                if (!base.isGrounded)
                {
                    base.characterMotor.velocity.y = 24f;
                }
            }
            // Twice the primary's recoil scale, so every recoil bound is doubled.
            float recoilScale = 2f;
            base.AddRecoil(-0.4f * recoilScale, -0.8f * recoilScale, -0.3f * recoilScale, 0.3f * recoilScale);
            base.characterBody.AddSpreadBloom(1f);
            Util.PlaySound(this.sfxLocator.barkSound, base.gameObject);
            base.StartAimMode(2f, false);

        }


        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= this.duration)
            {
                if (wasAnchored)
                    outer.SetNextState(new HermitAnchored());
                else
                    this.outer.SetNextStateToMain();
            }
        }


        /// <summary>
        /// Resets the body's world rotation to identity before base cleanup runs.
        /// </summary>
        public override void OnExit()
        {
            base.transform.rotation = Quaternion.identity;
            base.OnExit();
        }
        /// <summary>
        /// Stun priority, so only Stun-level or higher interrupts can end this state early.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Stun;
        }
    }
}

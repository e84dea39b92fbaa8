/*
 * Entity states for a character that fires a targeted mortar and a downward shot, tunnels under
 * the ground to a nearby node, and switches between a mobile mode and a rooted "anchored" mode.
 * HermitComponent's isAnchored flag is the state the skills share. HermitSpecial sets it on exit
 * and hands off to HermitAnchored. HermitAnchored polls the skill buttons itself and enters the
 * skill states directly. Those states read the flag to halve their duration and to decide whether
 * to return to HermitAnchored or to the main state. HermitUnanchor clears the flag before
 * re-enabling the motor, because the component disables the motor on every physics tick while the
 * flag is set.
 */
using BepInEx.Configuration;
using EntityStates;
using EntityStates.BeetleGuardMonster;
using EntityStates.HermitCrab;
using HG;
using KinematicCharacterController;
using R2API;
using RoR2;
using RoR2.Navigation;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;


namespace CalreTix.Modules
{
    internal static class Skills
    {
        /// <summary>
        /// Fires one mortar shell on an arc that lands on the HuntressTracker's current target. The
        /// shot is fired at the target's position at the moment of entry, with no leading.
        /// </summary>
        public class HermitPrimary : BaseState
        {
            /// <summary>
            /// Base length at attack speed 1; it is divided by attack speed and halved when
            /// anchored.
            /// </summary>
            private readonly float totalDuration = 1.4f;
            private float duration;
            private GameObject myBullet = MainPlugin.hermitPrimaryProjectile;
            private bool wasAnchored;

            public override void OnEnter()
            {
                base.OnEnter();
                // The flag is cached on entry, so the state returns to the mode the shot began in
                // even if the flag changes mid-state.
                wasAnchored = GetComponent<HermitComponent>().isAnchored;
                var tracker = GetComponent<HuntressTracker>();
                // With no tracked target the mortar has nowhere to aim, so the state ends
                // immediately without firing or spending time, back to the anchor if anchored.
                if (!tracker.GetTrackingTarget())
                {
                    if (wasAnchored)
                        outer.SetNextState(new HermitAnchored());
                    else
                        outer.SetNextStateToMain();
                    return;
                }
                // At 1.0 attack speed this is 1.4 s, or 0.7 s when anchored; at 2.0 attack speed
                // it is 0.7 s, or 0.35 s when anchored.
                duration = totalDuration / attackSpeedStat;
                if (wasAnchored)
                    duration *= 0.5f;

                PlayCrossfade("Gesture, Additive", "FireMortar", 0);
                Util.PlaySound(FireMortar.mortarSoundString, gameObject);

                EffectManager.SimpleMuzzleFlash(FireMortar.mortarMuzzleflashEffect, gameObject, FireMortar.mortarMuzzleName, false);

                // Only the authority spawns the projectile through ProjectileManager. Animation,
                // sound and muzzle flash run on every instance.
                if (isAuthority)
                {
                    var ray = GetAimRay();
                    var position = tracker.GetTrackingTarget().transform.position;
                    var speed = 40f;

                    // Solves a ballistic launch: horizontal speed is fixed at 40, and the vertical
                    // speed is chosen so the shell reaches the target's height when it has covered
                    // the flat distance.
                    float flatDistance;
                    {
                        var toTarget = position - ray.origin;
                        var flatToTarget = new Vector2(toTarget.x, toTarget.z);
                        flatDistance = flatToTarget.magnitude;
                        // Flight time is the flat distance over 40. For toTarget (30, 5, 40) the
                        // flat vector is (30, 40), its length 50, so the flight time is 1.25 s.
                        var ySpeed = Trajectory.CalculateInitialYSpeed(flatDistance / speed, toTarget.y);
                        // The horizontal part is the unit flat direction times 40; in the example
                        // this gives x = 24 and z = 32, plus the solved vertical speed.
                        var velocity = new Vector3(flatToTarget.x / flatDistance * speed, ySpeed, flatToTarget.y / flatDistance * speed);
                        // The projectile uses one speed along its facing, so the combined
                        // magnitude becomes the speed override and the normalized velocity becomes
                        // the aim direction.
                        speed = velocity.magnitude;
                        ray.direction = velocity / speed;
                    }
                    var fireProjectileInfo = default(FireProjectileInfo);
                    fireProjectileInfo.position = ray.origin;
                    fireProjectileInfo.crit = characterBody.RollCrit();
                    // Damage is 3.5 times the body's damage stat, with the crit rolled once per
                    // shot.
                    fireProjectileInfo.damage = 3.5f * damageStat;
                    fireProjectileInfo.damageColorIndex = DamageColorIndex.Default;
                    fireProjectileInfo.owner = gameObject;
                    fireProjectileInfo.procChainMask = default;
                    fireProjectileInfo.useFuseOverride = false;
                    fireProjectileInfo.useSpeedOverride = true;
                    fireProjectileInfo.speedOverride = speed;
                    fireProjectileInfo.damageTypeOverride = DamageType.BypassBlock;
                    fireProjectileInfo.target = null;
                    fireProjectileInfo.projectilePrefab = myBullet;
                    for (var i = 0; i < 1; i++)
                    {
                        fireProjectileInfo.rotation = Quaternion.LookRotation(ray.direction);
                        ProjectileManager.instance.FireProjectile(fireProjectileInfo);
                    }
                }
                var recoilAmplitude = 1f;
                AddRecoil(-0.4f * recoilAmplitude, -0.8f * recoilAmplitude, -0.3f * recoilAmplitude, 0.3f * recoilAmplitude);
                characterBody.AddSpreadBloom(1f);
                StartAimMode(2f, false);
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                // Leaving the state is decided only on the authority; the state machine carries
                // the change to the other instances.
                if (isAuthority && fixedAge >= duration)
                {
                    if (wasAnchored)
                    {
                        this.outer.SetNextState(new HermitAnchored());
                        return;
                    }
                    this.outer.SetNextStateToMain();
                }
            }


            /// <summary>
            /// Only PrioritySkill or higher can interrupt the mortar before it ends.
            /// </summary>
            public override InterruptPriority GetMinimumInterruptPriority()
            {
                return InterruptPriority.PrioritySkill;
            }
        }

        /// <summary>
        /// Fires one projectile straight down from the body's center. When airborne, it also gives
        /// a fixed upward hop.
        /// </summary>
        public class HermitSecondary : BaseState
        {
            private float totalDuration = 0.75f;
            private float duration;
            private GameObject myBullet = MainPlugin.hermitSecondaryProjectile;
            private bool wasAnchored;

            public override void OnEnter()
            {
                base.OnEnter();
                wasAnchored = GetComponent<HermitComponent>().isAnchored;
                // 0.75 s at 1.0 attack speed, or 0.375 s when anchored; at 1.5 attack speed, 0.5
                // s, or 0.25 s when anchored.
                duration = totalDuration / attackSpeedStat;
                if (wasAnchored)
                    duration *= 0.5f;

                PlayCrossfade("Gesture, Additive", "FireMortar", 0);
                Util.PlaySound(FireMortar.mortarSoundString, gameObject);

                if (isAuthority)
                {
                    var fireProjectileInfo = default(FireProjectileInfo);
                    fireProjectileInfo.position = characterBody.corePosition;
                    fireProjectileInfo.crit = characterBody.RollCrit();
                    // Damage is 6 times the damage stat; the damage type adds AOE on top of
                    // BypassBlock.
                    fireProjectileInfo.damage = 6f * damageStat;
                    fireProjectileInfo.damageColorIndex = DamageColorIndex.Default;
                    fireProjectileInfo.owner = gameObject;
                    fireProjectileInfo.procChainMask = default;
                    fireProjectileInfo.useFuseOverride = false;
                    fireProjectileInfo.useSpeedOverride = true;
                    fireProjectileInfo.speedOverride = 40f;
                    fireProjectileInfo.damageTypeOverride = (DamageType.BypassBlock | DamageType.AOE);
                    fireProjectileInfo.target = null;
                    fireProjectileInfo.projectilePrefab = myBullet;
                    // Forward points straight down; Vector3.up is only the roll reference and is
                    // not parallel to it.
                    fireProjectileInfo.rotation = Quaternion.LookRotation(Vector3.down, Vector3.up);
                    ProjectileManager.instance.FireProjectile(fireProjectileInfo);

                    // Only when airborne, vertical speed is set to 24, replacing any fall speed,
                    // so repeated casts in the air push the body upward.
                    if (!isGrounded)
                        characterMotor.velocity.y = 24f;
                }

                var recoilAmplitude = 2f;
                AddRecoil(-0.4f * recoilAmplitude, -0.8f * recoilAmplitude, -0.3f * recoilAmplitude, 0.3f * recoilAmplitude);
                characterBody.AddSpreadBloom(1f);
                Util.PlaySound(sfxLocator.barkSound, gameObject);
                StartAimMode(2f, false);
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                if (isAuthority && fixedAge >= duration)
                {
                    if (wasAnchored)
                    {
                        this.outer.SetNextState(new HermitAnchored());
                        return;
                    }
                    this.outer.SetNextStateToMain();
                }
            }

            public override void OnExit()
            {
                // Rotation is reset to identity on every exit, however the state ended.
                transform.rotation = Quaternion.identity;
                base.OnExit();
            }

            public override InterruptPriority GetMinimumInterruptPriority()
            {
                // Stun priority: the shot can only be cut short by stun-level or higher states.
                return InterruptPriority.Stun;
            }
        }

        /// <summary>
        /// Hides the body, slides it underground to the ground node nearest a point ahead in the
        /// move direction, and then makes it reappear. It is immune and cloaked while hidden. Entry
        /// only succeeds on the ground.
        /// </summary>
        public class HermitUtility : BaseState
        {
            private readonly float totalDuration = 1.25f;
            private float duration;
            private bool emerged = false;
            private bool successful = false;
            private Vector3 blinkDestination;
            private Vector3 blinkStart;

            public override void OnEnter()
            {
                base.OnEnter();
                // The travel window is derived from this. At 1.0 attack speed, duration is 1.25 ×
                // 0.75 = 0.9375 s.
                duration = totalDuration / attackSpeedStat * 0.75f;
                if (isGrounded)
                {
                    successful = true;
                    // The state spends a utility charge itself, because HermitAnchored enters it
                    // directly without charging.
                    skillLocator.utility.DeductStock(1);
                    // The motor is disabled so gravity and collision do not fight the scripted
                    // SetPositionAndRotation movement. It is re-enabled on emerging, or on exit
                    // before it.
                    characterMotor.enabled = false;
                    // A zero scale hides the model without disabling it; every exit path restores
                    // it to one.
                    GetModelTransform().localScale = Vector3.zero;

                    // The aim point is the move input scaled by 4 times move speed. With no input
                    // it is zero, so the destination is the node nearest the current position.
                    Vector3 idealDirection = inputBank.moveVector * 4f * moveSpeedStat;
                    blinkDestination = transform.position;
                    blinkStart = transform.position;
                    NodeGraph groundNodes = SceneInfo.instance.groundNodes;
                    // The search is limited to nodes usable by this body's hull size and has no
                    // distance cap.
                    NodeGraph.NodeIndex nodeIndex = groundNodes.FindClosestNode(transform.position + idealDirection, characterBody.hullClassification, float.PositiveInfinity);
                    groundNodes.GetNodePosition(nodeIndex, out blinkDestination);
                    // Node positions are at ground level, so the offset from foot to transform is
                    // added back. This keeps the feet, not the pivot, on the node.
                    blinkDestination += transform.position - characterBody.footPosition;

                    var attack = new BlastAttack();
                    attack.attacker = gameObject;
                    attack.baseDamage = 0f;
                    attack.baseForce = 0f;
                    attack.crit = false;
                    attack.damageType = (DamageType.Silent);
                    attack.falloffModel = BlastAttack.FalloffModel.None;
                    attack.position = characterBody.footPosition;
                    attack.procCoefficient = 0f;
                    attack.radius = 25f;
                    attack.teamIndex = GetTeam();
                    // Buffs are network state and may only be added on the server. They are
                    // removed at emerge, or on exit before it, under the same check, so the
                    // add/remove pairs stay balanced.
                    if (NetworkServer.active)
                    {
                        this.characterBody.AddBuff(RoR2Content.Buffs.Immune);
                        this.characterBody.AddBuff(RoR2Content.Buffs.Cloak);
                    }

                    EffectManager.SimpleEffect(GroundSlam.slamEffectPrefab, characterBody.footPosition, Quaternion.identity, false);
                    Util.PlaySound(GroundSlam.initialAttackSoundString, gameObject);
                }
                else
                {
                    // When airborne, nothing is set up; successful stays false, so FixedUpdate and
                    // OnExit skip all movement and cleanup.
                    duration = 1f;
                    this.outer.SetNextStateToMain();
                }
            }
            public override void FixedUpdate()
            {
                base.FixedUpdate();
                if (successful)
                {
                    // Velocity is cleared each tick so leftover momentum does not carry through
                    // the disabled motor.
                    if (characterMotor && characterDirection)
                    {
                        characterMotor.velocity = Vector3.zero;
                    }
                    if (!emerged)
                    {
                        // Vector3.Lerp clamps its factor to 0..1. At 1.0 attack speed, travel
                        // spans 0.9375 × 0.75 ≈ 0.70 s, and the body then rests on the
                        // destination.
                        characterMotor.Motor.SetPositionAndRotation(Vector3.Lerp(blinkStart, blinkDestination, fixedAge / (duration * 0.75f)), Quaternion.identity);
                        RaycastHit raycastHit;
                        // The cast starts 40 units above the core and reaches 40 below it, to find
                        // the ground surface for the dust effect each tick of travel.
                        if (Physics.Raycast(new Ray(characterBody.corePosition + Vector3.up * 40f, Vector3.down), out raycastHit, 80f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                        {
                            EffectManager.SimpleEffect(BurrowOut.burrowPrefab, raycastHit.point, Quaternion.identity, false);
                        }
                    }
                    // Emerging happens once, at the end of the travel window. The emerged flag
                    // stops it from repeating and tells OnExit that cleanup is done.
                    if (fixedAge >= duration * 0.75 && !emerged)
                    {
                        characterMotor.enabled = true;
                        if (NetworkServer.active)
                        {
                            this.characterBody.RemoveBuff(RoR2Content.Buffs.Immune);
                            this.characterBody.RemoveBuff(RoR2Content.Buffs.Cloak);
                        }
                        GetModelTransform().localScale = Vector3.one;
                        Util.PlaySound(SpawnState.spawnSoundString, gameObject);
                        // The spawn animation is given the full duration as its playback length,
                        // although the state ends later.
                        PlayAnimation("Body", "Spawn", "Spawn.playbackRate", duration * 1f);
                        emerged = true;
                    }
                }
                // The state's end uses totalDuration, not the scaled duration: at 1.0 attack
                // speed, emerging happens at about 0.70 s and the state ends at 1.25 s.
                if (fixedAge >= totalDuration / attackSpeedStat)
                {
                    // The flag is read at the end rather than cached, so the state returns to
                    // whichever mode is current then.
                    if (GetComponent<HermitComponent>().isAnchored)
                    {
                        this.outer.SetNextState(new HermitAnchored());
                        return;
                    }
                    this.outer.SetNextStateToMain();
                }
            }

            public override void OnExit()
            {
                // Scale is restored on every exit, including the airborne case where it was never
                // changed.
                GetModelTransform().localScale = Vector3.one;
                // Ended before emerging: re-enables the motor and removes the buffs as emerging
                // would.
                if (successful && !emerged)
                {
                    characterMotor.enabled = true;
                    if (NetworkServer.active)
                    {
                        this.characterBody.RemoveBuff(RoR2Content.Buffs.Immune);
                        this.characterBody.RemoveBuff(RoR2Content.Buffs.Cloak);
                    }
                }
                base.OnExit();
            }

            public override InterruptPriority GetMinimumInterruptPriority()
            {
                return InterruptPriority.Stun;
            }
        }

        /// <summary>
        /// Roots the character in place after a burrow-in animation, then hands off to
        /// HermitAnchored.
        /// </summary>
        public class HermitSpecial : BaseState
        {
            private readonly float totalDuration = 1f;
            private float duration;
            private bool success = false;

            public override void OnEnter()
            {
                base.OnEnter();
                duration = totalDuration / attackSpeedStat;
                // When airborne, the state ends at once and success stays false, so OnExit does
                // not anchor.
                if (!isGrounded)
                {
                    duration = 1f;
                    this.outer.SetNextStateToMain();
                    return;
                }
                PlayCrossfade("Body", "BurrowIn", "BurrowIn.playbackRate", duration, 0.1f);
                Util.PlaySound(BurrowIn.burrowInSoundString, gameObject);
                EffectManager.SimpleMuzzleFlash(BurrowIn.burrowPrefab, gameObject, "BurrowCenter", false);
                // This marks that burrowing began; OnExit anchors on any later exit, including one
                // caused by an interruption.
                success = true;
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();
                // Grounded velocity is cleared every tick so the body stays put during the burrow
                // animation.
                if (isGrounded)
                    characterMotor.velocity = Vector3.zero;

                if (fixedAge >= totalDuration / attackSpeedStat)
                {
                    // A zero walk-speed penalty coefficient is set for the anchored period;
                    // HermitUnanchor sets it back to 1.
                    characterMotor.walkSpeedPenaltyCoefficient = 0;
                    this.outer.SetNextState(new HermitAnchored());
                }
            }

            public override void OnExit()
            {
                if (success)
                {
                    // After this, HermitComponent freezes horizontal motion and disables the motor
                    // every physics tick.
                    GetComponent<HermitComponent>().isAnchored = true;
                    if (NetworkServer.active)
                    {
                        // This is the armor buff held while anchored; HermitUnanchor removes it
                        // under the same server check.
                        this.characterBody.AddBuff(RoR2Content.Buffs.ElephantArmorBoost);
                    }
                }
                base.OnExit();
            }

            public override InterruptPriority GetMinimumInterruptPriority()
            {
                // The same high Vehicle priority is used by all three anchor-mode states, so
                // ordinary skills cannot interrupt them.
                return InterruptPriority.Vehicle;
            }
        }

        /// <summary>
        /// Idle state while rooted. It plays the burrowed pose and turns skill input into direct
        /// state changes.
        /// </summary>
        public class HermitAnchored : BaseState
        {
            public override void OnEnter()
            {
                base.OnEnter();
                PlayCrossfade("Body", "Burrowed", 0.1f);
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();

                // Checks run in order and each SetNextState overwrites the previous one, so when
                // several buttons are held the later skill wins. Only the skill that wins spends
                // stock.
                GenericSkill spent = null;
                // The primary has no stock check and spends no stock, so it can be repeated
                // whenever HermitPrimary returns here.
                if (inputBank.skill1.down && isAuthority)
                {
                    this.outer.SetNextState(new HermitPrimary());
                }
                // Stock is deducted here because these states are entered directly rather than
                // through the skill system. For the same reason, HermitPrimary spends no stock.
                // HermitUtility spends its own charge on entry.
                if (inputBank.skill2.down && skillLocator.secondary.stock > 0 && isAuthority)
                {
                    this.outer.SetNextState(new HermitSecondary());
                    spent = skillLocator.secondary;
                }
                if (inputBank.skill3.down && skillLocator.utility.stock > 0 && isAuthority)
                {
                    this.outer.SetNextState(new HermitUtility());
                    spent = null;
                }
                if (inputBank.skill4.down && skillLocator.special.stock > 0 && isAuthority)
                {
                    this.outer.SetNextState(new HermitUnanchor());
                    spent = skillLocator.special;
                }
                // Exactly one deduction is made, for whichever charged skill was set last.
                if (spent)
                    spent.DeductStock(1);
            }

            public override void OnExit()
            {
                base.OnExit();
            }

            public override InterruptPriority GetMinimumInterruptPriority()
            {
                return InterruptPriority.Vehicle;
            }
        }

        /// <summary>
        /// Leaves the anchored mode. It clears the flag, removes the anchor armor buff and restores
        /// the motor, then returns to the main state.
        /// </summary>
        public class HermitUnanchor : BaseState
        {
            private readonly float totalDuration = 0.4f;
            private float duration;

            public override void OnEnter()
            {
                base.OnEnter();
                // The flag must be cleared before the motor is re-enabled. Otherwise
                // HermitComponent would disable the motor again on its next tick.
                GetComponent<HermitComponent>().isAnchored = false;
                if (NetworkServer.active)
                {
                    this.characterBody.RemoveBuff(RoR2Content.Buffs.ElephantArmorBoost);
                }
                duration = totalDuration / attackSpeedStat;
                // The animation is given twice the state length, so at 1.0 attack speed the state
                // ends at 0.4 s with the animation only half played.
                PlayCrossfade("Body", "BurrowOut", "BurrowOut.playbackRate", duration * 2f, 0.1f);
                Util.PlaySound(BurrowOut.burrowOutSoundString, gameObject);
                EffectManager.SimpleMuzzleFlash(BurrowOut.burrowPrefab, gameObject, "BurrowCenter", false);
                characterMotor.enabled = true;
                characterMotor.walkSpeedPenaltyCoefficient = 1;
            }

            public override void FixedUpdate()
            {
                base.FixedUpdate();

                // There is no authority check here, unlike the skill states; each instance ends
                // the state on its own timer.
                if (fixedAge >= totalDuration / attackSpeedStat)
                {
                    this.outer.SetNextStateToMain();
                }
            }

            public override void OnExit()
            {
                base.OnExit();
            }

            public override InterruptPriority GetMinimumInterruptPriority()
            {
                return InterruptPriority.Vehicle;
            }
        }
        /// <summary>
        /// Holds the shared anchored flag and applies the rooting every physics tick.
        /// </summary>
        public class HermitComponent : MonoBehaviour
        {
            public bool isAnchored;

            public void Awake()
            {
                isAnchored = false;
            }

            public void FixedUpdate()
            {
                if (isAnchored)
                {
                    // Horizontal velocity is zeroed and the motor turned off on every tick while
                    // anchored, overriding anything that re-enables it. Only clearing the flag
                    // stops this.
                    GetComponent<CharacterMotor>().velocity.x = 0;
                    GetComponent<CharacterMotor>().velocity.z = 0;
                    if (GetComponent<CharacterMotor>().enabled) GetComponent<CharacterMotor>().enabled = false;
                }
                else
                {
                    // While mobile, mass is set to 100 on every tick.
                    GetComponent<CharacterMotor>().mass = 100f;
                }
            }
        }
    }
}

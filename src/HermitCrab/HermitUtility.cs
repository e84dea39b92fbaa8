/*
 * Grounded burrow-blink. On entry it takes a utility charge, hides the model, turns off the motor,
 * stuns nearby characters with a zero-damage blast of radius 25, and on the server makes the body
 * immune and cloaked. It picks the ground node nearest to a point ahead along the move input.
 * During the first 75% of the scaled duration the body slides toward that node, then it surfaces:
 * motor on, buffs removed, model shown and the spawn animation played. At 1.25 / attack speed
 * seconds it returns to HermitAnchored if the anchored flag is set, else to the main state; an
 * airborne start does nothing.
 */
using System;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Utils;
using KinematicCharacterController;
using RoR2.Navigation;
using EntityStates.BeetleGuardMonster;
using EntityStates.HermitCrab;

namespace HermitCrab
{
    public class HermitUtility : BaseState
    {
        private readonly float totalDuration = 1.25f;
        private float duration;
        private bool emerged = false;
        private Vector3 blinkDestination;

        private Vector3 blinkStart;
        private bool successful = false;

        public override void OnEnter()
        {
            base.OnEnter();

            // At attack speed 1 this is 1.25 × 0.75 = 0.9375 s, and the slide ends at 75% of that,
            // about 0.70 s.
            duration = this.totalDuration / attackSpeedStat * 0.75f;



            if (isGrounded)
            {
                successful = true;
                // Takes the utility charge here, also when entered from HermitAnchored.
                this.skillLocator.utility.DeductStock(1);
                characterMotor.enabled = false;
                GetModelTransform().localScale = Vector3.zero;
                // Full input at move speed 7 targets a point 28 units ahead; no input targets the
                // current position.
                Vector3 idealDirection = inputBank.moveVector * 4 * moveSpeedStat;
                blinkDestination = transform.position;
                blinkStart = transform.position;
                NodeGraph groundNodes = SceneInfo.instance.groundNodes;
                // Passing the hull class limits the search to nodes that fit this body's size.
                NodeGraph.NodeIndex nodeIndex = groundNodes.FindClosestNode(transform.position + idealDirection, characterBody.hullClassification);
                groundNodes.GetNodePosition(nodeIndex, out blinkDestination);
                // The node position is at foot level, so adding the foot-to-transform offset puts
                // the feet on the node.
                blinkDestination += transform.position - characterBody.footPosition;
                BlastAttack blastAttack = new BlastAttack();
                blastAttack.attacker = gameObject;
                blastAttack.baseDamage = 0;
                blastAttack.baseForce = 0;
                blastAttack.crit = false;
                // With zero damage, force and proc, the blast only stuns for 1 s.
                blastAttack.damageType = DamageType.Stun1s;
                blastAttack.falloffModel = BlastAttack.FalloffModel.None;
                blastAttack.position = characterBody.footPosition;
                blastAttack.procCoefficient = 0;
                blastAttack.radius = 25;
                blastAttack.teamIndex = GetTeam();
                blastAttack.Fire();

                // Buffs are server-owned, and the surfacing branch, or OnExit before it, removes
                // them under the same check so counts stay balanced.
                if (NetworkServer.active)
                {
                    characterBody.AddBuff(RoR2Content.Buffs.Immune);
                    characterBody.AddBuff(RoR2Content.Buffs.Cloak);
                }

                EffectManager.SimpleEffect(GroundSlam.slamEffectPrefab, characterBody.footPosition, Quaternion.identity, false);
                Util.PlaySound(GroundSlam.initialAttackSoundString, gameObject);
            } else
            {
                duration = 1;
                outer.SetNextStateToMain();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            
            if (successful)
            {
                // Velocity is cleared every tick while the state runs, also after the motor is
                // turned back on.
                if (this.characterMotor && this.characterDirection)
                {
                    this.characterMotor.velocity = Vector3.zero;
                }

                if (!emerged)
                {
                    // The fraction fixedAge / (duration × 0.75) runs from 0 to 1 over the slide;
                    // at attack speed 1, 0.35 s is about halfway to the 0.70 s end.
                    this.characterMotor.Motor.SetPositionAndRotation(Vector3.Lerp(this.blinkStart, this.blinkDestination, this.fixedAge / (this.duration * 0.75f)), Quaternion.identity, true);
                    // A ray cast from 40 units above the body straight down for 80 units finds the
                    // ground under the hidden body, so burrow dust appears there each tick.
                    Ray ray = new Ray(this.characterBody.corePosition + Vector3.up * 40f, Vector3.down);
                    float maxDistance = 80f;
                    RaycastHit raycastHit;
                    if (Physics.Raycast(ray, out raycastHit, maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    {
                    EffectManager.SimpleEffect(BurrowOut.burrowPrefab, raycastHit.point, Quaternion.identity, false);
                    }
                }

                // The emerged flag makes surfacing happen once and stops the slide above from
                // running again.
                if (this.fixedAge >= this.duration * 0.75 && !emerged)
                {
                    this.characterMotor.enabled = true;
                    if (NetworkServer.active)
                    {
                        this.characterBody.RemoveBuff(RoR2Content.Buffs.Immune);
                        this.characterBody.RemoveBuff(RoR2Content.Buffs.Cloak);
                    }

                    GetModelTransform().localScale = Vector3.one;
                    Util.PlaySound(EntityStates.HermitCrab.SpawnState.spawnSoundString, gameObject);
                    PlayAnimation("Body", "Spawn", "Spawn.playbackRate", this.duration * 1f);
                    emerged = true;
                }
            }


            // The exit time is not scaled by 0.75, so at attack speed 1 the body stays surfaced
            // from about 0.70 s to 1.25 s.
            if (this.fixedAge >= this.totalDuration / attackSpeedStat)
            {
                // If the flag is still set, HermitComponent turns the motor off again on its next
                // tick, so the blink ends anchored at the new spot.
                if (GetComponent<HermitComponent>().isAnchored)
                {
                    outer.SetNextState(new HermitAnchored());
                } else
                {
                    this.outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            // The scale is reset on every exit, including an airborne entry where the model was
            // never hidden.
            GetModelTransform().localScale = Vector3.one;
            // Interrupted before surfacing: restores the motor and buffs as surfacing would.
            if (successful && !emerged)
            {
                this.characterMotor.enabled = true;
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
            // Other states need at least Stun priority to interrupt the blink.
            return InterruptPriority.Stun;
        }
    }
}

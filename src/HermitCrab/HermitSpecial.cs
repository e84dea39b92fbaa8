/*
 * Burrowing skill. On the ground it plays the burrow-in animation, sound and effect and holds the
 * body still for 1 / attack speed seconds, then sets walking to zero and moves to HermitAnchored.
 * Leaving after a grounded start sets the shared anchored flag and, on the server, adds an armor
 * buff stack that HermitUnanchor removes. An airborne start goes straight back to the main state.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Utils;

namespace HermitCrab
{
    public class HermitSpecial : BaseState
    {
        private readonly float totalDuration = 1;

        private float duration;
        private bool success = false;

        public override void OnEnter()
        {
            base.OnEnter();
            // With attack speed 2 this gives a 0.5 s animation.
            duration = this.totalDuration / attackSpeedStat;
            if (!isGrounded)
            {
                duration = 1;
                outer.SetNextStateToMain();
            }
            else
            {
                
                base.PlayCrossfade("Body", "BurrowIn", "BurrowIn.playbackRate", duration, 0.1f);
                Util.PlaySound(EntityStates.HermitCrab.BurrowIn.burrowInSoundString, gameObject);
                EffectManager.SimpleMuzzleFlash(EntityStates.HermitCrab.BurrowIn.burrowPrefab, gameObject, "BurrowCenter", false);
                success = true;
            }

        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if(isGrounded)
            {
                characterMotor.velocity = Vector3.zero;
            }
            // This uses the same scaled time as the animation; for example, 1 / 1.25 gives an
            // anchor after 0.8 s.
            if (this.fixedAge >= this.totalDuration / attackSpeedStat)
            {

                // A zero walk coefficient stops walking movement; HermitUnanchor sets it back to
                // 1.
                characterMotor.walkSpeedPenaltyCoefficient = 0;
                outer.SetNextState(new HermitAnchored());
            }
        }

        public override void OnExit()
        {

            // This is true only when the character was grounded on entry, so an airborne attempt
            // leaves the flag and buffs unchanged.
            if (success)
            {
                // Because this is set in OnExit, an interrupted burrow still counts as anchored.
                GetComponent<HermitComponent>().isAnchored = true;

                if (NetworkServer.active)
                {
                    characterBody.AddBuff(RoR2Content.Buffs.ElephantArmorBoost);
                    ChatMessage.Send("Added buff, current count: " + characterBody.GetBuffCount(RoR2Content.Buffs.ElephantArmorBoost).ToString());
                }
            }

            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Other states need at least Vehicle priority to interrupt the burrow.
            return InterruptPriority.Vehicle;
        }
   
    }
}

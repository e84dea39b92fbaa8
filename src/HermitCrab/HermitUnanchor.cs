/*
 * Undoes anchoring. It clears the shared flag, has the server remove one armor buff stack, plays
 * the burrow-out animation, sound and effect, and turns the motor and walking back on. It returns
 * to the main state after 0.4 / attack speed seconds.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Utils;


namespace HermitCrab
{
    public class HermitUnanchor : BaseState
    {
        private readonly float totalDuration = 0.4f;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // With the flag cleared, HermitComponent stops turning the motor off, so the motor
            // enabled below stays on.
            GetComponent<HermitComponent>().isAnchored = false;

            if (NetworkServer.active)
            {
                characterBody.RemoveBuff(RoR2Content.Buffs.ElephantArmorBoost);
                ChatMessage.Send("Removed buff, current count: " + characterBody.GetBuffCount(RoR2Content.Buffs.ElephantArmorBoost).ToString());
            }

            duration = this.totalDuration / attackSpeedStat;
            // The clip length passed is twice the state length; for example, at attack speed 1 the
            // state lasts 0.4 s and the clip is timed for 0.8 s.
            base.PlayCrossfade("Body", "BurrowOut", "BurrowOut.playbackRate", duration*2, 0.1f);
            Util.PlaySound(EntityStates.HermitCrab.BurrowOut.burrowOutSoundString, gameObject);
            EffectManager.SimpleMuzzleFlash(EntityStates.HermitCrab.BurrowOut.burrowPrefab, gameObject, "BurrowCenter", false);
            characterMotor.enabled = true;
            // This restores normal walking after HermitSpecial zeroed it.
            characterMotor.walkSpeedPenaltyCoefficient = 1;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (this.fixedAge >= this.totalDuration / attackSpeedStat)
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
}

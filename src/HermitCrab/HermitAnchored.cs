/*
 * Burrowed idle state that holds the burrowed pose and, on the authority client only, checks skill
 * inputs each tick to choose the next state. The choices are a primary attack, a secondary attack,
 * a utility relocation or unanchoring. For the chosen skill it spends one stock, unless that
 * skill's own state spends it.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Utils;

namespace HermitCrab
{
    public class HermitAnchored : BaseState
    {
        public override void OnEnter()
        {
            base.OnEnter();
            
            base.PlayCrossfade("Body", "Burrowed", 0.1f);


        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();


            // Holds the skill whose stock must be spent for the state queued last; it stays null
            // when only the primary is pressed.
            GenericSkill spent = null;
            if (base.inputBank.skill1.down && base.isAuthority)
                this.outer.SetNextState(new HermitPrimary());

            // Several skills pressed on one tick each queue a state; only the last queued state is
            // used, and only it spends stock.
            if (base.inputBank.skill2.down && base.skillLocator.secondary.stock > 0 && base.isAuthority)
            {
                this.outer.SetNextState(new HermitSecondary());
                spent = this.skillLocator.secondary;
            }

            // HermitUtility deducts its own utility charge on entry when grounded.
            if (base.inputBank.skill3.down && base.skillLocator.utility.stock > 0 && base.isAuthority)
            {
                this.outer.SetNextState(new HermitUtility());
                spent = null;
            }

            // Unanchoring is checked last, so it wins over any other skill pressed on the same
            // tick.
            if (base.inputBank.skill4.down && base.skillLocator.special.stock > 0 && base.isAuthority)
            {
                this.outer.SetNextState(new HermitUnanchor());
                spent = this.skillLocator.special;
            }

            // Stock is spent once, after all checks, so at most one charge leaves per tick.
            if (spent)
                spent.DeductStock(1);
        }

        public override void OnExit()
        {
            base.OnExit();
        }

        /// <summary>
        /// Other states need at least Vehicle priority to interrupt this one.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Vehicle;
        }
   
    }
}

/*
 * Keeps the anchored flag that the Hermit states share; while it is set, each physics tick zeroes
 * the motor's horizontal velocity and turns the motor off, and otherwise it holds the motor mass
 * at 100.
 */
using UnityEngine;
using RoR2;
using EntityStates;

namespace HermitCrab
{
    public class HermitComponent:MonoBehaviour
    {
        /// <summary>
        /// HermitSpecial sets this on exit and HermitUnanchor clears it; HermitUtility reads it to
        /// choose its next state.
        /// </summary>
        public bool isAnchored;

        public void Awake()
        {
            isAnchored = false;
        }

        public void FixedUpdate()
        {
            if (isAnchored)
            {
                GetComponent<CharacterMotor>().velocity.x = 0f;
                GetComponent<CharacterMotor>().velocity.z = 0f;
                if (GetComponent<CharacterMotor>().enabled)
                    GetComponent<CharacterMotor>().enabled = false;
            }
            else
            {
                GetComponent<CharacterMotor>().mass = 100f;
            }
        }
    }
}

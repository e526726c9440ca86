using ElementalistMod.Survivors.Elementalist;
using RoR2;
using UnityEngine;
using static On.EntityStates.GenericCharacterMain;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    public static class ElementalistPhysics
    {
        public static void Init()
        {
            // a jump by this character clears the air-control lock before the jump is applied;
            // other characters' jumps are untouched
            On.EntityStates.GenericCharacterMain.ApplyJumpVelocity += GenericCharacterMain_ApplyJumpVelocity;
        }

        private static void GenericCharacterMain_ApplyJumpVelocity(orig_ApplyJumpVelocity orig, CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault)
        {
            // Cleared before orig applies the jump, so the jump keeps air control. Sail sets the
            // lock again while airborne.
            if (characterMotor && ElementalistSurvivor.IsElementalist(characterBody))
            {
                characterMotor.disableAirControlUntilCollision = false;
            }
            orig(characterMotor, characterBody, horizontalBonus, verticalBonus, vault);
        }

        /// <summary>
        /// The sail: while the motor is airborne, air control stays off until it touches something.
        /// </summary>
        /// <param name="motor">The elementalist's motor.</param>
        public static void Sail(CharacterMotor motor)
        {
            // On the ground the flag is left as it is.
            if (motor && !motor.isGrounded)
            {
                motor.disableAirControlUntilCollision = true;
            }
        }
    }

}

// Stand-in for the game (EntityStates.BaseCharacterMain, GenericCharacterMain, SpawnTeleporterState, Idle,
// StunState and the vanilla states whose static fields the mod reads): the body's main state moves, sprints,
// jumps and fires skills from the input bank, plainly; not the game.
using RoR2;
using UnityEngine;

namespace EntityStates
{
    public class Idle : EntityState
    {
    }

    public class BaseCharacterMain : BaseState
    {
    }

    public class GenericCharacterMain : BaseCharacterMain
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            HandleMovements();
            PerformInputs();
        }

        public override void OnExit()
        {
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
            }
            base.OnExit();
        }

        // Moves along the input bank's move vector, turns to it, sprints on a sprint press and jumps.
        public virtual void HandleMovements()
        {
            InputBankTest bank = inputBank;
            CharacterMotor motor = characterMotor;
            CharacterBody body = characterBody;
            if (!bank || !body)
            {
                return;
            }
            Vector3 move = bank.moveVector;
            if (motor)
            {
                motor.moveDirection = move;
            }
            if (characterDirection && move != Vector3.zero)
            {
                characterDirection.moveVector = move;
            }
            if (bank.sprint.justPressed)
            {
                body.isSprinting = true;
            }
            if (body.isSprinting && move.sqrMagnitude < 0.01f)
            {
                body.isSprinting = false;
            }
            // Jumps are capped at the body's baseJumpCount here, while the game checks
            // maxJumpCount, which adds extra jumps granted by items.
            if (motor && bank.jump.justPressed && motor.jumpCount < body.baseJumpCount)
            {
                ApplyJumpVelocity(motor, body, 1f, 1f, false);
                motor.jumpCount++;
            }
        }

        protected virtual void PerformInputs()
        {
            SkillLocator locator = skillLocator;
            InputBankTest bank = inputBank;
            if (!locator || !bank)
            {
                return;
            }
            HandleSkill(locator.primary, bank.skill1);
            HandleSkill(locator.secondary, bank.skill2);
            HandleSkill(locator.utility, bank.skill3);
            HandleSkill(locator.special, bank.skill4);
        }

        private void HandleSkill(GenericSkill skill, InputBankTest.ButtonState button)
        {
            if (!skill || !skill.skillDef)
            {
                return;
            }
            bool pressed = skill.skillDef.mustKeyPress ? button.justPressed : button.down;
            if (pressed && CanExecuteSkill(skill))
            {
                skill.ExecuteIfReady();
            }
        }

        public virtual bool CanExecuteSkill(GenericSkill skillSlot)
        {
            return true;
        }

        // Every jump goes through here, and through its hook.
        public static void ApplyJumpVelocity(CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault = false)
        {
            On.EntityStates.GenericCharacterMain.RunApplyJumpVelocity(ApplyJumpVelocityBody, characterMotor, characterBody, horizontalBonus, verticalBonus, vault);
        }

        private static void ApplyJumpVelocityBody(CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault)
        {
            Vector3 direction = characterMotor.moveDirection;
            direction.y = 0f;
            if (direction.sqrMagnitude > 1f)
            {
                direction.Normalize();
            }
            Vector3 velocity = direction * characterBody.moveSpeed * horizontalBonus;
            velocity.y = characterBody.jumpPower * verticalBonus;
            characterMotor.velocity = velocity;
            characterMotor.Motor.ForceUnground();
        }
    }

    // The arrival state of the "Body" machine: a short wait, then the main state.
    public class SpawnTeleporterState : BaseState
    {
        public static float duration = 0.5f;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Death;
        }
    }

    // What a stun puts the body's main machine in: no moving, no skills, until stunDuration ends.
    public class StunState : BaseState
    {
        public float stunDuration = 1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (characterMotor)
            {
                characterMotor.moveDirection = Vector3.zero;
            }
        }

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
            return InterruptPriority.Frozen;
        }
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FirePistol2 : BaseSkillState
    {
        public static GameObject muzzleEffectPrefab;
    }
}

namespace EntityStates.Bandit2
{
    public class StealthMode : BaseState
    {
        public static GameObject smokeBombEffectPrefab;
    }
}

namespace EntityStates.Toolbot
{
    public class ToolbotDash : BaseSkillState
    {
        // Zero until the game's content has loaded.
        public static float massThresholdForKnockback;
    }
}

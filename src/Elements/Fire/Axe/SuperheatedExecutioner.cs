/*
 * A short self-buff skill. The server adds the timed executioner buff, every instance applies the
 * executioner look to the model, and the authority returns to the main state after 0.1 s.
 */
using EntityStates;
using RoR2;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Axe
{
    public class SuperheatedExecutioner : BaseSkillState
    {
        public static float duration = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();
            Util.PlaySound("HenrySwordSwing", gameObject);
            if (NetworkServer.active)
            {
                characterBody.AddTimedBuff(FireAxeSkills.executionerBuff, FireAxeSkills.executionerDuration);
            }
            FireAxeVisuals.ExecutionerLooks(characterBody, GetModelTransform());
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Uses Skill rather than PrioritySkill, unlike the attack states above.
            return InterruptPriority.Skill;
        }
    }
}

/*
 * A self-buff skill. The server adds the timed overheated buff, every instance starts the solar
 * flare aura on the model and passes it that buff, and the authority returns to the main state
 * after 0.1 s.
 */
using EntityStates;
using RoR2;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow
{
    public class OverheatedSystems : BaseSkillState
    {
        public static float duration = 0.1f;

        public override void OnEnter()
        {
            base.OnEnter();
            if (NetworkServer.active)
            {
                characterBody.AddTimedBuff(FireCrossbowSkills.overheatedBuff, FireCrossbowSkills.overheatedDuration);
            }
            Survivors.Elementalist.Components.SolarFlareAura.Begin(characterBody, GetModelTransform(), FireCrossbowSkills.overheatedAuraParticleSize, FireCrossbowSkills.overheatedBuff);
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
            // Uses Skill priority, like the other buff states.
            return InterruptPriority.Skill;
        }
    }
}

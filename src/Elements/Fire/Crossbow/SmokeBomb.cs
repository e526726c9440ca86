/*
 * A smoke bomb. The authority fires a damaging blast with no knockback centred on the body's core.
 * Every instance spawns the smoke cloud visual at the feet. The server creates a SmokeBombZone
 * there, tagged with the user's team, which handles cloaking and breaking enemy AI targets for the
 * smoke's lifetime. The state itself ends after 0.2 s.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow
{
    public class SmokeBomb : BaseSkillState
    {
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration);
            if (isAuthority)
            {
                new BlastAttack
                {
                    attacker = gameObject,
                    inflictor = gameObject,
                    teamIndex = GetTeam(),
                    position = characterBody.corePosition,
                    radius = FireCrossbowSkills.smokeBombRadius,
                    baseDamage = FireCrossbowSkills.smokeBombDamage * damageStat,
                    procCoefficient = 1f,
                    crit = RollCrit(),
                    damageType = DamageTypeCombo.GenericUtility,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseForce = 0f,
                    attackerFiltering = AttackerFiltering.NeverHitSelf
                }.Fire();
            }
            Survivors.Elementalist.Components.SmokeCloud.Spawn(characterBody.footPosition, FireCrossbowSkills.smokeBombRadius, FireCrossbowSkills.smokeBombDuration);
            if (NetworkServer.active)
            {
                // The zone is a separate object so it outlasts this short state. It removes itself
                // when the smoke duration ends.
                SmokeBombZone zone = new GameObject("ElementalistSmokeBombZone").AddComponent<SmokeBombZone>();
                zone.transform.position = characterBody.footPosition;
                zone.team = GetTeam();
            }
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
            return InterruptPriority.Skill;
        }
    }
}

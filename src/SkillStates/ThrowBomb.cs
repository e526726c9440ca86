using EntityStates;
using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.SkillStates
{
    /// <summary>
    /// The Bomb special, on the "Weapon2" machine: a lobbed bomb along the aim that explodes on
    /// impact.
    /// </summary>
    public class ThrowBomb : BaseSkillState
    {
        /// <summary>
        /// Not const: the description reads it once, at Init.
        /// </summary>
        public static float DamageCoefficient = 2.5f;
        public static float baseDuration = 0.65f;
        // The bomb leaves the hand this far into the gesture.
        public static float throwPercentTime = 0.35f;
        public static float throwForce = 80f;

        private float duration;
        private bool hasThrown;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            StartAimMode(2f, false);
            PlayAnimation("Gesture, Override", "ThrowBomb", "ThrowBomb.playbackRate", duration);
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (!hasThrown && fixedAge >= duration * throwPercentTime)
            {
                hasThrown = true;
                Throw();
            }

            if (isAuthority && fixedAge >= duration)
            {
                outer.SetNextStateToMain();
            }
        }

        private void Throw()
        {
            // Only the authority throws, so there is one bomb however many instances run this.
            if (!isAuthority) return;
            Ray aimRay = GetAimRay();
            ProjectileManager.instance.FireProjectile(new FireProjectileInfo
            {
                projectilePrefab = ElementalistAssets.bombProjectilePrefab,
                position = aimRay.origin,
                rotation = Util.QuaternionSafeLookRotation(aimRay.direction),
                owner = gameObject,
                damage = DamageCoefficient * damageStat,
                force = throwForce,
                crit = RollCrit()
            });
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // The other skills on "Weapon2" can't cut the throw short.
            return InterruptPriority.PrioritySkill;
        }
    }
}

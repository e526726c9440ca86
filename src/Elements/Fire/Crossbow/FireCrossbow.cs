/*
 * Skill states for a crossbow weapon, built on FireCrossbowState, whose two helpers play the shot
 * effects on every instance and build a projectile from the aim ray. The projectile itself is only
 * fired where the state has authority. Most states return to main after a base time divided by
 * attack speed. The flaring bolt is split in two: a charge state measures how long the key is held
 * and hands that value to a fire state, which serializes it so every copy of the state agrees.
 * BlisteringBoltsTracker is a separate server-side component that adds a buff stack on each OnHit
 * call and clears every stack once its timer runs out without a new hit.
 */
using ElementalistMod.Survivors.Elementalist.Components;
using EntityStates;
using EntityStates.Commando.CommandoWeapon;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow
{
    // stacking buff from consecutive hits; the server owns it and clears it when the timer runs out
    public class BlisteringBoltsTracker : MonoBehaviour
    {
        /// <summary>
        /// cached once in Awake; stays null if the object has no CharacterBody, which is why both
        /// methods check it before touching buffs.
        /// </summary>
        private CharacterBody body;
        /// <summary>
        /// seconds left before the stacks are wiped; zero or below means idle, so FixedUpdate skips
        /// all work.
        /// </summary>
        private float timer;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        /// <summary>
        /// server-only: a client call returns without effect. Each hit refreshes the timer to the
        /// full stack duration, even at the cap, so steady hits keep the stacks alive indefinitely.
        /// </summary>
        public void OnHit()
        {
            if (!NetworkServer.active || !body)
            {
                return;
            }

            // with a cap of 3, the fourth hit adds nothing but still resets the timer below.
            if (body.GetBuffCount(FireCrossbowSkills.blisteringBoltsBuff) < FireCrossbowSkills.blisteringBoltsMaxStacks)
            {
                body.AddBuff(FireCrossbowSkills.blisteringBoltsBuff);
            }
            timer = FireCrossbowSkills.blisteringBoltsStackDuration;
        }

        /// <summary>
        /// counts down only while a timer is pending; stacks drop all at once rather than one at a
        /// time.
        /// </summary>
        private void FixedUpdate()
        {
            if (!NetworkServer.active || timer <= 0f)
            {
                return;
            }
            timer -= Time.fixedDeltaTime;
            // fires once, on the tick the timer crosses zero; a 2s duration at a 0.02s fixed step
            // clears the buff 100 ticks after the last hit.
            if (timer <= 0f && body)
            {
                body.SetBuffCount(FireCrossbowSkills.blisteringBoltsBuff.buffIndex, 0);
            }
        }
    }

    // shared crossbow shot effects and bolt firing
    public abstract class FireCrossbowState : BaseSkillState
    {
        // recoil scale per shot
        public static float recoil = 1f;

        /// <summary>
        /// runs on every instance, not just the authority, so remote players see and hear each
        /// shot. The 2s aim timer keeps the character turned toward the aim direction after firing.
        /// </summary>
        protected void PlayShootEffects(float bloom)
        {
            characterBody.SetAimTimer(2f);
            characterBody.AddSpreadBloom(bloom);
            PlayAnimation("CrossbowShoot, Override", "CrossbowShoot", "CrossbowShoot.playbackRate", FireCrossbowSkills.crossbowShootAnimDuration);
            EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, gameObject, ElementalistModel.crossbowMuzzleChildName, false);
            // the extra banks are loaded before any shot sound plays, so the sounds have an event
            // to resolve against.
            ElementalistLobbyAnimator.LoadExtraSoundBanks();
            foreach (string shotSound in FireCrossbowSkills.shotSounds)
            {
                Util.PlaySound(shotSound, gameObject);
            }
        }

        // fires one bolt from the aim ray with recoil and the crit roll
        protected void FireBolt(GameObject projectilePrefab, float damageCoefficient, DamageTypeCombo damageType, float spread = 0f)
        {
            // callers invoke this only under isAuthority. Damage is the coefficient times
            // damageStat at fire time: a 2.5 coefficient with damageStat 12 gives 30. Crit is
            // rolled separately for every bolt.
            Ray aimRay = GetAimRay();
            // a spread of zero, the default, fires straight down the aim ray with no random
            // offset.
            Vector3 dir = spread > 0f ? Util.ApplySpread(aimRay.direction, 0f, spread, 1f, 1f, 0f, 0f) : aimRay.direction;
            // pitch kick up and a small random yaw either side; doubling recoil doubles every
            // bound.
            AddRecoil(-0.5f * recoil, -1f * recoil, -0.3f * recoil, 0.3f * recoil); // scaled by recoil

            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = projectilePrefab,
                position = aimRay.origin,
                rotation = Util.QuaternionSafeLookRotation(dir),
                owner = gameObject,
                damage = damageCoefficient * damageStat,
                force = 200f,
                crit = RollCrit(),
                damageTypeOverride = damageType
            };
            ProjectileManager.instance.FireProjectile(info);
        }
    }

    // blistering bolts: rapid single shots
    public class BlisteringBolts : FireCrossbowState
    {
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            // a 0.5s base at attack speed 1.25 gives 0.4s before the state can end.
            duration = FireCrossbowSkills.blisteringBoltsDuration / attackSpeedStat;

            PlayShootEffects(0.4f);

            // effects already played on every instance above; only the authority spawns the
            // projectile.
            if (isAuthority)
            {
                FireBolt(FireCrossbowSkills.blisteringBoltProjectile, FireCrossbowSkills.blisteringBoltsDamage, DamageTypeCombo.GenericPrimary);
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

        /// <summary>
        /// Skill priority lets skill-level states interrupt the shot but not lower ones.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }

    // flaring bolts: charged shot - hold to charge, release to fire; full charge upgrades the prefab
    public class FlaringBoltCharge : FireCrossbowState
    {
        /// <summary>
        /// charge time after attack speed; the charge value is fixedAge divided by this.
        /// </summary>
        private float chargeDuration;
        /// <summary>
        /// latches the first tick at full charge so the pop and sound stop happen once.
        /// </summary>
        private bool fullyCharged;
        /// <summary>
        /// zero means no charge sound is playing.
        /// </summary>
        private uint chargeSoundID;
        /// <summary>
        /// visual orb; destroyed on exit whatever the reason the state ends.
        /// </summary>
        private FlaringBoltChargeOrb orb;

        public override void OnEnter()
        {
            base.OnEnter();
            chargeDuration = FireCrossbowSkills.flaringBoltChargeDuration / attackSpeedStat;
            characterBody.SetAimTimer(2f);

            ElementalistLobbyAnimator.LoadExtraSoundBanks();
            // the returned ID is kept so the loop can be faded out at full charge or on exit.
            chargeSoundID = Util.PlayAttackSpeedSound(FireCrossbowSkills.flaringBoltChargeSound, gameObject, attackSpeedStat);
            orb = FlaringBoltChargeOrb.Spawn(GetModelTransform());
        }

        public override void Update()
        {
            base.Update();
            // uses frame age for smooth visuals. The 0.001 floor keeps the glow from being set to
            // exactly zero while charging; OnExit sends the real zero. At age 0.3 with a 0.6s
            // charge time this is 0.5.
            float charge = Mathf.Max(0.001f, Mathf.Clamp01(age / chargeDuration));
            CrossbowChargeGlow.Set(GetModelTransform(), charge);
            if (orb)
            {
                orb.charge = charge;
            }
        }

        /// <summary>
        /// resetting the ID to zero makes repeat calls harmless, since both full charge and OnExit
        /// call this.
        /// </summary>
        private void StopChargeSound()
        {
            if (chargeSoundID != 0)
            {
                // the fade setting is in seconds and Wwise expects milliseconds, so 0.25 becomes
                // 250.
                AkSoundEngine.StopPlayingID(chargeSoundID, (int)(FireCrossbowSkills.flaringBoltChargeSoundFade * 1000f), AkCurveInterpolation.AkCurveInterpolation_Linear);
                chargeSoundID = 0;
            }
        }

        public override void OnExit()
        {
            StopChargeSound();
            CrossbowChargeGlow.Set(GetModelTransform(), 0f);
            if (orb)
            {
                Object.Destroy(orb.gameObject);
            }

            base.OnExit();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // this fixed-step value, not the frame value from Update, is what gets passed to the
            // fire state.
            float charge = Mathf.Clamp01(fixedAge / chargeDuration);

            // reticle spread tightens as the bolt charges
            characterBody.SetAimTimer(2f);
            // bloom runs from 1 at the start to 0 at full charge, so a full-charge shot shows no
            // reticle spread.
            characterBody.SetSpreadBloom(1f - charge, false);

            if (!fullyCharged && charge >= 1f)
            {
                fullyCharged = true;
                EffectManager.SimpleMuzzleFlash(FirePistol2.muzzleEffectPrefab, gameObject, ElementalistModel.crossbowMuzzleChildName, false); // charge-ready pop
                StopChargeSound(); // stop the charge loop once full
            }

            // releasing the key at any time fires, so a tap passes a charge near zero and fires
            // the weakest bolt.
            if (isAuthority && !IsKeyDownAuthority())
            {
                outer.SetNextState(new FlaringBoltFire { charge = charge });
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }
    }

    // flaring bolt fire: one bolt, prefab + damage by charge
    public class FlaringBoltFire : FireCrossbowState
    {
        /// <summary>
        /// set by FlaringBoltCharge when it builds this state, and carried over the network in
        /// OnSerialize.
        /// </summary>
        public float charge;
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = FireCrossbowSkills.flaringBoltFireDuration / attackSpeedStat;

            PlayShootEffects(1f);

            if (isAuthority)
            {
                // the piercing prefab needs a full charge, while damage scales smoothly: with a
                // min of 2 and a max of 6, a charge of 0.5 deals 4 times damageStat.
                bool charged = charge >= 1f;
                FireBolt(charged ? FireCrossbowSkills.flaringBoltPiercingProjectile : FireCrossbowSkills.flaringBoltProjectile,
                    Mathf.Lerp(FireCrossbowSkills.flaringBoltMinDamage, FireCrossbowSkills.flaringBoltMaxDamage, charge),
                    DamageTypeCombo.GenericPrimary);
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

        /// <summary>
        /// charge is written after the base payload so remote copies get the same prefab and damage
        /// choice.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(charge);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            // must read in the same order OnSerialize wrote.
            charge = reader.ReadSingle();
        }
    }

    // volatile bolt: single shot with its own projectile
    public class VolatileBolt : FireCrossbowState
    {
        private float duration;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = FireCrossbowSkills.volatileBoltDuration / attackSpeedStat;

            PlayShootEffects(0.6f);

            if (isAuthority)
            {
                FireBolt(FireCrossbowSkills.volatileBoltProjectile, FireCrossbowSkills.volatileBoltImpactDamage, DamageTypeCombo.GenericPrimary);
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

    // sizzling volley: a burst of bolts spread evenly over the fire duration, more bolts with attack speed
    public class SizzlingVolley : FireCrossbowState
    {
        public static float spread = 2f; // each bolt's aim spread, degrees either side of the reticle

        private int boltCount;
        private int boltsFired;
        private float interval;

        public override void OnEnter()
        {
            base.OnEnter();
            // attack speed adds bolts rather than shortening the volley: a base of 4 at 1.3 attack
            // speed floors 5.2 to 5, and the Max keeps at least one bolt.
            boltCount = Mathf.Max(1, Mathf.FloorToInt(FireCrossbowSkills.sizzlingVolleyBolts * attackSpeedStat));
            // a 1s fire duration with 5 bolts gives 0.2s between shots.
            interval = FireCrossbowSkills.sizzlingVolleyFireDuration / boltCount;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // bolt n fires once fixedAge reaches n times interval, so the first fires on the first
            // tick. The while loop fires several in one tick when the interval is shorter than the
            // fixed step, so no bolt is skipped.
            while (boltsFired < boltCount && fixedAge >= boltsFired * interval)
            {
                boltsFired++;
                // effects play for every bolt on every instance; only the projectile is gated on
                // authority.
                PlayShootEffects(0.3f);
                if (isAuthority)
                {
                    FireBolt(FireCrossbowSkills.sizzlingVolleyProjectile, FireCrossbowSkills.sizzlingVolleyDamage, DamageTypeCombo.GenericSecondary, spread);
                }
            }

            // the state ends only after both the last bolt and the full unscaled fire duration.
            if (isAuthority && boltsFired >= boltCount && fixedAge >= FireCrossbowSkills.sizzlingVolleyFireDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }

    // heavy single-shot base, held for a duration scaled by attack speed
    public abstract class FireCrossbowSecondaryShot : FireCrossbowState
    {
        /// <summary>
        /// shared by every subclass; at attack speed 2 the shot ends after 0.2s.
        /// </summary>
        public static float baseDuration = 0.4f; // time before returning to the main state

        private float duration;

        /// <summary>
        /// each subclass supplies its projectile and damage coefficient; everything else about the
        /// shot is shared.
        /// </summary>
        protected abstract GameObject Projectile { get; }
        protected abstract float DamageCoefficient { get; }

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;

            PlayShootEffects(1f);

            if (isAuthority)
            {
                FireBolt(Projectile, DamageCoefficient, DamageTypeCombo.GenericSecondary);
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
            return InterruptPriority.PrioritySkill;
        }
    }

    // blazing bola shot
    public class BlazingBola : FireCrossbowSecondaryShot
    {
        protected override GameObject Projectile => FireCrossbowSkills.blazingBolaProjectile;
        protected override float DamageCoefficient => FireCrossbowSkills.blazingBolaDamage;
    }

    // pyrobolt shot
    public class Pyrobolt : FireCrossbowSecondaryShot
    {
        protected override GameObject Projectile => FireCrossbowSkills.pyroboltProjectile;
        protected override float DamageCoefficient => FireCrossbowSkills.pyroboltDamage;
    }
}

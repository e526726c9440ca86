// Stand-in for the game (RoR2.HealthComponent, GlobalEventManager, SetStateOnHurt): a body's health and how a
// hit is taken, for the mod's calls; not the game. TakeDamage runs TakeDamageProcess through its hook chain: a
// crit doubles the damage, armour reduces it (not for BypassArmor), barrier takes it first, then health; then
// stuns (Stun1s), GlobalEventManager.onServerDamageDealt, and on death the body's CharacterDeathBehavior and
// onCharacterDeathGlobal. Attacks deal their hits through GlobalEventManager.Hit, which adds the on-hit effects
// (CrippleOnHit). Health regenerates and barrier decays (all of it over 30 s) each fixed step.
using System;
using UnityEngine;

namespace RoR2
{
    public class HealthComponent : MonoBehaviour
    {
        public float health;
        public float barrier;

        public CharacterBody body => GetComponent<CharacterBody>();
        public bool alive => health > 0f;
        public float fullHealth => body ? body.maxHealth : 0f;
        public float fullBarrier => fullHealth;
        public float fullCombinedHealth => fullHealth;
        public float combinedHealth => health + barrier;
        public float combinedHealthFraction => fullCombinedHealth > 0f ? combinedHealth / fullCombinedHealth : 0f;

        private void FixedUpdate()
        {
            if (!alive)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            CharacterBody self = body;
            if (self && self.regen > 0f)
            {
                health = Mathf.Min(fullHealth, health + self.regen * dt);
            }
            barrier = Mathf.Max(0f, barrier - fullBarrier / 30f * dt);
        }

        public void AddBarrier(float value)
        {
            if (alive)
            {
                barrier = Mathf.Min(fullBarrier, barrier + value);
            }
        }

        public float Heal(float amount, ProcChainMask procChainMask, bool nonRegen = true)
        {
            if (!alive || amount <= 0f)
            {
                return 0f;
            }
            float before = health;
            health = Mathf.Min(fullHealth, health + amount);
            return health - before;
        }

        public void TakeDamage(DamageInfo damageInfo)
        {
            if (damageInfo != null && alive)
            {
                On.RoR2.HealthComponent.RunTakeDamageProcess(TakeDamageProcessBody, this, damageInfo);
            }
        }

        private static void TakeDamageProcessBody(HealthComponent self, DamageInfo damageInfo)
        {
            if (!self.alive)
            {
                return;
            }
            CharacterBody victim = self.body;
            float damage = damageInfo.damage;
            if (damageInfo.crit)
            {
                damage *= 2f;
            }
            float armor = victim ? victim.armor : 0f;
            if ((damageInfo.damageType.damageType & DamageType.BypassArmor) == 0)
            {
                damage *= armor >= 0f ? 1f - armor / (armor + 100f) : 2f - 100f / (100f - armor);
            }
            damage = Mathf.Max(0f, damage);
            float dealt = damage;
            float absorbed = Mathf.Min(self.barrier, damage);
            self.barrier -= absorbed;
            damage -= absorbed;
            self.health -= damage;
            if ((damageInfo.damageType.damageType & DamageType.NonLethal) != 0)
            {
                self.health = Mathf.Max(1f, self.health);
            }
            if (damageInfo.force != Vector3.zero && victim && victim.characterMotor)
            {
                victim.characterMotor.ApplyForce(damageInfo.force);
            }
            SetStateOnHurt stun = self.GetComponent<SetStateOnHurt>();
            if (stun && self.alive && (damageInfo.damageType.damageType & DamageType.Stun1s) != 0)
            {
                stun.SetStun(1f);
            }
            var report = new DamageReport(damageInfo, self, dealt);
            GlobalEventManager.ServerDamageDealt(report);
            if (!self.alive)
            {
                self.health = 0f;
                CharacterDeathBehavior death = self.GetComponent<CharacterDeathBehavior>();
                if (death)
                {
                    death.OnDeath();
                }
                GlobalEventManager.OnCharacterDeath(report);
            }
        }
    }

    public class GlobalEventManager
    {
        public static event Action<DamageReport> onServerDamageDealt;
        public static event Action<DamageReport> onCharacterDeathGlobal;

        internal static void ServerDamageDealt(DamageReport report)
        {
            onServerDamageDealt?.Invoke(report);
        }

        internal static void OnCharacterDeath(DamageReport report)
        {
            onCharacterDeathGlobal?.Invoke(report);
        }

        // Stand-in only: one attack's hit on a victim, with the on-hit effects of a hit that can proc.
        internal static void Hit(HealthComponent victim, DamageInfo damageInfo)
        {
            if (!victim || !victim.alive)
            {
                return;
            }
            victim.TakeDamage(damageInfo);
            CharacterBody body = victim.body;
            if (damageInfo.procCoefficient > 0f && body
                && (damageInfo.damageType.damageType & DamageType.CrippleOnHit) != 0)
            {
                body.AddTimedBuff(RoR2Content.Buffs.Cripple, 3f);
            }
        }
    }

    // Puts the body's target machine into a stun, and its other machines idle, when a hit stuns it.
    public class SetStateOnHurt : MonoBehaviour
    {
        public EntityStateMachine targetStateMachine;
        public EntityStateMachine[] idleStateMachine = new EntityStateMachine[0];

        public void SetStun(float duration)
        {
            if (!targetStateMachine)
            {
                return;
            }
            targetStateMachine.SetInterruptState(new EntityStates.StunState { stunDuration = duration }, EntityStates.InterruptPriority.Pain);
            foreach (EntityStateMachine machine in idleStateMachine)
            {
                if (machine)
                {
                    machine.SetNextState(new EntityStates.Idle());
                }
            }
        }

        // Ends a stun at once.
        internal void Cleanse()
        {
            if (targetStateMachine && targetStateMachine.state is EntityStates.StunState)
            {
                targetStateMachine.SetNextStateToMain();
            }
        }
    }
}

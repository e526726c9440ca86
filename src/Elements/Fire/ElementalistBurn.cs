using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire
{
    /// <summary>
    /// The single shared Elementalist Fire "Burn" debuff.
    /// Coexists with vanilla burn — does NOT replace OnFire.
    /// Stacks = count of instances of the ElementalistBurn buff.
    /// </summary>
    public static class ElementalistBurn
    {
        /// <summary>
        /// Each Burn stack deals (this × attacker's attack damage) per second.
        /// </summary>
        public const float damageCoefficientPerStack = 0.5f;

        /// <summary>
        /// Seconds without a refresh before one stack falls off.
        /// </summary>
        public const float stackDecayInterval = 2f;

        /// <summary>
        /// How often Burn's accumulated damage is flushed as a self-DoT.
        /// Damage is *computed* every fixed update, but actually *applied*
        /// on this tick.
        /// </summary>
        public const float tickInterval = 0.25f;

        /// <summary>
        /// Set only by Init; every stack query and change reads it, so Init must run before any
        /// Burn call.
        /// </summary>
        public static BuffDef buffDef;

        /// <summary>
        /// Damage-type tag for hits that add a Burn stack — see
        /// DamageAPI usage in BurningBlade.
        /// </summary>
        public static DamageAPI.ModdedDamageType applyBurnDamageType;

        public static void Init()
        {
            buffDef = Modules.Content.CreateAndAddBuff(
                "ElementalistBurn",
                ElementalistIcons.Buff("ElementalistBurn", "OnFire"),
                new Color(0.95f, 0.2f, 0.4f),
                canStack: true,
                isDebuff: true);

            // Reserved once here. BurningBlade tags its finisher with it, and the handler below
            // turns each tagged hit into a stack.
            applyBurnDamageType = DamageAPI.ReserveDamageType();

            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            // Hits tagged with the Burn damage type add a stack.
            if (report.damageInfo != null && report.damageInfo.HasModdedDamageType(applyBurnDamageType))
            {
                // One stack per tagged hit, for each victim it damages. attackerBody may be null,
                // and Apply then keeps any attacker already recorded.
                Apply(report.victimBody, report.attackerBody, 1);
            }
        }

        // ---- public ops ------------------------------------------------

        public static int GetStacks(CharacterBody victim)
        {
            if (!victim) return 0;
            // Zero for a missing body, so callers need no null check of their own.
            return victim.GetBuffCount(buffDef);
        }

        /// <summary>
        /// Stacks Burn + refreshes the 2-second group timer, attributing DoT
        /// to <paramref name="attacker"/>. Server only.
        /// </summary>
        public static void Apply(CharacterBody victim, CharacterBody attacker, int stacks = 1)
        {
            // Stacks and controllers exist only on the server, so on clients this call does
            // nothing.
            if (!NetworkServer.active) return;
            if (stacks <= 0) return;
            // A dead or healthless victim gains nothing, so no controller is ever attached to a
            // corpse.
            if (!victim || !victim.healthComponent || !victim.healthComponent.alive) return;

            for (int i = 0; i < stacks; i++)
                victim.AddBuff(buffDef);

            // Added with the first stack and reused after that. It destroys itself once the stacks
            // run out.
            var controller = GetOrAddController(victim);
            controller.Refresh(attacker);
        }

        /// <summary>
        /// Refresh the timer with no new stack (e.g. non-crit Elementalist hits).
        /// </summary>
        public static void Refresh(CharacterBody victim, CharacterBody attacker)
        {
            if (!NetworkServer.active) return;
            if (!victim) return;
            // A refresh never starts a Burn. Only targets that already burn get their timer reset.
            if (!victim.HasBuff(buffDef)) return;

            var controller = GetOrAddController(victim);
            controller.Refresh(attacker);
        }

        /// <summary>
        /// Remove all stacks; return the count consumed.
        /// </summary>
        public static int ConsumeAll(CharacterBody victim)
        {
            return Consume(victim, GetStacks(victim));
        }

        public static int Consume(CharacterBody victim, int stacks)
        {
            if (!NetworkServer.active) return 0;
            if (!victim) return 0;
            // Clamped to what is present. For example, asking for 5 of 3 stacks removes 3 and
            // returns 3. Asking with none present returns 0.
            stacks = Mathf.Min(stacks, GetStacks(victim));
            if (stacks <= 0) return 0;

            // Flush queued Burn damage *before* the buffs come off, so any DoT
            // left queued in the controller is not dropped.
            var controller = victim.GetComponent<ElementalistBurnController>();
            // No controller means nothing is queued, so the buffs are simply removed.
            if (controller) controller.FlushPendingDamage();

            for (int i = 0; i < stacks; i++)
                victim.RemoveBuff(buffDef);

            return stacks;
        }

        private static ElementalistBurnController GetOrAddController(CharacterBody victim)
        {
            var c = victim.GetComponent<ElementalistBurnController>();
            if (!c) c = victim.gameObject.AddComponent<ElementalistBurnController>();
            return c;
        }
    }

    /// <summary>
    /// Drives Burn's 2-second timer + DoT ticking on a stacked target.
    /// Removed once the buff is gone.
    /// </summary>
    public class ElementalistBurnController : MonoBehaviour
    {
        /// <summary>
        /// The victim whose stacks are counted, damaged and removed.
        /// </summary>
        CharacterBody body;

        GameObject attacker;
        CharacterBody attackerBody;

        // Cached so Burn keeps ticking after the attacker is gone.
        float lastAttackerDamage;

        float decayTimer;
        float tickTimer;
        float pendingDamage;

        void Awake()
        {
            body = GetComponent<CharacterBody>();
            // The first stack gets the full interval even before Refresh sets the timer.
            decayTimer = ElementalistBurn.stackDecayInterval;
        }

        public void Refresh(CharacterBody newAttacker)
        {
            // Any refresh restarts the full 2 seconds, even one with no attacker.
            decayTimer = ElementalistBurn.stackDecayInterval;
            // A null attacker keeps the previous attacker and its cached damage. If none was ever
            // set, the cached damage stays 0 and nothing accrues.
            if (newAttacker)
            {
                attacker = newAttacker.gameObject;
                attackerBody = newAttacker;
                lastAttackerDamage = newAttacker.damage;
            }
        }

        void FixedUpdate()
        {
            // Ticks run only on the server and only against a living body. In any other case the
            // component removes itself, and the pool goes with it.
            if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }

            int stacks = body.GetBuffCount(ElementalistBurn.buffDef);
            if (stacks <= 0)
            {
                UnityEngine.Object.Destroy(this);
                return;
            }

            // Follows the attacker's current damage while it lives. After that, the last value
            // seen keeps being used.
            if (attackerBody)
                lastAttackerDamage = attackerBody.damage;

            float dt = Time.fixedDeltaTime;

            // Damage known *every* frame, so the cached pool tracks the true
            // remaining damage. Actual TakeDamage fires on the tick interval.
            pendingDamage += stacks * ElementalistBurn.damageCoefficientPerStack * lastAttackerDamage * dt;

            tickTimer += dt;
            if (tickTimer >= ElementalistBurn.tickInterval)
            {
                // Subtracting rather than zeroing keeps the overshoot, so ticks stay on a
                // 0.25-second grid.
                tickTimer -= ElementalistBurn.tickInterval;
                FlushPendingDamage();
            }

            decayTimer -= dt;
            if (decayTimer <= 0f)
            {
                FlushPendingDamage();     // consume the pool before the stack goes
                // Adding the interval, rather than resetting it, drops one stack per 2 seconds. 3
                // stacks with no refresh fall at 2, 4 and 6 seconds, and at 0 stacks the next
                // update destroys the controller.
                decayTimer += ElementalistBurn.stackDecayInterval;
                body.RemoveBuff(ElementalistBurn.buffDef);
            }
        }

        /// <summary>
        /// Take the pending Burn DoT right now, so a Consume() performed after
        /// the accumulated damage is exact.
        /// </summary>
        public void FlushPendingDamage()
        {
            // An empty pool is a no-op and deals no zero-damage hit.
            if (pendingDamage <= 0f)
            {
                pendingDamage = 0f;
                return;
            }
            if (!body || !body.healthComponent || !body.healthComponent.alive)
            {
                pendingDamage = 0f;
                return;
            }

            // With a proc coefficient of 0, Stoke the Flames ignores this hit. Without the Burn
            // damage type, the hit adds no stack, so ticks never feed Burn.
            var info = new DamageInfo
            {
                attacker = attacker,
                inflictor = attacker,
                damage = pendingDamage,
                crit = false,
                procCoefficient = 0f,
                position = body.corePosition,
                force = Vector3.zero,
                damageColorIndex = DamageColorIndex.Item,
                damageType = DamageType.DoT,
            };
            // Cleared before TakeDamage, so a flush reached from inside that call finds an empty
            // pool and cannot deal the same damage twice.
            pendingDamage = 0f;
            body.healthComponent.TakeDamage(info);
        }

    }
}

// Stand-in for the game (RoR2.CharacterBody with its BodyFlags and AssetReferences, TemporaryVisualEffect): a
// character's stats, buffs and parts, for the mod's calls; not the game. Stats are the prefab's base values at
// level 1, changed by buffs and by the library's GetStatCoefficients handlers; they are worked out again on the
// fixed step after anything marks them dirty (buff changes, sprinting, MarkAllStatsDirty). The body's
// transform is its feet; its core is coreTransform, else half its capsule above the feet. A body whose model
// has no hurtboxes gets two: a capsule at its core and a weak point at its head.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using KinematicCharacterController;
using R2API;
using UnityEngine;

namespace RoR2
{
    public class CharacterBody : MonoBehaviour
    {
        [Flags]
        public enum BodyFlags : uint
        {
            None = 0,
            IgnoreFallDamage = 1,
            Mechanical = 2,
        }

        public static class AssetReferences
        {
            public static GameObject weakTempEffectPrefab = MakeWeakEffect();

            // The game's Weak effect, plainly: a temporary visual effect with a particle system to show.
            private static GameObject MakeWeakEffect()
            {
                GameObject prefab = GameObject.CreatePrefab("WeakCurseEffect");
                var visual = new GameObject("Visual");
                visual.transform.SetParent(prefab.transform, false);
                visual.AddComponent<ParticleSystem>();
                prefab.AddComponent<TemporaryVisualEffect>().visualTransform = visual.transform;
                return prefab;
            }
        }

        private class TimedBuff
        {
            public BuffDef buffDef;
            public float timer;
        }

        private static readonly List<CharacterBody> instances = new List<CharacterBody>();

        public string baseNameToken;
        public string subtitleNameToken;
        public Texture portraitIcon;
        public Color bodyColor = Color.clear;
        public BodyFlags bodyFlags;
        public BodyIndex bodyIndex = BodyIndex.None;
        public GameObject preferredPodPrefab;
        public Transform aimOriginTransform;
        public Transform coreTransform;
        public float baseMaxHealth = 100f;
        public float levelMaxHealth;
        public float baseRegen;
        public float levelRegen;
        public float baseArmor;
        public float levelArmor;
        public float baseDamage = 12f;
        public float levelDamage;
        public float baseCrit = 1f;
        public float levelCrit;
        public float baseMoveSpeed = 7f;
        public float levelMoveSpeed;
        public float baseAttackSpeed = 1f;
        public float levelAttackSpeed;
        public float baseJumpPower = 15f;
        public float levelJumpPower;
        public float baseAcceleration = 80f;
        public float sprintingSpeedMultiplier = 1.45f;
        public int baseJumpCount = 1;
        public TemporaryVisualEffect weakTempEffectInstance;
        private GameObject _defaultCrosshairPrefab;

        [NonSerialized]
        private Dictionary<BuffDef, int> buffs = new Dictionary<BuffDef, int>();
        [NonSerialized]
        private List<TimedBuff> timedBuffs = new List<TimedBuff>();
        private bool statsDirty;
        private bool statsDone;
        private bool sprinting;
        private float spreadBloom;
        private float aimTimer;

        public static ReadOnlyCollection<CharacterBody> readOnlyInstancesList => instances.AsReadOnly();

        public GameObject defaultCrosshairPrefab
        {
            get => _defaultCrosshairPrefab;
            set => _defaultCrosshairPrefab = value;
        }

        public CharacterMaster master { get; set; }
        public bool isChampion { get; set; }
        /// <summary>
        /// Level is fixed at 1 in this stub, so every level growth term in RecalculateStats is
        /// multiplied by 0; in the game the level follows the team's experience.
        /// </summary>
        public float level => 1f;
        public float maxHealth { get; private set; }
        public float regen { get; private set; }
        public float armor { get; private set; }
        public float damage { get; private set; }
        public float crit { get; private set; }
        public float attackSpeed { get; private set; }
        public float moveSpeed { get; private set; }
        public float acceleration { get; private set; }
        public float jumpPower { get; private set; }
        public int maxJumpCount { get; private set; }

        public bool isSprinting
        {
            get => sprinting;
            set
            {
                if (sprinting != value)
                {
                    sprinting = value;
                    statsDirty = true;
                }
            }
        }

        public HealthComponent healthComponent => GetComponent<HealthComponent>();
        public TeamComponent teamComponent => GetComponent<TeamComponent>();
        public CharacterMotor characterMotor => GetComponent<CharacterMotor>();
        public CharacterDirection characterDirection => GetComponent<CharacterDirection>();
        public InputBankTest inputBank => GetComponent<InputBankTest>();
        public ModelLocator modelLocator => GetComponent<ModelLocator>();
        public SkillLocator skillLocator => GetComponent<SkillLocator>();
        public Rigidbody rigidbody => GetComponent<Rigidbody>();

        public HurtBoxGroup hurtBoxGroup
        {
            get
            {
                ModelLocator locator = modelLocator;
                Transform model = locator ? locator.modelTransform : null;
                return model ? model.GetComponent<HurtBoxGroup>() : GetComponent<HurtBoxGroup>();
            }
        }

        public float radius
        {
            get
            {
                KinematicCharacterMotor motor = GetComponent<KinematicCharacterMotor>();
                return motor ? motor.CapsuleRadius : 0.5f;
            }
        }

        private float coreHeight
        {
            get
            {
                KinematicCharacterMotor motor = GetComponent<KinematicCharacterMotor>();
                return motor ? motor.CapsuleHeight * 0.5f : 1f;
            }
        }

        public Vector3 corePosition => coreTransform ? coreTransform.position : transform.position + Vector3.up * coreHeight;
        public Vector3 footPosition => transform.position;

        private void Awake()
        {
            GiveHurtBoxes();
            RecalculateStats();
        }

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            aimTimer = Mathf.Max(0f, aimTimer - dt);
            for (int i = timedBuffs.Count - 1; i >= 0; i--)
            {
                TimedBuff timed = timedBuffs[i];
                timed.timer -= dt;
                if (timed.timer <= 0f)
                {
                    timedBuffs.RemoveAt(i);
                    RemoveBuff(timed.buffDef);
                }
            }
            if (statsDirty)
            {
                RecalculateStats();
            }
        }

        private void GiveHurtBoxes()
        {
            ModelLocator locator = modelLocator;
            GameObject holder = locator && locator.modelTransform ? locator.modelTransform.gameObject : gameObject;
            HurtBoxGroup group = holder.GetComponent<HurtBoxGroup>();
            if (!group)
            {
                group = holder.AddComponent<HurtBoxGroup>();
            }
            if (group.hurtBoxes == null || Array.TrueForAll(group.hurtBoxes, box => !box))
            {
                HurtBox main = MakeHurtBox("HurtBox", corePosition, radius, coreHeight * 2f);
                HurtBox head = MakeHurtBox("WeakPoint", corePosition + Vector3.up * coreHeight * 0.75f, radius * 0.5f, 0f);
                head.isSniperTarget = true;
                group.hurtBoxes = new[] { main, head };
                group.mainHurtBox = main;
            }
            foreach (HurtBox box in group.hurtBoxes)
            {
                if (box)
                {
                    box.hurtBoxGroup = group;
                    if (!box.healthComponent)
                    {
                        box.healthComponent = healthComponent;
                    }
                }
            }
        }

        private HurtBox MakeHurtBox(string name, Vector3 position, float boxRadius, float height)
        {
            var box = new GameObject(name) { layer = LayerIndex.entityPrecise.intVal };
            box.transform.position = position;
            box.transform.SetParent(coreTransform ? coreTransform : transform, true);
            CapsuleCollider collider = box.AddComponent<CapsuleCollider>();
            collider.radius = boxRadius;
            collider.height = Mathf.Max(height, boxRadius * 2f);
            return box.AddComponent<HurtBox>();
        }

        public void MarkAllStatsDirty()
        {
            statsDirty = true;
        }

        public void RecalculateStats()
        {
            statsDirty = false;
            // This stub uses only the armor, crit, damage, attack speed and move speed terms of
            // the handlers' arguments; in the game, R2API's arguments also change health, shield,
            // regen, jump power and more.
            RecalculateStatsAPI.StatHookEventArgs args = RecalculateStatsAPI.Collect(this);
            float levels = level - 1f;
            float oldMaxHealth = maxHealth;
            // No items are counted in this stub; in the game, item stacks feed into health, jump
            // count and most other stats.
            maxHealth = baseMaxHealth + levelMaxHealth * levels;
            regen = baseRegen + levelRegen * levels;
            armor = baseArmor + levelArmor * levels + args.armorAdd;
            crit = baseCrit + levelCrit * levels + args.critAdd;
            damage = (baseDamage + levelDamage * levels) * (1f + args.damageMultAdd);
            attackSpeed = (baseAttackSpeed + levelAttackSpeed * levels) * (1f + args.attackSpeedMultAdd);
            float slow = 0f;
            if (HasBuff(RoR2Content.Buffs.Weak))
            {
                armor -= 30f;
                slow += 0.4f;
                damage *= 0.6f;
            }
            if (HasBuff(RoR2Content.Buffs.Cripple))
            {
                armor -= 20f;
                slow += 0.5f;
            }
            moveSpeed = (baseMoveSpeed + levelMoveSpeed * levels) * (1f + args.moveSpeedMultAdd) / (1f + slow);
            if (sprinting)
            {
                moveSpeed *= sprintingSpeedMultiplier;
            }
            acceleration = baseMoveSpeed > 0f ? baseAcceleration * moveSpeed / baseMoveSpeed : baseAcceleration;
            jumpPower = baseJumpPower + levelJumpPower * levels;
            maxJumpCount = baseJumpCount;

            HealthComponent health = healthComponent;
            if (health)
            {
                if (!statsDone)
                {
                    health.health = maxHealth;
                }
                else if (maxHealth > oldMaxHealth && health.alive)
                {
                    health.health += maxHealth - oldMaxHealth;
                }
                health.health = Mathf.Min(health.health, maxHealth);
            }
            statsDone = true;
            UpdateAllTemporaryVisualEffects();
        }

        public void SetAimTimer(float duration)
        {
            aimTimer = duration;
        }

        public void AddSpreadBloom(float value)
        {
            spreadBloom = Mathf.Clamp01(spreadBloom + value);
        }

        public void SetSpreadBloom(float value, bool canOnlyIncreaseBloom = true)
        {
            if (!canOnlyIncreaseBloom || value > spreadBloom)
            {
                spreadBloom = Mathf.Clamp01(value);
            }
        }

        public int GetBuffCount(BuffDef buffDef) => buffDef && buffs.TryGetValue(buffDef, out int count) ? count : 0;

        public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef) > 0;

        public void AddBuff(BuffDef buffDef)
        {
            if (buffDef)
            {
                SetBuffCount(buffDef, buffDef.canStack ? GetBuffCount(buffDef) + 1 : 1);
            }
        }

        public void RemoveBuff(BuffDef buffDef)
        {
            SetBuffCount(buffDef, GetBuffCount(buffDef) - 1);
        }

        public void SetBuffCount(BuffIndex buffType, int newCount)
        {
            SetBuffCount(BuffCatalog.GetBuffDef(buffType), newCount);
        }

        private void SetBuffCount(BuffDef buffDef, int newCount)
        {
            newCount = Math.Max(0, newCount);
            if (!buffDef || newCount == GetBuffCount(buffDef))
            {
                return;
            }
            if (newCount == 0)
            {
                buffs.Remove(buffDef);
            }
            else
            {
                buffs[buffDef] = newCount;
            }
            statsDirty = true;
        }

        // A stackable buff gets a stack of its own; a non-stackable one refreshes to the longer duration.
        public void AddTimedBuff(BuffDef buffDef, float duration)
        {
            if (!buffDef)
            {
                return;
            }
            if (!buffDef.canStack)
            {
                TimedBuff old = timedBuffs.Find(t => t.buffDef == buffDef);
                if (old != null)
                {
                    old.timer = Mathf.Max(old.timer, duration);
                    return;
                }
            }
            timedBuffs.Add(new TimedBuff { buffDef = buffDef, timer = duration });
            AddBuff(buffDef);
        }

        // Stand-in only (for Util.CleanseBody): removes every stack, timed or not, of the buffs that match.
        internal void RemoveBuffsWhere(Predicate<BuffDef> match)
        {
            timedBuffs.RemoveAll(t => match(t.buffDef));
            foreach (BuffDef buffDef in new List<BuffDef>(buffs.Keys))
            {
                if (match(buffDef))
                {
                    SetBuffCount(buffDef, 0);
                }
            }
        }

        private void UpdateAllTemporaryVisualEffects()
        {
            On.RoR2.CharacterBody.RunUpdateAllTemporaryVisualEffects(UpdateAllTemporaryVisualEffectsBody, this);
        }

        private static void UpdateAllTemporaryVisualEffectsBody(CharacterBody self)
        {
            // This stub keeps only the Weak effect; the game's method keeps one temporary effect
            // for each of many buffs and states.
            self.UpdateSingleTemporaryVisualEffect(ref self.weakTempEffectInstance, AssetReferences.weakTempEffectPrefab, self.HasBuff(RoR2Content.Buffs.Weak));
        }

        private void UpdateSingleTemporaryVisualEffect(ref TemporaryVisualEffect instance, GameObject prefab, bool active)
        {
            if (active && !instance && prefab)
            {
                GameObject effect = Instantiate(prefab, corePosition, Quaternion.identity);
                instance = effect.GetComponent<TemporaryVisualEffect>() ?? effect.AddComponent<TemporaryVisualEffect>();
                instance.parentTransform = coreTransform ? coreTransform : transform;
                instance.radius = radius;
            }
            else if (!active && instance)
            {
                // This stub removes the effect at once; in the game the effect is switched to its
                // exit state and removes itself afterwards.
                Destroy(instance.gameObject);
                instance = null;
            }
        }
    }

    // A looping effect on a body while it has a buff; it follows the body and goes with it.
    public class TemporaryVisualEffect : MonoBehaviour
    {
        public Transform visualTransform;
        public Transform parentTransform;
        public float radius = 1f;

        private void LateUpdate()
        {
            if (!parentTransform)
            {
                Destroy(gameObject);
                return;
            }
            transform.position = parentTransform.position;
        }
    }
}

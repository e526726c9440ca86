// Stand-in for the game (RoR2.OverlapAttack, BlastAttack, AttackerFiltering, SphereSearch, DamageTrail): the
// attacks that find enemy hurtboxes and hit them, for the mod's calls; not the game. Each builds the DamageInfo
// from its fields, its damage type with the modded types it carries included, and hits each body once.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// The game's AttackerFiltering has more values, among them one that makes the attacker always
    /// hit itself; this stub has only these two.
    /// </summary>
    public enum AttackerFiltering
    {
        Default,
        NeverHitSelf,
    }

    // Hits every enemy hurtbox inside one of its group's hit boxes, each body once per attack instance.
    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        public HitBoxGroup hitBoxGroup;
        public float damage = 1f;
        public bool isCrit;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public float pushAwayForce;
        public Vector3 forceVector;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
        public GameObject hitEffectPrefab;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;

        private readonly List<HealthComponent> ignoredHealthComponentList = new List<HealthComponent>();

        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup || hitBoxGroup.hitBoxes == null)
            {
                return false;
            }
            bool hit = false;
            foreach (HurtBox hurtBox in HurtBox.Targets(teamIndex, attacker))
            {
                HealthComponent victim = hurtBox.healthComponent;
                if (ignoredHealthComponentList.Contains(victim) || !Inside(hurtBox))
                {
                    continue;
                }
                ignoredHealthComponentList.Add(victim);
                Vector3 position = hurtBox.transform.position;
                Vector3 away = attacker ? position - attacker.transform.position : Vector3.zero;
                away.y = 0f;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    procCoefficient = procCoefficient,
                    procChainMask = procChainMask,
                    position = position,
                    force = forceVector + away.normalized * pushAwayForce,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                };
                if (hitEffectPrefab)
                {
                    EffectManager.SimpleImpactEffect(hitEffectPrefab, position, -away.normalized, true);
                }
                EffectManager.SimpleSoundEffect(impactSound, position, true);
                GlobalEventManager.Hit(victim, damageInfo);
                hitResults?.Add(hurtBox);
                hit = true;
            }
            return hit;
        }

        // Lets bodies already hit be hit again.
        public void ResetIgnoredHealthComponents()
        {
            ignoredHealthComponentList.Clear();
        }

        private bool Inside(HurtBox hurtBox)
        {
            foreach (HitBox hitBox in hitBoxGroup.hitBoxes)
            {
                if (hitBox && hitBox.gameObject.activeInHierarchy && hurtBox.Overlaps(hitBox))
                {
                    return true;
                }
            }
            return false;
        }
    }

    // Hits every enemy body with a hurtbox within the radius, once, at its nearest hurtbox.
    public class BlastAttack
    {
        /// <summary>
        /// The game also has a SweetSpot falloff model; this stub has only None and Linear.
        /// </summary>
        public enum FalloffModel
        {
            None,
            Linear,
        }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex = TeamIndex.None;
        // Default and NeverHitSelf alike: the attacker is never hit.
        public AttackerFiltering attackerFiltering;
        public Vector3 position;
        public float radius;
        public FalloffModel falloffModel = FalloffModel.Linear;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public bool crit;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;

        public Result Fire()
        {
            var nearest = new Dictionary<HealthComponent, (HurtBox box, float distance)>();
            foreach (HurtBox hurtBox in HurtBox.instances)
            {
                if (!hurtBox.hittable)
                {
                    continue;
                }
                HealthComponent victim = hurtBox.healthComponent;
                bool enemy = hurtBox.teamIndex != teamIndex || teamIndex == TeamIndex.None;
                if (victim.gameObject == attacker || !enemy)
                {
                    continue;
                }
                float distance = hurtBox.DistanceTo(position);
                if (distance <= radius && (!nearest.TryGetValue(victim, out var best) || distance < best.distance))
                {
                    nearest[victim] = (hurtBox, distance);
                }
            }
            foreach (KeyValuePair<HealthComponent, (HurtBox box, float distance)> hit in nearest)
            {
                float falloff = Falloff(radius > 0f ? hit.Value.distance / radius : 0f);
                Vector3 point = hit.Value.box.transform.position;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    procCoefficient = procCoefficient,
                    procChainMask = procChainMask,
                    position = point,
                    force = (point - position).normalized * baseForce * falloff + bonusForce,
                    damageColorIndex = damageColorIndex,
                    damageType = damageType,
                };
                GlobalEventManager.Hit(hit.Key, damageInfo);
            }
            return new Result { hitCount = nearest.Count };
        }

        private float Falloff(float fraction)
        {
            switch (falloffModel)
            {
                case FalloffModel.Linear:
                    return 1f - Mathf.Clamp01(fraction);
                default:
                    return 1f;
            }
        }
    }

    // Finds hurtboxes within a radius; the filters narrow the candidates.
    public class SphereSearch
    {
        public Vector3 origin;
        public float radius;
        public LayerMask mask;
        public QueryTriggerInteraction queryTriggerInteraction;

        private List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            // This stub ignores mask and queryTriggerInteraction and measures every hurtbox. The
            // game's SphereSearch overlaps colliders on the masked layers only, so its candidates
            // depend on the mask.
            candidates = HurtBox.instances.FindAll(box => box.DistanceTo(origin) <= radius);
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask mask)
        {
            candidates.RemoveAll(box => !mask.HasTeam(box.teamIndex));
            return this;
        }

        // One hurtbox per body, the nearest.
        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates.Sort((a, b) => a.DistanceTo(origin).CompareTo(b.DistanceTo(origin)));
            var seen = new HashSet<HealthComponent>();
            candidates.RemoveAll(box => !seen.Add(box.healthComponent));
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
    }

    // A trail of points laid where the object passes, each burning for pointLifetime; every damageUpdateInterval
    // each enemy body within radius of a point takes damagePerSecond × the interval, once.
    public class DamageTrail : MonoBehaviour
    {
        public bool active = true;
        public new GameObject owner;
        public float damagePerSecond;
        public float radius = 0.5f;
        public float pointLifetime = 3f;
        public float damageUpdateInterval = 0.2f;

        [System.NonSerialized]
        private List<(Vector3 position, float time)> points = new List<(Vector3, float)>();
        private float damageTimer;

        private void FixedUpdate()
        {
            float now = Time.fixedTime;
            points.RemoveAll(p => now - p.time > pointLifetime);
            if (active && (points.Count == 0 || (points[points.Count - 1].position - transform.position).sqrMagnitude > 0.25f * radius * radius))
            {
                points.Add((transform.position, now));
            }
            else if (active)
            {
                points[points.Count - 1] = (points[points.Count - 1].position, now);
            }
            damageTimer -= Time.fixedDeltaTime;
            if (damageTimer > 0f)
            {
                return;
            }
            damageTimer += damageUpdateInterval;
            TeamIndex team = TeamComponent.GetObjectTeam(owner);
            var hit = new HashSet<HealthComponent>();
            foreach (HurtBox hurtBox in HurtBox.Targets(team, owner))
            {
                HealthComponent victim = hurtBox.healthComponent;
                if (hit.Contains(victim) || !points.Exists(p => hurtBox.DistanceTo(p.position) <= radius))
                {
                    continue;
                }
                hit.Add(victim);
                GlobalEventManager.Hit(victim, new DamageInfo
                {
                    attacker = owner,
                    inflictor = gameObject,
                    damage = damagePerSecond * damageUpdateInterval,
                    procCoefficient = 0f,
                    position = hurtBox.transform.position,
                    damageColorIndex = DamageColorIndex.Item,
                    damageType = DamageType.Generic,
                });
            }
        }
    }
}

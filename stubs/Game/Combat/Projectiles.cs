// Stand-in for the game (RoR2.Projectile: ProjectileManager, FireProjectileInfo, ProjectileController,
// ProjectileDamage, ProjectileSimple, IProjectileImpactBehavior, ProjectileImpactInfo, ProjectileSingleTargetImpact,
// ProjectileExplosion, ProjectileImpactExplosion, ProjectileStickOnImpact, ProjectileOverlapAttack,
// ProjectileGhostController): projectiles fly, hit and explode plainly, for the mod's calls; not the game.
// ProjectileSimple moves the projectile each fixed step and sweeps the path: meeting an enemy hurtbox (unless
// the projectile is on the world-only layer) or the ground at y = 0 calls OnProjectileImpact on every
// IProjectileImpactBehavior on it, once per collider. A stuck projectile neither moves nor meets anything.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
        public Vector3 estimatedImpactNormal;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    public struct FireProjectileInfo
    {
        public GameObject projectilePrefab;
        public Vector3 position;
        public Quaternion rotation;
        public GameObject owner;
        public float damage;
        public float force;
        public bool crit;
        public DamageTypeCombo? damageTypeOverride;
    }

    public class ProjectileManager
    {
        /// <summary>
        /// Here the manager is a plain object created at load, so instance is never null; in the
        /// game ProjectileManager is a MonoBehaviour, and instance points at the live component.
        /// </summary>
        public static ProjectileManager instance = new ProjectileManager();

        // A copy of the prefab with the owner, its team, the damage, crit and force. An override sets the damage
        // type's source; its flags and modded types are added to those the prefab carries.
        public void FireProjectile(FireProjectileInfo fireProjectileInfo)
        {
            // Only a local copy is made here. The game spawns the projectile over the network on
            // the server, or predicts it on a client. Its fire info also carries settings, such as
            // speed and fuse overrides, that this stub neither has nor applies.
            GameObject projectile = Object.Instantiate(fireProjectileInfo.projectilePrefab, fireProjectileInfo.position, fireProjectileInfo.rotation);
            ProjectileController controller = projectile.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = fireProjectileInfo.owner;
            }
            TeamFilter team = projectile.GetComponent<TeamFilter>();
            if (!team)
            {
                team = projectile.AddComponent<TeamFilter>();
            }
            team.teamIndex = TeamComponent.GetObjectTeam(fireProjectileInfo.owner);
            ProjectileDamage damage = projectile.GetComponent<ProjectileDamage>();
            if (damage)
            {
                damage.damage = fireProjectileInfo.damage;
                damage.force = fireProjectileInfo.force;
                damage.crit = fireProjectileInfo.crit;
                if (fireProjectileInfo.damageTypeOverride is DamageTypeCombo type)
                {
                    DamageTypeCombo carried = damage.damageType;
                    type.damageType |= carried.damageType;
                    type.damageTypeExtended |= carried.damageTypeExtended;
                    type.moddedMask |= carried.moddedMask;
                    damage.damageType = type;
                }
            }
        }
    }

    public class ProjectileController : MonoBehaviour
    {
        public new GameObject owner;
        public float procCoefficient = 1f;
        public GameObject ghostPrefab;
        public AssetReferenceT<GameObject> ghostPrefabAddress;
        public string startSound;

        [System.NonSerialized]
        private HashSet<Collider> met = new HashSet<Collider>();

        public ProjectileGhostController ghost { get; set; }

        internal TeamIndex teamIndex => TeamComponent.GetObjectTeam(gameObject);

        private void Start()
        {
            Util.PlaySound(startSound, gameObject);
            if (ghostPrefab)
            {
                GameObject copy = Instantiate(ghostPrefab, transform.position, transform.rotation);
                ghost = copy.GetComponent<ProjectileGhostController>() ?? copy.AddComponent<ProjectileGhostController>();
                ghost.authorityTransform = transform;
            }
        }

        // What the path from one position to the next meets: enemy hurtboxes, then the ground.
        internal void Sweep(Vector3 from, Vector3 to)
        {
            // Impacts come from this sweep only in the stub, while the game gets them from Unity
            // physics collisions on the projectile's collider. Here the path is sampled every 0.25
            // units against the hurtboxes that HurtBox.Targets gives, with each collider reported
            // at most once per projectile, and then tested against a flat ground at y = 0.
            if (gameObject.layer != LayerIndex.projectileWorldOnly.intVal)
            {
                SphereCollider sphere = GetComponent<SphereCollider>();
                // For example, a SphereCollider of radius 0.5 on a projectile scaled 2 on x gives
                // a reach of 1. Without a SphereCollider, the reach is 0.1.
                float reach = sphere ? sphere.radius * transform.lossyScale.x : 0.1f;
                int steps = Mathf.Max(1, Mathf.CeilToInt(Vector3.Distance(from, to) / 0.25f));
                foreach (HurtBox hurtBox in HurtBox.Targets(teamIndex, owner))
                {
                    Collider collider = hurtBox.collider;
                    if (met.Contains(collider))
                    {
                        continue;
                    }
                    for (int i = 0; i <= steps; i++)
                    {
                        Vector3 point = Vector3.Lerp(from, to, (float)i / steps);
                        if (hurtBox.DistanceTo(point) <= reach)
                        {
                            met.Add(collider);
                            Impact(collider, point, (point - hurtBox.ClosestAxisPoint(point)).normalized);
                            break;
                        }
                    }
                }
            }
            if (from.y > 0f && to.y <= 0f)
            {
                Vector3 point = Vector3.Lerp(from, to, from.y / (from.y - to.y));
                Impact(Physics.ground, point, Vector3.up);
            }
        }

        private void Impact(Collider collider, Vector3 point, Vector3 normal)
        {
            var info = new ProjectileImpactInfo { collider = collider, estimatedPointOfImpact = point, estimatedImpactNormal = normal };
            foreach (IProjectileImpactBehavior behavior in GetComponents<IProjectileImpactBehavior>())
            {
                behavior.OnProjectileImpact(info);
            }
        }

        // Stand-in only: the damage a projectile's hit deals, from its ProjectileDamage.
        internal DamageInfo MakeDamageInfo(float coefficient, Vector3 position)
        {
            ProjectileDamage damage = GetComponent<ProjectileDamage>();
            return new DamageInfo
            {
                attacker = owner,
                inflictor = gameObject,
                damage = damage ? damage.damage * coefficient : 0f,
                crit = damage && damage.crit,
                procCoefficient = procCoefficient,
                position = position,
                force = transform.forward * (damage ? damage.force : 0f),
                damageColorIndex = damage ? damage.damageColorIndex : DamageColorIndex.Default,
                damageType = damage ? damage.damageType : default,
            };
        }
    }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public bool crit;
        public float force;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    // Flies forward at desiredForwardSpeed (falling instead when its Rigidbody uses gravity) and is destroyed
    // after lifetime seconds.
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        public float lifetime = 5f;

        private float age;
        private Vector3 velocity;

        private void Start()
        {
            velocity = transform.forward * desiredForwardSpeed;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            age += dt;
            if (age > lifetime)
            {
                Destroy(gameObject);
                return;
            }
            ProjectileStickOnImpact stick = GetComponent<ProjectileStickOnImpact>();
            if (stick && stick.stuck)
            {
                return;
            }
            // Unlike the game, where the Rigidbody carries the projectile under Unity physics,
            // this stub moves the transform itself and adds gravity by hand. It stops a fall at y
            // = 0 by clamping, with no bounce. The body's velocity is only written so that other
            // code can read it.
            Rigidbody body = GetComponent<Rigidbody>();
            if (body && body.useGravity)
            {
                velocity += Physics.gravity * dt;
            }
            else
            {
                velocity = transform.forward * desiredForwardSpeed;
            }
            if (body)
            {
                body.velocity = velocity;
            }
            Vector3 from = transform.position;
            Vector3 to = from + velocity * dt;
            transform.position = to;
            ProjectileController controller = GetComponent<ProjectileController>();
            if (controller)
            {
                controller.Sweep(from, to);
            }
            if (transform.position.y <= 0f && !(stick && stick.stuck))
            {
                transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
                velocity.y = Mathf.Max(0f, velocity.y);
            }
        }
    }

    // Damages the first enemy it meets; ends there, or on the world when destroyOnWorld.
    public class ProjectileSingleTargetImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        public bool destroyOnWorld;
        public bool destroyWhenNotAlive = true;

        private bool alive = true;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!alive)
            {
                return;
            }
            HurtBox hurtBox = impactInfo.collider ? impactInfo.collider.GetComponent<HurtBox>() : null;
            if (hurtBox)
            {
                ProjectileController controller = GetComponent<ProjectileController>();
                GlobalEventManager.Hit(hurtBox.healthComponent, controller.MakeDamageInfo(1f, impactInfo.estimatedPointOfImpact));
                alive = false;
            }
            else if (destroyOnWorld)
            {
                alive = false;
            }
            if (!alive)
            {
                if (impactEffect)
                {
                    EffectManager.SimpleImpactEffect(impactEffect, impactInfo.estimatedPointOfImpact, -transform.forward, true);
                }
                if (destroyWhenNotAlive)
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    public class ProjectileExplosion : MonoBehaviour
    {
        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public BlastAttack.FalloffModel falloffModel = BlastAttack.FalloffModel.Linear;
        public GameObject explosionEffect;

        // The blast from the projectile's damage, its effect, and the projectile's end.
        protected void Detonate()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            DamageInfo hit = controller ? controller.MakeDamageInfo(blastDamageCoefficient, transform.position) : new DamageInfo();
            if (explosionEffect)
            {
                EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            }
            new BlastAttack
            {
                attacker = hit.attacker,
                inflictor = gameObject,
                teamIndex = TeamComponent.GetObjectTeam(gameObject),
                position = transform.position,
                radius = blastRadius,
                falloffModel = falloffModel,
                baseDamage = hit.damage,
                baseForce = GetComponent<ProjectileDamage>() ? GetComponent<ProjectileDamage>().force : 0f,
                crit = hit.crit,
                procCoefficient = hit.procCoefficient * blastProcCoefficient,
                damageColorIndex = hit.damageColorIndex,
                damageType = hit.damageType,
            }.Fire();
            Destroy(gameObject);
        }
    }

    // Explodes on impact (an enemy when destroyOnEnemy, the world when destroyOnWorld), timerAfterImpact seconds
    // after an impact, or when its lifetime ends.
    public class ProjectileImpactExplosion : ProjectileExplosion, IProjectileImpactBehavior
    {
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld;
        public bool impactOnWorld = true;
        public GameObject impactEffect;
        public float lifetime;
        public bool timerAfterImpact;
        public float lifetimeAfterImpact;
        public NetworkSoundEventDef lifetimeExpiredSound;

        private bool alive = true;
        private bool hasImpact;
        private float stopwatch;
        private float stopwatchAfterImpact;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (!alive || !impactInfo.collider)
            {
                return;
            }
            bool enemy = impactInfo.collider.GetComponent<HurtBox>();
            if (enemy ? destroyOnEnemy : destroyOnWorld)
            {
                alive = false;
            }
            if (!hasImpact && (enemy || impactOnWorld))
            {
                hasImpact = true;
                if (impactEffect)
                {
                    EffectManager.SimpleImpactEffect(impactEffect, impactInfo.estimatedPointOfImpact, impactInfo.estimatedImpactNormal, true);
                }
            }
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            stopwatch += dt;
            if (timerAfterImpact && hasImpact)
            {
                stopwatchAfterImpact += dt;
            }
            if (lifetime > 0f && stopwatch >= lifetime)
            {
                if (lifetimeExpiredSound)
                {
                    EffectManager.SimpleSoundEffect(lifetimeExpiredSound.index, transform.position, true);
                }
                alive = false;
            }
            if (timerAfterImpact && hasImpact && stopwatchAfterImpact >= lifetimeAfterImpact)
            {
                alive = false;
            }
            if (!alive)
            {
                enabled = false;
                Detonate();
            }
        }
    }

    // Sticks to the hurtbox or the ground it meets (unless told to ignore it) and follows the hurtbox after.
    public class ProjectileStickOnImpact : MonoBehaviour, IProjectileImpactBehavior
    {
        public bool ignoreCharacters;
        public bool ignoreWorld;
        public bool alignNormals = true;

        private Transform victim;
        private Vector3 localPosition;
        private Quaternion localRotation;

        public bool stuck { get; private set; }
        public CharacterBody stuckBody { get; private set; }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (stuck || !impactInfo.collider)
            {
                return;
            }
            HurtBox hurtBox = impactInfo.collider.GetComponent<HurtBox>();
            if (hurtBox ? ignoreCharacters : ignoreWorld)
            {
                return;
            }
            stuck = true;
            transform.position = impactInfo.estimatedPointOfImpact;
            if (alignNormals && impactInfo.estimatedImpactNormal != Vector3.zero)
            {
                transform.rotation = Util.QuaternionSafeLookRotation(impactInfo.estimatedImpactNormal);
            }
            Rigidbody body = GetComponent<Rigidbody>();
            if (body)
            {
                body.velocity = Vector3.zero;
            }
            if (hurtBox)
            {
                victim = hurtBox.transform;
                stuckBody = hurtBox.healthComponent ? hurtBox.healthComponent.body : null;
                localPosition = victim.InverseTransformPoint(transform.position);
                localRotation = Quaternion.Inverse(victim.rotation) * transform.rotation;
            }
        }

        private void FixedUpdate()
        {
            if (victim)
            {
                transform.SetPositionAndRotation(victim.TransformPoint(localPosition), victim.rotation * localRotation);
            }
        }
    }

    // Fires an overlap attack with the projectile's hit box group each fixed step; the bodies it hit can be hit
    // again every resetInterval seconds (never when negative).
    public class ProjectileOverlapAttack : MonoBehaviour
    {
        public float damageCoefficient = 1f;
        public float overlapProcCoefficient = 1f;
        public GameObject impactEffect;
        public float resetInterval = -1f;

        [System.NonSerialized]
        private OverlapAttack attack;
        private float resetTimer;

        private void Start()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            DamageInfo hit = controller ? controller.MakeDamageInfo(damageCoefficient, transform.position) : new DamageInfo();
            attack = new OverlapAttack
            {
                attacker = hit.attacker,
                inflictor = gameObject,
                teamIndex = TeamComponent.GetObjectTeam(gameObject),
                hitBoxGroup = GetComponent<HitBoxGroup>(),
                damage = hit.damage,
                isCrit = hit.crit,
                procCoefficient = hit.procCoefficient * overlapProcCoefficient,
                forceVector = hit.force,
                damageColorIndex = hit.damageColorIndex,
                damageType = hit.damageType,
                hitEffectPrefab = impactEffect,
            };
            resetTimer = resetInterval;
        }

        private void FixedUpdate()
        {
            if (attack == null)
            {
                return;
            }
            if (resetInterval >= 0f)
            {
                resetTimer -= Time.fixedDeltaTime;
                if (resetTimer <= 0f)
                {
                    resetTimer += resetInterval;
                    attack.ResetIgnoredHealthComponents();
                }
            }
            attack.Fire();
        }
    }

    // The projectile's look: follows its projectile and goes when it goes.
    public class ProjectileGhostController : MonoBehaviour
    {
        internal Transform authorityTransform;

        private void LateUpdate()
        {
            if (!authorityTransform)
            {
                Destroy(gameObject);
                return;
            }
            transform.SetPositionAndRotation(authorityTransform.position, authorityTransform.rotation);
        }
    }
}

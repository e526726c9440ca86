using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// On the first impact with terrain the server spawns the embedded bolt effect, sunk into the
    /// surface along the bolt's direction of flight and scaled like the bolt.
    /// </summary>
    public class EmbedBoltOnWorld : MonoBehaviour, IProjectileImpactBehavior
    {
        public float scale = 1;
        /// <summary>
        /// Only one embedded bolt is spawned per projectile.
        /// </summary>
        private bool done;
        private Rigidbody body;
        private Vector3 lastVelocity;

        private void Awake()
        {
            body = GetComponent<Rigidbody>();
        }

        private void FixedUpdate()
        {
            // Only speeds above 1 m/s are kept, so an impact that stopped the body does not leave
            // a zero direction.
            if (body && body.velocity.sqrMagnitude > 1)
            {
                lastVelocity = body.velocity;
            }
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            if (done || !NetworkServer.active || !FireCrossbowSkills.embeddedBoltEffect)
            {
                return;
            }
            // terrain only: colliders with a HurtBox or outside the world layers are skipped
            var collider = impactInfo.collider;
            // The layer test checks the collider's layer bit against the world mask.
            if (!collider || collider.GetComponent<HurtBox>() || (LayerIndex.world.mask & (1 << collider.gameObject.layer)) == 0)
            {
                return;
            }
            // Set only after the checks, so a hit on a target or a non-world collider still allows
            // a later terrain embed.
            done = true;

            // the direction of flight from the last real velocity, else the bolt's facing
            var direction = lastVelocity.sqrMagnitude > 1 ? lastVelocity.normalized : transform.forward;
            var effectData = new EffectData
            {
                origin = impactInfo.estimatedPointOfImpact + direction * (FireCrossbowSkills.boltLength * scale * FireCrossbowSkills.boltEmbedDepth),
                rotation = Util.QuaternionSafeLookRotation(direction),
                scale = scale,
            };
            // Spawned on the server and sent to clients as well.
            EffectManager.SpawnEffect(FireCrossbowSkills.embeddedBoltEffect, effectData, true);
        }
    }
}

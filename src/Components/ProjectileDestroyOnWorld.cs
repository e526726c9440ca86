using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// Ends the projectile where it hits: plays the impact effect at the point of impact, along the surface normal, and destroys the projectile.
    /// </summary>
    public class ProjectileDestroyOnWorld : MonoBehaviour, IProjectileImpactBehavior
    {
        public GameObject impactEffect;
        /// <summary>
        /// Destroy takes effect only at the end of the frame, so a second impact in the same frame
        /// must not play the effect again.
        /// </summary>
        private bool alive = true;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // only the server acts, and only once
            if (!alive || !NetworkServer.active) return;
            alive = false;
            // transmitted, so every client sees the impact
            if (impactEffect) EffectManager.SimpleImpactEffect(impactEffect, impactInfo.estimatedPointOfImpact, impactInfo.estimatedImpactNormal, true);
            Destroy(gameObject);
        }
    }
}

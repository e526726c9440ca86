using RoR2;
using RoR2.Projectile;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow
{
    /// <summary>
    /// The stuck Volatile Bolt's fuse: from the moment it sticks, the countdown sound plays and the
    /// ghost's "Shake" container quivers, until the bolt's own explosion removes it. A ghost
    /// without "Shake" (the syringe's, when the model had no bolt) just doesn't quiver.
    /// </summary>
    public class VolatileBoltFuse : MonoBehaviour
    {
        private ProjectileStickOnImpact stick;
        private ProjectileController controller;
        private Transform shake;
        private bool lit;

        private void Awake()
        {
            stick = GetComponent<ProjectileStickOnImpact>();
            controller = GetComponent<ProjectileController>();
        }

        private void Update()
        {
            if (!stick || !stick.stuck) return;
            if (!lit)
            {
                lit = true;
                Util.PlaySound(FireCrossbowSkills.volatileBoltFuseSound, gameObject);
                ProjectileGhostController ghost = controller ? controller.ghost : null;
                shake = ghost ? ghost.transform.Find("Shake") : null;
            }
            if (!shake) return;
            // A fresh random offset and tilt every frame, about the bolt's pivot.
            shake.localPosition = Random.insideUnitSphere * FireCrossbowSkills.volatileBoltShake;
            shake.localRotation = Quaternion.Euler(Random.insideUnitSphere * FireCrossbowSkills.volatileBoltShakeAngle);
        }
    }
}

using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components {
    /// <summary>
    /// Flaring Bolt's charge on the crossbow: how charged it is, read by the bolt's glow as it builds,
    /// so the bolt brightens and swells with the shot.
    /// </summary>
    [DefaultExecutionOrder(40)]
    public class CrossbowChargeGlow : MonoBehaviour {
        private static readonly int emPower = Shader.PropertyToID("_EmPower");
        /// <summary>
        /// Read clamped to 0–1.
        /// </summary>
        public float charge;
        private Renderer glow;
        private MaterialPropertyBlock block;
        private bool brightened;
        private Vector3 baseScale, basePosition, middle;

        public static void AddTo(GameObject modelRoot) {
            // Only one per model, so Set has a single component to find.
            if (modelRoot && !modelRoot.GetComponent<CrossbowChargeGlow>()) {
                modelRoot.AddComponent<CrossbowChargeGlow>();
            }
        }

        /// <summary>
        /// Does nothing when the model has no CrossbowChargeGlow.
        /// </summary>
        public static void Set(Transform modelTransform, float charge) {
            var comp = modelTransform ? modelTransform.GetComponent<CrossbowChargeGlow>() : null;
            if (comp) {
                comp.charge = charge;
            }
        }

        private void Awake() {
            var locator = GetComponent<ChildLocator>();
            var bolt = locator ? locator.FindChild("CrossbowBoltGlow") : null;
            glow = bolt ? bolt.GetComponent<Renderer>() : null;
            if (!glow) {
                // Without this the charge shows nowhere, so it should be loud rather than fail in silence.
                Log.Error("CrossbowChargeGlow: no CrossbowBoltGlow renderer; Flaring Bolt's charge won't brighten the bolt");
            }
            block = new MaterialPropertyBlock();
            if (glow) {
                baseScale = glow.transform.localScale;
                basePosition = glow.transform.localPosition;
                var mesh = glow.GetComponent<MeshFilter>();
                // Its middle is where it's swelled from
                middle = mesh && mesh.sharedMesh ? mesh.sharedMesh.bounds.center : Vector3.zero;
            }
        }

        // After the model's animator has posed the bolt, or the swell would be over-written.
        private void LateUpdate() {
            // Idle at zero charge, but runs once more after charge falls to zero.
            if (!glow || (charge <= 0f && !brightened)) {
                return;
            }
            // From orbGlowPower at no charge to orbGlowPower × flaringBoltChargeGlow at full. With
            // a factor of 3, half charge gives twice the power.
            var power = ElementalistModel.orbGlowPower * Mathf.Lerp(1f, FireCrossbowSkills.flaringBoltChargeGlow, Mathf.Clamp01(charge));
            glow.GetPropertyBlock(block);
            block.SetFloat(emPower, power);
            glow.SetPropertyBlock(block);
            // Swelled about the mesh's middle rather than its pivot
            var k = Mathf.Lerp(1f, FireCrossbowSkills.flaringBoltChargeGlowSize, Mathf.Clamp01(charge));
            var swelled = glow.transform;
            swelled.localScale = baseScale * k;
            // Shifts by (1 − k) of the middle's scaled offset, so the middle stays put while the
            // mesh grows. At k 1.5 it moves back half that offset.
            swelled.localPosition = basePosition + swelled.localRotation * Vector3.Scale(baseScale, middle) * (1f - k);
            // one more pass at charge 0 puts it back to its base look, then it stops updating
            brightened = charge > 0f;
        }
    }
}

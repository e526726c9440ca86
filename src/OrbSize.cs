using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>Places the weapon model on the bone its weapon uses and sizes
    /// it, easing between sizes along a stepped curve and cancelling the
    /// holding bone's own scale.</summary>
    public class OrbSize : MonoBehaviour
    {
        // The curve a size change follows, from start (0) to end (1).
        static readonly float[] steps = { 0f, 0.8f, 1.06f, 1f };

        // Rest scale and rotation, set by the model setup.
        public Vector3 restLocalScale = Vector3.one;
        public float restBoneScale = 1f;
        public Quaternion swordLocalRotation = Quaternion.identity;

        /// <summary>Rest scale of the crossbow bone.</summary>
        public float gunBoneScale = 1f;

        float from = 1f, to = 1f, progress = 1f;

        // Local positions on the sword bone (sword or axe model) and on the
        // crossbow bone, and the two bones.
        public Vector3 swordLocalPosition, axeLocalPosition;
        public Transform swordBone, gunBone;
        public Vector3 crossbowLocalPosition;

        public void PlaceFor(ElementalistWeapon weapon)
        {
            // The crossbow goes on the gun bone only when one is set; otherwise it falls back to
            // the sword bone.
            bool gun = weapon == ElementalistWeapon.SmolderingCrossbow && gunBone;
            var holder = gun ? gunBone : swordBone;
            // worldPositionStays is false; local position and rotation are set right after anyway.
            if (holder && transform.parent != holder)
                transform.SetParent(holder, false);
            transform.localRotation = swordLocalRotation;
            transform.localPosition = gun ? crossbowLocalPosition
                : ElementalistModel.UsesAxeModel(weapon) ? axeLocalPosition : swordLocalPosition;
        }

        /// <summary>The current size, between the previous size and the
        /// target along the curve.</summary>
        public float Size
        {
            // From 1 to 2: progress 0.5 gives 1.93, progress 2/3 overshoots to 2.06, and progress
            // 1 settles at 2.
            get { return from + (to - from) * Snap(progress); }
        }

        static float Snap(float u)
        {
            float t = Mathf.Clamp01(u) * (steps.Length - 1);
            // The Min keeps i + 1 in range at u = 1, where t = 3 gives i = 2 and the last step.
            int i = Mathf.Min(steps.Length - 2, (int)t);
            return steps[i] + (steps[i + 1] - steps[i]) * (t - i);
        }

        /// <summary>Grows (or shrinks) toward a size, starting from the size
        /// currently shown.</summary>
        public void SnapTo(float size)
        {
            // Starting from the shown size means retargeting during a transition does not jump.
            from = Size;
            to = size;
            progress = 0f;
        }

        /// <summary>Sets a size at once, without the transition.</summary>
        public void SetSize(float size)
        {
            // Progress at 1 puts Size at the new value immediately.
            from = to = size;
            progress = 1f;
        }

        void LateUpdate()
        {
            // The 0.001 floor avoids dividing by a zero or negative duration.
            progress = Mathf.Min(1f, progress + Time.deltaTime
                                     / Mathf.Max(0.001f, ElementalistModel.orbClickSeconds));
            var holder = transform.parent;
            // The holding bone's scale relative to its rest scale is divided out.
            float boneScale = holder == gunBone ? gunBoneScale : restBoneScale;
            if (!holder || boneScale <= 0f) return;  // weapon briefly unparented
            // Only x is read, so the bone scale is taken as uniform. A bone at localScale 2 with
            // rest 1 halves the weapon's local scale, so its shown size stays unchanged.
            float heldScale = holder.localScale.x / boneScale;
            if (heldScale < 0.0001f) return;  // pose drew the bone to nothing
            // A negative size shows as zero.
            transform.localScale = restLocalScale * (Mathf.Max(0f, Size) / heldScale);
        }
    }
}

using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    // Bobbing and spinning about the model's up axis, anchored on the
    // parent's position for it.
    public class FloatingD20 : MonoBehaviour
    {
        private Transform modelTransform; // The ChildLocator's transform, or the root without one
        private Vector3 baseLocalPosition;
        private Quaternion baseLocalRotation;
        private float bobHeight;
        private float meshRadius;

        // Where the D20 rests without the bob and lift
        public Vector3 RestCenter
        {
            get
            {
                // Without a parent, LateUpdate never moves it, so its own position is the rest
                // position.
                return transform.parent
                    ? transform.parent.TransformPoint(baseLocalPosition)
                    : transform.position;
            }
        }

        public float WorldRadius
        {
            // extents.y is half the mesh's height, scaled by the world y scale.
            get { return meshRadius * transform.lossyScale.y; }
        }

        // Added on top of the bob, in radii of the D20
        public float extraLiftRadii = 0f;

        private void Awake()
        {
            // The model's up is taken from the ChildLocator's transform.
            ChildLocator locator = GetComponentInParent<ChildLocator>();
            modelTransform = locator ? locator.transform : transform.root;
            baseLocalPosition = transform.localPosition;
            baseLocalRotation = transform.localRotation;
            MeshFilter mf = GetComponent<MeshFilter>();
            // 0.15 when there's no mesh to measure.
            float raw = mf && mf.sharedMesh ? mf.sharedMesh.bounds.extents.y : 0.15f;
            meshRadius = raw;
            // In mesh units. LateUpdate multiplies this by the world scale.
            bobHeight = raw * ElementalistModel.d20BobHeightFraction;
        }

        private void LateUpdate()
        {
            // Anchored on its parent, bobbing along the model's up and
            // turning about it
            Transform anchor = transform.parent;
            if (!anchor)
            {
                return;
            }
            Vector3 dir = modelTransform.up;
            float t = Time.time;
            // One full bob every d20BobPeriod seconds. For example, with period 2 it peaks at 0.5
            // s and passes the rest point again at 1 s.
            float bob = Mathf.Sin(t * 2f * Mathf.PI / ElementalistModel.d20BobPeriod)
                * bobHeight * transform.lossyScale.y;
            transform.position = anchor.TransformPoint(baseLocalPosition)
                + dir * (bob + extraLiftRadii * WorldRadius);
            // The spin is applied in world space about dir, after the parent's rotation, so it
            // turns about the model's up even when the parent tilts.
            transform.rotation = Quaternion.AngleAxis(t * ElementalistModel.d20SpinDegreesPerSecond, dir)
                * anchor.rotation * baseLocalRotation;
        }
    }
}

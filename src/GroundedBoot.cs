using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>Keeps a boot on its foot bone: each frame the boot is placed at
    /// the foot bone (a child of the calf named foot.*), with its up axis
    /// along the foot-to-calf direction and its forward axis taken from
    /// <see cref="Front"/>.</summary>
    public class GroundedBoot : MonoBehaviour
    {
        /// <summary>
        /// Both bones are found once in Awake, and frames are skipped while either is missing.
        /// </summary>
        Transform calf, foot;
        Transform modelTransform;

        /// <summary>Transform whose local direction hipsFront gives the boot's
        /// forward; leave null to use the model's own forward.</summary>
        public Transform hips;
        public Vector3 hipsFront;

        /// <summary>The boot's forward direction in world space.</summary>
        public Vector3 Front => hips ? hips.TransformDirection(hipsFront)
                                     : modelTransform.forward;

        void Awake()
        {
            calf = transform.parent;
            if (calf)
                foreach (Transform t in calf)
                    if (t.name.StartsWith("foot")) foot = t;
            // The model's ChildLocator, or the scene root without one, supplies the forward used
            // when hips is null.
            modelTransform = GetComponentInParent<ChildLocator>() is ChildLocator cl
                ? cl.transform : transform.root;
        }

        void LateUpdate()
        {
            if (!calf || !foot) return;
            Vector3 axis = calf.position - foot.position;
            Vector3 front = Vector3.ProjectOnPlane(Front, axis);
            // LookRotation needs a non-zero forward, so a shin of zero length or a forward along
            // the shin keeps the previous frame's pose.
            if (axis.sqrMagnitude < 1e-8f || front.sqrMagnitude < 1e-8f) return;
            transform.SetPositionAndRotation(foot.position, Quaternion.LookRotation(front, axis));
        }
    }
}

using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>Keeps a skirt flap clear of the thighs: the flap tilts with
    /// the farther-swung thigh and is pushed out along its tilt until sample
    /// points down both thighs are cleared, up to a cap. Margins scale with
    /// the rig, measured by the thigh length.</summary>
    public class Pteruge : MonoBehaviour
    {
        const float restThighLength = 0.556f;

        public Vector3 restLocalPosition;
        public Quaternion restLocalRotation;

        /// <summary>Whether the rest position and rotation have been
        /// captured; they are captured only once.</summary>
        public bool restCaptured;

        /// <summary>The flap hangs at the back and tilts the other way.</summary>
        public bool back;

        Transform stomach;
        readonly Transform[] hips = new Transform[2];
        readonly Transform[] knees = new Transform[2];
        readonly Vector3[] hipPoints = new Vector3[2];
        readonly Vector3[] kneePoints = new Vector3[2];

        void Awake()
        {
            stomach = transform.parent;
            // A clone made with Instantiate copies these public fields, so it keeps the rest pose
            // already captured instead of reading its pushed pose.
            if (!restCaptured)
            {
                restLocalPosition = transform.localPosition;
                restLocalRotation = transform.localRotation;
                restCaptured = true;
            }
            string[] sides = { "l", "r" };
            for (int s = 0; s < 2; s++)
            {
                hips[s] = stomach ? stomach.Find($"thigh.{sides[s]}") : null;
                knees[s] = hips[s] ? hips[s].Find($"calf.{sides[s]}") : null;
            }
        }

        void LateUpdate()
        {
            // A knee is only looked up under its hip, so checking the knees covers the hips too.
            if (!stomach || !knees[0] || !knees[1]) return;
            // Built from the rest pose, not the current transform, so the last frame's push does
            // not feed back in.
            var rotation = stomach.rotation * restLocalRotation;
            var pivot = stomach.TransformPoint(restLocalPosition);
            var inverse = Quaternion.Inverse(rotation);

            // The flap's outward axis: a back flap faces the other way.
            Vector3 forward = back ? Vector3.back : Vector3.forward;
            // Starts below any reachable angle, so the farther-swung thigh sets it.
            float tilt = -90f;
            float scale = 0f;
            for (int s = 0; s < 2; s++)
            {
                hipPoints[s] = inverse * (hips[s].position - pivot);
                kneePoints[s] = inverse * (knees[s].position - pivot);
                var thigh = kneePoints[s] - hipPoints[s];
                scale = Mathf.Max(scale, thigh.magnitude / restThighLength);
                // Thigh angle from straight down toward the outward axis: 0 hanging, 90 swung
                // level.
                tilt = Mathf.Max(tilt, Mathf.Atan2(Vector3.Dot(thigh, forward), -thigh.y) * Mathf.Rad2Deg);
            }

            tilt = Mathf.Clamp(tilt + ElementalistModel.pterugeMarginDegrees, 0f,
                               ElementalistModel.pterugeMaxTiltDegrees);
            float radians = tilt * Mathf.Deg2Rad;
            // The tilted outward direction: forward at tilt 0, up at tilt 90.
            var outward = forward * Mathf.Cos(radians) + Vector3.up * Mathf.Sin(radians);

            float farthest = 0f;
            for (int s = 0; s < 2; s++)
                foreach (float t in thighSamples)
                {
                    var sample = Vector3.Lerp(hipPoints[s], kneePoints[s], t);
                    // The deepest thigh sample along the tilt, plus clearance scaled with the rig.
                    farthest = Mathf.Max(farthest, Vector3.Dot(sample, outward) + ElementalistModel.pterugeClearance * scale);
                }
            // Starting farthest at 0 means the flap is never pulled inward past its pivot.
            farthest = Mathf.Min(farthest, ElementalistModel.pterugeMaxPush * scale);

            // The push is applied along the tilt, and a back flap turns the opposite way about x.
            transform.SetPositionAndRotation(
                pivot + rotation * (outward * farthest),
                rotation * Quaternion.AngleAxis(back ? tilt : -tilt, Vector3.right));
        }

        static readonly float[] thighSamples = { 0.15f, 0.3f, 0.45f, 0.6f, 0.75f, 0.9f };
    }
}

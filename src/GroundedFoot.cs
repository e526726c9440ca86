using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>Places a boot on its foot bone, turned to the planted
    /// heel-to-toe heading and pitched with the shin. While the foot is near
    /// the ground on a grounded body the pitch is levelled within a limited
    /// range and the boot is lowered so its sole meets the ground; a child
    /// named ShinRest gives the rest roll the pitch is measured from.</summary>
    public class GroundedFoot : MonoBehaviour
    {
        Transform calf, foot, thigh;
        Transform modelTransform;
        CharacterMotor motor;
        // Rotation of the ShinRest child; identity when there is none.
        Quaternion shinRest = Quaternion.identity;

        /// <summary>Pitch range, in degrees, levelled out while the foot is
        /// near the ground.</summary>
        public static float footDorsi = 40f, footPlantar = 50f;

        /// <summary>Limits, in degrees, of the boot's pitch.</summary>
        public static float footToeUp = 45f, footToeDown = 90f;

        // The sole's corners in the boot's own frame.
        static readonly Vector3[] sole = {
            new Vector3(-0.0700f, -0.0150f,  0.2550f),
            new Vector3( 0.0700f, -0.0150f,  0.2550f),
            new Vector3(-0.0700f, -0.0150f, -0.0550f),
            new Vector3( 0.0700f, -0.0150f, -0.0550f),
        };

        /// <summary>Transform whose local direction hipsFront gives the
        /// planted heading; leave null to use the model's own forward.</summary>
        public Transform hips;
        public Vector3 hipsFront;

        // Thigh length at rest, against which the rig's scale is measured,
        // and the ankle's height above the sole at rest.
        const float restThighLength = 0.556f;
        const float restAnkle = 0.015f;

        // The blend from level to the animated pitch runs between these
        // heights above the rest ankle.
        const float flatBelow = 0.030f, tipAbove = 0.2f;

        void Awake()
        {
            calf = transform.parent;
            thigh = calf ? calf.parent : null;
            if (calf)
                foreach (Transform t in calf)
                    if (t.name.StartsWith("foot")) foot = t;
            var shinRestTransform = transform.Find("ShinRest");
            if (shinRestTransform) shinRest = shinRestTransform.localRotation;
            modelTransform = GetComponentInParent<ChildLocator>() is ChildLocator cl
                ? cl.transform : transform.root;
            var cm = GetComponentInParent<CharacterModel>();
            motor = cm && cm.body ? cm.body.characterMotor : null;
        }

        void LateUpdate()
        {
            // The thigh is needed to measure the rig's scale, so without it the boot is not moved.
            if (!calf || !foot || !thigh) return;

            // In the air the pitch is not levelled and the boot is not
            // lowered to the ground.
            bool airborne = motor && !motor.isGrounded;

            // The rig's scale, from the thigh's current length.
            float rigScale = (calf.position - thigh.position).magnitude / restThighLength;
            Vector3 up = modelTransform.up;
            Vector3 footPos = foot.position;
            // Foot height above the model origin, in rest units. For example, a thigh measuring
            // 1.112 gives rigScale 2, and a foot 0.26 up gives offGround 0.13 and blend (0.13
            // - 0.045) / 0.17 = 0.5.
            float offGround = Vector3.Dot(footPos - modelTransform.position, up) / rigScale;
            // 0 with the foot near the ground, 1 once it is raised or airborne.
            float blend = airborne ? 1f
                        : Mathf.Clamp01((offGround - restAnkle - flatBelow) / (tipAbove - flatBelow));

            // The planted heel-to-toe heading in model space, kept level.
            Vector3 planted = hips
                ? Quaternion.Inverse(modelTransform.rotation) * hips.TransformDirection(hipsFront)
                : Vector3.forward;
            // Dropping y keeps the heading horizontal in model space.
            var flat = new Vector3(planted.x, 0f, planted.z);
            var front = Quaternion.identity;
            // Without hips, or with a heading pointing straight up or down, the boot faces the
            // model's forward.
            if (hips && flat.sqrMagnitude > 1e-8f)
                front = Quaternion.FromToRotation(Vector3.forward, flat.normalized);

            var headingForRoll = hips && flat.sqrMagnitude > 1e-8f ? flat.normalized : Vector3.forward;

            // Direction from the foot to the calf in model space.
            var footToCalf = Quaternion.Inverse(modelTransform.rotation) * (calf.position - foot.position);

            // The shin's pitch about the heading, measured from the ShinRest
            // roll, with the sideways lean added along the rest direction.
            var restUp = shinRest * Vector3.up;
            // Angle of the ShinRest up axis in the model's YZ plane; 0 with no ShinRest.
            float twist = Mathf.Atan2(restUp.z, restUp.y);
            // The unit shin's components along the heading and along up.
            var shinPlane = new Vector2(Vector3.Dot(footToCalf, headingForRoll), footToCalf.y)
                          / Mathf.Max(footToCalf.magnitude, 1e-6f);
            // Lean across the heading; being squared, a lean to either side pushes the same way.
            float transverse = Vector3.Dot(footToCalf, Vector3.Cross(Vector3.up, headingForRoll))
                             / Mathf.Max(footToCalf.magnitude, 1e-6f);
            shinPlane += new Vector2(Mathf.Sin(twist), Mathf.Cos(twist)) * (2f * transverse * transverse);
            // Wraps the pitch into [-135, 225) degrees, so -150 becomes 210.
            float angle = Mathf.Repeat(
                (Mathf.Atan2(shinPlane.x, shinPlane.y) - twist) * Mathf.Rad2Deg + 135f, 360f) - 135f;
            // Near the ground the pitch within the dorsi/plantar range is levelled out.
            float roll = Mathf.Clamp(angle - Mathf.Clamp(angle, -footPlantar, footDorsi) * (1f - blend),
                                     -footToeUp, footToeDown);

            // Roll is the pitch less its part within [-footPlantar, footDorsi] scaled by (1 -
            // blend), then clamped to [-footToeUp, footToeDown]. A pitch of 30 gives 0 at blend 0
            // and 15 at blend 0.5, while 70 at blend 0 gives 30.
            var rotation = front * Quaternion.AngleAxis(roll, Vector3.right);
            var worldRotation = modelTransform.rotation * rotation;

            // Height of the lowest sole corner above the model's ground.
            float soleHeight = float.MaxValue;
            // Lowest sole corner relative to the ankle, along up, in world units.
            foreach (var corner in sole)
                soleHeight = Mathf.Min(soleHeight, Vector3.Dot(worldRotation * corner, up) * rigScale);
            // Adding the foot's own height makes soleHeight the lowest corner's height above the
            // model origin.
            soleHeight += offGround * rigScale;

            // A sole below the ground is always raised fully; one above it is lowered by
            // soleHeight * (1 - blend). For example, soleHeight 0.02 at blend 0.5 lowers it 0.01.
            if (!airborne)
                footPos -= up * (soleHeight < 0f ? soleHeight : soleHeight * (1f - blend));

            transform.SetPositionAndRotation(footPos, worldRotation);
        }
    }
}

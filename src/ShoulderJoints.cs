using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    // Keeps each upper arm's shoulder joint fixed to the chest: every frame
    // the upper arm is moved so a point along it (shoulderAt of the way to the
    // elbow, measured in the bind pose) lands on the same point of the chest.
    // Then turns the arms so the forearms and fists stay clear of the
    // floating D20.
    [DefaultExecutionOrder(10)]
    public class ShoulderJoints : MonoBehaviour
    {
        /// <summary>
        /// Index 0 is the left arm and 1 the right, in every per-arm array.
        /// </summary>
        private static readonly string[] sides = { "l", "r" };
        // How far along the upper arm, from its origin toward the elbow, the
        // shoulder joint sits.
        public const float shoulderAt = 0.28f;

        // Per arm, the joint expressed in the upper arm's and the chest's
        // local frames, measured from the bind pose once (Awake):
        //   upperArm . jointInUpperArm == chest . jointInChest
        private readonly Transform[] upperArms = new Transform[2];
        private readonly Vector3[] jointInUpperArm = new Vector3[2];
        private readonly Vector3[] jointInChest = new Vector3[2];

        // And the forearms and hands, to keep them out of the D20
        private readonly Transform[] lowerArms = new Transform[2];
        private readonly Transform[] hands = new Transform[2];
        private Transform chest;
        private FloatingD20 d20;
        private bool ready;

        public static void AddTo(GameObject modelRoot)
        {
            // Adds the component once per model; repeat calls do nothing.
            if (modelRoot && !modelRoot.GetComponent<ShoulderJoints>())
            {
                modelRoot.AddComponent<ShoulderJoints>();
            }
        }

        private void Awake()
        {
            // The first skinned mesh that has the chest plus both arms' upper arm, lower arm and
            // hand bones is used. The others are skipped.
            foreach (SkinnedMeshRenderer smr in GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                Transform[] bones = smr.bones;
                Matrix4x4[] binds = smr.sharedMesh ? smr.sharedMesh.bindposes : null;
                // Bind poses pair with bones by index, so a length mismatch means they can't be
                // matched.
                if (bones == null || binds == null || binds.Length != bones.Length)
                {
                    continue;
                }
                int chestIdx = System.Array.FindIndex(bones,
                    b => b && b.name == "chest");
                if (chestIdx < 0)
                {
                    continue;
                }
                Matrix4x4 chestBind = binds[chestIdx].inverse; // chest -> bind space
                bool found = true;
                for (int i = 0; i < 2; i++)
                {
                    // A side missing any of its three bones rejects this mesh and moves on to the
                    // next.
                    int upperIdx = System.Array.FindIndex(bones, b => b && b.name == "upper_arm." + sides[i]);
                    int lowerIdx = System.Array.FindIndex(bones, b => b && b.name == "lower_arm." + sides[i]);
                    int handIdx = System.Array.FindIndex(bones, b => b && b.name == "hand." + sides[i]);
                    if (upperIdx < 0 || lowerIdx < 0 || handIdx < 0)
                    {
                        found = false;
                        break;
                    }
                    // binds[upperIdx] maps mesh space into the upper arm's frame, and upBind maps back
                    // out to mesh space.
                    Matrix4x4 upBind = binds[upperIdx].inverse;
                    Matrix4x4 bindToUp = upBind.inverse;
                    // The lower arm's origin (the elbow) in the upper arm's
                    // frame; the joint sits shoulderAt of the way toward it
                    Vector3 elbowInUpperArm = bindToUp.MultiplyPoint3x4(
                        binds[lowerIdx].inverse.MultiplyPoint3x4(Vector3.zero));
                    // For example, an elbow at (0, 0.3, 0) in the arm's frame puts the joint at
                    // (0, 0.084, 0).
                    jointInUpperArm[i] = elbowInUpperArm * shoulderAt;
                    // The same point in the chest's frame: from the arm's frame to mesh space,
                    // then from mesh space into the chest's frame.
                    jointInChest[i] = chestBind.inverse.MultiplyPoint3x4(upBind.MultiplyPoint3x4(jointInUpperArm[i]));
                    upperArms[i] = bones[upperIdx];
                    lowerArms[i] = bones[lowerIdx];
                    hands[i] = bones[handIdx];
                }
                if (found)
                {
                    chest = bones[chestIdx];
                    ready = true;
                    return;
                }
            }
            // Reached only when no mesh had all the bones. ready stays false and LateUpdate does
            // nothing.
            Log.Error("ShoulderJoints: no chest/upper arm bones found; the arms will swing from the neck");
        }

        private void LateUpdate()
        {
            if (!ready || !chest)
            {
                return;
            }
            // Moves each upper arm so its joint point lands on the chest's
            for (int i = 0; i < 2; i++)
            {
                Transform arm = upperArms[i];
                Vector3 want = chest.TransformPoint(jointInChest[i]);
                Vector3 have = arm.TransformPoint(jointInUpperArm[i]);
                // Only translates the upper arm, never rotates it, and its children move with it.
                // This runs after animation has written the pose.
                arm.position += want - have;
            }
            // The floating D20, found among the children on first use.
            if (!d20)
            {
                // Searched each frame until found. GetComponentInChildren skips inactive objects.
                d20 = GetComponentInChildren<FloatingD20>();
            }
            if (d20)
            {
                for (int i = 0; i < 2; i++)
                {
                    KeepOutOfD20(i);
                }
            }
        }

        // Turns the upper arm about its joint by the least angle that moves
        // the forearm and fist clear of the D20, for a few passes at most.
        private void KeepOutOfD20(int i)
        {
            float radius = d20.WorldRadius;
            // Rest centre plus the full bob and the arm's thickness, so the clearance holds at any
            // bob phase. For example, radius 0.2, bob 0.25 and arm 0.3 give clear = 0.2 × 1.55 =
            // 0.31.
            float clear = radius * (1f + ElementalistModel.d20BobHeightFraction + ElementalistModel.armThicknessFraction);
            Vector3 center = d20.RestCenter;

            Transform arm = upperArms[i];
            // At most four passes. Each turn moves the forearm, so the nearest point is measured
            // again.
            for (int pass = 0; pass < 4; pass++)
            {
                Vector3 elbow = lowerArms[i].position;
                Vector3 wrist = hands[i].position;
                // The fist is extended past the wrist along the forearm by fistOffsetFraction
                // radii.
                Vector3 fist = wrist + (wrist - elbow).normalized * radius * ElementalistModel.fistOffsetFraction;
                Vector3 a = ClosestOnSegment(center, elbow, wrist);
                Vector3 b = ClosestOnSegment(center, wrist, fist);
                Vector3 near = (a - center).sqrMagnitude < (b - center).sqrMagnitude ? a : b;
                Vector3 away = near - center;
                float was = away.magnitude;
                // At zero distance there's no direction to push along, so the arm is left as is.
                if (was >= clear || was < 1e-5f)
                {
                    return;
                }
                Vector3 pivot = arm.TransformPoint(jointInUpperArm[i]);
                // Aims 2% of a radius past clear, so the next pass sees the arm as clear.
                Vector3 want = near + away / was * (clear - was + radius * 0.02f);
                Quaternion turn = Quaternion.FromToRotation(near - pivot, want - pivot);
                // The arm's origin turns about the joint point with the same rotation, so the
                // joint stays put.
                arm.SetPositionAndRotation(pivot + turn * (arm.position - pivot), turn * arm.rotation);
            }
        }

        private static Vector3 ClosestOnSegment(Vector3 point, Vector3 a, Vector3 b)
        {
            Vector3 ab = b - a;
            // A zero-length segment returns its start point.
            float t = ab.sqrMagnitude > 1e-8f
                ? Mathf.Clamp01(Vector3.Dot(point - a, ab) / ab.sqrMagnitude)
                : 0f;
            return a + ab * t;
        }
    }
}

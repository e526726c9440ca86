using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    // Aims the crossbow at the crosshair while it's being fired: a rotation
    // of the right upper arm on top of the shoot animation in LateUpdate,
    // weighted by the shoot override layer's state, turning the muzzle
    // toward the point under the crosshair.
    [DefaultExecutionOrder(30)] // After ShoulderJoints (10)
    public class CrossbowAim : MonoBehaviour
    {
        /// <summary>
        /// Has to match the controller's layer name exactly, comma included. Otherwise the aim is
        /// never applied.
        /// </summary>
        private const string layerName = "CrossbowShoot, Override";
        // -2: not looked up yet; -1: not found.
        private int layer = -2;
        private static readonly int shotState = Animator.StringToHash("CrossbowShoot");

        private Animator animator;
        private CharacterModel characterModel;
        private Transform upperArm;
        private Transform lowerArm;

        // Looked up through the ChildLocator on first use.
        private Transform muzzle;

        public static void AddTo(GameObject modelRoot)
        {
            // Adds the component once per model; repeat calls do nothing.
            if (modelRoot && !modelRoot.GetComponent<CrossbowAim>())
            {
                modelRoot.AddComponent<CrossbowAim>();
            }
        }

        private void Awake()
        {
            animator = GetComponent<Animator>();
            characterModel = GetComponent<CharacterModel>();
            // Inactive children included. If several transforms share a name, the last one found
            // wins.
            foreach (Transform t in GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "upper_arm.r")
                {
                    upperArm = t;
                }
                else if (t.name == "lower_arm.r")
                {
                    lowerArm = t;
                }
            }
        }

        // 0 outside the shoot state, 1 inside it, blended across transitions
        // into or out of it.
        private float Weight()
        {
            if (layer == -2)
            {
                // Looked up once. A missing layer logs one error and leaves -1, so later frames
                // return 0 without looking again.
                layer = animator ? animator.GetLayerIndex(layerName) : -1;
                if (layer < 0)
                {
                    Log.Error("CrossbowAim: no CrossbowShoot, Override layer; the crossbow isn't aimed at the crosshair");
                }
            }
            if (layer < 0)
            {
                return 0f;
            }
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(layer);
            float weight = 0f;
            if (state.shortNameHash == shotState)
            {
                weight = WeightAt(state.normalizedTime);
            }
            if (animator.IsInTransition(layer))
            {
                AnimatorStateInfo next = animator.GetNextAnimatorStateInfo(layer);
                // The transition's progress runs from 0 to 1. For example, halfway out of the shot
                // state the weight is Lerp(1, 0, 0.5) = 0.5.
                float progress = animator.GetAnimatorTransitionInfo(layer).normalizedTime;
                float nextWeight = next.shortNameHash == shotState ? WeightAt(next.normalizedTime) : 0f;
                weight = Mathf.Lerp(weight, nextWeight, progress);
            }
            return weight;
        }

        private static float WeightAt(float t)
        {
            return 1f;
        }

        private void LateUpdate()
        {
            if (!animator || !upperArm || !lowerArm)
            {
                return;
            }
            float weight = Weight();
            // At zero weight nothing runs and the animated pose is left as is.
            if (weight <= 0f)
            {
                return;
            }
            CharacterBody body = characterModel ? characterModel.body : null;
            InputBankTest input = body ? body.inputBank : null;
            if (!input)
            {
                return;
            }
            // The muzzle lookup is retried every frame until it succeeds.
            if (!muzzle)
            {
                ChildLocator locator = GetComponent<ChildLocator>();
                muzzle = locator ? locator.FindChild(ElementalistModel.crossbowMuzzleChildName) : null;
                if (!muzzle)
                {
                    return;
                }
            }

            // The crosshair's point: the first world hit along the aim ray, or
            // the ray's point at the aim range.
            Ray ray = input.GetAimRay();
            // Only the world layer mask counts, and triggers are ignored.
            Vector3 target = Physics.Raycast(ray, out RaycastHit hit, ElementalistModel.crossbowAimRange,
                LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                ? hit.point
                : ray.GetPoint(ElementalistModel.crossbowAimRange);

            // Two passes, each turn clamped to what's left of the allowed
            // total turn, rotating the upper arm about a point along it.
            float remaining = ElementalistModel.crossbowAimMaxTurn;
            // Turning about the pivot also moves the muzzle, so one pass doesn't point it exactly.
            // The second pass corrects what's left.
            for (int step = 0; step < 2; step++)
            {
                Vector3 toTarget = target - muzzle.position;
                // Within 0.1 units, where the direction to the target is too unstable to aim by.
                if (toTarget.sqrMagnitude < 0.01f)
                {
                    break; // The target is at the muzzle
                }
                Quaternion turn = Quaternion.FromToRotation(muzzle.forward, toTarget);
                turn.ToAngleAxis(out float angle, out Vector3 axis);
                // ToAngleAxis gives 0 to 360. This maps it to -180 to 180 so the clamp limits the
                // signed turn.
                if (angle > 180f)
                {
                    angle -= 360f;
                }
                // For example, with crossbowAimMaxTurn 40 and a first pass wanting 30, it turns 30
                // and leaves 10 for the second pass.
                angle = Mathf.Clamp(angle, -remaining, remaining);
                remaining -= Mathf.Abs(angle);

                // Turning about ShoulderJoints' own point leaves the shoulder joint where
                // ShoulderJoints pinned it.
                Vector3 pivot = Vector3.Lerp(upperArm.position, lowerArm.position, ShoulderJoints.shoulderAt);
                // remaining is cut by the unweighted angle, so at partial weight the arm turns
                // less than the budget allows.
                upperArm.RotateAround(pivot, axis, angle * weight);
            }
        }
    }
}

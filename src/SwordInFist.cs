using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>Pins the sword's grip into the closed right fist: each frame
    /// the sword is moved so that a point along the blade sits just past the
    /// hand, unless the fist is out of reach of the grip or the gesture layer
    /// plays a clip that holds the sword itself.</summary>
    [DefaultExecutionOrder(20)]
    public class SwordInFist : MonoBehaviour
    {
        /// <summary>
        /// fistPastWrist is measured in rest units beyond the hand along the forearm. gripAlong is
        /// the fraction of the way from SwordBase to Sword.01 where the grip lies.
        /// </summary>
        const float restThighLength = 0.556f, fistPastWrist = 0.065f, gripAlong = 0.48128343f;
        static readonly int[] ownGripStates = { Animator.StringToHash("AxeSwing1"), Animator.StringToHash("AxeSwing2") };

        Transform lowerArm, hand, swordBase, sword01, thigh, calf;
        Animator animator;
        /// <summary>
        /// -2 means the layer has not been looked up yet; -1 means there is no animator or no such
        /// layer.
        /// </summary>
        int gestureLayer = -2;

        public static void AddTo(GameObject modelRoot)
        {
            if (modelRoot && !modelRoot.GetComponent<SwordInFist>())
                modelRoot.AddComponent<SwordInFist>();
        }

        void Awake()
        {
            // Inactive children are searched too, and a later duplicate name replaces an earlier
            // one.
            foreach (var t in GetComponentsInChildren<Transform>(true))
                switch (t.name)
                {
                    case "lower_arm.r": lowerArm = t; break;
                    case "hand.r": hand = t; break;
                    case "SwordBase": swordBase = t; break;
                    case "Sword.01": sword01 = t; break;
                    case "thigh.l": thigh = t; break;
                    case "calf.l": calf = t; break;
                }
            // Reported once here; LateUpdate then leaves the sword alone every frame.
            if (!lowerArm || !hand || !swordBase || !sword01 || !thigh || !calf)
                Log.Error("SwordInFist: the model is missing a bone; the sword stays where the animation puts it");
        }

        void LateUpdate()
        {
            if (!lowerArm || !hand || !swordBase || !sword01 || !thigh || !calf || HeldByClip()) return;

            float scale = (calf.position - thigh.position).magnitude / restThighLength;
            // For example, at scale 1 the fist is 0.065 past the hand, along the lower-arm-to-hand
            // direction.
            var fist = hand.position + (hand.position - lowerArm.position).normalized * fistPastWrist * scale;
            var grip = Vector3.Lerp(swordBase.position, sword01.position, gripAlong);
            // Moving SwordBase by the whole gap brings the grip point onto the fist.
            var gap = fist - grip;
            // Past swordSeatReach the hand has let go of the hilt, and the
            // sword stays where the animation puts it.
            if (gap.magnitude < ElementalistModel.swordSeatReach * scale)
                swordBase.position += gap;
        }

        /// <summary>True while the gesture layer plays, or is blending into,
        /// one of the AxeSwing states, whose clips hold the sword
        /// themselves.</summary>
        bool HeldByClip()
        {
            // The animator and layer index are looked up once, on first use.
            if (gestureLayer == -2)
            {
                animator = GetComponent<Animator>();
                gestureLayer = animator ? animator.GetLayerIndex("Gesture, Override") : -1;
            }
            if (!animator || gestureLayer < 0) return false;
            int state = animator.GetCurrentAnimatorStateInfo(gestureLayer).shortNameHash;
            // The destination state counts too, so the pin lets go as soon as a blend into an
            // AxeSwing state begins.
            int dest = animator.IsInTransition(gestureLayer)
                     ? animator.GetNextAnimatorStateInfo(gestureLayer).shortNameHash : 0;
            return System.Array.IndexOf(ownGripStates, state) >= 0
                || System.Array.IndexOf(ownGripStates, dest) >= 0;
        }
    }
}

/*
 * Keeps a character turned toward its flat aim: For reuses or adds one component per body, pushes
 * the deadline out, and applies at once; LateUpdate then reapplies each frame until the deadline
 * passes.
 */
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// Holds a body's facing and its move vector on the flat aim direction for the given number
    /// of seconds; the component disables itself when the time is up.
    /// </summary>
    public class FaceAim : MonoBehaviour
    {
        private CharacterDirection direction;
        private InputBankTest inputBank;
        private float until;

        public static void For(CharacterBody body, float seconds)
        {
            if (!body)
            {
                return;
            }

            var faceAim = body.GetComponent<FaceAim>();
            if (!faceAim)
            {
                faceAim = body.gameObject.AddComponent<FaceAim>();
            }

            faceAim.direction = body.characterDirection;
            faceAim.inputBank = body.inputBank;
            // Max keeps a longer hold already running, so a call for 1 second at time 10 leaves an
            // existing deadline of 12 unchanged.
            faceAim.until = Mathf.Max(faceAim.until, Time.time + seconds);
            faceAim.enabled = true;
            // Applied immediately so the facing changes on this frame rather than at the next
            // LateUpdate.
            faceAim.Apply();
        }

        private void LateUpdate()
        {
            if (Time.time > until)
            {
                enabled = false;
                return;
            }

            Apply();
        }

        private void Apply()
        {
            if (!direction || !inputBank)
            {
                return;
            }

            var forward = inputBank.aimDirection;
            forward.y = 0;
            // A straight up or down aim has no flat direction, so the last facing is kept.
            if (forward.sqrMagnitude < 1e-4f)
            {
                return;
            }

            forward.Normalize();
            direction.moveVector = forward;
            direction.forward = forward;
        }
    }
}

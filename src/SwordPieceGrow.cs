using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>Grows a sword piece from a pivot point up to its rest scale
    /// and position.</summary>
    public class SwordPieceGrow : MonoBehaviour
    {
        // The fully grown state and the point the piece grows from.
        public Vector3 restLocalScale = Vector3.one;
        public Vector3 restLocalPosition;
        public Vector3 pivot;

        /// <summary>
        /// Starting at 1 means the piece is not touched until Begin is called.
        /// </summary>
        float progress = 1f;

        /// <summary>Starts the piece small and grows it in.</summary>
        public void Begin()
        {
            progress = 0f;
            Apply();
        }

        /// <summary>Shows the piece at full size at once.</summary>
        public void Finish()
        {
            progress = 1f;
            Apply();
        }

        void LateUpdate()
        {
            // Once grown the piece is no longer written, so changes made elsewhere stay.
            if (progress >= 1f) return;
            // The 0.001 floor avoids dividing by a zero duration.
            progress = Mathf.Min(1f, progress + Time.deltaTime
                                     / Mathf.Max(0.001f, ElementalistModel.swordPieceSeconds));
            Apply();
        }

        void Apply()
        {
            // Ease-out cubic: fast early growth, which is what reads as the
            // shape coming out of nothing rather than sliding into place.
            float eased = 1f - Mathf.Pow(1f - progress, 3f);
            // A small floor keeps the scale from reaching zero.
            float scale = Mathf.Max(0.001f, eased);
            transform.localScale = restLocalScale * scale;
            // The position moves from the pivot to rest in step with the scale; at scale 0.5 it
            // sits halfway.
            transform.localPosition = pivot + (restLocalPosition - pivot) * scale;
        }
    }
}

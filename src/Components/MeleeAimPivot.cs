/*
 * Tilts a melee hitbox with the aim. Setup puts a pivot on the model's vertical axis at the
 * hitbox's height and moves the hitbox under it, keeping its world pose. UpdatePivot, run every
 * frame and every physics step, pitches the pivot to the aim from the body's input bank.
 */
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    public class MeleeAimPivot : MonoBehaviour
    {
        public Transform pivot;

        private CharacterModel characterModel;

        public static Transform Setup(GameObject model, Transform hitBox)
        {
            Transform modelTransform = model.transform;
            Vector3 height = modelTransform.InverseTransformPoint(hitBox.position);
            Transform pivot = new GameObject("MeleeAimPivot").transform;
            pivot.SetParent(modelTransform, false);
            pivot.localPosition = new Vector3(0, height.y, 0);
            pivot.localRotation = Quaternion.identity;
            hitBox.SetParent(pivot, true);
            model.AddComponent<MeleeAimPivot>().pivot = pivot;
            return pivot;
        }

        private void Awake()
        {
            characterModel = GetComponent<CharacterModel>();
        }

        private void FixedUpdate()
        {
            UpdatePivot();
        }

        private void Update()
        {
            UpdatePivot();
        }

        private void UpdatePivot()
        {
            CharacterBody body = characterModel ? characterModel.body : null;
            if (!pivot || !body || !body.inputBank) return;
            // Aim y 0.5 gives asin 30°, so a pitch of −30, which tilts the pivot's forward up
            // toward the aim; clamping keeps rounding past ±1 from giving NaN.
            float pitch = -Mathf.Asin(Mathf.Clamp(body.inputBank.aimDirection.normalized.y, -1f, 1f)) * Mathf.Rad2Deg;
            pivot.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        }
    }
}

using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// The elementalist's model shown outside a run, as in the logbook. This pins it at rest: the gun off, nothing on the hands but the orb,
    /// the sword off, arms back down.
    /// </summary>
    public class LogbookModel : MonoBehaviour
    {
        private static readonly string[] armLayers = { "SwordArm, Override", "AxeArms, Override", "CrossbowArm, Override" };

        public static void AddTo(GameObject modelRoot)
        {
            // Added at most once per model.
            if (modelRoot && !modelRoot.GetComponent<LogbookModel>()) modelRoot.AddComponent<LogbookModel>();
        }

        private void Awake()
        {
            Apply();
        }

        private void Start()
        {
            // Applied again in Start, so pieces other components turned back on after Awake are
            // hidden again.
            Apply();
        }

        private void Apply()
        {
            // only a model standing on its own, not one held by a body
            if (transform.parent) return;
            ChildLocator locator = GetComponentInChildren<ChildLocator>();
            Transform gunModel = locator ? locator.FindChild("GunModel") : null;
            if (gunModel) gunModel.gameObject.SetActive(false);
            ElementalistModel.ShowOrbOnly(transform, false);
            ElementalistModel.ShowWeapon(transform, ElementalistWeapon.InfernalSword, false);
            Animator animator = GetComponent<Animator>();
            if (!animator) animator = GetComponentInChildren<Animator>();
            if (!animator) return;
            foreach (string layer in armLayers)
            {
                int index = animator.GetLayerIndex(layer);
                // Layers this animator lacks return -1 and are skipped.
                if (index >= 0) animator.SetLayerWeight(index, 0f);
            }
        }
    }
}

// Stand-in for the game (RoR2.EffectManager, EffectData, EffectComponent, EffectDef, EffectIndex, VFXAttributes,
// DestroyOnTimer, TemporaryOverlayManager, TemporaryOverlayInstance, ShakeEmitter, Wave): effects are
// instantiated where they are spawned, with their EffectData, so their own components run; sounds, camera
// shake and rendering do nothing; not the game.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum EffectIndex
    {
        Invalid = -1,
    }

    public class EffectDef
    {
        public GameObject prefab;
        public EffectIndex index = EffectIndex.Invalid;

        public EffectDef(GameObject prefab)
        {
            this.prefab = prefab;
        }
    }

    public class EffectData
    {
        public Vector3 origin;
        public Quaternion rotation = Quaternion.identity;
        public float scale = 1f;
        public float genericFloat;
        // Stand-in only: the transform a muzzle flash was spawned at.
        internal Transform referencedTransform;

        internal EffectData Clone() => (EffectData)MemberwiseClone();
    }

    public static class EffectManager
    {
        // A copy of the prefab at the data's origin and rotation; its EffectComponent gets a copy of the data,
        // is placed by it, and hears OnEffectComponentReset(true), as a pooled effect does when reused.
        public static void SpawnEffect(GameObject effectPrefab, EffectData effectData, bool transmit)
        {
            if (!effectPrefab || effectData == null)
            {
                return;
            }
            GameObject effect = UnityEngine.Object.Instantiate(effectPrefab, effectData.origin, effectData.rotation);
            EffectComponent component = effect.GetComponent<EffectComponent>();
            if (component)
            {
                component.effectData = effectData.Clone();
                component.Apply();
            }
        }

        public static void SimpleImpactEffect(GameObject effectPrefab, Vector3 hitPos, Vector3 normal, bool transmit)
        {
            SpawnEffect(effectPrefab, new EffectData
            {
                origin = hitPos,
                rotation = normal == Vector3.zero ? Quaternion.identity : Util.QuaternionSafeLookRotation(normal),
            }, transmit);
        }

        // At the child of the object's model named muzzleName (the object itself when there is none).
        public static void SimpleMuzzleFlash(GameObject effectPrefab, GameObject obj, string muzzleName, bool transmit)
        {
            if (!obj)
            {
                return;
            }
            ModelLocator locator = obj.GetComponent<ModelLocator>();
            ChildLocator children = locator && locator.modelTransform ? locator.modelTransform.GetComponent<ChildLocator>() : null;
            Transform muzzle = children ? children.FindChild(muzzleName) : null;
            Transform at = muzzle ? muzzle : obj.transform;
            SpawnEffect(effectPrefab, new EffectData { origin = at.position, rotation = at.rotation, referencedTransform = muzzle }, transmit);
        }

        public static void SimpleSoundEffect(NetworkSoundEventIndex soundEventIndex, Vector3 position, bool transmit)
        {
        }
    }

    public class EffectComponent : MonoBehaviour
    {
        public EffectData effectData;
        public bool applyScale;
        public bool parentToReferencedTransform;
        public bool positionAtReferencedTransform;
        public string soundName;

        public event Action<bool> OnEffectComponentReset;

        internal void Apply()
        {
            Transform reference = effectData.referencedTransform;
            if (reference && positionAtReferencedTransform)
            {
                transform.SetPositionAndRotation(reference.position, reference.rotation);
            }
            if (reference && parentToReferencedTransform)
            {
                transform.SetParent(reference, true);
            }
            if (applyScale)
            {
                transform.localScale = Vector3.one * effectData.scale;
            }
            Util.PlaySound(soundName, gameObject);
            OnEffectComponentReset?.Invoke(true);
        }
    }

    public class VFXAttributes : MonoBehaviour
    {
        public enum VFXPriority
        {
            Low,
            Medium,
            Always,
        }

        public enum VFXIntensity
        {
            Low,
            Medium,
            High,
        }

        public VFXPriority vfxPriority;
        public VFXIntensity vfxIntensity;
    }

    // Destroys its object duration seconds after it starts running.
    public class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age > duration)
            {
                Destroy(gameObject);
            }
        }
    }

    // A material laid over a character model for duration seconds (nothing draws it).
    public class TemporaryOverlayInstance
    {
        public float duration = 1f;
        public bool animateShaderAlpha;
        public AnimationCurve alphaCurve;
        public bool destroyComponentOnEnd;
        public Material originalMaterial;
        internal GameObject owner;
        internal CharacterModel characterModel;
        internal float stopwatch;

        public void AddToCharacterModel(CharacterModel characterModel)
        {
            this.characterModel = characterModel;
        }
    }

    public static class TemporaryOverlayManager
    {
        private static readonly List<TemporaryOverlayInstance> overlays = new List<TemporaryOverlayInstance>();

        static TemporaryOverlayManager()
        {
            EngineLoop.onUpdate += Tick;
        }

        public static TemporaryOverlayInstance AddOverlay(GameObject owner)
        {
            var overlay = new TemporaryOverlayInstance { owner = owner };
            overlays.Add(overlay);
            return overlay;
        }

        private static void Tick()
        {
            foreach (TemporaryOverlayInstance overlay in overlays)
            {
                overlay.stopwatch += Time.deltaTime;
            }
            overlays.RemoveAll(o => o.stopwatch >= o.duration || !o.owner);
        }
    }

    public struct Wave
    {
        public float amplitude;
        public float frequency;
        public float cycleOffset;
    }

    // Camera shake settings (no camera shakes).
    public class ShakeEmitter : MonoBehaviour
    {
        public bool shakeOnStart;
        public Wave wave;
        public float duration;
        public float radius;
        public bool scaleShakeRadiusWithLocalScale;
        public bool amplitudeTimeDecay;
    }
}

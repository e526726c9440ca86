// Stand-in for the game (RoR2.ModelLocator, CharacterModel, ModelSkinController, SkinDef, UnlockableDef and the
// global ChildLocator): where a body's model is, its renderers, the overlay materials its buffs put on it (no
// rendering), its named children and skins; not the game.
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Rendering;

public class ChildLocator : MonoBehaviour
{
    [Serializable]
    public struct NameTransformPair
    {
        public string name;
        public Transform transform;
    }

    public NameTransformPair[] transformPairs = Array.Empty<NameTransformPair>();

    public int FindChildIndex(string childName)
    {
        for (int i = 0; i < transformPairs.Length; i++)
        {
            if (transformPairs[i].name == childName)
            {
                return i;
            }
        }
        return -1;
    }

    public Transform FindChild(string childName)
    {
        return FindChild(FindChildIndex(childName));
    }

    public Transform FindChild(int childIndex)
    {
        return childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
    }
}

namespace RoR2
{
    public class ModelLocator : MonoBehaviour
    {
        private Transform _modelTransform;
        public Transform modelBaseTransform;

        public Transform modelTransform
        {
            get => _modelTransform;
            set => _modelTransform = value;
        }
    }

    // Rebuilds its overlays (UpdateOverlays, through its hook) when forced or when its body's buffs change.
    public class CharacterModel : MonoBehaviour
    {
        [Serializable]
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public ShadowCastingMode defaultShadowCastingMode;
            public bool ignoreOverlays;
            public bool hideOnDeath;
        }

        // Overlay materials of the game, set at content load.
        public static Material weakMaterial;
        public static Material yesChefHeatMaterial;

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = Array.Empty<RendererInfo>();
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
        public bool forceUpdate;
        public int invisibilityCount;

        // Stand-in only: the overlay materials now on the model.
        public Material[] currentOverlays { get; private set; } = Array.Empty<Material>();

        [NonSerialized]
        private int buffsSeen = -1;

        private void Awake()
        {
            if (!body)
            {
                body = GetComponentInParent<CharacterBody>();
            }
        }

        private void LateUpdate()
        {
            int buffs = BuffSignature();
            if (forceUpdate || buffs != buffsSeen)
            {
                buffsSeen = buffs;
                UpdateOverlays();
            }
        }

        private int BuffSignature()
        {
            int signature = 17;
            if (body)
            {
                foreach (BuffDef buff in BuffCatalog.buffDefs)
                {
                    signature = signature * 31 + body.GetBuffCount(buff);
                }
            }
            return signature;
        }

        public void UpdateOverlays()
        {
            On.RoR2.CharacterModel.RunUpdateOverlays(UpdateOverlaysBody, this);
        }

        private static void UpdateOverlaysBody(CharacterModel self)
        {
            var overlays = new List<Material>();
            // Only the Weak buff gives an overlay in this stub, while the game's model adds
            // overlays for many other buffs and states.
            if (self.body && weakMaterial && self.body.HasBuff(RoR2Content.Buffs.Weak))
            {
                overlays.Add(weakMaterial);
            }
            self.currentOverlays = overlays.ToArray();
            self.forceUpdate = false;
        }
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = Array.Empty<SkinDef>();
    }

    public class SkinDef : ScriptableObject
    {
        public string nameToken;
        public Sprite icon;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos = Array.Empty<CharacterModel.RendererInfo>();
        public UnlockableDef unlockableDef;
    }

    public class UnlockableDef : ScriptableObject
    {
        public string cachedName;
        public string nameToken;
    }
}

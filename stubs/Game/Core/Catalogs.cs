// Stand-in for the game's catalogs (RoR2.BodyCatalog, SurvivorCatalog, SurvivorDef, MasterCatalog, BuffCatalog,
// EffectCatalog, ProjectileCatalog, NetworkSoundEventCatalog, Language): the loaded content, each entry given its
// index at the content load; not the game.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public enum BodyIndex
    {
        None = -1
    }

    public enum SurvivorIndex
    {
        None = -1
    }

    public static class BodyCatalog
    {
        private static readonly List<GameObject> bodyPrefabs = new List<GameObject>();

        internal static void Register(GameObject prefab)
        {
            CharacterBody body = prefab.GetComponent<CharacterBody>();
            if (body && !bodyPrefabs.Contains(prefab))
            {
                body.bodyIndex = (BodyIndex)bodyPrefabs.Count;
                bodyPrefabs.Add(prefab);
            }
        }

        public static BodyIndex FindBodyIndex(GameObject bodyObject)
        {
            CharacterBody body = bodyObject ? bodyObject.GetComponent<CharacterBody>() : null;
            return body ? body.bodyIndex : BodyIndex.None;
        }

        public static BodyIndex FindBodyIndex(string bodyName)
        {
            int index = bodyPrefabs.FindIndex(prefab => prefab.name == bodyName);
            return index < 0 ? BodyIndex.None : (BodyIndex)index;
        }

        public static GameObject GetBodyPrefab(BodyIndex bodyIndex)
        {
            int index = (int)bodyIndex;
            return index >= 0 && index < bodyPrefabs.Count ? bodyPrefabs[index] : null;
        }

        public static CharacterBody GetBodyPrefabBodyComponent(BodyIndex bodyIndex)
        {
            GameObject prefab = GetBodyPrefab(bodyIndex);
            return prefab ? prefab.GetComponent<CharacterBody>() : null;
        }

        public static GenericSkill[] GetBodyPrefabSkillSlots(BodyIndex bodyIndex)
        {
            GameObject prefab = GetBodyPrefab(bodyIndex);
            return prefab ? prefab.GetComponents<GenericSkill>() : null;
        }
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public Color primaryColor;
        public string cachedName;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public UnlockableDef unlockableDef;

        public SurvivorIndex survivorIndex { get; set; } = SurvivorIndex.None;
    }

    public static class SurvivorCatalog
    {
        private static readonly List<SurvivorDef> survivorDefs = new List<SurvivorDef>();

        public static IEnumerable<SurvivorDef> allSurvivorDefs => survivorDefs;

        internal static void Register(SurvivorDef survivorDef)
        {
            if (survivorDef && !survivorDefs.Contains(survivorDef))
            {
                survivorDef.survivorIndex = (SurvivorIndex)survivorDefs.Count;
                survivorDefs.Add(survivorDef);
            }
        }

        public static SurvivorDef FindSurvivorDefFromBody(GameObject bodyPrefab)
        {
            return survivorDefs.Find(def => def.bodyPrefab == bodyPrefab);
        }
    }

    public static class MasterCatalog
    {
        private static readonly List<GameObject> masterPrefabs = new List<GameObject>();

        /// <summary>
        /// Only keeps the prefab for lookup by name; unlike the game's MasterCatalog, no master
        /// index is given out here.
        /// </summary>
        internal static void Register(GameObject prefab)
        {
            if (prefab && !masterPrefabs.Contains(prefab))
            {
                masterPrefabs.Add(prefab);
            }
        }

        public static GameObject FindMasterPrefab(string name)
        {
            return masterPrefabs.Find(prefab => prefab.name == name);
        }
    }

    public static class BuffCatalog
    {
        private static readonly List<BuffDef> defs = new List<BuffDef>();

        public static IReadOnlyList<BuffDef> buffDefs => defs;

        internal static void Register(BuffDef buffDef)
        {
            if (buffDef && !defs.Contains(buffDef))
            {
                buffDef.buffIndex = (BuffIndex)defs.Count;
                defs.Add(buffDef);
            }
        }

        public static BuffIndex FindBuffIndex(string buffName)
        {
            int index = defs.FindIndex(def => def.name == buffName);
            return index < 0 ? BuffIndex.None : (BuffIndex)index;
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex)
        {
            int index = (int)buffIndex;
            return index >= 0 && index < defs.Count ? defs[index] : null;
        }
    }

    public static class EffectCatalog
    {
        private static readonly List<EffectDef> effectDefs = new List<EffectDef>();

        internal static void Register(EffectDef effectDef)
        {
            if (effectDef != null && effectDef.prefab && FindEffectIndexFromPrefab(effectDef.prefab) == EffectIndex.Invalid)
            {
                effectDef.index = (EffectIndex)effectDefs.Count;
                effectDefs.Add(effectDef);
            }
        }

        public static EffectIndex FindEffectIndexFromPrefab(GameObject effectPrefab)
        {
            int index = effectDefs.FindIndex(def => def.prefab == effectPrefab);
            return index < 0 ? EffectIndex.Invalid : (EffectIndex)index;
        }

        public static EffectDef GetEffectDef(EffectIndex effectIndex)
        {
            int index = (int)effectIndex;
            return index >= 0 && index < effectDefs.Count ? effectDefs[index] : null;
        }
    }

    public static class ProjectileCatalog
    {
        private static readonly List<GameObject> projectilePrefabs = new List<GameObject>();

        /// <summary>
        /// Only keeps the prefab in registration order; the game's ProjectileCatalog also stores
        /// each prefab's catalog index on its ProjectileController.
        /// </summary>
        internal static void Register(GameObject prefab)
        {
            if (prefab && !projectilePrefabs.Contains(prefab))
            {
                projectilePrefabs.Add(prefab);
            }
        }

        public static GameObject GetProjectilePrefab(int projectileIndex)
        {
            return projectileIndex >= 0 && projectileIndex < projectilePrefabs.Count ? projectilePrefabs[projectileIndex] : null;
        }
    }

    public static class NetworkSoundEventCatalog
    {
        private static readonly List<NetworkSoundEventDef> defs = new List<NetworkSoundEventDef>();

        internal static void Register(NetworkSoundEventDef def)
        {
            if (def && !defs.Contains(def))
            {
                def.index = (NetworkSoundEventIndex)defs.Count;
                defs.Add(def);
            }
        }
    }

    // The game's strings by token; an unknown token reads as itself.
    public class Language
    {
        /// <summary>
        /// One table for every language here, while the game keeps strings per language and falls
        /// back to English before giving back the token.
        /// </summary>
        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token)
        {
            return token != null && strings.TryGetValue(token, out string text) ? text : token;
        }

        // Stand-in only: what the modding library's LanguageAPI adds.
        public static void SetStringByToken(string token, string localizedString)
        {
            strings[token] = localizedString;
        }
    }
}

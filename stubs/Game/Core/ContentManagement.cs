// Stand-in for the game's content system (RoR2.ContentManagement): the providers that hand their content packs to
// the game, and the content load that collects them, runs their three steps and fills the catalogs; not the game.
using System;
using System.Collections;
using System.Collections.Generic;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    /// <summary>
    /// Carries nothing here; the game's args also take progress reports, so a provider calling
    /// ReportProgress on them will not build against this stub.
    /// </summary>
    public class LoadStaticContentAsyncArgs
    {
    }

    public class GetContentPackAsyncArgs
    {
        public ContentPack output;
    }

    public class FinalizeAsyncArgs
    {
    }

    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public int Count => items.Count;

        public void Add(T[] newItems)
        {
            items.AddRange(newItems);
        }

        internal void CopyFrom(NamedAssetCollection<T> src)
        {
            items.Clear();
            items.AddRange(src.items);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public readonly NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public readonly NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs);
            dest.masterPrefabs.CopyFrom(src.masterPrefabs);
            dest.projectilePrefabs.CopyFrom(src.projectilePrefabs);
            dest.survivorDefs.CopyFrom(src.survivorDefs);
            dest.skillDefs.CopyFrom(src.skillDefs);
            dest.skillFamilies.CopyFrom(src.skillFamilies);
            dest.entityStateTypes.CopyFrom(src.entityStateTypes);
            dest.buffDefs.CopyFrom(src.buffDefs);
            dest.effectDefs.CopyFrom(src.effectDefs);
            dest.networkSoundEventDefs.CopyFrom(src.networkSoundEventDefs);
        }
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);

        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        // The game's content load: the vanilla content, then each provider's pack after its three steps.
        internal static void LoadContent(ContentPack vanilla)
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(provider => providers.Add(provider));
            var packs = new List<ContentPack> { vanilla };
            foreach (IContentPackProvider provider in providers)
            {
                RunToEnd(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            }
            foreach (IContentPackProvider provider in providers)
            {
                var args = new GetContentPackAsyncArgs { output = new ContentPack { identifier = provider.identifier } };
                RunToEnd(provider.GenerateContentPackAsync(args));
                packs.Add(args.output);
            }
            foreach (ContentPack pack in packs)
            {
                AddToCatalogs(pack);
            }
            foreach (IContentPackProvider provider in providers)
            {
                RunToEnd(provider.FinalizeAsync(new FinalizeAsyncArgs()));
            }
        }

        private static void RunToEnd(IEnumerator steps)
        {
            // Runs each step to its end within the call, stepping into any IEnumerator it yields,
            // where the game spreads the content load over frames.
            while (steps != null && steps.MoveNext())
            {
                if (steps.Current is IEnumerator inner)
                {
                    RunToEnd(inner);
                }
            }
        }

        private static void AddToCatalogs(ContentPack pack)
        {
            Each(pack.bodyPrefabs, BodyCatalog.Register);
            Each(pack.masterPrefabs, MasterCatalog.Register);
            Each(pack.projectilePrefabs, ProjectileCatalog.Register);
            Each(pack.survivorDefs, SurvivorCatalog.Register);
            Each(pack.skillDefs, SkillCatalog.Add);
            Each(pack.skillFamilies, SkillCatalog.Add);
            Each(pack.entityStateTypes, EntityStateCatalog.Register);
            Each(pack.buffDefs, BuffCatalog.Register);
            Each(pack.effectDefs, EffectCatalog.Register);
            Each(pack.networkSoundEventDefs, NetworkSoundEventCatalog.Register);
        }

        private static void Each<T>(IEnumerable<T> items, Action<T> register)
        {
            foreach (T item in items)
            {
                register(item);
            }
        }
    }
}

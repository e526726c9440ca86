/*
 * Registers the mod with the game's content loading. Initialize subscribes to the collection
 * event, whose callback hands this provider to the game. The game then calls
 * LoadStaticContentAsync, which copies Content's lists into a private pack, and
 * GenerateContentPackAsync, which copies that pack into the output it receives. Initialize has to
 * run before the game collects providers, or the mod's content is never loaded.
 */
using System.Collections;
using RoR2.ContentManagement;

namespace ElementalistMod.Modules
{
    /// <summary>
    /// Hands what Content collected to the game as this mod's content pack.
    /// </summary>
    internal class ContentPacks : IContentPackProvider
    {
        private readonly ContentPack contentPack = new ContentPack();

        public string identifier => ElementalistPlugin.MODUID;

        public void Initialize()
        {
            ContentManager.collectContentPackProviders += AddContentPackProvider;
        }

        private void AddContentPackProvider(ContentManager.AddContentPackProviderDelegate addContentPackProvider)
        {
            addContentPackProvider(this);
        }

        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
        {
            // Read here rather than at Initialize, so anything registered in between is included.
            contentPack.identifier = identifier;
            contentPack.bodyPrefabs.Add(Content.bodyPrefabs.ToArray());
            contentPack.masterPrefabs.Add(Content.masterPrefabs.ToArray());
            contentPack.projectilePrefabs.Add(Content.projectilePrefabs.ToArray());
            contentPack.survivorDefs.Add(Content.survivorDefs.ToArray());
            contentPack.skillDefs.Add(Content.skillDefs.ToArray());
            contentPack.skillFamilies.Add(Content.skillFamilies.ToArray());
            contentPack.entityStateTypes.Add(Content.entityStates.ToArray());
            contentPack.buffDefs.Add(Content.buffDefs.ToArray());
            contentPack.effectDefs.Add(Content.effectDefs.ToArray());
            contentPack.networkSoundEventDefs.Add(Content.networkSoundEventDefs.ToArray());
            // Each step finishes at once: yield break ends the enumerator, so its first MoveNext
            // already returns false.
            yield break;
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
        {
            ContentPack.Copy(contentPack, args.output);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
        {
            yield break;
        }
    }
}

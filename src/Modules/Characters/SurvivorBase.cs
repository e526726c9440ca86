/*
 * Builds on the character setup for a playable survivor. InitializeCharacter runs the base setup
 * first. It then clones the display prefab named by displayPrefabName from the asset bundle, gives
 * the clone the same model setup, and fills a SurvivorDef from the body info and the token prefix.
 * The def only goes into Content's list and reaches the game through the content pack, so this
 * must run before content loads.
 */
using R2API;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Modules.Characters
{
    /// <summary>
    /// A character players can pick: its body also gets a character-select display and a
    /// SurvivorDef with the survivor's tokens, both registered.
    /// </summary>
    public abstract class SurvivorBase<T> : CharacterBase<T> where T : SurvivorBase<T>
    {
        public abstract string masterName { get; }
        public abstract string displayPrefabName { get; }
        public abstract string survivorTokenPrefix { get; }
        public abstract UnlockableDef characterUnlockableDef { get; }

        public abstract GameObject displayPrefab { get; protected set; }

        public override void InitializeCharacter()
        {
            base.InitializeCharacter();

            // The display is named after the body, so CommandoBody gives CommandoDisplay. The
            // final false leaves the clone unregistered with the network.
            displayPrefab = PrefabAPI.InstantiateClone(assetBundle.LoadAsset<GameObject>(displayPrefabName), bodyName.Replace("Body", "Display"), false);
            AddCharacterModel(displayPrefab);

            BodyInfo info = initializedBodyInfo;
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            // Named like the game's survivors: "Commando" for CommandoBody.
            survivorDef.name = survivorDef.cachedName = bodyName.Replace("Body", "");
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = info.bodyColor;
            // Each token is the prefix plus a fixed suffix: a prefix P_ gives P_NAME,
            // P_DESCRIPTION, P_OUTRO_FLAVOR and P_OUTRO_FAILURE.
            survivorDef.displayNameToken = survivorTokenPrefix + "NAME";
            survivorDef.descriptionToken = survivorTokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = survivorTokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = survivorTokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = info.sortPosition;
            survivorDef.unlockableDef = characterUnlockableDef;
            Content.AddSurvivorDef(survivorDef);
        }
    }
}

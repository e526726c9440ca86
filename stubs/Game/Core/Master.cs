// Stand-in for the game (RoR2.CharacterMaster, MasterSummon): the controller of a body; it spawns the body from
// its bodyPrefab on its team, with its loadout's skill variants; not the game.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using RoR2.CharacterAI;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class CharacterMaster : MonoBehaviour
    {
        private static readonly List<CharacterMaster> instances = new List<CharacterMaster>();

        public GameObject bodyPrefab;
        private TeamIndex _teamIndex = TeamIndex.Monster;
        [System.NonSerialized]
        private GameObject bodyInstanceObject;

        public Loadout loadout { get; private set; } = new Loadout();

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set => _teamIndex = value;
        }

        public BaseAI[] AiComponents => GetComponents<BaseAI>();

        public static ReadOnlyCollection<CharacterMaster> readOnlyInstancesList => instances.AsReadOnly();

        private void Awake()
        {
            loadout = new Loadout();
        }

        private void OnEnable()
        {
            instances.Add(this);
        }

        private void OnDisable()
        {
            instances.Remove(this);
        }

        public void SetLoadoutServer(Loadout newLoadout)
        {
            newLoadout.Copy(loadout);
        }

        public GameObject GetBodyObject()
        {
            return bodyInstanceObject ? bodyInstanceObject : null;
        }

        public CharacterBody GetBody()
        {
            return bodyInstanceObject ? bodyInstanceObject.GetComponent<CharacterBody>() : null;
        }

        // Replaces any body this master has with a new one from bodyPrefab, its feet at position.
        public CharacterBody SpawnBody(Vector3 position, Quaternion rotation)
        {
            if (bodyInstanceObject)
            {
                Destroy(bodyInstanceObject);
            }
            bodyInstanceObject = Instantiate(bodyPrefab, position, rotation);
            CharacterBody body = bodyInstanceObject.GetComponent<CharacterBody>();
            body.master = this;
            TeamComponent team = bodyInstanceObject.GetComponent<TeamComponent>();
            if (team)
            {
                team.teamIndex = teamIndex;
            }
            GenericSkill[] skills = bodyInstanceObject.GetComponents<GenericSkill>();
            for (int i = 0; i < skills.Length; i++)
            {
                SkillFamily family = skills[i].skillFamily;
                uint variant = loadout.bodyLoadoutManager.GetSkillVariant(body.bodyIndex, i);
                if (family && variant < family.variants.Length)
                {
                    skills[i].SetBaseSkill(family.variants[variant].skillDef);
                }
            }
            return body;
        }
    }

    public class MasterSummon
    {
        public GameObject masterPrefab;
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public TeamIndex? teamIndexOverride;
        /// <summary>
        /// This stub never reads this field and has no team size limit, while in the game it lets a
        /// summon go past the team's member cap.
        /// </summary>
        public bool ignoreTeamMemberLimit;

        // A new master from the prefab, on the given team, with its body at position.
        public CharacterMaster Perform()
        {
            if (!masterPrefab)
            {
                return null;
            }
            CharacterMaster master = Object.Instantiate(masterPrefab).GetComponent<CharacterMaster>();
            if (teamIndexOverride.HasValue)
            {
                master.teamIndex = teamIndexOverride.Value;
            }
            master.SpawnBody(position, rotation);
            return master;
        }
    }
}

// Stand-in for the game (RoR2.TeamIndex, TeamMask, TeamComponent, TeamFilter): which side a body or a
// projectile is on, for the mod's calls; not the game. Any two different teams are enemies.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;

namespace RoR2
{
    public enum TeamIndex : sbyte
    {
        None = -1,
        Neutral,
        Player,
        Monster,
        Lunar,
        Void,
        Count,
    }

    public struct TeamMask
    {
        private int mask;

        public bool HasTeam(TeamIndex teamIndex) => teamIndex >= 0 && (mask & (1 << (int)teamIndex)) != 0;

        // Every team but the given one and Neutral.
        public static TeamMask GetEnemyTeams(TeamIndex teamIndex)
        {
            var result = new TeamMask();
            for (TeamIndex t = TeamIndex.Player; t < TeamIndex.Count; t++)
            {
                if (t != teamIndex)
                {
                    result.mask |= 1 << (int)t;
                }
            }
            return result;
        }
    }

    public class TeamComponent : MonoBehaviour
    {
        private static readonly Dictionary<TeamIndex, List<TeamComponent>> members = new Dictionary<TeamIndex, List<TeamComponent>>();

        private TeamIndex _teamIndex = TeamIndex.None;
        [System.NonSerialized]
        private bool listed;

        public CharacterBody body => GetComponent<CharacterBody>();

        public TeamIndex teamIndex
        {
            get => _teamIndex;
            set
            {
                if (listed)
                {
                    Members(_teamIndex).Remove(this);
                    Members(value).Add(this);
                }
                _teamIndex = value;
            }
        }

        public static ReadOnlyCollection<TeamComponent> GetTeamMembers(TeamIndex teamIndex) => Members(teamIndex).AsReadOnly();

        // The team of a body or of anything with a TeamFilter; None otherwise.
        internal static TeamIndex GetObjectTeam(GameObject gameObject)
        {
            if (!gameObject)
            {
                return TeamIndex.None;
            }
            TeamComponent team = gameObject.GetComponent<TeamComponent>();
            if (team)
            {
                return team.teamIndex;
            }
            TeamFilter filter = gameObject.GetComponent<TeamFilter>();
            return filter ? filter.teamIndex : TeamIndex.None;
        }

        private static List<TeamComponent> Members(TeamIndex teamIndex)
        {
            if (!members.TryGetValue(teamIndex, out List<TeamComponent> list))
            {
                members[teamIndex] = list = new List<TeamComponent>();
            }
            return list;
        }

        private void OnEnable()
        {
            listed = true;
            Members(_teamIndex).Add(this);
        }

        private void OnDisable()
        {
            listed = false;
            Members(_teamIndex).Remove(this);
        }
    }

    public class TeamFilter : MonoBehaviour
    {
        /// <summary>
        /// This is a plain property here; in the game TeamFilter is a NetworkBehaviour that syncs
        /// the team to clients.
        /// </summary>
        public TeamIndex teamIndex { get; set; } = TeamIndex.None;
    }
}

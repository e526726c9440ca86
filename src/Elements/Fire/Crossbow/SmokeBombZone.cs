/*
 * A server-side zone that cloaks its team inside the smoke and makes enemy AI drop those bodies as
 * targets. It ages each fixed tick and destroys its object after the smoke duration. Every
 * buffInterval it gives each team member within the radius a Cloak buff, then resets any enemy AI
 * target that is one of those bodies. The buff lasts longer than the interval, so the cloak stays
 * on while a body remains inside.
 */
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow
{
    public class SmokeBombZone : MonoBehaviour
    {
        public static float buffInterval = 0.25f;
        /// <summary>
        /// At 0.5 s against a 0.25 s interval, consecutive buffs overlap, and a body that leaves
        /// loses the cloak within about half a second.
        /// </summary>
        public static float buffDuration = 0.5f;

        public TeamIndex team;

        /// <summary>
        /// Rebuilt from scratch on each pulse, so it only holds the bodies inside at that pulse.
        /// </summary>
        private readonly HashSet<CharacterBody> hidden = new HashSet<CharacterBody>();
        private float age;
        private float buffTimer;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= FireCrossbowSkills.smokeBombDuration)
            {
                Destroy(gameObject);
                return;
            }

            // The timer starts at 0, so the first pulse happens on the first tick.
            buffTimer -= Time.fixedDeltaTime;
            if (buffTimer > 0f)
            {
                return;
            }
            buffTimer = buffInterval;

            float radius = FireCrossbowSkills.smokeBombRadius;
            // Squared distances avoid a square root. A radius of 10 compares against 100.
            float radiusSq = radius * radius;
            hidden.Clear();
            foreach (TeamComponent member in TeamComponent.GetTeamMembers(team))
            {
                CharacterBody body = member.body;
                // Distance is measured from the body's core to the zone's position at the feet.
                if (!body || (body.corePosition - transform.position).sqrMagnitude > radiusSq)
                {
                    continue;
                }
                body.AddTimedBuff(RoR2Content.Buffs.Cloak, buffDuration);
                hidden.Add(body);
            }

            LoseTrackOf(hidden);
        }

        private void LoseTrackOf(HashSet<CharacterBody> bodies)
        {
            // When nobody is hidden, the scan of every master is skipped.
            if (bodies.Count == 0)
            {
                return;
            }
            foreach (CharacterMaster master in CharacterMaster.readOnlyInstancesList)
            {
                // Only masters of other teams are checked, so allied AI keeps its targets.
                if (!master || master.teamIndex == team)
                {
                    continue;
                }
                foreach (RoR2.CharacterAI.BaseAI ai in master.AiComponents)
                {
                    if (ai && ai.currentEnemy != null && ai.currentEnemy.characterBody && bodies.Contains(ai.currentEnemy.characterBody))
                    {
                        // Only AI currently targeting a hidden body is reset. AI aimed at anyone
                        // else is left alone.
                        ai.currentEnemy.Reset();
                    }
                }
            }
        }
    }
}

/*
 * Runs Blazing Bola's snare, the pull it ends in, and the blast that follows. The server records
 * the impact normal once. Update runs on every instance: once the stick component reports stuck,
 * it starts a snare clock, hands the remaining time to the ghost once, and draws a tether to each
 * caught enemy. FixedUpdate runs only on the server. It waits for the stick, then for the snare
 * time, and then StartPull fixes each caught body's start and target foot positions. It moves the
 * bodies there over pullTime, snaps them into place, fires the blast and destroys the projectile.
 * Caught fills a shared list that both Tethers and StartPull read.
 */
using System.Collections.Generic;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Crossbow;
using ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword;
using RoR2;
using RoR2.Navigation;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    // Blazing Bola's binding: where the bola sticks, enemies in the blast radius are caught by
    // flame tethers -- a line from the bola to each one, reaching out over time -- for the snare
    // time, then pulled horizontally to a point just off whatever it stuck in. Grounded enemies
    // slide along the ground below the pull point; others are placed around it. The pull starts
    // off any surface it is wedged in. At the end of the pull the blast goes off once.
    public class BlazingBolaSnare : MonoBehaviour, IProjectileImpactBehavior
    {
        /// <summary>
        /// Fetched in Awake. Any of these may be absent, and each is null-checked wherever it is
        /// used.
        /// </summary>
        private ProjectileStickOnImpact stick;
        private ProjectileController controller;
        private ProjectileDamage damage;
        private TeamFilter teamFilter;
        private bool hit;
        /// <summary>
        /// Time.time at which this instance first saw the bola stuck; -1 means it hasn't stuck yet.
        /// </summary>
        private float snareStart = -1f;
        /// <summary>
        /// The ghost may not exist yet, so the handoff is retried every frame until it succeeds
        /// once.
        /// </summary>
        private bool ghostTold;
        private bool done;
        /// <summary>
        /// Stays pointing up when the impact gives no usable normal, and on clients, which never
        /// record the impact.
        /// </summary>
        private Vector3 normal = Vector3.up;
        private Vector3 pullCenter;
        /// <summary>
        /// Server-side fixed-time clocks. Each holds -1 until its stage begins: the stick for
        /// serverStart, and StartPull for pullEnd.
        /// </summary>
        private float serverStart = -1f;
        private float pullEnd = -1f;
        /// <summary>
        /// Overwritten by StartPull before FixedUpdate first divides by it.
        /// </summary>
        private float pullTime = 0.1f;
        private float nextSearch;

        private readonly List<Pulled> pulling = new List<Pulled>();
        private readonly List<CharacterBody> caught = new List<CharacterBody>();
        private readonly List<LineRenderer> tethers = new List<LineRenderer>();
        /// <summary>
        /// start is the body's foot position when the pull began. foot is the foot position the
        /// pull ends at.
        /// </summary>
        private struct Pulled { public CharacterBody body; public Vector3 start, foot; }

        private void Awake()
        {
            stick = GetComponent<ProjectileStickOnImpact>();
            controller = GetComponent<ProjectileController>();
            damage = GetComponent<ProjectileDamage>();
            teamFilter = GetComponent<TeamFilter>();
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
        {
            // Only the first impact counts, and only on the server.
            if (hit || !NetworkServer.active) return;
            hit = true;
            // Normals shorter than 0.1 are ignored and the stored normal is kept.
            if (impactInfo.estimatedImpactNormal.sqrMagnitude > 0.01f) normal = impactInfo.estimatedImpactNormal.normalized;
            if (FireCrossbowSkills.FireImpactEffect)
                EffectManager.SimpleImpactEffect(FireCrossbowSkills.FireImpactEffect, impactInfo.estimatedPointOfImpact, normal, true);
        }

        /// <summary>
        /// Returns the shared caught list, so each call overwrites the previous result. Bodies
        /// qualify if they are on an enemy team, counted once per entity, alive, and not champions
        /// unless blazingBolaPullsBosses is set.
        /// </summary>
        private List<CharacterBody> Caught()
        {
            caught.Clear();
            TeamIndex self = teamFilter ? teamFilter.teamIndex : TeamIndex.None;
            SphereSearch search = new SphereSearch();
            search.origin = transform.position;
            search.radius = FireCrossbowSkills.blazingBolaRadius;
            search.mask = LayerIndex.entityPrecise.mask;
            // Collide lets trigger-collider hurtboxes count as candidates.
            search.queryTriggerInteraction = QueryTriggerInteraction.Collide;
            foreach (HurtBox hurtBox in search.RefreshCandidates().FilterCandidatesByHurtBoxTeam(TeamMask.GetEnemyTeams(self)).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes())
            {
                HealthComponent health = hurtBox.healthComponent;
                CharacterBody body = health ? health.body : null;
                if (!body || !health.alive) continue;
                if (body.isChampion && !FireCrossbowSkills.blazingBolaPullsBosses) continue;
                caught.Add(body);
            }
            return caught;
        }

        private void Update()
        {
            if (snareStart < 0f && stick && stick.stuck) snareStart = Time.time;
            if (snareStart < 0f) return;
            if (!ghostTold)
            {
                BlazingBolaGhost ghost = controller && controller.ghost ? controller.ghost.GetComponent<BlazingBolaGhost>() : null;
                // The ghost gets the time left in the snare, not the full time. For example, with
                // a 2 s snare and a ghost that appears 0.3 s after the stick, it is told 1.7 s.
                if (ghost) { ghostTold = true; ghost.Snare(FireCrossbowSkills.blazingBolaRadius, FireCrossbowSkills.blazingBolaSnareTime - (Time.time - snareStart)); }
            }
            Tethers();
        }

        private void Tethers()
        {
            float t = Time.time - snareStart;
            // The area is rescanned every 0.1 s, but only during the snare. After that, caught
            // keeps its last contents, so the tethers stay on the final set of bodies.
            if (t < FireCrossbowSkills.blazingBolaSnareTime && Time.time >= nextSearch) { nextSearch = Time.time + 0.1f; Caught(); }
            Material tetherMat = BlazingBolaGhost.TetherMaterial;
            if (!tetherMat) return;
            // Tethers extend over blazingBolaTetherReach seconds. For example, with a reach time
            // of 0.5 s, at t = 0.25 each line spans half the way to its target. The Max guards
            // against dividing by zero.
            float reach = Mathf.Clamp01(t / Mathf.Max(0.01f, FireCrossbowSkills.blazingBolaTetherReach));
            Vector3 from = controller && controller.ghost ? controller.ghost.transform.position : transform.position;
            int used = 0;
            foreach (CharacterBody body in caught)
            {
                if (!body) continue;
                // The pool of LineRenderers grows to the largest number ever caught and never
                // shrinks; unused lines are disabled below. Because they are parented to the bola,
                // they go when it is destroyed.
                if (used == tethers.Count)
                {
                    LineRenderer created = new GameObject("BolaTether").AddComponent<LineRenderer>();
                    created.transform.SetParent(transform, false);
                    created.useWorldSpace = true;
                    created.positionCount = 2;
                    created.sharedMaterial = tetherMat;
                    created.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    created.alignment = LineAlignment.View;
                    tethers.Add(created);
                }
                LineRenderer line = tethers[used++];
                line.enabled = true;
                // The width pulses by ±25% at 40 radians per second, which is about 6.4 Hz.
                line.widthMultiplier = FireCrossbowSkills.blazingBolaTetherWidth * (1f + 0.25f * Mathf.Sin(Time.time * 40f));
                line.SetPosition(0, from);
                line.SetPosition(1, Vector3.Lerp(from, body.corePosition, reach));
            }
            for (int i = used; i < tethers.Count; i++) tethers[i].enabled = false;
        }

        private void FixedUpdate()
        {
            if (!NetworkServer.active || done) return;
            if (serverStart < 0f)
            {
                // This clock is kept apart from Update's snareStart because it uses fixedTime.
                // Both start when the stick reports stuck.
                if (stick && stick.stuck) serverStart = Time.fixedTime;
                return;
            }
            if (pullEnd < 0f)
            {
                if (Time.fixedTime - serverStart >= FireCrossbowSkills.blazingBolaSnareTime) StartPull();
                return;
            }
            // Example: with pullTime 0.3 and pullEnd 10.3, at a fixedTime of 10.15 progress is 1 −
            // 0.15/0.3 = 0.5.
            float progress = Mathf.Clamp01(1f - (pullEnd - Time.fixedTime) / pullTime);
            if (progress < 1f)
            {
                // Between steps bodies are moved directly along the straight line; only the final
                // placement teleports.
                foreach (Pulled p in pulling) Place(p.body, Vector3.Lerp(p.start, p.foot, progress), false);
                return;
            }
            // done is set before the final placement so this method never reaches Place or Blast
            // again.
            done = true;
            foreach (Pulled p in pulling) Place(p.body, p.foot, true);
            Blast();
        }

        private void StartPull()
        {
            Vector3 origin = transform.position;
            pullCenter = origin;
            // When stuck in a character, the bola's own position is the pull center.
            bool onEnemy = stick && stick.stuckBody;
            if (!onEnemy)
            {
                float stand = FireCrossbowSkills.blazingBolaPullOffSurface;
                // The center stands off the surface along the impact normal, but stops 0.5 m short
                // of any world geometry in that direction. For example, with an off-surface
                // distance of 2 m and a hit at 1.2 m, it stands off 0.7 m.
                if (Physics.Raycast(origin, normal, out RaycastHit off, stand + 0.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    stand = Mathf.Max(0f, off.distance - 0.5f);
                pullCenter = origin + normal * stand;
            }
            // The ground search starts 0.2 m above the center so a center lying on the ground
            // still finds it.
            bool ground = Physics.Raycast(pullCenter + Vector3.up * 0.2f, Vector3.down, out RaycastHit down, FireCrossbowSkills.blazingBolaPullGroundDrop, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            Vector3 feetY = ground ? down.point : pullCenter;

            pulling.Clear();
            foreach (CharacterBody body in Caught())
            {
                Vector3 away = body.corePosition - pullCenter; away.y = 0f;
                // away is the horizontal direction from the center to the body. A random heading
                // is used when the body is within 0.1 m horizontally.
                away = away.sqrMagnitude > 0.01f ? away.normalized : Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f) * Vector3.forward;
                // The target distance from the center is the body radius, at least 0.5 m. It is
                // cut to 0.5 m short of any wall, which is cast from just above the ground for
                // walkers and from the center for others.
                float reach = Mathf.Max(0.5f, body.radius);
                bool walksTheGround = body.characterMotor && !body.characterMotor.isFlying;
                if (Physics.Raycast(walksTheGround && ground ? feetY + Vector3.up * 0.5f : pullCenter, away, out RaycastHit wall, reach + 0.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                    reach = Mathf.Max(0f, wall.distance - 0.5f);
                Vector3 foot;
                if (walksTheGround && ground)
                {
                    foot = feetY + away * reach;
                    // The target is snapped to ground found between 1 m above and 1.5 m below it.
                    // If none is there, the body lands on the ground straight under the center.
                    if (Physics.Raycast(foot + Vector3.up * 1f, Vector3.down, out RaycastHit under, 2.5f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
                        foot = under.point;
                    else
                        foot = feetY;
                }
                else
                    foot = pullCenter + away * reach - (body.corePosition - body.footPosition);
                // Non-walkers, and walkers when no ground was found, keep their current
                // core-to-foot offset, so their core lands at the target point.
                pulling.Add(new Pulled { body = body, foot = foot, start = body.footPosition });
            }
            // The pull lasts at least one fixed step, which keeps pullTime above zero for the
            // progress division.
            pullTime = Mathf.Max(Time.fixedDeltaTime, FireCrossbowSkills.blazingBolaPullTime);
            pullEnd = Time.fixedTime + pullTime;
            Log.Info($"Blazing Bola: pulling {pulling.Count} enemies over {pullTime} s, " +
                (onEnemy ? "stuck in an enemy" : "stuck in the map") +
                (ground ? $", ground {(pullCenter.y - feetY.y):0.0} m under it" : ", no ground under it"));
        }

        /// <summary>
        /// Moves a body so its foot is at foot and clears its velocity. When last is true, the
        /// teleport alone sets the position and the lines after it only stop motion. The offset
        /// uses the body's current foot position relative to its transform.
        /// </summary>
        private static void Place(CharacterBody body, Vector3 foot, bool last)
        {
            if (!body) return;
            if (last)
                TeleportHelper.TeleportBody(body, foot);
            Vector3 position = foot - (body.footPosition - body.transform.position);
            if (body.characterMotor)
            {
                if (!last) body.characterMotor.Motor.SetPosition(position, true);
                // Velocity is zeroed on every step so the body does not drift or fall on its own
                // between steps.
                body.characterMotor.velocity = Vector3.zero;
                body.characterMotor.disableAirControlUntilCollision = false;
                return;
            }
            if (!last) body.transform.position = position;
            // Bodies without a character motor but with a rigidbody motor also get their rigidbody
            // moved and stopped.
            if (body.TryGetComponent(out RigidbodyMotor motor) && motor.rigid)
            {
                if (!last) motor.rigid.position = position;
                motor.rigid.velocity = Vector3.zero;
            }
        }

        private void Blast()
        {
            float radius = FireCrossbowSkills.blazingBolaRadius;
            // Without a ProjectileDamage component, only the effect plays. The blast deals flat
            // damage across the same radius used to catch bodies, centred where they were
            // gathered, with no falloff and no force.
            if (damage)
            {
                new BlastAttack
                {
                    attacker = controller ? controller.owner : null,
                    inflictor = gameObject,
                    teamIndex = teamFilter ? teamFilter.teamIndex : TeamIndex.None,
                    baseDamage = damage.damage,
                    crit = damage.crit,
                    damageType = damage.damageType,
                    damageColorIndex = damage.damageColorIndex,
                    procCoefficient = controller ? controller.procCoefficient : 1f,
                    position = pullCenter,
                    radius = radius,
                    falloffModel = BlastAttack.FalloffModel.None,
                    baseForce = 0f
                }.Fire();
            }
            if (FireSwordSkills.explosionEffect)
                EffectManager.SpawnEffect(FireSwordSkills.explosionEffect, new EffectData { origin = pullCenter, scale = radius }, true);
            // Destroying the projectile also removes its child tether lines.
            Destroy(gameObject);
        }
    }
}

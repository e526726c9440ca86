using R2API;
using RoR2;
using UnityEngine;
using EntityStates;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword
{
    // Utility "Ignited Inscription": a vertical leap, a short hover and a ground slam. An
    // inscription decal is laid under the body at the apex and again on landing, where a
    // blast deals area damage.
    public class IgnitedInscription : BaseSkillState
    {
        // Safety cap on the rise, in case the body never stops climbing.
        public static float maxRiseDuration = 2f;

        // Safety cap on the slam: if the ground is never reached the slam still ends.
        public static float maxSlamDuration = 2f;

        // Pause between landing and exit.
        public static float recoveryDuration = 0.2f;

        private const string layer = "FullBody, Override";

        private enum Phase { Rising, Hovering, Slamming, Landed }
        private Phase phase;
        private float phaseStart;
        private float riseTime;
        private bool ownAnimations;
        private bool landPlayed;
        private bool inscribed;

        public override void OnEnter()
        {
            base.OnEnter();
            // No fall damage from the slam.
            characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;

            // Time to apex: riseVelocity / gravity.
            float riseVelocity = characterBody.jumpPower * Mathf.Sqrt(FireSwordSkills.ignitedInscriptionJumps);
            // Clamped to at least 1 so zero or upward gravity cannot divide by zero or give a
            // negative rise time. Example: jumpPower 15 and 4 jumps give 15 * 2 = 30 rise speed;
            // with gravity 30 that is 1 s to the apex.
            float gravity = Mathf.Max(1f, -Physics.gravity.y);
            riseTime = riseVelocity / gravity;

            // Own animator states when the rig has them, the generic roll otherwise.
            Animator modelAnimator = GetModelAnimator();
            int layerIndex = modelAnimator ? modelAnimator.GetLayerIndex(layer) : -1;
            // The short-circuit keeps HasState from being called with no animator or an invalid
            // layer index.
            ownAnimations = layerIndex >= 0 && modelAnimator.HasState(layerIndex, Animator.StringToHash("InscriptionJump"));

            if (ownAnimations)
            {
                // Plays over the whole rise.
                PlayAnimation(layer, "InscriptionJump", "InscriptionJump.playbackRate", riseTime, 0f);
                PlayCrossfade("Gesture, Override", "BufferEmpty", 0.05f);
            }
            else
            {
                PlayAnimation(layer, "Roll", "Roll.playbackRate", riseTime, 0f);
            }

            if (isAuthority && characterMotor)
            {
                // Leave the ground first so the motor doesn't snap the body back down.
                characterMotor.Motor.ForceUnground(0.1f);
                characterMotor.velocity = Vector3.up * riseVelocity;
            }
        }

        private void Enter(Phase next)
        {
            phase = next;
            phaseStart = fixedAge;

            if (next == Phase.Hovering && ownAnimations)
            {
                // Glide pose held for the hover window.
                PlayAnimation(layer, "InscriptionFall", "InscriptionFall.playbackRate",
                    FireSwordSkills.ignitedInscriptionHover + 0.07f, 0f);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            // Only the timed switch to Hovering happens here, so Slam, Inscribe and the blast run
            // on the authority alone. Other clients stay in Hovering until the state exits.
            if (!isAuthority || !characterMotor)
            {
                // Without a local motor only the hover animation cue is advanced.
                if (phase == Phase.Rising && fixedAge >= riseTime)
                {
                    Enter(Phase.Hovering);
                }
                return;
            }

            switch (phase)
            {
                case Phase.Rising:
                    // fixedAge counts from state entry, which is also where Rising begins, so no
                    // phaseStart offset is needed.
                    if (characterMotor.velocity.y <= 0f || fixedAge >= maxRiseDuration)
                    {
                        Enter(Phase.Hovering);
                        Inscribe(false);
                    }
                    break;

                case Phase.Hovering:
                    // Zeroed every tick, which cancels gravity and holds the body in place for the
                    // hover.
                    characterMotor.velocity = Vector3.zero;
                    if (fixedAge - phaseStart >= FireSwordSkills.ignitedInscriptionHover)
                    {
                        Enter(Phase.Slamming);
                    }
                    break;

                case Phase.Slamming:
                    // Set every tick so gravity or other forces cannot change the slam speed.
                    characterMotor.velocity = Vector3.down * FireSwordSkills.ignitedInscriptionSlamSpeed;
                    // On timeout the slam still resolves where the body is, even in mid-air.
                    if (characterMotor.isGrounded || fixedAge - phaseStart >= maxSlamDuration)
                    {
                        characterMotor.velocity = Vector3.zero;
                        Enter(Phase.Landed);
                        Slam();
                    }
                    break;

                case Phase.Landed:
                    if (fixedAge - phaseStart >= recoveryDuration)
                    {
                        outer.SetNextStateToMain();
                    }
                    break;
            }
        }

        // Lay the inscription effect on the ground below the body, yawed to its facing and
        // aligned to the surface normal. genericFloat flags the landing placement.
        private void Inscribe(bool landing)
        {
            if (!FireSwordSkills.inscriptionEffect)
            {
                return;
            }

            // Aborts with no ground in range.
            const float lift = 0.5f;
            const float maxDistance = 1000f;

            // The ray starts 0.5 above the feet so it still hits ground the body is standing on.
            if (!Physics.Raycast(characterBody.footPosition + Vector3.up * lift, Vector3.down, out RaycastHit ground,
                                 maxDistance, LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                return;
            }

            // Facing projected onto the surface so the rotation is tangent to the ground.
            Vector3 facing = characterDirection ? characterDirection.forward : transform.forward;
            facing = Vector3.ProjectOnPlane(facing, ground.normal);

            // A facing nearly parallel to the normal projects to almost nothing, since 1e-4
            // squared is a length of 0.01. LookRotation would then be degenerate, so the fallback
            // only tilts up onto the normal.
            Quaternion rotation = facing.sqrMagnitude > 1e-4f
                ? Quaternion.LookRotation(facing.normalized, ground.normal)
                : Quaternion.FromToRotation(Vector3.up, ground.normal);

            EffectManager.SpawnEffect(FireSwordSkills.inscriptionEffect, new EffectData
            {
                origin = ground.point,
                rotation = rotation,
                scale = FireSwordSkills.ignitedInscriptionRadius,
                genericFloat = landing ? 1f : 0f
            }, true);
            inscribed = true;
        }

        // Play the landing animation once, from the slam or from OnExit when the move ends early.
        private void PlayLand()
        {
            // Slam and OnExit both call this, and the guard keeps the clip to one play.
            if (landPlayed)
            {
                return;
            }
            landPlayed = true;

            if (ownAnimations)
            {
                PlayAnimation(layer, "InscriptionLand", "InscriptionLand.playbackRate", 0.63f, 0f);
            }
            else
            {
                // No own landing clip: the sword slash stands in.
                PlayCrossfade("Gesture, Override", "Slash1", "Slash.playbackRate", 0.4f, 0.05f);
            }
        }

        // Landing: animation, inscription, sounds, burst effect and the area blast.
        private void Slam()
        {
            PlayLand();
            Inscribe(true);

            foreach (NetworkSoundEventDef soundDef in FireSwordSkills.ignitedInscriptionSlamSoundEvents)
            {
                EffectManager.SimpleSoundEffect(soundDef.index, characterBody.footPosition, true);
            }
            EffectManager.SpawnEffect(FireSwordSkills.explosionEffect, new EffectData
            {
                origin = characterBody.footPosition,
                scale = FireSwordSkills.ignitedInscriptionRadius * FireSwordSkills.ignitedInscriptionBurstScale
            }, true);

            new BlastAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                position = characterBody.footPosition,
                radius = FireSwordSkills.ignitedInscriptionRadius,
                baseDamage = FireSwordSkills.ignitedInscriptionDamage * damageStat,
                procCoefficient = 1f,
                crit = RollCrit(),
                damageType = DamageTypeCombo.GenericSecondary,
                falloffModel = BlastAttack.FalloffModel.None,
                baseForce = 800f,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
            }.Fire();
        }

        public override void OnExit()
        {
            PlayLand();
            // Cleared on every exit path, including interruption, so the immunity never outlasts
            // the move.
            characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            base.OnExit();
        }

        /// <summary>
        /// Only states of at least PrioritySkill can cut the leap short, and OnExit still runs when
        /// they do.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.PrioritySkill;
    }
}

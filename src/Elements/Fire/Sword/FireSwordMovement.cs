/*
 * Melee movement attacks and a channel state for a sword weapon. FireSwordMovementAttack runs the
 * dash: the authority picks a direction on entry, then each fixed tick sets velocity from a speed
 * interpolated across Duration and fires one overlap attack over the SwordGroup hitbox. The dash
 * ends at Duration or when primary is pressed. Subclasses override timing, damage and the exit
 * flags that decide between stopping dead, carrying momentum and sailing, and they add their own
 * trail visuals. SolarFlare raises several shared counters on enter (hurtbox deactivation,
 * anti-gravity, flight) and lowers them on exit, so those two steps must stay paired.
 */
using ElementalistMod.Survivors.Elementalist.Components;
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire.Sword
{
    public abstract class FireSwordMovementAttack : BaseSkillState
    {
        /// <summary>
        /// chosen only on the authority and serialized to other copies; stays zero if inputBank or
        /// characterDirection is missing, which makes the dash velocity zero.
        /// </summary>
        protected Vector3 dashDirection;
        /// <summary>
        /// built once per dash on every instance and fired every tick by the authority.
        /// </summary>
        private OverlapAttack attack;

        /// <summary>
        /// set when primary cancels the dash; read by OnExit here and in EmberTrail.
        /// </summary>
        protected bool canceledByPrimary;

        /// <summary>
        /// in seconds and not scaled by attack speed; it also times the animation and the speed
        /// interpolation.
        /// </summary>
        protected abstract float Duration { get; }
        protected abstract float InitialSpeedCoefficient { get; }
        protected abstract float FinalSpeedCoefficient { get; }
        protected abstract float DamageCoefficient { get; }
        protected abstract float ProcCoefficient { get; }

        public override void OnEnter()
        {
            base.OnEnter();
            if (isAuthority && inputBank && characterDirection)
            {
                dashDirection = GetDashDirection();
                // only upward dashes are ungrounded; flat or downward dashes keep ground contact.
                if (characterMotor && dashDirection.y > 0f)
                {
                    // dashing upward: unground so we don't get snapped down mid-dash
                    characterMotor.Motor.ForceUnground();
                }
            }

            PlayDashAnimation();
            Util.PlaySound("HenryRoll", gameObject);

            // damage and crit are fixed at entry, so one crit roll covers the whole dash and a
            // damage buff gained mid-dash does not apply.
            attack = new OverlapAttack
            {
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = GetTeam(),
                damage = DamageCoefficient * damageStat,
                procCoefficient = ProcCoefficient,
                damageType = DamageTypeCombo.GenericUtility,
                hitEffectPrefab = ElementalistAssets.swordHitImpactEffect,
                pushAwayForce = 500f,
                hitBoxGroup = FindHitBoxGroup("SwordGroup"),
                isCrit = RollCrit(),
                impactSound = ElementalistAssets.swordHitSoundEvent.index,
            };
        }

        /// <summary>
        /// the roll animation is stretched to exactly Duration.
        /// </summary>
        protected virtual void PlayDashAnimation()
        {
            PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", Duration);
        }

        /// <summary>
        /// read only by OnExit: stop on primary cancel, sail afterwards, carry momentum.
        /// </summary>
        protected virtual bool StopOnPrimaryCancel => false;
        protected virtual bool Sails => true;
        protected virtual bool CarriesMomentum => true;

        // bakes the look's pitch into the movement heading
        protected virtual bool FollowsMovement => false;

        /// <summary>
        /// requires inputBank; OnEnter only calls it after checking that.
        /// </summary>
        private Vector3 GetDashDirection()
        {
            if (FollowsMovement)
            {
                // projects the look pitch onto the movement heading. Looking 30 degrees up while
                // moving toward the look gives towardness 1 and a 30 degree climb along the
                // movement. Strafing gives a dot of 0 and a flat dash, and moving backward clamps
                // to 0 as well.
                Vector3 aim = inputBank.aimDirection.normalized; // look direction
                Vector3 move = inputBank.moveVector;
                move.y = 0f;
                // treats near-zero input as no movement keys, avoiding a normalize on a tiny
                // vector.
                if (move.sqrMagnitude < 0.0001f)
                {
                    return aim; // no movement keys: fall back to the look direction
                }
                move.Normalize();

                // look pitch (up +), scaled by how closely the movement follows the look
                Vector3 flatAim = new Vector3(aim.x, 0f, aim.z);
                // guards a look straight up or down, where the flat aim has no usable heading.
                float towardness = flatAim.sqrMagnitude > 1e-6f ? Mathf.Clamp01(Vector3.Dot(move, flatAim.normalized)) : 0f;
                float theta = Mathf.Asin(Mathf.Clamp(aim.y, -1f, 1f)) * towardness;
                return (move * Mathf.Cos(theta) + Vector3.up * Mathf.Sin(theta)).normalized;
            }

            Vector3 aimDir = inputBank.aimDirection;
            Vector3 moveDir = inputBank.moveVector;
            if (moveDir == Vector3.zero)
            {
                // with no movement input the dash follows the full look direction, pitch included.
                return aimDir.normalized; // dash the direction we're facing
            }

            Vector3 flatAimDir = new Vector3(aimDir.x, 0f, aimDir.z).normalized;
            // movement within roughly 45 degrees of the look (dot above 0.7) uses the aim,
            // including its pitch; any wider angle dashes along the raw movement vector.
            return Vector3.Dot(moveDir.normalized, flatAimDir) > 0.7f ? aimDir.normalized : moveDir.normalized;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                // Lerp clamps its fraction, so speed holds at the final value past Duration. For
                // EmberTrail (5 to 3 over 0.8s), 0.4s in gives 4 times moveSpeedStat.
                float speed = moveSpeedStat * Mathf.Lerp(InitialSpeedCoefficient, FinalSpeedCoefficient, fixedAge / Duration);

                if (characterDirection)
                {
                    // faces the horizontal heading only, so the body stays upright on climbing
                    // dashes.
                    characterDirection.forward = new Vector3(dashDirection.x, 0f, dashDirection.z);
                }
                if (characterMotor)
                {
                    characterMotor.velocity = dashDirection * speed;
                }

                // fired before the end check so the final tick still hits.
                attack.Fire();

                if (fixedAge >= Duration)
                {
                    outer.SetNextStateToMain();
                    // returns so the primary check cannot also run on the ending tick.
                    return;
                }

                // justPressed needs a fresh press; holding primary from before the dash does not
                // cancel it.
                if (inputBank && inputBank.skill1.justPressed)
                {
                    canceledByPrimary = true;
                    outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            // only skip the cashout if this attack is one that's supposed to respect the stop-on-primary setting
            if (isAuthority && characterMotor && canceledByPrimary && StopOnPrimaryCancel)
            {
                // canceled into a primary: stop dead
                characterMotor.velocity = Vector3.zero;
                // restores air control along with the stop, so the player can steer after the
                // cancel.
                characterMotor.disableAirControlUntilCollision = false;
            }
            else if (isAuthority && characterMotor)
            {
                if (CarriesMomentum)
                {
                    // hands the dash velocity at exit to MomentumCarry for its default duration.
                    MomentumCarry.Begin(characterBody, characterMotor.velocity, MomentumCarry.defaultDuration);
                }
                if (Sails)
                {
                    ElementalistPhysics.Sail(characterMotor);
                }
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            // the other copies read this back in OnDeserialize, in the same order.
            writer.Write(dashDirection);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            dashDirection = reader.ReadVector3();
        }
    }

    // swing: dash leaving a fire trail on the ground
    public class EmberTrail : FireSwordMovementAttack
    {
        private GameObject trailObject;
        private DamageTrail trail;

        // push the dive ~4% past the dash's own length
        private const float DiveOverDash = 1.04f;

        /// <summary>
        /// 0.8s dash slowing from 5 to 3 times move speed.
        /// </summary>
        protected override float Duration => 0.8f;
        protected override float InitialSpeedCoefficient => 5f;
        protected override float FinalSpeedCoefficient => 3f;
        protected override float DamageCoefficient => FireSwordSkills.emberTrailDamage;
        protected override float ProcCoefficient => 1f;

        /// <summary>
        /// a primary cancel stops this dash dead instead of carrying momentum or sailing.
        /// </summary>
        protected override bool StopOnPrimaryCancel => true;

        protected override void PlayDashAnimation()
        {
            // play the ember trail dive if the model has it, otherwise the roll
            Animator animator = GetModelAnimator();
            // -1 when there is no animator or no such layer, so HasState is never asked about a
            // missing layer.
            int layerIndex = animator ? animator.GetLayerIndex("FullBody, Override") : -1;
            if (layerIndex >= 0 && animator.HasState(layerIndex, Animator.StringToHash("EmberTrailDive")))
            {
                // 0.8s times 1.04 plays the dive over 0.832s, so it runs slightly past the dash's
                // own length.
                PlayAnimation("FullBody, Override", "EmberTrailDive", "EmberTrailDive.playbackRate", Duration * DiveOverDash);
            }
            else
            {
                base.PlayDashAnimation();
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // parented to the character so the trail follows the dash from the feet; damage per
            // second uses damageStat at entry.
            trailObject = Object.Instantiate(LegacyResourcesAPI.Load<GameObject>("Prefabs/FireTrail"), characterBody.footPosition, Quaternion.identity, transform);
            trail = trailObject.GetComponent<DamageTrail>();
            trail.damagePerSecond = FireSwordSkills.emberTrailGroundDamagePerSecond * damageStat;
            trail.pointLifetime = FireSwordSkills.emberTrailGroundDuration;
            trail.radius = FireSwordSkills.emberTrailGroundRadius;
            trail.owner = gameObject;
        }

        public override void OnExit()
        {
            // points already laid keep burning for their lifetime; the extra 0.5s gives the last
            // ones time to expire before destruction.
            if (trailObject)
            {
                // detach, stop adding points, and destroy once the trail has burned out
                trailObject.transform.SetParent(null, true);
                trail.active = false;
                Object.Destroy(trailObject, FireSwordSkills.emberTrailGroundDuration + 0.5f);
            }

            // canceled by primary: drop the dive animation
            if (canceledByPrimary)
            {
                // the cancel crossfades the dive out quickly so the primary animation is not
                // covered.
                PlayCrossfade("FullBody, Override", "BufferEmpty", 0.1f);
            }

            // base runs last, so the stop-dead or momentum handling happens after the trail is
            // released.
            base.OnExit();
        }
    }

    // thrust: fast combusting dash along the movement, trailing a fire streak
    public class CombustingDash : FireSwordMovementAttack
    {
        /// <summary>
        /// stays null when no fire material exists; OnExit checks it.
        /// </summary>
        private GameObject streak;

        /// <summary>
        /// 0.2s at a constant 8 times move speed.
        /// </summary>
        protected override float Duration => 0.2f;
        protected override float InitialSpeedCoefficient => 8f;
        protected override float FinalSpeedCoefficient => 8f;
        protected override bool CarriesMomentum => false; // speed already comes from the dash, no extra carry
        protected override bool FollowsMovement => true;
        protected override float DamageCoefficient => FireSwordSkills.combustingDashDamage;
        protected override float ProcCoefficient => FireSwordSkills.combustingDashProc;
        protected override bool Sails => false;

        public override void OnEnter()
        {
            base.OnEnter();

            // glow overlay on the model for the dash plus a short linger
            Transform model = GetModelTransform();
            // the overlay needs both a CharacterModel on the model and a glow material; without
            // either, the dash just has no glow.
            CharacterModel characterModel = model ? model.GetComponent<CharacterModel>() : null;
            Material glowMaterial = ElementalistModel.ElementGlowMaterial;
            if (characterModel && glowMaterial)
            {
                TemporaryOverlayInstance overlay = TemporaryOverlayManager.AddOverlay(model.gameObject);
                // outlasts the dash by the linger time; alpha stays at 1 for its whole life.
                overlay.duration = Duration + FireSwordSkills.combustingDashGlowLinger;
                overlay.animateShaderAlpha = true;
                overlay.alphaCurve = AnimationCurve.Constant(0f, 1f, 1f);
                overlay.destroyComponentOnEnd = true;
                overlay.originalMaterial = glowMaterial;
                overlay.AddToCharacterModel(characterModel);
            }

            if (!ElementalistModel.FireMaterial)
            {
                // skips only the streak; the dash and the glow still happen.
                return;
            }

            // the core transform keeps the streak at body height; the root is the fallback.
            Transform anchor = characterBody.coreTransform ? characterBody.coreTransform : transform;
            streak = new GameObject("ElementalistCombustingDashStreak");
            streak.transform.SetParent(anchor, false);

            // colors are indexed by the current element's enum value.
            Color elementColor = ElementalistModel.elementGlowColors[(int)ElementalistModel.CurrentElement];
            // three stacked trails at widths 1, 0.6 and 0.25; each narrower one is lighter, giving
            // a brighter core.
            AddStreak(ElementalistModel.FireMaterial, 1f, elementColor, elementColor);
            AddStreak(ElementalistModel.FireMaterial, 0.6f, Color.Lerp(elementColor, Color.white, 0.3f), elementColor);
            AddStreak(ElementalistModel.FireMaterial, 0.25f, Color.Lerp(elementColor, Color.white, 0.75f), Color.Lerp(elementColor, Color.white, 0.4f));
        }

        /// <summary>
        /// each trail is a child of streak, so detaching streak on exit takes all three with it.
        /// </summary>
        private void AddStreak(Material fire, float width, Color near, Color far)
        {
            GameObject child = new GameObject("Streak");
            child.transform.SetParent(streak.transform, false);

            TrailRenderer trailRenderer = child.AddComponent<TrailRenderer>();
            trailRenderer.sharedMaterial = fire;
            trailRenderer.textureMode = LineTextureMode.Stretch;
            // fully opaque for the first 65 percent of the trail, then fading to clear at the
            // tail.
            trailRenderer.colorGradient = new Gradient
            {
                colorKeys = new[] { new GradientColorKey(near, 0f), new GradientColorKey(far, 1f) },
                alphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 0.65f), new GradientAlphaKey(0f, 1f) }
            };
            trailRenderer.time = FireSwordSkills.combustingDashTrailTime;
            trailRenderer.widthMultiplier = FireSwordSkills.combustingDashTrailWidth * width;
            // width stays high along most of the trail and tapers to a point at the end.
            trailRenderer.widthCurve = new AnimationCurve(
                new Keyframe(0f, 1f),
                new Keyframe(0.7f, 0.8f),
                new Keyframe(1f, 0f));
            trailRenderer.minVertexDistance = 0.1f;
            trailRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trailRenderer.alignment = LineAlignment.View;
        }

        public override void OnExit()
        {
            // for example, an exit coefficient of 1.5 at move speed 7 caps speed at 10.5. Base
            // OnExit adds nothing here, since this dash neither sails nor carries momentum.
            if (isAuthority && characterMotor)
            {
                // cap leftover speed so the exit doesn't fling the character forward
                characterMotor.velocity = Vector3.ClampMagnitude(
                    characterMotor.velocity,
                    FireSwordSkills.combustingDashExitSpeed * moveSpeedStat);
            }

            if (streak)
            {
                // stops emitting so the segments already drawn fade out, then destroys streak once
                // trail time has passed.
                streak.transform.SetParent(null, true);
                foreach (TrailRenderer trailRenderer in streak.GetComponentsInChildren<TrailRenderer>())
                {
                    trailRenderer.emitting = false;
                }
                Object.Destroy(streak, FireSwordSkills.combustingDashTrailTime + 0.1f);
            }

            base.OnExit();
        }
    }

    // sun charge: channel in orb form, leaving a fiery aura behind when it ends
    public class SolarFlare : EntityStates.GenericCharacterMain
    {
        // aura particle size
        public static float fireParticleSize = 8f;

        /// <summary>
        /// kept so the same group is decremented on exit.
        /// </summary>
        private HurtBoxGroup hurtBoxGroup;
        private ICharacterGravityParameterProvider gravityProvider;
        private ICharacterFlightParameterProvider flightProvider;
        private SolarFlareOrb orbForm;

        // only take the fall immunity back off if this state added it
        private bool addedFallImmunity;

        public override void OnEnter()
        {
            base.OnEnter();

            // ignore fall damage while channeling
            if ((characterBody.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) == 0)
            {
                // the flag is added only if absent, so an immunity from elsewhere is not removed
                // on exit.
                characterBody.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
                addedFallImmunity = true;
            }

            // begins the orb visual; OnExit ends it.
            orbForm = SolarFlareOrb.Begin(characterBody, GetModelTransform());

            if (isAuthority)
            {
                characterBody.isSprinting = true; // sprint for the whole channel
            }

            // untargetable while channeling
            hurtBoxGroup = characterBody.hurtBoxGroup;
            if (hurtBoxGroup)
            {
                // a counter rather than a flag, so other deactivators stack with this one; OnExit
                // must decrement it.
                hurtBoxGroup.hurtBoxesDeactivatorCounter++;
            }

            // float while channeling
            gravityProvider = gameObject.GetComponent<ICharacterGravityParameterProvider>();
            if (gravityProvider != null)
            {
                // the parameters are read, changed and written back as a whole; changing the read
                // copy alone would not apply.
                CharacterGravityParameters gravityParams = gravityProvider.gravityParameters;
                gravityParams.channeledAntiGravityGranterCount++;
                gravityProvider.gravityParameters = gravityParams;
            }

            flightProvider = gameObject.GetComponent<ICharacterFlightParameterProvider>();
            if (flightProvider != null)
            {
                CharacterFlightParameters flightParams = flightProvider.flightParameters;
                flightParams.channeledFlightGranterCount++;
                flightProvider.flightParameters = flightParams;
            }

            // reset the weapon state machines
            EntityStateMachine[] machines = gameObject.GetComponents<EntityStateMachine>();
            // returns both weapon machines to main so any attack in progress ends when the channel
            // starts.
            foreach (EntityStateMachine machine in machines)
            {
                if (machine.customName == "Weapon" || machine.customName == "Weapon2")
                {
                    machine.SetNextStateToMain();
                }
            }

            // buffs are applied on the server
            if (NetworkServer.active)
            {
                // cleanse then the channel buff, both server-only since buffs are server-owned.
                Util.CleanseBody(characterBody, true, false, false, true, true, false);
                characterBody.AddTimedBuff(FireSwordSkills.solarFlareBuff, FireSwordSkills.solarFlareDuration);
            }
        }

        /// <summary>
        /// blocks every skill slot for the whole channel.
        /// </summary>
        public override bool CanExecuteSkill(GenericSkill skillSlot)
        {
            // no skills while channeling
            return false;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (isAuthority)
            {
                // set again every tick in case anything clears the sprint flag mid-channel.
                characterBody.isSprinting = true; // keep running speed for the whole channel
            }

            // ends at the same duration as the buff applied on entry.
            if (isAuthority && fixedAge >= FireSwordSkills.solarFlareDuration)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            if (orbForm)
            {
                orbForm.End();
            }

            // the aura starts on every instance however the state ended.
            SolarFlareAura.Begin(characterBody, GetModelTransform(), fireParticleSize, null);

            if (hurtBoxGroup)
            {
                hurtBoxGroup.hurtBoxesDeactivatorCounter--;
            }

            if (addedFallImmunity)
            {
                // removed only when this state added it.
                characterBody.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            }

            // undoes the flight and anti-gravity increments from OnEnter; skipping them would
            // leave the character floating.
            if (flightProvider != null)
            {
                CharacterFlightParameters flightParams = flightProvider.flightParameters;
                flightParams.channeledFlightGranterCount--;
                flightProvider.flightParameters = flightParams;
            }

            if (gravityProvider != null)
            {
                CharacterGravityParameters gravityParams = gravityProvider.gravityParameters;
                gravityParams.channeledAntiGravityGranterCount--;
                gravityProvider.gravityParameters = gravityParams;
            }

            if (NetworkServer.active)
            {
                // the empower buff is granted after the channel, on the server only.
                characterBody.AddTimedBuff(FireSwordSkills.solarFlareEmpowerBuff, FireSwordSkills.solarFlareEmpowerDuration);
            }

            base.OnExit();
        }

        /// <summary>
        /// Death priority means only death can interrupt the channel.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // nothing short of death interrupts the channel
            return InterruptPriority.Death;
        }
    }
}

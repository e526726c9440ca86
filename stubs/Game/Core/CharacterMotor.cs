// Stand-in for the game (RoR2.CharacterMotor, BaseCharacterController, CharacterDirection, RigidbodyMotor,
// TeleportHelper, the gravity and flight parameter providers, KinematicCharacterController.KinematicCharacterMotor):
// plain movement on a flat world whose ground is y = 0, with a body's transform at its feet; not the game.
using KinematicCharacterController;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        public float CapsuleHeight = 1.8f;
        public float CapsuleRadius = 0.5f;

        // While above zero the motor does not stick to the ground.
        internal float mustUngroundTime;

        public void ForceUnground(float time = 0.1f)
        {
            mustUngroundTime = time;
        }

        /// <summary>
        /// bypassInterpolation is ignored and the transform is moved at once; in the kinematic
        /// motor library that flag decides whether interpolation restarts from the new position.
        /// </summary>
        public void SetPosition(Vector3 position, bool bypassInterpolation = true)
        {
            transform.position = position;
        }
    }
}

namespace RoR2
{
    public struct CharacterGravityParameters
    {
        public int environmentalAntiGravityGranterCount;
        public int channeledAntiGravityGranterCount;

        public bool CheckShouldUseGravity()
        {
            return environmentalAntiGravityGranterCount <= 0 && channeledAntiGravityGranterCount <= 0;
        }
    }

    public struct CharacterFlightParameters
    {
        public int channeledFlightGranterCount;

        public bool CheckShouldUseFlight()
        {
            return channeledFlightGranterCount > 0;
        }
    }

    public interface ICharacterGravityParameterProvider
    {
        CharacterGravityParameters gravityParameters { get; set; }
    }

    public interface ICharacterFlightParameterProvider
    {
        CharacterFlightParameters flightParameters { get; set; }
    }

    public class BaseCharacterController : MonoBehaviour
    {
        public KinematicCharacterMotor Motor => GetComponent<KinematicCharacterMotor>();
    }

    // Each fixed step: steers the velocity toward moveDirection at the body's speed (less in the air, none
    // while the air-control lock holds), applies gravity, moves the body and lands it on y = 0.
    public class CharacterMotor : BaseCharacterController, ICharacterGravityParameterProvider, ICharacterFlightParameterProvider
    {
        public Vector3 velocity;
        public Vector3 moveDirection;
        public float mass = 100f;
        public float airControl = 0.25f;
        public bool disableAirControlUntilCollision;
        public int jumpCount;

        public CharacterGravityParameters gravityParameters { get; set; }
        public CharacterFlightParameters flightParameters { get; set; }

        public bool isGrounded { get; private set; } = true;
        public bool isFlying => flightParameters.CheckShouldUseFlight();
        public bool useGravity => gravityParameters.CheckShouldUseGravity();
        public float capsuleHeight => Motor ? Motor.CapsuleHeight : 1.8f;

        private CharacterBody body;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
        }

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            if (mass <= 0f)
            {
                return;
            }
            velocity += force / mass;
            if (velocity.y > 0f && Motor)
            {
                Motor.ForceUnground();
            }
            if (disableAirControlUntilCollision)
            {
                this.disableAirControlUntilCollision = true;
            }
        }

        private static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDelta)
        {
            Vector3 delta = target - current;
            float distance = delta.magnitude;
            return distance <= maxDelta || distance == 0f ? target : current + delta / distance * maxDelta;
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            KinematicCharacterMotor motor = Motor;
            bool unground = motor && motor.mustUngroundTime > 0f;
            if (unground)
            {
                motor.mustUngroundTime -= dt;
            }
            if (unground || velocity.y > 0f)
            {
                isGrounded = false;
            }

            Vector3 target = moveDirection * (body ? body.moveSpeed : 0f);
            float acceleration = body ? body.acceleration : 0f;
            if (isFlying)
            {
                velocity = MoveTowards(velocity, target, acceleration * dt);
            }
            else
            {
                if (isGrounded || !disableAirControlUntilCollision)
                {
                    Vector3 horizontal = new Vector3(velocity.x, 0f, velocity.z);
                    target.y = 0f;
                    horizontal = MoveTowards(horizontal, target, acceleration * (isGrounded ? 1f : airControl) * dt);
                    velocity = new Vector3(horizontal.x, velocity.y, horizontal.z);
                }
                if (useGravity && !isGrounded)
                {
                    velocity.y += Physics.gravity.y * dt;
                }
            }

            Vector3 position = transform.position + velocity * dt;
            if (position.y <= 0f && velocity.y <= 0f)
            {
                position.y = 0f;
                velocity.y = 0f;
                if (!unground)
                {
                    isGrounded = true;
                    disableAirControlUntilCollision = false;
                    jumpCount = 0;
                }
            }
            else if (position.y > 0.001f)
            {
                isGrounded = false;
            }
            transform.position = position;
        }
    }

    // Turns the model (targetTransform, else the model base) to face forward; moveVector is the wanted facing.
    public class CharacterDirection : MonoBehaviour
    {
        public Vector3 moveVector;
        public Transform targetTransform;
        public float yaw;

        public Vector3 forward
        {
            get => Quaternion.Euler(0f, yaw, 0f) * Vector3.forward;
            set
            {
                value.y = 0f;
                if (value.sqrMagnitude > 1e-6f)
                {
                    yaw = Mathf.Atan2(value.x, value.z) * Mathf.Rad2Deg;
                    Apply();
                }
            }
        }

        private void Awake()
        {
            Vector3 facing = transform.rotation * Vector3.forward;
            yaw = Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg;
        }

        private void FixedUpdate()
        {
            // Snaps straight to the wanted facing in one step here; the game's CharacterDirection
            // turns toward it by at most its turn speed each step.
            if (moveVector != Vector3.zero)
            {
                forward = moveVector;
            }
        }

        private void Apply()
        {
            Transform target = targetTransform;
            if (!target)
            {
                ModelLocator locator = GetComponent<ModelLocator>();
                target = locator ? locator.modelBaseTransform : null;
            }
            if (target)
            {
                target.rotation = Quaternion.Euler(0f, yaw, 0f);
            }
        }
    }

    // The motor of rigidbody-driven bodies; only its rigidbody is read.
    public class RigidbodyMotor : MonoBehaviour
    {
        public Rigidbody rigid;

        private void Awake()
        {
            if (!rigid)
            {
                rigid = GetComponent<Rigidbody>();
            }
        }
    }

    public static class TeleportHelper
    {
        // Moves the body so its feet are at targetFootPosition.
        public static void TeleportBody(CharacterBody body, Vector3 targetFootPosition)
        {
            Vector3 position = targetFootPosition + (body.transform.position - body.footPosition);
            CharacterMotor motor = body.characterMotor;
            if (motor && motor.Motor)
            {
                motor.Motor.SetPosition(position);
            }
            else
            {
                body.transform.position = position;
            }
        }
    }
}

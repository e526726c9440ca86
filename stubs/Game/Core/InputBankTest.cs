// Stand-in for the game (RoR2.InputBankTest): a body's input buttons and aim. Whoever drives the body (the host's
// player input or the AI) says what it holds; each fixed step, before the states run, that becomes the buttons'
// down / justPressed; not the game.
using System;
using UnityEngine;

namespace RoR2
{
    [DefaultExecutionOrder(-100)]
    public class InputBankTest : MonoBehaviour
    {
        public struct ButtonState
        {
            public bool down;
            public bool wasDown;

            public bool justPressed => down && !wasDown;

            public void PushState(bool newState)
            {
                wasDown = down;
                down = newState;
            }
        }

        // Stand-in only: the buttons a controller holds, in the order skill1..4, jump, sprint.
        public enum Button
        {
            Primary,
            Secondary,
            Utility,
            Special,
            Jump,
            Sprint
        }

        public ButtonState skill1;
        public ButtonState skill2;
        public ButtonState skill3;
        public ButtonState skill4;
        public ButtonState jump;
        public ButtonState sprint;
        public Vector3 moveVector;

        // Stand-in only: what the controller holds, and the point it aims at (none: keep aimDirection).
        [NonSerialized]
        public bool[] held = new bool[6];
        [NonSerialized]
        public Vector3? aimPoint;

        private Vector3 _aimDirection = Vector3.forward;
        private CharacterBody body;

        public Vector3 aimDirection
        {
            get => _aimDirection;
            set => _aimDirection = value.normalized;
        }

        public Vector3 aimOrigin
        {
            get
            {
                if (body && body.aimOriginTransform)
                {
                    return body.aimOriginTransform.position;
                }
                return body ? body.corePosition : transform.position;
            }
        }

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            held = new bool[6];
            aimDirection = transform.forward;
        }

        private void FixedUpdate()
        {
            skill1.PushState(held[0]);
            skill2.PushState(held[1]);
            skill3.PushState(held[2]);
            skill4.PushState(held[3]);
            jump.PushState(held[4]);
            sprint.PushState(held[5]);
            if (aimPoint.HasValue && aimPoint.Value != aimOrigin)
            {
                aimDirection = aimPoint.Value - aimOrigin;
            }
        }

        public Ray GetAimRay()
        {
            return new Ray(aimOrigin, aimDirection);
        }
    }
}

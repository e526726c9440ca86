// Stand-in for the game (RoR2.EntityStateMachine, NetworkStateMachine, CharacterDeathBehavior,
// EntityStateCatalog): a named machine running one EntityState at a time (OnEnter, FixedUpdate, Update, OnExit),
// switching at the start of its next fixed step; not the game.
using System;
using System.Collections.Generic;
using EntityStates;
using UnityEngine;

namespace RoR2
{
    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;

        public EntityState state { get; private set; }
        private EntityState nextState;

        private void Awake()
        {
            // Starts in Idle here; the game's machine starts in its Uninitialized state until
            // Start sets the initial one.
            state = new Idle { outer = this };
        }

        private void Start()
        {
            if (nextState == null)
            {
                SetState(EntityStateCatalog.InstantiateState(initialStateType.stateType ?? typeof(Idle)));
            }
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                SetState(nextState);
            }
            state.FixedUpdate();
        }

        private void Update()
        {
            state.Update();
        }

        private void OnDestroy()
        {
            state?.OnExit();
            state = null;
        }

        public void SetState(EntityState newState)
        {
            nextState = null;
            newState.outer = this;
            EntityState old = state;
            state = newState;
            old?.OnExit();
            newState.OnEnter();
        }

        public void SetNextState(EntityState newNextState)
        {
            newNextState.outer = this;
            nextState = newNextState;
        }

        public void SetNextStateToMain()
        {
            SetNextState(EntityStateCatalog.InstantiateState(mainStateType.stateType ?? typeof(Idle)));
        }

        public bool CanInterruptState(InterruptPriority interruptPriority)
        {
            return (nextState ?? state).GetMinimumInterruptPriority() <= interruptPriority;
        }

        // Sets the next state when the running one allows the priority.
        public bool SetInterruptState(EntityState newNextState, InterruptPriority interruptPriority)
        {
            if (!CanInterruptState(interruptPriority))
            {
                return false;
            }
            SetNextState(newNextState);
            return true;
        }

        public bool HasPendingState()
        {
            return nextState != null;
        }

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName)
        {
            foreach (EntityStateMachine machine in gameObject.GetComponents<EntityStateMachine>())
            {
                if (machine.customName == customName)
                {
                    return machine;
                }
            }
            return null;
        }
    }

    // The machines a body syncs; nothing is sent here.
    public class NetworkStateMachine : MonoBehaviour
    {
        public EntityStateMachine[] stateMachines = Array.Empty<EntityStateMachine>();
    }

    // On death the listed machines stop: the death machine and the idle ones go Idle.
    public class CharacterDeathBehavior : MonoBehaviour
    {
        public EntityStateMachine deathStateMachine;
        public SerializableEntityStateType deathState;
        public EntityStateMachine[] idleStateMachine = Array.Empty<EntityStateMachine>();

        public void OnDeath()
        {
            foreach (EntityStateMachine machine in idleStateMachine)
            {
                if (machine)
                {
                    machine.SetNextState(new Idle());
                }
            }
            if (deathStateMachine)
            {
                deathStateMachine.SetNextState(EntityStateCatalog.InstantiateState(deathState.stateType ?? typeof(Idle)));
            }
        }
    }

    // The state types the content registers; states are made by their type.
    public static class EntityStateCatalog
    {
        private static readonly List<Type> stateTypes = new List<Type>();

        internal static void Register(Type stateType)
        {
            if (!stateTypes.Contains(stateType))
            {
                stateTypes.Add(stateType);
            }
        }

        public static int GetStateIndex(Type stateType)
        {
            return stateTypes.IndexOf(stateType);
        }

        public static EntityState InstantiateState(Type stateType)
        {
            // Only constructs the state; the game's catalog also applies the field values
            // configured for that state type.
            return (EntityState)Activator.CreateInstance(stateType);
        }
    }
}

/*
 * Sets up the parts of body and model prefabs that skills rely on: named hitbox groups for melee
 * attacks and the entity state machines that run the body. The machines need a set order.
 * ClearEntityStateMachines empties a cloned body and resets the death, stun and network lists to
 * empty arrays. Each AddMainEntityStateMachine or AddEntityStateMachine call then goes through
 * AddMachine and appends its machine to those lists. Clearing after adding would remove the new
 * machines as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EntityStates;
using RoR2;
using UnityEngine;

namespace ElementalistMod.Modules
{
    public static class Prefabs
    {
        /// <summary>
        /// A named HitBoxGroup on the model, with a HitBox on each named ChildLocator child; skill
        /// states find the group again by its name.
        /// </summary>
        public static void SetupHitBoxGroup(GameObject modelPrefab, string hitBoxGroupName, params string[] hitboxChildNames)
        {
            ChildLocator childLocator = modelPrefab.GetComponent<ChildLocator>();
            List<HitBox> hitBoxes = new List<HitBox>();
            foreach (string childName in hitboxChildNames)
            {
                Transform hitBoxTransform = childLocator.FindChild(childName);
                // A missing child is logged and left out instead of stopping the setup, so the
                // group can end up with fewer boxes or none.
                if (!hitBoxTransform)
                {
                    Log.Error($"No {childName} in the model; the {hitBoxGroupName} hitbox group lacks it");
                    continue;
                }
                hitBoxes.Add(hitBoxTransform.gameObject.AddComponent<HitBox>());
            }

            // A new HitBoxGroup is added on every call, so using the same group name twice gives
            // two groups.
            HitBoxGroup hitBoxGroup = modelPrefab.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = hitBoxGroupName;
            hitBoxGroup.hitBoxes = hitBoxes.ToArray();
        }

        /// <summary>
        /// Removes the cloned body's machines, and every reference the death, stun and network
        /// components hold to them; the adds below fill those back in.
        /// </summary>
        public static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
            {
                // DestroyImmediate removes the machines now; Destroy would wait until the end of
                // the frame, and the body would still hold them when the new ones are added.
                UnityEngine.Object.DestroyImmediate(machine);
            }

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            // These are empty arrays rather than null because the adds below Append to them, and
            // LINQ's Append throws on null.
            if (networkStateMachine) networkStateMachine.stateMachines = new EntityStateMachine[0];

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.idleStateMachine = new EntityStateMachine[0];

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.idleStateMachine = new EntityStateMachine[0];
        }

        /// <summary>
        /// The body's own machine: death and stuns act on it.
        /// </summary>
        public static void AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            // Calling this twice leaves the second machine as the one that death and stuns use,
            // while both stay in the network list.
            EntityStateMachine machine = AddMachine(bodyPrefab, machineName, mainStateType, initialStateType);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.deathStateMachine = machine;

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.targetStateMachine = machine;
        }

        /// <summary>
        /// An idle machine for skills to run on, set back to idle on death and stuns.
        /// </summary>
        public static void AddEntityStateMachine(GameObject bodyPrefab, string machineName)
        {
            // Idle is both the first state and the main state, the one the machine returns to when
            // a skill state ends, so the machine sits idle between skills.
            EntityStateMachine machine = AddMachine(bodyPrefab, machineName, typeof(Idle), typeof(Idle));

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            // Append builds a new array, so the machines keep the order they were added in.
            if (deathBehavior) deathBehavior.idleStateMachine = deathBehavior.idleStateMachine.Append(machine).ToArray();

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.idleStateMachine = setStateOnHurt.idleStateMachine.Append(machine).ToArray();
        }

        private static EntityStateMachine AddMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine) networkStateMachine.stateMachines = networkStateMachine.stateMachines.Append(machine).ToArray();
            return machine;
        }
    }
}

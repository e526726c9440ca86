using System.Collections.Generic;
using RoR2;
using RoR2.Skills;
using UnityEngine;

namespace ElementalistMod.Survivors.Elementalist.Components
{
    /// <summary>
    /// Keeps the chosen weapon's skills overridden into Primary, Secondary, and Utility: the rows of
    /// the weapon are looked up by name and their skills set as overrides. This is checked every
    /// fixed step, and an override is only changed when it differs from what is wanted. It also
    /// shows the weapon's models and sets the weapon's arm layers on the animator.
    /// </summary>
    public class ElementalistLoadout : MonoBehaviour
    {
        private readonly Dictionary<string, GenericSkill> rows = new();

        public ElementalistWeapon weapon { get; private set; }
        private CharacterBody body;
        private SkillLocator skillLocator;
        private GenericSkill weaponRow;

        // the overrides this loadout has set, one per slot (Primary, Secondary, Utility)
        private readonly SkillDef[] applied = new SkillDef[3];

        // the crossbow's right arm layer
        private const string crossbowArmLayer = "CrossbowArm, Override";

        // the layer indices, -2 until looked up
        private int crossbowArmIndex = -2;
        private int swordArmIndex = -2;
        private int axeArmsIndex = -2;
        private const string swordArmLayer = "SwordArm, Override";
        private const string axeArmsLayer = "AxeArms, Override";

        private Animator animator;

        // is the weapon's model up
        private bool modelsShown;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            skillLocator = GetComponent<SkillLocator>();

            // index every skill row this character has, by name
            foreach (var row in GetComponents<GenericSkill>())
            {
                // If two rows share a skillName, the later one replaces the earlier.
                rows[row.skillName] = row;
            }

            // Without this row, Apply returns at once and no override is set.
            rows.TryGetValue(ElementalistWeapons.weaponRowName, out weaponRow);
        }

        private void Start()
        {
            Apply();
        }

        private void FixedUpdate()
        {
            Apply();
        }

        private void Apply()
        {
            if (!weaponRow || !skillLocator)
            {
                return;
            }
            var weapon = ElementalistWeapons.FromSkillDef(weaponRow.baseSkill);
            // While !modelsShown, this branch is retried every step until the body's model exists.
            if (weapon != this.weapon || !modelsShown)
            {
                this.weapon = weapon;
                if (body)
                {
                    // Stats are recomputed for the newly chosen weapon.
                    body.MarkAllStatsDirty();
                }
                // the weapon's models are switched once the body's model exists
                var model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
                if (model)
                {
                    ElementalistModel.ShowWeaponModels(model, weapon);
                    modelsShown = true;
                }
            }

            ApplyArmLayers();
            ApplySlot(0, skillLocator.primary, SkillSlot.Primary);
            ApplySlot(1, skillLocator.secondary, SkillSlot.Secondary);
            ApplySlot(2, skillLocator.utility, SkillSlot.Utility);
        }

        // The weapon's arm layers: the sword arm for the sword and the axe, the crossbow arm for the
        // crossbow; the axe arms layer is kept at no weight
        private void ApplyArmLayers()
        {
            if (!animator)
            {
                // looked up once the model exists: Awake runs before it does
                var model = body && body.modelLocator ? body.modelLocator.modelTransform : null;
                animator = model ? model.GetComponent<Animator>() : null;
                // GetLayerIndex gives -1 for a missing layer, and -2 is kept when there is no
                // animator. The lookup is repeated every step while no animator is found.
                swordArmIndex = animator ? animator.GetLayerIndex(swordArmLayer) : -2;
                axeArmsIndex = animator ? animator.GetLayerIndex(axeArmsLayer) : -2;
                crossbowArmIndex = animator ? animator.GetLayerIndex(crossbowArmLayer) : -2;
                if (animator && crossbowArmIndex < 0)
                {
                    Log.Error($"No {crossbowArmLayer} layer in the body's animator: the crossbow's right arm keeps Henry's sword hold");
                }
                if (animator && axeArmsIndex < 0)
                {
                    Log.Error($"No {axeArmsLayer} layer in the body's animator: the axe won't be dragged");
                }
            }

            if (animator && swordArmIndex >= 0)
            {
                animator.SetLayerWeight(swordArmIndex, weapon is ElementalistWeapon.InfernalSword or ElementalistWeapon.ConflagrantAxe ? 1f : 0f);
            }

            if (animator && axeArmsIndex >= 0)
            {
                animator.SetLayerWeight(axeArmsIndex, 0f);
            }

            if (animator && crossbowArmIndex >= 0)
            {
                animator.SetLayerWeight(crossbowArmIndex, weapon == ElementalistWeapon.SmolderingCrossbow ? 1f : 0f);
            }
        }

        // Sets or changes one slot's override to the current weapon's skill for that slot, and
        // removes the override this loadout set before.
        private void ApplySlot(int index, GenericSkill target, SkillSlot slot)
        {
            if (!target)
            {
                return;
            }
            rows.TryGetValue(ElementalistWeapons.RowName(weapon, slot), out var source);
            var skill = source ? source.baseSkill : null;
            // An unchanged skill returns here, so an override is not reset every fixed step.
            if (skill == applied[index])
            {
                return;
            }

            if (applied[index])
            {
                // The old override is removed before the new one is set, so this loadout holds at
                // most one override per slot.
                target.UnsetSkillOverride(this, applied[index], GenericSkill.SkillOverridePriority.Loadout);
            }
            if (skill)
            {
                target.SetSkillOverride(this, skill, GenericSkill.SkillOverridePriority.Loadout);
                // a skill that restocks on assign is filled when it is the one holding the slot
                if (target.skillDef == skill && skill.fullRestockOnAssign && target.stock < target.maxStock)
                {
                    target.stock = target.maxStock;
                }
            }

            // A missing row records null, so later steps with the same missing row stop at the
            // check above.
            applied[index] = skill;
        }
    }
}

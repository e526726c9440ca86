// Stand-in for the generated hook assembly (MMHOOK's On.* classes): for each hooked game method a static class
// with its orig_ and hook_ delegates and a static event; not MonoMod. The game stand-in's method calls the
// class's internal Run<Method>(original body, arguments...), which runs the subscribers in a chain: the last
// subscribed outermost, each handed an orig that calls the next, the innermost the original body.
using System;
using System.Collections.Generic;

namespace On
{
    internal static class HookChain
    {
        // The original wrapped by every hook in the event, first subscribed innermost.
        internal static TOrig Wrap<TOrig, THook>(TOrig orig, THook hooks, Func<THook, TOrig, TOrig> bind)
            where TOrig : Delegate where THook : Delegate
        {
            if (hooks != null)
            {
                foreach (Delegate hook in hooks.GetInvocationList())
                {
                    orig = bind((THook)hook, orig);
                }
            }
            return orig;
        }
    }
}

namespace On.RoR2
{
    public static class HealthComponent
    {
        public delegate void orig_TakeDamageProcess(global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);
        public delegate void hook_TakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo);

        public static event hook_TakeDamageProcess TakeDamageProcess;

        internal static void RunTakeDamageProcess(orig_TakeDamageProcess orig, global::RoR2.HealthComponent self, global::RoR2.DamageInfo damageInfo) =>
            HookChain.Wrap(orig, TakeDamageProcess, (hook, next) => (s, d) => hook(next, s, d))(self, damageInfo);
    }

    public static class CharacterBody
    {
        public delegate void orig_UpdateAllTemporaryVisualEffects(global::RoR2.CharacterBody self);
        public delegate void hook_UpdateAllTemporaryVisualEffects(orig_UpdateAllTemporaryVisualEffects orig, global::RoR2.CharacterBody self);

        public static event hook_UpdateAllTemporaryVisualEffects UpdateAllTemporaryVisualEffects;

        internal static void RunUpdateAllTemporaryVisualEffects(orig_UpdateAllTemporaryVisualEffects orig, global::RoR2.CharacterBody self) =>
            HookChain.Wrap(orig, UpdateAllTemporaryVisualEffects, (hook, next) => s => hook(next, s))(self);
    }

    public static class CharacterModel
    {
        public delegate void orig_UpdateOverlays(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateOverlays(orig_UpdateOverlays orig, global::RoR2.CharacterModel self);

        public static event hook_UpdateOverlays UpdateOverlays;

        internal static void RunUpdateOverlays(orig_UpdateOverlays orig, global::RoR2.CharacterModel self) =>
            HookChain.Wrap(orig, UpdateOverlays, (hook, next) => s => hook(next, s))(self);
    }
}

namespace On.RoR2.UI
{
    using CharacterSelect = global::RoR2.UI.CharacterSelectController;

    public static class LoadoutPanelController
    {
        public delegate void orig_Rebuild(global::RoR2.UI.LoadoutPanelController self);
        public delegate void hook_Rebuild(orig_Rebuild orig, global::RoR2.UI.LoadoutPanelController self);

        public static event hook_Rebuild Rebuild;

        internal static void RunRebuild(orig_Rebuild orig, global::RoR2.UI.LoadoutPanelController self) =>
            HookChain.Wrap(orig, Rebuild, (hook, next) => s => hook(next, s))(self);
    }

    public static class CharacterSelectController
    {
        public delegate void orig_BuildSkillStripDisplayData(CharacterSelect self, global::RoR2.Loadout loadout, ref CharacterSelect.BodyInfo bodyInfo, List<CharacterSelect.StripDisplayData> dest);
        public delegate void hook_BuildSkillStripDisplayData(orig_BuildSkillStripDisplayData orig, CharacterSelect self, global::RoR2.Loadout loadout, ref CharacterSelect.BodyInfo bodyInfo, List<CharacterSelect.StripDisplayData> dest);

        public static event hook_BuildSkillStripDisplayData BuildSkillStripDisplayData;

        internal static void RunBuildSkillStripDisplayData(orig_BuildSkillStripDisplayData orig, CharacterSelect self, global::RoR2.Loadout loadout, ref CharacterSelect.BodyInfo bodyInfo, List<CharacterSelect.StripDisplayData> dest) =>
            HookChain.Wrap(orig, BuildSkillStripDisplayData, (hook, next) =>
                (CharacterSelect s, global::RoR2.Loadout l, ref CharacterSelect.BodyInfo b, List<CharacterSelect.StripDisplayData> d) => hook(next, s, l, ref b, d))(self, loadout, ref bodyInfo, dest);
    }
}

namespace On.RoR2.UI.LogBook
{
    using global::RoR2.UI.LogBook;

    public static class LogBookController
    {
        public delegate EntryStatus orig_GetSurvivorStatus(ref Entry entry, global::RoR2.UserProfile viewerProfile);
        public delegate EntryStatus hook_GetSurvivorStatus(orig_GetSurvivorStatus orig, ref Entry entry, global::RoR2.UserProfile viewerProfile);

        public static event hook_GetSurvivorStatus GetSurvivorStatus;

        internal static EntryStatus RunGetSurvivorStatus(orig_GetSurvivorStatus orig, ref Entry entry, global::RoR2.UserProfile viewerProfile) =>
            HookChain.Wrap(orig, GetSurvivorStatus, (hook, next) => (ref Entry e, global::RoR2.UserProfile p) => hook(next, ref e, p))(ref entry, viewerProfile);
    }
}

namespace On.EntityStates
{
    public static class GenericCharacterMain
    {
        public delegate void orig_ApplyJumpVelocity(global::RoR2.CharacterMotor characterMotor, global::RoR2.CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault);
        public delegate void hook_ApplyJumpVelocity(orig_ApplyJumpVelocity orig, global::RoR2.CharacterMotor characterMotor, global::RoR2.CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault);

        public static event hook_ApplyJumpVelocity ApplyJumpVelocity;

        internal static void RunApplyJumpVelocity(orig_ApplyJumpVelocity orig, global::RoR2.CharacterMotor characterMotor, global::RoR2.CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault) =>
            HookChain.Wrap(orig, ApplyJumpVelocity, (hook, next) => (m, b, h, v, j) => hook(next, m, b, h, v, j))(characterMotor, characterBody, horizontalBonus, verticalBonus, vault);
    }
}

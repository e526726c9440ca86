using RoR2;

namespace ElementalistMod.Survivors.Elementalist.Elements.Fire
{
    /// <summary>
    /// Fire passive (Stoke the Flames): whenever an Elementalist's hit with a
    /// proc coefficient lands, the target gets 1 Burn stack or has its
    /// 2-second Burn timer refreshed. Critical hits add a stack; everything
    /// else just refreshes.
    /// </summary>
    public static class StokeTheFlames
    {
        public static void Init()
        {
            GlobalEventManager.onServerDamageDealt += OnServerDamageDealt;
        }

        private static void OnServerDamageDealt(DamageReport report)
        {
            var info = report.damageInfo;

            // Proc coefficient 0 filters out Burn's own DoT ticks, so ticks never refresh or add
            // stacks.
            if (info == null || info.procCoefficient <= 0f)
                return;

            var attacker = report.attackerBody;
            var victim = report.victimBody;
            if (!victim || !ElementalistSurvivor.IsElementalist(attacker))
                return;

            // A hit that crits and also carries the Burn tag gains a stack here as well as one
            // from the tag.
            if (info.crit)
                ElementalistBurn.Apply(victim, attacker, 1);
            else
                ElementalistBurn.Refresh(victim, attacker);
        }
    }
}

/*
 * Registers every player-facing string for the Elementalist with Modules.Language, under keys made
 * of ELEMENTALIST_PREFIX and a suffix. Init only forwards to AddElementalistTokens. That method
 * composes the description, the outro lines and the multi-entry lore, then adds the body, passive,
 * burn keyword and bomb special keys. The keys must match what ElementalistSurvivor's bodyInfo,
 * passive and special skill definitions ask for, or those show raw keys.
 */
namespace ElementalistMod.Survivors.Elementalist
{
    // Localization keys for the Elementalist. This is where player-facing names/flavor go.
    public static class ElementalistTokens
    {
        public static void Init()
        {
            AddElementalistTokens();
        }

        public static void AddElementalistTokens()
        {
            // Every key below is prefix plus suffix, e.g. "NAME" becomes
            // "CALLAVO_ELEMENTALIST_NAME"; the survivor's bodyInfo and skill setup look them up by
            // these exact strings.
            string prefix = ElementalistSurvivor.ELEMENTALIST_PREFIX; // "CALLAVO_ELEMENTALIST_"

            // Paragraphs are split by two Environment.NewLine breaks. No closing tag follows the
            // opening color tag, so everything after the first sentence, the three tip lines
            // included, shows in that color.
            string desc = "The Elementalist channels the elements through his orb, shaping them into the weapon of his choice and switching elemental modes mid-fight.<color=#CCD3E0>" + System.Environment.NewLine + System.Environment.NewLine
             + "< ! > Pick one weapon per run per element. Each weapon has its own choice of primary, secondary and utility skills." + System.Environment.NewLine + System.Environment.NewLine
             + "< ! > Use your Special to switch elemental modes. Switching resets your cooldowns." + System.Environment.NewLine + System.Environment.NewLine
             + "< ! > The Elementalist can double jump. Use the second jump to reposition, or to regain control in the air after a dash."
        + System.Environment.NewLine + System.Environment.NewLine;

            string outroFlavor = "...and so he left, bound to a power he no longer understood.";

            string outroFailure = "...and so he vanished, scattered like ash, rain, dust, and wind.";

            // Entries are joined with a blank line between them. The entry that starts with its
            // own "\n" adds one more blank line before the second log heading.
            string lore = string.Join("\n\n",
            [
                "Date: [Redacted]\nTime: [Redacted]",
                "The courier slowly entered the office, bracing himself for incineration. Or asphyxiation. Rumors circulated the lower barracks, and none could agree on how this official killed–If he did at all. The room itself didn’t help; it was suffocatingly hot, yet there was frost covering everything.",
	        "He quickly dropped the court’s mission request on the desk, not daring to even look at the figure sitting there.",
	        "As fast as he had entered, the courier sped out, his breathing not steadying until the heavy doors sealed far behind him—away from the shifting, volatile presence in that office.",
            "\nDate: [Redacted]\nTime: [Redacted]",
	        "The boy returned. Odd. Still just as terrified. Just as clumsy. He idly wondered what new rumors must be circulating the barracks this time. The boy dropped a document—this time a casualty report—onto the desk and fled before the door could even swing back closed.",
	        "There was a request attached to the back of the report. The whirling of his head slowed as he contemplated the possibilities. The Artificer hadn’t returned. Hadn’t sent a report. Not even an SOS. Nothing.",
	        "He rose from his desk. The permafrost finally thawed, but the temperature plummeted into an abrasive chill. He called his orb from the shelf; dust fell off in sheets as the old device came back to life, its low hum once again filling his ears. At the back of the room, the transit pod stood waiting. He walked over, scanned his palm, and aligned his essences for the trip.",
	        "A flash. Silence.",
            ]);

            // These six keys cover name, description, subtitle, lore and both outro lines. The
            // NAME and SUBTITLE suffixes must match what ElementalistSurvivor.bodyInfo asks for.
            Modules.Language.Add(prefix + "NAME", "Elementalist");
            Modules.Language.Add(prefix + "DESCRIPTION", desc);
            Modules.Language.Add(prefix + "SUBTITLE", "Wielder of Elements");
            Modules.Language.Add(prefix + "LORE", lore);
            Modules.Language.Add(prefix + "OUTRO_FLAVOR", outroFlavor);
            Modules.Language.Add(prefix + "OUTRO_FAILURE", outroFailure);

            // Passive.
            Modules.Language.Add(prefix + "PASSIVE_NAME", "Stoke the Flames");
            // These feed SkillLocator.passiveSkill in ElementalistSurvivor; the style tags are the
            // game's rich-text classes for damage and utility highlights.
            Modules.Language.Add(prefix + "PASSIVE_DESCRIPTION", "<style=cIsDamage>Critical hits</style> inflict <style=cIsDamage>Elementalist Burn</style>. Hitting a burning enemy <style=cIsUtility>refreshes</style> its Elementalist Burn.");
            // This key is the passive's keywordToken. Modules.Tokens.KeywordText builds its text
            // from a heading and a body.
            Modules.Language.Add(prefix + "KEYWORD_BURN", Modules.Tokens.KeywordText("Elementalist Burn", "Deals <style=cIsDamage>50% damage</style> per second per stack. One stack is lost every <style=cIsUtility>2 seconds</style>."));

            // Special (Bomb).
            Modules.Language.Add(prefix + "SPECIAL_BOMB_NAME", "Bomb");
            // The percent is computed once, when the token is added. A coefficient of 2 would read
            // "200% damage", and a later change to ThrowBomb.DamageCoefficient leaves this text
            // unchanged.
            Modules.Language.Add(prefix + "SPECIAL_BOMB_DESCRIPTION", $"Throw a bomb for <style=cIsDamage>{100f * SkillStates.ThrowBomb.DamageCoefficient}% damage</style>.");
        }
    }
}

// The host's part: loads the plug-in as the loader does, runs the game's content load, starts a run with the
// local player's Elementalist and plays commands, one per line, from the file named on the command line or
// standard input. The game's own work is in the stand-in (GameHost); this only calls it and prints.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using R2API;
using RoR2;
using UnityEngine;

// The plug-in is loaded from beside the running program rather than the current directory, so the
// host can be started from any folder; its type then leads to the mod's assembly for the field
// scan.
BepInEx.BaseUnityPlugin plugin = Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "ElementalistMod.dll"));
// The mod's modded damage types by their field names, to print them.
FieldInfo[] moddedTypes = plugin.GetType().Assembly.GetTypes()
    .SelectMany(type => type.GetFields(BindingFlags.Public | BindingFlags.Static))
    .Where(field => field.FieldType == typeof(DamageAPI.ModdedDamageType)).ToArray();
// These handlers are attached before content load and the run start, so every hit is printed. The
// amount keeps at most two decimals, so 12.346 prints as 12.35 and 12.5 as 12.5. The modded damage
// type fields are static, hence GetValue(null), and a hit lists the names of all the fields it
// carries.
GlobalEventManager.onServerDamageDealt += report => Console.WriteLine(
    $"{Name(report.attackerBody)} hits {Name(report.victimBody)} for {report.damageDealt:0.##}{(report.damageInfo.crit ? " (crit)" : "")}"
    + $" [{report.damageInfo.damageType.damageType}, {report.damageInfo.damageType.damageSource}"
    + string.Concat(moddedTypes.Where(field => report.damageInfo.HasModdedDamageType((DamageAPI.ModdedDamageType)field.GetValue(null)))
        .Select(field => ", " + field.Name)) + "]");
GlobalEventManager.onCharacterDeathGlobal += report => Console.WriteLine($"{Name(report.victimBody)} dies, killed by {Name(report.attackerBody)}");
GameHost.LoadContent();
GameHost.StartRun();

// With a path as the first argument, the commands come from that file; otherwise they are read
// from standard input, so they can be typed or piped in.
TextReader input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
for (string line; (line = input.ReadLine()) != null;)
{
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    // This lets a script carry notes, but a # later in a line is not a comment and reaches the
    // command as a word.
    if (word.Length == 0 || word[0].StartsWith('#'))
    {
        continue;
    }
    Console.WriteLine("> " + line.Trim());
    // A missing word reads past the array ("aim 1 2" asks for word[3]) and throws
    // IndexOutOfRangeException. A non-number throws FormatException from float.Parse, and an
    // unknown key name throws ArgumentException from Enum.Parse. Any other exception is not caught
    // and ends the program.
    try
    {
        Play(word);
    }
    catch (Exception e) when (e is ArgumentException or FormatException or IndexOutOfRangeException)
    {
        // A wrong name or number is a typing slip: said, and the line skipped.
        Console.WriteLine($"skipped ({e.Message})");
    }
}

static void Play(string[] word)
{
    // Numbers are read with the invariant culture, so a point is the decimal mark whatever the
    // machine's settings and 0.5 always means a half.
    float F(int i) => float.Parse(word[i], System.Globalization.CultureInfo.InvariantCulture);
    switch (word[0])
    {
        case "weapon":
            // "weapon InfernalSword" picks the variant ElementalistInfernalSword in the weapon
            // row; a false result from SetSkillVariant is reported through Say.
            Say(GameHost.SetSkillVariant("ElementalistWeapon", "Elementalist" + word[1]), "no weapon " + word[1]);
            break;
        case "skill":
            // Primary/Secondary/Utility name the chosen weapon's row, e.g. ElementalistInfernalSwordPrimary.
            string row = word[1] is "Primary" or "Secondary" or "Utility" ? GameHost.GetSkillVariant("ElementalistWeapon").skillName + word[1] : word[1];
            Say(GameHost.SetSkillVariant(row, word[2]), $"no skill {word[2]} in row {row}");
            break;
        case "loadout":
            foreach (RoR2.UI.LoadoutPanelController.Row panelRow in GameHost.OpenLoadoutPanel().rows)
            {
                GameObject rowObject = panelRow.rowPanelTransform.gameObject;
                Console.WriteLine($"  {Language.GetString(rowObject.name)}: {(rowObject.activeSelf ? "shown" : "hidden")}");
            }
            break;
        case "select":
            foreach (var strip in GameHost.BuildSkillStrip())
            {
                Console.WriteLine($"  {strip.actionName,-15} {strip.titleString}");
            }
            break;
        case "logbook":
            Console.WriteLine("  " + GameHost.GetLogbookStatus());
            // The model is made only to read which parts it shows and is destroyed straight after,
            // so repeated logbook commands leave none behind.
            GameObject logbookModel = GameHost.ShowLogbookModel();
            Console.WriteLine("  model shows: " + Shown(logbookModel.transform));
            UnityEngine.Object.Destroy(logbookModel);
            break;
        case "lobby":
            GameHost.ShowLobbyDisplay();
            break;
        case "spawn":
            GameHost.SpawnPlayer();
            break;
        case "enemy":
            GameHost.SpawnMaster(word[1], new Vector3(F(2), F(3), F(4)));
            break;
        case "aim":
            GameHost.SetAim(new Vector3(F(1), F(2), F(3)));
            break;
        case "move":
            GameHost.SetMove(F(1), F(2));
            break;
        case "press":
            GameHost.Press(word[1]);
            break;
        case "release":
            GameHost.Release(word[1]);
            break;
        case "tap":
            // Held over two frames, so at least one fixed step reads it.
            GameHost.Press(word[1]);
            GameHost.Step(1f / 30f);
            GameHost.Release(word[1]);
            break;
        case "key":
            // The key is given by its Unity KeyCode name, as in "key F2", and one engine frame is
            // run so the press is seen.
            Input.PressKey(Enum.Parse<KeyCode>(word[1]));
            EngineLoop.Frame();
            break;
        case "wait":
            GameHost.Step(F(1));
            break;
        case "status":
            Status();
            break;
        default:
            Console.WriteLine("unknown command " + word[0]);
            break;
    }
}

static void Say(bool done, string otherwise)
{
    if (!done)
    {
        Console.WriteLine(otherwise);
    }
}

static void Status()
{
    foreach (CharacterBody body in CharacterBody.readOnlyInstancesList)
    {
        // Every buff in the catalog is tested, and those the body has are listed with their
        // counts, so a buff with three stacks shows as its name followed by x3.
        string buffs = string.Join(", ", BuffCatalog.buffDefs.Where(def => body.HasBuff(def)).Select(def => $"{def.name} x{body.GetBuffCount(def)}"));
        Vector3 velocity = body.characterMotor ? body.characterMotor.velocity : Vector3.zero;
        Console.WriteLine($"  {Name(body)}: health {body.healthComponent.health:0.#}/{body.maxHealth:0.#}{(body.healthComponent.barrier > 0f ? $" barrier {body.healthComponent.barrier:0.#}" : "")} at {body.transform.position} velocity {velocity} buffs [{buffs}]");
    }
    CharacterBody player = GameHost.localUser.cachedBody;
    Console.WriteLine("  model shows: " + Shown(player.modelLocator.modelTransform));
    // The lobby display is printed only once a lobby command has made one; the Unity object test
    // is false for both null and a destroyed object.
    if (GameHost.lobbyDisplay)
    {
        Console.WriteLine("  lobby display shows: " + Shown(GameHost.lobbyDisplay.transform));
    }
    foreach (GenericSkill skill in new[] { player.skillLocator.primary, player.skillLocator.secondary, player.skillLocator.utility, player.skillLocator.special })
    {
        Console.WriteLine($"  {skill.skillName}: {skill.skillDef.skillName} stock {skill.stock}/{skill.maxStock} cooldown {skill.cooldownRemaining:0.##}");
    }
}

// The model's gun, orb and weapons that are shown.
static string Shown(Transform model)
{
    // Only the first ChildLocator found in the model or its children is searched; a part counts
    // when it exists and is active in the hierarchy, so a part under a hidden parent is left out.
    ChildLocator locator = model.GetComponentInChildren<ChildLocator>();
    return string.Join(", ", new[] { "GunModel", "Orb", "SwordModel", "AxeModel", "CrossbowModel" }
        .Where(part => locator.FindChild(part) && locator.FindChild(part).gameObject.activeInHierarchy));
}

// Unity appends (Clone) to the names of instantiated objects, so it is removed here; a null or
// destroyed body prints as nobody.
static string Name(CharacterBody body) => body ? body.name.Replace("(Clone)", "") : "nobody";

using BepInEx;
using ElementalistMod.Modules;
using ElementalistMod.Survivors.Elementalist;

namespace ElementalistMod
{
    /// <summary>
    /// The mod's entry point. Everything else hangs off the survivor's Initialize, which must run
    /// exactly once: its Inits subscribe global handlers, and a second run would stack them.
    /// </summary>
    [BepInDependency("com.bepis.r2api.prefab")]
    [BepInDependency("com.bepis.r2api.language")]
    [BepInDependency("com.bepis.r2api.damagetype")]
    [BepInDependency("com.bepis.r2api.recalculatestats")]
    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class ElementalistPlugin : BaseUnityPlugin
    {
        public const string MODUID = "com.ElementalistMod.Elementalist";
        public const string MODNAME = "ElementalistMod";
        public const string MODVERSION = "1.0.0";

        /// <summary>
        /// Icons are found next to this plug-in's DLL, so this is set before anything loads one.
        /// </summary>
        public static ElementalistPlugin instance;

        private void Awake()
        {
            instance = this;
            Log.Init(Logger);
            // ElementalistDebug binds its entry during the survivor's setup, so the config is
            // handed over first.
            Modules.Config.MyConfig = Config;

            new ElementalistSurvivor().Initialize();

            // The game takes the registered content when it loads its content, after every plug-in's
            // Awake.
            new ContentPacks().Initialize();
        }

        private void Update()
        {
            // The debug keys' entry is bound during Initialize, which Awake has run by now.
            ElementalistDebug.Update();
        }
    }
}

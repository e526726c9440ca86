using BepInEx.Configuration;

namespace ElementalistMod.Modules
{
    /// <summary>
    /// The plug-in's config file, set in its Awake before the survivor binds any entry.
    /// </summary>
    public static class Config
    {
        public static ConfigFile MyConfig;
    }
}

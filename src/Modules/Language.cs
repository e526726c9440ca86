using R2API;

namespace ElementalistMod.Modules
{
    public static class Language
    {
        /// <summary>
        /// English text for a token. The library holds it and the game's language reads it, so it
        /// may be added before the language loads.
        /// </summary>
        public static void Add(string token, string text)
        {
            LanguageAPI.Add(token, text);
        }
    }
}

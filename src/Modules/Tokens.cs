namespace ElementalistMod.Modules
{
    public static class Tokens
    {
        /// <summary>
        /// A keyword tooltip in the game's style: the title over its description.
        /// </summary>
        public static string KeywordText(string title, string description)
        {
            return $"<style=cKeywordName>{title}</style><style=cSub>{description}</style>";
        }
    }
}

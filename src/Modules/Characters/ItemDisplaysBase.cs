namespace ElementalistMod.Modules.Characters
{
    /// <summary>
    /// Item display rules for the body; the Elementalist has none.
    /// </summary>
    public abstract class ItemDisplaysBase
    {
    }
}

namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>
    /// The elements, indexing the 4-entry glow colour arrays: orange, blue, brown and purple.
    /// </summary>
    public enum ElementalistElement
    {
        Fire = 0,
        Water = 1,
        Earth = 2,
        Wind = 3
    }
}

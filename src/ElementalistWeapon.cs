namespace ElementalistMod.Survivors.Elementalist
{
    /// <summary>
    /// The weapons, in the order their skill defs are stored: each value indexes a 3-slot array,
    /// and the names build the row names and tokens, so neither may change.
    /// </summary>
    public enum ElementalistWeapon
    {
        InfernalSword = 0,
        ConflagrantAxe = 1,
        SmolderingCrossbow = 2
    }
}

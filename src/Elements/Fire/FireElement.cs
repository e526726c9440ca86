/*
 * Sets up the Fire element by registering the Burn debuff, then the Stoke the Flames passive.
 */
namespace ElementalistMod.Survivors.Elementalist.Elements.Fire
{
    public static class FireElement
    {
        public static void Init()
        {

            ElementalistBurn.Init();
            StokeTheFlames.Init();
        }
    }
}

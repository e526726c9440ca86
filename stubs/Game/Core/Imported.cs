// Stand-in for parts of the game the mod only imports or barely touches (RoR2.Orbs, RoR2.Navigation,
// RoR2.Networking, HG: one plain type each so the namespaces exist; RoR2.SurvivorMannequins.
// SurvivorMannequinSlotController: the lobby slot's user); not the game.
namespace RoR2.Orbs
{
    public static class OrbManager
    {
    }
}

namespace RoR2.Navigation
{
    public class NodeGraph
    {
    }
}

namespace RoR2.Networking
{
    public static class NetworkManagerSystem
    {
    }
}

namespace HG
{
    public static class ArrayUtils
    {
    }
}

namespace RoR2.SurvivorMannequins
{
    // A lobby slot showing a user's survivor; the user owning it.
    public class SurvivorMannequinSlotController : UnityEngine.MonoBehaviour
    {
        public NetworkUser networkUser { get; set; }
    }
}

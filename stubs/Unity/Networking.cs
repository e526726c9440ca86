// Stand-in for the Unity engine's networking (UnityEngine.Networking: NetworkServer, NetworkClient,
// NetworkWriter, NetworkReader, NetworkBehaviour, NetworkIdentity): one player who is also the server, for
// the mod's calls; nothing is sent; not the engine.
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
    {
        public static bool active => true;

        // The game spawns networked objects through this; here they are already in the scene.
        public static void Spawn(GameObject obj) { }
    }

    public class NetworkClient
    {
        public static bool active => true;
    }

    public class NetworkWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream);
        }

        public void Write(float value) => writer.Write(value);
        public void Write(int value) => writer.Write(value);
        public void Write(bool value) => writer.Write(value);
        public void Write(string value) => writer.Write(value);

        public void Write(Vector3 value)
        {
            writer.Write(value.x);
            writer.Write(value.y);
            writer.Write(value.z);
        }

        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        readonly BinaryReader reader;

        public NetworkReader(byte[] buffer)
        {
            reader = new BinaryReader(new MemoryStream(buffer));
        }

        public NetworkReader(NetworkWriter writer) : this(writer.ToArray()) { }

        public float ReadSingle() => reader.ReadSingle();
        public int ReadInt32() => reader.ReadInt32();
        public bool ReadBoolean() => reader.ReadBoolean();
        public string ReadString() => reader.ReadString();
        public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }

    public class NetworkIdentity : MonoBehaviour
    {
        public bool hasAuthority => true;
        public bool isServer => true;
        public bool isClient => true;
        public bool isLocalPlayer => NetworkBehaviour.localPlayer && gameObject == NetworkBehaviour.localPlayer;
    }

    // The server has authority over everything. Stand-in only: localPlayer is the local player's object,
    // which the game stand-in sets.
    public class NetworkBehaviour : MonoBehaviour
    {
        public static GameObject localPlayer;

        public bool hasAuthority => true;
        public bool isServer => true;
        public bool isClient => true;
        public bool isLocalPlayer => localPlayer && gameObject == localPlayer;
    }
}

// Stand-in for the Unity engine's networking (UnityEngine.Networking: NetworkServer, NetworkWriter,
// NetworkReader): one player who is also the server, for the mod's calls; nothing is sent; not the engine.
using System.IO;

namespace UnityEngine.Networking
{
    public sealed class NetworkServer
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

        public float ReadSingle() => reader.ReadSingle();
        public int ReadInt32() => reader.ReadInt32();
        public Vector3 ReadVector3() => new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
    }
}

// Stand-in for FishNet's serializers (FishNet.Serializing): the pooled writer the generated RPC code fills and the
// pooled reader its registered reader method reads back. Values are written as bytes and read back in order.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace FishNet.Serializing
{
    public enum AutoPackType : byte { Unpacked = 0, Packed = 1, PackedLess = 2 }

    public class PooledWriter
    {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public PooledWriter() { writer = new BinaryWriter(stream, Encoding.UTF8, true); }

        public void WriteString(string value)
        {
            writer.Write(value != null);
            if (value != null) writer.Write(value);
        }
        public void WriteBoolean(bool value) => writer.Write(value);
        public void WriteInt32(int value, AutoPackType packType = AutoPackType.Packed) => writer.Write(value);

        internal byte[] GetBytes() { writer.Flush(); return stream.ToArray(); }

        /// <summary>Gives the writer back to WriterPool.</summary>
        public void Store()
        {
            stream.SetLength(0);
            WriterPool.Return(this);
        }
    }

    public static class WriterPool
    {
        static readonly Stack<PooledWriter> pool = new Stack<PooledWriter>();
        public static PooledWriter GetWriter() => pool.Count > 0 ? pool.Pop() : new PooledWriter();
        internal static void Return(PooledWriter writer) { if (!pool.Contains(writer)) pool.Push(writer); }
    }

    public class PooledReader
    {
        readonly BinaryReader reader;

        public PooledReader(byte[] bytes) { reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8); }

        public string ReadString() => reader.ReadBoolean() ? reader.ReadString() : null;
        public bool ReadBoolean() => reader.ReadBoolean();
        public int ReadInt32(AutoPackType packType = AutoPackType.Packed) => reader.ReadInt32();
    }
}

namespace FishNet.Object.Delegating
{
    /// <summary>A generated reader for a [ServerRpc]: reads the arguments and runs the method on the server.</summary>
    public delegate void ServerRpcDelegate(Serializing.PooledReader reader, Transporting.Channel channel, Connection.NetworkConnection sender);
    /// <summary>A generated reader for an [ObserversRpc]/[TargetRpc]: reads the arguments and runs the method on a client.</summary>
    public delegate void ClientRpcDelegate(Serializing.PooledReader reader, Transporting.Channel channel);
}

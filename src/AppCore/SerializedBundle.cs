/*
 * Protobuf message with a names array (field 1) and byte-blob array (field 2).
 */
namespace AppCore
{
    [ProtoBuf.ProtoContract]
    public class SerializedBundle {
        [ProtoBuf.ProtoMember(1)]
        public string[] Names;
        [ProtoBuf.ProtoMember(2)]
        public byte[][] Blobs;
    }
}

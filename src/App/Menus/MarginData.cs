/*
 * Protobuf contract carrying a single float margin, serialized as field number 2.
 */
namespace App.Menus
{
    using ProtoBuf;

    [ProtoContract]
    public class MarginData
    {
        [ProtoMember(2)]
        public float Margin;
    }
}

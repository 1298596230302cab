namespace App.Menus
{
    using ProtoBuf;
    using System;

    [ProtoContract]
    public class ProfileFields
    {
        [ProtoMember(3)]
        public int Version = 1;
        [ProtoMember(2)]
        public string Name = string.Empty;
        [ProtoMember(1)]
        public string Value = string.Empty;
    }
}

/*
 * Protobuf contract for a nickname, edition and location; field numbers 1 to 3 fix wire identity,
 * and the defaults are empty strings and location 1.
 */
namespace App.Menus
{
    using ProtoBuf;
    using System;

    [ProtoContract]
    public class ProfileFields
    {
        [ProtoMember(3)]
        public int Location = 1;
        [ProtoMember(2)]
        public string Edition = string.Empty;
        [ProtoMember(1)]
        public string Nickname = string.Empty;
    }
}

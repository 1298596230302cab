/*
 * Serialized root of all profiles: the list and the index of the current one, which ProfileManager
 * keeps in range.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Magic.Game.Common.Profile
{
    [XmlType("Profiles")]
    public class XmlProfiles : XmlSection
    {
        [XmlAttribute] public int CurrentProfile;

        public List<XmlProfile> ProfilList;
    }
}

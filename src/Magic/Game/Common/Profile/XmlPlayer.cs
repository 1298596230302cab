/*
 * Serialized player data of one profile: names, password, social account and location. The
 * Location getter checks the stored id against the current edition's locations and picks a random
 * one when it is not among them. When the edition lists no locations it falls back to
 * DEFAULT_LOCATION. Any change made there clears OnlineSaved.
 */
using System.Linq;
using System.Xml.Serialization;
using Magic.Game.Common;
using UnityEngine;

namespace Magic.Game.Common.Profile
{
    [XmlType("Player")]
    public class XmlPlayer
    {
        public const int DEFAULT_LOCATION = 1;
        [XmlAttribute] public string Nickname;

        [XmlAttribute] public bool OnlineSaved;

        [XmlAttribute]
        public string Password;

        [XmlAttribute] public string SocialId;

        [XmlAttribute] public string SocialName;

        [XmlAttribute] public int SocialNetworkType = -1;

        private int location = -1;

        [XmlAttribute]
        public int Location
        {
            get
            {
                var locations = State.GetState<App.Services.EditionState>().Edition.Locations;
                if (locations.Length > 0)
                {
                    if (locations.Any(IsCurrentLocation))
                    {
                        return location;
                    }
                    var random = new System.Random();
                    // The last index is scaled by NextDouble and rounded, e.g. with 3 locations
                    // 0.8 gives round(1.6) = 2, the third entry.
                    int index = (int)Mathf.Round((float)random.NextDouble() * (locations.Length - 1));
                    location = locations[index].Id;
                    OnlineSaved = false;
                }
                else
                {
                    if (location != DEFAULT_LOCATION)
                    {
                        // OnlineSaved is cleared only when the default actually replaces another
                        // value.
                        OnlineSaved = false;
                    }
                    location = DEFAULT_LOCATION;
                }
                return location;
            }
            set { location = value; }
        }

        private bool IsCurrentLocation(XmlAppLocation xmlAppLocation)
        {
            return xmlAppLocation.Id == location;
        }
    }
}

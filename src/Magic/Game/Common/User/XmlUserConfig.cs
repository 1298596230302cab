/*
 * User configuration saved as XML: display and language settings, the last chosen race, sound
 * volumes, UI hints per level, and the track activation data. On first read, TrackActivation falls
 * back to the current edition's container and keeps it in ServerTrackActivation, which is then
 * written with the rest of the config.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Serialization;
using Magic.Game.Common.User;

namespace Magic.Game.Common.User
{
    [XmlType("SgPair")]
    public class SoundGroupPair
    {
        [XmlAttribute]
        public string Id;
        [XmlAttribute]
        public float Value;
    }
    
    [XmlType("UiHints")]
    public class UiHintPair
    {
        [XmlAttribute]
        public int Level;
        [XmlAttribute]
        public string State;
        public List<string> SeenHints = new List<string>();
    }

    [XmlType("UserConfig")]
    public class XmlUserConfig : XmlSection
    {
        [XmlAttribute]
        public string Language;

        [XmlAttribute]
        public int ResX;

        [XmlAttribute]
        public int ResY;

        [XmlAttribute]
        public bool Fullscreen = false;

        [XmlAttribute]
        public int RaceType;

        [XmlAttribute]
        public string TrackName;

        [XmlAttribute]
        public int Weather;

        [XmlAttribute]
        public int TournamentId = 0;

        [XmlAttribute]
        public GameMode GameMode = Magic.Game.Common.User.GameMode.DEFAULT;

        public List<string> ProfileStats = new List<string>();

        [XmlAttribute]
        public bool ShowSocialLogin = true;

        public XmlTrackActivatorContainer TrackActivation
        {
            get {
                // After the first read, both fields refer to the same container object, so changes
                // made through it also show through the edition. Being read-only, this property is
                // not itself serialized.
                return ServerTrackActivation != null ? ServerTrackActivation : (ServerTrackActivation = State.GetState<App.Services.EditionState>().Edition.TrackActivation);
            }
        }

        public XmlTrackActivatorContainer ServerTrackActivation;

        public List<SoundGroupPair> SoundVolumes = new List<SoundGroupPair>();

        public List<UiHintPair> UiHints = new List<UiHintPair>();
    }

}

/*
 * One serialized profile: its player, its achievements, and its controls and settings
 * dictionaries. The constructors create the player for a password login or for a social account.
 * The static helpers convert Unity colors to and from dash-separated r-g-b text with nine decimals
 * per channel.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace Magic.Game.Common.Profile
{
    [XmlType("Profile")]
    public class XmlProfile
    {
        public XmlAchievements Achievements = new XmlAchievements();
        public XmlDictionary Controls = new XmlDictionary();
        public XmlPlayer Player;
        public XmlDictionary Settings = new XmlDictionary();

        /// <summary>
        /// Parameterless constructor for XML deserialization; Player stays null until the
        /// serializer or the caller sets it.
        /// </summary>
        public XmlProfile()
        {
        }

        public XmlProfile(string nickname, string encodedPwd)
        {
            Player = new XmlPlayer {Nickname = nickname, Password = encodedPwd};
        }

        /// <summary>
        /// Stores the social network as its integer value and sets no password.
        /// </summary>
        public XmlProfile(string nickname, string socialId, SocialNetworkType socialNetworkType)
        {
            Player = new XmlPlayer
            {
                Nickname = nickname,
                SocialId = socialId,
                SocialNetworkType = (int) socialNetworkType
            };
        }

        /// <summary>
        /// Converts a number format string to a color object.
        /// </summary>
        /// <param name="colorString">string in the form of: <strong>Red(0-1)-Green(0-1)-Blue(0-1)</strong></param>
        /// <returns>Color object</returns>
        public static Color ColorFromString(string colorString)
        {
            // Text without a dash counts as corrupt and yields white, with a logged warning.
            if (string.IsNullOrEmpty(colorString) || !colorString.Contains("-"))
            {
                AppCore.GameLog.LogWarning("ColorFromString: Error - corrupt colorString: '" + colorString + "'", null);
                return Color.white;
            }
            string[] arrColorString = colorString.Split('-');

            var parts = new List<float>();
            // Each of the three channels falls back to 1 when its part is missing or not a number,
            // e.g. 0.5-x gives (0.5, 1, 1). Alpha is always 1, and parts past the third are
            // ignored.
            for (int i = 0; i < 3; i++)
            {
                var foundFloat = false;
                if (arrColorString.Length > i)
                {
                    float val;
                    // Parsing here and formatting in ColorToString both use the current culture's
                    // number format.
                    foundFloat = float.TryParse(arrColorString[i], out val);
                    if (foundFloat)
                    {
                        parts.Add(val);
                    }
                }
                if (!foundFloat)
                {
                    parts.Add(1);
                }
            }

            var color = new Color(parts[0], parts[1], parts[2], 1);

            return color;
        }

        /// <summary>
        /// Converts a Unity3D RGB Color object to a number format string.
        /// </summary>
        /// <param name="c">Unity3d Color</param>
        /// <returns>string in the form of: <strong>Red(0-1)-Green(0-1)-Blue(0-1)</strong></returns>
        public static string ColorToString(Color c)
        {
            // E.g. pure red gives 1.000000000-0.000000000-0.000000000.
            return c.r.ToString("F9") + "-" + c.g.ToString("F9") + "-" + c.b.ToString("F9");
        }

        [XmlIgnore]
        public bool IsDefaultProfile
        {
            // A profile is default only by its nickname, and ProfileManager removes such profiles
            // when a new one is added.
            get { return Player.Nickname == "DefaultUser"; }
        }
    }
}

/*
 * Manages the list of stored player profiles and which one is current, on top of ConfigStore.
 * GetConfig calls SetConfig with null when the list is empty and clamps CurrentProfile into range,
 * so callers get the current profile or null. Selecting, cycling and removing profiles change
 * CurrentProfile and broadcast a ProfileChange, which flags when a new profile was created.
 */
using System.Collections.Generic;
using System.Linq;
using Magic.Game.Common.Profile;
using UnityEngine;

namespace Client
{
    public class ProfileManager : App.Services.ConfigStore<XmlProfiles>
    {
        /// <summary>
        /// Hides the base GetConfig. On a missing or empty list it calls SetConfig with null before
        /// checking again, and it clamps the index, e.g. CurrentProfile 5 with 3 profiles becomes
        /// 2.
        /// </summary>
        public XmlProfile GetConfig()
        {
            if (base.GetConfig().ProfilList == null || base.GetConfig().ProfilList.Count == 0)
            {
                SetConfig((XmlProfiles) null);
            }
            if (base.GetConfig().ProfilList != null && base.GetConfig().ProfilList.Count > 0)
            {
                base.GetConfig().CurrentProfile = Mathf.Clamp(base.GetConfig().CurrentProfile, 0, base.GetConfig().ProfilList.Count - 1);
                return base.GetConfig().ProfilList[base.GetConfig().CurrentProfile];
            }
            return null;
        }

        /// <summary>
        /// Finds a profile by nickname, makes it current and stores the given password. If none
        /// matches, it appends a new profile, removes every default profile and selects the new
        /// one.
        /// </summary>
        public XmlProfile SelectProfile(string userName, string pwd)
        {
            XmlProfile xmlProfile = null;
            for (int i = 0; i < base.GetConfig().ProfilList.Count; i++)
            {
                if (base.GetConfig().ProfilList[i].Player.Nickname == userName)
                {
                    xmlProfile = base.GetConfig().ProfilList[base.GetConfig().CurrentProfile = i];
                    xmlProfile.Player.Password = pwd;
                    break;
                }
            }

            ProfileChange profileChange = new ProfileChange();

            if (xmlProfile == null)
            {
                base.GetConfig().ProfilList.Add(new XmlProfile(userName, pwd));
                base.GetConfig().CurrentProfile = base.GetConfig().ProfilList.Count - 1;

                RemoveDefaultProfiles();

                // Read by index after RemoveDefaultProfiles, because removing earlier default
                // entries shifts the new profile's position.
                xmlProfile = base.GetConfig().ProfilList[base.GetConfig().CurrentProfile];

                profileChange.IsNewProfile = true;
            }

            // Broadcast in both the found and the new case; only the new case sets IsNewProfile.
            ControlNode.Broadcast(profileChange, true);
            return xmlProfile;
        }

        public XmlProfile Save()
        {
            // Advances to the next profile and wraps around, e.g. index 2 of 3 becomes 0.
            base.GetConfig().CurrentProfile = (base.GetConfig().CurrentProfile = (base.GetConfig().CurrentProfile + 1) % base.GetConfig().ProfilList.Count);
            ControlNode.Broadcast(new ProfileChange(), true);
            return GetConfig();
        }

        public XmlProfile PreviousProfile()
        {
            // The count is added before the modulo so index 0 wraps to the last profile instead of
            // going negative, e.g. (0 - 1 + 3) % 3 = 2.
            base.GetConfig().CurrentProfile =
                (base.GetConfig().CurrentProfile = ((base.GetConfig().CurrentProfile - 1) + base.GetConfig().ProfilList.Count) % base.GetConfig().ProfilList.Count);
            ControlNode.Broadcast(new ProfileChange(), true);
            return GetConfig();
        }

        public bool HasNonDefaultProfile()
        {
            // Looks only at the first entry of the list.
            return Config != null && Config.ProfilList != null && Config.ProfilList.Count > 0 &&
                   !Config.ProfilList[0].IsDefaultProfile;
        }

        public void RemoveCurrentProfile()
        {
            base.GetConfig().ProfilList.Remove(GetConfig());
            if (base.GetConfig().ProfilList.Count > 0)
            {
                // Keeps the index in range after removal by wrapping an index past the new end,
                // e.g. 2 with 2 profiles left becomes 0.
                base.GetConfig().CurrentProfile %= base.GetConfig().ProfilList.Count;
            }
            ControlNode.Broadcast(new ProfileChange(), true);
        }

        public XmlProfile UpdateCurrentProfile(string userName, string pwd)
        {
            // Indexes the list directly, without the empty-list handling and clamping done in
            // GetConfig.
            XmlProfile xmlProfile = base.GetConfig().ProfilList[base.GetConfig().CurrentProfile];
            xmlProfile.Player.Nickname = userName;
            xmlProfile.Player.Password = pwd;
            return xmlProfile;
        }

        /// <summary>
        /// After each removal the loop index steps back so the element shifted into that slot is
        /// checked. CurrentProfile is lowered when an entry before it is removed, so it keeps
        /// pointing at the same profile.
        /// </summary>
        private void RemoveDefaultProfiles()
        {
            for (int num = 0; num < base.GetConfig().ProfilList.Count; num++)
            {
                if (base.GetConfig().ProfilList[num].IsDefaultProfile)
                {
                    base.GetConfig().ProfilList.RemoveAt(num);
                    if (num < base.GetConfig().CurrentProfile)
                    {
                        base.GetConfig().CurrentProfile--;
                    }
                    num--;
                }
            }
        }

        public class ProfileChange
        {
            public bool IsNewProfile;
        }
    }
}

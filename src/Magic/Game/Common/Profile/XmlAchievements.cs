/*
 * Keeps the set of triggered achievement ids of a profile and stores it in the Triggered attribute
 * as Base64 of UTF-8 text, with each id followed by a semicolon. The set is decoded lazily on
 * first use, and adding an id re-encodes the whole set. ApplyTriggeredAchievements adds each
 * triggered id not yet among the AchievementManager definitions as a level-1 entry, then refreshes
 * the manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using App.Ipc;
using App.Services;
using UnityEngine;

namespace Magic.Game.Common.Profile
{
    [XmlType("Achievements")]
    public class XmlAchievements
    {
        [XmlAttribute] public string Triggered;

        /// <summary>
        /// Null until EnsureLoaded decodes Triggered; after that the set is the source, and
        /// Triggered is rewritten from it.
        /// </summary>
        private HashSet<int> triggeredIds;

        public void AddTriggeredAchievement(int type)
        {
            EnsureLoaded();
            if (!triggeredIds.Contains(type))
            {
                triggeredIds.Add(type);
                string text = string.Empty;
                // E.g. ids 3 and 7 give the text 3;7; before encoding, in the set's enumeration
                // order.
                foreach (int current in triggeredIds)
                {
                    text = text + current + ";";
                }
                Triggered = Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
            }
            // Runs even when the id was already present, so the manager is refreshed on every
            // call.
            ApplyTriggeredAchievements();
        }

        public void ApplyTriggeredAchievements()
        {
            EnsureLoaded();
            if (triggeredIds.Count > 0)
            {
                List<PairEntry> definitions = State.GetState<AchievementManager>().AchievementDefinitions;
                foreach (int current in triggeredIds)
                {
                    // Ids already defined, at any level, are left as they are.
                    if (!definitions.Any(entry => entry.Id == current))
                    {
                        PairEntry achievementItem = new PairEntry(current, 1);
                        AppCore.GameLog.A(LogCat.ACHIEVEMENTS, "adding triggered achievement from profile for display: " +
                                                    achievementItem.Id + " " + achievementItem.Level);
                        definitions.Add(achievementItem);
                    }
                }
            }
            State.GetState<AchievementManager>().Refresh();
        }

        public bool HasTriggeredAchievement(int id)
        {
            EnsureLoaded();
            return triggeredIds.Contains(id);
        }

        private void EnsureLoaded()
        {
            if (triggeredIds == null)
            {
                triggeredIds = new HashSet<int>();
                LoadTriggered();
            }
        }

        private void LoadTriggered()
        {
            triggeredIds.Clear();
            if (!string.IsNullOrEmpty(Triggered))
            {
                string text = Encoding.UTF8.GetString(Convert.FromBase64String(Triggered));
                string[] array = text.Split(';');
                for (int i = 0; i < array.Length; i++)
                {
                    // Skips the empty piece after the trailing semicolon.
                    if (array[i].Length > 0)
                    {
                        triggeredIds.Add(Convert.ToInt32(array[i]));
                    }
                }
            }
        }
    }
}

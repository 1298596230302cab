/*
 * Shows queued achievement popups one at a time, each for five seconds. OnEnable2 shows the first
 * id from PendingAchievementIds. Update counts remainingTime down and moves to the next id when it
 * runs out, and calls j() once the queue is empty. Ids with no triggered-achievement config entry
 * are logged and skipped.
 */
using System.Collections.Generic;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace Client
{
    public class AchievementPopupState : State
    {
        /// <summary>
        /// Seconds each popup stays visible before ShowNext is tried again.
        /// </summary>
        private const float DisplayDuration = 5;
        public Image ImageIcon;
        public Label LabelTitle;
        public Text TextDesc;
        private float remainingTime;
        public Queue<int> PendingAchievementIds = new Queue<int>();

        public override void OnEnable2()
        {
            base.OnEnable2();
            ShowNext();
        }

        /// <summary>
        /// Returns false without touching the timer when the queue is empty; otherwise it resets
        /// the timer, takes the next id and fills the layout. An unknown id recurses to the
        /// following one, so a run of unknown ids is skipped in one call, and j() is called from
        /// here when none remain.
        /// </summary>
        private bool ShowNext()
        {
            if (PendingAchievementIds.Count == 0)
            {
                return false;
            }
            remainingTime = DisplayDuration;
            int num = PendingAchievementIds.Dequeue();
            XmlAppTriggeredAchievement triggered = ConfigApp.Get<XmlAppSectionAchievements>().GetTriggered(num);
            if (triggered != null)
            {
                SetLayout(GuiReader.Read(this, "StateAchievementPopup"));
                GetLayout().Show();
                var iconUrl = "Gui/Textures/" + triggered.Icon + ".png";
                var iconTex = global::b.TextureLoader.Load(this, iconUrl) as global::UnityEngine.Texture2D;
                ImageIcon.SetTexture(iconTex);
                // The layout's title text holds a %a% placeholder, which is replaced by the
                // localized name keyed by the achievement Id.
                LabelTitle.A(LabelTitle.GetLabel().Replace("%a%", Audio.Localizer.B("AchievementTri" + triggered.Id)));
                TextDesc.A(Audio.Localizer.B("AchievementTriDesc" + triggered.Id));
            }
            else
            {
                AppCore.GameLog.LogError(LogCat.DEFAULT, "StateAchievementPopup: XmlAppTriggeredAchievement with Id " + num + " not found");
                if (ShowNext())
                {
                    return true;
                }
                j();
                return false;
            }
            return true;
        }

        public override void Update()
        {
            base.Update();
            remainingTime -= global::UnityEngine.Time.deltaTime;
            // ShowNext is only reached after the timer expires, and a false result means the queue
            // is drained.
            if (remainingTime <= 0 && !ShowNext())
            {
                j();
            }
        }
    }
}

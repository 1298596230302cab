/*
 * Shows the credits layout, scrolls its text upward and leaves through ChangeState(qC) on the back
 * button, the back key, a click on CanvasClickArea, or once the text has scrolled fully off the
 * top of the screen. OnEnable2 loads the layout, fills the revision label, puts the layout's
 * "Text" control into the texts list and hooks UpdateTextPositions into the layout's update. C
 * then advances the shared scrollOffset each frame and repositions the text.
 */
namespace App.Menus {
    using System.Collections.Generic;
    using Magic.Gui.Unity.Controls;
    using Magic.Gui.Unity.Reader;

    public class CreditsState : State {
        public Button ButtonBack;
        public Canvas CanvasClickArea;
        public Text TextRevision;

        // Private values

        private float scrollSpeed;
        private LinkedList<Text> texts;
        /// <summary>
        /// Distance in pixels the text has risen since OnEnable2 reset it to zero.
        /// </summary>
        private float scrollOffset;

        public override void OnEnable2() {
            SetLayout(GuiReader.Read(this, "StateMenuCredits"));
            GetLayout().Show();
            ButtonBack.Clicked = OnBackClicked;
            string revision = GetState<b.AppConfigLoader>().BuildInfo.SvnRevision;
            // The main bundle version is appended only when UpdateManager reports one, giving
            // "<revision> v<version>".
            if (GetState<App.Ipc.UpdateManager>().HasVersion()) {
                revision = revision + " v" + GetState<App.Ipc.UpdateManager>().GetMainBundleVersion();
            }

            TextRevision.A(revision);
            Control content = GetLayout() as Control;
            if (content != null) {
                texts = new LinkedList<Text>();
                texts.AddFirst(content.GetControlById<Text>("Text"));
                content.OnUpdate = UpdateTextPositions;
            }

            scrollOffset = 0f;
            scrollSpeed = UnityEngine.Screen.height*0.1f;
            UpdateTextPositions();
        }

        public override void HandleBackKey(ref bool handled) {
            handled = true;
            ChangeState(qC);
        }

        public override void C() {
            base.C();
            scrollOffset += UnityEngine.Time.deltaTime*scrollSpeed;
            UpdateTextPositions();
            if (UnityEngine.Input.GetMouseButtonDown(0) && CanvasClickArea.IsMouseOver()) {
                ChangeState(qC);
            }
        }

        private void UpdateTextPositions() {
            bool visible = false;
            Text text;
            using (LinkedList<Text>.Enumerator enumerator = texts.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    text = enumerator.Current;
                    // Every text gets the same Y, which starts at the screen height and drops by
                    // scrollOffset; with height 1080 and offset 100 the Y is 980.5.
                    text.SetY(UnityEngine.Screen.height - scrollOffset + 0.5f);
                    // A text still counts as visible while its bottom edge, y plus height, is
                    // above zero.
                    visible |= text.GetRect().y + text.GetRect().height > 0f;
                }
            }

            // Once no text is visible the credits have run out and the state changes to qC without
            // user input.
            if (!visible) {
                ChangeState(qC);
            }
        }

        private void OnBackClicked(Button button) {
            ChangeState(qC);
        }
    }
}

/*
 * Controls-options screen that lets the player swipe horizontally through copies of the input
 * controller's control schemes, one page per scheme. OnEnable2 reads the layout, builds one
 * SwipeItem per scheme and wires the swipe animator, the button and the slider. Tick then drives
 * the swiper and two animations paced by elapsed time: a rocking of the selected scheme image
 * between -20 and 20 degrees, and a fade of the camera-tilt and sensitivity panels. UpdateDisplay
 * turns both animations on only while the selected scheme is a TiltControl. OnDisable2 stores the
 * controller settings and drops the item list, which the next OnEnable2 rebuilds.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Magic.Gui.Unity.Controls;
using Magic.Gui.Unity.Reader;

namespace App.Skiing
{
	public class ControlsOptions : State
	{
		/// <summary>
		/// Empty message type that OnDisable2 broadcasts when the stored control settings changed.
		/// </summary>
		public class SaveCommand
		{
		}
		private const float FadeDuration = 0.3f;
		private const float TiltAngle = 20.0f;
		private const float TiltDuration = 0.8f;
		private bool camTilt = false;
		public Button ButtonCamTilt;
		public Canvas CanvasCamTilt;
		public Canvas CanvasContent;
		public Canvas CanvasSensitivity;
		public Canvas CanvasSwipe;
		public Canvas CanvasSwipeContent;

		/// <summary>
		/// One swipe page: the cloned scheme, its name, its duplicated page canvas and the scheme
		/// image.
		/// </summary>
		public struct SwipeItem
		{
			public global::App.Menu.ControlBase Scheme;

			public string SchemeName;

			public global::Magic.Gui.Unity.Controls.Canvas Canvas;

			public global::Magic.Gui.Unity.Controls.Image Image;

			public int Index;
		}

		/// <summary>
		/// Item on the current swipe page, set by OnSwipePageChanged; UpdateTilt, ToggleCamTilt,
		/// ApplySensitivity and UpdateDisplay all act on it.
		/// </summary>
		public SwipeItem selectedItem;

		public Label LabelCamTiltValue;

		public Slider SliderSensitivity;
		private bool tiltReversed = false;
		/// <summary>
		/// Fade goal, 1 when the selected scheme is a TiltControl and 0 otherwise; UpdateFade moves
		/// fadeValue toward it.
		/// </summary>
		private float fadeTarget;

		private float fadeValue;
		private RaceState raceState;
		private XmlDictionary controlsConfig;
		/// <summary>
		/// Rocking position in -1..1, multiplied by TiltAngle to get the image rotation in degrees.
		/// </summary>
		private float tiltValue;
		private bool tiltAnimating;
		private Client.SwipeAnimator swipeAnimator;

		private List<SwipeItem> items;
		/// <summary>
		/// Time of the previous Tick; -1 marks that no Tick has run yet, so the first delta is 0.
		/// </summary>
		private float lastTime;
		/// <summary>
		/// True when the controls config was already marked as saved online at enable time.
		/// </summary>
		private bool onlineSaved = false;

		public bool CamTilt
		{
			get { return this.camTilt; }
		}

		public List<SwipeItem> Items
		{
			get { return this.items; }
		}

		public override void OnDisable2()
		{
			var scene = this.raceState.GetInputController();

			if (scene != null)
			{
				// StoreSettings reports whether anything changed, and only then is the physics
				// layout rebuilt from the selected scheme and SaveCommand broadcast.
				var changed = scene.StoreSettings();

				if (changed)
				{
					this.raceState.Physics.CreateLayout(scene.GetSelectedScheme());
					ControlNode.Broadcast(new SaveCommand(), true);
				}

				// A config already marked as saved online keeps that mark only when nothing
				// changed; otherwise it is flagged as not saved.
				if (this.onlineSaved)
				{
					this.controlsConfig.OnlineSaved = !changed;
				}
			}

			// BuildItems rebuilds the items on the next OnEnable2.
			this.items.Clear();
			this.items = null;
			base.OnDisable2();
		}

		public override void OnEnable2()
		{
			base.OnEnable2();
			this.controlsConfig = State.GetState<Client.ProfileManager>().GetConfig().Controls;
			this.onlineSaved = this.controlsConfig.OnlineSaved.HasValue && this.controlsConfig.OnlineSaved.Value;
			this.raceState = State.GetState<RaceState>();
			// The layout is read before any of the public control fields are used below.
			this.SetLayout((global::Magic.Gui.Unity.Reader.GuiReader.Read(this, "StateGameRaceOptionsControls")));
			// Each resize lays out the swipe pages again through ResetSwipe.
			this.GetLayout().Resized = new Action(this.ResetSwipe);
			// The panels start hidden with fade at 0; ResetSwipe or UpdateFade reveals them for a
			// tilt scheme.
			this.CanvasSensitivity.Visible = this.CanvasCamTilt.Visible = false;
			this.fadeValue = 0.0f;
			// The items must exist before the swipe animator is created over CanvasSwipe.
			this.BuildItems();
			this.swipeAnimator = new Client.SwipeAnimator(this.CanvasSwipe, global::App.Menus.AnimatorBase.SwipeAxis.Horizontal);
			this.swipeAnimator.OnPageChanged = this.OnSwipePageChanged;
			this.swipeAnimator.OnItemTapped = this.OnSwipeItemTapped;
			this.tiltReversed = false;
			// Rocking starts halfway toward the positive end and heads upward, since tiltReversed
			// is false.
			this.tiltValue = 0.5f;
			this.lastTime = -1f;
			this.camTilt = this.raceState.GetInputController().GetCameraTilt();
			this.ButtonCamTilt.Clicked = this.OnCamTiltClicked;
			this.SliderSensitivity.ValueChanged = this.OnSensitivityChanged;
		}

		public override void Tick()
		{
			base.Tick();

			// The swiper only advances while the content canvas is shown and the state is not
			// obscured.
			if (this.swipeAnimator != null && this.CanvasContent != null && this.CanvasContent.Visible && !this.IsObscured())
			{
				this.swipeAnimator.Update();
			}

			if (this.lastTime < 0f)
			{
				this.lastTime = global::AppCore.GameLog.GetTime();
			}

			// delta is the GetTime difference since the previous Tick, and it paces both
			// animations.
			float delta = global::AppCore.GameLog.GetTime() - this.lastTime;
			this.lastTime = global::AppCore.GameLog.GetTime();
			this.UpdateTilt(delta);
			this.UpdateFade(delta);
		}

		protected void ResetSwipe()
		{
			// Needs at least one item; the first item is the fallback when no index matches the
			// controller's selected index.
			var selected = this.Items[0];

			for (int index = 0; index < this.Items.Count; index++)
			{
				var item = this.Items[index];
				// Pages sit side by side, each at its index times its own width.
				item.Canvas.SetX(index * item.Canvas.GetRect().width);

				if (index == this.raceState.GetInputController().GetSelectedIndex())
				{
					selected = this.Items[index];
				}
			}

			this.swipeAnimator.Activate();
			bool isTilt = (selected.Scheme is global::App.Menu.TiltControl);
			this.CanvasSensitivity.Visible = this.CanvasCamTilt.Visible = isTilt;
			// The fade snaps straight to its end value here instead of animating.
			this.fadeValue = isTilt ? 1 : 0;
			this.swipeAnimator.GetPosition(selected.Canvas);
			this.UpdateDisplay();
		}

		private void UpdateTilt(float delta)
		{
			if (this.tiltAnimating)
			{
				// At either clamped end the direction flips, so the value swings back and forth
				// between -1 and 1. Example with TiltDuration 0.8 and delta 0.1: each step is
				// 0.125, so from 0.5 the value reaches 1.0 after four ticks and then heads down,
				// and a full sweep from -1 to 1 takes 1.6.
				if (this.tiltValue == 1f || this.tiltValue == -1f)
				{
					this.tiltReversed = !this.tiltReversed;
				}

				this.tiltValue = UnityEngine.Mathf.Clamp(this.tiltValue + (delta / ControlsOptions.TiltDuration) * ((this.tiltReversed ? -1 : 1)), -1, 1);
				this.selectedItem.Image.SetRotation(this.tiltValue * ControlsOptions.TiltAngle, true);
			}
		}

		private void UpdateFade(float delta)
		{
			bool fading = (this.fadeTarget != this.fadeValue);

			if (fading)
			{
				// fadeTarget is only ever 0 or 1, so the clamp lands exactly on it and the fade
				// stops; each step is delta/0.3, so a delta of 0.1 moves about a third.
				int direction = this.fadeTarget > this.fadeValue ? 1 : -1;
				this.fadeValue = UnityEngine.Mathf.Clamp(this.fadeValue + (delta / ControlsOptions.FadeDuration) * direction, 0, 1);
				this.SetAlpha(this.CanvasCamTilt, this.fadeValue);
				this.SetAlpha(this.CanvasSensitivity, this.fadeValue);
			}
		}

		private void ToggleCamTilt()
		{
			if (this.selectedItem.Scheme is global::App.Menu.TiltControl)
			{
				this.camTilt = !this.camTilt;
				this.UpdateDisplay();
			}
		}

		private void OnSwipeItemTapped(Control control, UnityEngine.Vector2 position)
		{
			// Tapping any page broadcasts an Escape key press to the control tree.
			if (control != null)
			{
				var keyPress = new global::AppCore.EscapeKeyPress();
				ControlNode.Broadcast(keyPress, true);
			}
		}

		private void OnSwipePageChanged(int index, int previousIndex)
		{
			// selectedItem is refreshed even when the page did not change, but the display only on
			// a real change.
			this.selectedItem = this.Items[index];

			if (index == previousIndex)
			{
				return;
			}

			this.UpdateDisplay();
		}

		private void ApplySensitivity()
		{
			if (this.selectedItem.Scheme is global::App.Menu.TiltControl)
			{
				(this.selectedItem.Scheme as global::App.Menu.TiltControl).SetSensitivity(this.SliderSensitivity.Value);
			}
		}

		private void BuildItems()
		{
			// The layout's "CanvasControl" canvas is a hidden template, duplicated once for each
			// of the input controller's schemes.
			this.items = new List<SwipeItem>();
			Control layout = this.GetLayout();
			Canvas template = layout.GetControlById<Magic.Gui.Unity.Controls.Canvas>("CanvasControl");
			template.Visible = false;

			foreach (var scheme in this.raceState.GetInputController().GetSchemes())
			{
				var canvas = (Canvas) template.Duplicate(true);
				this.CanvasSwipeContent.AddControl(canvas);
				canvas.Visible = true;
				canvas.SetName("Content" + scheme.ControlName);
				var image = canvas.GetControlById<Magic.Gui.Unity.Controls.Image>("ImageControls");
				// The texture path is built from the scheme's ControlName.
				image.SetTexture(global::b.TextureLoader.Load(this, "Gui/Textures/Scheme_" + scheme.ControlName + ".png") as UnityEngine.Texture2D);
				var item = default(SwipeItem);
				// The item holds the result of scheme.Clone(), not the controller's scheme object.
				item.Scheme = (global::App.Menu.ControlBase) scheme.Clone();
				item.SchemeName = scheme.ControlName;
				item.Canvas = canvas;
				item.Canvas.Visible = true;
				item.Image = image;
				this.Items.Add(item);
			}
		}

		private void SetAlpha(Control control, float alpha)
		{
			// Applied to the whole subtree; a control is visible only while its alpha is above
			// zero.
			control.Tint.a = alpha;
			control.Visible = alpha > 0f;

			foreach (var child in control.GetChildren())
			{
				this.SetAlpha(child, alpha);
			}
		}

		private void UpdateDisplay()
		{
			// Also drives the animations: a tilt scheme fades the panels in and rocks the image,
			// while any other scheme fades them out and resets the image rotation to 0.
			this.LabelCamTiltValue.SetText(global::Audio.Localizer.Translate(this.camTilt ? "On" : "Off"));
			var scheme = this.selectedItem.Scheme;
			this.fadeTarget = scheme is global::App.Menu.TiltControl ? 1 : 0;

			if (scheme is global::App.Menu.TiltControl)
			{
				this.SliderSensitivity.Value = (scheme as global::App.Menu.TiltControl).IsSingleAxis();
				this.tiltAnimating = true;
			}
			else
			{
				this.tiltAnimating = false;
				this.selectedItem.Image.SetRotation(0f, true);
			}
		}

		private void OnCamTiltClicked(Button button)
		{
			this.ToggleCamTilt();
		}

		private void OnSensitivityChanged(Slider slider)
		{
			this.ApplySensitivity();
		}
	}
}

/*
 * Slides a canvas panel between hidden and shown positions over 0.25 seconds, driven by its
 * button. Toggle sets a target direction. Update, called every frame, moves progress between 0
 * (hidden) and 1 (shown), places the canvas and the optional arrow, and clears the target at
 * either end. The positions stay 0 until one Update call with force. The state helpers block
 * input, toggle, and act after the same 0.25 seconds.
 */
namespace App.Services
{
	using System;
	using UnityEngine;
	using Magic.Gui.Unity.Controls;
	using AppCore;
	using Canvas = Magic.Gui.Unity.Controls.Canvas;
	public class PanelToggle
	{
	   private const float TransitionDuration = 0.25f;
	
	   /// <summary>
	   /// Null when idle, true while sliding in, false while sliding out.
	   /// </summary>
	   private bool? targetShown;
	
	   private float hiddenY;
	
	   private float shownY;
	
	   private Action<float> onLayout;
	
	   private float progress;
	
	   private Button toggleButton;
	
	   private Action onToggle;
	
	   private Canvas canvas;
	
	   private Control arrow;
	
	   private float lastTime;
	
	   public PanelToggle(Button button, Canvas panel, Control indicator = null, Action toggled = null, Action<float> layoutChanged = null)
	   {
	      canvas = panel;
	      toggleButton = button;
	      arrow = indicator;
	      toggleButton.Clicked = OnButtonClicked;
	      onToggle = toggled;
	      canvas.aAZ = false;
	      onLayout = layoutChanged;
	      lastTime = -1f;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public bool IsHidden()
	   {
	      return 0f == progress;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public bool IsTransitioning()
	   {
	      return progress > 0f && progress < 1f;
	   }
	
	   [System.Runtime.CompilerServices.SpecialName()]
	   public bool IsShown()
	   {
	      return 1f == progress;
	   }
	
	   public void AddChildState<T>(State state) where T : State
	   {
	      state.BlockInput(true);
	      Toggle();
	      state.Scheduler.ScheduleSeconds(delegate
	      {
	         state.BlockInput(false);
	         state.AddChild<T>();
	      }, TransitionDuration);
	   }
	
	   public bool TryToggle()
	   {
	      if (1f == progress)
	      {
	         targetShown = false;
	         canvas.aAZ = true;
	         return true;
	      }
	
	      return false;
	   }
	
	   public void Toggle()
	   {
	      // When idle, the target is shown if the panel is fully hidden and hidden otherwise; in
	      // mid-slide the direction reverses.
	      targetShown = !targetShown.HasValue ? 0f == progress : ((bool?)!targetShown);
	      canvas.aAZ = true;
	      if (null != onToggle)
	      {
	         onToggle();
	      }
	   }
	
	   public void ChangeState<T>(State state) where T : State
	   {
	      state.BlockInput(true);
	      Toggle();
	      state.Scheduler.ScheduleSeconds(delegate
	      {
	         state.BlockInput(false);
	         state.ChangeState<T>();
	      }, TransitionDuration);
	   }
	
	   public void ShowThen(State state, Action callback)
	   {
	      state.BlockInput(true);
	      if (TryToggle())
	      {
	         state.Scheduler.ScheduleSeconds(delegate
	         {
	            state.BlockInput(false);
	            callback();
	         }, TransitionDuration);
	      }
	      else
	      {
	         state.BlockInput(false);
	         callback();
	      }
	   }

	   public void Update(bool force)
	   {
	      if (lastTime < 0)
	      {
	         lastTime = GameLog.GetTime();
	      }
	
	      var tdt = GameLog.GetTime() - lastTime;
	      lastTime = GameLog.GetTime();
	
	      if (null == canvas || null == toggleButton)
	      {
	         return;
	      }
	
	      // While shown or sliding in, any key or mouse press outside both the panel and its
	      // button sends the panel back.
	      if ((targetShown == true) || progress == 1)
	      {
	         if (Input.anyKey && false == canvas.IsMouseOver() && false == toggleButton.IsMouseOver())
	         {
	            Toggle();
	         }
	      }
	      
	      if (false == targetShown.HasValue && false == force)
	      {
	         return;
	      }
	
	      if (false == force)
	      {
	         // Clamping puts the ends at exactly 0 and 1, so the equality checks work. At 60
	         // frames per second each step is about 0.067, about 15 frames per slide; the first
	         // Update measures no elapsed time.
	         progress = Mathf.Clamp01(progress + (tdt / TransitionDuration) * (!targetShown.Value ? -1 : 1));
	      }
	      else
	      {
	         // A forced call captures the layout instead of animating: hidden at the screen
	         // height, shown at the canvas's current y, reported through onLayout.
	         hiddenY = Screen.height;
	         shownY = canvas.GetRect().y;
	         if (null != onLayout)
	         {
	            onLayout(shownY);
	         }
	      }
	
	      if (targetShown.HasValue)
	      {
	         if (0 == progress || 1 == progress)
	         {
	            targetShown = null;
	         }
	      }
	
	      // Linear blend: with a screen height of 800, a shownY of 500 and progress 0.5, the panel
	      // sits at 650.
	      canvas.SetY(hiddenY * (1f - progress) + shownY * progress);
	      canvas.aAZ = !(0 == progress);
	      if (null != arrow)
	      {
	         arrow.SetRotation(progress * 180f, true);
	      }
	   }
	
	   private void OnButtonClicked(Button button)
	   {
	      Toggle();
	   }
	}
}

using AppCore;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace App.Menus
{
  /// <summary>
  /// Base class for animations of a single UI control inside a canvas.
  /// </summary>
  public class AnimatorBase
  {
    #region Fields
    public bool ScaleItems;
    protected bool ResetRequested;
    protected Canvas Viewport;
    protected Vector2 StartPosition;
    protected Rect ClickArea;
    protected bool InvertAxis;
    protected bool IsActive;
    protected SwipeAxis Direction;
    protected Canvas RootCanvas;
    protected DragState Current;
    protected DragState Previous;
    protected float LastTime;
    #endregion

    #region Enums
    /// <summary>
    /// The state of a touch or mouse drag.
    /// </summary>
    protected class DragState
    {
      public bool IsPressed;
      public float Velocity;
      public bool IsSnapping;
      public DragDirection Direction;
      public DragPhase Phase;
      public float Elapsed;
      public Vector2 Position = Vector2.zero;

      /// <summary>
      /// Mouse or touch id indentified to belong to this system
      /// </summary>
      public int TouchId = -1;
      public Vector2 Delta = Vector2.zero;
      public Vector2 StartPoint = Vector2.zero;
      public Vector2 LastPoint = Vector2.zero;

      public void CopyFrom(DragState other)
      {
        Position = other.Position;
        Direction = other.Direction;
        TouchId = other.TouchId;
        IsPressed = other.IsPressed;
        Velocity = other.Velocity;
        Delta = other.Delta;
        StartPoint = other.StartPoint;
        Phase = other.Phase;
        LastPoint = other.LastPoint;
        Elapsed = other.Elapsed;
        IsSnapping = other.IsSnapping;
      }
    }

    /// <summary>
    /// The direction to swipe, if the touch/mouse control moves from the initial touch/mouse position.
    /// </summary>
    protected enum DragDirection
    {
      /// <summary>
      /// Backward and BackwardAlt share -1, and Forward and ForwardAlt share 1, so comparisons and
      /// switches cannot tell the aliases apart.
      /// </summary>
      Backward = -1,
      Forward = 1,
      BackwardAlt = -1,
      ForwardAlt = 1
    }

    /// <summary>
    /// The touch/mouse event typedef.
    /// </summary>
    protected enum DragPhase
    {
      None = 0,
      Pressed = 1,
      Dragging = 2,
      Released = 3,
      Snapping = 4
    }

    /// <summary>
    /// The kind of animation for this instance.
    /// </summary>
    public enum SwipeAxis
    {
      Horizontal = 0,
      Vertical = 1
    }
    #endregion

    #region Callbacks
    public AnimatorBase(Canvas owner, SwipeAxis type = SwipeAxis.Horizontal)
    {
      Direction = type;

      RootCanvas = owner;
      Viewport = RootCanvas;

      // Negative value marks "no frame yet". The first Update sets LastTime to now, which gives a
      // zero delta, and UpdateStep ignores a zero delta.
      LastTime = -1.0f;

      ResetRequested = false;

      Current = new DragState();
      Previous = new DragState();

      ScaleItems = true;

      // iOS and Android read touches through UpdateTouch. Every other platform reads mouse button
      // 0 through UpdateMouse.
      InvertAxis = Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android;
    }
    #endregion

    #region Methods
    protected float GetPosition(Control ctrl)
    {
      if (Direction == SwipeAxis.Horizontal)
        return ctrl.GetRect().x;
      else
        return ctrl.GetRect().y;
    }

    protected float GetSize(Control ctrl)
    {
      if (Direction == SwipeAxis.Horizontal)
        return ctrl.GetRect().width;
      else
        return ctrl.GetRect().height;
    }

    protected float GetAxisValue(Vector2 vec)
    {
      return Direction != SwipeAxis.Horizontal ? vec.y : vec.x;
    }

    /// <summary>
    /// Activates the animator and stores the area that accepts input.
    /// </summary>
    public virtual void Activate()
    {
      IsActive = true;
      // ClickArea is captured only here, so later moves or resizes of the viewport are not seen
      // until Activate runs again.
      ClickArea = Viewport.GetRect();
    }

    /// <summary>
    /// A callback function that is executed when a touch/mouse button is moved horizontally from its reference position.
    /// </summary>
    protected virtual void OnHorizontalDragBase(float deltaTime)
    {
    }

    /// <summary>
    /// A callback function that is executed when a touch/mouse button is moved vertically from its reference position.
    /// </summary>
    protected virtual void OnVerticalDragBase(float deltaTime)
    {
    }

    /// <summary>
    /// Set the event, if the mouse or the touch position was moved.
    /// </summary>
    /// <param name="deltaTime">Time in seconds since last call.</param>
    protected virtual void ApplyDrag(float deltaTime)
    {
      // Elapsed grows only while the phase is Dragging.
      Current.Elapsed += deltaTime;

      if (Direction == SwipeAxis.Horizontal)
        OnHorizontalDragBase(deltaTime);
      else
        OnVerticalDragBase(deltaTime);
    }

    /// <summary>
    /// A callback function that is executed when there is no input.
    /// </summary>
    protected virtual void OnIdle(float deltaTime)
    {
    }

    /// <summary>
    /// A callback function that is executed when a touch/mouse button is released.
    /// </summary>
    protected virtual void OnDragRelease(float seconds)
    {
    }

    /// <summary>
    /// A callback function that is executed while the content snaps to an element.
    /// </summary>
    protected virtual void OnDragStep(float deltaTime)
    {
    }

    /// <summary>
    /// A callback function that is executed when a touch/mouse button is pressed.
    /// </summary>
    protected virtual void OnDragStart(float deltaTime)
    {
    }

    /// <summary>
    /// The update function for the scroll animation.
    /// </summary>
    public virtual void Update()
    {
      // LastTime is not advanced while inactive, so once it has been set, the first delta after
      // reactivation spans the whole inactive period.
      if (!IsActive)
        return;

      if (LastTime < 0)
        LastTime = GameLog.GetTime();

      float deltaTime = (GameLog.GetTime() - LastTime);
      LastTime = GameLog.GetTime();

      // Reset the drag state
      if (ResetRequested)
      {
        // A reset uses up the whole frame: no input is read and no step runs. Phase, Position,
        // LastPoint, Velocity and IsSnapping keep their values.
        ResetRequested = false;

        Current.IsPressed = false;
        Current.StartPoint = Vector2.zero;
        Current.Delta = Vector2.zero;
        Current.Elapsed = 0.0f;
        // default(DragDirection) is 0, which matches no named member.
        Current.Direction = default(DragDirection);
        Current.TouchId = -1;

        return;
      }

      if (InvertAxis)
        UpdateTouch();
      else
        UpdateMouse();

      // Execute animation, even if we processed the mouse input callbacks...
      UpdateStep(deltaTime);
    }

    /// <summary>
    /// Execute animation or calculation based on the actual state.
    /// </summary>
    public virtual void UpdateStep(float deltaTime)
    {
      // A zero delta also skips the copy into Previous, so Previous still holds the last stepped
      // state.
      if (deltaTime == 0.0f)
        return;

      // Animations based on states
      if (Current.Phase == DragPhase.None)
        OnIdle(deltaTime);
      else if (Current.Phase == DragPhase.Pressed)
        OnDragStart(deltaTime);
      else if (Current.Phase == DragPhase.Dragging)
        ApplyDrag(deltaTime);
      else if (Current.Phase == DragPhase.Released)
        OnDragRelease(deltaTime);
      else if (Current.Phase == DragPhase.Snapping)
        OnDragStep(deltaTime);

      // Note the last state
      Previous.CopyFrom(Current);
    }

    /// <summary>
    /// Iterate states if in mouse mode
    /// </summary>
    private void UpdateMouse()
    {
      // If still clicked and release click...
      if (Current.IsPressed && Input.GetMouseButtonUp(0))
      {
        // Release is checked before press, so a release and a new press in the same frame yield
        // only the release.
        Current.Phase = DragPhase.Released;
        Current.Position = Control.GetMousePosition();
        Current.IsPressed = false;
      }
      // The press button event
      // The Rect ClickArea defines the zone that will activate mouse control
      else if (Input.GetMouseButtonDown(0) && ClickArea.Contains(Control.GetMousePosition()))
      {
        // Delta is not cleared here, so during the Pressed frame it still holds the previous
        // drag's offset.
        Current.Phase = DragPhase.Pressed;
        Current.Position = Control.GetMousePosition();
        Current.StartPoint = Current.Position;
        Current.LastPoint = Current.Position;
        Current.IsPressed = true;
      }
      else if (Current.IsPressed) // if the button is down...
      {
        // Pressed lasts exactly one mouse update; the next one turns it into Dragging.
        Current.Phase = DragPhase.Dragging;
        Current.Position = Control.GetMousePosition();
        Current.Delta = Current.Position - Current.StartPoint;
      }
    }

    /// <summary>
    /// Iterate states if in touch mode
    /// </summary>
    private void UpdateTouch()
    {
      foreach (Touch touch in RootNode.TouchInputs)
      {
        Vector2 pos = touch.position;
        // Despite its name, phase holds the finger id that identifies the tracked touch.
        int phase = touch.fingerId;

        if ((touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled))
        {
          // Get the touch you want to process...           
          if ((touch.phase == TouchPhase.Began && ClickArea.Contains(Control.GetMousePosition())) || phase == Current.TouchId)
          {
            // Any new touch that begins inside ClickArea takes over tracking, even while another
            // finger is tracked. Touch mode never sets IsPressed.
            Current.TouchId = phase;

            if (touch.phase == TouchPhase.Began)
            {
              Current.Phase = DragPhase.Pressed;
              Current.Position = pos;
              Current.StartPoint = pos;
              Current.LastPoint = pos;
            }
            else if (Current.Phase == DragPhase.Pressed || Current.Phase == DragPhase.Dragging)
            {
              Current.Phase = DragPhase.Dragging;
              Current.Delta = pos - Current.StartPoint;
              Current.Position = pos;
            }
          }
        }
        else if (phase == Current.TouchId)
        {
          if (Current.Phase == DragPhase.Dragging || Current.Phase == DragPhase.Pressed)
          {
            Current.Phase = DragPhase.Released;
            Current.Position = pos;
            Current.TouchId = -1;
          }
        }
      }
    }
    #endregion
  }
}

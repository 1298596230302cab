using App.Menus;
using AppCore;
using Magic.Gui.Unity.Controls;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Canvas = Magic.Gui.Unity.Controls.Canvas;

namespace Client
{
  /// <summary>
  /// An animator that creates an animation when the user swipes left or right.
  /// It implies that all swiped elements are children of the content canvas.
  /// </summary>
  public class SwipeAnimator : AnimatorBase
  {
    #region Fields
    /// <summary>
    /// Pixels a drag must exceed before the content moves or a release counts as a swipe. The same
    /// amount is added to the offset along the drag direction.
    /// </summary>
    protected const int SwipeThreshold = 10;

    ///////////////////////////////
    public Action<Control, Vector2> OnItemTapped;

    /// <summary>
    /// New index, old index
    /// </summary>
    public Action<int, int> OnPageChanged;

    // Select a tapped element, if it differs from the current one.
    public bool AutoSnap;

    ///////////////////////////////

    private Canvas content;

    /// <summary>
    /// The full size of all subcontent.
    /// </summary>
    protected float ContentLength;

    /// <summary>
    /// An optional image that contains dots of all elements.
    /// </summary>
    private Image dotsImage;

    /// <summary>
    /// An optional image that shows the current dot.
    /// </summary>
    private Image selectedDotImage;

    /// <summary>
    /// Only children of the content canvas whose alias starts with "Content" or "CanvasContent", in
    /// child order. Positions in this list are the page indices.
    /// </summary>
    private List<Control> items;

    private Control currentItem;

    /// <summary>
    /// The index of the current element.
    /// </summary>
    private int currentIndex = -1;

    /// <summary>
    /// Gain of the pull toward the viewport centre in OnDragStep. Release speed is also divided by
    /// it to get a distance in pixels.
    /// </summary>
    private float snapSpeed = 4f;
    #endregion
    #region Callbacks
    /// <summary>
    /// Expects CanvasViewport and CanvasSwipeContent under owner; a missing one is only logged.
    /// </summary>
    public SwipeAnimator(Canvas owner, AnimatorBase.SwipeAxis type = AnimatorBase.SwipeAxis.Horizontal)
      : base(owner, type)
    {
      ContentLength = 0.0f;
      AutoSnap = true;

      Viewport = owner.GetControlById<Canvas>("CanvasViewport");
      content = owner.GetControlById<Canvas>("CanvasSwipeContent");

      if (Viewport == null)
        GameLog.LogWarning("SwipeAnimator: CanvasViewport not found.", null);

      if (content == null)
        GameLog.LogWarning("SwipeAnimator: CanvasSwipeContent not found.", null);

      selectedDotImage = owner.GetControlById<Image>("ImageDotSelected");
      // The selected dot stays hidden until the first selection.
      if (selectedDotImage != null)
        selectedDotImage.aAZ = false;

      items = new List<Control>();
      foreach (Control child in content.GetChildren())
      {
        if (child.GetAlias().StartsWith("Content") || child.GetAlias().StartsWith("CanvasContent"))
          items.Add(child);
      }

      dotsImage = owner.GetControlById<Image>("ImageDots");
      // ButtonSwipeMore advances to the next item, and ButtonSwipeLess goes back.
      Button buttonLeft = owner.GetControlById<Button>("ButtonSwipeMore");
      if (buttonLeft != null)
        buttonLeft.Clicked = HandleButtonLeft;

      Button buttonRight = owner.GetControlById<Button>("ButtonSwipeLess");
      if (buttonRight != null)
        buttonRight.Clicked = HandleButtonRight;
    }
    #endregion

    #region Methods
    public override void Activate()
    {
      base.Activate();

      // Determine the scroll range of the subcontent:
      float elementSize = GetSize(items[0]);
      // Every item is assumed to be the size of the first. For example, 5 items of 200 give 1000.
      ContentLength = elementSize * items.Count;
    }

    /// <summary>
    /// Animate horizontal sliding.
    /// </summary>
    /// <param name="deltaTime">Time in seconds since last call.</param>
    protected override void OnHorizontalDragBase(float deltaTime)
    {
      base.OnHorizontalDragBase(deltaTime);

      // A positive step in the drag offset means Backward and a negative one Forward. A zero step
      // keeps the previous direction.
      float diff = Current.Delta.x - Previous.Delta.x;
      if (diff != 0.0f)
        Current.Direction = diff > 0 ? DragDirection.Backward : DragDirection.Forward;

      // Pixels per second from this frame's step alone.
      Current.Velocity = diff / deltaTime;

      // Reset timer, if a new movement was detected.
      Current.Elapsed = 0.0f;
      // Both are reset on each move, so the release measures only the time since the last
      // movement.
      Current.LastPoint = Current.Position;

      // Move the canvas, for at least 10 pixels or if it is already scrolling...
      if (Current.IsSnapping || Math.Abs(Current.Delta.x) > SwipeThreshold)
      {
        Current.Delta.x = Current.Delta.x + SwipeThreshold * (int)Current.Direction;

        // Set a flag to indicate, that there is a current scrolling...
        Current.IsSnapping = true;

        // Content moves only while its span still covers the viewport centre, so neither end item
        // passes the middle. For example, with centre 400 and length 1000, the left edge stays
        // between -600 and 400.
        float cl = StartPosition.x + Current.Delta.x;
        float co = base.GetPosition(Viewport) + GetSize(Viewport) * 0.5f;

        if (cl <= co && cl + ContentLength >= co)
          content.SetX(cl);
      }
    }

    /// <summary>
    /// Animate vertical sliding.
    /// </summary>
    /// <param name="deltaTime">Time in seconds since last call.</param>
    protected override void OnVerticalDragBase(float deltaTime)
    {
      base.OnVerticalDragBase(deltaTime);

      float diff = Current.Delta.y - Previous.Delta.y;
      if (diff != 0.0f)
        Current.Direction = diff > 0 ? DragDirection.Backward : DragDirection.Forward;

      Current.Velocity = diff / deltaTime;

      // Reset timer, if a new movement was detected.
      Current.Elapsed = 0.0f;
      Current.LastPoint = Current.Position;

      // Move the canvas, for at least 10 pixels or if it is already scrolling...
      if (Current.IsSnapping || Math.Abs(Current.Delta.y) > SwipeThreshold)
      {
        Current.Delta.y = Current.Delta.y + SwipeThreshold * (int)Current.Direction;

        // Set a flag to indicate, that there is a current scrolling...
        Current.IsSnapping = true;

        // The vertical axis has no range limit; InvertAxis flips the sign of the drag.
        int mu = (!InvertAxis) ? 1 : -1;
        float cl = StartPosition.y + Current.Delta.y * mu;
        content.SetY(cl);
      }
    }

    /// <summary>
    /// Touch up event, or mousebutton up event.
    /// </summary>
    /// <param name="seconds">Time in seconds since last call.</param>
    protected override void OnDragRelease(float seconds)
    {
      base.OnDragRelease(seconds);

      // No scolling anymore...
      Current.IsSnapping = false;

      // Determine the swipe inertia ( to set the next element ):
      Current.Elapsed += seconds;

      // Speed is the movement since the last drag event divided by the still time. The larger of
      // it and the last frame velocity is used.
      Vector2 inertia = Current.Position - Current.LastPoint;
      float speed = GetAxisValue(inertia) / Current.Elapsed;

      speed = Mathf.Abs(speed) < Mathf.Abs(Current.Velocity) ? Current.Velocity : speed;
      bool dir = speed > 0;
      // speed becomes non-positive here, while dir keeps the original sign.
      speed = speed * ((speed > 0) ? -1 : 1);

      float delim = speed / snapSpeed;

      // The size of one element
      float diameter = ContentLength / items.Count;

      // For example, with diameter 200, magnitude 1200 and snapSpeed 4, delim is -300 and count is
      // (-300+100)/200 = -1. Magnitudes under 800 round to 0, so slow releases keep the page.
      float count = (delim + (diameter * 0.5f)) / diameter;
      int countInt = Mathf.RoundToInt(count);
      countInt = countInt * ((dir) ? -1 : 1);

      // The sign is flipped for every axis except an inverted vertical one.
      if (!InvertAxis || Direction != SwipeAxis.Vertical)
        countInt *= -1;

      // Check if we move at least one element:
      if (countInt != 0)
      {
        // A fast release whose total offset is within the threshold counts as a tap, not a page
        // change.
        if (Math.Abs(GetAxisValue(Current.Delta)) <= SwipeThreshold)
          countInt = 0;
        else
        {
          int ind = currentIndex + countInt;
          // Clamped to the first and last item, so a long flick stops at the ends.
          ind = ind >= 0 ? ind : 0;
          ind = ind < items.Count ? ind : items.Count - 1;

          Custom_Process(items[ind], ind, true);
        }
      }

      // No change, snap back
      if (countInt == 0)
      {
        // With a nonzero offset, the item nearest the viewport centre wins, with the centre nudged
        // along the drag. Staying on the current item after a tiny move counts as a tap.
        if (GetAxisValue(Current.Delta) != 0) // Cursor swipe
        {
          bool swipeit = GetAxisValue(Current.Delta) > 0;
          int swipeIndex;
          Control swipeItem = Custom_FindClosestElement(swipeit, out swipeIndex);
          bool send = true;

          if (swipeItem == currentItem && Math.Abs(GetAxisValue(Current.Delta)) <= SwipeThreshold)
            send = false;

          Custom_Process(swipeItem, swipeIndex, send);
        }
        else // Touch swipe
        {
          // With no offset, the item under the start point is tapped and a change is sent only if
          // it differs from the current one. A touch on no item reselects the current one and
          // sends.
          Vector2 pos = Current.StartPoint;
          Control item = Custom_FindTouchElement(ref pos);
          int index = 0;
          bool send;

          if (item != null)
          {
            send = currentItem != item;
            for (int ii = 0; ii < items.Count; ++ii)
            {
              if (items[ii] == item)
              {
                index = ii;
                break;
              }
            }
          }
          else
          {
            item = currentItem;
            index = currentIndex;
            send = true;
          }

          Custom_Process(item, index, send);
        }
      }

      Current.StartPoint = Vector2.zero;
    }

    /// <summary>
    /// Animate element swipe back.
    /// </summary>
    /// <param name="deltaTime">Time in seconds since last call.</param>
    protected override void OnDragStep(float deltaTime)
    {
      base.OnDragStep(deltaTime);

      // The content moves by the distance between the viewport centre and the current item's
      // centre, times snapSpeed per second, so it slows as it nears. For example, 100 pixels off
      // at 60 fps moves about 6.7 pixels.
      float PosOffs = base.GetPosition(Viewport) + GetSize(Viewport) * 0.5f;
      float ChildPos = base.GetPosition(currentItem) + GetSize(currentItem) * 0.5f;
      float speed = PosOffs - ChildPos;

      if (Direction == SwipeAxis.Horizontal)
        content.SetX(content.GetRect().x + speed * deltaTime * snapSpeed);
      else
        content.SetY(content.GetRect().y + speed * deltaTime * snapSpeed);
    }

    /// <summary>
    /// Store the current position of the subcontent.
    /// </summary>
    /// <param name="deltaTime">Time in seconds since last call.</param>
    protected override void OnDragStart(float deltaTime)
    {
      base.OnDragStart(deltaTime);

      // Drag offsets are applied to this start position, not added up per frame.
      StartPosition = new Vector2(content.GetRect().x, content.GetRect().y);
    }

    /// <summary>
    /// Update function for this animator.
    /// </summary>
    /// <param name="deltaTime">Time in seconds since last call.</param>
    public override void UpdateStep(float deltaTime)
    {
      base.UpdateStep(deltaTime);

      Determine_ContentVisibility();
    }

    /// <summary>
    /// The result of the swipe doesn't have to be the closest element. We leave that decision to the derived classes.
    /// </summary>
    protected virtual Control Custom_FindClosestElement(bool swipeit, out int swipeInd)
    {
      // Mid of parent
      float parentpos = base.GetPosition(Viewport) + GetSize(Viewport) * 0.5f;

      // Push or pull the parentpos a little bit in the dir of inertia
      float shift = GetSize(items[0]) * 0.3f;
      // Positive offsets move the reference point back by 30% of an item and negative ones
      // forward, so a partial drag can already reach the neighbour.
      parentpos += shift * (swipeit ? -1 : 1);

      Control child = null;
      float childdiff = -1.0f;
      int childInd = -1;
      for (int ii = 0; ii < items.Count; ++ii)
      {
        Control i = items[ii];
        float pos = base.GetPosition(i) + (GetSize(i) * 0.5f);

        float diff = Mathf.Abs(parentpos - pos);

        // The first item seeds the minimum, and ties keep the earlier item. With no items the
        // result is null and -1.
        if (childdiff < 0.0f)
        {
          childdiff = diff;
          child = i;
          childInd = ii;
        }
        else if (diff < childdiff)
        {
          childdiff = diff;
          child = i;
          childInd = ii;
        }
      }

      swipeInd = childInd;
      return child;
    }

    /// <summary>
    /// Find the element that contains the given position.
    /// </summary>
    private Control Custom_FindTouchElement(ref Vector2 position)
    {
      // Screen y is flipped for inverted axes before testing item rects.
      if (InvertAxis)
        position.y = Screen.height - position.y;

      Vector2 point = position;
      // Returns the first item whose rect contains the point, or null.
      return items.FirstOrDefault((i) => { return i.GetRect().Contains(point); });
    }

    /// <summary>
    /// Set the alpha of all children. Call this function recursively for all children
    /// </summary>
    private void SetAlpha(Control ctrl, float alpha)
    {
      foreach (Control child in ctrl.GetChildren())
      {
        // Nested canvases are walked too. ctrl itself keeps its own alpha.
        if (child is Canvas)
          SetAlpha(child, alpha);

        child.Tint.a = alpha;
      }
    }

    /// <summary>
    /// Determine the content visibility. If a content element is not visible, don't draw it.
    /// </summary>
    private void Determine_ContentVisibility()
    {
      float parentposLeft = base.GetPosition(Viewport);
      float parentposRight = parentposLeft + GetSize(Viewport);
      float parentpos = parentposLeft + GetSize(Viewport) * 0.5f;

      foreach (Control child in items)
      {
        float childposLeft = base.GetPosition(child);
        float childposRight = childposLeft + GetSize(child);
        float childpos = childposLeft + GetSize(child) * 0.5f;

        // Items entirely outside the viewport are hidden and skip fading.
        if (childposRight < parentposLeft || childposLeft > parentposRight)
        {
          child.aAZ = false;
          continue;
        }
        else
          child.aAZ = true;

        if (ScaleItems)
        {
          // The content is translated fade in/out:
          bool right = childpos - parentpos > 0.0f;
          if (right)
          {
            // Alpha falls linearly from 1 at the centre to 0 when the item centre is half an item
            // past the viewport edge. For example, with viewport 0 to 800 and item size 200, a
            // centre at 500 gives 1 - 100/500 = 0.8.
            float parentposTranslated = parentposRight + GetSize(child) * 0.5f;
            float lnght = parentposTranslated - parentpos;
            float proc = (childpos - parentpos) / lnght;

            SetAlpha(child, 1.0f - proc);
          }
          else
          {
            float parentposTranslated = parentposLeft - GetSize(child) * 0.5f;
            float lnght = parentpos - parentposTranslated;
            float proc = (parentpos - childpos) / lnght;

            SetAlpha(child, 1.0f - proc);
          }
        }
      }
    }

    /// <summary>
    /// Process selection control and draw bar code.
    /// </summary> 
    private void Custom_Process(Control i, int ind, bool send = true)
    {
      currentItem = i;
      // Any selection switches the drag into snapping toward currentItem.
      Current.Phase = DragPhase.Snapping;
      int old = currentIndex;
      currentIndex = ind;

      // Draw the bar code
      if (selectedDotImage != null)
      {
        selectedDotImage.aAZ = true;
        Rect r = selectedDotImage.GetRect();
        float size = r.width;
        // Dots are two dot widths apart. For example, index 3 puts the marker 6 widths right of
        // the dots' left edge.
        selectedDotImage.SetX(dotsImage.GetRect().x + size * (currentIndex * 2));
      }

      // A tap on another item selects it through GetPosition when AutoSnap is on, which sends a
      // page change. Otherwise the tap is reported with the hit item, possibly null, and its
      // position.
      if (!send)
      {
        Vector2 pos = Current.StartPoint;
        Control c = Custom_FindTouchElement(ref pos);

        if (c != null && AutoSnap && c != items[currentIndex])
        {
          GetPosition(c);
          return;
        }

        if (OnItemTapped != null)
          OnItemTapped(c, pos);
      }
      else if (OnPageChanged != null)
        OnPageChanged(currentIndex, old);
    }

    private void HandleButtonLeft(Button btn)
    {
      NextItem();
    }

    private void HandleButtonRight(Button btn)
    {
      PreviousItem();
    }
    #endregion

    /// <summary>
    /// Out-of-range indices return false and change nothing. A valid index always fires
    /// OnPageChanged, even when it is the current one.
    /// </summary>
    public bool SelectIndex(int index)
    {
      if (index < 0 || index >= items.Count)
        return false;

      Control elem = items[index];
      Custom_Process(elem, index, true);

      return true;
    }

    #region Interface
    /// <summary>
    /// Selects c by reference and hides the base GetPosition. It does nothing for null or for a
    /// control not in items.
    /// </summary>
    public new void GetPosition(Control c)
    {
      if (c == null)
        return;

      for (int i = 0; i < items.Count; ++i)
      {
        if (items[i] == c)
          SelectIndex(i);
      }
    }

    public void NextItem()
    {
      // ResetRequested is set only when the move stayed in range.
      if (SelectIndex(currentIndex + 1))
        ResetRequested = true;
    }

    public void PreviousItem()
    {
      if (SelectIndex(currentIndex - 1))
        ResetRequested = true;
    }
    #endregion
  }

}

/*
 * Turns pointer drags on a canvas into scrolling along one axis, with a start threshold, a click
 * for releases that never passed it, and decelerating inertia. AnimatorBase calls the overridden
 * hooks. OnDragStart anchors the scroll start. The drag hook moves RootCanvas.ScrollPosition and
 * records the last per-frame movement in swipeVelocity. OnDragRelease either clicks or keeps that
 * velocity, and OnDragStep applies it and decays it.
 */
using UnityEngine;
using System;
using Magic.Gui.Unity;
using Magic.Gui.Unity.Controls;

/**
 * A drag controller that implements swiping and a fluid decelaration.
 */
namespace App.Menus
{
    public class InertialDragger : AnimatorBase
    {
        #region fields

        /// <summary>
        /// Receives the click point in content coordinates from TryClick; when nothing is
        /// subscribed, clicks are dropped.
        /// </summary>
        public Action<Vector2> PositionChanged;

        // Indicates wether swipe movement was active last frame.
        private bool wasSwiping = false;

        // slows down the horizontal scrolling.
        private const float HOR_DECELARATION_FACTOR = 0.95f;

        // the speed of horizontal movement.
        private float swipeVelocity = 0;

       /// <summary>
       /// The drag offset must exceed this before content moves: a 12-unit drag engages and an
       /// 8-unit one does not. Once engaged, this amount is added to the offset each frame in the
       /// current direction.
       /// </summary>
       const float SCROLL_OFFSET = 10;

        #endregion
			
        #region constructor

        public InertialDragger( Magic.Gui.Unity.Controls.Canvas canvas, SwipeAxis direction = SwipeAxis.Horizontal ) : base( canvas, direction ) {}
        #endregion


        #region init

        public override void Activate() {
            base.Activate();

            // The click area is the viewport rectangle, stretched to the full content size across
            // the axis that does not scroll.
            ClickArea = Viewport.GetRect();

            if (  Direction == SwipeAxis.Horizontal ) {
                ClickArea.height = RootCanvas.ContentBounds.height;
            }
            else {
                ClickArea.width = RootCanvas.ContentBounds.width;
            }
        }

        #endregion

        #region called from base

        protected override void OnHorizontalDragBase(float deltaTime) {
           base.OnHorizontalDragBase(deltaTime);
			
            // swiping (has slowdown)
            float delta = Current.Delta.x - Previous.Delta.x;
            // A zero change keeps the previous direction, so a pause does not flip it.
            if ( delta != 0)
                Current.Direction = delta > 0 ? DragDirection.Forward : DragDirection.Backward;


            // Only nonzero moves overwrite swipeVelocity, so after release it holds the last real
            // movement.
            float swipeOffDelta = Current.Position.x - Previous.Position.x;
            if (swipeOffDelta != 0) {
                // update swipe speed
                swipeVelocity = swipeOffDelta;
            }

            // IsSnapping keeps this branch active for the rest of the drag, even if the offset
            // drops back under the threshold.
            if ( Current.IsSnapping || Math.Abs(Current.Delta.x) > SCROLL_OFFSET ) {

                // activate scrolling
                Current.Delta.x = Current.Delta.x+SCROLL_OFFSET*(int) Current.Direction;
                Current.IsSnapping = true;

                // apply swipe
                float pos = StartPosition.x + Current.Delta.x;


                // Content sits at StartPosition plus the offset instead of adding up per-frame
                // moves.
                RootCanvas.ScrollPosition.x = pos;
            }
        }


        // Vertical swiping. See OnHorizontalDragBase() for comments.
        protected override void OnVerticalDragBase(float deltaTime) {
            base.OnVerticalDragBase(deltaTime);

            float delta = Current.Delta.y - Previous.Delta.y;
            if ( delta != 0)
                Current.Direction = delta > 0 ? DragDirection.Forward : DragDirection.Backward;

            float swipeOffDelta = Current.Position.y - Previous.Position.y;
            if (swipeOffDelta !=0) {
                swipeVelocity = swipeOffDelta;
            }


            if (  Current.IsSnapping || Math.Abs(Current.Delta.y) > SCROLL_OFFSET ) {
                Current.Delta.y = Current.Delta.y+SCROLL_OFFSET*(int) Current.Direction;
                Current.IsSnapping = true;
                float pos = StartPosition.y + Current.Delta.y;

                RootCanvas.ScrollPosition.y = pos;
            }
        }
		
		
        protected override void OnIdle (float deltaTime) {
            base.OnIdle( deltaTime );
            // Set here and cleared in OnDragStep, so only a release reached after idle frames can
            // count as a click.
            wasSwiping = true;
        }

        // ends a drag: triggers a click or continues scrolling.
        protected override void OnDragRelease(float deltaTime) {
            base.OnDragRelease (deltaTime);

            Current.Elapsed += deltaTime;

            // scrolling is over, check if this interaction is an activation
            if ( wasSwiping && !Current.IsSnapping ) {
                // TryClick reads Current.StartPoint, so it must run before the start point is
                // zeroed below.
                TryClick();
                Current.Phase = DragPhase.None;
            }
            else if ( Math.Abs( swipeVelocity ) <= 1 ) {
                // swiping (scroll) has stopped
                Current.Phase = DragPhase.None;
            } else 	{
                // still scrolling...
                Current.Phase = DragPhase.Snapping;
            }

            Current.StartPoint = Vector2.zero;
            Current.IsSnapping = false;
        }


        // applies scrolling movement
        protected override void OnDragStep(float deltaTime) {
            base.OnDragStep( deltaTime );
            wasSwiping = false;

            if (  Direction == SwipeAxis.Horizontal ) {
                RootCanvas.ScrollPosition.x += swipeVelocity;
            }
            else {
                RootCanvas.ScrollPosition.y += swipeVelocity;
            }


            // slow down...
            swipeVelocity *= HOR_DECELARATION_FACTOR*(1-deltaTime);

            // Example decay: a velocity of 20 at deltaTime 0.02 becomes 20 × 0.95 × 0.98 = 18.62,
            // and below 0.1 the phase returns to None. A deltaTime of 1 or more makes the factor
            // zero or negative.
            if (  Math.Abs(swipeVelocity) < 0.1f ) {
                Current.Phase = DragPhase.None;
            }
        }

        // Reset values.
        protected override void OnDragStart(float deltaTime) {
            base.OnDragStart( deltaTime );
            // Clearing the velocity stops leftover inertia, and StartPosition anchors the offsets
            // that the drag hooks apply.
            swipeVelocity = 0;
            StartPosition = RootCanvas.ScrollPosition;
        }

        #endregion


        // Triggers a button click event.
        private void TryClick () {
            // The reported point is the drag's StartPoint, not the release position.
            Vector2 pointerUp = Current.StartPoint;
            
            if (  InvertAxis ) {
                // Mirrors y against the screen height: y 100 on a 1080-pixel screen becomes 980.
                pointerUp.y = Screen.height-pointerUp.y;
            }
            
            // Adding the viewport's scroll position converts the screen point to a content
            // position.
            pointerUp += Viewport.ScrollPosition;

            if (PositionChanged != null) {
                PositionChanged(pointerUp);
            }
        }
    }
}

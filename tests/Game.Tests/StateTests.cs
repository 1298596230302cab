/*
 * Checks the state tree: GetState on an abstract base returns its concrete subclass and keeps that
 * one instance, closing a child calls its parent's OnChildClosed, a broadcast event stops at the
 * first handler that marks it handled, and DoForAllDescendants reaches grandchildren. Each tree
 * test hangs its nodes under the shared root from ControlNode.GetNode() and removes them at the
 * end, so later tests start from the same root.
 */
using System.Collections.Generic;
using Xunit;

namespace Game.Tests
{
	public class StateTests
	{
		/// <summary>
		/// OnlyMenuScreen is its subclass, and the test below expects GetState&lt;MenuScreen&gt; to
		/// resolve to that type.
		/// </summary>
		public abstract class MenuScreen : State
		{
		}

		public class OnlyMenuScreen : MenuScreen
		{
		}

		/// <summary>
		/// Keeps the child passed to OnChildClosed, so a test can see which child the tree
		/// reported.
		/// </summary>
		public class Parent : State
		{
			public ControlNode Closed;

			public override void OnChildClosed(ControlNode child)
			{
				Closed = child;
			}
		}

		/// <summary>
		/// Counts every event it hears and sets handled to MarksHandled, so a test chooses whether
		/// propagation stops here.
		/// </summary>
		public class Listener : State
		{
			public bool MarksHandled;
			public int Heard;

			public override void OnEvent(object evt, ref bool handled)
			{
				Heard++;
				handled = MarksHandled;
			}
		}

		public class Outer : Listener
		{
		}

		public class Inner : Listener
		{
		}

		[Fact]
		public void GetStateOfABaseMakesItsOnlySubclassOnce()
		{
			MenuScreen screen = State.GetState<MenuScreen>();
			Assert.IsType<OnlyMenuScreen>(screen);
			// Asking for the subclass afterwards returns the same object, so the state is made
			// once per type.
			Assert.Same(screen, State.GetState<OnlyMenuScreen>());
		}

		[Fact]
		public void ClosingAChildTellsItsParent()
		{
			Parent parent = (Parent)ControlNode.GetNode().AddChild(State.GetState<Parent>());
			State child = parent.AddChild<OnlyMenuScreen>();
			child.Close();
			Assert.Same(child, parent.Closed);
			Assert.False(child.IsOpen());
			ControlNode.GetNode().RemoveChild(parent);
		}

		[Fact]
		public void AnEventStopsAtTheFirstHandlerThatMarksItHandled()
		{
			Outer outer = (Outer)ControlNode.GetNode().AddChild(State.GetState<Outer>());
			Inner inner = outer.AddChild<Inner>();
			inner.MarksHandled = true;
			// The event reaches Inner, which marks it handled, so Outer's count stays at 0.
			ControlNode.Broadcast(new object(), true);
			Assert.Equal(1, inner.Heard);
			Assert.Equal(0, outer.Heard);
			ControlNode.GetNode().RemoveChild(outer);
		}

		[Fact]
		public void DoForAllDescendantsReachesTheChildrensChildren()
		{
			Outer outer = (Outer)ControlNode.GetNode().AddChild(State.GetState<Outer>());
			Inner inner = outer.AddChild<Inner>();
			OnlyMenuScreen innermost = inner.AddChild<OnlyMenuScreen>();
			List<ControlNode> reached = new List<ControlNode>();
			// The start node itself is not reported, only its children and theirs.
			outer.DoForAllDescendants(reached.Add);
			Assert.Equal(new ControlNode[] { inner, innermost }, reached);
			ControlNode.GetNode().RemoveChild(outer);
		}
	}
}

/*
 * Runs a TimedAction whose Step never finishes while advancing Time. It checks that past the 120 s
 * limit the action aborts, or reports done when CompleteOnTimeout is set, without calling Step
 * again.
 */
using System;
using Dynamics;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class WalkTests
	{
		// a step whose screen never comes
		private class NeverDone : TimedAction
		{
			public int Tries;

			public NeverDone(float timeLimit) : base(typeof(State), timeLimit)
			{
			}

			protected override void Step(out bool done, out bool abort, StepContext context)
			{
				Tries++;
				done = abort = false;
			}
		}

		private static void Run(TimedAction step, out bool done, out bool abort)
		{
			step.Run(out done, out abort, new StepContext());
		}

		[Fact]
		public void AStepAbortsWhenItsTimeIsUp()
		{
			NeverDone step = new NeverDone(120f);
			bool done, abort;
			Run(step, out done, out abort);
			Time.Advance(60f);
			Run(step, out done, out abort);
			Assert.False(done || abort);
			Assert.Equal(2, step.Tries);
			// 60 + 61 = 121 s since the first run, which is past the 120 s limit.
			Time.Advance(61f);
			Run(step, out done, out abort);
			Assert.True(abort);
			Assert.False(done);
			// Still 2, so the timed-out run does not reach Step.
			Assert.Equal(2, step.Tries);
		}

		[Fact]
		public void AStepThatCompletesOnTimeoutIsDoneWhenItsTimeIsUp()
		{
			NeverDone step = new NeverDone(120f) { CompleteOnTimeout = true };
			bool done, abort;
			Run(step, out done, out abort);
			// 121 s exceeds the 120 s limit, so the second run times out.
			Time.Advance(121f);
			Run(step, out done, out abort);
			Assert.True(done);
			Assert.False(abort);
			Assert.Equal(1, step.Tries);
		}
	}
}

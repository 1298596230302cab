/*
 * TimedAction calls a subclass Step once per Run until Step reports done or abort, bounded by a
 * time limit counted from the first Run, and a skip request aborts it. LicenseTestConfig holds a
 * fixed table of test device entries, fixed test credentials and a device id built once per
 * instance.
 */
using System;
using AppCore;

namespace Dynamics
{
	public abstract class TimedAction
	{

		public bool CompleteOnTimeout;

		public string Label;

		protected readonly Type TargetType;

		protected float TimeLimit;

		/// <summary>
		/// -1 means not started; the first Run replaces it with the current log time.
		/// </summary>
		protected float StartTime;

		protected abstract void Step(out bool done, out bool abort, StepContext context);

		protected TimedAction(Type targetType, float timeLimit, string label = "")
		{
			TargetType = targetType;
			StartTime = -1f;
			TimeLimit = timeLimit;
			Label = label;
		}

		protected State FindTarget()
		{
			State state = ControlNode.GetNode().FindChild(TargetType.IsInstanceOfType) as State;
			// Returns the first child of the control node that is a TargetType instance, but only
			// while that state is set, active and not exiting; otherwise null.
			return state != null && state.IsSet && state.IsActive() && !state.IsExiting() ? state : null;
		}

		/// <summary>
		/// The timeout test comes before Step, so an expired action never steps again. With
		/// TimeLimit 5 and a start at 10, a Run at 15 still steps because 5 is not above 5, and a
		/// Run at 15.1 ends it.
		/// </summary>
		public void Run(out bool done, out bool abort, StepContext context)
		{
			if (StartTime == -1f)
			{
				StartTime = GameLog.GetTime();
			}
			else if (GameLog.GetTime() - StartTime > TimeLimit)
			{
				if (CompleteOnTimeout)
				{
					abort = false;
					done = true;
				}
				else
				{
					GameLog.LogError("Maximum time of " + TimeLimit + " seconds has been reached for " + this + " - aborting!", null);
					abort = true;
					done = false;
				}
				return;
			}
			if (GameLog.GetTime() - StartTime >= 0f)
			{
				Step(out done, out abort, context);
			}
			else
			{
				abort = (done = false);
			}
			// This runs after Step, so a skip forces abort and leaves done as Step set it.
			if (GameLog.SkipActive && GameLog.IsSkipRequested())
			{
				abort = true;
			}
		}

		public override string ToString()
		{
			return GetType().Name + " " + TargetType.Name + (string.IsNullOrEmpty(Label) ? string.Empty : " '" + Label + "'");
		}
	}

	public class LicenseTestConfig
	{

		public struct TestDeviceEntry
		{

			public TestDeviceKind Kind;

			public string Serial;
		}

		public enum TestDeviceKind
		{

			None,

			Alpha,

			Beta,

			Gamma,

			Delta
		}

		public static readonly TestDeviceEntry[] Entries = new TestDeviceEntry[]
		{
			new TestDeviceEntry
			{
				Serial = "0280408142201297"
			},

			new TestDeviceEntry
			{
				Kind = TestDeviceKind.Alpha,

				Serial = "HT041PL12766"
			},

			new TestDeviceEntry
			{
				Kind = TestDeviceKind.Beta,

				Serial = "0146B00002017008"
			},

			new TestDeviceEntry
			{
				Kind = TestDeviceKind.Gamma,

				Serial = "4df1ba312a345f47"
			},

			new TestDeviceEntry
			{
				Kind = TestDeviceKind.Delta,

				Serial = "SH0BMRT04900"
			}
		};


		private string deviceId;

		public virtual string GetOverride()
		{
			return null;
		}

		public virtual void Reset()
		{
		}

		public string GetTestEmail()
		{
			return "a@b.com";
		}

		public string GetTestPassword()
		{
			return "123456";
		}

		public string GetDeviceId()
		{
			if (string.IsNullOrEmpty(this.deviceId))
			{
				// Built only while empty: ticks ending in ...4567890123 give "RC_4567890123", the
				// last ten digits.
				this.deviceId = DateTime.UtcNow.Ticks.ToString();
				this.deviceId = "RC_" + this.deviceId.Substring(this.deviceId.Length - 10);
			}
			return this.deviceId;
		}
	}
}

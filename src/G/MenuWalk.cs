using AppCore;
using Dynamics;
using UnityEngine;

namespace G
{
	// The game's own automated walk through the menus: runs the script's steps in order, one try a frame through
	// TimedAction.Run, logs each step, fails on an error log line the script does not excuse, and quits with the outcome
	// once the last press has run or a step has timed out.
	public class MenuWalk : MonoBehaviour
	{
		private BaseScreen screen;
		private TimedAction[] steps;
		private readonly StepContext context = new StepContext();
		private int index;
		private int errors;
		private string stop;

		public static void Begin(BaseScreen screen, LicenseTestConfig config)
		{
			MenuWalk walk = new GameObject("MenuWalk").AddComponent<MenuWalk>();
			walk.screen = screen;
			walk.steps = screen.BuildBindings(config);
			GameLog.Written += walk.OnLogWritten;
			GameLog.Log("walk: started, " + walk.steps.Length + " steps");
		}

		// an error the script does not excuse fails the walk; the walk goes on, so the log names every one
		private void OnLogWritten(string level, string message)
		{
			if (level == "ERROR" && steps != null && !screen.IsIgnoredLogMessage(message)) {
				errors++;
				GameLog.Log("walk: error in " + Step() + ": " + message);
			}
		}

		private string Step()
		{
			// After the last step is done, index equals Length. The clamp then names the last step
			// instead of running past the array.
			int at = Mathf.Min(index, steps.Length - 1);
			return "step " + (at + 1) + "/" + steps.Length + " " + steps[at];
		}

		public void Update()
		{
			// Steps is null before Begin and after the walk has ended, so a finished walk does
			// nothing more.
			if (steps == null) {
				return;
			}
			if (index < steps.Length) {
				bool done, abort;
				// Only one try per frame. An abort records the step here and ends the walk at the
				// check below in the same frame.
				steps[index].Run(out done, out abort, context);
				if (abort) {
					stop = Step();
				} else if (done) {
					index++;
					GameLog.Log("walk: done step " + index + "/" + steps.Length + " " + steps[index - 1]);
				}
			}
			// Success also waits for RootNode.PendingAction to clear, so the action of the last
			// press has completed.
			if (stop != null || (index == steps.Length && RootNode.PendingAction == null)) {
				GameLog.Written -= OnLogWritten;
				if (stop == null && errors == 0) {
					GameLog.Log("walk: succeeded, " + steps.Length + " steps");
				} else {
					GameLog.Log("walk: failed, " + errors + " errors, " + (stop == null ? "all " + steps.Length + " steps done" : "aborted at " + stop));
				}
				// Clearing the steps also makes any late OnLogWritten call ignore errors.
				steps = null;
				GameLog.Quit();
			}
		}
	}
}

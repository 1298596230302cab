using System;
using System.Collections.Generic;

namespace App.Ipc
{
	// Calls actions after a delay in seconds of real time (it runs on while the game is paused); each state has one, pumped every frame.
	public class Scheduler
	{
		public delegate void IndexedCallback(int index);

		private class Entry
		{
			public double Due;
			public double Interval;
			public int Remaining;
			public int Index;
			public Action Call;
			public IndexedCallback IndexedCall;
		}

		private readonly List<Entry> entries = new List<Entry>();

		private static double Now()
		{
			return UnityEngine.Time.realtimeSinceStartup;
		}

		public void ScheduleSeconds(Action action, double seconds)
		{
			entries.Add(new Entry { Due = Now() + seconds, Remaining = 1, Call = action });
		}

		// calls back count times, the first after start seconds, then every interval seconds, with the call's index
		public void ScheduleRepeating(IndexedCallback callback, double start, double interval, int count)
		{
			// Index starts at 0, so the callback sees 0 to count - 1.
			entries.Add(new Entry { Due = Now() + start, Interval = interval, Remaining = count, IndexedCall = callback });
		}

		public void ClearAll()
		{
			entries.Clear();
		}

		public void Update()
		{
			double now = Now();
			// Iterates a copy so callbacks may add or clear entries. The Contains test skips
			// entries removed earlier in this pass, for example by ClearAll.
			foreach (Entry entry in entries.ToArray()) {
				if (entry.Remaining <= 0 || entry.Due > now || !entries.Contains(entry)) {
					continue;
				}
				entry.Remaining--;
				// Advances from the previous due time, not from now, so repeats keep their
				// spacing. Each entry fires at most once per Update, so a late frame catches up
				// over later frames.
				entry.Due += entry.Interval;
				if (entry.Remaining <= 0) {
					entries.Remove(entry);
				}
				if (entry.Call != null) {
					entry.Call();
				} else {
					entry.IndexedCall(entry.Index++);
				}
			}
		}
	}
}

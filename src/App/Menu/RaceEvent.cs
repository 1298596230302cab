/*
 * Plain record of an event id, a count and an enabled flag.
 */
using App.Skiing;

namespace App.Menu
{
	public class RaceEvent : NullPhysics
	{
		public RaceEvent(int id, int count, bool enabled)
		{
			this.Id = id;
			this.Count = count;
			this.Enabled = enabled;
		}

		public int Id;

		public bool Enabled;

		public int Count;
	}
}

namespace E
{
	// Surface material ids of the track collision.
	public static class EB
	{
		// obstacles (TrackPhysics' obstacleColl material)
		public const int CH = 1;
	}
}

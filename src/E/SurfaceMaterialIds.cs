namespace E
{
	// Surface material ids of the track collision.
	public static class SurfaceMaterialIds
	{
		// obstacles (TrackPhysics' obstacleColl material)
		public const int OBSTACLE = 1;
	}
}

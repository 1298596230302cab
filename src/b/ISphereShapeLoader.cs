namespace b
{
	// Marks a sphere shape.
	public interface ISphereShapeLoader
	{
	}
}

namespace b
{
	// Marks a shape made from a mesh's points.
	public interface IMeshShapeLoader
	{
	}
}

namespace b
{
	// Marks a shape made from a mesh's triangles.
	public interface IGridShapeLoader
	{
	}
}

namespace b
{
	// Marks a box shape.
	public interface IBoxShapeLoader
	{
	}
}

namespace b
{
	// Marks a shape made of other shapes.
	public interface ICompoundShapeLoader
	{
	}
}

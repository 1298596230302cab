// The theme folders the GUI's textures are looked up in, in order.
public class BundleCatalog : State
{
	private readonly string[] themes = { "Gui" };

	public string[] GetThemes()
	{
		// The array itself is returned, so every caller shares the same instance.
		return themes;
	}
}

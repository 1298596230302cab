/*
 * Base class holding one public Label string for derived labeled types.
 */
namespace AppCore
{
	public class LabelBase
	{
		public string Label;
	}
}

/*
 * Generic LabelBase subclass whose constructor assigns the given label to Label.
 */
namespace AppCore
{
	public class LabeledItem<T>:LabelBase
	{
		public LabeledItem(string label)
		{
			Label=label;
		}
	}
}

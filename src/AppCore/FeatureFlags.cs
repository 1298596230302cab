/*
 * Holds one static read-only flag, set to true, readable without an instance.
 */
namespace AppCore
{
	public class FeatureFlags
	{
		public static readonly bool IsEnabled = true;
	}
}

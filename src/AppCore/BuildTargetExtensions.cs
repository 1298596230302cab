/*
 * Extension methods for MagicBuildTarget arrays: Contains scans linearly, comparing with ==, and
 * returns false for an empty array.
 */
namespace AppCore
{
    public static class BuildTargetExtensions {
        public static bool Contains(this MagicBuildTarget[] targets, MagicBuildTarget target) {
            foreach (MagicBuildTarget item in targets) {
                if (item == target) {
                    return true;
                }
            }
            return false;
        }
    }

}

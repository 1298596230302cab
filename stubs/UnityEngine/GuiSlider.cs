// Stand-in for the Unity engine: the IMGUI slider. A click on it sets the value at the click's place.
namespace UnityEngine
{
	public static partial class GUI
	{
		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
		{
			Rect screen = Record("HorizontalSlider", position, value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
			if (TakeClick(screen) && screen.width > 0f) {
				changed = true;
				return leftValue + (PendingClick.Value.x - screen.x) / screen.width * (rightValue - leftValue);
			}
			return value;
		}
	}
}

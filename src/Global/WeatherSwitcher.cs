using App.Skiing;
using Magic.Game.Common.User;
using UnityEngine;

// Scene component of a track's "Weather" object: of its children named after the weathers (SUN, SNOW, ICE) shows
// the one of the race and hides the others; on low quality or with low materials, children named "Hq" are hidden too.
public class WeatherSwitcher : MonoBehaviour
{
	public void A(Weather weather, RaceState.GameQuality? quality, bool useLowMaterial)
	{
		bool low = useLowMaterial || (quality.HasValue && quality.Value <= RaceState.GameQuality.LOW_GPU);
		for (int i = 0; i < transform.GetChildCount(); i++) {
			Transform child = transform.GetChild(i);
			child.gameObject.SetActive(child.name == weather.ToString());
			Transform hq = child.Find("Hq");
			if (hq != null) {
				hq.gameObject.SetActive(!low);
			}
		}
	}
}

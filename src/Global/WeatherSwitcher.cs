using App.Skiing;
using Magic.Game.Common.User;
using UnityEngine;

// Scene component of a track's "Weather" object: of its children named after the weathers (SUN, SNOW, ICE) it shows
// the one of the race and hides the others.
public class WeatherSwitcher : MonoBehaviour
{
	public void SetWeather(Weather weather, RaceState.GameQuality? quality, bool useLowMaterial)
	{
		for (int i = 0; i < transform.GetChildCount(); i++) {
			Transform child = transform.GetChild(i);
			// Child names must match the weather's enum name exactly. With no matching child, all
			// children are hidden.
			child.gameObject.SetActive(child.name == weather.ToString());
		}
	}
}

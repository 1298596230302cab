using UnityEngine;

// The writing of the user's data: A(true) as the stores save at exit writes the PlayerPrefs out too.
public class PersistenceState : State
{
	public void A(bool exiting)
	{
		if (exiting) {
			PlayerPrefs.Save();
		}
	}
}

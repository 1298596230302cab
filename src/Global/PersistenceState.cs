using UnityEngine;

// The writing of the user's data: called as the stores save at exit, it writes the PlayerPrefs out too.
public class PersistenceState : State
{
	public void Save(bool exiting)
	{
		// PlayerPrefs are written out only on exit; other calls do nothing.
		if (exiting) {
			PlayerPrefs.Save();
		}
	}
}

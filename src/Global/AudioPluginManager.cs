/*
 * Bridges a native audio plugin. Init sends settings, and Callback maps "sound;muted" and
 * "sound;unmuted" messages to SoundGroupManager's mute state when that state exists.
 */
using AppCore;
using Audio;

public class AudioPluginManager : PluginManager
{
	protected override string PluginName
	{
		get
		{
			return "AudioPlugin";
		}
	}

	protected void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			callbackParts = message.Split(';');
		}
		if (callbackParts.Length <= 0)
		{
			GameLog.Log("empty callback");
			return;
		}
		switch (callbackParts[0])
		{
		case "sound":
			if (State.GetState<SoundGroupManager>() != null)
			{
				if (callbackParts[1].Equals("muted"))
				{
					State.GetState<SoundGroupManager>().SetMuted(true);
				}
				else if (callbackParts[1].Equals("unmuted"))
				{
					State.GetState<SoundGroupManager>().SetMuted(false);
				}
			}
			break;
		}
	}

	/// <summary>
	/// Sends settings as a decimal string and always returns false.
	/// </summary>
	public bool InitAudio(int settings)
	{
		Call("Init", settings.ToString());
		return false;
	}
}

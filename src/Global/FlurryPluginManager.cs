/*
 * Bridges an analytics plugin. OnEnable2 registers this object as the global State listener when
 * none is set. Enabling or disabling a state with a layout then starts or ends a timed event named
 * after the state's type. Most calls reach the plugin only between StartSession and HasResult, but
 * HasResult itself and SetUseHttps always call through.
 */
using AppCore;

public class FlurryPluginManager : PluginManager, IStateListener
{
	private bool sessionActive;

	public void OnStateEnabled(ControlNode node)
	{
		State state = node as State;
		if (state != null && state.GetLayout() != null)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.OnEnable: State=" + node.GetType().Name + ", RootControl=" + state.GetLayout().GetAlias());
			LogTimedEvent(node.GetType().Name);
		}
	}

	public void OnStateDisabled(ControlNode node)
	{
		State state = node as State;
		if (state != null && state.GetLayout() != null)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.OnDisable: State=" + node.GetType().Name + ", RootControl=" + state.GetLayout().GetAlias());
			EndTimedEvent(node.GetType().Name);
		}
	}

	protected override string PluginName
	{
		get
		{
			return "FlurryPlugin";
		}
	}

	/// <summary>
	/// Leaves an existing listener in place instead of replacing it.
	/// </summary>
	public override void OnEnable2()
	{
		sessionActive = false;
		if (State.StateListener != null)
		{
			GameLog.LogWarning(LogCat.PLUGINS, "FlurryPluginManager: ControlNode.TrackingListener already set");
		}
		else
		{
			State.StateListener = this;
		}
	}

	public void EndTimedEvent(string eventName)
	{
		if (sessionActive)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.EndTimedEvent(" + eventName + ")");
			Call("endTimedEvent", eventName);
		}
	}

	public void LogEvent(string eventName)
	{
		if (sessionActive)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.LogEvent(" + eventName + ")");
			Call("logEvent", eventName);
		}
	}

	public void LogTimedEvent(string eventName)
	{
		if (sessionActive)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.LogTimedEvent(" + eventName + ")");
			Call("logTimedEvent", eventName);
		}
	}

	/// <summary>
	/// Ends the session: the flag is cleared first so later events are dropped, and onEndSession is
	/// sent even without an active session.
	/// </summary>
	public void HasResult()
	{
		sessionActive = false;
		GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.OnEndSession()");
		Call("onEndSession");
	}

	public void LogError(string errorId, string message, string errorClass)
	{
		if (sessionActive)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.OnError(" + errorId + ", " + message + ", " + errorClass + ")");
			Call("onError", errorId, message, errorClass);
		}
	}

	public void LogResult()
	{
		if (sessionActive)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.onPageView()");
			Call("onPageView");
		}
	}

	/// <summary>
	/// Adds itself under the control-node root before activating the session and sending the key.
	/// </summary>
	public void StartSession(string apiKey)
	{
		ControlNode.GetNode().AddChild(this);
		sessionActive = true;
		GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.OnStartSession(" + apiKey + ")");
		Call("onStartSession", apiKey);
	}

	public void SetAge(int age)
	{
		if (sessionActive)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.SetAge(" + age + ")");
			Call("setAge", age.ToString());
		}
	}

	public void SetGender(string gender)
	{
		if (sessionActive)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.SetGender(" + gender + ")");
			Call("setGender", gender);
		}
	}

	public void SetUserId(string userId)
	{
		if (sessionActive)
		{
			GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.SetUserId(" + userId + ")");
			Call("setUserId", userId);
		}
	}

	public void SetUseHttps(bool useHttps)
	{
		GameLog.Log(LogCat.PLUGINS, "FlurryPluginManager.UseHttps(" + useHttps + ")");
		Call("useHttps", (!useHttps) ? "0" : "1");
	}
}

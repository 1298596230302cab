/*
 * Drives a native ad plugin through PluginManager calls. Every call is dropped until InitAd sets
 * the initialized flag. Visibility is reference-counted, so the plugin hears SetVisible only on
 * transitions between zero and non-zero. Callback parses "height;N" messages into AdHeight.
 */
using AppCore;
using UnityEngine;

public class AdMobPluginManager : PluginManager
{
	public enum HorizontalAlignment
	{
		Left,
		Right,
		Center
	}

	public enum VerticalAlignment
	{
		Top,
		Bottom
	}

	public int AdHeight;

	private bool initialized;

	private int visibleCount;

	public new bool HasResult()
	{
		return initialized;
	}

	protected override string PluginName
	{
		get
		{
			return "AdMobPlugin";
		}
	}

	/// <summary>
	/// An empty message leaves the previous callbackParts in place. For "height;50" AdHeight
	/// becomes 50, and unparsable text sets it to 0.
	/// </summary>
	protected void Callback(string message)
	{
		if (!string.IsNullOrEmpty(message))
		{
			callbackParts = message.Split(';');
		}
		if (callbackParts.Length > 1)
		{
			if (callbackParts[0] == "height")
			{
				int.TryParse(callbackParts[1], out AdHeight);
			}
		}
		else
		{
			GameLog.Log("empty callback");
		}
	}

	/// <summary>
	/// Destroys the ad while still initialized, then clears the flag so that later calls are
	/// ignored; reversing the order would drop the destroy call.
	/// </summary>
	public void LogResult()
	{
		DestroyAd();
		initialized = false;
		visibleCount = 0;
	}

	public void DestroyAd()
	{
		CallIfInitialized("DestroyAd", new string[0]);
	}

	/// <summary>
	/// The flag is set first so that Init passes the check.
	/// </summary>
	public void InitAd(string adUnitId, bool testMode)
	{
		initialized = true;
		visibleCount = 0;
		CallIfInitialized("Init", adUnitId, (!testMode) ? "false" : "true");
	}

	public bool IsAdVisible()
	{
		return visibleCount > 0;
	}

	public void RequestNewAd()
	{
		CallIfInitialized("RequestNewAd", new string[0]);
	}

	/// <summary>
	/// Sends "true" for top or "false" for bottom, plus the lowercase horizontal name, defaulting
	/// to "right".
	/// </summary>
	public void SetPosition(VerticalAlignment vertical, HorizontalAlignment horizontal)
	{
		string top = ((vertical == VerticalAlignment.Top) ? "true" : "false");
		string alignment = "right";
		switch (horizontal)
		{
		case HorizontalAlignment.Left:
			alignment = "left";
			break;
		case HorizontalAlignment.Right:
			alignment = "right";
			break;
		case HorizontalAlignment.Center:
			alignment = "center";
			break;
		default:
			GameLog.LogWarning("AdMobPluginManager.SetPosition: Error: alignmentH is wrong: " + horizontal);
			break;
		}
		CallIfInitialized("SetPosition", top, alignment);
	}

	/// <summary>
	/// Example: two true calls send one "true"; one false leaves the count at 1 and sends nothing;
	/// a second false sends "false". Extra false calls are clamped at 0.
	/// </summary>
	public void SetVisible(bool visible)
	{
		int previousCount = visibleCount;
		if (visible)
		{
			visibleCount++;
		}
		else
		{
			visibleCount--;
		}
		visibleCount = Mathf.Max(0, visibleCount);
		if ((previousCount == 0 && visibleCount > 0) || (visibleCount == 0 && previousCount > 0))
		{
			CallIfInitialized("SetVisible", (!visible) ? "false" : "true");
		}
	}

	private void CallIfInitialized(string method, params string[] args)
	{
		if (!HasResult())
		{
			return;
		}
		base.Call(method, args);
	}
}
